/*
 * Runs water-flow analyses on a triangulated surface held as a list of faces with three vertices
 * each. Rainfall seeds points inside every face, traces a drop path from each one in order from
 * highest to lowest, and adds the resulting 3D polylines to the current space. Puddles marks
 * vertices that no neighbouring face vertex lies below. Watersheds uses the shared-edge table from
 * GetSurfaceEdgesP to keep edges that are higher than both adjacent triangles. The menu handlers
 * load a surface by the name selected in listBox1, lock the document, and call these static
 * methods; FilterTriangles also rewrites the stored surface record.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using BellaVan;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LorraLix
{
    public partial class SurfaceManager : System.Windows.Forms.Form
    {
        /// <summary>
        /// Seeds interior grid points in each face, sorts them from highest to lowest, traces a
        /// drop from each with SurfaceWaterdrop, then writes every returned polyline to the current
        /// space in one transaction.
        /// </summary>
        public static void Rainfall(List<SurfaceCmd.facecrlist> fcrList, double minutes, double lm2, int resolution)
        {
            double srfArea = 0;
            double srfArea2d = 0;
            // The loops below run div from 1 to the original resolution. For example, resolution 2
            // becomes 3: div 1 gives one point and div 2 gives two, so each face gets 3 points
            // (r(r+1)/2 in general).
            resolution += 1;
            Dictionary<Point3d, double> pointsDict = new Dictionary<Point3d, double>();
            foreach (var t in fcrList)
            {
                srfArea += SurfaceCmd.TriArea(t.Vertex1, t.Vertex2, t.Vertex3, false);
                double rainfall = lm2 / 1000 * srfArea / 10;
                for (int div = 1; div < resolution; div++)
                {
                    // Distance along each edge from Vertex1 at the fraction div/resolution, so tt2
                    // and tt3 lie strictly inside the edges V1–V2 and V1–V3.
                    var t1tt2 = div * (1.0 / resolution) * t.Vertex1.DistanceTo(t.Vertex2);
                    var t1tt3 = div * (1.0 / resolution) * t.Vertex1.DistanceTo(t.Vertex3);

                    Point3d tt2 = t.Vertex1 + (t.Vertex1.GetVectorTo(t.Vertex2)).GetNormal().MultiplyBy(t1tt2);
                    Point3d tt3 = t.Vertex1 + (t.Vertex1.GetVectorTo(t.Vertex3)).GetNormal().MultiplyBy(t1tt3);
                    // Places div points evenly between tt2 and tt3 at fractions segment/(div+1),
                    // so every point lies strictly inside the triangle.
                    for (int segment = 1; segment < div + 1; segment++)
                    {
                        var ttptt2 = segment * (1.0 / (div + 1)) * tt2.DistanceTo(tt3);
                        // Dictionary.Add throws if an equal point is already present, for example
                        // when two faces are identical.
                        pointsDict.Add(tt2 + (tt2.GetVectorTo(tt3)).GetNormal().MultiplyBy(ttptt2), rainfall);
                    }
                }
                srfArea2d += SurfaceCmd.TriArea(new Point3d(t.Vertex1.X, t.Vertex1.Y, 0), new Point3d(t.Vertex2.X, t.Vertex2.Y, 0), new Point3d(t.Vertex3.X, t.Vertex3.Y, 0), false);
            }
            // The highest-first order is what allows the face pruning inside the loop to drop
            // faces that can no longer be reached.
            List<KeyValuePair<Point3d, double>> l = pointsDict.OrderByDescending(x => x.Key.Z).ToList();
            double volume = srfArea * (lm2 / 1000);
            List<Polyline3d> panels = new List<Polyline3d>();
            //---progress bar
            ProgressMeter pm = new ProgressMeter();
            pm.Start("Rainfall simulation...");
            // The limit equals the number of drops, since the meter advances once per drop.
            pm.SetLimit(pointsDict.Count);
            int refreshProgress = 0;

            foreach (KeyValuePair<Point3d, double> p in l)
            {
                //---  testing speed increase for larger analysis (250k polys)
                if (refreshProgress == 100)
                {
                    // Every 100 drops, faces whose lowest vertex is above the current drop are
                    // discarded. Later drops are never higher, so those faces stay above every
                    // remaining start point. This shrinks the search list on large surfaces.
                    fcrList = fcrList.Where(x => Math.Min(Math.Min(x.Vertex1.Z, x.Vertex2.Z), x.Vertex3.Z) <= p.Key.Z).ToList();
                    refreshProgress = 0;
                }
                // Only the start point is passed on; the face list may already have been narrowed
                // by the pruning step.
                panels.Add(SurfaceWaterdrop(p.Key, fcrList, false));
                //---progress bar
                pm.MeterProgress();
                refreshProgress += 1;
            }

            //---progress bar
            pm.Stop();
            pm.Dispose();
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The lock is held while the polylines are appended and is released only after the
            // commit.
            DocumentLock acDocLock = acDoc.LockDocument();
            using (Transaction acTrans = acDoc.Database.TransactionManager.StartOpenCloseTransaction()) //OpenCloseTransaction
            {
                //open current space for writing
                BlockTableRecord acBlkTblRec = (BlockTableRecord)acTrans.GetObject(acDoc.Database.CurrentSpaceId, OpenMode.ForWrite);

                foreach (Polyline3d p in panels)
                {
                    // The polylines come back from SurfaceWaterdrop as new, non-database objects,
                    // so each is appended to the current space and registered with the transaction
                    // before commit.
                    acBlkTblRec.AppendEntity(p);
                    acTrans.AddNewlyCreatedDBObject(p, true);
                }
                acTrans.Commit();
            }
            acDocLock.Dispose();

        }

        /// <summary>
        /// Finds surface vertices that have no lower vertex in any face touching them, then draws a
        /// circle at each and prints their coordinates. Callers are expected to hold the document
        /// lock.
        /// </summary>
        public static void Puddles(List<SurfaceCmd.facecrlist> fcrList)
        {
            List<Point3d> circles = new List<Point3d>();
            List<Point3d> citp = new List<Point3d>();

            foreach (var f in fcrList)
            {
                citp.Add(f.Vertex1);
                citp.Add(f.Vertex2);
                citp.Add(f.Vertex3);
            }

            // Distinct uses exact point equality. Near-identical vertices stay separate entries,
            // but the 0.0001 search below treats them as touching the same faces.
            List<Point3d> lp = citp.Distinct().ToList();
            //---progress bar
            ProgressMeter pmTIN_NEW = new ProgressMeter();
            pmTIN_NEW.Start("Lowpoints search...");
            pmTIN_NEW.SetLimit(lp.Count);
            foreach (Point3d p in lp)
            {
                bool lowpoint = true;
                // Faces are found by a linear scan of the whole list for each vertex, so the
                // search cost grows with vertices times faces.
                List<SurfaceCmd.facecrlist> verticesAround = fcrList.Where(x => x.Vertex1.DistanceTo(p) < 0.0001 || x.Vertex2.DistanceTo(p) < 0.0001 || x.Vertex3.DistanceTo(p) < 0.0001).ToList();
                foreach (SurfaceCmd.facecrlist v in verticesAround)
                {
                    // The vertex itself is among each face's vertices and is not lower than
                    // itself. Neighbours of equal height do not disqualify it, so a flat hollow
                    // yields several marked points.
                    if (p.Z > v.Vertex1.Z || p.Z > v.Vertex2.Z || p.Z > v.Vertex3.Z)
                    {
                        lowpoint = false;
                        break;
                    }
                }
                if (lowpoint) circles.Add(p);
                //---progress bar
                pmTIN_NEW.MeterProgress();
            }
            //---progress bar
            pmTIN_NEW.Stop();
            pmTIN_NEW.Dispose();

            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            string acircles = "";

            // Start a transaction
            using (Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction())
            {
                // Open the current space for write
                BlockTableRecord acBlkTblRec = (BlockTableRecord)acTrans.GetObject(acDoc.Database.CurrentSpaceId, OpenMode.ForWrite);

                foreach (Point3d p in circles)
                {
                    acircles += "X:" + p.X.ToString() + " Y:" + p.Y.ToString() + " Z:" + p.Z.ToString() + "\n";
                    // Radius 2 and colour index 144 are fixed values.
                    Circle acCirc = new Circle(p, Vector3d.ZAxis, 2);
                    acCirc.ColorIndex = 144;

                    acBlkTblRec.AppendEntity(acCirc);

                    acTrans.AddNewlyCreatedDBObject(acCirc, true);
                }
                // Save the changes and dispose of the transaction
                acTrans.Commit();
            }
            acDoc.Editor.WriteMessage("\nPond locations: " + acircles + "\n");
        }
        /// <summary>
        /// Returns shared edges where the foot of the perpendicular from each opposite vertex lies
        /// above that vertex, meaning both triangles slope down away from the edge.
        /// </summary>
        public static List<Line> Watersheds(List<SurfaceCmd.facecrlist> fcrList)
        {
            List<Tuple<Line, Point3d, Point3d>> ssEdge = GetSurfaceEdgesP(fcrList);
            // An edge whose second opposite vertex is exactly at the origin is also removed,
            // because Origin is the marker for a missing second triangle.
            var ssAll = ssEdge.Where(x => x.Item3 != Point3d.Origin).ToList(); //only edges shared by two triangles
            List<Line> ssLowest = new List<Line>();
            foreach (var l in ssAll)
            {
                // Passing true extends the edge to an infinite line, so the foot is found even
                // when the opposite vertex projects outside the segment.
                Point3d t2 = l.Item1.GetClosestPointTo(l.Item2, true);
                Point3d t3 = l.Item1.GetClosestPointTo(l.Item3, true);
                if (t2.Z > l.Item2.Z & t3.Z > l.Item3.Z) ssLowest.Add(l.Item1);
            }
            return ssLowest;
        }

        /// <summary>
        /// Builds an edge adjacency table: each entry holds the edge and the indexes in fcrList of
        /// the first and second face using it, with -1 when only one face has it (a border edge).
        /// </summary>
        public static List<Tuple<Line, int, int>> GetSurfaceEdges(List<SurfaceCmd.facecrlist> fcrList)
        {
            var edges = new List<Tuple<Line, int, int>>();
            int tID = 0;
            foreach (SurfaceCmd.facecrlist fcr in fcrList)
            {
                Line t1tt2 = new Line(fcr.Vertex1, fcr.Vertex2);
                Line tt2tt3 = new Line(fcr.Vertex2, fcr.Vertex3);
                Line t1tt3 = new Line(fcr.Vertex1, fcr.Vertex3);
                var edgesmini = new[] { t1tt2, tt2tt3, t1tt3 };
                for (int e = 0; e < edgesmini.Length; e++)
                {
                    Line edge = edgesmini[e];
                    // Edges are matched by the distance between their midpoints, measured with
                    // CsUtil.Distance2d under 0.00001, not by their endpoints. Each lookup scans
                    // the whole table.
                    int indexx = edges.FindIndex(x => CsUtil.Distance2d(x.Item1.mid(), edge.mid()) < 0.00001);
                    if (indexx == -1)
                        edges.Add(new Tuple<Line, int, int>(edge, tID, -1));
                    else
                        edges[indexx] = new Tuple<Line, int, int>(edge, edges[indexx].Item2, tID);
                }
                tID++;
            }
            return edges;
        }
        /// <summary>
        /// Same matching as GetSurfaceEdges, but stores the vertex opposite the edge in each
        /// triangle instead of a face index. Point3d.Origin marks a second side that has not been
        /// filled.
        /// </summary>
        public static List<Tuple<Line, Point3d, Point3d>> GetSurfaceEdgesP(List<SurfaceCmd.facecrlist> fcrList)
        {
            var edges = new List<Tuple<Line, Point3d, Point3d>>();
            int tID = 0;
            foreach (SurfaceCmd.facecrlist fcr in fcrList)
            {
                Line t1tt2 = new Line(fcr.Vertex1, fcr.Vertex2);
                Line tt2tt3 = new Line(fcr.Vertex2, fcr.Vertex3);
                Line t1tt3 = new Line(fcr.Vertex1, fcr.Vertex3);
                // Each edge is paired with the triangle vertex it does not use.
                var edgesmini = new[] { new Tuple<Line, Point3d>(t1tt2, fcr.Vertex3), new Tuple<Line, Point3d>(tt2tt3, fcr.Vertex1), new Tuple<Line, Point3d>(t1tt3, fcr.Vertex2) };
                for (int e = 0; e < edgesmini.Length; e++)
                {
                    Tuple<Line, Point3d> edge = edgesmini[e];
                    int indexx = edges.FindIndex(x => CsUtil.Distance2d(x.Item1.mid(), edge.Item1.mid()) < 0.00001);
                    if (indexx == -1)
                        edges.Add(new Tuple<Line, Point3d, Point3d>(edge.Item1, edge.Item2, Point3d.Origin));
                    else
                        edges[indexx] = new Tuple<Line, Point3d, Point3d>(edge.Item1, edges[indexx].Item2, edge.Item2);
                }
                tID++;
            }
            return edges;
        }

        /// <summary>
        /// Loads the selected surface and runs the low-point search in Puddles under the document
        /// lock.
        /// </summary>
        private void watershedsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            DocumentLock acDocLock = acDoc.LockDocument();
            string srfName = listBox1.SelectedItem.ToString();
            var fcrList = SurfaceCmd.GetSurfaceFromXRecord(srfName);
            acDoc.Editor.WriteMessage("\nSelected surface: " + srfName + "\n");
            Puddles(fcrList);
            acDocLock.Dispose();
        }
        /// <summary>
        /// Keeps prompting for points and tracing a drop from each one until the prompt returns a
        /// status other than OK, such as on cancel. The third argument is true here, while Rainfall
        /// passes false and collects the returned polylines itself.
        /// </summary>
        private void waterdopPathToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            DocumentLock acDocLock = acDoc.LockDocument();
            string srfName = listBox1.SelectedItem.ToString();
            var fcrList = SurfaceCmd.GetSurfaceFromXRecord(srfName);
            acDoc.Editor.WriteMessage("\nSelected surface: " + srfName + "\n");
            PromptPointOptions ppr = new PromptPointOptions("\nPick point");
            PromptPointResult ppres = acDoc.Editor.GetPoint(ppr);
            while (ppres.Status == PromptStatus.OK)
            {
                Point3d ppr2 = ppres.Value;
                SurfaceWaterdrop(ppr2, fcrList, true);
                ppres = acDoc.Editor.GetPoint(ppr);
            }
            acDocLock.Dispose();
        }

        /// <summary>
        /// Pairs each 3D border with the 2D polyline at the same index from GetSurfaceBorders.
        /// Borders whose 2D outline has area under 0.00001 or fewer than 3 vertices are not added.
        /// </summary>
        private void borderToolStripMenuItem_Click_1(object sender, EventArgs e) //"Show Surface Border
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            DocumentLock acDocLock = acDoc.LockDocument();
            // The lock is taken before this check, so it is released on this early return too.
            if (listBox1.SelectedItem == null) { acDocLock.Dispose(); return; }
            Cursor.Current = Cursors.WaitCursor;
            string srfname = listBox1.SelectedItem.ToString();
            List<Polyline> polys;
            List<Polyline3d> b = GetSurfaceBorders(srfname, out polys);
            double summaryArea = 0;
            List<int> islands = new List<int>();

            using (Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction())
            {
                //open current space for writing
                BlockTableRecord acBlkTblRec = (BlockTableRecord)acTrans.GetObject(acDoc.Database.CurrentSpaceId, OpenMode.ForWrite);
                int i = 0;
                foreach (Polyline pl in polys)
                {
                    Polyline p = pl as Polyline;
                    // The summed area includes the degenerate outlines that are skipped below.
                    summaryArea += p.Area;
                    if (p.Area < 0.00001 || p.NumberOfVertices < 3) islands.Add(i); 
                    i++;
                }
                i = 0;
                foreach (Polyline3d p in b)
                {
                    if (!islands.Contains(i))
                    {
                        Polyline3d z = p as Polyline3d;
                        acBlkTblRec.AppendEntity(z);
                        acTrans.AddNewlyCreatedDBObject(z, true);
                    }
                    i++;
                }
                acTrans.Commit();
            }
            // The island count is the number of outlines that were kept, that is, all outlines
            // minus the degenerate ones.
            acDoc.Editor.WriteMessage("Islands: {0}, Summary area = {1:f2}", polys.Count - islands.Count, summaryArea);
            acDocLock.Dispose();
            // Moves focus from the form back to the drawing.
            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
            Cursor.Current = Cursors.Default;
        }

        private void filterTrianglesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            DocumentLock acDocLock = acDoc.LockDocument();
            string srfName = listBox1.SelectedItem.ToString();
            var fcrList = SurfaceCmd.GetSurfaceFromXRecord(srfName);
            acDoc.Editor.WriteMessage("\nSelected surface: " + srfName + "\n");

            PromptDoubleOptions pdo = new PromptDoubleOptions("\nEnter max triangle edge length:");
            PromptDoubleResult pdr = acDoc.Editor.GetDouble(pdo);
            // A cancelled or invalid prompt releases the lock and leaves the surface unchanged.
            if (pdr.Status != PromptStatus.OK) { acDocLock.Dispose(); return; }
            double mx = pdr.Value;

            // FilterTriangles saves the filtered faces to the stored record before the drawing is
            // updated.
            List<SurfaceCmd.facecrlist> fcrList2 = FilterTriangles(srfName, fcrList, mx);

            UpdateSurfaceInDrawing(srfName, fcrList2);
            acDocLock.Dispose();
        }

        /// <summary>
        /// Keeps faces whose three 3D edge lengths are all at most max, then replaces the stored
        /// record for srfName with the kept faces. A negative max keeps none.
        /// </summary>
        public static List<SurfaceCmd.facecrlist> FilterTriangles(string srfName, List<SurfaceCmd.facecrlist> fcrList, double max)
        {
            var fcrList2 = new List<SurfaceCmd.facecrlist>();
            foreach (var t in fcrList)
            {
                if (t.Vertex1.DistanceTo(t.Vertex2) <= max & t.Vertex2.DistanceTo(t.Vertex3) <= max & t.Vertex1.DistanceTo(t.Vertex3) <= max) fcrList2.Add(t);
            }

            List<TypedValue> arrBuff = new List<TypedValue>();
            foreach (SurfaceCmd.facecrlist t in fcrList2)
            {
                // Each face is stored as three consecutive values with group codes 10, 11 and 12,
                // one for each vertex in order. Anything that reads the record back relies on this
                // triple order.
                arrBuff.Add(new TypedValue((int)DxfCode.XCoord, t.Vertex1));
                arrBuff.Add(new TypedValue(11, t.Vertex2));
                arrBuff.Add(new TypedValue(12, t.Vertex3));
            }
            ResultBuffer rb2 = new ResultBuffer(arrBuff.ToArray());
            BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
            BellaVan.NOD.writeXRecord("ELRILOR_Surfaces", srfName, rb2);
            rb2.Dispose();
            return fcrList2;
        }

        private void ToolStripButton1_Click_1(object sender, EventArgs e)
        {
            // Refills the surface list by calling PopulateList with an empty string.
            PopulateList("");
        }
    }
}
