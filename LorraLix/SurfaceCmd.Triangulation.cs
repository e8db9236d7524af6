/*
 * Builds a Delaunay triangulation of 3D points by inserting them one at a time, and provides a
 * grid-volume command that uses triangles of the same facecrlist type. Triangulation sorts the
 * distinct points by Y and starts from two triangles that cover a padded bounding rectangle. For
 * each point it removes every triangle whose circumcircle holds the point, keeps the cavity edges
 * that occur only once, and joins each of those edges to the point. Because later points never lie
 * lower, triangles whose circle ends below the current point are moved aside in batches and added
 * back at the end. GRIDVOLCALC asks for an origin, a base direction, a cell size and an opposite
 * corner, splits each cell of the rotated grid into two triangles, and passes them with a chosen
 * surface to GridVolumeCalc.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using BellaVan;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LorraLix
{
    public partial class SurfaceCmd
    {
        #region Triangulace: Delaunay

        /// <summary>
        /// Vytvori triangulaci z pole bodu.
        /// </summary>
        /// <param name="plista1">3D points list</param>
        /// <param name="xmin">Minimal X of the triangulated area.</param>
        /// <param name="xmax">Maximal X of the triangulated area.</param>
        /// <param name="trilist">Resulting triangles with their circumcircles.</param>
        /// <param name="progress">Show progress meter.</param>
        public static void Triangulation(List<Point3d> plista1, out double xmin, out double xmax,
            out List<facecrlist> trilist, bool progress = true)
        {
            int pocin;

            pocin = plista1.Count;

            // Remove duplicities from list
            List<Point3d> plista2 = plista1.Distinct().ToList();

            // pocin and pocout hold the point counts before and after Distinct, which drops
            // entries that are equal as Point3d values. An empty input list makes the Max call
            // below throw before any triangle is built.
            var pocout = plista2.Count;

            // Get min and max X.
            plista2.Sort(sortlist_minX); // X = Easting
            // Pad the ranges on each side by 20 times the larger extent of the points (at least
            // 50), so that no input point lies on the border of the starting triangles and the
            // starting vertices stay outside the circles of thin hull triangles, as long strips
            // have. xmin and xmax are returned with this padding.
            double pad = Math.Max(50.0, 20.0 * Math.Max(plista2.Max(p => p.X) - plista2.Min(p => p.X), plista2.Max(p => p.Y) - plista2.Min(p => p.Y)));
            // Worked example: points spanning X 0..10 and Y 0..4 give a larger extent of 10, so
            // pad = max(50, 200) = 200, xmin = -200 and xmax = 210.
            xmin = plista2[0].X - pad;
            xmax = plista2[plista2.Count - 1].X + pad;

            // Get min and max Y.
            plista2.Sort(sortlist_minY); // Y = Northing
            // After this second sort plista2 stays in ascending Y order, and both insertion loops
            // below depend on that order for pruning. With the example above, ymin = -200 and ymax
            // = 204.
            double ymin = plista2[0].Y - pad;
            double ymax = plista2[plista2.Count - 1].Y + pad;

            // Base triangle includes all the points.
            Point3d t1 = new Point3d(xmin, ymin, 0);
            Point3d t2 = new Point3d(xmin, ymax, 0);
            Point3d t3 = new Point3d(xmax, ymin, 0);
            Point3d t4 = new Point3d(xmax, ymax, 0);
            // The rectangle t1..t4 is split along the diagonal t2-t3 into two starting triangles.
            // All four corners lie on one circle, so both triangles share the centre pc and the
            // radius rc, which is half the diagonal. In the example, pc = (5, 2) and rc =
            // sqrt(205² + 202²) ≈ 287.8.
            Point3d pc = CsUtil.mid(t1, t4);
            var rc = CsUtil.distance(pc, t1);

            // Counter of points processed since last pruning.
            int cntrPrb = 0;

            // Counter of points.
            int cntrPoints = plista2.Count;
            // trilist holds the triangles that can still be hit by later points. trilist2 collects
            // pruned triangles that are finished, and trilist1 is a scratch list used only by the
            // pruning step of the branch without progress.
            trilist = new List<facecrlist>();
            var trilist1 = new List<facecrlist>();
            var trilist2 = new List<facecrlist>();
            List<facecrlist> trilistnew;
            facecrlist facecr;

            facecr.Center = pc;
            facecr.Radius = rc;
            facecr.Vertex1 = t4;
            facecr.Vertex2 = t2;
            facecr.Vertex3 = t3;
            facecr.FaceId = ObjectId.Null;
            trilist.Add(facecr);
            facecr.Vertex1 = t1;
            facecr.Vertex2 = t2;
            facecr.Vertex3 = t3;
            trilist.Add(facecr);

            // edgelist is filled for one point at a time. It holds the outline of the cavity left
            // by the removed triangles and is cleared once new triangles are made from it.
            List<CutEdge> edgelist = new List<CutEdge>();
            List<int> inlist;
            Point3d ptstr3d;
            IEnumerable<facecrlist> trilistqry;
            CutEdge edge1, edge2, edge3;
            int delt;
            Point2d mid1;

            // Both branches run the same insertion. The branch without a meter first moves the
            // rectangle corners a further 100000 outward, so xmin and xmax come back wider in that
            // mode.
            if (progress)
            {
                using (ProgressMeter pm = new ProgressMeter())
                {
                    pm.Start(string.Format("Building triangulation out of {0:N0} points...", cntrPoints));
                    pm.SetLimit(cntrPoints);

                    for (int i = 0; i < plista2.Count; i++)
                    {
                        ptstr3d = plista2[i];

                        // cntrPrb is raised once per inserted point, so pruning first runs before
                        // the 102nd point and then after every further 101 points. A triangle
                        // whose circle lies wholly below the current point's Y can't contain any
                        // later point, because the later points have an equal or greater Y.
                        if (cntrPrb > 100)
                        {
                            cntrPrb = 0;
                            trilistnew = new List<facecrlist>(trilist);
                            trilistqry = trilistnew;
                            trilist.Clear();
                            foreach (var face in trilistqry)
                            {
                                facecrlist tfacecr = face;
                                // Example: with the point at Y = 100, a circle centred at Y = 40
                                // with radius 50 reaches only Y = 90, so 100 - 40 = 60 > 50 and
                                // the triangle goes to trilist2. A circle touching Y = 100 exactly
                                // is kept.
                                if ((ptstr3d.Y - tfacecr.Center.Y) > face.Radius)
                                {
                                    trilist2.Add(face);
                                    continue;
                                }

                                trilist.Add(tfacecr);
                            }

                            trilistnew.Clear();
                        }

                        // The indices come back in ascending order, which the delt offset below
                        // needs.
                        inlist = SurfaceCmd.FindIndicesInCircles(ptstr3d, trilist); // Nalezne vsechny kruznice obsahujici bod.

                        pm.MeterProgress();

                        delt = 0;
                        for (int j = 0; j < inlist.Count; j++)
                        {
                            var jj = inlist[j];
                            // Each RemoveAt shifts the later entries down by one, and delt counts
                            // the removals made so far. Example: for indices [2, 5], the entry at
                            // 2 is taken first, and the entry that was at 5 is then read and
                            // removed at 5 - 1 = 4.
                            facecrlist tmpTri = trilist[jj - delt];
                            trilist.RemoveAt(jj - delt);
                            Point2d midpt1 = new Point2d(0.500 * (tmpTri.Vertex1.X + tmpTri.Vertex2.X),
                                0.500 * (tmpTri.Vertex1.Y + tmpTri.Vertex2.Y));
                            Point2d midpt2 = new Point2d(0.500 * (tmpTri.Vertex2.X + tmpTri.Vertex3.X),
                                0.500 * (tmpTri.Vertex2.Y + tmpTri.Vertex3.Y));
                            Point2d midpt3 = new Point2d(0.500 * (tmpTri.Vertex1.X + tmpTri.Vertex3.X),
                                0.500 * (tmpTri.Vertex1.Y + tmpTri.Vertex3.Y));

                            // Three edges of the triangle.
                            edge1.Start = tmpTri.Vertex1;
                            edge1.End = tmpTri.Vertex2;
                            edge2.Start = tmpTri.Vertex2;
                            edge2.End = tmpTri.Vertex3;
                            edge3.Start = tmpTri.Vertex1;
                            edge3.End = tmpTri.Vertex3;

                            // Valid only during next foreach.
                            int trinfnd1 = 0, trinfnd2 = 0, trinfnd3 = 0;
                            // An edge is identified by the XY midpoint of its ends, within 1e-06,
                            // so the same edge is matched whatever its direction. Each of the
                            // three edges of this triangle cancels at most one stored edge.
                            for (int q = 0; q < edgelist.Count; q++)
                            {
                                mid1 = new Point2d(0.500 * (edgelist[q].Start.X + edgelist[q].End.X),
                                    0.500 * (edgelist[q].Start.Y + edgelist[q].End.Y));

                                // Found same edge twice and removed it.
                                if (trinfnd1 == 0 && mid1.GetDistanceTo(midpt1) < 1e-06)
                                {
                                    // Stepping q back keeps the loop from skipping the entry that
                                    // moved into the removed slot.
                                    edgelist.RemoveAt(q);
                                    trinfnd1 = 1;
                                    q--;
                                    continue;
                                }

                                if (trinfnd2 == 0 && mid1.GetDistanceTo(midpt2) < 1e-06)
                                {
                                    edgelist.RemoveAt(q);
                                    trinfnd2 = 1;
                                    q--;
                                    continue;
                                }

                                if (trinfnd3 == 0 && mid1.GetDistanceTo(midpt3) < 1e-06)
                                {
                                    edgelist.RemoveAt(q);
                                    trinfnd3 = 1;
                                    q--;
                                }
                            }

                            // An edge that was already stored is shared by two removed triangles
                            // and lies inside the cavity, so it is dropped rather than added. An
                            // edge seen only once stays in the list and forms part of the outline
                            // of the hole.
                            if (trinfnd1 == 0) edgelist.Add(edge1);
                            if (trinfnd2 == 0) edgelist.Add(edge2);
                            if (trinfnd3 == 0) edgelist.Add(edge3);
                            delt++;
                        }

                        inlist.Clear();

                        // Edge go from edgelist to the list of triangles.
                        for (int k = 0; k < edgelist.Count; k++)
                        {
                            // Each outline edge plus the new point becomes one triangle. The
                            // existing Z values of the vertices are kept, while the circle work is
                            // done in plan.
                            CutEdge tmpedge = edgelist[k];
                            Point3d edgept1 = new Point3d(tmpedge.Start.X, tmpedge.Start.Y, tmpedge.Start.Z);
                            Point3d edgept2 = new Point3d(tmpedge.End.X, tmpedge.End.Y, tmpedge.End.Z);
                            Point3d mid2 = new Point3d((edgept2.X + edgept1.X) * 0.500, (edgept2.Y + edgept1.Y) * 0.500, 0);
                            Point3d mid3 = new Point3d((ptstr3d.X + edgept2.X) * 0.500, (ptstr3d.Y + edgept2.Y) * 0.500, 0);
                            // A second point is set 100 units from the midpoint at 90 degrees to
                            // the edge, which defines the perpendicular bisector of the edge. The
                            // same is done for the segment from the new point to edgept2.
                            Point2d tmp2 = CsUtil.polar(mid2, (Math.PI * 0.500) + CsUtil.angle(edgept1, edgept2),
                                100.0);
                            Point3d kolm = new Point3d(tmp2.X, tmp2.Y, 0);

                            Point2d tmp3 =
                                CsUtil.polar(mid3, (Math.PI * 0.500) + CsUtil.angle(ptstr3d, edgept2), 100.0);
                            Point3d kolm1 = new Point3d(tmp3.X, tmp3.Y, 0);
                            // Crossing the two bisectors gives the circumcentre. With no crossing,
                            // for example when the point is collinear with the edge, no triangle
                            // is added for that edge.
                            Point3d? ptint =
                                CsUtil.inters(mid2, kolm, mid3, kolm1, false); // Circle centre.
                            if (ptint.HasValue)
                            {
                                facecr.Center = ptint.Value;
                                // The radius is measured to one edge end, which is equally distant
                                // from all three vertices of the triangle.
                                facecr.Radius = CsUtil.distance(edgept1, ptint.Value);
                                facecr.Vertex1 = ptstr3d;
                                facecr.Vertex2 = edgept1;
                                facecr.Vertex3 = edgept2;
                                trilist.Add(facecr);
                            }
                        }

                        edgelist.Clear();
                        cntrPrb++;
                    }

                    pm.Stop();
                }
            }
            else
            {
                // The returned xmin and xmax include this extra offset as well as the padding.
                xmin = xmin - 100000.0;
                ymin = ymin - 100000.0;
                xmax = xmax + 100000.0;
                ymax = ymax + 100000.0;

                t1 = new Point3d(xmin, ymin, 0);
                t2 = new Point3d(xmin, ymax, 00);
                t3 = new Point3d(xmax, ymin, 0);
                t4 = new Point3d(xmax, ymax, 0);
                pc = CsUtil.mid(t1, t4);
                rc = CsUtil.distance(pc, t1);
                // The two starting triangles built before the branch are discarded and rebuilt
                // from the widened corners.
                trilist.Clear();

                facecr.Center = pc;
                facecr.Radius = rc;
                facecr.Vertex1 = t4;
                facecr.Vertex2 = t2;
                facecr.Vertex3 = t3;
                facecr.FaceId = ObjectId.Null;
                trilist.Add(facecr);
                facecr.Vertex1 = t1;
                facecr.Vertex2 = t2;
                facecr.Vertex3 = t3;
                trilist.Add(facecr);

                foreach (var p in plista2)
                {
                    if (cntrPrb > 100)
                    {
                        cntrPrb = 0;
                        var trilistnew1 = new List<facecrlist>(trilist);
                        IEnumerable<facecrlist> trilistqry1 = trilistnew1;
                        trilist.Clear();
                        // The same below-circle test runs in parallel. Except then keeps the other
                        // triangles, compared by facecrlist equality, as the active list.
                        trilist1 = (from face in trilistqry1.AsParallel()
                                    where p.Y - face.Center.Y > face.Radius
                                    select face).ToList();
                        trilist = trilistqry1.Except(trilist1).ToList();
                        trilist2.AddRange(trilist1);
                        trilistnew1.Clear();
                    }

                    // The same ascending-index, delt-offset removal as in the progress branch.
                    var inlist1 = SurfaceCmd.FindIndicesInCircles(p, trilist); // Nalezne vsechny kruznice obsahujici bod.
                    delt = 0;
                    foreach (var i in inlist1)
                    {
                        var tmpTri = trilist[i - delt];
                        trilist.RemoveAt(i - delt);
                        var midpt1 = new Point2d(0.5 * (tmpTri.Vertex1.X + tmpTri.Vertex2.X),
                            0.5 * (tmpTri.Vertex1.Y + tmpTri.Vertex2.Y));
                        var midpt2 = new Point2d(0.5 * (tmpTri.Vertex2.X + tmpTri.Vertex3.X),
                            0.5 * (tmpTri.Vertex2.Y + tmpTri.Vertex3.Y));
                        var midpt3 = new Point2d(0.5 * (tmpTri.Vertex1.X + tmpTri.Vertex3.X),
                            0.5 * (tmpTri.Vertex1.Y + tmpTri.Vertex3.Y));

                        edge1.Start = tmpTri.Vertex1;
                        edge1.End = tmpTri.Vertex2;
                        edge2.Start = tmpTri.Vertex2;
                        edge2.End = tmpTri.Vertex3;
                        edge3.Start = tmpTri.Vertex1;
                        edge3.End = tmpTri.Vertex3;

                        var trinfnd1 = 0;
                        var trinfnd2 = 0;
                        var trinfnd3 = 0;

                        for (var q = 0; q < edgelist.Count; q++)
                        {
                            mid1 = new Point2d(0.5 * (edgelist[q].Start.X + edgelist[q].End.X),
                                0.5 * (edgelist[q].Start.Y + edgelist[q].End.Y));
                            // The else-if chain does what the continue statements do in the
                            // progress branch: one stored edge matches at most one of the three
                            // edges.
                            if (trinfnd1 == 0 && CsUtil.distance(mid1, midpt1) < 1e-06)
                            {
                                edgelist.RemoveAt(q);
                                trinfnd1 = 1;
                                q--;
                            }
                            else if (trinfnd2 == 0 && CsUtil.distance(mid1, midpt2) < 1e-06)
                            {
                                edgelist.RemoveAt(q);
                                trinfnd2 = 1;
                                q--;
                            }
                            else if (trinfnd3 == 0 && CsUtil.distance(mid1, midpt3) < 1e-06)
                            {
                                edgelist.RemoveAt(q);
                                trinfnd3 = 1;
                                q--;
                            }
                        }

                        if (trinfnd1 == 0) edgelist.Add(edge1);
                        if (trinfnd2 == 0) edgelist.Add(edge2);
                        if (trinfnd3 == 0) edgelist.Add(edge3);
                        delt++;
                    }

                    inlist1.Clear();

                    foreach (var tmpedge in edgelist)
                    {
                        var edgept1 = new Point3d(tmpedge.Start.X, tmpedge.Start.Y, tmpedge.Start.Z);
                        var edgept2 = new Point3d(tmpedge.End.X, tmpedge.End.Y, tmpedge.End.Z);
                        var mid2 = new Point3d(0.500 * (edgept2.X + edgept1.X), 0.500 * (edgept2.Y + edgept1.Y), 0.0);
                        var mid3 = new Point3d(0.500 * (p.X + edgept2.X), 0.500 * (p.Y + edgept2.Y), 0.0);
                        var tmp2 = CsUtil.polar(mid2, (Math.PI * 0.500) + CsUtil.angle(edgept1, edgept2), 100.0);
                        var kolm = new Point3d(tmp2.X, tmp2.Y, 0);
                        var tmp3 = CsUtil.polar(mid3, (Math.PI * 0.500) + CsUtil.angle(p, edgept2), 100.0);
                        var kolm1 = new Point3d(tmp3.X, tmp3.Y, 0);
                        var ptint = CsUtil.inters(mid2, kolm, mid3, kolm1, false); // Circle centre.
                        // A null result from inters means the bisectors don't cross, and the edge
                        // then yields no triangle.
                        if (ptint != null)
                        {
                            facecr.Center = (Point3d) ptint;
                            facecr.Radius = CsUtil.distance(edgept1, (Point3d) ptint);
                            facecr.Vertex1 = p;
                            facecr.Vertex2 = edgept1;
                            facecr.Vertex3 = edgept2;
                            trilist.Add(facecr);
                        }
                    }

                    edgelist.Clear();
                    cntrPrb++;
                }
            }

            // The result is the active and the pruned triangles together. It still includes
            // triangles that use a corner of the padded rectangle, and each such corner has an X
            // equal to the returned xmin or xmax.
            trilist.AddRange(trilist2);
        }

        /// <summary>
        /// Returns indices of triangles whose circumcircle contains the point.
        /// </summary>
        /// <param name="p">Tested point.</param>
        /// <param name="lista">Triangles with their circumcircles.</param>
        public static List<int> FindIndicesInCircles(Point3d p, List<facecrlist> lista)
        {
            // The point's Z is set to 0 before measuring, and a point lying exactly on a circle
            // counts as inside. The indices are collected in ascending order.
            List<int> rvlist = new List<int>();
            for (var i = 0; i < lista.Count; ++i)
            {
                var fcr = lista[i];
                if (fcr.Center.DistanceTo(new Point3d(p.X, p.Y, 0)) <= fcr.Radius) rvlist.Add(i);
            }

            return rvlist;
        }

        public static IEnumerable<int> FindIndicesInCircleSequence(Point3d p, IEnumerable<facecrlist> lista)
        {
            // This query is lazy and parallel. Each match is mapped back by IndexOf on a new copy,
            // so triangles with equal values get the first matching index, and the order of the
            // results is not guaranteed to be ascending.
            return lista
                .ToList()
                .AsParallel()
                .Where(fcr => fcr.Center.DistanceTo(new Point3d(p.X, p.Y, 0)) <= fcr.Radius)
                .Select(fcr => lista.ToList().IndexOf(fcr));
        }

        /// <summary>
        /// Returns indices of triangles whose circumcircle contains the point.
        /// </summary>
        /// <param name="p">Tested point.</param>
        /// <param name="lista">Triangles with their circumcircles.</param>
        public static List<int> ukruguParallel(Point3d p, List<facecrlist> lista)
        {
            // _rvlist is a shared static list. Each call clears and refills it, and the same
            // instance is returned, so a caller's result is overwritten by the next call.
            _rvlist.Clear();
            Parallel.ForEach(lista, (fcr, state, index) =>
            {
                if (fcr.Center.DistanceTo(new Point3d(p.X, p.Y, 0)) <= fcr.Radius)
                    lock (_rvlist) _rvlist.Add((int) index);
            });
            // Parallel.ForEach adds indices in any order, and sorting restores the ascending order
            // that the delt-based removal expects.
            _rvlist.Sort();
            return _rvlist;
        }

        /// <summary>
        /// These comparers sort by ascending X or Y and report ties as greater, since they never
        /// return 0.
        /// </summary>
        private static int sortlist_minX(Point3d x, Point3d y)
        {
            if (x.X < y.X) return -1;
            else return 1;
        }

        private static int sortlist_minY(Point3d x, Point3d y)
        {
            if (x.Y < y.Y) return -1;
            else return 1;
        }

        /// <summary>
        /// These comparers order triangles by the lowest X, or below by the lowest Y, that their
        /// circumcircle reaches.
        /// </summary>
        private static int sortlist_FminX(facecrlist f, facecrlist g)
        {
            if (f.Center.X - f.Radius < g.Center.X - g.Radius) return -1;
            else return 1;
        }

        private static int sortlist_FminY(facecrlist f, facecrlist g)
        {
            if (f.Center.Y - f.Radius < g.Center.Y - g.Radius) return -1;
            else return 1;
        }

        public void PointInsideFacecrlist()
        {
            // Asks for three points to build a triangle and then reports, for each further picked
            // point, whether IsPointInside accepts it. Any prompt that isn't OK ends the method.
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            PromptPointOptions options = new PromptPointOptions("\nT1");
            PromptPointResult ppr = doc.Editor.GetPoint(options);
            if (ppr.Status != PromptStatus.OK) return;
            Point3d t1 = ppr.Value;
            options = new PromptPointOptions("\nT2");
            ppr = doc.Editor.GetPoint(options);
            if (ppr.Status != PromptStatus.OK) return;
            Point3d t2 = ppr.Value;
            options = new PromptPointOptions("\nT3");
            ppr = doc.Editor.GetPoint(options);
            if (ppr.Status != PromptStatus.OK) return;
            Point3d t3 = ppr.Value;
            facecrlist trifacecr = new facecrlist(t1, t2, t3);
            options = new PromptPointOptions("\nPoint inside?");
            ppr = doc.Editor.GetPoint(options);
            // The loop continues until a pick is cancelled or ends without a point.
            while (ppr.Status == PromptStatus.OK)
            {
                Point3d pt = ppr.Value;
                if (trifacecr.IsPointInside(pt))
                {
                    doc.Editor.WriteMessage("\nINSIDE!");
                }
                else
                {
                    doc.Editor.WriteMessage("\nOUT!!");
                }

                ppr = doc.Editor.GetPoint(options);
            }
        }

        /// <summary>
        /// GRIDVOLCALC builds the cells from the picked limits and passes them to GridVolumeCalc
        /// together with the name of a surface record.
        /// </summary>
        [CommandMethod("GRIDVOLCALC")]
        public void GridVolumeQuantities()
        {
            // This method creates a grid of cells from chosen limits and calculates volumes over the chosen surface.
            // Get the current document and database
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            // Ask for starting point
            PromptPointOptions pPntOpts = new PromptPointOptions("\nStarting point (lower left corner)");
            PromptPointResult pPntRes;
            pPntRes = doc.Editor.GetPoint(pPntOpts);
            // Check the status is OK - the user may have cancelled
            if (pPntRes.Status != PromptStatus.OK)
                return;
            Point3d ptLower = pPntRes.Value;
            // The pivot, the direction point and the cell size are kept in instance fields as well
            // as in locals, before the point monitor is attached.
            _pivotPt = ptLower;
            // Ask for base direction axis
            pPntOpts =
                new PromptPointOptions("\nBase axis direction")
                {
                    BasePoint = ptLower, UseBasePoint = true, UseDashedLine = true
                };
            pPntRes = doc.Editor.GetPoint(pPntOpts);
            // Check the status is OK - the user may have cancelled
            if (pPntRes.Status != PromptStatus.OK)
                return;
            Point3d ptDirection = pPntRes.Value;
            _directionPt = ptDirection;
            // Ask for cell size
            PromptDoubleOptions pDblOptsCellSize = new PromptDoubleOptions("\nCell size");
            pDblOptsCellSize.AllowZero = false;
            PromptDoubleResult pDblResCellSize = doc.Editor.GetDouble(pDblOptsCellSize);
            // Check the status is OK - the user may have cancelled
            if (pDblResCellSize.Status != PromptStatus.OK)
                return;
            double cellSize = pDblResCellSize.Value;
            _cellSize = cellSize;
            // Ask for ending point
            pPntOpts = new PromptPointOptions("\nEnding point (upper right corner)")
                {
                    UseDashedLine = false
                };
            // The monitor handler is attached only while the ending point is picked. It is
            // detached and the transient graphics are cleared before the status check, so this
            // clean-up also happens on cancel.
            doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_GridPointMonitor);
            pPntRes = doc.Editor.GetPoint(pPntOpts);
            doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_GridPointMonitor);
            ClearTransientGraphics();
            // Check the status is OK - the user may have cancelled
            if (pPntRes.Status != PromptStatus.OK)
                return;
            Point3d ptUpper = pPntRes.Value;
            // Ask for surface
            SelectDesignItem selDesItForm = new SelectDesignItem("ELRILOR_Surfaces", false);
            // The dialog supplies strResult, the name of the surface record that
            // GetSurfaceFromXRecord reads and that GridVolumeCalc receives.
            DialogResult selDesItDlgRes =
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, selDesItForm, true);
            if (selDesItDlgRes != DialogResult.OK)
                return;
            string xrecordAttr_IdName = selDesItForm.strResult;
            // Get surface face list
            List<facecrlist> surface_facecrlist = GetSurfaceFromXRecord(xrecordAttr_IdName);
            // Create axes
            Line yAxis = new Line(_pivotPt, _directionPt);
            Vector3d yAxis3dVector = yAxis.StartPoint.GetVectorTo(yAxis.EndPoint).GetNormal();
            Line xAxis = new Line(_pivotPt, _pivotPt.Add((_pivotPt.GetVectorTo(_directionPt))
                .RotateBy(Math.PI / 2, Vector3d.ZAxis)));
            Vector3d xAxis3dVector = xAxis.StartPoint.GetVectorTo(xAxis.EndPoint).GetNormal();
            // ptLower1 is where the base line meets the line through the ending point parallel to
            // the X axis, so its distance from the pivot is the extent along the base direction.
            Point3d ptLower1 = (Point3d) CsUtil.inters2d(_pivotPt, _directionPt, ptUpper,
                ptUpper.Add(xAxis.EndPoint.GetVectorTo(xAxis.StartPoint)), false);
            // ptUpper1 is where the X axis meets the line through the ending point parallel to the
            // base, which gives the extent across it.
            Point3d ptUpper1 = (Point3d) CsUtil.inters2d(_pivotPt, xAxis.EndPoint, ptUpper,
                ptUpper.Add(_pivotPt.GetVectorTo(_directionPt)), false);
            // The floors name the last cell index, and the loops below run up to and including it.
            // Example: with base direction east, cell size 2 and the ending point at (9, 5) from
            // the pivot, the extents are 9 and 5, giving 4 and 2. That makes 5 × 3 = 15 cells
            // covering 10 × 6, slightly past the picked corner.
            double axisXMax = Math.Floor(_pivotPt.DistanceTo(ptLower1) / cellSize);
            double axisYMax = Math.Floor(_pivotPt.DistanceTo(ptUpper1) / cellSize);
            List<facecrlist> cells = new List<facecrlist>();
            List<Point3d> pt1pt2Cells = new List<Point3d>();
            ObjectIdCollection cellobjectids = new ObjectIdCollection();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord) tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                Point3d pt1 = ptLower;
                // m steps along the base (Y) axis for each row, and n steps along the X axis
                // within the row.
                for (int m = 0; m <= axisXMax; m++)
                {
                    Point3d pt1pt = pt1.Add(yAxis3dVector.MultiplyBy(m * cellSize));
                    for (int n = 0; n <= axisYMax; n++)
                    {
                        // Each lower-left corner is stored in the same order as its cells, so
                        // corner k pairs with the triangles at 2k and 2k+1 in cells.
                        pt1pt2Cells.Add(pt1pt);
                        // The four vertices go counterclockwise in the grid's own axes: corner,
                        // +X, +X+Y, +Y. Each is flattened onto the Z = 0 plane.
                        Polyline plCell = new Polyline(4);
                        plCell.AddVertexAt(0,
                            pt1pt.Convert2d(new Plane(0, 0, 1, 0)),
                            0.0, 0.0, 0.0);
                        plCell.AddVertexAt(1,
                            pt1pt.Add(xAxis3dVector.MultiplyBy(cellSize)).Convert2d(new Plane(0, 0, 1, 0)), 0.0, 0.0,
                            0.0);
                        plCell.AddVertexAt(2,
                            pt1pt.Add(xAxis3dVector.MultiplyBy(cellSize)).Add(yAxis3dVector.MultiplyBy(cellSize))
                                .Convert2d(new Plane(0, 0, 1, 0)), 0.0, 0.0, 0.0);
                        plCell.AddVertexAt(3, pt1pt.Add(yAxis3dVector.MultiplyBy(cellSize)).Convert2d(new Plane(0, 0, 1, 0)),
                            0.0, 0.0, 0.0);
                        plCell.Closed = true;
                        // Each square cell is split along its 0-2 diagonal into the triangles (0,
                        // 1, 2) and (2, 3, 0).
                        facecrlist cell1Face = new facecrlist(plCell.GetPoint3dAt(0), plCell.GetPoint3dAt(1),
                            plCell.GetPoint3dAt(2));
                        cells.Add(cell1Face);
                        facecrlist cell2Face = new facecrlist(plCell.GetPoint3dAt(2), plCell.GetPoint3dAt(3),
                            plCell.GetPoint3dAt(0));
                        cells.Add(cell2Face);
                        // Moving one cell along X gives the next corner in the row. pt1 stays at
                        // the origin, so each row restarts from it.
                        pt1pt = pt1pt.Add(xAxis3dVector.MultiplyBy(cellSize));
                    }
                }

                tr.Commit();
            }

            // GridVolumeCalc gets the cell corners, the base-axis unit vector, the cell size, the
            // surface name and the cell triangles.
            double[] gridVolume =
                GridVolumeCalc(pt1pt2Cells, yAxis3dVector, cellSize, xrecordAttr_IdName, cells);
        }

        #endregion
    }
}
