/*
 * Checks and rebuilds a road alignment stored as rows, each holding a hex handle of a drawing
 * curve, its station, its length and a direction flag, where "F" means the curve is run from
 * StartPoint to EndPoint. TestTangency and AlignmentDesignCheck both load those rows through
 * PlanCommand.GetHclFromXrecord, open the curves for reading and walk them in row order. The first
 * compares each element's entry tangent with the previous element's exit tangent, and the second
 * tests arc radii and spiral parameters against fixed minimums. RecalculateAlignment erases the
 * stored elements and rebuilds lines and curves from a tangent polyline, collecting the new ids in
 * the shared PlanCommand._objIdCollection. It must then order, write, and update stations, edges
 * and labels in that sequence; UpdateEdges erases and re-creates the offset edge groups of one
 * alignment.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using BellaVan;

using System;
using System.Collections.Generic;
using System.Linq;

using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace RalveTro
{
    public partial class CSAlignment
    {
        /// <summary>
        /// Returns true when no checked join fails. Each failing join adds the entry point of the
        /// later element to ptList and makes the result false, and the walk carries on so that all
        /// bad joins are reported. At least one row is needed, and every handle must resolve to a
        /// Curve or the cast throws.
        /// </summary>
        public static bool TestTangency(string osovina, out List<Point3d> ptList)
        {
            var doc = AcApp.DocumentManager.MdiActiveDocument;

            ptList = new List<Point3d>();
            Plane plane2 = new Plane(0.0, 0.0, 1.0, 0.0);
            Polyline hclPol = new Polyline();
            List<string[]> HclAndDirections = PlanCommand.GetHclFromXrecord(osovina);
            ObjectIdCollection ents = new ObjectIdCollection();
            List<bool> dir = new List<bool>();
            List<Curve> curves = new List<Curve>();

            double hclStal0 = double.Parse(HclAndDirections[0][1]);
            double hclStaiLast = double.Parse(HclAndDirections.Last()[2]);

            bool test = true;

            // A point tolerance of 0.000135 and a vector tolerance of 0.000020 decide how far two
            // tangents may differ and still count as codirectional at a join.
            Tolerance tol = new Tolerance(0.000135, 0.000020);

            // Builds parallel lists where ents[i] and dir[i] belong to row i. The later loop
            // indexes dir with the same counter it uses for curves, so their order must match.
            // Convert.ToInt64 with base 16 throws on a handle that is not hex.
            for (int i = 0; i < HclAndDirections.Count; i++)
            {
                string[] item = HclAndDirections[i];
                string hand = item[0];
                double stat = double.Parse(item[1]);
                double length = double.Parse(item[2]);
                bool d = item[3] == "F";
                long hex = Convert.ToInt64(hand, 16);
                Handle handle = new Handle(hex);
                ObjectId eid = doc.Database.GetObjectId(false, handle, 0);
                ents.Add(eid);
                dir.Add(d);
            }
            using (Transaction tr = (Transaction)doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                foreach (ObjectId ent in ents)
                {
                    Curve curve = (Curve)tr.GetObject(ent, OpenMode.ForRead);
                    curves.Add(curve);
                }

                Point3d lastPt = dir[0] == true ? curves[0].StartPoint : curves[0].EndPoint;
                Point3d startPt = lastPt;
                LineSegment3d ls3d = new LineSegment3d();

                Curve lastCrv = curves[0];
                Vector3d firstTanForCrv = lastCrv.GetFirstDerivative(lastCrv.StartPoint);
                // ltan2 starts as the X axis, but it is only read from the second element on,
                // after the first pass has replaced it with that element's exit tangent.
                Vector3d lastTan = Vector3d.XAxis;
                Vector3d tan1 = firstTanForCrv;
                Vector3d ltan2 = lastTan;

                bool R_value = false;

                int i38a = 0;
                foreach (Curve cc in curves)
                {
                    if (cc.GetType() == typeof(Polyline))
                    {
                        // A polyline with DUCKPLAN xdata is treated as a spiral. Value 1 is a
                        // point packing the spiral parameter Ls, a radius R1 and a length l, and
                        // value 2 is the start tangent direction. Without the xdata, the
                        // polyline's own derivatives at its two ends are used.
                        ResultBuffer rbSpirala = cc.GetXDataForApplication("DUCKPLAN");
                        firstTanForCrv = cc.GetFirstDerivative(cc.StartPoint);
                        lastTan = cc.GetFirstDerivative(cc.EndPoint);
                        if (rbSpirala != null)
                        {
                            double Ls = ((Point3d)rbSpirala.AsArray()[1].Value)[0];
                            double R1 = ((Point3d)rbSpirala.AsArray()[1].Value)[1];
                            bool Spirala_sa_r = R1 == 0 ? false : true;
                            double l = ((Point3d)rbSpirala.AsArray()[1].Value)[2];
                            // The exit tangent is the start tangent turned by thD = Ls²/(2·l²)
                            // radians, clockwise for positive Ls. For example, Ls = 60 and l = 120
                            // give teta = 3600/120 = 30 and thD = 30/240 = 0.125 rad.
                            double teta = Ls * Ls / l;
                            double thD = teta / (2 * l);
                            firstTanForCrv = ((Point3d)rbSpirala.AsArray()[2].Value).GetAsVector();
                            lastTan = firstTanForCrv.RotateBy(-1 * Math.Sign(Ls) * thD, Vector3d.ZAxis);
                            // With a non-zero R1, the stored start tangent is also turned by
                            // Ls²/(2·R1²) in the same sense. lastTan is still computed from the
                            // unturned vector, because it is set before firstTanForCrv is rotated.
                            if (Spirala_sa_r)
                            {
                                double teta1 = (Ls * Ls) / R1;
                                lastTan = firstTanForCrv.RotateBy(-1 * Math.Sign(Ls) * thD, Vector3d.ZAxis);
                                firstTanForCrv = firstTanForCrv.RotateBy(-1 * Math.Sign(Ls) * teta1 / (2 * R1), Vector3d.ZAxis);
                            }
                        }
                        // For a reversed element, the entry and exit tangents swap and both flip,
                        // so tangents always point along the direction of travel. The arc branch
                        // does the same inline.
                        if (!dir[i38a])
                        {
                            Vector3d v = lastTan;
                            lastTan = firstTanForCrv;
                            firstTanForCrv = v;
                            firstTanForCrv = firstTanForCrv.Negate();
                            lastTan = lastTan.Negate();
                        }

                        // The first element has no predecessor, so only later joins are compared
                        // against ltan2, the previous element's exit tangent.
                        if (i38a != 0)
                        {
                            if (!ltan2.IsCodirectionalTo(firstTanForCrv, tol))
                            {
                                // The reported point is where the element is entered: StartPoint
                                // when it is run forward, EndPoint when it is reversed.
                                Point3d cntPt = dir[i38a] == true ? cc.StartPoint : cc.EndPoint;
                                ptList.Add(cntPt);
                                test = false;
                            }
                        }
                    }

                    else if (cc.GetType() == typeof(Arc))
                    {
                        firstTanForCrv = dir[i38a] == true ? cc.GetFirstDerivative(cc.StartPoint) : cc.GetFirstDerivative(cc.EndPoint).Negate();
                        lastTan = dir[i38a] == true ? cc.GetFirstDerivative(cc.EndPoint) : cc.GetFirstDerivative(cc.StartPoint).Negate();
                        if (i38a != 0)
                        {
                            if (!ltan2.IsCodirectionalTo(firstTanForCrv, tol))
                            {
                                Point3d cntPt = dir[i38a] == true ? cc.StartPoint : cc.EndPoint;
                                ptList.Add(cntPt);
                                test = false;
                            }
                        }
                    }

                    else if (cc.GetType() == typeof(Line))
                    {
                        Line l = (Line)cc;
                        // A line's tangent is its own chord vector taken in the travel direction,
                        // and it is the same at both ends.
                        firstTanForCrv = dir[i38a] == true ? cc.StartPoint.GetVectorTo(cc.EndPoint) : cc.EndPoint.GetVectorTo(cc.StartPoint);
                        lastTan = firstTanForCrv;

                        if (i38a != 0)
                        {
                            // A join between two lines is not compared. A line is only checked
                            // when it follows a polyline or an arc.
                            if (lastCrv.GetType() != typeof(Line))
                            {
                                if (!ltan2.IsCodirectionalTo(firstTanForCrv, tol))
                                {
                                    Point3d cntPt = dir[i38a] == true ? cc.StartPoint : cc.EndPoint;
                                    ptList.Add(cntPt);
                                    test = false;
                                }
                            }
                        }
                    }
                    // These carry the current element's tangents into the next pass, where ltan2
                    // becomes the reference for that join.
                    tan1 = firstTanForCrv;
                    ltan2 = lastTan;
                    lastCrv = cc;
                    i38a++;

                }
                lastPt = dir[dir.Count - 1] == true ? curves.Last().EndPoint : curves.Last().StartPoint;

                tr.Commit();
            }
            return test;
        }
        /// <summary>
        /// Returns false when any arc has a radius below Rm1 (250) or any DUCKPLAN spiral has |Ls|
        /// below Rm2 (125). For example, an arc of radius 200 fails, and so does a spiral with Ls =
        /// -100. Lines and polylines without that xdata are not tested, and the loop visits every
        /// element instead of stopping at the first failure.
        /// </summary>
        public static bool AlignmentDesignCheck (string osovina, string niveleta, double Vd, out List<Entity> confList)
        {
            var doc = AcApp.DocumentManager.MdiActiveDocument;

            confList = new List<Entity>();
            Plane plane2 = new Plane(0.0, 0.0, 1.0, 0.0);
            Polyline hclPol = new Polyline();
            List<string[]> HclAndDirections = PlanCommand.GetHclFromXrecord(osovina);
            ObjectIdCollection ents = new ObjectIdCollection();
            List<bool> dir = new List<bool>();
            List<Curve> curves = new List<Curve>();

            // Design parameters
            double Rm1 = 250;
            double Rm2 = 125;
            double Rm3 = 160;
            double Rm30 = 320;
            double Rh = 1500;
            double imax = 6;
            double ibv = 2500;
            double If = 3500;
            double s = 3.25;
            double slv = 115;
            double Rh0 = 480;

            double hclStal0 = double.Parse(HclAndDirections[0][1]);
            double hclStaiLast = double.Parse(HclAndDirections.Last()[2]);

            bool test = true;

            Tolerance tol = new Tolerance(0.000001, 0.00001);

            // Same row parsing as in TestTangency: each row's hex handle is resolved in the
            // current database, and "F" marks a forward element.
            for (int i = 0; i < HclAndDirections.Count; i++)
            {
                string[] item = HclAndDirections[i];
                string hand = item[0];
                double stat = double.Parse(item[1]);
                double length = double.Parse(item[2]);
                bool d = item[3] == "F";
                long hex = Convert.ToInt64(hand, 16);
                Handle handle = new Handle(hex);
                ObjectId eid = doc.Database.GetObjectId(false, handle, 0);
                ents.Add(eid);
                dir.Add(d);
            }
            using (Transaction tr = (Transaction)doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                foreach (ObjectId ent in ents)
                {
                    Curve curve = (Curve)tr.GetObject(ent, OpenMode.ForRead);
                    curves.Add(curve);
                }

                Point3d lastPt = dir[0] == true ? curves[0].StartPoint : curves[0].EndPoint;
                Point3d startPt = lastPt;
                LineSegment3d ls3d = new LineSegment3d();

                Curve lastCrv = curves[0];
                Vector3d firstTanForCrv = lastCrv.GetFirstDerivative(lastCrv.StartPoint);
                Vector3d lastTan = Vector3d.XAxis;
                Vector3d tan1 = firstTanForCrv;
                Vector3d ltan2 = lastTan;

                bool R_value = false;

                int i38a = 0;
                foreach (Curve cc in curves)
                {
                    if (cc.GetType() == typeof(Polyline))
                    {
                        ResultBuffer rbSpirala = cc.GetXDataForApplication("DUCKPLAN");
                        firstTanForCrv = cc.GetFirstDerivative(cc.StartPoint);
                        lastTan = cc.GetFirstDerivative(cc.EndPoint);
                        if (rbSpirala != null)
                        {
                            double Ls = ((Point3d)rbSpirala.AsArray()[1].Value)[0];
                            double R1 = ((Point3d)rbSpirala.AsArray()[1].Value)[1];
                            bool Spirala_sa_r = R1 == 0 ? false : true;
                            double L = ((Point3d)rbSpirala.AsArray()[1].Value)[2];
                            double S1A = Spirala_sa_r == false ? Ls * Ls / L : Ls * Ls / L - (Ls * Ls) / R1;
                            double teta1A = S1A / (2 * L);
                            // The sign of Ls only gives the turning side, so the minimum is
                            // compared with its absolute value.
                            if (Math.Abs(Ls) < Rm2) test = false;
                        }
                    }
                    else if (cc.GetType() == typeof(Arc))
                    {
                        firstTanForCrv = dir[i38a] == true ? cc.GetFirstDerivative(cc.StartPoint) : cc.GetFirstDerivative(cc.EndPoint).Negate();
                        lastTan = dir[i38a] == true ? cc.GetFirstDerivative(cc.EndPoint) : cc.GetFirstDerivative(cc.StartPoint).Negate();
                        // Radius is the unsigned arc radius and is compared directly with Rm1, so
                        // the element's direction does not affect this test.
                        if (((Arc)cc).Radius < Rm1) test = false;
                    }

                    else if (cc.GetType() == typeof(Line))
                    {
                        Line l = (Line)cc;

                        firstTanForCrv = dir[i38a] == true ? cc.StartPoint.GetVectorTo(cc.EndPoint) : cc.EndPoint.GetVectorTo(cc.StartPoint);
                        lastTan = firstTanForCrv;
                    }

                    i38a++;

                }
            }
            return test;
        }



        /// <summary>
        /// Rebuilds the alignment from the edited tangent polyline. It erases the old elements,
        /// builds new lines and curves at each vertex, writes the alignment back to the dictionary,
        /// then refreshes stations, offset edges and labels. Returns -1, before the old elements are
        /// erased, when tanPol has no CECS_DynamicHcl xdata.
        /// </summary>
        public static int RecalculateAlignment(string osovina, Polyline tanPol)
        {
            var doc = AcApp.DocumentManager.MdiActiveDocument;

            int hr = 0;
            List<string[]> HclAndDirections = PlanCommand.GetHclFromXrecord(osovina);
            // When no stored record exists, one is written from PlanCommand._activehcl. It holds
            // the alignment name, the first row's station, and then, per row, a handle, a station,
            // a length and a direction stored as 1 for "F" and 0 otherwise. It goes under key
            // osovina in ELRILOR_Alignments, and the active rows are then used as the element
            // list.
            if (HclAndDirections == null)
            {
                List<TypedValue> data = new List<TypedValue>();
                data.Add(new TypedValue((int)DxfCode.Text, osovina));
                data.Add(new TypedValue((int)DxfCode.Real, double.Parse(PlanCommand._activehcl[0][1])));
                foreach (string[] item in PlanCommand._activehcl)
                {
                    data.Add(new TypedValue((int)DxfCode.Handle, item[0])); //handle
                    data.Add(new TypedValue((int)DxfCode.Real, double.Parse(item[1])));   //Station
                    data.Add(new TypedValue((int)DxfCode.Real, double.Parse(item[2])));   //Length
                    short temp1 = item[3] == "F" ? (short)1 : (short)0;
                    data.Add(new TypedValue((int)DxfCode.Int8, temp1));    //Direction
                }
                NOD.writeXRecord("ELRILOR_Alignments", osovina, new ResultBuffer(data.ToArray()), false);
                HclAndDirections = PlanCommand._activehcl;
            }

            ObjectIdCollection ids = new ObjectIdCollection();
            List<bool> Directions = new List<bool>();
            List<Curve> curvesList = new List<Curve>();
            Point3d oldLast = Point3d.Origin;
            Point3d oldNext = Point3d.Origin;
            // Resolves every row to an ObjectId so the old elements can be erased; the direction
            // list is filled alongside it.
            for (int r = 0; r < HclAndDirections.Count; r++)
            {
                string[] curveInfo = HclAndDirections[r];
                string curveHandle = curveInfo[0];
                double curveStat = double.Parse(curveInfo[1]);
                double length = double.Parse(curveInfo[2]);
                bool dir = curveInfo[3] == "F" ? true : false;
                long hex = Convert.ToInt64(curveHandle, 16);
                Handle handle = new Handle(hex);
                ObjectId eid = doc.Database.GetObjectId(false, handle, 0);
                ids.Add(eid);
                Directions.Add(dir);
            }
            // The first row's station becomes the starting station of the rebuilt alignment when
            // it is written back.
            double stat = double.Parse(HclAndDirections[0][1]);
            List<Point3d> tanPts = new List<Point3d>();
            List<Point3d> Centers = new List<Point3d>();
            string astrLayer = "0";
            int astrColor = 1;
            ResultBuffer fillet = tanPol.GetXDataForApplication("CECS_DynamicHcl");
            if (fillet == null) return -1;
            using (Transaction tr = (Transaction)doc.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                // Each old element is erased in one transaction, and its layer and colour are
                // remembered; the last one read styles all new pieces at the end. A failure on one
                // handle is only printed to debug output, and the remaining elements are still
                // erased.
                foreach (ObjectId item in ids)
                {
                    try
                    {
                        Entity ent = (Entity)tr.GetObject(item, OpenMode.ForRead);

                        astrLayer = ent.Layer;
                        astrColor = ent.ColorIndex;
                        if (!ent.IsErased)
                        {
                            ent.UpgradeOpen();
                            ent.Erase(true);
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        System.Diagnostics.Debug.Print(ex.Message);
                    }
                }
                tr.Commit();
            }
            List<Point3d> cpts = new List<Point3d>();
            for (int cp = 0; cp < tanPol.NumberOfVertices; cp++)
            {
                cpts.Add(tanPol.GetPoint3dAt(cp));
            }
            // After the first two values are skipped, entry k is a point for vertex k + 1 of
            // tanPol. Its X, Y and Z go to ConstructARA, and Y equal to zero means no curve at
            // that vertex. tanPol needs at least two more vertices than there are entries, or
            // cpts[counter + 1] runs out of range.
            List<TypedValue> pt3dList = fillet.AsArray().ToList();
            pt3dList = pt3dList.Skip(2).ToList();
            ObjectId newOid = ObjectId.Null;
            int counter = 1;
            Point3d hc2 = cpts[0];
            // Cleared so it ends up holding only this rebuild's pieces. ConstructARA and the
            // tangent lines below append to it, and it feeds both the ordering and the final
            // restyle.
            PlanCommand._objIdCollection.Clear();
            foreach (TypedValue pt3d in pt3dList)
            {
                // l runs from the previous vertex to p1, and l1 from the next vertex back to p1.
                // fi is the angle between the incoming and outgoing legs, which is 0 for a
                // straight continuation.
                Point3d p1 = cpts[counter];
                Line l = new Line(cpts[counter - 1], p1);
                Line l1 = new Line(cpts[counter + 1], p1);
                Vector3d v = p1.GetVectorTo(cpts[counter + 1]);
                double fi = cpts[counter - 1].GetVectorTo(p1).GetAngleTo(v);

                Point3d[] pt3ds;
                if (((Point3d)pt3d.Value).Y != 0)
                {
                    // pt3ds[0] is where the curve at p1 begins and pt3ds[1] is where it ends.
                    pt3ds = PlanCommand.ConstructARA(((Point3d)pt3d.Value).X, ((Point3d)pt3d.Value).Y, ((Point3d)pt3d.Value).Z, fi, p1,
                        CsUtil.mid(l), CsUtil.mid(l1), l, l1, false);
                }
                else
                {
                    // With no curve, both points are the vertex itself, so the neighbouring
                    // tangent lines meet at p1.
                    pt3ds = new Point3d[] { p1, p1 };
                }

                // The first entity ConstructARA added, if any (none when the vertex has no
                // curve). It is overwritten below if a leading tangent line is created.
                if (counter == 1 && PlanCommand._objIdCollection.Count > 0) newOid = PlanCommand._objIdCollection[0];

                // hc2 is the end of the last piece built, starting at the first vertex. A tangent
                // line fills the gap from there to the next curve's start unless the two lie
                // within 0.0001 in plan. On the first vertex, this line becomes newOid so that
                // ordering begins at the polyline's start.
                if (CsUtil.Distance2d(hc2, pt3ds[0]) > 0.0001)
                {
                    Line pc = new Line(hc2, pt3ds[0]);
                    using (Transaction tr2 = doc.TransactionManager.StartTransaction())
                    {
                        BlockTableRecord btr2 = (BlockTableRecord)tr2.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        ObjectId entOid = btr2.AppendEntity(pc);
                        tr2.AddNewlyCreatedDBObject(pc, true);
                        tr2.Commit();
                        if (counter == 1) newOid = entOid;
                        PlanCommand._objIdCollection.Add(entOid);
                    }
                }

                hc2 = pt3ds[1];

                // At the last interior vertex, a closing line runs to the final vertex. For
                // example, with four vertices the entries cover vertices 1 and 2, and the closing
                // line is added when counter is 2.
                if (counter == cpts.Count - 2 && CsUtil.Distance2d(cpts[counter + 1], hc2) > 0.0001)
                {
                    Line lasL = new Line(hc2, cpts[counter + 1]);
                    using (Transaction tr3 = doc.TransactionManager.StartTransaction())
                    {
                        BlockTableRecord btr3 = (BlockTableRecord)tr3.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        ObjectId entOid2 = btr3.AppendEntity(lasL);
                        tr3.AddNewlyCreatedDBObject(lasL, true);
                        tr3.Commit();
                        PlanCommand._objIdCollection.Add(entOid2);
                    }
                }
                counter++;
            }

            double stat1 = double.Parse(HclAndDirections[0][1]);
            // OrderAlignment sorts the new pieces, starting from newOid and the first vertex, and
            // returns their rows and ordered ids. WriteAlignmentToDict stores them from station
            // stat. Its returned string is what the station, edge and label updates receive, so
            // those calls must run after it.
            List<string[]> acdata = OrderAlignment(PlanCommand._objIdCollection, newOid, doc.Database, cpts[0], out
                ObjectIdCollection ids2a, ref stat1);
            string gr = WriteAlignmentToDict(doc.Database, stat, ids2a, acdata, osovina, false);
            doc.Editor.WriteMessage("\nAlignment geometry modified...");
            doc.TransactionManager.FlushGraphics();
            Autodesk.AutoCAD.Internal.Utils.FlushGraphics();
            UpdateStations(gr);
            Autodesk.AutoCAD.Internal.Utils.FlushGraphics();
            UpdateEdges(gr);
            UpdateLabels(gr);
            // Applies the remembered layer and colour to every new piece, then clears the shared
            // collection so that a later command starts empty; hr is returned as 0 after a
            // rebuild.
            using (Transaction tr3 = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr3 = (BlockTableRecord)tr3.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                foreach (ObjectId item in PlanCommand._objIdCollection)
                {
                    DBObject ent = tr3.GetObject(item, OpenMode.ForWrite);
                    ((Entity)ent).Layer = astrLayer;
                    ((Entity)ent).ColorIndex = astrColor;
                }
                tr3.Commit();
            }
            PlanCommand._objIdCollection.Clear();
            doc.Editor.UpdateScreen();
            return hr;
        }

        /// <summary>
        /// Deletes and re-creates every offset edge group of alignment osovina, keeping each
        /// group's offsets and the layer and colour of its members.
        /// </summary>
        public static void UpdateEdges(string osovina)
        {
            var doc = AcApp.DocumentManager.MdiActiveDocument;

            string astrLayer = "0";
            int astrColor = 1;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                List<Group> edges = BellaVan.BellaVan.GetAllGroups("CS__AlignmentOffset");
                foreach (Group edge in edges)
                {
                    ResultBuffer osoRB = edge.GetXDataForApplication("CS_PaveEdge");
                    // Only groups whose CS_PaveEdge xdata has osovina as its third value are
                    // rebuilt. Groups without that xdata, or that belong to another alignment, are
                    // left alone.
                    if (osoRB == null || osoRB.AsArray()[2].Value.ToString() != osovina)
                    {
                        continue;
                    }
                    Entity[] entsa = CSAlignment.GetGroupEntities(edge);
                    foreach (Entity ent in entsa)
                    {
                        // Layer and colour are taken from the group's last member and passed to
                        // OffsetAlignment, so the new edge keeps the old appearance.
                        astrLayer = ent.Layer;
                        astrColor = ent.ColorIndex;
                        DBObject obj = tr.GetObject(ent.ObjectId, OpenMode.ForWrite);
                        obj.Erase();
                    }
                    edge.UpgradeOpen();
                    edge.Erase();
                    // The description is parsed as ';'-separated "key=value" fields. Fields 1 and
                    // 2 hold the two offset values; a "_1" suffix of a repeated description is
                    // dropped. This runs after Erase, so the erased group is still readable inside
                    // the transaction.
                    string[] pars = edge.Description.Split(new char[] { ';' });
                    // For example, a description "e;l=3.5;r=7_1" gives a = 3.5 and b = 7, and
                    // field 0 is not read.
                    double a = double.Parse(pars[1].Split(new char[] { '=' })[1]);
                    double b = double.Parse(pars[2].Split(new char[] { '=' })[1].Split('_')[0]);
                    // The new edge is built while this transaction is still open, before it is
                    // committed.
                    OffsetAlignment(osovina, a, b, true, astrLayer, astrColor);
                }
                tr.Commit();
            }
        }

    }
}
