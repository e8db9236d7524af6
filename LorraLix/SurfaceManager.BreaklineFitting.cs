/*
 * Fits a breakline from p1 to p2 into a triangulated surface held as a list of faces, each
 * carrying three vertices and a circumcircle centre and radius. FitBreakLine first picks the faces
 * whose circumcircle can reach the segment and snaps the endpoints onto nearby vertices. It then
 * removes the faces the segment cuts and refills the gap as two polygons that share the breakline
 * as an edge. FitBreakLineSwitch instead flips the shared edge of crossed neighbour pairs in
 * place, using FindFaceWithMidpoint to find the neighbour and SwitchDiagonales to build and check
 * the flipped pair. SideOfIsland returns the sign of the summed heading changes around a closed
 * point outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using BellaVan;

namespace LorraLix
{
    public partial class SurfaceManager : System.Windows.Forms.Form
    {
        /// <summary>
        /// Edits surface in place: rebuilt faces are appended at the end, and the faces the
        /// breakline crosses are then removed by their original positions. It returns early with
        /// surface untouched when no boundary polyline forms, an endpoint is not on it, or either
        /// refill yields nothing.
        /// </summary>
        public static void FitBreakLine(ref List<SurfaceCmd.facecrlist> surface, Point3d p1, Point3d p2)
        {
            // tol is the plan distance for snapping endpoints to vertices; tolerance1 rejects
            // crossings that land on a vertex and locates the endpoints on the boundary polyline.
            double tol = 0.02;
            double tolerance1 = 0.00001;
            Plane plane = new Plane(0.0, 0.0, 1.0, 0.0);
            List<int> rem = new List<int>();
            List<Line> l = new List<Line>();

            // mid is taken at Z = 0 and half is half the plan length; for p1 (0,0) and p2 (10,0),
            // mid is (5,0) and half is 5.
            Point3d mid = new Point3d(0.5 * (p1.X + p2.X), 0.5 * (p1.Y + p2.Y), 0);
            double half = BellaVan.CsUtil.Point2D(mid).GetDistanceTo(BellaVan.CsUtil.Point2D(p1));
            Dictionary<int, SurfaceCmd.facecrlist> focus = new Dictionary<int, SurfaceCmd.facecrlist>();
            int index = 0;
            // AsOrdered keeps list order, so index equals each face's position in surface, which
            // the removals at the end rely on.
            foreach (SurfaceCmd.facecrlist item in surface.AsParallel().AsOrdered())
            {
                // The circle with diameter p1–p2 holds the whole segment and each face lies inside
                // its circumcircle, so a face whose circle does not overlap that one cannot touch
                // the segment.
                if (new Point2d(item.Center.X, item.Center.Y).GetDistanceTo(new Point2d(mid.X, mid.Y)) <= half + item.Radius)
                    focus.Add(index, item);
                index++;

            }
            //p1-p2 between 
            Point3d p1r = p1;
            Point3d p2r = p2;
            // Each vertex within 0.02 in plan replaces the endpoint, so the last match in focus
            // order wins, and the endpoint takes that vertex's Z; p1 (5,5) beside vertex
            // (5.01,5,12) becomes (5.01,5,12).
            foreach (KeyValuePair<int, SurfaceCmd.facecrlist> item in focus)
            {
                SurfaceCmd.facecrlist vert = item.Value;
                if (BellaVan.CsUtil.Point2D(vert.Vertex1).GetDistanceTo(BellaVan.CsUtil.Point2D(p1)) < tol)
                    p1r = vert.Vertex1;
                if (BellaVan.CsUtil.Point2D(vert.Vertex2).GetDistanceTo(BellaVan.CsUtil.Point2D(p1)) < tol)
                    p1r = vert.Vertex2;
                if (BellaVan.CsUtil.Point2D(vert.Vertex3).GetDistanceTo(BellaVan.CsUtil.Point2D(p1)) < tol)
                    p1r = vert.Vertex3;
                if (BellaVan.CsUtil.Point2D(vert.Vertex1).GetDistanceTo(BellaVan.CsUtil.Point2D(p2)) < tol)
                    p2r = vert.Vertex1;
                if (BellaVan.CsUtil.Point2D(vert.Vertex2).GetDistanceTo(BellaVan.CsUtil.Point2D(p2)) < tol)
                    p2r = vert.Vertex2;
                if (BellaVan.CsUtil.Point2D(vert.Vertex3).GetDistanceTo(BellaVan.CsUtil.Point2D(p2)) < tol)
                    p2r = vert.Vertex3;
            }
            // After snapping, the endpoints coincide with mesh vertices, so they can be found
            // exactly on the boundary polyline later.
            p1 = p1r;
            p2 = p2r;

            List<Tuple<Point3d, SurfaceCmd.facecrlist, SurfaceCmd.facecrlist>> intersections = new List<Tuple<Point3d, SurfaceCmd.facecrlist, SurfaceCmd.facecrlist>>();
            foreach (KeyValuePair<int, SurfaceCmd.facecrlist> item in focus)
            {
                int idx = item.Key;
                SurfaceCmd.facecrlist vert = item.Value;
                //seccionamos 
                int tt23 = 0;
                int tt13 = 0;
                int tt12 = 0;
                // int23 is the crossing with edge V1–V2, int13 with V2–V3 and int12 with V1–V3;
                // the counters follow the same naming.
                Point3d? int23 = CsUtil.inters2d(vert.Vertex1, vert.Vertex2, p1, p2, true);
                Point3d? int13 = CsUtil.inters2d(vert.Vertex2, vert.Vertex3, p1, p2, true);
                Point3d? int12 = CsUtil.inters2d(vert.Vertex1, vert.Vertex3, p1, p2, true);
                // A crossing counts only if it lies more than tolerance1 from every vertex of the
                // face, so a breakline running exactly through a vertex does not mark the face.
                if (int23 != null && BellaVan.CsUtil.Point2D(vert.Vertex1).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int23)) > tolerance1 && BellaVan.CsUtil.Point2D(vert.Vertex2).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int23)) > tolerance1 && BellaVan.CsUtil.Point2D(vert.Vertex3).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int23)) > tolerance1)
                {
                    rem.Add(idx);

                    // The crossed edge goes negative and the other two go up. Crossing V1–V2 then
                    // V2–V3 ends with tt23 = -1, tt13 = -1, tt12 = 2, so only V1–V3 is kept; a
                    // single crossing keeps both other edges.
                    tt23 = -2;
                    tt13++;
                    tt12++;
                }
                if (int13 != null && BellaVan.CsUtil.Point2D(vert.Vertex1).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int13)) > tolerance1 && BellaVan.CsUtil.Point2D(vert.Vertex2).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int13)) > tolerance1 && BellaVan.CsUtil.Point2D(vert.Vertex3).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int13)) > tolerance1)
                {
                    if (!rem.Contains(idx))
                        rem.Add(idx);

                    tt23++;
                    tt13 = -1;
                    tt12++;
                }
                if (int12 != null && BellaVan.CsUtil.Point2D(vert.Vertex1).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int12)) > tolerance1 && BellaVan.CsUtil.Point2D(vert.Vertex2).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int12)) > tolerance1 && BellaVan.CsUtil.Point2D(vert.Vertex3).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int12)) > tolerance1)
                {
                    if (!rem.Contains(idx))
                        rem.Add(idx);

                    tt23++;
                    tt13++;
                    tt12 = -1;
                }
                // Only uncrossed edges of crossed faces are collected; together they outline the
                // hole left by removing those faces.
                if (tt23 > 0)
                    l.Add(new Line(vert.Vertex1, vert.Vertex2));
                if (tt13 > 0)
                    l.Add(new Line(vert.Vertex2, vert.Vertex3));
                if (tt12 > 0)
                    l.Add(new Line(vert.Vertex1, vert.Vertex3));
            }
            // GroupPoly3D joins the collected edges into polylines, and only the first one is used
            // below.
            List<Polyline3d> poly2 = SurfaceCmd.GroupPoly3D(l);

            if (poly2.Count == 0)
                return;
            //collect the insection polyline
            List<Point3d> points = new List<Point3d>();
            int count = 0;
            Polyline3d first = poly2[0];
            // Vertices are read at whole parameter values below EndParam.
            for (double i = 0; i < first.EndParam; i++)
            {
                Point3d p3d = first.GetPointAtParameter(i);
                points.Add(p3d);
                count++;
            }

            //Select the interest segment
            points = points.Distinct().ToList();

            // Both endpoints must lie on the boundary within tolerance1; otherwise the method
            // stops with no change.
            int start = points.FindIndex(x => CsUtil.distance(x, p1, false) < tolerance1);
            int end = points.FindIndex(x => CsUtil.distance(x, p2, false) < tolerance1);
            if (start == -1 || end == -1)
            {
                return;
            }
            // Ordering start before end lets the split below walk the points in a single pass.
            if (end < start)
            {
                int xt = end;
                end = start;
                start = xt;
            }

            count = 0;
            //Create polyline
            List<Point3d> ptPoly = new List<Point3d>();
            List<Point3d> ptPoly2 = new List<Point3d>();
            // With six points, start = 1 and end = 4, ptPoly gets indexes 0,1,4,5 and ptPoly2 gets
            // 1,2,3,4, so both polygons include p1 and p2 and meet along the breakline.
            foreach (Point3d item in points)
            {
                if (count < start)
                    ptPoly.Add(item);
                else
                {
                    if (count == start)
                        ptPoly.Add(item);
                    if (count < end)
                        ptPoly2.Add(item);
                    else
                    {
                        if (count == end)
                            ptPoly2.Add(item);
                        ptPoly.Add(item);
                    }
                }
                count++;
            }
            //Batch edit surface
            Point3d new1 = p1;
            Point3d new2 = p2;
            List<Face> oldSurface = new List<Face>();
            // oldSurface gathers the faces from both fills; the first fill must add faces and the
            // second must add more, or the method returns before surface is touched.
            FillPolylineWithSurface(ptPoly, ref oldSurface);

            int c = oldSurface.Count;
            if (c == 0)
                return;
            FillPolylineWithSurface(ptPoly2, ref oldSurface);
            if (oldSurface.Count == c)
                return;

            Plane pane = new Plane(0, 0, 1, 0);
            foreach (Face face in oldSurface.AsParallel())
            {
                SurfaceCmd.facecrlist q = new SurfaceCmd.facecrlist();

                q.Vertex1 = face.GetVertexAt(0);
                q.Vertex2 = face.GetVertexAt(1);
                q.Vertex3 = face.GetVertexAt(2);
                // The circumcentre is found where the perpendicular bisectors of V1–V2 and V1–V3
                // meet, each bisector drawn from the edge midpoint 100 units along the edge angle
                // plus π/2.
                Point3d mid1 = new Point3d(0.5 * (q.Vertex1.X + q.Vertex2.X), 0.5 * (q.Vertex1.Y + q.Vertex2.Y), 0);
                Point3d mid2 = new Point3d(0.5 * (q.Vertex1.X + q.Vertex3.X), 0.5 * (q.Vertex1.Y + q.Vertex3.Y), 0);
                // Point3d(Plane, Point2d) places the 2D polar point on the XY plane, so the
                // bisector points have Z = 0.
                Point3d ml1 = new Point3d(pane, CsUtil.polar(mid1, Math.PI / 2 + CsUtil.angle(q.Vertex1, q.Vertex2), 100));
                Point3d ml2 = new Point3d(pane, CsUtil.polar(mid2, Math.PI / 2 + CsUtil.angle(q.Vertex1, q.Vertex3), 100));
                Point3d? circmid = CsUtil.inters2d(mid1, ml1, mid2, ml2, false);
                // When inters2d returns no centre, the face is left out of surface.
                if (circmid == null)
                {
                    continue;
                }
                // Radius is measured from V1, matching what the focus test reads for every face.
                q.Center = ((Point3d)circmid);
                q.Radius = CsUtil.distance(q.Vertex1, q.Center, false);
                surface.Add(q);
            }

            // rem holds ascending original indexes, and each removal shifts the later faces down
            // by one; rem [3,7,9] removes 3, then 7−1 = 6, then 9−2 = 7. The appended faces sit
            // after all of them, so they are not hit.
            int ind = 0;
            foreach (int item in rem.AsParallel().AsOrdered())
            {
                surface.RemoveAt(item - ind);
                ind++;
            }
        }
        /// <summary>
        /// Flips edges instead of rebuilding: each pass collects the crossing points that have a
        /// neighbour face across the cut edge, then flips the first pair whose flip keeps the area
        /// and writes it back into surface.
        /// </summary>
        public static void FitBreakLineSwitch(ref List<SurfaceCmd.facecrlist> surface, Point3d p1, Point3d p2)
        {
            double tol = 0.02;
            double tolerance1 = 0.00001;
            Plane plane = new Plane(0.0, 0.0, 1.0, 0.0);
            List<SurfaceCmd.facecrlist> rem = new List<SurfaceCmd.facecrlist>();
            List<Line> l = new List<Line>();

            Point3d mid = new Point3d(0.5 * (p1.X + p2.X), 0.5 * (p1.Y + p2.Y), 0);
            double half = BellaVan.CsUtil.Point2D(mid).GetDistanceTo(BellaVan.CsUtil.Point2D(p1));
            //focus on this point
            IEnumerable<SurfaceCmd.facecrlist> focus = surface.Where(x => BellaVan.CsUtil.Point2D(x.Center).GetDistanceTo(BellaVan.CsUtil.Point2D(mid)) <= half + x.Radius);

            //p1-p2 between 
            Point3d p1r = p1;
            Point3d p2r = p2;
            // Same snapping as FitBreakLine: the last vertex within 0.02 wins and its Z is taken.
            foreach (SurfaceCmd.facecrlist vert in focus)
            {
                if (BellaVan.CsUtil.Point2D(vert.Vertex1).GetDistanceTo(BellaVan.CsUtil.Point2D(p1)) < tol)
                    p1r = vert.Vertex1;
                if (BellaVan.CsUtil.Point2D(vert.Vertex2).GetDistanceTo(BellaVan.CsUtil.Point2D(p1)) < tol)
                    p1r = vert.Vertex2;
                if (BellaVan.CsUtil.Point2D(vert.Vertex3).GetDistanceTo(BellaVan.CsUtil.Point2D(p1)) < tol)
                    p1r = vert.Vertex3;
                if (BellaVan.CsUtil.Point2D(vert.Vertex1).GetDistanceTo(BellaVan.CsUtil.Point2D(p2)) < tol)
                    p2r = vert.Vertex1;
                if (BellaVan.CsUtil.Point2D(vert.Vertex2).GetDistanceTo(BellaVan.CsUtil.Point2D(p2)) < tol)
                    p2r = vert.Vertex2;
                if (BellaVan.CsUtil.Point2D(vert.Vertex3).GetDistanceTo(BellaVan.CsUtil.Point2D(p2)) < tol)
                    p2r = vert.Vertex3;
            }
            p1 = p1r;
            p2 = p2r;

            List<Tuple<Point3d, SurfaceCmd.facecrlist, SurfaceCmd.facecrlist>> intersections = new List<Tuple<Point3d, SurfaceCmd.facecrlist, SurfaceCmd.facecrlist>>();
            do
            {
                // Crossings are rebuilt from scratch each pass because the faces in surface change
                // after every flip.
                intersections.Clear();
                foreach (SurfaceCmd.facecrlist vert in focus)
                {
                    //seccionamos 
                    int tt23 = 0;
                    int tt13 = 0;
                    int tt12 = 0;
                    Point3d? int23 = CsUtil.inters2d(vert.Vertex1, vert.Vertex2, p1, p2, true);
                    Point3d? int13 = CsUtil.inters2d(vert.Vertex2, vert.Vertex3, p1, p2, true);
                    Point3d? int12 = CsUtil.inters2d(vert.Vertex1, vert.Vertex3, p1, p2, true);
                    if (int23 != null && BellaVan.CsUtil.Point2D(vert.Vertex1).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int23)) > tolerance1 && BellaVan.CsUtil.Point2D(vert.Vertex2).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int23)) > tolerance1 && BellaVan.CsUtil.Point2D(vert.Vertex3).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int23)) > tolerance1)
                    {
                        rem.Add(vert);
                        // Finds the face on the other side of the crossed edge by comparing edge
                        // midpoints within 0.0001. vert itself is left out of the search.
                        SurfaceCmd.facecrlist? bdpt = FindFaceWithMidpoint(CsUtil.mid(vert.Vertex1, vert.Vertex2), focus.Where(x => !x.Equals(vert)).ToList());
                        // The crossing is added only when no existing entry lies within 0.001 of
                        // it.
                        if (bdpt != null && !intersections.Any(x => BellaVan.CsUtil.Distance2d(x.Item1, (Point3d)int23) < 0.001))
                            intersections.Add(new Tuple<Point3d, SurfaceCmd.facecrlist, SurfaceCmd.facecrlist>((Point3d)int23, vert, (SurfaceCmd.facecrlist)bdpt));

                        tt23 = -2;
                        tt13++;
                        tt12++;
                    }
                    if (int13 != null && BellaVan.CsUtil.Point2D(vert.Vertex1).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int13)) > tolerance1 && BellaVan.CsUtil.Point2D(vert.Vertex2).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int13)) > tolerance1 && BellaVan.CsUtil.Point2D(vert.Vertex3).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int13)) > tolerance1)
                    {
                        if (!rem.Contains(vert))
                            rem.Add(vert);

                        // The search uses edge V2–V3, the edge that int13 tests.
                        SurfaceCmd.facecrlist? bdpt = FindFaceWithMidpoint(CsUtil.mid(vert.Vertex3, vert.Vertex2), focus.Where(x => !x.Equals(vert)).ToList());
                        if (bdpt != null && !intersections.Any(x => BellaVan.CsUtil.Distance2d(x.Item1, (Point3d)int13) < 0.001))
                            intersections.Add(new Tuple<Point3d, SurfaceCmd.facecrlist, SurfaceCmd.facecrlist>((Point3d)int13, vert, (SurfaceCmd.facecrlist)bdpt));

                        tt23++;
                        tt13 = -1;
                        tt12++;
                    }
                    if (int12 != null && BellaVan.CsUtil.Point2D(vert.Vertex1).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int12)) > tolerance1 && BellaVan.CsUtil.Point2D(vert.Vertex2).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int12)) > tolerance1 && BellaVan.CsUtil.Point2D(vert.Vertex3).GetDistanceTo(BellaVan.CsUtil.Point2D((Point3d)int12)) > tolerance1)
                    {
                        if (!rem.Contains(vert))
                            rem.Add(vert);

                        // The search uses edge V1–V3, the edge that int12 tests.
                        SurfaceCmd.facecrlist? bdpt = FindFaceWithMidpoint(CsUtil.mid(vert.Vertex1, vert.Vertex3), focus.Where(x => !x.Equals(vert)).ToList());
                        if (bdpt != null && !intersections.Any(x => BellaVan.CsUtil.Distance2d(x.Item1, (Point3d)int12) < 0.001))
                            intersections.Add(new Tuple<Point3d, SurfaceCmd.facecrlist, SurfaceCmd.facecrlist>((Point3d)int12, vert, (SurfaceCmd.facecrlist)bdpt));

                        tt23++;
                        tt13++;
                        tt12 = -1;
                    }
                    if (tt23 > 0)
                        l.Add(new Line(vert.Vertex1, vert.Vertex2));
                    if (tt13 > 0)
                        l.Add(new Line(vert.Vertex2, vert.Vertex3));
                    if (tt12 > 0)
                        l.Add(new Line(vert.Vertex1, vert.Vertex3));
                }

                //drive changes in T intersections
                if (intersections.Count == 0)
                    return;

                //Make all the possible changes
                bool res = false;
                // f1 and g1 are initialized here only so they have values; SwitchDiagonales
                // overwrites both on each try.
                SurfaceCmd.facecrlist f1 = intersections[0].Item2;
                SurfaceCmd.facecrlist g1 = intersections[0].Item3;
                int countres = 0;
                // Tries the pairs in order until one swap keeps the combined area. The swapped
                // faces replace that entry and the original pair in surface.
                while (!res && countres < intersections.Count)
                {
                    // countres ends one past the pair that succeeded, which is why the writes
                    // below use countres − 1.
                    res = SurfaceManager.SwitchDiagonales(intersections[countres].Item2, intersections[countres].Item3, out f1, out g1);
                    countres++;
                }
                if (res)
                {
                    // Both faces are located in surface by equality and replaced in place, so the
                    // list keeps its length and order.
                    int fi = surface.IndexOf(intersections[countres - 1].Item2);
                    int gi = surface.IndexOf(intersections[countres - 1].Item3);
                    surface[fi] = f1;
                    surface[gi] = g1;
                    intersections[countres - 1] = new Tuple<Point3d, SurfaceCmd.facecrlist, SurfaceCmd.facecrlist>(intersections[countres - 1].Item1, f1, g1);
                }
            } while (intersections.Count > 1);
        }
        /// <summary>
        /// Returns the first face in lista with any edge whose plan midpoint lies within 0.0001 of
        /// pt, or null when none does. Callers pass an edge midpoint to find a face sharing that
        /// edge.
        /// </summary>
        public static SurfaceCmd.facecrlist? FindFaceWithMidpoint(Point3d pt, List<SurfaceCmd.facecrlist> lista)
        {
            SurfaceCmd.facecrlist selected;
            bool res = false;
            for (int i = 0; i < lista.Count; i++)
            {
                selected = lista[i];
                if (BellaVan.CsUtil.Distance2d(CsUtil.mid(selected.Vertex1, selected.Vertex2), pt) < 0.0001)
                    return selected;
                if (BellaVan.CsUtil.Distance2d(CsUtil.mid(selected.Vertex3, selected.Vertex2), pt) < 0.0001)
                    return selected;
                if (BellaVan.CsUtil.Distance2d(CsUtil.mid(selected.Vertex1, selected.Vertex3), pt) < 0.0001)
                    return selected;
            }
            return null;
        }
        /// <summary>
        /// Returns, through f1 and g1, the two faces that result from replacing the shared edge of
        /// f and g with the line joining their opposite vertices. The result is true when the
        /// summed area is unchanged.
        /// </summary>
        public static bool SwitchDiagonales(SurfaceCmd.facecrlist f, SurfaceCmd.facecrlist g, out SurfaceCmd.facecrlist f1, out SurfaceCmd.facecrlist g1)
        {
            // TriArea with true is summed before the swap so it can be compared with the new pair.
            double originalarea = SurfaceCmd.TriArea(f.Vertex1, f.Vertex2, f.Vertex3, true) + SurfaceCmd.TriArea(g.Vertex1, g.Vertex2, g.Vertex3, true);

            // If no pair of edge midpoints matches, f1 and g1 remain these copies, the areas agree
            // and true is returned.
            f1 = new SurfaceCmd.facecrlist(f.Vertex1, f.Vertex2, f.Vertex3);
            g1 = new SurfaceCmd.facecrlist(g.Vertex1, g.Vertex2, g.Vertex3);
            Point3d m1m2 = CsUtil.mid(f1.Vertex1, f1.Vertex2);
            Point3d m2m3 = CsUtil.mid(f1.Vertex3, f1.Vertex2);
            Point3d m3m1 = CsUtil.mid(f1.Vertex1, f1.Vertex3);
            Point3d m1m2g = CsUtil.mid(g1.Vertex1, g1.Vertex2);
            Point3d m2m3g = CsUtil.mid(g1.Vertex3, g1.Vertex2);
            Point3d m3m1g = CsUtil.mid(g1.Vertex1, g1.Vertex3);
            // Each branch pairs one edge of f with one edge of g. For the square with f =
            // (0,0),(1,0),(1,1) and g = (0,0),(1,1),(0,1), f's V1–V3 matches g's V1–V2, giving
            // (1,0),(0,0),(0,1) and (1,0),(1,1),(0,1), both area 0.5 as before.
            if (BellaVan.CsUtil.Distance2d(m1m2, m1m2g) < 0.001)
            {
                // The right side reads the copies before assignment, and g1 uses f, so each new
                // face keeps one end of the old shared edge plus both opposite vertices.
                f1 = new SurfaceCmd.facecrlist(f1.Vertex3, f1.Vertex2, g1.Vertex3);
                g1 = new SurfaceCmd.facecrlist(f.Vertex3, f.Vertex1, g1.Vertex3);
            }
            else if (BellaVan.CsUtil.Distance2d(m1m2, m2m3g) < 0.001)
            {
                f1 = new SurfaceCmd.facecrlist(f1.Vertex3, f1.Vertex2, g1.Vertex1);
                g1 = new SurfaceCmd.facecrlist(f.Vertex3, f.Vertex1, g1.Vertex1);
            }
            else if (BellaVan.CsUtil.Distance2d(m1m2, m3m1g) < 0.001)
            {
                f1 = new SurfaceCmd.facecrlist(f1.Vertex3, f1.Vertex2, g1.Vertex2);
                g1 = new SurfaceCmd.facecrlist(f.Vertex3, f.Vertex1, g1.Vertex2);
            }
            else if (BellaVan.CsUtil.Distance2d(m2m3, m1m2g) < 0.001)
            {
                f1 = new SurfaceCmd.facecrlist(f1.Vertex1, f1.Vertex2, g1.Vertex3);
                g1 = new SurfaceCmd.facecrlist(f.Vertex1, f.Vertex3, g1.Vertex3);
            }
            else if (BellaVan.CsUtil.Distance2d(m2m3, m2m3g) < 0.001)
            {
                f1 = new SurfaceCmd.facecrlist(f1.Vertex1, f1.Vertex2, g1.Vertex1);
                g1 = new SurfaceCmd.facecrlist(f.Vertex1, f.Vertex3, g1.Vertex1);
            }
            else if (BellaVan.CsUtil.Distance2d(m2m3, m3m1g) < 0.001)
            {
                f1 = new SurfaceCmd.facecrlist(f1.Vertex1, f1.Vertex2, g1.Vertex2);
                g1 = new SurfaceCmd.facecrlist(f.Vertex1, f.Vertex3, g1.Vertex2);
            }
            else if (BellaVan.CsUtil.Distance2d(m3m1, m1m2g) < 0.001)
            {
                f1 = new SurfaceCmd.facecrlist(f1.Vertex2, f1.Vertex1, g1.Vertex3);
                g1 = new SurfaceCmd.facecrlist(f.Vertex2, f.Vertex3, g1.Vertex3);
            }
            else if (BellaVan.CsUtil.Distance2d(m3m1, m2m3g) < 0.001)
            {
                f1 = new SurfaceCmd.facecrlist(f1.Vertex2, f1.Vertex1, g1.Vertex1);
                g1 = new SurfaceCmd.facecrlist(f.Vertex2, f.Vertex3, g1.Vertex1);
            }
            else if (BellaVan.CsUtil.Distance2d(m3m1, m3m1g) < 0.001)
            {
                f1 = new SurfaceCmd.facecrlist(f1.Vertex2, f1.Vertex1, g1.Vertex2);
                g1 = new SurfaceCmd.facecrlist(f.Vertex2, f.Vertex3, g1.Vertex2);
            }
            double result = SurfaceCmd.TriArea(f1.Vertex1, f1.Vertex2, f1.Vertex3, true) + SurfaceCmd.TriArea(g1.Vertex1, g1.Vertex2, g1.Vertex3, true);

            // The swap counts as valid only if the summed plan area stays within 0.0001: the two
            // faces form a convex quadrilateral. Returning false means the new faces overlap.
            if (Math.Abs(originalarea - result) >= 0.0001)
               return false;

            else
               return true;


        }
        /// <summary>
        /// Needs at least two points, since indexes 0 and 1 are read directly. Every consecutive
        /// triple adds one heading change, measured as the angle of the incoming leg minus the
        /// angle of the outgoing leg and passed through skralfa.
        /// </summary>
        public static short SideOfIsland(List<Point3d> ptList)
        {
            Plane pln = new Plane(0.0, 0.0, 1.0, 0.0);
            double suma = 0;
            double dif = 0;
            Point3d P1 = ptList[0];
            Point3d P2 = ptList[1];
            foreach (Point3d item in ptList.Skip(2))
            {
                dif = CsUtil.skralfa(CsUtil.angle(P1, P2) - CsUtil.angle(P2, item));
                suma = suma + dif;
                P1 = P2;
                P2 = item;

            }
            // These two terms close the loop through the last, first and second points, so each
            // vertex contributes exactly one turn.
            dif = CsUtil.skralfa(CsUtil.angle(P1, P2) - CsUtil.angle(P2, ptList[0]));
            suma = suma + dif;
            P1 = P2;
            P2 = ptList[0];
            dif = CsUtil.skralfa(CsUtil.angle(P1, P2) - CsUtil.angle(P2, ptList[1]));
            suma = suma + dif;


            // Math.Sign gives -1, 0 or 1, cast to short.
            return (short)Math.Sign(suma);
        }
    }
}
