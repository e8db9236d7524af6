/*
 * Menu handlers on a surface form load the triangles of the surface chosen in the list box from
 * its xrecord and apply one operation to them: fitting to breaklines, filtering by edge length,
 * tracing water drops or building watershed lines. The fitting path walks every selected line or
 * polyline segment and hands each pair of consecutive points to FitBreakLine, which changes the
 * triangle list in place through ref. The changed triangles are then written back to the
 * "ELRILOR_Surfaces" dictionary and redrawn in the drawing. Both click handlers hold a document
 * lock for the whole operation and release it in a finally block. A second FitSurfaceToBreaklines
 * overload takes a point list and snaps each end to the nearest surface vertex within a tolerance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using BellaVan;

using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace LorraLix
{
    public partial class SurfaceManager : System.Windows.Forms.Form
    {
        /// <summary>
        /// Entry point that asks for one of four surface operations. Each branch reads the same
        /// triangle list that was loaded before the prompt.
        /// </summary>
        private void surfaceEditorToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // The lock stays held until the finally block, so every early return below still
            // releases it.
            var docLock = doc.LockDocument();
            try
            {
            // With nothing selected in the list box, no prompt is shown and nothing changes.
            if (listBox1.SelectedItem == null) return;
            var surfaceName = listBox1.SelectedItem.ToString();
            List<SurfaceCmd.facecrlist> surface = SurfaceCmd.GetSurfaceFromXRecord(surfaceName);

            doc.Editor.WriteMessage("\nSelected surface: " + surfaceName + "\n");

            var pko = new PromptKeywordOptions("\nSelect option:");
            pko.Keywords.Add("fit Breaklines");
            pko.Keywords.Add("Filter triangles");
            pko.Keywords.Add("Waterdrop analysis");
            pko.Keywords.Add("waterShed lines");
            pko.AppendKeywordsToMessage = true;
            var pkr = doc.Editor.GetKeywords(pko);

            if (pkr.Status != PromptStatus.OK) return;

            var key = pkr.StringResult; doc.Editor.WriteMessage("\n");
            // Each case handles one keyword result; a key that matches no label leaves the switch
            // without doing anything.
            switch (key)
            {
                case "Breaklines":
                    // Accepts LINE, LWPOLYLINE and POLYLINE objects; the POLYLINE name covers both
                    // 2d and 3d heavyweight polylines.
                    var filter = new SelectionFilter(new TypedValue[]
                    {
                    new TypedValue((int)DxfCode.Operator, "<OR"), // beginning of "or" filter
                    new TypedValue((int)DxfCode.Start, "LINE"),
                    new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                    new TypedValue((int)DxfCode.Start, "POLYLINE"),
                    new TypedValue((int)DxfCode.Operator, "OR>") // end of "or" filter      
                    });

                    var pso = new PromptSelectionOptions();
                    pso.MessageForAdding = "\nAdd breaklines (lines, polylines and 3d polylines) to include";

                    var objekty = doc.Editor.GetSelection(pso, filter);
                    if (objekty.Status != PromptStatus.OK || objekty.Value.Count == 0) return;

                    ObjectId[] ss = objekty.Value.GetObjectIds();

                    // The surface list is changed in place here, before it is serialized, so the
                    // stored xrecord reflects the fitted triangles.
                    FitSurfaceToBreaklines(ref surface, ss);
                    var data = new List<TypedValue>();
                    foreach (var facecrlist in surface)
                    {
                        // Each triangle becomes three consecutive values with group codes 10, 11
                        // and 12 (XCoord is 10). Two triangles therefore give six values in the
                        // order 10, 11, 12, 10, 11, 12, and the buffer length is always three
                        // times the triangle count.
                        data.Add(new TypedValue((int)DxfCode.XCoord, facecrlist.Vertex1));
                        data.Add(new TypedValue(11, facecrlist.Vertex2));
                        data.Add(new TypedValue(12, facecrlist.Vertex3));
                    }

                    var srb = new ResultBuffer(data.ToArray());
                    // The dictionary is made sure to exist before the xrecord inside it is
                    // updated.
                    BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
                    BellaVan.NOD.updateXRecord("ELRILOR_Surfaces", surfaceName, srb);
                    srb.Dispose();

                    // Only after storage is the drawing refreshed, which may prompt the user
                    // again.
                    UpdateSurfaceInDrawing(surfaceName, surface);
                    break;
                case "Filter":
                    var pdo = new PromptDoubleOptions("\nEnter max triangle edge length:");

                    var pdr = doc.Editor.GetDouble(pdo);
                    if (pdr.Status != PromptStatus.OK) return;

                    double maxEdgeLength = pdr.Value;

                    // The filtered list only feeds the drawing update; this branch does not
                    // rewrite the stored xrecord.
                    var filterList = FilterTriangles(surfaceName, surface, maxEdgeLength);
                    UpdateSurfaceInDrawing(surfaceName, filterList);

                    break;
                case "Waterdrop":
                    var ppo = new PromptPointOptions("\nPick point");
                    PromptPointResult ppr = doc.Editor.GetPoint(ppo);

                    // Points are asked for repeatedly until the user cancels or ends input; each
                    // pick traces one drop on the same unchanged surface.
                    while (ppr.Status == PromptStatus.OK)
                    {
                        Point3d point = ppr.Value;
                        SurfaceWaterdrop(point, surface, true);
                        ppr = doc.Editor.GetPoint(ppo);
                    }
                    break;

                case "waterShed":
                    // The returned lines are new objects, so each one is appended to the current
                    // space and registered with the transaction before the commit makes them part
                    // of the drawing.
                    List<Line> watershedLines = Watersheds(surface);
                    using (var tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        var blockTableRecord = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        foreach (Line line in watershedLines)
                        {
                            blockTableRecord.AppendEntity(line);
                            tr.AddNewlyCreatedDBObject(line, true);
                        }

                        tr.Commit();
                    }


                    break;
            }
            }
            finally
            {
                docLock.Dispose();
            }
        }

        /// <summary>
        /// Runs the same select, fit, store and redraw sequence as the breakline option, but passes
        /// a tolerance of 0.02 instead of the default 0.001.
        /// </summary>
        private void fitBreaklinesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var docLock = doc.LockDocument();
            try
            {
            if (listBox1.SelectedItem == null) return;
            var surfaceName = listBox1.SelectedItem.ToString();
            List<SurfaceCmd.facecrlist> surface = SurfaceCmd.GetSurfaceFromXRecord(surfaceName);

            doc.Editor.WriteMessage("\nSelected surface: " + surfaceName + "\n");

            var filter = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Operator, "<OR"), // beginning of "or" filter
                new TypedValue((int)DxfCode.Start, "LINE"),
                new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                new TypedValue((int)DxfCode.Start, "POLYLINE"),
                new TypedValue((int)DxfCode.Operator, "OR>") // end of "or" filter      
            });

            var pso = new PromptSelectionOptions();
            pso.MessageForAdding = "\nAdd breaklines (lines, polylines and 3d polylines) to include";

            var objekty = doc.Editor.GetSelection(pso, filter);
            // An empty or cancelled selection returns before anything is fitted or stored.
            if (objekty.Status != PromptStatus.OK || objekty.Value.Count == 0) return;

            ObjectId[] ss = objekty.Value.GetObjectIds();

            FitSurfaceToBreaklines(ref surface, ss, 0.02);
            var data = new List<TypedValue>();
            foreach (var facecrlist in surface)
            {
                data.Add(new TypedValue((int)DxfCode.XCoord, facecrlist.Vertex1));
                data.Add(new TypedValue(11, facecrlist.Vertex2));
                data.Add(new TypedValue(12, facecrlist.Vertex3));
            }

            var srb = new ResultBuffer(data.ToArray());
            BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
            BellaVan.NOD.updateXRecord("ELRILOR_Surfaces", surfaceName, srb);
            srb.Dispose();

            UpdateSurfaceInDrawing(surfaceName, surface);
            }
            finally
            {
                docLock.Dispose();
            }
        }

        /// <summary>
        /// Finds the surface's face group by taking the text after the last '=' in each
        /// "CS__Surface" group description, so a description of "Surface=Terrain" matches the name
        /// "Terrain". With no matching group, the transaction commits without changes.
        /// </summary>
        private void UpdateSurfaceInDrawing(string surfaceName, List<SurfaceCmd.facecrlist> surface)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;

            var groups = BellaVan.BellaVan.GetAllGroups("CS__Surface");
            var groupIndex = groups.FindIndex(s => s.Description.Split('=').Last() == surfaceName);

            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                Group group = groupIndex == -1 ? null : groups[groupIndex];

                // A group that has no member entities left is erased instead of refilled, and any
                // failure while erasing it is ignored.
                if (group != null && group.GetAllEntityIds().Length == 0) //no faces in drawing -> erase group
                {
                    try
                    {
                        var group1 = (Group)tr.GetObject(group.ObjectId, OpenMode.ForWrite);
                        group1.Erase();
                    }
                    catch (System.Exception) { }
                }
                else if (group != null)
                {
                    var pko = new PromptKeywordOptions("\nUpdate surface on drawing");
                    pko.Keywords.Add("Yes");
                    pko.Keywords.Add("No");
                    pko.Keywords.Default = "Yes";

                    var pkr = doc.Editor.GetKeywords(pko);

                    // Cancelling the prompt returns before the commit, so the transaction is
                    // disposed without saving anything.
                    if (pkr.Status != PromptStatus.OK) return;

                    bool answer = pkr.StringResult == "Yes";

                    if (answer)
                    {
                        //erase faces from drawing
                        var faceIds = new ObjectIdCollection(group.GetAllEntityIds());

                        var blockTable = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        var group1 = (Group)tr.GetObject(group.ObjectId, OpenMode.ForWrite);

                        // Member ids are taken out of the group before the entities are erased.
                        // The same collection is then cleared and reused to collect the ids of the
                        // new faces.
                        group1.Remove(faceIds);
                        foreach (ObjectId acObjId in faceIds)
                        {
                            var entity = (Entity)tr.GetObject(acObjId, OpenMode.ForWrite);
                            entity.Erase();
                        }
                        faceIds.Clear();
                        //add new faces from the surface
                        foreach (SurfaceCmd.facecrlist facecrlist in surface)
                        {
                            // One triangular 3D face per triangle; the four true flags make every
                            // edge visible.
                            var face = new Face(facecrlist.Vertex1, facecrlist.Vertex2, facecrlist.Vertex3, true, true, true, true);
                            faceIds.Add(blockTable.AppendEntity(face));
                            tr.AddNewlyCreatedDBObject(face, true);
                        }

                        //faces should be added to group
                        group1.Append(faceIds);

                    }
                }

                tr.Commit();
            }
        }

        /// <summary>
        /// Fits the surface to the selected curves by calling FitBreakLine for every segment in
        /// turn. All changes go into the caller's list through ref.
        /// </summary>
        public static void FitSurfaceToBreaklines(ref List<SurfaceCmd.facecrlist> surface, ObjectId[] ss, double tolerance = 0.001)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;

            List<Point3d> pointList = new List<Point3d>();
            foreach (SurfaceCmd.facecrlist f in surface)
            {
                pointList.Add(f.Vertex1);
                pointList.Add(f.Vertex2);
                pointList.Add(f.Vertex3);
            }

            var uniquePoints = pointList.Distinct();




            var plane = new Plane(0, 0, 1, 0);

            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var blockTable = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                var blockTableRecord =
                    (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                using (var progressMeter = new ProgressMeter())
                {
                    progressMeter.Start("Fitting surface to breakline...");
                    // The meter limit is the object count, while the small modeless form shows
                    // progress per segment.
                    progressMeter.SetLimit(ss.Length);

                    int j = 0;
                    Form f = new Form();
                    f.Opacity = 50;
                    f.ControlBox = false;
                    f.Size = new Size(200, 20);
                    f.Text = j.ToString();
                    Application.ShowModelessDialog(f);
                    // The segment total starts at one per object and is corrected per type below.
                    int n = ss.Length;

                    foreach (ObjectId id in ss)
                    {
                        DBObject ent = tr.GetObject(id, OpenMode.ForRead);

                        // Exact type checks are used, so a line adds nothing, while a lightweight
                        // polyline with 5 vertices adds 3, giving 4 segments. A 3d polyline with 5
                        // vertices adds 5 - 1, giving 5 in total. Closing segments are not
                        // counted.
                        if (ent.GetType() == typeof(Line)) { }
                        else if (ent.GetType() == typeof(Polyline)) n += ((Polyline)ent).NumberOfVertices - 2;
                        else if (ent.GetType() == typeof(Polyline3d))
                        {
                            var pl3d = (Polyline3d)ent;
                            foreach (ObjectId pv in pl3d) n++;
                            n--;
                        }
                    }

                    // The second pass over the same ids does the fitting; the first pass only
                    // sized the progress display.
                    foreach (ObjectId id in ss)
                    {
                        DBObject ent = tr.GetObject(id, OpenMode.ForRead);
                        object obj = ent;
                        Point3d start, end;
                        // Each type test uses GetType equality, so only these exact classes are
                        // processed and other entity classes are passed over.
                        if (ent.GetType() == typeof(Line))
                        {
                            start = ((Line)obj).StartPoint;
                            end = ((Line)obj).EndPoint;
                            FitBreakLine(ref surface, start, end);
                            j++;
                            f.Text = string.Format("{0}/{1} : {2:F1}%", j, n, 100.0 * j / n);
                        }
                        if (ent.GetType() == typeof(Polyline))
                        {
                            var polyline = (Polyline)ent;
                            start = polyline.GetPoint3dAt(0);
                            // Consecutive vertex pairs form the segments, and the end of one
                            // segment becomes the start of the next.
                            for (int i = 1; i < polyline.NumberOfVertices; i++)
                            {
                                end = polyline.GetPoint3dAt(i);
                                FitBreakLine(ref surface, start, end);
                                start = end;
                                j++;
                                f.Text = string.Format("{0}/{1} : {2:F1}%", j, n, 100.0 * j / n);
                            }

                            // A closed polyline also gets the segment from its last vertex back to
                            // its start point.
                            if (polyline.Closed) FitBreakLine(ref surface, start, ((Curve)polyline).StartPoint);
                        }
                        if (ent.GetType() == typeof(Polyline3d))
                        {
                            var pl3d = (Polyline3d)ent;
                            // The loop visits every vertex, including the first, which equals the
                            // start point. With vertices A, B and C, the calls are therefore
                            // (A,A), (A,B) and (B,C).
                            start = ((Curve)pl3d).StartPoint;
                            foreach (ObjectId pv in pl3d)
                            {
                                var pvertex = (PolylineVertex3d)tr.GetObject(pv, OpenMode.ForRead);
                                end = pvertex.Position;
                                pvertex.Close();

                                FitBreakLine(ref surface, start, end);
                                start = end;
                                j++;
                                f.Text = string.Format("{0}/{1} : {2:F1}%", j, n, 100.0 * j / n);
                            }

                            if (pl3d.Closed) FitBreakLine(ref surface, start, ((Curve)pl3d).StartPoint);
                        }
                        // Heavyweight 2d polylines are walked the same way, using each vertex's
                        // Position.
                        if (ent.GetType() == typeof(Polyline2d))
                        {
                            var pl2d = (Polyline2d)ent;
                            start = ((Curve)pl2d).StartPoint;
                            foreach (ObjectId pv in pl2d)
                            {
                                var pvertex = (Vertex2d)tr.GetObject(pv, OpenMode.ForRead);
                                end = pvertex.Position;
                                pvertex.Close();

                                FitBreakLine(ref surface, start, end);
                                start = end;
                                j++;
                                f.Text = string.Format("{0}/{1} : {2:F1}%", j, n, 100.0 * j / n);
                            }

                            if (pl2d.Closed) FitBreakLine(ref surface, start, ((Curve)pl2d).StartPoint);
                        }

                        // The progress meter advances once per object, whatever the number of
                        // segments that object had.
                        progressMeter.MeterProgress();
                    }
                    // The meter and the progress form are closed before the transaction is
                    // committed.
                    progressMeter.Stop();
                    progressMeter.Dispose();
                    f.Close();
                    f.Dispose();
                }
                tr.Commit();
            }


        }
        /// <summary>
        /// Sets the static CommandEscaped flag when a command is cancelled.
        /// </summary>
        private static void Doc_CommandCancelled(object sender, CommandEventArgs e) { CommandEscaped = true; }

        /// <summary>
        /// Fits the surface along a polyline given as points, using only segments whose two ends
        /// both lie near an existing surface vertex.
        /// </summary>
        public static void FitSurfaceToBreaklines(ref List<SurfaceCmd.facecrlist> surface, List<Point3d> brList, double tolerance = 0.001)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;

            var pointList = new List<Point3d>();
            foreach (SurfaceCmd.facecrlist f in surface)
            {
                pointList.Add(f.Vertex1);
                pointList.Add(f.Vertex2);
                pointList.Add(f.Vertex3);
            }

            // Distinct is a deferred query, so it is evaluated again each time it is enumerated
            // inside the loop below.
            var uniquePoints = pointList.Distinct();


            var plane = new Plane(0, 0, 1, 0);

            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var blockTable = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                var blockTableRecord = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                // An empty point list makes First throw. A single point gives no segments.
                var pt1 = brList.First();
                foreach (Point3d pt2 in brList.Skip(1))
                {
                    // Sorts all unique vertices by the distance between their Point2D() values and
                    // the breakline point's, then keeps the closest one, so Z plays no part in the
                    // choice.
                    Point3d pnt1 = uniquePoints.OrderBy(x => x.Point2D().GetDistanceTo(pt1.Point2D())).ToList()[0];
                    Point3d pnt2 = uniquePoints.OrderBy(x => x.Point2D().GetDistanceTo(pt2.Point2D())).ToList()[0];
                    // Both ends must be closer than the tolerance to be fitted. With 0.001,
                    // nearest distances of 0.0005 and 0.002 skip the segment. FitBreakLine
                    // receives the matched surface vertices, not the original points.
                    if (pnt1.Point2D().GetDistanceTo(pt1.Point2D()) < tolerance && pnt2.Point2D().GetDistanceTo(pt2.Point2D()) < tolerance) FitBreakLine(ref surface, pnt1, pnt2);


                    // Stepping pairwise means that n points are checked as n - 1 segments.
                    pt1 = pt2;
                }
                tr.Commit();
            }
        }
    }
}
