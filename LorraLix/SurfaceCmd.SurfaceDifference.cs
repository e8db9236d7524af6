/*
 * Works with triangulated surfaces held as lists of facecrlist triangles: it reads point
 * elevations off them, cuts them at an elevation, merges two of them and computes fill and cut
 * volumes between them. The SRFDIFF command loads two surfaces chosen in dialogs into the instance
 * lists firstFaceList and secondFaceList. Its point-monitor handler reads those lists on every
 * cursor move, so they are filled before the handler is hooked and cleared only after it is
 * unhooked. CalculateVolumeBetweenSurfaces hands the pair-wise triangle comparison to
 * GetVolume2Surfaces, stores the difference triangles as an XRecord and can draw the fill/cut
 * boundary edges, converting them through edge2Line. DivideSurfaceByElev and Overlap2Surfaces
 * return new face lists, and GetLineList turns selected lines and polylines into Line segments
 * that belong to no database.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;


using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Windows;
using CsUtil = BellaVan.CsUtil;

namespace LorraLix
{
    public partial class SurfaceCmd
    {
        /// <summary>
        /// Opens each selected object in a read-only transaction and flattens it into new Line
        /// objects. Objects are matched by their exact runtime type name, so only Line, Polyline
        /// and Polyline3d add segments and every other entity type is skipped without notice. The
        /// transaction is never committed because nothing is written.
        /// </summary>
        public static List<Line> GetLineList(SelectionSet ssbrk)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            List<Line> lst = new List<Line>();
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                foreach (ObjectId objId in ssbrk.GetObjectIds())
                {
                    DBObject pobj = tr.GetObject(objId, OpenMode.ForRead);
                    Entity ent = (Entity)pobj;
                    String ts = ent.GetType().ToString();

                    // The case labels compare full type name strings rather than using is/as, so a
                    // subclass of these types matches no case.
                    switch (ts)
                    {
                        case "Autodesk.AutoCAD.DatabaseServices.Line":
                            lst.Add(new Line(((Curve)ent).StartPoint, ((Curve)ent).EndPoint));
                            break;

                        case "Autodesk.AutoCAD.DatabaseServices.Polyline":
                            {
                                // A Polyline with n vertices yields n-1 segments, each joining
                                // vertex i-1 to vertex i. No segment is made from the last vertex
                                // back to the first.
                                List<Line> lstLoc = new List<Line>();
                                Polyline pline = (Polyline)ent;
                                Point3d pt1 = pline.GetPoint3dAt(0);

                                for (int i = 1; i < pline.NumberOfVertices; i++)
                                {
                                    Point3d pt2 = pline.GetPoint3dAt(i);
                                    lstLoc.Add(new Line(pt1, pt2));
                                    pt1 = pt2;
                                }
                                lst.AddRange(lstLoc);
                                break;
                            }
                        case "Autodesk.AutoCAD.DatabaseServices.Polyline3d":
                            {
                                Polyline3d pline3d = (Polyline3d)ent;
                                List<Line> lstLoc = new List<Line>();
                                // The StartPoint value put in pt1 is replaced by the first vertex
                                // before it is used, because i is 0 on that pass.
                                Point3d pt1 = pline3d.StartPoint;
                                int i = 0;
                                foreach (ObjectId vertId in pline3d)
                                {
                                    var v3d = (PolylineVertex3d)(tr.GetObject(vertId, OpenMode.ForRead));
                                    if (i > 0)
                                        lstLoc.Add(new Line(v3d.Position, pt1));
                                    pt1 = v3d.Position;
                                    ++i;
                                    v3d.Close();
                                }
                                lst.AddRange(lstLoc);
                            }

                            break;
                    }

                }
            }
            return lst;
        }
        /// <summary>
        /// Comparison that orders arrays by their first element, ascending. It never returns 0: two
        /// arrays with equal first elements compare as 1.
        /// </summary>
        public static int sortlist_minSta(double[] x, double[] y)
        {
            if (x[0] < y[0]) return -1;
            else return 1;
        }

        /// <summary>
        /// SRFDIFF lets the user pick two stored surfaces, then reports the elevation on each and
        /// their difference at every picked point until the prompt ends. While the prompt runs,
        /// ed_PointMonitorSrfDiff shows the same numbers live in the tooltip and the status pane.
        /// </summary>
        [CommandMethod("SRFDIFF")]
        public void SurfaceHeightDifference()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;


            // Only the count is used here: with no entries under ELRILOR_Surfaces, the command
            // ends before any dialog opens.
            List<String> srf = BellaVan.NOD.ListaOsovina("ELRILOR_Surfaces");
            if (srf.Count == 0) return;
            BellaVan.SelectDesignItem sdi;
            sdi = new BellaVan.SelectDesignItem("ELRILOR_Surfaces", false);
            DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, sdi, false);
            if (dr != System.Windows.Forms.DialogResult.OK) return;
            String srf1 = sdi.strResult;
            // A fresh dialog is made for the second choice. Cancelling either dialog ends the
            // command before anything is hooked, so those paths need no cleanup.
            sdi = new BellaVan.SelectDesignItem("ELRILOR_Surfaces", false);
            dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, sdi, false);
            if (dr != System.Windows.Forms.DialogResult.OK) return;
            String srf2 = sdi.strResult;
            // Both lists must be loaded before the monitor is attached, because the handler reads
            // them on the next cursor move.
            firstFaceList = GetSurfaceFromXRecord(srf1);
            secondFaceList = GetSurfaceFromXRecord(srf2);
            ed.PointMonitor += new
        PointMonitorEventHandler(ed_PointMonitorSrfDiff);
            Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Panes.Add(pane);
            PromptPointOptions prPtOpts = new PromptPointOptions("\nPick point");
            PromptPointResult prPtRes = ed.GetPoint(prPtOpts);
            while (prPtRes.Status == PromptStatus.OK)
            {
                Point3d ptin = prPtRes.Value;
                var interelev = ponsrf(ptin, firstFaceList, true);
                var interelev2 = ponsrf(ptin, secondFaceList, true);
                double deltah = 0;
                if (interelev != null && interelev2 != null)
                {
                    // ΔH is the first surface minus the second: elevations 105.250 and 103.000
                    // print ΔH=2.250. When either lookup returns null, nothing is printed for that
                    // pick.
                    deltah = interelev.Value.Z - interelev2.Value.Z;
                    ed.WriteMessage(String.Format("{0:F3} - {1:F3}\nΔH={2:F3}", interelev.Value.Z, interelev2.Value.Z, deltah));
                }
                prPtRes = ed.GetPoint(prPtOpts);
            }
            // A new delegate over the same instance method compares equal to the one added, so
            // this removes the handler attached above.
            ed.PointMonitor -= new
        PointMonitorEventHandler(ed_PointMonitorSrfDiff);
            // Teardown runs once the point prompt returns anything other than OK, such as on Esc.
            // The face lists are cleared last, after the handler is gone.
            Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Panes.Remove(pane);
            ClearTransientGraphics();
            firstFaceList.Clear();
            secondFaceList.Clear();
        }
        /// <summary>
        /// Tooltip handler that lists the elevation under the cursor on every stored surface that
        /// returns a point there. Each surface is read again from its XRecord on every monitor
        /// event, so the cost grows with the number and size of the surfaces.
        /// </summary>
        public static void ed_PointMonitorSrfElev(object sender, PointMonitorEventArgs e)
        {
            Point3d curpt = e.Context.ComputedPoint;
            List<String> srf = BellaVan.NOD.ListaOsovina("ELRILOR_Surfaces");
            foreach (String s in srf)
            {
                var fl1 = GetSurfaceFromXRecord(s);
                var interelev = ponsrf(curpt, fl1, true);
                if (interelev != null)
                {
                    e.AppendToolTipText(String.Format("\n" + s + " Elev: {0:F3}", interelev.Value.Z));
                }
            }
        }
        /// <summary>
        /// Cursor handler for SRFDIFF that reads the shared firstFaceList and secondFaceList,
        /// clearing transient graphics at the start of every event. When the cursor is off either
        /// surface, the tooltip gets nothing and the pane keeps the text from the last point where
        /// both surfaces answered.
        /// </summary>
        private void ed_PointMonitorSrfDiff(object sender, PointMonitorEventArgs e)
        {
            ClearTransientGraphics();

            Point3d curpt = e.Context.ComputedPoint;

            var interelev = ponsrf(curpt, firstFaceList, true);
            var interelev2 = ponsrf(curpt, secondFaceList, true);
            double deltah = 0;
            if (interelev != null && interelev2 != null)
            {
                deltah = interelev.Value.Z - interelev2.Value.Z;
                pane.Text = String.Format(String.Format("{0:F3}-{1:F3}:ΔH={2:F3}", interelev.Value.Z, interelev2.Value.Z, deltah));
                e.AppendToolTipText(String.Format("{0:F3} - {1:F3}\nΔH={2:F3}", interelev.Value.Z, interelev2.Value.Z, deltah));
            }

        }


        /// <summary>
        /// Runs the volume comparison, saves the difference triangles, reports the results and can
        /// draw the fill/cut boundary. Writing the XRecord and drawing happen under the document
        /// lock taken here, which is released at the end.
        /// </summary>
        public static void CalculateVolumeBetweenSurfaces(List<facecrlist> fl1, List<facecrlist> fl2, String srf1, String srf2)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = HostApplicationServices.WorkingDatabase;
            DocumentLock loc = doc.LockDocument();


            List<CutEdge> ivice;
            List<facecrlist> diffSurface;
            // The array holds fill volume, cut volume and overlap area in that order, as
            // GetVolume2Surfaces builds it.
            double[] volumes = GetVolume2Surfaces(fl1, fl2, out ivice, out diffSurface);
            double vol = volumes[0];
            double volcut = volumes[1];
            double overlaparea = volumes[2];
            List<TypedValue> r1 = new List<TypedValue>();
            // Each difference triangle is stored as three consecutive point groups 10, 11 and 12,
            // so a reader must take the buffer three values at a time.
            foreach (facecrlist fr in diffSurface)
            {
                r1.Add(new TypedValue(10, fr.Vertex1));
                r1.Add(new TypedValue(11, fr.Vertex2));
                r1.Add(new TypedValue(12, fr.Vertex3));
            }
            ResultBuffer rb = new ResultBuffer(r1.ToArray());
            // The record name encodes both surface names, so surfaces A and B give
            // "Volume[A_v_B]". Running again for the same pair uses the same name.
            String Xname = "Volume[" + srf1 + "_v_" + srf2 + "]";
            BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
            BellaVan.NOD.writeXRecord("ELRILOR_Surfaces", Xname, rb);
            rb.Dispose();


            // Cut is shown with its sign flipped, and net is fill plus the raw cut, so these
            // formulas treat a raw cut as negative. Fill 120 with raw cut -45 shows Cut 45 and Net
            // 75.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(String.Format("Surface volume calculation results:\n" +
                        "\nFill volume = {0:N3}\nCut volume = {1:N3}\n" +
                        "\nNet volume = {2:N3}\n" +
                        "\nOverlapping area = {3:N3}"
                        , vol, (-1 * volcut), (vol + volcut), overlaparea));

            ed.WriteMessage("Surface volume calculation results:\n" +
                "\nFill volume = {0:f3}\nCut volume = {1:N3}\n" +
                "\nNet volume = {2:N3}\n" +
                "\nOverlapping area = {3:N3}", vol, (-1 * volcut), (vol + volcut), overlaparea);


            // The shift spreads the net volume over the overlap area with the opposite sign: net
            // 75 over 300 gives dZ=-0.25000. A zero overlap area makes this double division print
            // infinity or NaN.
            ed.WriteMessage("\nFor equalizing FILL&CUT volumes selected surface should be moved verticaly by dZ={0:f5}", (-1) * (vol + volcut) / overlaparea);


            System.Windows.Forms.DialogResult Result = System.Windows.Forms.MessageBox.Show("Draw FILL/CUT edge polylines?", "ELRILOR Surfaces", System.Windows.Forms.MessageBoxButtons.YesNo);
            if (Result == System.Windows.Forms.DialogResult.Yes)
            {
                // The cut edges become Line objects that GroupPoly3D groups. Each resulting entity
                // is appended to the current space and registered with the transaction, so it is
                // saved on commit.
                List<Line> lstEdge = ivice.ConvertAll<Line>(edge2Line);
                var gr3d = GroupPoly3D(lstEdge);
                using (Transaction trans = db.TransactionManager.StartTransaction())

                {
                    foreach (var p3d in gr3d)
                    {
                        Entity entp = p3d;
                        BlockTableRecord btrec = (BlockTableRecord)trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                        btrec.AppendEntity(entp);
                        trans.AddNewlyCreatedDBObject(entp, true);

                    }
                    trans.Commit();
                }
            }

            loc.Dispose();
        }
        /// <summary>
        /// Sums fill volume, cut volume and overlap area by comparing each non-degenerate triangle
        /// of fl1 with nearby triangles of fl2 through tridifvol. Both input lists are sorted in
        /// place, so callers see their order change. fl2 must not be empty, because First() and
        /// Last() throw on an empty sequence.
        /// </summary>
        private static double[] GetVolume2Surfaces(List<facecrlist> fl1, List<facecrlist> fl2, out List<CutEdge> ivice,
            out List<facecrlist> diffSurface)
        {
            List<facecrlist> diffSurfaceLoc = new List<facecrlist>();
            List<CutEdge> borderloc = new List<CutEdge>();
            double area = 0;
            double volFILL = 0;
            double volCUT = 0;
            ProgressMeter p = new ProgressMeter();
            p.Start("Calculating volumes...");
            // The meter limit is fl1's count before the filters below shrink it.
            p.SetLimit(fl1.Count);
            fl1.Sort(sortlist_FminX);
            fl2.Sort(sortlist_FminX);

            // Keeps only the fl1 faces whose bounding circle reaches into the X span from the
            // first to the last face of the sorted fl2. fl1 is rebound to the new list, so the
            // caller's list is not filtered. The order lost in parallel does not matter because
            // fl1 is sorted again next.
            fl1 = fl1.AsParallel().Where(f => f.Center.X + f.Radius > fl2.First().Center.X - fl2.First().Radius
            && f.Center.X - f.Radius < fl2.Last().Center.X + fl2.Last().Radius).ToList();
            fl1.Sort(sortlist_FminY);
            fl2.Sort(sortlist_FminY);

            // Applies the same test along Y, and AsOrdered keeps fl1 in its Y-sorted order for the
            // loop below.
            fl1 = fl1.AsParallel().AsOrdered().Where(f => f.Center.Y + f.Radius > fl2.First().Center.Y - fl2.First().Radius
            && f.Center.Y - f.Radius < fl2.Last().Center.Y + fl2.Last().Radius).ToList();


            int x = 0;
            foreach (facecrlist f in fl1)
            {
                // Triangles with an area under 0.00001 or a NaN area are skipped. The min/max
                // values that follow form f's plan bounding box for the box test.
                if (TriArea(f.Vertex1, f.Vertex2, f.Vertex3, false) < 0.00001 || Double.IsNaN(TriArea(f.Vertex1, f.Vertex2, f.Vertex3, false))) continue;
                var minx = Math.Min(f.Vertex1.X, Math.Min(f.Vertex2.X, f.Vertex3.X));
                var maxx = Math.Max(f.Vertex1.X, Math.Max(f.Vertex2.X, f.Vertex3.X));
                var miny = Math.Min(f.Vertex1.Y, Math.Min(f.Vertex2.Y, f.Vertex3.Y));
                var maxy = Math.Max(f.Vertex1.Y, Math.Max(f.Vertex2.Y, f.Vertex3.Y));
                // After every 101 faces of fl1, the candidate list fl2 is narrowed to faces whose
                // centre lies less than the two radii below f's centre in Y. The narrowed list is
                // kept for all later faces.
                if (x > 100)
                {
                    x = 0;

                    var a2 = new List<facecrlist>(fl2);
                    var as1 = a2.AsParallel();

                    fl2.Clear();
                    fl2 = as1.Where(face => (f.Center.Y - face.Center.Y < face.Radius + f.Radius)
                    ).ToList();
                }
                // With more than 1000 candidates, a parallel filter keeps only faces whose
                // bounding circle overlaps f's. Smaller lists are scanned whole and rely on the
                // box test below.
                var f2 = fl2.Count > 1000 ? fl2.AsParallel().Where(face => f.Center.DistanceTo(face.Center) < f.Radius + face.Radius).ToList() : fl2;


                foreach (facecrlist f2a in f2)
                {
                    if (TriArea(f2a.Vertex1, f2a.Vertex2, f2a.Vertex3, false) < 0.00001 || Double.IsNaN(TriArea(f2a.Vertex1, f2a.Vertex2, f2a.Vertex3, false))) continue;
                    var minx2 = Math.Min(f2a.Vertex1.X, Math.Min(f2a.Vertex2.X, f2a.Vertex3.X));
                    var maxx2 = Math.Max(f2a.Vertex1.X, Math.Max(f2a.Vertex2.X, f2a.Vertex3.X));

                    var miny2 = Math.Min(f2a.Vertex1.Y, Math.Min(f2a.Vertex2.Y, f2a.Vertex3.Y));
                    var maxy2 = Math.Max(f2a.Vertex1.Y, Math.Max(f2a.Vertex2.Y, f2a.Vertex3.Y));
                    // Bounding-box rejection skips the pair when their X or Y extents do not
                    // overlap. Extents that only touch still go on to tridifvol.
                    if (maxx2 < minx) continue;
                    if (minx2 > maxx) continue;
                    if (maxy2 < miny) continue;
                    if (miny2 > maxy) continue;

                    try
                    {
                        // tridifvol adds to area and diffSurfaceLoc through ref. A pair that
                        // throws adds nothing to the fill and cut sums or to the border list.
                        fillcutedge cutfill = tridifvol(f, f2a, ref area, ref diffSurfaceLoc);
                        volFILL += cutfill.fill;
                        volCUT += cutfill.cut;
                        if (cutfill.border.Count != 0) borderloc.AddRange(cutfill.border);
                    }
                    catch (System.Exception ex)
                    {

                    }

                }
                ++x;
                p.MeterProgress();
            }
            p.Stop();
            p.Dispose();
            var res = new double[3] { volFILL, volCUT, area };
            ivice = borderloc;
            diffSurface = diffSurfaceLoc;
            return res;
        }

        /// <summary>
        /// Cuts a surface at a horizontal plane. Faces lying wholly above or below elev are copied
        /// through, and faces that reach it go to SplitTri together with a flat copy at elev. For Z
        /// values 10, 12 and 14, elev 15 keeps the face and elev 11 splits it; a face whose highest
        /// vertex equals elev is split too. Degenerate faces, and faces whose split throws, are
        /// left out of the result.
        /// </summary>
        public static List<facecrlist> DivideSurfaceByElev(List<facecrlist> fl, double elev, out List<CutEdge> ivice)
        {
            ivice = new List<CutEdge>();
            List<facecrlist> fl2 = new List<facecrlist>();

            foreach (facecrlist f in fl)
            {
                if (TriArea(f.Vertex1, f.Vertex2, f.Vertex3, false) < 0.00001 || Double.IsNaN(TriArea(f.Vertex1, f.Vertex2, f.Vertex3, false))) continue;
                var elevihelp = new[] { f.Vertex1.Z, f.Vertex2.Z, f.Vertex3.Z };
                if (elevihelp.Max() < elev)
                {
                    fl2.Add(f);
                    continue;
                }
                if (elevihelp.Min() > elev)
                {
                    fl2.Add(f);
                    continue;
                }

                facecrlist f2 = new facecrlist(new Point3d(f.Vertex1.X, f.Vertex1.Y, elev), new Point3d(f.Vertex2.X, f.Vertex2.Y, elev), new Point3d(f.Vertex3.X, f.Vertex3.Y, elev));
                try
                {
                    List<facecrlist> newfl = SplitTri(f, f2);
                    fl2.AddRange(newfl);

                }
                catch (System.Exception ex)
                {

                }
            }
            return fl2;
        }
        /// <summary>
        /// Merges two surfaces with fl2 taking priority. Every fl2 face is kept, and an fl1 face is
        /// added only when it conflicts with none of the fl2 faces whose bounding circle overlaps
        /// its own. The first argument is the surface that is kept whole.
        /// </summary>
        public static List<facecrlist> Overlap2Surfaces(List<facecrlist> fl2, List<facecrlist> fl1)
        {
            List<facecrlist> newfl = new List<facecrlist>();
            newfl.AddRange(fl2);
            // Two edges cross in plan when they meet at a point that is an end of neither.
            bool Crosses(Point3d a, Point3d b, Point3d c, Point3d d) => CsUtil.inters2d(a, b, c, d, true) is Point3d x && new[] { a, b, c, d }.All(v => CsUtil.Distance2d(x, v) > 1e-9);

            ProgressMeter p = new ProgressMeter();
            p.Start("Combining surfaces...");
            p.SetLimit(fl1.Count);

            foreach (facecrlist f in fl1)
            {
                // Candidates come from a linear scan of fl2 for each fl1 face. A face with no
                // candidates is added at once.
                var fsame = fl2.Where(fcr => f.Center.DistanceTo(fcr.Center) < fcr.Radius + f.Radius).ToList();
                if (fsame.Count == 0) { newfl.Add(f); p.MeterProgress(); continue; }

                bool test = false;
                foreach (facecrlist s in fsame)
                {
                    try
                    {
                        // The face conflicts with s when any of the nine edge pairs cross in
                        // plan, a vertex or the centroid of f lies inside s or the centroid of s
                        // lies inside f; faces that only touch at an edge or vertex do not.
                        if ((!Crosses(f.Vertex1, f.Vertex2, s.Vertex1, s.Vertex2) &&
                        !Crosses(f.Vertex1, f.Vertex2, s.Vertex3, s.Vertex2) &&
                        !Crosses(f.Vertex1, f.Vertex2, s.Vertex3, s.Vertex1) &&
                        !Crosses(f.Vertex3, f.Vertex2, s.Vertex1, s.Vertex2) &&
                        !Crosses(f.Vertex3, f.Vertex2, s.Vertex3, s.Vertex2) &&
                        !Crosses(f.Vertex3, f.Vertex2, s.Vertex3, s.Vertex1) &&
                        !Crosses(f.Vertex1, f.Vertex3, s.Vertex1, s.Vertex2) &&
                        !Crosses(f.Vertex1, f.Vertex3, s.Vertex3, s.Vertex2) &&
                        !Crosses(f.Vertex1, f.Vertex3, s.Vertex3, s.Vertex1)
                        && !s.IsPointInside(f.Vertex1) && !s.IsPointInside(f.Vertex2) && !s.IsPointInside(f.Vertex3)
                        && !s.IsPointInside(Teziste(f.Vertex1, f.Vertex2, f.Vertex3))
                        && !f.IsPointInside(Teziste(s.Vertex1, s.Vertex2, s.Vertex3))) == false)
                        {
                            test = true;
                            break;
                        }

                    }
                    catch (System.Exception ex)
                    { }
                }
                // A conflict test that threw counts as no conflict for that pair, so such a face
                // can still be added here.
                if (test == false) { newfl.Add(f); }
                p.MeterProgress();
            }
            p.Stop();
            p.Dispose();
            return newfl;
        }
        /// <summary>
        /// Converter used with List.ConvertAll. The Line is new and belongs to no database until a
        /// caller appends it.
        /// </summary>
        public static Line edge2Line(CutEdge e)
        {
            return new Line(e.Start, e.End);
        }
    }
}
