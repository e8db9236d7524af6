/*
 * Implements the FTLINECONNECT command, which builds a strip of triangular 3D faces between two
 * picked 3D polylines. After the first polyline is picked, the user may pick a start and end
 * point; during those prompts the class's static _featureline, _vertices and _start fields are
 * filled and a point monitor is attached, and they are reset after the end point is taken. The
 * range is turned into distances along each polyline and the vertices inside it are collected.
 * Each vertex of the first polyline is paired with the nearest vertex of the second, and
 * consecutive pairs become two faces that are tagged with xdata and collected into an anonymous
 * group.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Linq;
using Exception = System.Exception;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;
using Surface = Autodesk.AutoCAD.DatabaseServices.Surface;
using Autodesk.AutoCAD.Colors;
using BellaVan;

namespace LorraLix
{
    public partial class CSModel
    {
        #region Featureline Modeling
        [CommandMethod("FTLINECONNECT")]
        public static void FeaturelineConnect()
        {
            // The command does nothing unless the license check passes.
            if (!LicenseManager.Instance.TestValid()) return;

            Document doc = Application.DocumentManager.MdiActiveDocument;

            PromptEntityOptions peo = new PromptEntityOptions("\nPick first featureline");
            peo.SetRejectMessage("Please select featureline 3d polyline entity!");
            // Passing true also accepts classes derived from Polyline3d.
            peo.AddAllowedClass(typeof(Polyline3d), true);
            PromptEntityResult per = doc.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;

            ObjectId fltOid1, fltOid2;
            fltOid1 = per.ObjectId;
            // These stay at the origin and are read only when the user answers Yes, which is
            // tracked by addedPointMonitor.
            Point3d startPt = Point3d.Origin, endPt = Point3d.Origin;

            PromptKeywordOptions pko = new PromptKeywordOptions("\nDefine start&end point on featureline?");
            pko.Keywords.Add("No");
            pko.Keywords.Add("Yes");
            pko.Keywords.Default = "No";
            pko.AppendKeywordsToMessage = true;
            PromptResult pres = doc.Editor.GetKeywords(pko);
            if (pres.Status != PromptStatus.OK) return;
            // This flag records whether a start and end point were picked, and it later chooses
            // between a partial range and the whole polyline.
            bool addedPointMonitor = false;


            if (pres.StringResult == "Yes")
            {
                Transaction tr1 = doc.Database.TransactionManager.StartTransaction();
                _featureline = (Polyline3d)tr1.GetObject(fltOid1, OpenMode.ForRead);
                // The shared vertex list is refilled from the first polyline so the point monitor
                // and the Z lookup below work on its live, non-erased vertices.
                _vertices.Clear();

                foreach (ObjectId oid in _featureline)
                {
                    PolylineVertex3d vt = (PolylineVertex3d)tr1.GetObject(oid, OpenMode.ForRead);
                    if (vt.IsErased)
                        continue;
                    _vertices.Add(vt.Position);
                }

                tr1.Dispose();

                // add point monitor
                doc.Editor.PointMonitor += Editor_PointMonitor;
                // The monitor stays attached through both point prompts, and each exit path below
                // detaches it.
                addedPointMonitor = true;

                PromptPointOptions ppo1 = new PromptPointOptions("\nStarting point");
                PromptPointResult ppr1 = doc.Editor.GetPoint(ppo1);
                if (ppr1.Status != PromptStatus.OK)
                {
                    doc.Editor.PointMonitor -= Editor_PointMonitor;
                    return;
                }
                startPt = ppr1.Value;
                // The nearest vertex is found by squared plan (XY) distance, so no square root is
                // needed to rank them. For example, a pick at (10,5,0) whose closest vertex in
                // plan is (12,5,3.2) becomes (10,5,3.2), which takes that vertex's elevation.
                Point3d ptOnFl = _vertices.OrderBy(x => Math.Pow(x.X - startPt.X, 2) + Math.Pow(x.Y - startPt.Y, 2)).First();
                startPt = new Point3d(startPt.X, startPt.Y, ptOnFl.Z);
                // The snapped start is stored in the shared field before the second prompt, so it
                // is set while the end point is being picked.
                _start = startPt;
                PromptPointOptions ppo2 = new PromptPointOptions("\nEnding point");
                PromptPointResult ppr2 = doc.Editor.GetPoint(ppo2);
                if (ppr2.Status != PromptStatus.OK)
                {
                    doc.Editor.PointMonitor -= Editor_PointMonitor;
                    return;
                }
                endPt = ppr2.Value;

                ptOnFl = _vertices.OrderBy(x => Math.Pow(x.X - endPt.X, 2) + Math.Pow(x.Y - endPt.Y, 2)).First();
                // The end point gets its Z the same way, from the plan-nearest vertex of the first
                // polyline.
                endPt = new Point3d(endPt.X, endPt.Y, ptOnFl.Z);

                doc.Editor.PointMonitor -= Editor_PointMonitor;
                _featureline = null;
                _vertices = new List<Point3d>();
                _start = null;

                SurfaceCmd.ClearTransientGraphics();

            }

            peo = new PromptEntityOptions("\nPick second featureline");
            peo.SetRejectMessage("Please select featureline 3d polyline entity!");
            peo.AddAllowedClass(typeof(Polyline3d), true);
            per = doc.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;

            fltOid2 = per.ObjectId;

            // do manual surface creation

            RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_Featureline");
            // Every face created below carries this xdata pair, made of the application name
            // followed by a text marker.
            TypedValue[] tvs = new TypedValue[] {
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_Featureline"),
                    new TypedValue((int) DxfCode.ExtendedDataAsciiString, "FLINE_MODEL")
                };

            List<Line> lines = new List<Line>();

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The current space is opened for write because the faces are appended to it.
                BlockTableRecord bt = (BlockTableRecord)
                 tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                Polyline3d featureline = (Polyline3d)tr.GetObject(fltOid1, OpenMode.ForRead);
                Polyline3d featureline2 = (Polyline3d)tr.GetObject(fltOid2, OpenMode.ForRead);
                ObjectIdCollection coll = new ObjectIdCollection();

                // loop through featureline and add lines
                Point3d sP = Point3d.Origin, eP = Point3d.Origin; bool isStart = true; List<Point3d> vertices = new List<Point3d>(), vertices2 = new List<Point3d>();

                double paramAtStartPoint, paramAtEndPoint;
                if (addedPointMonitor)
                {
                    // With extend set to false, the closest point lies on the polyline itself, and
                    // GetDistAtPoint turns it into a distance along the polyline from its start.
                    paramAtStartPoint = featureline.GetDistAtPoint(featureline.GetClosestPointTo(startPt, false));
                    paramAtEndPoint = featureline.GetDistAtPoint(featureline.GetClosestPointTo(endPt, false));
                }
                else
                {
                    paramAtStartPoint = featureline.GetDistAtPoint(featureline.StartPoint);
                    if (!featureline.Closed)
                        paramAtEndPoint = featureline.GetDistAtPoint(featureline.EndPoint);
                    else
                        paramAtEndPoint = featureline.Length;
                }

                // If the end point lies before the start point along the first polyline, for
                // example 15 against 40, the command returns without committing, so nothing is
                // created.
                if (paramAtEndPoint < paramAtStartPoint)
                    return;


                foreach (ObjectId oid in featureline)
                {
                    PolylineVertex3d vt = (PolylineVertex3d)
                    tr.GetObject(oid, OpenMode.ForRead);
                    if (vt.IsErased)
                        continue;

                    // Only vertices whose distance along the polyline lies in the range are kept.
                    // With a range of 10 to 50, vertices at 0 and 60 are skipped, while vertices
                    // at 10 and 50 stay.
                    if (featureline.GetDistAtPoint(vt.Position) < paramAtStartPoint || featureline.GetDistAtPoint(vt.Position) > paramAtEndPoint)
                        continue;

                    vertices.Add(vt.Position);
                    vt.Close();
                }

                // Repeated positions are kept once, at their first occurrence.
                vertices = vertices.Distinct().ToList();


                if (addedPointMonitor)
                {
                    // The same picked points are projected onto the second polyline. Because its
                    // direction can differ, the two distances are swapped into ascending order
                    // here instead of making the command stop.
                    paramAtStartPoint = featureline2.GetDistAtPoint(featureline2.GetClosestPointTo(startPt, false));
                    paramAtEndPoint = featureline2.GetDistAtPoint(featureline2.GetClosestPointTo(endPt, false));
                    if (paramAtEndPoint < paramAtStartPoint)
                    {
                        double tmpDist = paramAtStartPoint;
                        paramAtStartPoint = paramAtEndPoint;
                        paramAtEndPoint = tmpDist;
                    }
                }
                else
                {
                    // In this branch paramAtStartPoint keeps the value computed for the first
                    // polyline's start point, and only the end of the range is recomputed for the
                    // second polyline.
                    if (!featureline2.Closed)
                        paramAtEndPoint = featureline2.GetDistAtPoint(featureline2.EndPoint);
                    else
                        paramAtEndPoint = featureline2.Length;
                }

                foreach (ObjectId oid in featureline2)
                {
                    PolylineVertex3d vt = (PolylineVertex3d)
                    tr.GetObject(oid, OpenMode.ForRead);
                    if (vt.IsErased)
                        continue;

                    if (featureline2.GetDistAtPoint(vt.Position) < paramAtStartPoint || featureline2.GetDistAtPoint(vt.Position) > paramAtEndPoint)
                        continue;

                    vertices2.Add(vt.Position);
                }
                vertices2 = vertices2.Distinct().ToList();

                int i = 0; Point3d sP2 = Point3d.Origin, eP2 = Point3d.Origin;

                // For a closed line used whole, the first vertex is repeated so that the strip also
                // spans the closing segment.
                if (featureline.Closed && !addedPointMonitor)
                {
                    vertices.Add(vertices[0]);
                }

                foreach (Point3d p in vertices)
                {
                    // The partner on the second polyline is its vertex nearest to p in full 3D
                    // distance, not plan distance.
                    Point3d ptOnFl2 = vertices2.OrderBy(x => x.DistanceTo(p)).First();
                    // The first vertex only seeds the previous pair, so n vertices give n-1 steps
                    // and 2(n-1) faces.
                    if (i == 0)
                    {
                        sP = p;
                        sP2 = ptOnFl2;
                        i++;
                    }
                    else
                    {
                        // This face is the triangle (sP, sP2, ptOnFl2); its fourth corner repeats
                        // the third. The edge from that corner back to sP is the diagonal of the
                        // quad, and it is made invisible.
                        Autodesk.AutoCAD.DatabaseServices.Face face = new Autodesk.AutoCAD.DatabaseServices.Face(sP, sP2, ptOnFl2, ptOnFl2, true, true, true, false);
                        face.XData = new ResultBuffer(tvs);
                        bt.AppendEntity(face);
                        tr.AddNewlyCreatedDBObject(face, true);
                        coll.Add(face.ObjectId);

                        // The second triangle (p, ptOnFl2, sP) fills the rest of the quad sP, sP2,
                        // ptOnFl2, p. Its edge from ptOnFl2 to sP is the same diagonal and is also
                        // hidden, so the quad shows only its outline.
                        face = new Autodesk.AutoCAD.DatabaseServices.Face(p, ptOnFl2, sP, sP, true, false, true, true);
                        face.XData = new ResultBuffer(tvs);
                        bt.AppendEntity(face);
                        tr.AddNewlyCreatedDBObject(face, true);
                        coll.Add(face.ObjectId);

                        // The current pair becomes the previous pair for the next step along the
                        // first polyline.
                        sP = p;
                        sP2 = ptOnFl2;
                        i++;
                    }
                }

                // create group of faces
                string name = "CS__FeaturelineModel;";
                // The group dictionary is opened for write so a new entry can be added.
                DBDictionary gd = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                // The first argument is the group's description, and true makes the group
                // selectable.
                Group group = new Group(name, true);
                // The key "*" makes the dictionary give the group an anonymous name, so repeated
                // runs do not clash over a fixed name.
                gd.SetAt("*", group); // add a dictionary entry for the new group
                // The faces are appended after the group has a dictionary entry.
                group.Append(coll); // append the faces to the group
                tr.AddNewlyCreatedDBObject(group, true);

                //add a regapp table record for FEATURELINE commands.
                RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_FeaturelineSurface");
                string xd = "ELRILOR_FeaturelineSurface";
                string val = "FEATURELINE";
                ResultBuffer rb = new ResultBuffer(
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, xd), // XDATA header
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, "FeaturelineModel"));
                // The group gets its own xdata under a second application name, separate from the
                // xdata on each face.
                group.XData = rb;
                rb.Dispose();
                // Committing here keeps the faces, the group and all xdata together. The early
                // return above leaves the transaction uncommitted.
                tr.Commit();
            }
        }
    }
    #endregion
}
