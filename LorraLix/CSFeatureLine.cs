using Autodesk.AutoCAD.ApplicationServices;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using Runtime = Autodesk.AutoCAD.Runtime;
using DatabaseServices = Autodesk.AutoCAD.DatabaseServices;
using Geometry = Autodesk.AutoCAD.Geometry;
using BellaVan;
using LorraLix;
using RalveTro;
using AcCoreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using System.Collections.Generic;
using System;
using System.Linq;

namespace LorraLix
{
    /// <summary>
    /// Has only static members, so the point fields below are shared by every call and every
    /// document in the process.
    /// </summary>
    public static class CSFeatureLine
    {
        /// <summary>
        /// _startPt and _endPt hold the two fillet picks from FilletFeatureLines, so that
        /// Editor_PointMonitor, which only receives the cursor event, can draw the preview from the
        /// first pick and back to the second.
        /// </summary>
        public static Geometry.Point3d _startPt;
        public static Geometry.Point3d _endPt;

        /// <summary>
        /// Offsets a feature line by an X and Z offset and can reverse the direction.
        /// </summary>
        /// <param name="oId">Object ID of the feature line</param>
        /// <param name="x">Horizontal offset</param>
        /// <param name="z">Vertical offset</param>
        /// <param name="reverse">Direction flag</param>
        /// <param name="draw">Whether to draw the result right away</param>
        /// <returns>The newly created offsetted feature line</returns>
        public static Polyline3d OffsetFeatureLine(ObjectId oId, double x, double z, bool reverse, bool draw)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;
            Polyline3d pl3o = new Polyline3d(); //return variable

            // The new polyline, when drawn, is added inside this same transaction. When draw is
            // false it stays outside the database and is handed back to the caller as a plain
            // object.
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                Polyline3d pl3 = trans.GetObject(oId, OpenMode.ForWrite) as Polyline3d;
                //Get XData
                ResultBuffer xdata = pl3.XData;
                //Get offseted vertex list
                List<Geometry.Point3d> newpts = GetOffsetedPoly3d(pl3, x, z, trans);
                // Reversing before the closed check does not affect it, since a closed result has
                // equal first and last points in either direction.
                if (reverse) newpts.Reverse();
                var closed = false;

                // For a closed source, GetOffsetedPoly3d repeats the first point at the end; that
                // copy is removed and the closed flag is set instead, so the polyline has no
                // doubled vertex. An open source whose offset ends happen to meet also becomes
                // closed. An empty point list makes First throw.
                if (newpts.First() == newpts.Last())
                {
                    newpts.RemoveAt(newpts.Count - 1);
                    closed = true;
                }

                pl3o = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(newpts.ToArray()),
                                      closed);

                //Add XData:
                RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_Featureline");

                // The buffer holds, in this order, the application name, the Offset flag, the
                // source handle as a 1005 handle, and the x and z offsets as two separate reals.
                var newdata = new TypedValue[]
                {
                    new TypedValue(1001, "ELRILOR_Featureline"),
                    new TypedValue(1000, "Offset"), //Flag for offseted featureline
                    new TypedValue(1005, pl3.Handle), //Handle for original featureline
                    new TypedValue((int)DxfCode.ExtendedDataReal, x), //Horizontal offset
                    new TypedValue((int)DxfCode.ExtendedDataReal, z), //Vertical offset
                };
                pl3o.XData = new ResultBuffer(newdata);

                // Only with draw is the polyline appended to the current space; otherwise the
                // caller gets it unsaved.
                if (draw)
                {
                    btr.AppendEntity(pl3o);
                    trans.AddNewlyCreatedDBObject(pl3o, true);
                }
                trans.Commit();
            }

            return pl3o;
        }


        /// <summary>
        /// Offset from a feature line's the x coordinate and substition the y coordinate with
        /// the original one's Z coordinate
        /// </summary>
        /// <param name="plinija">The original Polyline3d</param>
        /// <param name="x">Horizontal offset</param>
        /// <param name="z">Vertical offset</param>
        /// <param name="trans">Open transaction</param>
        /// <returns>The offseted vertex list</returns>
        public static List<Geometry.Point3d> GetOffsetedPoly3d(Polyline3d plinija, double x, double z, Transaction trans)
        {
            // Projecting along Z onto the z = 0 plane flattens the line, so the offset is purely
            // horizontal. GetOffsetCurves(x) then offsets that plan curve, with the sign of x
            // choosing the side, and only the first returned curve is used.
            var normalized2d = plinija.GetProjectedCurve(new Geometry.Plane(0, 0, 1, 0), Vector3d.ZAxis);
            var poly2dlist = normalized2d.GetOffsetCurves(x)[0];
            // The offset curve is expected to be a Polyline2d; its vertex positions give the plan
            // XY the rest of the method starts from.
            Polyline2d p2d = poly2dlist as Polyline2d;

            var list = new List<Geometry.Point3d>();

            foreach (Vertex2d vtx in p2d)
            {
                list.Add(vtx.Position);
            }
            // For a closed source the first offset vertex is appended again, so the walk below
            // also covers the closing segment and the caller can detect closure from equal end
            // points.
            if (plinija.Closed) list.Add(list.First());

            var pts = new List<Geometry.Point3d>();

            // The offset curve carries no usable heights, so the live source vertices are read to
            // supply Z; erased ones are skipped.
            var orgpts = new List<Geometry.Point3d>();
            foreach (ObjectId oid in plinija)
            {
                PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead);
                if (pvtx.IsErased) continue;
                orgpts.Add(pvtx.Position);
            }

            // i is the index of pt in list, so the neighbours list[i - 1] and list[i + 1] can be
            // read; every path through the loop that is not at the last item advances it.
            int i = 0;
            Geometry.Point3d prevpt = Geometry.Point3d.Origin;

            foreach (Geometry.Point3d pt in list)
            {
                var newpt = Geometry.Point3d.Origin;
                if (i != list.Count - 1)
                {

                    if (i != 0)
                    {
                        // Coincident consecutive offset vertices (closer than 0.0001) are skipped;
                        // i still advances so it keeps indexing the current point.
                        if (list[i - 1].DistanceTo(pt) < 0.0001)
                        {
                            i++;
                            continue;
                        }

                        // v1 runs into the vertex and v2 out of it. Rotating each by -90° about Z
                        // and scaling by -x gives a sideways shift of x, which builds p0–p1 along
                        // the incoming segment and p3–p2 along the outgoing one.
                        var v1 = list[i - 1].GetVectorTo(pt).GetNormal();
                        var v2 = pt.GetVectorTo(list[i + 1]).GetNormal();

                        var p0 = list[i - 1].Add(v1.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis).GetNormal()
                                                   .MultiplyBy(-1.0 * x));
                        var p1 = pt.Add(v1.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis).GetNormal()
                                          .MultiplyBy(-1.0 * x));
                        var p2 = list[i + 1].Add(v2.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis).GetNormal()
                                                   .MultiplyBy(-1.0 * x));
                        var p3 = pt.Add(v2.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis).GetNormal()
                                          .MultiplyBy(-1.0 * x));

                        // The sum of the two unit directions bisects the corner; it is the
                        // fallback direction when the shifted segments give no crossing.
                        var normal = (v1 + v2).GetNormal();

                        var inters = CsUtil.inters2d(p0, p1, p3, p2, false);
                        // The corner point is the crossing of the two shifted segments from
                        // CsUtil.inters2d. A shifted segment shorter than its tolerance has no
                        // usable direction, so its crossing is discarded and the bisector fallback
                        // is taken.
                        if (p0.DistanceTo(p1) < 0.00001 || p3.DistanceTo(p2) < 0.0001) inters = null;
                        if (inters == null)
                        {
                            // Fallback: the vertex is raised by z and moved sideways by x along
                            // the perpendicular of the bisector.
                            var tmppt = pt.Add(Vector3d.ZAxis.MultiplyBy(z))
                                            .Add(normal.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis)
                                                       .GetNormal().MultiplyBy(-1.0 * x));
                            newpt = tmppt;
                        }
                        else newpt = (Geometry.Point3d)inters;
                    }
                    else
                    {
                        // The first vertex has no incoming segment, so it shifts perpendicular to
                        // its outgoing segment alone, flattened to plan by dropping the Z
                        // component.
                        var v2 = pt.GetVectorTo(list[i + 1]).GetNormal();
                        var normal = new Vector3d(v2.X, v2.Y, 0).GetNormal();
                        var tmppt = pt.Add(Vector3d.ZAxis.MultiplyBy(z))
                                            .Add(normal.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis)
                                                       .GetNormal().MultiplyBy(-1.0 * x));
                        newpt = tmppt;
                    }
                }
                else
                {
                    // The last vertex shifts perpendicular to its incoming segment. If it
                    // coincides with the previous one it is dropped, and as it is the final item,
                    // i need not advance.
                    if (list[i - 1].DistanceTo(pt) < 0.0001)
                    {
                        continue;
                    }

                    var v2 = list[i - 1].GetVectorTo(pt).GetNormal();
                    var normal = new Vector3d(v2.X, v2.Y, 0).GetNormal();
                    var tmppt = pt.Add(Vector3d.ZAxis.MultiplyBy(z))
                                        .Add(normal.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis)
                                                   .GetNormal().MultiplyBy(-1.0 * x));
                    newpt = tmppt;
                }


                // When the offset curve has as many points as the source has live vertices, they
                // are paired by index: the offset curve's own XY is kept and Z is the paired
                // source Z plus z, replacing what was computed above. Example: source Z 12.40 at
                // that index and z = -0.15 give Z 12.25. The repeated closing point of a closed
                // source adds one to list's count.
                if (list.Count == orgpts.Count)
                {
                    newpt = new Geometry.Point3d(list[i].X, list[i].Y, orgpts[i].Z + z);
                }
                else
                {
                    // Otherwise the computed XY is kept, and Z is the height of the source vertex
                    // nearest to newpt in 3D, plus z. Example: newpt at (10, 0) with source
                    // vertices (10, 2, 5) and (20, 2, 7) picks the first, giving Z = 5 + z.
                    var closest = orgpts.OrderBy(s => s.DistanceTo(new Geometry.Point3d(newpt.X, newpt.Y, newpt.Z))).ToList()[0];
                    newpt = new Geometry.Point3d(newpt.X, newpt.Y, closest.Z + z);
                }

                // Points within 0.001 of the last kept point, measured by CsUtil.distance, are
                // dropped so the result has no near-zero segments; prevpt moves only when a point
                // is kept.
                if (CsUtil.distance(prevpt, newpt, false) > 0.001)
                {

                    pts.Add(newpt);
                    prevpt = newpt;
                }
                i++;
            }
            return pts;
        }


        /// <summary>
        /// Offset a feature line between two points
        /// </summary>
        /// <param name="oId">ObjectID of the original Polyline3d</param>
        /// <param name="x">Horizontal offset</param>
        /// <param name="z">Vertical offset</param>
        /// <param name="start">Starting point</param>
        /// <param name="end">End point</param>
        /// <param name="draw">Whether to draw it automatically</param>
        /// <returns>Returns the new Polyline3d</returns>
        public static Polyline3d OffsetFeatureLine(ObjectId oId, double x, double z, Geometry.Point3d start, Geometry.Point3d end, bool draw)
        {
            // This overload holds a document lock for the whole transaction and releases it just
            // before returning.
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;
            DocumentLock docl = doc.LockDocument();
            Polyline3d pl3o = new Polyline3d(); //return variable

            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                Polyline3d pl3 = trans.GetObject(oId, OpenMode.ForWrite) as Polyline3d;

                //Get XData
                ResultBuffer xdata = pl3.XData;

                //Determine minimum stations
                var stationref1 = pl3.GetDistAtPoint(pl3.GetClosestPointTo(start, Vector3d.ZAxis, false));
                // stationref1 and stationref2 are the stations of the points nearest the picks in
                // plan, found by looking along Z. Offset vertices are kept only between them, so
                // the start pick must come before the end pick along the line or nothing is kept.
                var stationref2 = pl3.GetDistAtPoint(pl3.GetClosestPointTo(end, Vector3d.ZAxis, false));

                //Get offseted vertex list
                var normalized2d = pl3.GetProjectedCurve(new Geometry.Plane(0, 0, 1, 0), Vector3d.ZAxis);
                var poly2dlist = normalized2d.GetOffsetCurves(x)[0];
                Polyline2d p2d = poly2dlist as Polyline2d;

                var ptlist = new List<Geometry.Point3d>();

                foreach (Vertex2d vtx in p2d)
                {
                    // Any exception while stationing an offset vertex simply leaves that vertex
                    // out.
                    try
                    {
                        var dd = pl3.GetDistAtPoint(pl3.GetClosestPointTo(vtx.Position, Vector3d.ZAxis, false));
                        // Only offset vertices whose plan-nearest station on the source line falls
                        // between the two reference stations are kept.
                        if (dd >= stationref1 && dd <= stationref2) ptlist.Add(vtx.Position);
                    }
                    catch (Exception)
                    {

                    }
                }

                bool closest = true;

                var oldpts = new List<Geometry.Point3d>();
                var newpts = new List<Geometry.Point3d>();

                // The source vertices are stationed through a 3D nearest point, unlike the
                // plan-nearest picks above. Those in range become oldpts, which supply the
                // heights.
                var staringDist = pl3.GetDistAtPoint(pl3.GetClosestPointTo(start, false));
                var endingDist = pl3.GetDistAtPoint(pl3.GetClosestPointTo(end, false));
                foreach (ObjectId oid in pl3)
                {
                    PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                    if (pvtx.IsErased) continue;
                    var dist = pl3.GetDistAtPoint(pvtx.Position);
                    if (dist >= staringDist && dist <= endingDist)
                        oldpts.Add(pvtx.Position);
                }

                // The helper takes XY from ptlist and heights from oldpts, and pairs them by index
                // when both lists are the same length.
                newpts = GetOffsetedPoly3d(oldpts, ptlist, x, z, trans);

                // The result is always built open, even from a closed source.
                pl3o = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(newpts.ToArray()),
                                      false);

                //Add XData:
                RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_Featureline");

                // Here both offsets are packed into one 1011 point as (x, 0, z), instead of the
                // two reals written by the full-line overload.
                var newdata = new TypedValue[]
                {
                    new TypedValue(1001, "ELRILOR_Featureline"),
                    new TypedValue(1000, "Offset"), //Flag for offseted featureline
                    new TypedValue(1005, pl3.Handle), //Handle for original featureline
                    new TypedValue(1011, new Geometry.Point3d(x,0, z))
                };
                pl3o.XData = new ResultBuffer(newdata);

                if (draw)
                {
                    btr.AppendEntity(pl3o);
                    trans.AddNewlyCreatedDBObject(pl3o, true);
                }

                trans.Commit();
            }
            docl.Dispose();
            return pl3o;
        }



        /// <summary>
        /// Create an offsetted featureline alignment
        /// </summary>
        /// <param name="oldptlist">Featureline points list</param>
        /// <param name="ofsLista">Offseted featureline points list</param>
        /// <param name="x">Horizontal offset</param>
        /// <param name="z">Vertical offset</param>
        /// <param name="trans">Open transaction</param>
        /// <returns>The offseted vertex list</returns>
        public static List<Geometry.Point3d> GetOffsetedPoly3d(List<Geometry.Point3d> oldptlist, List<Geometry.Point3d> ofsLista, double x, double z, Transaction trans)
        {
            var pts = new List<Geometry.Point3d>();

            int i = 0;
            Geometry.Point3d prevpt = Geometry.Point3d.Origin;

            // The walk matches the Polyline3d overload, with i indexing ofsLista. The XY written
            // out always comes from ofsLista itself; the corner point computed for a vertex only
            // decides, in the unequal-count case, which source vertex gives the height.
            foreach (Geometry.Point3d pt in ofsLista)
            {
                var newpt = Geometry.Point3d.Origin;
                if (i != ofsLista.Count - 1)
                {

                    if (i != 0)
                    {
                        if (ofsLista[i - 1].DistanceTo(pt) < 0.0001)
                        {
                            i++;
                            continue;
                        }

                        var v1 = ofsLista[i - 1].GetVectorTo(pt).GetNormal();
                        var v2 = pt.GetVectorTo(ofsLista[i + 1]).GetNormal();

                        var p0 = ofsLista[i - 1].Add(v1.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis).GetNormal()
                                                   .MultiplyBy(-1.0 * x));
                        var p1 = pt.Add(v1.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis).GetNormal()
                                          .MultiplyBy(-1.0 * x));
                        var p2 = ofsLista[i + 1].Add(v1.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis).GetNormal()
                                                   .MultiplyBy(-1.0 * x));
                        var p3 = pt.Add(v1.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis).GetNormal()
                                          .MultiplyBy(-1.0 * x));

                        var normal = (v1 + v2).GetNormal();

                        var inters = CsUtil.inters2d(p0, p1, p3, p2, false);
                        if (p0.DistanceTo(p1) < 0.00001 || p3.DistanceTo(p2) < 0.0001) inters = null;
                        if (inters == null)
                        {
                            var tmppt = pt.Add(Vector3d.ZAxis.MultiplyBy(z))
                                            .Add(normal.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis)
                                                       .GetNormal().MultiplyBy(-1.0 * x));
                            newpt = tmppt;
                        }
                        else newpt = (Geometry.Point3d)inters;
                    }
                    else
                    {
                        var v2 = pt.GetVectorTo(ofsLista[i + 1]).GetNormal();
                        var normal = new Vector3d(v2.X, v2.Y, 0).GetNormal();
                        var tmppt = pt.Add(Vector3d.ZAxis.MultiplyBy(z))
                                            .Add(normal.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis)
                                                       .GetNormal().MultiplyBy(-1.0 * x));
                        newpt = tmppt;
                    }
                }
                else
                {
                    if (ofsLista[i - 1].DistanceTo(pt) < 0.0001)
                    {
                        continue;
                    }

                    var v2 = ofsLista[i - 1].GetVectorTo(pt).GetNormal();
                    var normal = new Vector3d(v2.X, v2.Y, 0).GetNormal();
                    var tmppt = pt.Add(Vector3d.ZAxis.MultiplyBy(z))
                                        .Add(normal.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis)
                                                   .GetNormal().MultiplyBy(-1.0 * x));
                    newpt = tmppt;
                }


                // With equal counts, ofsLista and oldptlist are paired by index for the height.
                // Example: oldptlist[2].Z = 8.00 and z = 0.50 give Z 8.50 at ofsLista[2].
                if (ofsLista.Count == oldptlist.Count)
                {
                    newpt = new Geometry.Point3d(ofsLista[i].X, ofsLista[i].Y, oldptlist[i].Z + z);
                }
                else
                {
                    // The nearest source vertex is found in plan only, because each candidate is
                    // compared with newpt's XY placed at the candidate's own Z.
                    var closest = oldptlist.OrderBy(s => s.DistanceTo(new Geometry.Point3d(newpt.X, newpt.Y, s.Z))).ToList()[0];
                    newpt = new Geometry.Point3d(pt.X, pt.Y, closest.Z + z);
                }

                if (CsUtil.distance(prevpt, newpt, false) > 0.001)
                {

                    pts.Add(newpt);
                    prevpt = newpt;
                }
                i++;
            }
            return pts;
        }

        /// <summary>
        /// Creates a graded selfoffset by rising Z relative to the target polyline3d
        /// </summary>
        public static Polyline3d
            OffsetFeatureLineToPolyline(ObjectId oId, ObjectId targetId,
            double z, bool grade, Geometry.Point3d start, Geometry.Point3d end, bool draw)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;
            DocumentLock docl = doc.LockDocument();
            Polyline3d pl3o = new Polyline3d(); //return variable

            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                Polyline3d pl3 = trans.GetObject(oId, OpenMode.ForWrite) as Polyline3d;
                Polyline3d refpl3 = null;
                // CSModel._refId is read and then reset to Null, so a reference line set elsewhere
                // applies to this one call only. It is used only when the height change comes out
                // NaN.
                if (CSModel._refId != ObjectId.Null)
                    refpl3 = trans.GetObject(CSModel._refId, OpenMode.ForRead) as Polyline3d;
                CSModel._refId = ObjectId.Null;
                var plid = targetId;
                // The target may be any Curve; where a probe line from each source vertex meets it
                // in plan gives the XY of the result.
                Curve trg = trans.GetObject(plid, OpenMode.ForRead) as Curve;
                //Get XData
                ResultBuffer xdata = pl3.XData;

                bool closest = true;

                var oldpts = new List<Geometry.Point3d>();
                var targetPts = new List<Geometry.Point3d>();

                // Source vertices between the 3D-nearest stations of start and end are collected
                // in line order.
                var staringDist = pl3.GetDistAtPoint(pl3.GetClosestPointTo(start, false));
                var endingDist = pl3.GetDistAtPoint(pl3.GetClosestPointTo(end, false));
                foreach (ObjectId oid in pl3)
                {
                    PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForWrite, false);
                    if (pvtx.IsErased) continue;
                    var dist = pl3.GetDistAtPoint(pvtx.Position);
                    if (dist >= staringDist && dist <= endingDist)
                        oldpts.Add(pvtx.Position);
                }

                var j = 0;

                foreach (Geometry.Point3d pt in oldpts)
                {
                    Geometry.Point3d tmppt, tmppt2;

                    // Each vertex gets a probe direction perpendicular in plan, rotated -90° about
                    // Z from the bisector of its two segments for an interior vertex, or from its
                    // single segment at either end. Consecutive vertices closer than 0.0001 are
                    // skipped.
                    if (j != oldpts.Count - 1)
                    {
                        if (j != 0)
                        {
                            if (oldpts[j - 1].DistanceTo(pt) < 0.0001)
                            {
                                j++;
                                continue;
                            }

                            var v1kezd = oldpts[j - 1].GetVectorTo(pt);
                            var v1 = v1kezd.GetNormal();
                            var v2kezd = pt.GetVectorTo(oldpts[j + 1]);
                            var v2 = v2kezd.GetNormal();
                            var normal = new Vector3d(v1.X + v2.X, v1.Y + v2.Y, 0).GetNormal();
                            // The probe length of 10 only sets direction, because the intersection
                            // below extends the probe line.
                            tmppt = pt.Add(normal.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis).GetNormal().MultiplyBy(10));
                            tmppt2 = pt;
                        }
                        else
                        {
                            var v2kezd = pt.GetVectorTo(oldpts[j + 1]);
                            var v2 = v2kezd.GetNormal();
                            var normal = new Vector3d(v2.X, v2.Y, 0).GetNormal();
                            tmppt = pt.Add(normal.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis).GetNormal().MultiplyBy(10));
                            tmppt2 = pt;
                        }
                    }
                    else
                    {
                        if (oldpts[j - 1].DistanceTo(pt) < 0.0001)
                        {
                            continue;
                        }

                        var v2kezd = oldpts[j - 1].GetVectorTo(pt);
                        var v2 = v2kezd.GetNormal();
                        var normal = new Vector3d(v2.X, v2.Y, 0).GetNormal();
                        tmppt = pt.Add(normal.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis).GetNormal().MultiplyBy(10));
                        tmppt2 = pt;
                    }

                    Line tmpl = new Line(tmppt2, tmppt);

                    // Create a collection for the results
                    Point3dCollection pts2 = new Point3dCollection();

                    // Intersect.ExtendArgument extends tmpl, not the target, and both are compared
                    // after projection onto the z = 0 plane. The hit is therefore where the
                    // perpendicular meets the target in plan, and only the first hit is used.
                    trg.IntersectWith(
                      tmpl, Intersect.ExtendArgument, new Geometry.Plane(0, 0, 1, 0), pts2, 0, 0
                    );
                    // Vertices with no hit are skipped, so the output may have fewer points than
                    // the source range.
                    if (pts2.Count == 0) { j++; continue; }
                    var p = pts2[0];
                    // dt is the plan distance from the vertex to the hit, obtained by lifting the
                    // hit to the vertex's Z.
                    double dt = pt.DistanceTo(new Geometry.Point3d(p.X, p.Y, pt.Z));

                    // Without grade, z is a fixed rise; with grade, z is a slope multiplied by dt.
                    // Example: grade on, z = 0.02 and dt = 5 give a rise of 0.1, so a vertex at Z
                    // 100 yields Z 100.1.
                    double mdiff = !grade ? z : (z * dt);

                    // A NaN rise, as when z is NaN, switches to a slope read from the reference
                    // line. The probe is intersected with that line in plan, and the hit nearest
                    // the vertex in plan is chosen.
                    if (double.IsNaN(mdiff))
                    {
                        pts2.Clear();
                        refpl3.IntersectWith(
                      tmpl, Intersect.ExtendArgument, new Geometry.Plane(0, 0, 1, 0), pts2, 0, 0
                    );
                        if (pts2.Count == 0) { j++; continue; }

                        var pts = new List<Geometry.Point3d>();
                        foreach (Geometry.Point3d hgh in pts2)
                            pts.Add(hgh);

                        var asdf = pts.OrderBy(x => x.Distance2d(pt)).ToArray()[0];

                        // The line from asdf down to Z 0 is vertical and is extended by the
                        // intersection, so the 3D intersection finds the reference line at asdf's
                        // plan position whatever its height.
                        tmpl = new Line(asdf, new Geometry.Point3d(asdf.X, asdf.Y, 0));
                        pts2.Clear();
                        refpl3.IntersectWith(
                      tmpl, Intersect.ExtendArgument, pts2, 0, 0
                    );
                        if (pts2.Count == 0) { j++; continue; }

                        var fg = pts2[0];
                        var dist = pt.Distance2d(fg);
                        // The slope is the vertex height minus the reference height, over their
                        // plan distance, applied across dt. Example: vertex Z 20, reference Z 19
                        // at plan distance 4, and dt 6 give (20 - 19) / 4 * 6 = 1.5.
                        mdiff = (pt.Z - fg.Z) / dist * dt;

                    }


                    // The result point takes the target's XY and the source vertex height plus the
                    // rise.
                    tmppt = new Geometry.Point3d(p.X, p.Y, pt.Z + mdiff);


                    targetPts.Add(tmppt);

                    j++;
                }

                // The result has one point per source vertex whose probe hit the target, in source
                // order.
                pl3o = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(targetPts.ToArray()),
                                      false);

                //Add XData:
                RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_Featureline");

                // offZ tells the two modes apart in the XData: with grade the value sits in Y as
                // (0, z, 0), and without grade in Z as (0, 0, z).
                var offZ = grade ? new Geometry.Point3d(0, z, 0) : new Geometry.Point3d(0, 0, z);
                var newdata = new TypedValue[]
                {
                    new TypedValue(1001, "ELRILOR_Featureline"),
                    new TypedValue(1000, "Offset"), //Flag for offseted featureline
                    new TypedValue(1005, pl3.Handle), //Handle for original featureline
                    new TypedValue(1011, offZ), //Offsets
                    new TypedValue(1005, trg.Handle)  //Handle for target polyline3d
                };
                pl3o.XData = new ResultBuffer(newdata);



                if (draw)
                {
                    btr.AppendEntity(pl3o);
                    trans.AddNewlyCreatedDBObject(pl3o, true);
                }
                trans.Commit();
            }
            docl.Dispose();
            return pl3o;
        }

        /// <summary>
        /// Grades a featurline on a slope in Z according to d grade %
        /// </summary>
        /// <param name="oId">Object ID</param>
        /// <param name="start">Grading start point </param>
        /// <param name="end">Grading end point</param>
        /// <param name="grade">Grading in %</param>
        /// <param name="refOId">Reference lien to obtain the original profile heights from</param>
        public static Polyline3d GradedFeatureLineOnSlope(ObjectId oId, Geometry.Point3d start, Geometry.Point3d end, double grade, ObjectId refOId, bool reverse)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;
            DocumentLock docl = doc.LockDocument();
            Polyline3d pl3o = new Polyline3d(); //return variable

            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                Polyline3d pl3 = trans.GetObject(oId, OpenMode.ForWrite) as Polyline3d;
                // Reversed, the grading runs from the end: the line and the picks are turned round
                // here, and the line back before the XData is written.
                if (reverse) { pl3.ReverseCurve(); var sw = start; start = end; end = sw; }
                //Get XData
                ResultBuffer xdata = pl3.XData;

                var newpts = new List<Tuple<Geometry.Point3d, int>>(); //The new point list
                var refpts = new List<Geometry.Point3d>(); //The reference points to find the original profile

                double startdist;
                // Point3d.Origin as a pick means no pick was given, so the start falls back to the
                // line's start and the end to its end point. A real pick exactly at the origin is
                // treated the same way.
                if(start != Geometry.Point3d.Origin)
                    startdist = pl3.GetDistAtPoint(pl3.GetClosestPointTo(start, false));
                else startdist = pl3.GetDistAtPoint(pl3.StartPoint);
                double enddist;
                if(end != Geometry.Point3d.Origin)
                    enddist = pl3.GetDistAtPoint(pl3.GetClosestPointTo(end, false));
                else enddist = pl3.GetDistAtPoint(pl3.EndPoint);

                // The reference line supplies the slide origins: each graded vertex moves along
                // the line from its nearest reference vertex.
                var refpolyline = trans.GetObject(refOId, OpenMode.ForRead) as Polyline3d;

                foreach (ObjectId oid in refpolyline)
                {
                    PolylineVertex3d pvtx =
                            (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                    if (pvtx.IsErased) continue;
                    refpts.Add(pvtx.Position);
                }

                // ii counts the live source vertices, so each kept tuple records the index at
                // which its result is written back later.
                int ii = 0;
                foreach (ObjectId oid in pl3)
                {
                    PolylineVertex3d pvtx =
                        (PolylineVertex3d) trans.GetObject(oid, OpenMode.ForRead, false);
                    if (pvtx.IsErased) continue;

                    double dist = pl3.GetDistAtPoint(pvtx.Position);

                    if (dist >= startdist && dist <= enddist)
                        newpts.Add(new Tuple<Geometry.Point3d, int>(pvtx.Position, ii));
                    ii++;
                }

                //Establish a starting point by offsetting the first point by the grade and the distance vertically
                ii =  1;
                
                // The first vertex in range is the fixed anchor. It keeps its position, and each
                // following vertex is placed at the grade from the vertex placed before it.
                var createdpts = new List<Geometry.Point3d>();
                // newpts must hold at least one point, or reading its first item throws.
                var prevz = newpts[ii - 1].Item1.Z;
                var prevpt = newpts[ii - 1].Item1;

                foreach (var x in newpts.Skip(1))
                {
                    //Create a point that shifts the Z value by a given amount
                    var pt = x.Item1;

                    //Sort the ref points by 2d distance to get closest point
                    var closestpt = refpts.OrderBy(xs => CsUtil.distance(xs, pt, false)).ToList()[0];

                    //Grade and height offsets
                    var d = CsUtil.distance(pt, prevpt, false);
                    var g = CsUtil.grade3d(pt, prevpt);      //Original grade
                    // nz is the height the grade calls for over the plan distance from the
                    // previously placed point. Example: prevz 100, d 10 and grade 2 give nz = 100
                    // + 10 * 2 / 100 = 100.2.
                    var nz = prevz + (d * grade / 100); //Expected z

                    var dir = closestpt.GetVectorTo(pt).GetNormal();
                    var origg = CsUtil.grade(closestpt, pt, false); //Original sloped grade

                    // The point slides along the line from the nearest reference vertex until its
                    // Z equals the target nz; a direction with zero Z gives no such point, so that
                    // vertex keeps its original position.
                    var offst = dir.MultiplyBy((nz - closestpt.Z) / dir.Z);
                    pt = closestpt.Add(offst);
                    if (double.IsNaN(pt.Z) || double.IsInfinity(pt.Z))
                    {
                        createdpts.Add(x.Item1);
                        continue;
                    }

                    //Iterate until we find our point with the grade offset

                    while (Math.Abs(CsUtil.grade3d(prevpt, pt) - grade / 100.0) > 0.00001)
                    {
                        // Moving pt changes its plan distance to prevpt, so d and nz are
                        // recomputed from the new position until CsUtil.grade3d from prevpt
                        // matches grade / 100 within 0.00001.
                        d = CsUtil.distance(pt, prevpt, false);
                        nz = prevz + (d * grade / 100.0);
                        offst = dir.MultiplyBy((nz - closestpt.Z) / dir.Z);
                        pt = closestpt.Add(offst);
                    }
                    // prevpt and prevz advance only for a placed point, so the next vertex is
                    // graded from it.
                    if (double.IsInfinity(nz)) continue;
                    createdpts.Add(pt);
                    prevpt = pt;
                    prevz = nz;
                    ii++;



                }
                // The second pass writes createdpts back in order to the vertices after the
                // anchor, up to the last in-range index; the anchor at newpts[0].Item2 is left
                // untouched.
                ii = 0;
                var k = 0;
                foreach (ObjectId oid in pl3)
                {
                    PolylineVertex3d pvtx =
                    (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForWrite, false);
                    if(ii > newpts[0].Item2 && ii <= newpts.Last().Item2)
                    {
                        pvtx.Position = createdpts[k];
                        k++;
                    }
                    ii++;
                }

                if (reverse) pl3.ReverseCurve();
                //Add XData:
                PlanCommand.AddRegAppTableRecord("ELRILOR_Featureline");

                // The tag goes on the source line itself and records GradedSlope, the reference
                // handle and the grade in percent, replacing this application's earlier XData on
                // that line.
                var newdata = new TypedValue[]
                {
                    new TypedValue(1001, "ELRILOR_Featureline"),
                    new TypedValue(1000, "GradedSlope"), //Flag for graded featureline
                    new TypedValue((int) DxfCode.ExtendedDataHandle, refOId.Handle), //handle for the reference line
                    new TypedValue((int) DxfCode.ExtendedDataReal, grade) //Grade
                };
                pl3.XData = new ResultBuffer(newdata);
                trans.Commit();
            }
            docl.Dispose();
            // The source is edited in place; the value returned is the empty Polyline3d created at
            // the start.
            return pl3o;
        }

        /// <summary>
        /// Sets the grade of a polyline3d between given stations relative to the furtherst point
        /// </summary>
        public static Polyline3d GradeFeatureLine(ObjectId oId, Geometry.Point3d start, Geometry.Point3d end, double grade, ObjectId refOId)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;
            DocumentLock docl = doc.LockDocument();
            Polyline3d pl3o = new Polyline3d(); //return variable

            // An exception is caught below and its message is written to the command line. The
            // transaction is then disposed without Commit, so none of its vertex changes are kept.
            try
            {

                using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr = trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                    Polyline3d pl3 = trans.GetObject(oId, OpenMode.ForWrite) as Polyline3d;
                    //Get XData
                    ResultBuffer xdata = pl3.XData;

                    var newpts = new List<Tuple<Geometry.Point3d, int>>(); //The new point list
                    var refpts = new List<Geometry.Point3d>(); //The reference points to find the original profile

                    double startdist;
                    if (start != Geometry.Point3d.Origin)
                        startdist = pl3.GetDistAtPoint(pl3.GetClosestPointTo(start, false));
                    else startdist = pl3.GetDistAtPoint(pl3.StartPoint);
                    // Unlike the slope variant, a missing end falls back to the line's full length
                    // as the end station.
                    double enddist;
                    if (end != Geometry.Point3d.Origin)
                        enddist = pl3.GetDistAtPoint(pl3.GetClosestPointTo(end, false));
                    else enddist = pl3.Length;

                    var refpolyline = trans.GetObject(refOId, OpenMode.ForRead) as Polyline3d;

                    foreach (ObjectId oid in refpolyline)
                    {
                        PolylineVertex3d pvtx =
                                (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                        refpts.Add(pvtx.Position);
                    }

                    int ii = 0;
                    foreach (ObjectId oid in pl3)
                    {
                        PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                        double dist = pl3.GetDistAtPoint(pvtx.Position);

                        if (dist >= startdist && dist <= enddist)
                            newpts.Add(new Tuple<Geometry.Point3d, int>(pvtx.Position, ii));
                        ii++;
                    }

                    //Establish a starting point by offsetting the first point by the grade and the distance vertically
                    ii = 1;

                    var createdpts = new List<Geometry.Point3d>();

                    var prevz = newpts[ii - 1].Item1.Z;
                    var prevpt = newpts[ii - 1].Item1;
                    foreach (var x in newpts)
                    {
                        //Create a point that shifts the Z value by a given amount
                        var pt = x.Item1;

                        //Sort the ref points by 2d distance to get closest point
                        var closestpt = refpts.OrderBy(xs => CsUtil.distance(xs, pt, false)).ToList()[0];
                        // Every in-range vertex, the first included, is regraded independently
                        // with its XY unchanged: Z is the height of the nearest reference vertex
                        // plus grade percent times the distance to it. Example: reference Z 50.00
                        // at distance 4 and grade 2 give 50 + 0.01 * 2 * 4 = 50.08.
                        var newz = closestpt.Z + 0.01 * grade * CsUtil.distance(closestpt, pt, false);


                        createdpts.Add(new Geometry.Point3d(pt.X, pt.Y, newz));
                        prevpt = pt;
                        prevz = newz;
                        ii++;
                    }
                    ii = 0;
                    var k = 0;
                    foreach (ObjectId oid in pl3)
                    {
                        PolylineVertex3d pvtx =
                        (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForWrite, false);
                        // Using >= here includes the first in-range vertex, matching createdpts,
                        // which has one point per item of newpts.
                        if (ii >= newpts[0].Item2 && ii <= newpts.Last().Item2)
                        {
                            pvtx.Position = createdpts[k];
                            k++;
                        }
                        ii++;
                    }

                    //Add XData:
                    PlanCommand.AddRegAppTableRecord("ELRILOR_Featureline");

                    // The source line is tagged Grade, with the reference handle and the grade in
                    // percent.
                    var newdata = new TypedValue[]
                    {
                        new TypedValue(1001, "ELRILOR_Featureline"),
                        new TypedValue(1000, "Grade"), //Flag for graded featureline
                        new TypedValue((int) DxfCode.ExtendedDataHandle, refOId.Handle), //Handle for reference line
                        new TypedValue((int) DxfCode.ExtendedDataReal, grade) //Grade
                    };
                    pl3.XData = new ResultBuffer(newdata);

                    trans.Commit();
                }
            }
            catch(Exception ex)
            {
                doc.Editor.WriteMessage("\n{0}\nFunction cancelled!", ex.Message);
            }
            docl.Dispose();
            return pl3o;
        }

        /// <summary>
        /// Splits a feature line at a point
        /// </summary>
        public static Polyline3d[] SplitFeatureLine(ObjectId oId, Geometry.Point3d pt)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;

            Polyline3d pl3o1 = new Polyline3d(); //return variable
            Polyline3d pl3o2 = new Polyline3d(); //return variable

            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                Polyline3d pl3 = trans.GetObject(oId, OpenMode.ForWrite) as Polyline3d;
                //Get XData
                ResultBuffer xdata = pl3.XData;

                var ptl1 = new List<Geometry.Point3d>();
                var ptl2 = new List<Geometry.Point3d>();

                // The split point is the plan-nearest point on the line, and its station divides
                // the vertices.
                pt = pl3.GetClosestPointTo(pt, Vector3d.ZAxis, false);
                var dist = pl3.GetDistAtPoint(pt);


                // Vertices before that station go to the first part and vertices after it to the
                // second; a vertex exactly at the station goes to both.
                foreach (ObjectId oid in pl3)
                {
                    PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                    //Line 1
                    if (pl3.GetDistAtPoint(pvtx.Position) < dist)
                        ptl1.Add(pvtx.Position);
                    //Line 2
                    else if (pl3.GetDistAtPoint(pvtx.Position) > dist)
                        ptl2.Add(pvtx.Position);
                    else
                    {
                        ptl1.Add(pvtx.Position);
                        ptl2.Add(pvtx.Position);
                    }
                }

                // The split point ends the first part and starts the second. Distinct then removes
                // repeated points, such as a split point equal to a vertex already in the list.
                ptl1.Add(pt);
                ptl2.Insert(0, pt);
                ptl1 = ptl1.Distinct().ToList();
                ptl2 = ptl2.Distinct().ToList();

                pl3o1 = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(ptl1.ToArray()),
                                      false);
                // Both parts carry the source XData. The source is erased in the same transaction,
                // so nothing changes unless Commit is reached.
                pl3o1.XData = xdata;
                btr.AppendEntity(pl3o1);
                trans.AddNewlyCreatedDBObject(pl3o1, true);

                pl3o2 = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(ptl2.ToArray()),
                                      false);
                pl3o2.XData = xdata;
                btr.AppendEntity(pl3o2);
                trans.AddNewlyCreatedDBObject(pl3o2, true);

                pl3.Erase();

                trans.Commit();
            }

            return new Polyline3d[] { pl3o1, pl3o2 };
            

        }

        public static void InsertPointFeatureLine(ObjectId oId, Geometry.Point3d pt)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;
            
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                var polyline = trans.GetObject(oId, OpenMode.ForWrite) as Polyline3d;

                // The new vertex is placed at the plan-nearest point on the line, so it takes the
                // line's own height there.
                var closestpt = polyline.GetClosestPointTo(pt, Vector3d.ZAxis, false);
                var distptline = polyline.GetDistAtPoint(closestpt);

                var prevvtx = new PolylineVertex3d();

                foreach(ObjectId oid in polyline)
                {
                    PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForWrite, false);
                    // The first vertex whose station lies beyond the point marks the segment, and
                    // the new vertex is inserted after the vertex before it. If no vertex lies
                    // beyond, as for a point at the very end, nothing is inserted.
                    if (polyline.GetDistAtPoint(pvtx.Position) > distptline)
                    {
                        PolylineVertex3d newpvtx = new PolylineVertex3d(closestpt);
                        polyline.InsertVertexAt(prevvtx.ObjectId, newpvtx);
                        newpvtx.Close();
                        break;
                    }
                    else
                    {
                        prevvtx = pvtx;
                        pvtx.Close();
                    }
                }
                prevvtx.Close();
                trans.Commit();
            }            
        }

        /// <summary>
        /// Reverses the feature line
        /// </summary>
        public static Polyline3d ReverseFeatureLine(ObjectId oId, bool self)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;
            Polyline3d pl3o = new Polyline3d(); //return variable

            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                Polyline3d pl3 = trans.GetObject(oId, OpenMode.ForWrite) as Polyline3d;
                //Get XData
                ResultBuffer xdata = pl3.XData;

                // Vertices are read in stored order and the list is then reversed, so their
                // positions run in the opposite direction.
                List<PolylineVertex3d> revpts2 = new List<PolylineVertex3d>();

                foreach (ObjectId oid in pl3)
                {
                    PolylineVertex3d revpt = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                    revpts2.Add(revpt);
                    revpt.Close();

                }

                revpts2.Reverse();
                // self chooses between two results. Either the source is reversed in place with
                // ReverseCurve and the empty Polyline3d from the start is returned, or an open
                // reversed copy with the source XData is added and returned.
                if (!self)
                {
                    pl3o = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection
                        (revpts2.Select(x => x.Position).ToArray()), false);
                    pl3o.XData = xdata;

                    btr.AppendEntity(pl3o);
                    trans.AddNewlyCreatedDBObject(pl3o, true);
                }
                else
                {
                    pl3.ReverseCurve();
                }

                trans.Commit();
            }

            return pl3o;
        }

        /// <summary>
        /// Joins two feature lines by adding the points of one to another
        /// </summary>
        public static void JoinFeatureLine(ObjectId oId, ObjectId oId2)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {

                Polyline3d pl3 = trans.GetObject(oId, OpenMode.ForWrite) as Polyline3d;
                Polyline3d pl32 = trans.GetObject(oId2, OpenMode.ForWrite) as Polyline3d;
                int i = 0;
                // The second line's vertices are appended after the first line's last vertex, in
                // their own order, so a straight segment joins the end of the first to the start
                // of the second. For a continuous result the lines must be oriented so that those
                // ends meet.
                foreach (ObjectId oid in pl32)
                {
                    PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                    PolylineVertex3d pvtx2 = new PolylineVertex3d(pvtx.Position);
                    pvtx.Close();
                    pl3.AppendVertex(pvtx2);
                    trans.AddNewlyCreatedDBObject(pvtx2, true);
                    i++;
                    pvtx2.Close();
                }
                // The second line is erased once its points are on the first.
                pl32.Erase();
                trans.Commit();


            }
        }

        /// <summary>
        /// Projects a feature line to surface
        /// </summary>
        /// <param name="oId">Object ID of the feature line</param>
        /// <param name="surface">Surface to project on</param>
        /// <param name="draw">Whether to draw the projected line</param>
        /// <param name="addVtcs">Whether to add vertices at the surface edge intersections</param>
        public static void ProjectFeatureLineToSurface(ObjectId oId, List<SurfaceCmd.facecrlist> surface, bool draw, bool addVtcs)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;
            Polyline3d pl3o = new Polyline3d();
            var colorIndex = 0;
            Polyline3d pl3 = null;
            var ptlist = new List<Geometry.Point3d>();
            try
            {
                using (var trans = doc.Database.TransactionManager.StartOpenCloseTransaction())
                {
                    var btr = trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                    pl3 = trans.GetObject(oId, OpenMode.ForWrite) as Polyline3d;
                    colorIndex = pl3.ColorIndex;
                    //Get XData
                    ResultBuffer xdata = pl3.XData;

                    // With addVtcs, FindPolylineWithSurfaceIntersections first inserts vertices
                    // into the source, and the vertex loop below then projects those as well.
                    if (addVtcs)
                    {
                        FindPolylineWithSurfaceIntersections(ref pl3, surface, trans);
                        pl3.RecordGraphicsModified(true);
                    }

                    foreach (ObjectId oid in pl3)
                    {
                        PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForWrite, false);
                        Geometry.Point3d orgpt = pvtx.Position;
                        Geometry.Point3d newpt;
                        // SurfaceCmd.ponsrf returns a point or null. A vertex with no result keeps
                        // its position and is left out of ptlist.
                        var instersection = SurfaceCmd.ponsrf(orgpt, surface, true);
                        if (instersection != null)
                        {
                            newpt = (Geometry.Point3d) instersection;
                            ptlist.Add(newpt);
                            // Without draw, the source vertices are moved in place. With draw, the
                            // source is left as it was and a new polyline is built from the
                            // projected points.
                            if (!draw)
                            {
                                pvtx.Position = newpt;
                            }
                        }
                        pvtx.Close();
                    }
                    pl3.RecordGraphicsModified(true);

                    if (draw)
                    {

                        pl3o = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(ptlist.ToArray()),
                                              false);
                        pl3o.XData = xdata;
                        btr.AppendEntity(pl3o);
                        trans.AddNewlyCreatedDBObject(pl3o, true);
                    }
                    // The XData buffer read from the source is disposed after its last use.
                    if (xdata != null) xdata.Dispose();

                    trans.Commit();
                }
                // After the commit the source flashes three times, 150 ms highlighted and 150 ms
                // not, about 0.9 s in all.
                for (int i = 0; i < 3; i++)
                {
                    pl3.Highlight();
                    doc.Editor.UpdateScreen();
                    System.Threading.Thread.Sleep(150);
                    pl3.Unhighlight();
                    doc.Editor.UpdateScreen();
                    System.Threading.Thread.Sleep(150);
                }
            }
            catch (Exception ex)
            {
                doc.Editor.WriteMessage("\n{0}\nFunction cancelled!", ex.Message);
            }
        }

        public static void ProjectFeatureLineToProfile(ObjectId oId, ObjectId profId)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;

            string str, str2;
            double scx, sy, scy;
            using (var trans = doc.Database.TransactionManager.StartTransaction())
            {
                var btr = trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                var pl = trans.GetObject(oId, OpenMode.ForRead) as Polyline3d;
                var profile = trans.GetObject(profId, OpenMode.ForRead) as Polyline;
                // The minimum corner of the profile polyline's extents is the origin used to place
                // profile points.
                Geometry.Point3d startingPoint = profile.GeometricExtents.MinPoint;

                ResultBuffer xdata = profile.GetXDataForApplication("CECS_ProfileView");
                // Without CECS_ProfileView XData the method returns before Commit, so nothing is
                // added.
                if (xdata == null) return;
                // Item 0 of the array is the application name, so the stored values start at index
                // 1. They are a string passed to PlanCommand.GetHclFromXrecord, a second string,
                // and three values that double.Parse must accept: scx, sy and scy.
                str = xdata.AsArray()[1].Value.ToString();
                str2 = xdata.AsArray()[2].Value.ToString();
                scx = double.Parse(xdata.AsArray()[3].Value.ToString());
                sy = double.Parse(xdata.AsArray()[4].Value.ToString());
                scy = double.Parse(xdata.AsArray()[5].Value.ToString());

                var xyprofilelist = RalveTro.PlanCommand.GetHclFromXrecord(str);





                var ptlist = new List<Geometry.Point2d>();

                foreach (ObjectId oid in pl)
                {

                    PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                    Geometry.Point3d structure = pvtx.Position;

                    double station, z;

                    // BellaVan.GetStationOffsetHcl returns a station and a z through its out
                    // parameters. A station of -999999 drops the vertex, and the profile height is
                    // the vertex's own Z, not that z output.
                    Geometry.Point3d? ptRet = BellaVan.BellaVan.GetStationOffsetHcl(xyprofilelist, structure, out station, out z);

                    if (station != -999999) ptlist.Add(new Geometry.Point2d(station, structure.Z));
                    pvtx.Close();
                }

                var polyprofile = new Polyline(ptlist.Count);
                var i = 0;

                foreach (var pt in ptlist)
                {
                    // Station and height map into the view as X = station - scx + minimum X and Y
                    // = scy * (Z - sy) + minimum Y. Example: station 120, scx 100, Z 52, sy 50 and
                    // scy 10 with corner (1000, 500) give (1020, 520).
                    polyprofile.AddVertexAt(i,
                        new Geometry.Point2d(pt.X - scx + startingPoint.X, scy * (pt.Y - sy) + startingPoint.Y), 0, 0, 0);
                    i++;
                }

                // The new profile polyline is tagged Profile with the handle of the source 3D
                // polyline.
                var newdata = new TypedValue[]
                {
                        new TypedValue(1001, "ELRILOR_Featureline"),
                        new TypedValue(1000, "Profile"),
                        new TypedValue(1005, pl.Handle)
                };
                polyprofile.XData = new ResultBuffer(newdata);

                btr.AppendEntity(polyprofile);
                trans.AddNewlyCreatedDBObject(polyprofile, true);

                trans.Commit();
            }
        }

        public static void FindPolylineWithSurfaceIntersections(ref Polyline3d poly, List<SurfaceCmd.facecrlist> surface, Transaction trans)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;

            // Vertex ids and positions are collected before any insertion, so the walk covers only
            // the original vertices and inserted ones do not disturb it.
            List<Geometry.Point3d> origpt = new List<Geometry.Point3d>();
            var origids = new List<ObjectId>();
            var plane = new Geometry.Plane(0, 0, 1, 0);
            foreach (ObjectId oid in poly)
            {
                origids.Add(oid);
                PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                origpt.Add(pvtx.Position);
            }

            int j = 0;
            // p0 is the previous original vertex in plan. On the first pass it equals p1, giving a
            // zero-length segment whose crossings all lie within 0.0001 of its ends, so nothing is
            // inserted.
            Geometry.Point2d p0 = origpt[0].Point2D();
            ObjectId vertid = ObjectId.Null;
            foreach (Geometry.Point3d pt in origpt)
            {
                if (j == 0) vertid = origids[0];
                Geometry.Point2d p1 = pt.Point2D();

                //2 pts for reference:
                var facelist = surface.Where(
                    face => face.c.Point2D().GetDistanceTo(CsUtil.mid(p0, p1)) - face.r < 0.5 * p0.GetDistanceTo(p1)).ToList();

                // Faces were prefiltered: a face is kept when the plan distance from face.c to the
                // segment midpoint, less face.r, is under half the segment length. Example:
                // segment length 20, that distance 12 and face.r 5 give 12 - 5 = 7 < 10, so the
                // face is kept.
                var interslist = new List<Geometry.Point3d>();

                foreach (var face in facelist)
                {
                    var t1 = face.t1;
                    var t2 = face.t2;
                    var t3 = face.t3;

                    // Each face is tested against the segment through CsUtil.inters2d using the
                    // pairs t1–t2, t2–t3 and t1–t3. A crossing within 0.0001 in plan of either
                    // segment end is ignored, so existing vertices are not repeated. An accepted
                    // crossing is passed with its pair to SurfaceCmd.prof, whose result is the
                    // point inserted.
                    var p1int =
                        CsUtil.inters2d(new Geometry.Point3d(p0.X, p0.Y, 0),
                                        new Geometry.Point3d(p1.X, p1.Y, 0),
                                                          t1, t2, true);
                    if (p1int != null && p0.GetDistanceTo(
                                p1int.Value.Point2D()) > 0.0001 && p1.GetDistanceTo(
                                p1int.Value.Point2D()) > 0.0001
                                )
                    {

                        p1int = SurfaceCmd.prof(p1int.Value,
                                t1, t2, false);
                        interslist.Add(p1int.Value);
                    }
                    var p2int = CsUtil.inters2d(new Geometry.Point3d(p0.X, p0.Y, 0),
                                        new Geometry.Point3d(p1.X, p1.Y, 0),
                                                          t2, t3, true);
                    if (p2int != null && p0.GetDistanceTo(
                                p2int.Value.Point2D()) > 0.0001 && p1.GetDistanceTo(
                                p2int.Value.Point2D()) > 0.0001
                                )
                    {
                        p2int = SurfaceCmd.prof(p2int.Value,
                                t2, t3, false);
                        interslist.Add(p2int.Value);
                    }

                    var p3int = CsUtil.inters2d(new Geometry.Point3d(p0.X, p0.Y, 0),
                                        new Geometry.Point3d(p1.X, p1.Y, 0),
                                                          t1, t3, true);
                    if (p3int != null && p0.GetDistanceTo(
                                p3int.Value.Point2D()) > 0.0001 && p1.GetDistanceTo(
                                p3int.Value.Point2D()) > 0.0001
                                )
                    {
                        p3int = SurfaceCmd.prof(p3int.Value,
                                t1, t3, false);
                        interslist.Add(p3int.Value);

                    }

                }

                //Sort the ilist by distance
                interslist = interslist.OrderBy(x => x.Point2D().GetDistanceTo(p0)).ToList();

                // New vertices are chained, each going after the one inserted before it and the
                // first after vertid, so they stay in order from p0. A point within 1e-5 in plan
                // of the last inserted one, as when two faces give the same crossing, is skipped.
                var prevpt = p0;
                foreach (var pt2 in interslist)
                {
                    if (prevpt.GetDistanceTo(pt2.Point2D()) > 1e-5)
                    {
                        var v = new PolylineVertex3d(pt2);
                        var newvertid = poly.InsertVertexAt(vertid, v);
                        v.Close();
                        vertid = newvertid;
                        prevpt = pt2.Point2D();
                    }
                }

                // vertid becomes the original vertex at p1, the start of the next segment, so the
                // next insertions go after it.
                p0 = p1;
                vertid = origids[j];
                j++;
            }
            

        }

        public static void FilletFeatureLines(Polyline3d poly1, Geometry.Point3d p1, Polyline3d poly2, Geometry.Point3d p2)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;
            Geometry.Plane plane = new Geometry.Plane(0, 0, 1, 0);
            
            // t is the exponent of the distance weighting applied to picked heights below.
            double t = 1.5f;
            Vector3d pl1Extens = new Vector3d();
            Vector3d pl2Extents = new Vector3d();
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                //We need both polyline's neighboring points
                BlockTableRecord btr = trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                // Both lines are reopened by id in this transaction, so the objects passed in only
                // need valid ObjectIds.
                poly1 = (Polyline3d)trans.GetObject(poly1.ObjectId, OpenMode.ForRead);
                poly2 = (Polyline3d)trans.GetObject(poly2.ObjectId, OpenMode.ForRead);


                // For each line the walk finds the first vertex at or beyond the pick's station
                // that differs from the vertex before it. The unit vector from that previous
                // vertex gives the direction, in line order, of the segment holding the pick.
                var station = poly1.GetDistAtPoint(poly1.GetClosestPointTo(p1, false));
                var startpt = poly1.StartPoint;
                foreach (ObjectId oid in poly1)
                {
                    PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                    if (poly1.GetDistAtPoint(pvtx.Position) >= station && pvtx.Position != startpt)
                    {
                        pl1Extens = startpt.GetVectorTo(pvtx.Position).GetNormal();
                        break;
                    }
                    startpt = pvtx.Position;
                    pvtx.Close();
                }

                var station2 = poly2.GetDistAtPoint(poly2.GetClosestPointTo(p2, false));
                startpt = poly2.StartPoint;
                foreach (ObjectId oid in poly2)
                {
                    PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                    if (poly2.GetDistAtPoint(pvtx.Position) >= station2 && pvtx.Position != startpt)
                    {
                        pl2Extents = startpt.GetVectorTo(pvtx.Position).GetNormal();
                        break;
                    }
                    startpt = pvtx.Position;
                    pvtx.Close();
                }

                

                //Check if the direction is correct using intersection point:
                var inters = CsUtil.inters2d(p1, p1.Add(pl1Extens), p2, p2.Add(pl2Extents), false);
                // Each direction is flipped when moving along it leads away from where the two
                // direction lines cross in plan, so that both point from their pick toward that
                // crossing. Without a crossing, the directions stay as found.
                if (inters != null)
                {
                    if (((Geometry.Point3d)inters).Point2D().GetDistanceTo(p1.Point2D())
                        < ((Geometry.Point3d) inters).Point2D().GetDistanceTo(p1.Add(pl1Extens).Point2D()))
                        pl1Extens = pl1Extens.Negate();

                    if (((Geometry.Point3d) inters).Point2D().GetDistanceTo(p2.Point2D())
                        < ((Geometry.Point3d) inters).Point2D().GetDistanceTo(p2.Add(pl2Extents).Point2D()))
                        pl2Extents = pl2Extents.Negate();
                }

                var opt = new PromptPointOptions("\nPick point");
                opt.AllowNone = true;
                
                // The picks go into the shared fields before the monitor is attached, since
                // Editor_PointMonitor draws from them on every cursor move.
                _startPt = p1;
                _endPt = p2;
                
                doc.Editor.PointMonitor += 
                    new PointMonitorEventHandler(Editor_PointMonitor);

                PromptPointResult pres = doc.Editor.GetPoint(opt);
                // Picking repeats until the prompt ends with any status other than OK, such as
                // Enter, which AllowNone permits, or Esc.
                while (pres.Status == PromptStatus.OK)
                {

                    var pt = pres.Value;
                    double s1 = _startPt.Point2D().GetDistanceTo(pt.Point2D());
                    // z1 and z2 extend each line from its pick: the Z part of its unit direction
                    // times the plan distance to the new point.
                    double z1 = _startPt.Z + pl1Extens.Z * s1;
                    double s2 = _endPt.Point2D().GetDistanceTo(pt.Point2D());
                    double z2 = _endPt.Z + pl2Extents.Z * s2;
                    // Heights blend inversely to distance, with z1 weighted by s2^t and z2 by
                    // s1^t. Example: s1 = 2, s2 = 8, t = 1.5, z1 = 10 and z2 = 12 give (10 * 22.63
                    // + 12 * 2.83) / 25.46 ≈ 10.22, close to z1 because the point is near the
                    // first pick.
                    var beta = (z1 * Math.Pow(s2, t) + z2 * Math.Pow(s1, t)) /
                                (Math.Pow(s2, t) + Math.Pow(s1, t));
                    _ptlista.Add(new Geometry.Point3d(pt.X, pt.Y, beta));
                    
                    pres = doc.Editor.GetPoint(opt);
                }

                // With at least one pick the list becomes start, picks, end: [a, b] turns into [a,
                // b, E], then [E, b, a], then [E, b, a, S], and finally [S, a, b, E].
                if (_ptlista.Count != 0)
                {
                    _ptlista.Add(_endPt);
                    _ptlista.Reverse();
                    _ptlista.Add(_startPt);
                    _ptlista.Reverse();

                    Polyline3d pl3n = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(_ptlista.ToArray()),
                                      false);
                    // The connecting line carries the first line's XData.
                    pl3n.XData = poly1.XData;

                    btr.AppendEntity(pl3n);
                    trans.AddNewlyCreatedDBObject(pl3n, true);
                }
                
                trans.Commit();
            }

            // After the transaction the handler is detached, the previews are cleared and _ptlista
            // is emptied, so the next fillet starts with an empty list.
            doc.Editor.PointMonitor -=
                    new PointMonitorEventHandler(Editor_PointMonitor);
            SurfaceCmd.ClearTransientGraphics();
            _ptlista.Clear();
        }

        public static void CreateIsland(ObjectId oId)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;

            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                var btr = trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                var pl3 = trans.GetObject(oId, OpenMode.ForWrite) as Polyline3d;
                //Get XData
                ResultBuffer xdata = pl3.XData;

                var ptlist = new List<Geometry.Point3d>();
                foreach (ObjectId oid in pl3)
                {
                    PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                    ptlist.Add(pvtx.Position);
                    pvtx.Close();
                }

                var faces = new List<Face>();
                // SurfaceManager.FillPolylineWithTriangles fills faces from the vertex positions,
                // and each Face it returns is added to the current space.
                SurfaceManager.FillPolylineWithTriangles(ptlist, ref faces, true);

                foreach (var f in faces)
                {
                    btr.AppendEntity(f);
                    trans.AddNewlyCreatedDBObject(f, true);
                }


                trans.Commit();
            }
        }

        /// <summary>
        /// Draws a simple profile of a 3D polyline at pt. The parts are a frame as wide as the
        /// line's length and as tall as its height span times vegzag, a tick and label for each
        /// whole height, and the profile with stations along X and heights scaled by vegzag along
        /// Y.
        /// </summary>
        public static void CreateSelfProfile(Geometry.Point3d pt, Polyline3d plinija,
            double vegzag = 10)
        {
            Document doc = AcCoreApp.DocumentManager.MdiActiveDocument;
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                ResultBuffer xdata = plinija.XData;

                var coordchn = true;
                //Step 1 Get points of Polyline3d
                //Step 2 Set starting corner of cooss-section viewpointtype
                var pto = new List<Geometry.Point2d>(); //Polyline points
                var orgpts = new List<Geometry.Point3d>();
                foreach (ObjectId oid in plinija)
                {
                    PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForRead, false);
                    orgpts.Add(pvtx.Position);
                    pvtx.Close();
                }

                //Step 3 Find horizontal extents
                var extent = plinija.GetDistanceAtParameter(plinija.EndParam) - plinija.GetDistanceAtParameter(plinija.StartParam);
                // goodpts is the vertex heights sorted ascending, so First is the lowest and Last
                // the highest; the query is evaluated again at each use.
                var goodpts = orgpts.OrderBy(x => { return x.Z; }).Select(x => { return x.Z; });

                // The height span is counted in whole units: the floor of the top plus one, minus
                // the floor of the bottom. Example: heights 101.3 to 104.8 give 104 + 1 - 101 = 4.
                var vertExtent = Math.Floor(goodpts.Last()) + 1 - Math.Floor(goodpts.First());

                SurfaceCmd.AddRegAppTableRecord("ELRILOR_SimpleProfile");

                // The frame's corners run counter-clockwise from pt, extent wide and vertExtent *
                // vegzag tall.
                var newpl = new Polyline(4);
                var plane = new Geometry.Plane(0, 0, 1, 0);
                newpl.AddVertexAt(0, pt.Point2D(), 0, 0, 0);
                newpl.AddVertexAt(1, pt.Add(new Vector3d(extent, 0, 0)).Point2D(), 0, 0, 0);
                newpl.AddVertexAt(2, pt.Add(new Vector3d(extent, vertExtent * vegzag, 0)).Point2D(), 0, 0, 0);
                newpl.AddVertexAt(3, pt.Add(new Vector3d(0, vertExtent * vegzag, 0)).Point2D(), 0, 0, 0);
                newpl.Closed = true;
                newpl.ColorIndex = 8;
                // The frame's XData keeps the source handle, the base height floor(lowest Z) and
                // vegzag as a 16-bit integer, which drops any fraction.
                newpl.XData =
                    new ResultBuffer(new TypedValue[]
                    {
                        new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_SimpleProfile"),
                        new TypedValue((int)DxfCode.ExtendedDataHandle, plinija.Handle),
                        new TypedValue((int)DxfCode.ExtendedDataReal, Math.Floor(goodpts.First())),
                        new TypedValue((int)DxfCode.ExtendedDataInteger16, (short)vegzag)
                    });

                // The frame is appended before the profile is built because an entity gets its
                // handle when it is added to the database, and the profile's XData refers to that
                // handle.
                btr.AppendEntity(newpl);
                trans.AddNewlyCreatedDBObject(newpl, true);

                //Step 4 Add stations
                for (int i = (int)Math.Floor(goodpts.First()); i <= (int)Math.Floor(goodpts.First()) + vertExtent; i++)
                {
                    // There is one tick per whole height from the base to base + vertExtent,
                    // vertExtent + 1 in all. Each is a 1-unit line left of the frame at pt.Y +
                    // vegzag * (i - base), with a right-justified label 0.2 further left, such as
                    // 101.00 for i = 101.
                    var linia = new DatabaseServices.Line(new Geometry.Point3d(pt.X,
                                            pt.Y + vegzag * (i - Math.Floor(goodpts.First())), 0),
                        new Geometry.Point3d(pt.X - 1, pt.Y + vegzag * (i - Math.Floor(goodpts.First())), 0));
                    linia.ColorIndex = 9;
                    btr.AppendEntity(linia);
                    trans.AddNewlyCreatedDBObject(linia, true);

                    var newtext = new DBText();
                    newtext.Position = new Geometry.Point3d(pt.X - 1.2,
                        pt.Y + vegzag * (i - Math.Floor(goodpts.First())), 0);
                    newtext.Justify = AttachmentPoint.MiddleRight;
                    newtext.Rotation = 0;
                    // Text with a justification other than Left is placed by AlignmentPoint, so
                    // that point is set to the same position.
                    newtext.AlignmentPoint = newtext.Position;
                    newtext.TextString = $"{i:F2}";
                    newtext.Height = 1.0;
                    btr.AppendEntity(newtext);
                    trans.AddNewlyCreatedDBObject(newtext, true);
                }

                double mds = 0;
                var j = 0;
                Geometry.Point3d prevpt = Geometry.Point3d.Origin;

                //Step 5 Transpose Polyline on linetype ucs
                foreach (ObjectId oid in plinija)
                {
                    PolylineVertex3d pvtx = (PolylineVertex3d)trans.GetObject(oid, OpenMode.ForWrite, false);
                    Geometry.Point3d transp = pvtx.Position;
                    pvtx.Close();

                    // mds sums CsUtil.distance between consecutive vertices, giving the station at
                    // each vertex. Y is the height above the base times vegzag; example: vegzag
                    // 10, base 101 and Z 102.5 give Y 15.
                    if (j != 0)
                        mds += CsUtil.distance(transp, prevpt, false);

                    pto.Add(
                        new Geometry.Point2d(mds,
                        vegzag * (transp.Z - Math.Floor(goodpts.First()))));
                    prevpt = transp;
                    j++;
                }

                var newpo = new Polyline(pto.Count);

                var k = 0;
                foreach (var pto1 in pto)
                {
                    // Each profile point is shifted by pt so that the profile sits in the frame
                    // drawn above.
                    newpo.AddVertexAt(k, pt.Point2D().Add(pto1.GetAsVector()), 0, 0, 0);
                    k++;
                }

                // The profile's XData links it to the frame through the frame's handle.
                newpo.XData =
                    new ResultBuffer(new TypedValue[]
                    {
                        new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_SimpleProfile"),
                        new TypedValue((int)DxfCode.ExtendedDataHandle, newpl.Handle)
                    });

                btr.AppendEntity(newpo);
                trans.AddNewlyCreatedDBObject(newpo, true);


                trans.Commit();
            }
        }

        /// <summary>
        /// Runs on each cursor move while FilletFeatureLines is picking. It draws transient white
        /// lines from _startPt through each point in _ptlista to the cursor, and from the cursor to
        /// _endPt.
        /// </summary>
        static void Editor_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            Geometry.Point3d pt = e.Context.ComputedPoint;
            // The previous preview is cleared and a new collection started, so only the current
            // chain is shown.
            SurfaceCmd.ClearTransientGraphics();
            // Use an empty DBObjectCollection to hold our transient graphics
            SurfaceCmd._transientgraphics = new DBObjectCollection();

            // Get the TransientManager instance
            Autodesk.AutoCAD.GraphicsInterface.TransientManager tm =
                                                    Autodesk.AutoCAD.GraphicsInterface.TransientManager.CurrentTransientManager;
            var orgpt = _startPt;
            foreach (Geometry.Point3d p in _ptlista)
            {
                Autodesk.AutoCAD.DatabaseServices.
                    Line l = new DatabaseServices.Line(orgpt, p);
                l.Color = Color.FromRgb(255, 255, 255);
                SurfaceCmd._transientgraphics.Add(l);
                // Transient graphics must be added to the TransientManager:
                tm.AddTransient(l, Autodesk.AutoCAD.GraphicsInterface.TransientDrawingMode.Main,
                                128, new IntegerCollection());

                orgpt = p;
            }

            //Add the last point:
            Autodesk.AutoCAD.DatabaseServices.
                    Line l2 = new DatabaseServices.Line(orgpt, pt);
            l2.Color = Color.FromRgb(255, 255, 255);
            SurfaceCmd._transientgraphics.Add(l2);
            tm.AddTransient(l2, Autodesk.AutoCAD.GraphicsInterface.TransientDrawingMode.Main,
                128, new IntegerCollection());


            // The last segment joins the cursor to the second pick, so the preview always spans to
            // the other line.
            l2 = new DatabaseServices.Line(pt, _endPt);
            l2.Color = Color.FromRgb(255, 255, 255);
            SurfaceCmd._transientgraphics.Add(l2);
            tm.AddTransient(l2, Autodesk.AutoCAD.GraphicsInterface.TransientDrawingMode.Main,
                128, new IntegerCollection());

        }


        /// <summary>
        /// _ptlista gathers the fillet points in pick order. Editor_PointMonitor reads it, and
        /// FilletFeatureLines empties it when done.
        /// </summary>
        public static List<Geometry.Point3d> _ptlista = new List<Geometry.Point3d>();
    }
}
