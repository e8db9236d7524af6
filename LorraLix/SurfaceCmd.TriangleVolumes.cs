/*
 * Works out, for one pair of surface triangles seen in plan, the fill and cut volume between them,
 * the plan area of the pieces it measures, and a set of triangles whose Z is the height
 * difference. tridifvol walks around each triangle's boundary, keeping vertices that pass Pontri's
 * test against the other triangle and the edge crossings found by CsUtil.inters2d, and fans each
 * resulting point list into triangles. A fan triangle whose height difference changes sign across
 * its corners is split along a CutEdge into three pieces; any other fan triangle is measured
 * whole. Each volume is the Heron plan area times the mean height difference, and Area and
 * diffSurface build up through ref. The static comparept is set before every sort with
 * sortlist_mindist, so that state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows;
using CsUtil = BellaVan.CsUtil;
#pragma warning disable
#pragma warning disable 1591
#pragma warning disable 168
#pragma warning disable 162

namespace LorraLix
{
    public partial class SurfaceCmd
    {
        /// <summary>
        /// Compares tri1 against tri2 (tri1 height minus tri2 height) over the parts of their plan
        /// footprints the walks below collect. The returned fillcutedge holds fill, the sum of
        /// positive piece volumes, and cut, the sum of zero or negative ones, so cut is never above
        /// 0. Its border holds every CutEdge made while splitting. Area and diffSurface are only
        /// added to and never reset, so a caller can total many triangle pairs. diffSurface must
        /// already be a list, because Add on null throws.
        /// </summary>
        public static fillcutedge tridifvol(facecrlist tri1, facecrlist tri2, ref double Area, ref List<facecrlist> diffSurface)
        {
            // Filled only at the very end from the fill, cut and Fbr accumulators.
            fillcutedge ret = new fillcutedge();
            // pontri1 has two jobs. First it is scratch space for the crossings on one tri1 edge
            // at a time. From the Clear before the tri2 vertex tests onward, it holds the walk
            // around tri2.
            List<Point3d> pontri1 = new List<Point3d>();
            // pontri2 is the walk around tri1: each tri1 vertex that passes the test, followed by
            // up to two crossings on the edge leaving that vertex, in order vertex 1, edge 1-2,
            // vertex 2, edge 2-3, vertex 3, edge 3-1.
            List<Point3d> pontri2 = new List<Point3d>();
            // ponttri1, ponttri2 and ponttri3 collect crossings of every tri1 edge with tri2's
            // edges 21-22, 22-23 and 23-21 respectively. Later they are sorted to make the walk
            // around tri2.
            List<Point3d> ponttri1 = new List<Point3d>();
            List<Point3d> ponttri2 = new List<Point3d>();
            List<Point3d> ponttri3 = new List<Point3d>();

            // Local copies of the six corners. All the tests, heights and intersections below use
            // only these.
            Point3d ptri11 = tri1.Vertex1;
            Point3d ptri12 = tri1.Vertex2;
            Point3d ptri13 = tri1.Vertex3;
            Point3d ptri21 = tri2.Vertex1;
            Point3d ptri22 = tri2.Vertex2;
            Point3d ptri23 = tri2.Vertex3;

            //Begin : Calculating vertex inside triangle     
            double fill = 0.0, cut = 0.0;
            // Fbr gets exactly one CutEdge for each fan triangle that is split, in every block. It
            // becomes ret.border.
            List<CutEdge> Fbr = new List<CutEdge>();
            // Set when any tri1 vertex passes the test. When a tri2 vertex also passes, this
            // switches the second block to a rebuilt point list.
            bool volume_string_check = false;
            // Tests vertex 1 of tri1 against tri2 with the true flag. Only HasValue is used. The
            // result is kept because it also decides which measuring blocks run later.
            Point3d? ppontri1 = Pontri(ptri11, ptri21, ptri22, ptri23, true);
            if (ppontri1.HasValue) pontri2.Add(ptri11);

            // Edge 1-2 of tri1 is crossed against each of tri2's three edges in turn. Each hit
            // goes into the scratch list for this edge, and also into the ponttri list for
            // whichever tri2 edge it lies on.
            Point3d? inters = CsUtil.inters2d(ptri11, ptri12, ptri21, ptri22, true);

            if (inters.HasValue)
            {
                pontri1.Add(inters.Value);
                ponttri1.Add(inters.Value);
            }

            // Crossing with tri2 edge 22-23, which is recorded in ponttri2.
            inters = CsUtil.inters2d(ptri11, ptri12, ptri22, ptri23, true);

            if (inters.HasValue)
            {
                pontri1.Add(inters.Value);
                ponttri2.Add(inters.Value);
            }

            // Crossing with tri2 edge 23-21, which is recorded in ponttri3.
            inters = CsUtil.inters2d(ptri11, ptri12, ptri23, ptri21, true);

            if (inters.HasValue)
            {
                pontri1.Add(inters.Value);
                ponttri3.Add(inters.Value);
            }

            // comparept is set to the edge's start vertex right before each Sort with
            // sortlist_mindist. Keep that pairing if steps are moved, because comparept is static
            // state and not a sort argument.
            comparept = ptri11;
            pontri1.Sort(sortlist_mindist);

            // A straight edge meets a triangle's boundary at most twice unless it runs through a
            // vertex or along an edge. So only the first two sorted crossings enter the walk, and
            // any further duplicate hits are dropped.
            if (pontri1.Count > 0) pontri2.Add(pontri1[0]);
            if (pontri1.Count > 1) pontri2.Add(pontri1[1]);

            // Vertex 2 is tested only after edge 1-2's crossings are added. This keeps pontri2 in
            // order along tri1's boundary.
            Point3d? linepontri12 = Pontri(ptri12, ptri21, ptri22, ptri23, true);

            if (linepontri12.HasValue) pontri2.Add(ptri12);

            // Empties the scratch list so that only edge 2-3's crossings are sorted next.
            pontri1.Clear();
            // This segment is passed from ptri13 to ptri12, but its crossings are sorted from
            // ptri12 below. The walk therefore moves on from vertex 2 toward vertex 3.
            inters = CsUtil.inters2d(ptri13, ptri12, ptri21, ptri22, true);

            if (inters.HasValue)
            {
                pontri1.Add(inters.Value);
                ponttri1.Add(inters.Value);
            }

            inters = CsUtil.inters2d(ptri13, ptri12, ptri22, ptri23, true);

            if (inters.HasValue)
            {
                pontri1.Add(inters.Value);
                ponttri2.Add(inters.Value);
            }

            inters = CsUtil.inters2d(ptri13, ptri12, ptri23, ptri21, true);

            if (inters.HasValue)
            {
                pontri1.Add(inters.Value);
                ponttri3.Add(inters.Value);
            }

            // Crossings on edge 2-3 are ordered from vertex 2, which continues the walk.
            comparept = ptri12;
            pontri1.Sort(sortlist_mindist);

            if (pontri1.Count > 0) pontri2.Add(pontri1[0]);
            if (pontri1.Count > 1) pontri2.Add(pontri1[1]);

            // Vertex 3 goes in after edge 2-3's crossings, in the same way vertex 2 followed edge
            // 1-2.
            Point3d? linepontri13 = Pontri(ptri13, ptri21, ptri22, ptri23, true);

            if (linepontri13.HasValue) pontri2.Add(ptri13);

            pontri1.Clear();
            // The last tri1 edge. Its crossings are sorted from ptri13 so the walk runs from
            // vertex 3 back toward vertex 1 and closes the loop.
            inters = CsUtil.inters2d(ptri11, ptri13, ptri21, ptri22, true);

            if (inters.HasValue)
            {
                pontri1.Add(inters.Value);
                ponttri1.Add(inters.Value);
            }

            inters = CsUtil.inters2d(ptri11, ptri13, ptri22, ptri23, true);

            if (inters.HasValue)
            {
                pontri1.Add(inters.Value);
                ponttri2.Add(inters.Value);
            }

            inters = CsUtil.inters2d(ptri11, ptri13, ptri23, ptri21, true);

            if (inters.HasValue)
            {
                pontri1.Add(inters.Value);
                ponttri3.Add(inters.Value);
            }
            comparept = ptri13;
            pontri1.Sort(sortlist_mindist);

            if (pontri1.Count > 0) pontri2.Add(pontri1[0]);
            if (pontri1.Count > 1) pontri2.Add(pontri1[1]);

            // From here on, pontri1 is rebuilt as the walk around tri2, in the same vertex, edge,
            // vertex pattern.
            pontri1.Clear();

            // The same true-flag test, now for each tri2 vertex against tri1.
            Point3d? linepontri21 = Pontri(ptri21, ptri11, ptri12, ptri13, true);

            if (linepontri21.HasValue) pontri1.Add(ptri21);

            comparept = ptri21;
            // ponttri1 already holds every crossing on tri2 edge 21-22 from all three tri1 edges.
            // Sorting it from ptri21 puts them in walking order.
            ponttri1.Sort(sortlist_mindist);

            if (ponttri1.Count > 0) pontri1.Add(ponttri1[0]);
            if (ponttri1.Count > 1) pontri1.Add(ponttri1[1]);

            Point3d? linepontri22 = Pontri(ptri22, ptri11, ptri12, ptri13, true);

            if (linepontri22.HasValue) pontri1.Add(ptri22);

            comparept = ptri22;
            // Crossings on tri2 edge 22-23 are ordered from ptri22.
            ponttri2.Sort(sortlist_mindist);

            if (ponttri2.Count > 0) pontri1.Add(ponttri2[0]);
            if (ponttri2.Count > 1) pontri1.Add(ponttri2[1]);

            Point3d? linepontri23 = Pontri(ptri23, ptri11, ptri12, ptri13, true);

            if (linepontri23.HasValue) pontri1.Add(ptri23);

            comparept = ptri23;
            // Crossings on tri2 edge 23-21 are ordered from ptri23. This closes the walk around
            // tri2.
            ponttri3.Sort(sortlist_mindist);
            if (ponttri3.Count > 0) pontri1.Add(ponttri3[0]);
            if (ponttri3.Count > 1) pontri1.Add(ponttri3[1]);

            fill = 0.0;
            cut = 0.0;
            Fbr = new List<CutEdge>();
            volume_string_check = false;

            // First block: measures the fan over tri1's walk, pontri2. It runs only when at least
            // one tri1 vertex passed. Because of that, pontri2 is never empty here, so reading
            // index 0 is in range.
            if (ppontri1.HasValue || linepontri12.HasValue || linepontri13.HasValue)
            {
                volume_string_check = true;

                // When all three tri1 vertices pass, the tri2 flags are cleared. The second block
                // is then skipped, and the third block's condition is already false, so only
                // tri1's walk is measured.
                if ((ppontri1.HasValue && linepontri12.HasValue) && linepontri13.HasValue)
                {
                    linepontri21 = null;
                    linepontri22 = null;
                    linepontri23 = null;
                }

                // The fan keeps p1 fixed at the first walk point and takes triangles (0, k+1,
                // k+2). For example, five points give (0,1,2), (0,2,3) and (0,3,4). With fewer
                // than three points the loop does not run and nothing is added.
                int k = 0;
                Point3d p1 = pontri2[k];
                // The Z of Pontri with the false flag is used as each surface's height at the
                // point. Every walk point is assumed to get a value on both triangles, because
                // .Value throws on an empty result.
                Point3d? ap1p1 = Pontri(p1, ptri11, ptri12, ptri13, false);
                Point3d? ap2p1 = Pontri(p1, ptri21, ptri22, ptri23, false);

                while (k < (pontri2.Count - 2))
                {
                    Point3d p2 = pontri2[k + 1];
                    Point3d? ap1p2 = Pontri(p2, ptri11, ptri12, ptri13, false);
                    Point3d? ap2p2 = Pontri(p2, ptri21, ptri22, ptri23, false);
                    Point3d p3 = pontri2[k + 2];
                    Point3d? ap1p3 = Pontri(p3, ptri11, ptri12, ptri13, false);
                    Point3d? ap2p3 = Pontri(p3, ptri21, ptri22, ptri23, false);
                    // Each corner adds +1 when tri1 is above tri2 by more than 1e-7, -1 when it is
                    // below by more than 1e-7, and +10 when the two are level. For example, above,
                    // above, below gives 1; below, below, above gives -1; all above gives 3; and
                    // level, above, below gives 10.
                    int flag = 0;
                    double a1p1mza2p1 = ap1p1.Value.Z - ap2p1.Value.Z;

                    if (a1p1mza2p1 > 0.0000001)
                    {
                        flag += 1;
                    }
                    else if (a1p1mza2p1 < -0.0000001)
                    {
                        flag += -1;
                    }
                    else
                    {
                        flag += 10;
                    }

                    double a1p2mza2p2 = ap1p2.Value.Z - ap2p2.Value.Z;

                    if (a1p2mza2p2 > 0.0000001)
                    {
                        flag += 1;
                    }
                    else if (a1p2mza2p2 < -0.0000001)
                    {
                        flag += -1;
                    }
                    else
                    {
                        flag += 10;
                    }

                    double a1p3mza2p3 = ap1p3.Value.Z - ap2p3.Value.Z;

                    if (a1p3mza2p3 > 0.0000001)
                    {
                        flag += 1;
                    }
                    else if (a1p3mza2p3 < -0.0000001)
                    {
                        flag += -1;
                    }
                    else
                    {
                        flag += 10;
                    }

                    // The only sum of 10 is one level corner with one above and one below.
                    // Reclassed as 1, it is split about its one corner below, like the two-above
                    // case.
                    if (flag == 10) flag = 1; //Tinggal di satu surface / face bisa cut bisa fill

                    // Only 1 and -1 remain under 3. These are exactly the fan triangles whose sign
                    // changes between an above corner and a below corner. Sums of 3, -3, 8, 12,
                    // 19, 21 and 30 (all one side, or touching at level corners) go to the
                    // whole-triangle branch.
                    if (System.Math.Abs(flag) < 3)
                    {
                        Point3d pp = new Point3d();
                        Point3d pp1 = new Point3d();
                        Point3d pp2 = new Point3d();
                        Point3d dp = new Point3d();
                        Point3d dp1 = new Point3d();
                        Point3d dp2 = new Point3d();
                        // A flag of 1 comes only from corner signs that include exactly one below
                        // corner. So exactly one of the three tests below matches, and an edge is
                        // always added before Fbr.Last() reads it.
                        if (flag == 1)
                        {
                            if (a1p1mza2p1 < -0.0000001)
                            {
                                // The lone corner is p1. Start comes from CsUtil.inters on the
                                // p1-p2 lines of both surfaces, and End from the p1-p3 lines. In
                                // every branch, bp1 lies on the edge from pp to pp1 and bp2 on the
                                // edge from pp to pp2.
                                Fbr.Add(new CutEdge { Start = CsUtil.inters(ap1p1.Value, ap1p2.Value, ap2p1.Value, ap2p2.Value, false).Value, End = CsUtil.inters(ap1p1.Value, ap1p3.Value, ap2p1.Value, ap2p3.Value, false).Value });
                                // pp and dp are the lone corner on tri1 and on tri2. pp1/dp1 and
                                // pp2/dp2 are the other two corners, in the order that matches
                                // Start and End.
                                pp = ap1p1.Value;
                                pp1 = ap1p2.Value;
                                pp2 = ap1p3.Value;
                                dp = ap2p1.Value;
                                dp1 = ap2p2.Value;
                                dp2 = ap2p3.Value;
                            }
                            else if (a1p2mza2p2 < -0.0000001)
                            {
                                // The lone corner is p2. Start uses edge p1-p2 and End uses edge
                                // p2-p3, so pp1 is p1 and pp2 is p3.
                                Fbr.Add(new CutEdge { Start = CsUtil.inters(ap1p1.Value, ap1p2.Value, ap2p1.Value, ap2p2.Value, false).Value, End = CsUtil.inters(ap1p2.Value, ap1p3.Value, ap2p2.Value, ap2p3.Value, false).Value });
                                pp = ap1p2.Value;
                                pp1 = ap1p1.Value;
                                pp2 = ap1p3.Value;
                                dp = ap2p2.Value;
                                dp1 = ap2p1.Value;
                                dp2 = ap2p3.Value;
                            }
                            else if (a1p3mza2p3 < -0.0000001)
                            {
                                // The lone corner is p3. Start uses edge p3-p2 and End uses edge
                                // p1-p3, so pp1 is p2 and pp2 is p1, which keeps the same bp1/bp2
                                // layout.
                                Fbr.Add(new CutEdge { Start = CsUtil.inters(ap1p3.Value, ap1p2.Value, ap2p3.Value, ap2p2.Value, false).Value, End = CsUtil.inters(ap1p1.Value, ap1p3.Value, ap2p1.Value, ap2p3.Value, false).Value });
                                pp = ap1p3.Value;
                                pp1 = ap1p2.Value;
                                pp2 = ap1p1.Value;
                                dp = ap2p3.Value;
                                dp1 = ap2p2.Value;
                                dp2 = ap2p1.Value;
                            }
                        }
                        else
                        {
                            // A flag of -1 comes only from corner signs that include exactly one
                            // above corner. This mirrors the branch above, with the lone corner
                            // now the single one where tri1 is higher.
                            if (a1p1mza2p1 > 0.0000001)
                            {
                                Fbr.Add(new CutEdge { Start = CsUtil.inters(ap1p1.Value, ap1p2.Value, ap2p1.Value, ap2p2.Value, false).Value, End = CsUtil.inters(ap1p1.Value, ap1p3.Value, ap2p1.Value, ap2p3.Value, false).Value });
                                pp = ap1p1.Value;
                                pp1 = ap1p2.Value;
                                pp2 = ap1p3.Value;
                                dp = ap2p1.Value;
                                dp1 = ap2p2.Value;
                                dp2 = ap2p3.Value;
                            }
                            else if (a1p2mza2p2 > 0.0000001)
                            {
                                Fbr.Add(new CutEdge { Start = CsUtil.inters(ap1p1.Value, ap1p2.Value, ap2p1.Value, ap2p2.Value, false).Value, End = CsUtil.inters(ap1p2.Value, ap1p3.Value, ap2p2.Value, ap2p3.Value, false).Value });
                                pp = ap1p2.Value;
                                pp1 = ap1p1.Value;
                                pp2 = ap1p3.Value;
                                dp = ap2p2.Value;
                                dp1 = ap2p1.Value;
                                dp2 = ap2p3.Value;
                            }
                            else if (a1p3mza2p3 > 0.0000001)
                            {
                                Fbr.Add(new CutEdge { Start = CsUtil.inters(ap1p3.Value, ap1p2.Value, ap2p3.Value, ap2p2.Value, false).Value, End = CsUtil.inters(ap1p1.Value, ap1p3.Value, ap2p1.Value, ap2p3.Value, false).Value });
                                pp = ap1p3.Value;
                                pp1 = ap1p2.Value;
                                pp2 = ap1p1.Value;
                                dp = ap2p3.Value;
                                dp1 = ap2p2.Value;
                                dp2 = ap2p1.Value;
                            }
                        }

                        // The split uses the edge just added. It cuts the fan triangle into a
                        // small triangle at pp and a quadrilateral pp1, pp2, bp2, bp1.
                        Point3d bp1 = Fbr.Last().Start;
                        Point3d bp2 = Fbr.Last().End;
                        // These difference points keep plan X and Y and use tri1 Z minus tri2 Z.
                        // pp2dp2 is built from pp1 and pp3dp3 from pp2.
                        Point3d pp1dp1 = new Point3d(pp.X, pp.Y, pp.Z - dp.Z);
                        Point3d pp2dp2 = new Point3d(pp1.X, pp1.Y, pp1.Z - dp1.Z);
                        Point3d pp3dp3 = new Point3d(pp2.X, pp2.Y, pp2.Z - dp2.Z);
                        // The split points are placed at Z 0 in the difference triangles.
                        Point3d bp1z0 = new Point3d(bp1.X, bp1.Y, 0.0);
                        Point3d bp2z0 = new Point3d(bp2.X, bp2.Y, 0.0);
                        //'-- begin calculation triangle fill and cut
                        double sabc = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp.X, pp.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp1.X, bp1.Y));
                        double sbca = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(bp1.X, bp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                        double scab = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp.X, pp.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                        double Snyevenyi = 0.5 * (sabc + sbca + scab);
                        // bp1.Z and bp2.Z appear in both means, so they cancel. vdiff comes to
                        // area*(pp.Z-dp.Z)/3; for example, an area of 6 with pp.Z 10 and dp.Z 7
                        // gives 6*3/3 = 6.
                        double zcab = (pp.Z + bp1.Z + bp2.Z) / 3.0;
                        double zfabc = (dp.Z + bp1.Z + bp2.Z) / 3.0;
                        // The root is NaN when rounding makes the product negative for a flat or
                        // degenerate piece.
                        double ccCab = System.Math.Sqrt(Snyevenyi * (Snyevenyi - sabc) * (Snyevenyi - sbca) * (Snyevenyi - scab));

                        // A NaN area, or one of 1e-6 or less, is skipped. Such a piece adds
                        // nothing to Area, fill, cut or diffSurface.
                        if ((!double.IsNaN(ccCab)) && ccCab > 0.000001)
                        {
                            Area += ccCab; //'-- calculating area
                            double vdiff = ccCab * (zcab - zfabc);
                            // A positive vdiff (tri1 above tri2) goes to fill. Zero or negative
                            // goes to cut, which therefore only ever decreases from 0.
                            if (vdiff > 0)
                            {
                                fill += vdiff;
                            }
                            else
                            {
                                cut += vdiff;
                            }

                            // The difference triangle uses the lone corner's height difference and
                            // the two split points at Z 0.
                            diffSurface.Add(new facecrlist(pp1dp1, bp1z0, bp2z0));
                        }

                        // Piece 2 is pp1, bp1, bp2, the half of the quadrilateral that touches the
                        // split edge. Here too the bp heights cancel, leaving
                        // area*(pp1.Z-dp1.Z)/3.
                        sabc = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp1.X, pp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp1.X, bp1.Y));
                        sbca = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(bp1.X, bp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                        scab = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp1.X, pp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                        Snyevenyi = 0.5 * (sabc + sbca + scab);
                        zcab = (pp1.Z + bp1.Z + bp2.Z) / 3.0;
                        zfabc = (dp1.Z + bp1.Z + bp2.Z) / 3.0;
                        ccCab = System.Math.Sqrt(Snyevenyi * (Snyevenyi - sabc) * (Snyevenyi - sbca) * (Snyevenyi - scab));
                        if ((!double.IsNaN(ccCab)) && ccCab > 0.000001)
                        {
                            Area += ccCab; //'-- calculating area
                            double vdiff = ccCab * (zcab - zfabc);
                            if (vdiff > 0)
                            {
                                fill += vdiff;
                            }
                            else
                            {
                                cut += vdiff;
                            }

                            diffSurface.Add(new facecrlist(pp2dp2, bp1z0, bp2z0));
                        }

                        // Piece 3 is pp1, pp2, bp2. Together with piece 2 it covers the
                        // quadrilateral pp1, pp2, bp2, bp1.
                        sabc = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp1.X, pp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(pp2.X, pp2.Y));
                        sbca = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp1.X, pp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                        scab = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp2.X, pp2.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                        Snyevenyi = 0.5 * (sabc + sbca + scab);
                        // Only bp2 cancels here, so vdiff is area*((pp1.Z-dp1.Z)+(pp2.Z-dp2.Z))/3.
                        zcab = (pp1.Z + pp2.Z + bp2.Z) / 3.0;
                        zfabc = (dp1.Z + dp2.Z + bp2.Z) / 3.0;
                        ccCab = System.Math.Sqrt(Snyevenyi * (Snyevenyi - sabc) * (Snyevenyi - sbca) * (Snyevenyi - scab));

                        if ((!double.IsNaN(ccCab)) && ccCab > 0.000001)
                        {
                            Area += ccCab; //'-- calculating area
                            double vdiff = ccCab * (zcab - zfabc);
                            if (vdiff > 0)
                            {
                                fill += vdiff;
                            }
                            else
                            {
                                cut += vdiff;
                            }

                            diffSurface.Add(new facecrlist(pp2dp2, pp3dp3, bp2z0));
                        }
                    }
                    else
                    {
                        // Without a sign change the whole fan triangle is one prism. Its
                        // difference triangle carries tri1 Z minus tri2 Z at all three corners.
                        Point3d pp1 = new Point3d(ap1p1.Value.X, ap1p1.Value.Y, ap1p1.Value.Z - ap2p1.Value.Z);
                        Point3d pp2 = new Point3d(ap1p2.Value.X, ap1p2.Value.Y, ap1p2.Value.Z - ap2p2.Value.Z);
                        Point3d pp3 = new Point3d(ap1p3.Value.X, ap1p3.Value.Y, ap1p3.Value.Z - ap2p3.Value.Z);
                        //'-- begin calculation triangle fill and cut
                        double sabc = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(p1.X, p1.Y), new Autodesk.AutoCAD.Geometry.Point2d(p2.X, p2.Y));
                        double sbca = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(p2.X, p2.Y), new Autodesk.AutoCAD.Geometry.Point2d(p3.X, p3.Y));
                        double scab = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(p1.X, p1.Y), new Autodesk.AutoCAD.Geometry.Point2d(p3.X, p3.Y));
                        double Snyevenyi = 0.5 * (sabc + sbca + scab);
                        // For example, tri1 corner heights 5, 6, 7 and tri2 corner heights 2, 3, 4
                        // give means 6 and 3. An area of 10 then adds 10*(6-3) = 30 to fill.
                        double zcab = (ap1p1.Value.Z + ap1p2.Value.Z + ap1p3.Value.Z) / 3.0;
                        double zfabc = (ap2p1.Value.Z + ap2p2.Value.Z + ap2p3.Value.Z) / 3.0;
                        double ccCab = System.Math.Sqrt(Snyevenyi * (Snyevenyi - sabc) * (Snyevenyi - sbca) * (Snyevenyi - scab));
                        if ((!double.IsNaN(ccCab)) && ccCab > 0.000001)
                        {
                            Area += ccCab; //'-- calculating area
                            double vdiff = ccCab * (zcab - zfabc);
                            if (vdiff > 0)
                            {
                                fill += vdiff;
                            }
                            else
                            {
                                cut += vdiff;
                            }

                            diffSurface.Add(new facecrlist(pp1, pp2, pp3));
                        }
                    }

                    // Moves to the next fan triangle. p1 and its heights stay fixed for the whole
                    // loop.
                    k += 1;
                }

                //'-- end of for p1,p2,p3 to calculate triangle face
            }

            //'-- end of if
            if (linepontri21.HasValue || linepontri22.HasValue || linepontri23.HasValue)
            {
                // When tri1 vertices were measured too, pontri1 is replaced by a shorter list.
                // That list is built from the tri2 vertices that passed and the first sorted
                // crossing on chosen tri2 edges. Each [0] read needs that ponttri list to be
                // non-empty, or it throws.
                if (volume_string_check)
                {
                    if (linepontri21.HasValue)
                    {
                        if (linepontri22.HasValue)
                        {
                            // ptri21 and ptri22 passed: the two vertices, then the first crossing
                            // on edges 22-23 and 23-21.
                            pontri1 = new List<Point3d> { ptri21, ptri22, ponttri2[0], ponttri3[0] }.ToList();
                        }
                        else if (linepontri23.HasValue)
                        {
                            // ptri21 and ptri23 passed: ptri21, the first crossings on edges 21-22
                            // and 22-23, then ptri23.
                            pontri1 = new List<Point3d> { ptri21, ponttri1[0], ponttri2[0], ptri23 }.ToList();
                        }
                        else
                        {
                            // Only ptri21 passed: that vertex, then the first crossings on edges
                            // 21-22 and 23-21.
                            pontri1 = new List<Point3d> { ptri21, ponttri1[0], ponttri3[0] }.ToList();
                        }
                    }
                    else if (linepontri22.HasValue)
                    {
                        if (linepontri23.HasValue)
                        {
                            // ptri22 and ptri23 passed: the first crossing on 21-22, both
                            // vertices, then the first crossing on 23-21.
                            pontri1 = new List<Point3d> { ponttri1[0], ptri22, ptri23, ponttri3[0] }.ToList();
                        }
                        else
                        {
                            // Only ptri22 passed: that vertex, then the first crossings on edges
                            // 22-23 and 21-22.
                            pontri1 = new List<Point3d> { ptri22, ponttri2[0], ponttri1[0] }.ToList();
                        }
                    }
                    else if (linepontri23.HasValue)
                    {
                        // Only ptri23 passed: that vertex, then the first crossings on edges 22-23
                        // and 23-21.
                        pontri1 = new List<Point3d> { ptri23, ponttri2[0], ponttri3[0] }.ToList();
                    }
                }

                // The same fan and measuring steps as the first block, run over pontri1. When no
                // tri1 vertex passed, this is the full walk around tri2. A change to the volume
                // math in one block must be copied to the other two.
                int k = 0;
                Point3d p1 = pontri1[k];
                Point3d? aP1P1 = Pontri(p1, ptri11, ptri12, ptri13, false);
                Point3d? aP2P1 = Pontri(p1, ptri21, ptri22, ptri23, false);

                while (k < (pontri1.Count - 2))
                {
                    Point3d p2 = pontri1[k + 1];
                    Point3d? aP1P2 = Pontri(p2, ptri11, ptri12, ptri13, false);
                    Point3d? aP2P2 = Pontri(p2, ptri21, ptri22, ptri23, false);
                    Point3d p3 = pontri1[k + 2];
                    Point3d? aP1P3 = Pontri(p3, ptri11, ptri12, ptri13, false);
                    Point3d? aP2P3 = Pontri(p3, ptri21, ptri22, ptri23, false);
                    // The same corner flag encoding as the first block: +1 above, -1 below, +10
                    // level, with tolerance 1e-7.
                    int flag = 0;
                    double a1p1mza2p1 = aP1P1.Value.Z - aP2P1.Value.Z;

                    if (a1p1mza2p1 > 0.0000001)
                    {
                        flag += 1;
                    }
                    else if (a1p1mza2p1 < -0.0000001)
                    {
                        flag += -1;
                    }
                    else
                    {
                        flag += 10;
                    }

                    double a1p2mza2p2 = aP1P2.Value.Z - aP2P2.Value.Z;

                    if (a1p2mza2p2 > 0.0000001)
                    {
                        flag += 1;
                    }
                    else if (a1p2mza2p2 < -0.0000001)
                    {
                        flag += -1;
                    }
                    else
                    {
                        flag += 10;
                    }

                    double a1p3mza2p3 = aP1P3.Value.Z - aP2P3.Value.Z;

                    if (a1p3mza2p3 > 0.0000001)
                    {
                        flag += 1;
                    }
                    else if (a1p3mza2p3 < -0.0000001)
                    {
                        flag += -1;
                    }
                    else
                    {
                        flag += 10;
                    }

                    // A sum of 10 (one level corner, one above, one below) is split about its
                    // single below corner.
                    if (flag == 10) flag = 1; //'-- tinggal di satu surface
                    if (Math.Abs(flag) < 3)
                    {
                        Point3d pp = new Point3d();
                        Point3d pp1 = new Point3d();
                        Point3d pp2 = new Point3d();
                        Point3d dp = new Point3d();
                        Point3d dp1 = new Point3d();
                        Point3d dp2 = new Point3d();

                        // As in the first block, flag 1 has exactly one corner below and flag -1
                        // exactly one above, so one branch always adds the edge read by
                        // Fbr.Last().
                        if (flag == 1)
                        {
                            if (a1p1mza2p1 < -0.0000001)
                            {
                                Fbr.Add(new CutEdge { Start = CsUtil.inters(aP1P1.Value, aP1P2.Value, aP2P1.Value, aP2P2.Value, false).Value, End = CsUtil.inters(aP1P1.Value, aP1P3.Value, aP2P1.Value, aP2P3.Value, false).Value });
                                pp = aP1P1.Value;
                                pp1 = aP1P2.Value;
                                pp2 = aP1P3.Value;
                                dp = aP2P1.Value;
                                dp1 = aP2P2.Value;
                                dp2 = aP2P3.Value;
                            }
                            else if (a1p2mza2p2 < -0.0000001)
                            {
                                Fbr.Add(new CutEdge { Start = CsUtil.inters(aP1P1.Value, aP1P2.Value, aP2P1.Value, aP2P2.Value, false).Value, End = CsUtil.inters(aP1P2.Value, aP1P3.Value, aP2P2.Value, aP2P3.Value, false).Value });
                                pp = aP1P2.Value;
                                pp1 = aP1P1.Value;
                                pp2 = aP1P3.Value;
                                dp = aP2P2.Value;
                                dp1 = aP2P1.Value;
                                dp2 = aP2P3.Value;
                            }
                            else if (a1p3mza2p3 < -0.0000001)
                            {
                                Fbr.Add(new CutEdge { Start = CsUtil.inters(aP1P3.Value, aP1P2.Value, aP2P3.Value, aP2P2.Value, false).Value, End = CsUtil.inters(aP1P1.Value, aP1P3.Value, aP2P1.Value, aP2P3.Value, false).Value });
                                pp = aP1P3.Value;
                                pp1 = aP1P2.Value;
                                pp2 = aP1P1.Value;
                                dp = aP2P3.Value;
                                dp1 = aP2P2.Value;
                                dp2 = aP2P1.Value;
                            }
                        }
                        else
                        {
                            if (a1p1mza2p1 > 0.0000001)
                            {
                                Fbr.Add(new CutEdge { Start = CsUtil.inters(aP1P1.Value, aP1P2.Value, aP2P1.Value, aP2P2.Value, false).Value, End = CsUtil.inters(aP1P1.Value, aP1P3.Value, aP2P1.Value, aP2P3.Value, false).Value });
                                pp = aP1P1.Value;
                                pp1 = aP1P2.Value;
                                pp2 = aP1P3.Value;
                                dp = aP2P1.Value;
                                dp1 = aP2P2.Value;
                                dp2 = aP2P3.Value;
                            }
                            else if (a1p2mza2p2 > 0.0000001)
                            {
                                Fbr.Add(new CutEdge { Start = CsUtil.inters(aP1P1.Value, aP1P2.Value, aP2P1.Value, aP2P2.Value, false).Value, End = CsUtil.inters(aP1P2.Value, aP1P3.Value, aP2P2.Value, aP2P3.Value, false).Value });
                                pp = aP1P2.Value;
                                pp1 = aP1P1.Value;
                                pp2 = aP1P3.Value;
                                dp = aP2P2.Value;
                                dp1 = aP2P1.Value;
                                dp2 = aP2P3.Value;
                            }
                            else if (a1p3mza2p3 > 0.0000001)
                            {
                                Fbr.Add(new CutEdge { Start = CsUtil.inters(aP1P3.Value, aP1P2.Value, aP2P3.Value, aP2P2.Value, false).Value, End = CsUtil.inters(aP1P1.Value, aP1P3.Value, aP2P1.Value, aP2P3.Value, false).Value });
                                pp = aP1P3.Value;
                                pp1 = aP1P2.Value;
                                pp2 = aP1P1.Value;
                                dp = aP2P3.Value;
                                dp1 = aP2P2.Value;
                                dp2 = aP2P1.Value;
                            }
                        }

                        // bp1 lies on the edge from pp to pp1 and bp2 on the edge from pp to pp2,
                        // for each of the six branches.
                        Point3d bp1 = Fbr.Last().Start;
                        Point3d bp2 = Fbr.Last().End;
                        Point3d pp1dp1 = new Point3d(pp.X, pp.Y, pp.Z - dp.Z);
                        Point3d pp2dp2 = new Point3d(pp1.X, pp1.Y, pp1.Z - dp1.Z);
                        Point3d pp3dp3 = new Point3d(pp2.X, pp2.Y, pp2.Z - dp2.Z);
                        Point3d bp1z0 = new Point3d(bp1.X, bp1.Y, 0.0);
                        Point3d bp2z0 = new Point3d(bp2.X, bp2.Y, 0.0);
                        //'-- begin calculation triangle fill and cut
                        double sabc = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp.X, pp.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp1.X, bp1.Y));
                        double sbca = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(bp1.X, bp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                        double scab = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp.X, pp.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                        double Snyevenyi = 0.5 * (sabc + sbca + scab);
                        double zcab = (pp.Z + bp1.Z + bp2.Z) / 3.0;
                        double zfabc = (dp.Z + bp1.Z + bp2.Z) / 3.0;
                        double ccCab = System.Math.Sqrt(Snyevenyi * (Snyevenyi - sabc) * (Snyevenyi - sbca) * (Snyevenyi - scab));

                        if ((!double.IsNaN(ccCab)) && ccCab > 0.000001)
                        {
                            Area += ccCab; //'-- calculating area
                            double vdiff = ccCab * (zcab - zfabc);
                            if (vdiff > 0)
                            {
                                fill += vdiff;
                            }
                            else
                            {
                                cut += vdiff;
                            }

                            diffSurface.Add(new facecrlist(pp1dp1, bp1z0, bp2z0));
                        }

                        sabc = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp1.X, pp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp1.X, bp1.Y));
                        sbca = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(bp1.X, bp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                        scab = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp1.X, pp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                        Snyevenyi = 0.5 * (sabc + sbca + scab);
                        zcab = (pp1.Z + bp1.Z + bp2.Z) / 3.0;
                        zfabc = (dp1.Z + bp1.Z + bp2.Z) / 3.0;
                        ccCab = System.Math.Sqrt(Snyevenyi * (Snyevenyi - sabc) * (Snyevenyi - sbca) * (Snyevenyi - scab));
                        if ((!double.IsNaN(ccCab)) && ccCab > 0.000001)
                        {
                            Area += ccCab; //'-- calculating area
                            double vdiff = ccCab * (zcab - zfabc);
                            if (vdiff > 0)
                            {
                                fill += vdiff;
                            }
                            else
                            {
                                cut += vdiff;
                            }

                            diffSurface.Add(new facecrlist(pp2dp2, bp1z0, bp2z0));
                        }

                        sabc = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp1.X, pp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(pp2.X, pp2.Y));
                        sbca = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp1.X, pp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                        scab = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp2.X, pp2.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                        Snyevenyi = 0.5 * (sabc + sbca + scab);
                        zcab = (pp1.Z + pp2.Z + bp2.Z) / 3.0;
                        zfabc = (dp1.Z + dp2.Z + bp2.Z) / 3.0;
                        ccCab = System.Math.Sqrt(Snyevenyi * (Snyevenyi - sabc) * (Snyevenyi - sbca) * (Snyevenyi - scab));

                        if ((!double.IsNaN(ccCab)) && ccCab > 0.000001)
                        {
                            Area += ccCab; //'-- calculating area
                            double vdiff = ccCab * (zcab - zfabc);
                            if (vdiff > 0)
                            {
                                fill += vdiff;
                            }
                            else
                            {
                                cut += vdiff;
                            }

                            diffSurface.Add(new facecrlist(pp2dp2, pp3dp3, bp2z0));
                        }
                    }
                    else
                    {
                        // Whole fan triangle as a single prism, used when the difference keeps one
                        // sign or touches zero only at level corners.
                        Point3d pp1 = new Point3d(aP1P1.Value.X, aP1P1.Value.Y, aP1P1.Value.Z - aP2P1.Value.Z);
                        Point3d pp2 = new Point3d(aP1P2.Value.X, aP1P2.Value.Y, aP1P2.Value.Z - aP2P2.Value.Z);
                        Point3d pp3 = new Point3d(aP1P3.Value.X, aP1P3.Value.Y, aP1P3.Value.Z - aP2P3.Value.Z);
                        //'-- begin calculation triangle fill and cut
                        double sabc = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(p1.X, p1.Y), new Autodesk.AutoCAD.Geometry.Point2d(p2.X, p2.Y));
                        double sbca = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(p2.X, p2.Y), new Autodesk.AutoCAD.Geometry.Point2d(p3.X, p3.Y));
                        double scab = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(p1.X, p1.Y), new Autodesk.AutoCAD.Geometry.Point2d(p3.X, p3.Y));
                        double Snyevenyi = 0.5 * (sabc + sbca + scab);
                        double zcab = (aP1P1.Value.Z + aP1P2.Value.Z + aP1P3.Value.Z) / 3.0;
                        double zfabc = (aP2P1.Value.Z + aP2P2.Value.Z + aP2P3.Value.Z) / 3.0;
                        double ccCab = System.Math.Sqrt(Snyevenyi * (Snyevenyi - sabc) * (Snyevenyi - sbca) * (Snyevenyi - scab));
                        if ((!double.IsNaN(ccCab)) && ccCab > 0.000001)
                        {
                            Area += ccCab; //'-- calculating area
                            double vdiff = ccCab * (zcab - zfabc);
                            if (vdiff > 0)
                            {
                                fill += vdiff;
                            }
                            else
                            {
                                cut += vdiff;
                            }

                            diffSurface.Add(new facecrlist(pp1, pp2, pp3));
                        }
                    }

                    // Next fan triangle from the fixed first point.
                    k += 1;
                }
            }

            //'-- end volume border diff
            if ((!ppontri1.HasValue && !linepontri12.HasValue && !linepontri13.HasValue) && (!linepontri21.HasValue && !linepontri22.HasValue && !linepontri23.HasValue))
            {
                // The guard avoids reading index 0 of an empty list. With one or two crossings the
                // loop below still does not run.
                if (pontri1.Count > 0)
                {
                    int k = 0;
                    Point3d p1 = pontri1[k];

                    Point3d? aP1P1 = Pontri(p1, ptri11, ptri12, ptri13, false);
                    Point3d? aP2P1 = Pontri(p1, ptri21, ptri22, ptri23, false);

                    while (k < (pontri1.Count - 2))
                    {
                        Point3d p2 = pontri1[k + 1];
                        Point3d? aP1P2 = Pontri(p2, ptri11, ptri12, ptri13, false);
                        Point3d? aP2P2 = Pontri(p2, ptri21, ptri22, ptri23, false);
                        Point3d p3 = pontri1[k + 2];
                        Point3d? aP1P3 = Pontri(p3, ptri11, ptri12, ptri13, false);
                        Point3d? aP2P3 = Pontri(p3, ptri21, ptri22, ptri23, false);
                        // Same flag encoding. For example, corners above, below, below sum to -1
                        // and are split about the above corner.
                        int flag = 0;
                        double a1p1mza2p1 = aP1P1.Value.Z - aP2P1.Value.Z;

                        if (a1p1mza2p1 > 0.0000001)
                        {
                            flag += 1;
                        }
                        else if (a1p1mza2p1 < -0.0000001)
                        {
                            flag += -1;
                        }
                        else
                        {
                            flag += 10;
                        }

                        double a1p2mza2p2 = aP1P2.Value.Z - aP2P2.Value.Z;

                        if (a1p2mza2p2 > 0.0000001)
                        {
                            flag += 1;
                        }
                        else if (a1p2mza2p2 < -0.0000001)
                        {
                            flag += -1;
                        }
                        else
                        {
                            flag += 10;
                        }

                        double a1p3mza2p3 = aP1P3.Value.Z - aP2P3.Value.Z;

                        if (a1p3mza2p3 > 0.0000001)
                        {
                            flag += 1;
                        }
                        else if (a1p3mza2p3 < -0.0000001)
                        {
                            flag += -1;
                        }
                        else
                        {
                            flag += 10;
                        }
                        if (flag == 10) flag = 1; //tinggal dijalur sama

                        if (Math.Abs(flag) < 3)
                        {
                            // In this block pp1 is the lone corner, with pp2 and pp3 the others.
                            // In the two blocks above, pp is the lone corner and pp1 and pp2 are
                            // the others.
                            Point3d pp1 = new Point3d();
                            Point3d pp2 = new Point3d();
                            Point3d pp3 = new Point3d();
                            Point3d dp1 = new Point3d();
                            Point3d dp2 = new Point3d();
                            Point3d dp3 = new Point3d();
                            if (flag == 1)
                            {
                                if (a1p1mza2p1 < -0.0000001)
                                {
                                    Fbr.Add(new CutEdge { Start = CsUtil.inters(aP1P1.Value, aP1P2.Value, aP2P1.Value, aP2P2.Value, false).Value, End = CsUtil.inters(aP1P1.Value, aP1P3.Value, aP2P1.Value, aP2P3.Value, false).Value });
                                    pp1 = aP1P1.Value;
                                    pp2 = aP1P2.Value;
                                    pp3 = aP1P3.Value;
                                    dp1 = aP2P1.Value;
                                    dp2 = aP2P2.Value;
                                    dp3 = aP2P3.Value;
                                }
                                else if (a1p2mza2p2 < -0.0000001)
                                {
                                    Fbr.Add(new CutEdge { Start = CsUtil.inters(aP1P1.Value, aP1P2.Value, aP2P1.Value, aP2P2.Value, false).Value, End = CsUtil.inters(aP1P2.Value, aP1P3.Value, aP2P2.Value, aP2P3.Value, false).Value });
                                    pp1 = aP1P2.Value;
                                    pp2 = aP1P1.Value;
                                    pp3 = aP1P3.Value;
                                    dp1 = aP2P2.Value;
                                    dp2 = aP2P1.Value;
                                    dp3 = aP2P3.Value;
                                }
                                else if (a1p3mza2p3 < -0.0000001)
                                {
                                    Fbr.Add(new CutEdge { Start = CsUtil.inters(aP1P3.Value, aP1P2.Value, aP2P3.Value, aP2P2.Value, false).Value, End = CsUtil.inters(aP1P1.Value, aP1P3.Value, aP2P1.Value, aP2P3.Value, false).Value });
                                    pp1 = aP1P3.Value;
                                    pp2 = aP1P2.Value;
                                    pp3 = aP1P1.Value;
                                    dp1 = aP2P3.Value;
                                    dp2 = aP2P2.Value;
                                    dp3 = aP2P1.Value;
                                }
                            }
                            else
                            {
                                if (a1p1mza2p1 > 0.0000001)
                                {
                                    Fbr.Add(new CutEdge { Start = CsUtil.inters(aP1P1.Value, aP1P2.Value, aP2P1.Value, aP2P2.Value, false).Value, End = CsUtil.inters(aP1P1.Value, aP1P3.Value, aP2P1.Value, aP2P3.Value, false).Value });
                                    pp1 = aP1P1.Value;
                                    pp2 = aP1P2.Value;
                                    pp3 = aP1P3.Value;
                                    dp1 = aP2P1.Value;
                                    dp2 = aP2P2.Value;
                                    dp3 = aP2P3.Value;
                                }
                                else if (a1p2mza2p2 > 0.0000001)
                                {
                                    Fbr.Add(new CutEdge { Start = CsUtil.inters(aP1P1.Value, aP1P2.Value, aP2P1.Value, aP2P2.Value, false).Value, End = CsUtil.inters(aP1P2.Value, aP1P3.Value, aP2P2.Value, aP2P3.Value, false).Value });
                                    pp1 = aP1P2.Value;
                                    pp2 = aP1P1.Value;
                                    pp3 = aP1P3.Value;
                                    dp1 = aP2P2.Value;
                                    dp2 = aP2P1.Value;
                                    dp3 = aP2P3.Value;
                                }
                                else if (a1p3mza2p3 > 0.0000001)
                                {
                                    Fbr.Add(new CutEdge { Start = CsUtil.inters(aP1P3.Value, aP1P2.Value, aP2P3.Value, aP2P2.Value, false).Value, End = CsUtil.inters(aP1P1.Value, aP1P3.Value, aP2P1.Value, aP2P3.Value, false).Value });
                                    pp1 = aP1P3.Value;
                                    pp2 = aP1P2.Value;
                                    pp3 = aP1P1.Value;
                                    dp1 = aP2P3.Value;
                                    dp2 = aP2P2.Value;
                                    dp3 = aP2P1.Value;
                                }
                            }

                            // bp1 lies on the edge from pp1 to pp2 and bp2 on the edge from pp1 to
                            // pp3.
                            Point3d bp1 = Fbr.Last().Start;
                            Point3d bp2 = Fbr.Last().End;
                            // Here each difference point is built from its matching name: pp2dp2
                            // from pp2 and pp3dp3 from pp3.
                            Point3d pp1dp1 = new Point3d(pp1.X, pp1.Y, pp1.Z - dp1.Z);
                            Point3d pp2dp2 = new Point3d(pp2.X, pp2.Y, pp2.Z - dp2.Z);
                            Point3d pp3dp3 = new Point3d(pp3.X, pp3.Y, pp3.Z - dp3.Z);
                            Point3d bp1z0 = new Point3d(bp1.X, bp1.Y, 0.0);
                            Point3d bp2z0 = new Point3d(bp2.X, bp2.Y, 0.0);
                            //'-- begin calculation triangle fill and cut
                            double sabc = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp1.X, pp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp1.X, bp1.Y));
                            double sbca = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(bp1.X, bp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                            double scab = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp1.X, pp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                            double Snyevenyi = 0.5 * (sabc + sbca + scab);
                            double zcab = (pp1.Z + bp1.Z + bp2.Z) / 3.0;
                            double zfabc = (dp1.Z + bp1.Z + bp2.Z) / 3.0;
                            double ccCab = System.Math.Sqrt(Snyevenyi * (Snyevenyi - sabc) * (Snyevenyi - sbca) * (Snyevenyi - scab));

                            if ((!double.IsNaN(ccCab)) && ccCab > 0.000001)
                            {
                                Area += ccCab; //'-- calculating area
                                double vdiff = ccCab * (zcab - zfabc);
                                if (vdiff > 0)
                                {
                                    fill += vdiff;
                                }
                                else
                                {
                                    cut += vdiff;
                                }

                                diffSurface.Add(new facecrlist(pp1dp1, bp1z0, bp2z0));
                            }

                            // Piece 2 is pp2, bp1, bp2, with vdiff equal to area*(pp2.Z-dp2.Z)/3.
                            sabc = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp2.X, pp2.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp1.X, bp1.Y));
                            sbca = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(bp1.X, bp1.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                            scab = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp2.X, pp2.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                            Snyevenyi = 0.5 * (sabc + sbca + scab);
                            zcab = (pp2.Z + bp1.Z + bp2.Z) / 3.0;
                            zfabc = (dp2.Z + bp1.Z + bp2.Z) / 3.0;
                            ccCab = System.Math.Sqrt(Snyevenyi * (Snyevenyi - sabc) * (Snyevenyi - sbca) * (Snyevenyi - scab));

                            if ((!double.IsNaN(ccCab)) && ccCab > 0.000001)
                            {
                                Area += ccCab; //'-- calculating area
                                double vdiff = ccCab * (zcab - zfabc);
                                if (vdiff > 0)
                                {
                                    fill += vdiff;
                                }
                                else
                                {
                                    cut += vdiff;
                                }

                                diffSurface.Add(new facecrlist(pp2dp2, bp1z0, bp2z0));
                            }

                            // Piece 3 is pp2, pp3, bp2. The zfabc sum lists dp3 before dp2, but
                            // the order of the sum does not change it.
                            sabc = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp2.X, pp2.Y), new Autodesk.AutoCAD.Geometry.Point2d(pp3.X, pp3.Y));
                            sbca = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp2.X, pp2.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                            scab = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(pp3.X, pp3.Y), new Autodesk.AutoCAD.Geometry.Point2d(bp2.X, bp2.Y));
                            Snyevenyi = 0.5 * (sabc + sbca + scab);
                            zcab = (pp2.Z + pp3.Z + bp2.Z) / 3.0;
                            zfabc = (dp3.Z + dp2.Z + bp2.Z) / 3.0;
                            ccCab = System.Math.Sqrt(Snyevenyi * (Snyevenyi - sabc) * (Snyevenyi - sbca) * (Snyevenyi - scab));

                            if ((!double.IsNaN(ccCab)) && ccCab > 0.000001)
                            {
                                Area += ccCab; //'-- calculating area
                                double vdiff = ccCab * (zcab - zfabc);
                                if (vdiff > 0)
                                {
                                    fill += vdiff;
                                }
                                else
                                {
                                    cut += vdiff;
                                }

                                diffSurface.Add(new facecrlist(pp2dp2, pp3dp3, bp2z0));
                            }
                        }
                        else
                        {
                            // An unsplit fan triangle is measured whole, with heights differenced
                            // corner by corner for diffSurface.
                            Point3d pp1 = new Point3d(aP1P1.Value.X, aP1P1.Value.Y, aP1P1.Value.Z - aP2P1.Value.Z);
                            Point3d pp2 = new Point3d(aP1P2.Value.X, aP1P2.Value.Y, aP1P2.Value.Z - aP2P2.Value.Z);
                            Point3d pp3 = new Point3d(aP1P3.Value.X, aP1P3.Value.Y, aP1P3.Value.Z - aP2P3.Value.Z);
                            //'-- begin calculation triangle fill and cut
                            double sabc = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(p1.X, p1.Y), new Autodesk.AutoCAD.Geometry.Point2d(p2.X, p2.Y));
                            double sbca = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(p2.X, p2.Y), new Autodesk.AutoCAD.Geometry.Point2d(p3.X, p3.Y));
                            double scab = CsUtil.distance(new Autodesk.AutoCAD.Geometry.Point2d(p1.X, p1.Y), new Autodesk.AutoCAD.Geometry.Point2d(p3.X, p3.Y));
                            double Snyevenyi = 0.5 * (sabc + sbca + scab);
                            double zcab = (aP1P1.Value.Z + aP1P2.Value.Z + aP1P3.Value.Z) / 3.0;
                            double zfabc = (aP2P1.Value.Z + aP2P2.Value.Z + aP2P3.Value.Z) / 3.0;
                            double ccCab = System.Math.Sqrt(Snyevenyi * (Snyevenyi - sabc) * (Snyevenyi - sbca) * (Snyevenyi - scab));
                            if ((!double.IsNaN(ccCab)) && ccCab > 0.000001)
                            {
                                Area += ccCab; //'-- calculating area
                                double vdiff = ccCab * (zcab - zfabc);
                                if (vdiff > 0)
                                {
                                    fill += vdiff;
                                }
                                else
                                {
                                    cut += vdiff;
                                }

                                diffSurface.Add(new facecrlist(pp1, pp2, pp3));
                            }
                        }

                        // Next fan triangle. p1 and its heights from before the loop are kept.
                        k += 1;
                    }
                }
            }

            // fill is 0 or above and cut is 0 or below. Area and diffSurface have already been
            // updated through their ref parameters.
            ret.fill = fill;
            ret.cut = cut;
            ret.border = Fbr;
            return ret;
        }
    }
}
