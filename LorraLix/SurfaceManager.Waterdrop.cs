/*
 * Fills a closed outline with triangles from a triangulation of its own points, and traces the
 * downhill path of a water drop over a triangulated surface. The fill methods triangulate the
 * outline points through SurfaceCmd.Triangulation and drop triangles with a vertex at or beyond
 * the returned X limits. They keep a triangle only when a test point inside it lies on the same
 * side of the flattened outline as the orientation from SideOfIsland. SurfaceWaterdrop places a
 * start point on the surface, then repeatedly asks TriangleWaterdrop for the exit point of the
 * current triangle. It picks the next triangle through a shared vertex or edge, using
 * GetSteepestTriangleEdge to rank vertex neighbours. The menu handler loads a named surface and
 * passes it to Rainfall.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;
using CsUtil = BellaVan.CsUtil;

namespace LorraLix
{
    public partial class SurfaceManager : Form
    {
        /// <summary>
        /// Adds to faces, without clearing it, each triangle of the triangulation of ptList that
        /// lies strictly inside the X limits and whose test point falls on the side of the outline
        /// given by SideOfIsland.
        /// </summary>
        public static void FillPolylineWithSurface(List<Point3d> ptList, ref List<Face> faces)
        {
            double xmin;
            double xmax;

            // provjeri je li polyline orijentirana u smjeru kazaljke na satu (true)
            short side = SideOfIsland(ptList);

            // Selektiranje linija koje su u rasponu [xmin,xmax] ExtendsPointList
            List<SurfaceCmd.facecrlist> faceList;
            SurfaceCmd.Triangulation(ptList, out xmin, out xmax, out faceList);
            // Strict comparisons drop any triangle with a vertex exactly at xmin or xmax, as well
            // as beyond them. AsParallel does not keep list order unless AsOrdered is used, so the
            // order of the added faces can vary between runs.
            faceList = faceList.AsParallel().Where(face => face.Vertex1.X > xmin && face.Vertex2.X > xmin && face.Vertex3.X > xmin
                                                   && face.Vertex1.X < xmax && face.Vertex2.X < xmax && face.Vertex3.X < xmax).ToList();




            ////Kreiranje Face-ova
            #region Dodavanje Face
            Polyline PLine = new Polyline();
            // The outline is flattened onto the plane z = 0 and never added to a drawing; it only
            // serves closest-point and distance queries. Closed is set, so the segment from the
            // last point back to the first is part of the outline and of its Length.
            int brojac = 0;
            foreach (Point3d vertex in ptList)
            {
                PLine.AddVertexAt(brojac, (Point2d)vertex.Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);
                brojac++;
            }
            PLine.Closed = true;
            foreach (SurfaceCmd.facecrlist f in faceList)
            {
                // The test point is the midpoint of the segment joining the midpoints of V1V2 and
                // V2V3, that is (V1 + 2·V2 + V3)/4, which lies inside the triangle. Example: V1
                // (0,0), V2 (4,0) and V3 (0,4) give pt11 (2,0), pt22 (2,2) and pt33 (2,1).
                Point3d pt11 = CsUtil.mid(f.Vertex1, f.Vertex2);
                Point3d pt22 = CsUtil.mid(f.Vertex3, f.Vertex2);
                Point3d pt33 = CsUtil.mid(pt11, pt22);

                // A triangle whose test point lies within 0.00001 of the outline is skipped, since
                // no side can be measured for it.
                if (PLine.GetClosestPointTo(pt33, false).DistanceTo(pt33) > 0.00001)
                {
                    Point3d pt33Cl = PLine.GetClosestPointTo(pt33, false);
                    double s = PLine.GetDistAtPoint(pt33Cl);

                    // The outline direction at the closest point runs from that point to the point
                    // 0.001 further along. At distance 0, or within 0.001 of the end, no step is
                    // taken and the triangle is given the outline's own side, so it is kept.
                    short sideTr = (PLine.Length - s) < 0.001 || (s == 0) ? side :
                        CsUtil.LevoDesno(pt33Cl, PLine.GetPointAtDist(s + 0.001), pt33);
                    // The Face repeats the third vertex as the fourth and has all edges visible.
                    if (sideTr == side)
                        faces.Add(new Face(f.Vertex1, f.Vertex2, f.Vertex3, f.Vertex3, true, true, true, true));
                }
                else
                {
                    continue;
                }
            }
            #endregion
        }

        /// <summary>
        /// Does the same fill as FillPolylineWithSurface, with two differences. When fit is true,
        /// it first calls FitSurfaceToBreaklines on the triangles with tolerance 0.001. It also
        /// takes a different step along the outline for the side test.
        /// </summary>
        public static void FillPolylineWithTriangles(List<Point3d> ptList, ref List<Face> faces,bool fit=true)
        {
            double xmin;
            double xmax;

            // provjeri je li polyline orijentirana u smjeru kazaljke na satu (true)
            short side = SideOfIsland(ptList);

            // Selektiranje linija koje su u rasponu [xmin,xmax] ExtendsPointList
            List<SurfaceCmd.facecrlist> faceList;
            SurfaceCmd.Triangulation(ptList, out xmin, out xmax, out faceList);
            // The fit runs before the X-limit filter, so the limits are applied to the fitted
            // triangles.
            if (fit) FitSurfaceToBreaklines(ref faceList, ptList, 0.001);
            faceList = faceList.Where(face => face.Vertex1.X > xmin && face.Vertex2.X > xmin && face.Vertex3.X > xmin
                                                   && face.Vertex1.X < xmax && face.Vertex2.X < xmax && face.Vertex3.X < xmax).ToList();




            ////Kreiranje Face-ova
            #region Dodavanje Face
            Polyline PLine = new Polyline();
            int brojac = 0;
            foreach (Point3d vertex in ptList)
            {
                PLine.AddVertexAt(brojac, (Point2d)vertex.Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);
                brojac++;
            }
            PLine.Closed = true;
            foreach (SurfaceCmd.facecrlist f in faceList)
            {
                Point3d pt11 = CsUtil.mid(f.Vertex1, f.Vertex2);
                Point3d pt22 = CsUtil.mid(f.Vertex3, f.Vertex2);
                Point3d pt33 = CsUtil.mid(pt11, pt22);

                if (PLine.GetClosestPointTo(pt33, false).DistanceTo(pt33) > 0.00001)
                {
                    Point3d pt33Cl = PLine.GetClosestPointTo(pt33, false);
                    double s = PLine.GetDistAtPoint(pt33Cl);

                    short sideTr = side;

                    // Exactly at the outline's end there is no point ahead, so the direction runs
                    // from 0.0001 back up to the closest point. Everywhere else, including
                    // distance 0, it runs from the closest point to 0.0001 ahead. Unlike the first
                    // overload, every kept triangle passes a LevoDesno test.
                    if (s==PLine.Length)
                    {
                        sideTr = CsUtil.LevoDesno(PLine.GetPointAtDist(s - 0.0001), pt33Cl, pt33);
                    }
                    else
                    {
                        sideTr = CsUtil.LevoDesno(pt33Cl, PLine.GetPointAtDist(s + 0.0001), pt33);
                    }


                    if (sideTr == side)
                        faces.Add(new Face(f.Vertex1, f.Vertex2, f.Vertex3, f.Vertex3, true, true, true, true));
                }
                else
                {
                    continue;
                }
            }
            #endregion
        }

        /// <summary>
        /// Fills the outer outline only. A triangle is judged by the first of its three edge
        /// midpoints that lies more than 0.00001 from the outline, tested with a step of 0.01 along
        /// it.
        /// </summary>
        public static void FillPolylineWithTriangles(List<Point3d> outer,List<Point3d> inner,ref List<Face> faces)
        {
            double xmin;
            double xmax;

            // provjeri je li polyline orijentirana u smjeru kazaljke na satu (true)
            short side = SideOfIsland(outer);

            // Closed is not set here, so Length and distances along this outline run only from the
            // first point to the last.
            Polyline PLine = new Polyline();
            int brojac = 0;
            foreach (Point3d vertex in outer)
            {
                PLine.AddVertexAt(brojac, (Point2d)vertex.Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);
                brojac++;
            }

            // Selektiranje linija koje su u rasponu [xmin,xmax] ExtendsPointList
            List<SurfaceCmd.facecrlist> faceList;
            SurfaceCmd.Triangulation(outer, out xmin, out xmax, out faceList);
            faceList = faceList.Where(face => face.Vertex1.X > xmin && face.Vertex2.X > xmin && face.Vertex3.X > xmin
                                                   && face.Vertex1.X < xmax && face.Vertex2.X < xmax && face.Vertex3.X < xmax).ToList();

            foreach (SurfaceCmd.facecrlist f in faceList)
            {
                // Edge midpoints are used here instead of an interior point: pt11 on V1V2, pt22 on
                // V2V3 and pt33 on V1V3. The branches below try them in that order and stop at the
                // first one off the outline. A triangle with all three midpoints on the outline is
                // skipped.
                Point3d pt11 = CsUtil.mid(f.Vertex1, f.Vertex2);
                Point3d pt22 = CsUtil.mid(f.Vertex3, f.Vertex2);
                Point3d pt33 = CsUtil.mid(f.Vertex1, f.Vertex3);

                if (PLine.GetClosestPointTo(pt11, false).DistanceTo(pt11) > 0.00001)
                {
                    Point3d pt33Cl = PLine.GetClosestPointTo(pt11, false);
                    double s = PLine.GetDistAtPoint(pt33Cl);

                    // At the start of the outline or within 0.01 of its end no step of 0.01 is
                    // taken, and the triangle is given the outline's own side.
                    short sideTr = (s == 0 || PLine.Length - s < 0.01) ? side :
                        CsUtil.LevoDesno(pt33Cl, PLine.GetPointAtDist(s + 0.01), pt11);
                    if (sideTr == side)
                        faces.Add(new Face(f.Vertex1, f.Vertex2, f.Vertex3, f.Vertex3, true, true, true, true));
                }
                else if (PLine.GetClosestPointTo(pt22, false).DistanceTo(pt22) > 0.00001)
                {
                    Point3d pt33Cl = PLine.GetClosestPointTo(pt22, false);
                    double s = PLine.GetDistAtPoint(pt33Cl);

                    short sideTr = (s == 0 || PLine.Length - s < 0.01) ? side :
                        CsUtil.LevoDesno(pt33Cl, PLine.GetPointAtDist(s + 0.01), pt22);
                    if (sideTr == side)
                        faces.Add(new Face(f.Vertex1, f.Vertex2, f.Vertex3, f.Vertex3, true, true, true, true));
                }
                else if (PLine.GetClosestPointTo(pt33, false).DistanceTo(pt33) > 0.00001)
                {
                    Point3d pt33Cl = PLine.GetClosestPointTo(pt33, false);
                    double s = PLine.GetDistAtPoint(pt33Cl);

                    short sideTr = (s == 0 || PLine.Length - s < 0.01) ? side :
                        CsUtil.LevoDesno(pt33Cl, PLine.GetPointAtDist(s + 0.01), pt33);
                    if (sideTr == side)
                        faces.Add(new Face(f.Vertex1, f.Vertex2, f.Vertex3, f.Vertex3, true, true, true, true));
                }
                else
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Rotates the list so that it starts just after the first point within 0.0001 of p and
        /// ends with that point. Example: [A, B, C, D] with p at B gives y = 1, relista = [C, D],
        /// then [C, D, A, B]. When no point matches, y is -1 and the result is a copy of the list
        /// in its original order.
        /// </summary>
        public static List<Point3d> ReOrderPtlist(List<Point3d> lista, Point3d p)
        {
            List<Point3d> rePtList = new List<Point3d>();
            List<Point3d> removePointsAfter = new List<Point3d>();
            int y = lista.FindIndex(x => x.DistanceTo(p) < 0.0001);
            List<Point3d> relista = lista.GetRange(y + 1, lista.Count - (y + 1));
            relista.AddRange(lista.GetRange(0, y + 1));
            return relista;
        }

        /// <summary>
        /// Reports whether segment p1-p2 meets any segment between points of pline3d at consecutive
        /// whole-number parameters, stopping at the first hit. Each test is made by CsUtil.inters2d
        /// with its last argument true.
        /// </summary>
        public static bool IntersWithPoly3d(Point3d p1, Point3d p2, Polyline3d pline3d)
        {
            Point3d pointA = pline3d.GetPointAtParameter(0);
            for (double i = 1; i <= pline3d.EndParam; i++)
            {
                Point3d pointB = pline3d.GetPointAtParameter(i);
                Point3d? ptOut = CsUtil.inters2d(p1, p2, pointA, pointB, true);
                if (ptOut != null)
                    return true;
                pointA = pointB;
            }
            return false;
        }

        /// <summary>
        /// Reports whether segment p1-p2 crosses any edge in elista at a point more than 0.0001
        /// from both p1 and p2 in plan. Edges that only touch the segment at its ends do not count.
        /// </summary>
        public static bool IntersWithEdgeList(Point3d p1, Point3d p2, List<SurfaceCmd.CutEdge> elista)
        {
            Plane plN = new Plane(0, 0, 1, 0);
            foreach (SurfaceCmd.CutEdge ed in elista)
            {
                Point3d? ptOut = CsUtil.inters2d(p1, p2, ed.Start, ed.End, true);

                if (ptOut != null)
                    if (BellaVan.CsUtil.Point2D(ptOut.Value).GetDistanceTo(BellaVan.CsUtil.Point2D(p1)) > 0.0001 && BellaVan.CsUtil.Point2D(ptOut.Value).GetDistanceTo(BellaVan.CsUtil.Point2D(p2)) > 0.0001)
                        return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first edge whose midpoint is within 0.0001 of the midpoint of p1-p2, so an
        /// edge matches in either direction, or null when none does.
        /// </summary>
        public static SurfaceCmd.CutEdge? IsDuplicateEdge(Point3d p1, Point3d p2, List<SurfaceCmd.CutEdge> elista)
        {
            Point3d mid = CsUtil.mid(p1, p2);
            foreach (SurfaceCmd.CutEdge ed in elista)
            {
                if ((CsUtil.mid(ed.Start, ed.End)).DistanceTo(mid) < 0.0001)
                    return ed;
            }
            return null;
        }

        /// <summary>
        /// Traces a drop from p down the surface and returns its path as an open 3D polyline.
        /// Returns null when SurfaceCmd.ponsrf cannot place p on any triangle. When draw is true,
        /// the polyline is also appended to the current space of the active document.
        /// </summary>
        public static Polyline3d SurfaceWaterdrop(Point3d p, List<SurfaceCmd.facecrlist> fcrList, bool draw)
        {
            Point3dCollection ptdrop = new Point3dCollection();
            Point3d tocka = p;
            List<SurfaceCmd.facecrlist> fcrListR;


            Point3d? spontri = SurfaceCmd.ponsrf(tocka, fcrList, out SurfaceCmd.facecrlist fcr);
            Point3d pontri = new Point3d();
            Point3d pt = new Point3d();
            Point3d pt1, pt2, ptmin;

            if (spontri == null)
                return null;
            pontri = (Point3d)spontri;
            ptdrop.Add(pontri);

            // Triangles whose lowest vertex is not below the current point are dropped, and the
            // list is narrowed again after each step. A new list is built before any Remove, so
            // the caller's list is not changed.
            fcrList = fcrList.Where(x => Math.Min(x.Vertex1.Z, Math.Min(x.Vertex2.Z, x.Vertex3.Z)) < pontri.Z).ToList();
            pt = TriangleWaterdrop(pontri, fcr, out pt1, out pt2);

            ptdrop.Add(pt);

            // The triangle just crossed is removed so it cannot be chosen again.
            fcrList.Remove(fcr);
            fcrList = fcrList.Where(x => Math.Min(Math.Min(x.Vertex1.Z, x.Vertex2.Z), x.Vertex3.Z) < pt.Z).ToList();
            Point3d ptFl = new Point3d(pt.X, pt.Y, 0);

            // When the exit point is a triangle vertex, the candidates are the remaining triangles
            // sharing that vertex within 0.0001.
            fcrListR = fcrList.Where(x => x.Vertex1.DistanceTo(pt) < 0.0001 || x.Vertex2.DistanceTo(pt) < 0.0001 || x.Vertex3.DistanceTo(pt) < 0.0001).ToList();

            if (fcrListR.Count != 0)
            {
                // Candidates are ranked by steepest drop from the exit point. The walk goes on
                // with the first one only when there are at least two and the two steepest agree
                // within 0.000001. Otherwise the list is emptied and the loop below does not run.
                fcrListR = fcrListR.OrderByDescending(x => GetSteepestTriangleEdge(pt, x)).ToList();

                if (fcrListR.Count < 2)
                    fcrListR = new List<SurfaceCmd.facecrlist>();
                else if (Math.Abs(GetSteepestTriangleEdge(pt, fcrListR[0]) - GetSteepestTriangleEdge(pt, fcrListR[1])) > 0.000001)
                {
                    fcrListR = new List<SurfaceCmd.facecrlist>();
                }
            }
            else
            {
                // When the exit is on an edge, the next triangle is any remaining one with an edge
                // whose midpoint is within 0.0001 of the midpoint of s1-s2 from TriangleWaterdrop.
                Point3d mid = CsUtil.mid(pt1, pt2);
                fcrListR = fcrList.Where(x => CsUtil.mid(x.Vertex1, x.Vertex2).DistanceTo(mid) < 0.0001 || CsUtil.mid(x.Vertex2, x.Vertex3).DistanceTo(mid) < 0.0001 || CsUtil.mid(x.Vertex1, x.Vertex3).DistanceTo(mid) < 0.0001).ToList();
            }
            // Each pass repeats the first step from the last exit point, until no candidate
            // triangle is left.
            while (fcrListR.Count != 0)
            {
                fcr = fcrListR[0];
                pontri = pt;
                pt = TriangleWaterdrop(pontri, fcr, out pt1, out pt2);
                ptdrop.Add(pt);

                fcrList.Remove(fcr);
                fcrList = fcrList.Where(x => Math.Min(Math.Min(x.Vertex1.Z, x.Vertex2.Z), x.Vertex3.Z) < pt.Z).ToList();


                fcrListR = fcrList.Where(x => x.Vertex1.DistanceTo(pt) < 0.0001 || x.Vertex2.DistanceTo(pt) < 0.0001 || x.Vertex3.DistanceTo(pt) < 0.0001).ToList();
                if (fcrListR.Count != 0)
                {
                    fcrListR = fcrListR.OrderByDescending(x => GetSteepestTriangleEdge(pt, x)).ToList();
                    if (fcrListR.Count < 2)
                        fcrListR = new List<SurfaceCmd.facecrlist>();
                    else if (Math.Abs(GetSteepestTriangleEdge(pt, fcrListR[0]) - GetSteepestTriangleEdge(pt, fcrListR[1])) > 0.000001)
                    {
                        fcrListR = new List<SurfaceCmd.facecrlist>();
                    }
                }
                else
                {
                    Point3d mid = CsUtil.mid(pt1, pt2);
                    fcrListR = fcrList.Where(x => CsUtil.mid(x.Vertex1, x.Vertex2).DistanceTo(mid) < 0.0001 || CsUtil.mid(x.Vertex2, x.Vertex3).DistanceTo(mid) < 0.0001 || CsUtil.mid(x.Vertex1, x.Vertex3).DistanceTo(mid) < 0.0001).ToList();
                }
            }
            // A SimplePoly through every recorded point, not closed, whose first point is the one
            // ponsrf returned for p.
            Polyline3d pline3d = new Polyline3d(Poly3dType.SimplePoly, ptdrop, false);
            if (!draw)
                return pline3d;

            Document AcDoc = AcAp.DocumentManager.MdiActiveDocument;
            // The document is locked while the polyline is written to the current space, and the
            // lock is released after the transaction commits.
            DocumentLock acLckDoc = AcDoc.LockDocument();

            using (Transaction acTx = AcDoc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord modelSpace = (BlockTableRecord)acTx.GetObject(AcDoc.Database.CurrentSpaceId, OpenMode.ForWrite);
                modelSpace.AppendEntity(pline3d);
                acTx.AddNewlyCreatedDBObject(pline3d, true);
                acTx.Commit();
            }
            acLckDoc.Dispose();
            return pline3d;

        }
        #region smjer vode nizbrdo u force
        /// <summary>
        /// Returns the largest drop per unit of plan distance from p to any of the triangle's
        /// vertices; a positive value means a vertex lies below p. A vertex at the same plan
        /// position as p counts as 0. Example: p (0,0,10) and a vertex at (3,4,5) give d = 5 and
        /// (10 - 5) / 5 = 1.
        /// </summary>
        public static double GetSteepestTriangleEdge(Point3d p, SurfaceCmd.facecrlist fcr)
        {
            Plane plN = new Plane(0, 0, 1, 0);

            double d1 = BellaVan.CsUtil.Point2D(p).GetDistanceTo(BellaVan.CsUtil.Point2D(fcr.Vertex1));
            double d2 = BellaVan.CsUtil.Point2D(p).GetDistanceTo(BellaVan.CsUtil.Point2D(fcr.Vertex2));
            double d3 = BellaVan.CsUtil.Point2D(p).GetDistanceTo(BellaVan.CsUtil.Point2D(fcr.Vertex3));

            double kut1 = d1 == 0 ? 0 : (p.Z - fcr.Vertex1.Z) / d1;
            double kut2 = d2 == 0 ? 0 : (p.Z - fcr.Vertex2.Z) / d2;
            double kut3 = d3 == 0 ? 0 : (p.Z - fcr.Vertex3.Z) / d3;

            return Math.Max(Math.Max(kut1, kut2), kut3);
        }
        #endregion

        /// <summary>
        /// Returns where a drop starting at p leaves triangle fcr when it runs straight downhill.
        /// In s1 and s2 it gives the edge it leaves through, or the same vertex twice when it
        /// leaves through a vertex. If no exit away from p is found, p is returned with s1 and s2
        /// equal to p.
        /// </summary>
        public static Point3d TriangleWaterdrop(Point3d p, SurfaceCmd.facecrlist fcr, out Point3d s1, out Point3d s2)
        {
            Point3d ptV = p;
            Point3d pt = new Point3d(ptV.X, ptV.Y, 0);
            Point3d plocka;
            Point3d ptIz = ptV;
            Point3d plocka2 = Point3d.Origin;
            Point3d ptmin = Point3d.Origin, ptmaxA = Point3d.Origin;
            s1 = s2 = p;
            Plane plN = new Plane(0, 0, 1, 0);


            Plane plS = new Plane(fcr.Vertex1, fcr.Vertex2, fcr.Vertex3);

            //Smjer najvece nizbrdice u triod normale
            Vector3d norvec = plS.Normal;

            double zminset = 9999999;
            // With the normal pointing up, its plan component points down the slope: for a plane z
            // = ax + by + c, the upward normal is along (-a, -b, 1). That component, scaled by
            // 1000000, gives the ray that is tested against each edge.
            if (norvec.Z < 0)
                norvec = norvec.Negate();
            Point3d? ptin1 = CsUtil.inters2d(p, p.Add(new Vector3d(norvec.X, norvec.Y, 0).MultiplyBy(1000000)), fcr.Vertex1, fcr.Vertex2, true);
            Point3d? ptin2 = CsUtil.inters2d(p, p.Add(new Vector3d(norvec.X, norvec.Y, 0).MultiplyBy(1000000)), fcr.Vertex3, fcr.Vertex2, true);
            Point3d? ptin3 = CsUtil.inters2d(p, p.Add(new Vector3d(norvec.X, norvec.Y, 0).MultiplyBy(1000000)), fcr.Vertex1, fcr.Vertex3, true);
            #region triplt
            // A hit away from the start point is taken as the exit, converted by
            // SurfaceCmd.Pontri, and its edge is stored in s1 and s2. When more than one edge
            // gives such a hit, the last one checked wins.
            if (ptin1 != null)
                if (ptin1.Value.DistanceTo(pt) > 0.00001)
                {
                    ptIz = (SurfaceCmd.Pontri(ptin1.Value, fcr.Vertex1, fcr.Vertex2, fcr.Vertex3)).Value;
                    s1 = fcr.Vertex1;
                    s2 = fcr.Vertex2;
                }
                else
                {
                    // A hit at the start point means p lies on this edge. The lower end of the
                    // edge is kept in plocka2 as a fallback if it is lower than any kept so far;
                    // when both ends have equal height, the hit point itself is kept.
                    plocka = (SurfaceCmd.Pontri(ptin1.Value, fcr.Vertex1, fcr.Vertex2, fcr.Vertex3)).Value;

                    ptmin = fcr.Vertex1;
                    ptmaxA = fcr.Vertex2;
                    if (Math.Min(ptmin.Z, ptmaxA.Z) < zminset)
                    {
                        plocka2 = ptmin.Z < ptmaxA.Z ? ptmin : ptmaxA;
                        if (ptmin.Z == ptmaxA.Z)
                            plocka2 = plocka;
                        zminset = plocka2.Z;
                    }

                }

            if (ptin2 != null)
                if (ptin2.Value.DistanceTo(pt) > 0.00001)
                {
                    ptIz = (SurfaceCmd.Pontri(ptin2.Value, fcr.Vertex1, fcr.Vertex2, fcr.Vertex3)).Value;
                    s1 = fcr.Vertex2;
                    s2 = fcr.Vertex3;
                }
                else
                {
                    plocka = (SurfaceCmd.Pontri(ptin2.Value, fcr.Vertex1, fcr.Vertex2, fcr.Vertex3)).Value;

                    ptmin = fcr.Vertex2;
                    ptmaxA = fcr.Vertex3;
                    if (Math.Min(ptmin.Z, ptmaxA.Z) < zminset)
                    {
                        plocka2 = ptmin.Z < ptmaxA.Z ? ptmin : ptmaxA;
                        if (ptmin.Z == ptmaxA.Z)
                            plocka2 = plocka;
                        zminset = plocka2.Z;
                    }
                }

            if (ptin3 != null)
                if (ptin3.Value.DistanceTo(pt) > 0.00001)
                {
                    ptIz = (SurfaceCmd.Pontri(ptin3.Value, fcr.Vertex1, fcr.Vertex2, fcr.Vertex3)).Value;
                    s1 = fcr.Vertex1;
                    s2 = fcr.Vertex3;
                }
                else
                {
                    plocka = (SurfaceCmd.Pontri(ptin3.Value, fcr.Vertex1, fcr.Vertex2, fcr.Vertex3)).Value;

                    ptmin = fcr.Vertex1;
                    ptmaxA = fcr.Vertex3;
                    if (Math.Min(ptmin.Z, ptmaxA.Z) < zminset)
                    {
                        plocka2 = ptmin.Z < ptmaxA.Z ? ptmin : ptmaxA;
                        if (ptmin.Z == ptmaxA.Z)
                            plocka2 = plocka;
                        zminset = plocka2.Z;
                    }
                }
            #endregion

            // When no exit away from p was found, the drop moves to the first vertex lower than p,
            // in the order V1, V2, V3. Only when none is lower does it use the fallback in
            // plocka2, where Point3d.Origin marks that no fallback was set.
            if (ptIz.DistanceTo(ptV) < 0.0001)
            {
                if (fcr.Vertex1.Z < ptV.Z)
                {
                    ptIz = fcr.Vertex1;
                    s1 = ptIz;
                    s2 = ptIz;
                }
                else if (fcr.Vertex2.Z < ptV.Z)
                {
                    ptIz = fcr.Vertex2;
                    s1 = ptIz;
                    s2 = ptIz;
                }
                else if (fcr.Vertex3.Z < ptV.Z)
                {
                    ptIz = fcr.Vertex3;
                    s1 = ptIz;
                    s2 = ptIz;
                }
                else if (plocka2 != Point3d.Origin)
                {
                    ptIz = plocka2;
                    s1 = ptmin;
                    s2 = ptmaxA;
                }
            }

            return ptIz;
        }

        /// <summary>
        /// Runs Rainfall for the surface selected in listBox1, read from its XRecord, with fixed
        /// values for period, point count and rainfall. With nothing selected,
        /// SelectedItem.ToString throws, but the finally block still releases the document lock.
        /// </summary>
        private void rainfallToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Document AcDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            DocumentLock DocLog = AcDoc.LockDocument();
            try
            {
                string surfaceName = listBox1.SelectedItem.ToString();
                List<SurfaceCmd.facecrlist> flista = SurfaceCmd.GetSurfaceFromXRecord(surfaceName);
                AcDoc.Editor.WriteMessage("\nSelected surface: " + surfaceName + "\n");
                int nPointTotal = 120;
                int period = 1000;
                int rainfall = 4;

                Rainfall(flista, period, nPointTotal, rainfall);
            }
            finally
            {
                DocLog.Dispose();
            }
        }
    }
}
