/*
 * Cuts the region where two triangles overlap in plan into smaller triangles, and splits any piece
 * that the two triangles' surfaces cross. SplitTri walks tri1's boundary and collects the tri1
 * vertices that Pontri places in tri2, plus the 2D crossings of tri1's edges with tri2's edges.
 * Each crossing is also filed under the tri2 edge it lies on, so tri2's boundary can be walked
 * later without new intersection tests. Which walk is used depends on which vertices lie inside
 * the other triangle, and the chosen outline is fanned from its first point. Each fan piece
 * compares the Z values Pontri gives for its corners against both triangles and is cut in three
 * where those differences change sign. The static comparept is shared with sortlist_mindist and
 * must be set before each sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using static LorraLix.SurfaceCmd;

using AcCmEntityColor = Autodesk.AutoCAD.Colors.Color;
using AcCoreApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using AcGe = Autodesk.AutoCAD.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.GraphicsInterface;
using CsUtil = BellaVan.CsUtil;

#region Main
namespace LorraLix
{
    public partial class SurfaceCmd
    {

        /// <summary>
        /// Returns the pieces built over the overlap of tri1 and tri2. The list is empty when no
        /// outline reaches three points, for example when neither triangle has a vertex inside the
        /// other and no edges cross. A piece comes out whole when its corners do not change sign,
        /// and as three triangles when they do.
        /// </summary>
        public static List<facecrlist> SplitTri(facecrlist tri1, facecrlist tri2)
        {
            fillcutedge cut = new fillcutedge();
            // Scratch list for the crossings along one tri1 edge; it is cleared before the next
            // edge so crossings from different edges are never sorted together.
            List<AcGe.Point3d> pcut = new List<Point3d>();
            // Outline along tri1's boundary: tri1 vertices inside tri2, and between them the
            // crossings on each tri1 edge, in walking order.
            List<AcGe.Point3d> p1pcut = new List<Point3d>();
            // Outline along tri2's boundary, built from the grouped crossing lists below rather
            // than from new intersection tests.
            List<AcGe.Point3d> p2pcut = new List<Point3d>();
            // p12, p23 and p31 hold every crossing found on tri2's edges p2t1-p2t2, p2t2-p2t3 and
            // p2t3-p2t1 respectively; they feed both the tri2 walk and the case table further
            // down.
            List<AcGe.Point3d> p12 = new List<Point3d>();
            List<AcGe.Point3d> p23 = new List<Point3d>();
            List<AcGe.Point3d> p31 = new List<Point3d>();
            AcGe.Point3d p1t1 = tri1.Vertex1;
            AcGe.Point3d p1t2 = tri1.Vertex2;
            AcGe.Point3d p1t3 = tri1.Vertex3;

            AcGe.Point3d p2t1 = tri2.Vertex1;
            AcGe.Point3d p2t2 = tri2.Vertex2;
            AcGe.Point3d p2t3 = tri2.Vertex3;
            AcGe.Point3d? pt;
            pt = null;

            // The code treats a non-null result as the vertex lying in tri2. The nullable results
            // are kept because they later decide which of the passes run.
            AcGe.Point3d? p1t1in = Pontri(p1t1, p2t1, p2t2, p2t3, true);
            if (p1t1in != null) p1pcut.Add(p1t1);

            // Each non-null crossing of this tri1 edge with a tri2 edge goes both to the scratch
            // list and to the list for that tri2 edge.
            pt = CsUtil.inters2d(p1t1, p1t2, p2t1, p2t2, true);
            if (pt != null) { pcut.Add(pt.Value); p12.Add(pt.Value); }

            pt = CsUtil.inters2d(p1t1, p1t2, p2t2, p2t3, true);
            if (pt != null) { pcut.Add(pt.Value); p23.Add(pt.Value); }
            pt = CsUtil.inters2d(p1t1, p1t2, p2t3, p2t1, true);
            if (pt != null) { pcut.Add(pt.Value); p31.Add(pt.Value); }

            // sortlist_mindist reads the static comparept, so it is set to the edge's start vertex
            // right before the sort; the first entries after sorting are then taken in that order.
            comparept = p1t1;
            pcut.Sort(sortlist_mindist);
            // At most two crossings are kept, since a straight edge can meet a triangle's boundary
            // no more than twice.
            if (pcut.Count > 0) p1pcut.Add(pcut[0]);
            if (pcut.Count > 1) p1pcut.Add(pcut[1]);

            AcGe.Point3d? p1t2in = Pontri(p1t2, p2t1, p2t2, p2t3, true);
            if (p1t2in != null) p1pcut.Add(p1t2);

            pcut.Clear();

            // This edge is tested as p1t3-p1t2 but sorted from p1t2, so the outline keeps walking
            // vertex 1, vertex 2, vertex 3 and back to vertex 1.
            pt = CsUtil.inters2d(p1t3, p1t2, p2t1, p2t2, true);
            if (pt != null) { pcut.Add(pt.Value); p12.Add(pt.Value); }

            pt = CsUtil.inters2d(p1t3, p1t2, p2t2, p2t3, true);
            if (pt != null) { pcut.Add(pt.Value); p23.Add(pt.Value); }
            pt = CsUtil.inters2d(p1t3, p1t2, p2t3, p2t1, true);
            if (pt != null) { pcut.Add(pt.Value); p31.Add(pt.Value); }
            comparept = p1t2;
            pcut.Sort(sortlist_mindist);
            if (pcut.Count > 0) p1pcut.Add(pcut[0]);
            if (pcut.Count > 1) p1pcut.Add(pcut[1]);

            // Vertex 3 is added only after the crossings on edge 2-3, which keeps the outline in
            // boundary order.
            AcGe.Point3d? p1t3in = Pontri(p1t3, p2t1, p2t2, p2t3, true);
            if (p1t3in != null) p1pcut.Add(p1t3);


            pcut.Clear();


            // Closing edge of the walk, sorted from p1t3 so its crossings come between vertex 3
            // and the start of the outline.
            pt = CsUtil.inters2d(p1t1, p1t3, p2t1, p2t2, true);
            if (pt != null) { pcut.Add(pt.Value); p12.Add(pt.Value); }

            pt = CsUtil.inters2d(p1t1, p1t3, p2t2, p2t3, true);
            if (pt != null) { pcut.Add(pt.Value); p23.Add(pt.Value); }
            pt = CsUtil.inters2d(p1t1, p1t3, p2t3, p2t1, true);
            if (pt != null) { pcut.Add(pt.Value); p31.Add(pt.Value); }
            comparept = p1t3;
            pcut.Sort(sortlist_mindist);
            if (pcut.Count > 0) p1pcut.Add(pcut[0]);
            if (pcut.Count > 1) p1pcut.Add(pcut[1]);
            pcut.Clear();




            // tri2's walk repeats the same pattern per vertex: the vertex if it lies in tri1, then
            // up to two crossings from that vertex's outgoing edge list.
            AcGe.Point3d? p2t1in = Pontri(p2t1, p1t1, p1t2, p1t3, true);
            if (p2t1in != null) p2pcut.Add(p2t1);
            comparept = p2t1;
            // Re-sorting p12 from p2t1 orders its crossings along tri2's edge; comparept has to be
            // reset before each of these three sorts.
            p12.Sort(sortlist_mindist);
            if (p12.Count > 0) p2pcut.Add(p12[0]);
            if (p12.Count > 1) p2pcut.Add(p12[1]);

            AcGe.Point3d? p2t2in = Pontri(p2t2, p1t1, p1t2, p1t3, true);
            if (p2t2in != null) p2pcut.Add(p2t2);
            comparept = p2t2;
            p23.Sort(sortlist_mindist);
            if (p23.Count > 0) p2pcut.Add(p23[0]);
            if (p23.Count > 1) p2pcut.Add(p23[1]);

            AcGe.Point3d? p2t3in = Pontri(p2t3, p1t1, p1t2, p1t3, true);
            if (p2t3in != null) p2pcut.Add(p2t3);
            comparept = p2t3;
            p31.Sort(sortlist_mindist);
            if (p31.Count > 0) p2pcut.Add(p31[0]);
            if (p31.Count > 1) p2pcut.Add(p31[1]);


            // edgecut gathers each cut segment in turn and is read back through Last() when the
            // three pieces are built; cutpts is the result.
            List<CutEdge> edgecut = new List<CutEdge>();
            List<facecrlist> cutpts = new List<facecrlist>();

            // pt2in records that the tri1 pass ran, which changes how the tri2 pass builds its
            // outline.
            bool pt2in = false;
            if (p1t1in != null || p1t2in != null || p1t3in != null)
            {
                pt2in = true;
                // With all three tri1 vertices inside tri2, the tri2 flags are cleared so the
                // second pass is skipped; the third pass also stays off because the tri1 flags are
                // non-null.
                if (p1t1in != null && p1t2in != null && p1t3in != null)
                {
                    p2t1in = null;
                    p2t2in = null;
                    p2t3in = null;
                }
                // The fan is anchored at the first outline point, so its two Pontri results are
                // computed once, outside the loop.
                Point3d pt1 = p1pcut[0];
                // With false, the Pontri result is read through .Value with no check. c1 is taken
                // against tri1 and c2 against tri2.
                Point3d? pt1c1 = Pontri(pt1, p1t1, p1t2, p1t3, false);
                Point3d? pt1c2 = Pontri(pt1, p2t1, p2t2, p2t3, false);
                // An outline of n points gives n-2 fan pieces; for example, five points give
                // (0,1,2), (0,2,3) and (0,3,4). Fewer than three points give none.
                for (int i = 0; i < p1pcut.Count - 2; i++)
                {
                    Point3d pt2 = p1pcut[i + 1];
                    Point3d? pt2c1 = Pontri(pt2, p1t1, p1t2, p1t3, false);
                    Point3d? pt2c2 = Pontri(pt2, p2t1, p2t2, p2t3, false);

                    Point3d pt3 = p1pcut[i + 2];
                    Point3d? pt3c1 = Pontri(pt3, p1t1, p1t2, p1t3, false);
                    Point3d? pt3c2 = Pontri(pt3, p2t1, p2t2, p2t3, false);
                    // Each D is the Z from tri1 minus the Z from tri2 at the same outline point;
                    // its sign is what the split depends on.
                    double D1 = pt1c1.Value.Z - pt1c2.Value.Z;
                    double D2 = pt2c1.Value.Z - pt2c2.Value.Z;
                    double D3 = pt3c1.Value.Z - pt3c2.Value.Z;
                    // Each corner adds +1 above 1e-7, -1 below -1e-7 and +10 when level, so grt
                    // can only be -3, -1, 1, 3, or 8 and above.
                    int grt = 0;
                    if (D1 > 1e-7) { grt++; }
                    else if (D1 < -1e-7) { grt--; }
                    else grt += 10;
                    if (D2 > 1e-7) { grt++; }
                    else if (D2 < -1e-7) { grt--; }
                    else grt += 10;
                    if (D3 > 1e-7) { grt++; }
                    else if (D3 < -1e-7) { grt--; }
                    else grt += 10;
                    // The value 10 means one level corner plus one on each side, for example D =
                    // -0.5, 0.3, 0.0 giving -1+1+10. It is remapped to 1 so the negative corner is
                    // split off like any other.
                    if (grt == 10) grt = 1;

                    // After the remap only grt of 1 or -1 passes, meaning exactly one corner lies
                    // on the other side from the rest. For example, D = 0.2, 0.4, -0.1 sums to 1,
                    // while 0, 0, 0.2 sums to 21 and the piece stays whole.
                    if (Math.Abs(grt) < 3)
                    {

                        Point3d pi1 = new Point3d();
                        Point3d pi2 = new Point3d();
                        Point3d pi3 = new Point3d();

                        // grt == 1 means the lone corner is the one with negative D, so the
                        // branches below look for the negative value.
                        if (grt == 1)
                        {
                            // The lone corner is pt1: the cut runs from the crossing on edge
                            // pt1-pt2 to the crossing on edge pt1-pt3.
                            if (D1 < -1e-7)
                            {
                                CutEdge auxpt;
                                // This meets tri1's and tri2's versions of the same edge, where D
                                // changes sign. For example, with D1 = -2, D2 = 1 and results
                                // sharing X and Y, the lines meet two thirds of the way from pt1
                                // to pt2.
                                auxpt.Start = CsUtil.inters(pt1c1.Value, pt2c1.Value, pt1c2.Value, pt2c2.Value, false).Value;
                                auxpt.End = CsUtil.inters(pt1c1.Value, pt3c1.Value, pt1c2.Value, pt3c2.Value, false).Value;
                                edgecut.Add(auxpt);
                                pi1 = pt1c1.Value;
                                pi2 = pt2c1.Value;
                                pi3 = pt3c1.Value;
                            }
                            else if (D2 < -1e-7)
                            {
                                // The lone corner is pt2, so the cut joins the crossings on
                                // pt1-pt2 and pt2-pt3, and pt2 becomes pi1.
                                CutEdge auxpt;
                                auxpt.Start = CsUtil.inters(pt1c1.Value, pt2c1.Value, pt1c2.Value, pt2c2.Value, false).Value;
                                auxpt.End = CsUtil.inters(pt2c1.Value, pt3c1.Value, pt2c2.Value, pt3c2.Value, false).Value;
                                edgecut.Add(auxpt);
                                pi1 = pt2c1.Value;
                                pi2 = pt1c1.Value;
                                pi3 = pt3c1.Value;
                            }
                            else if (D3 < -1e-7)
                            {
                                // The lone corner is pt3: Start lies on pt3-pt2 and End on
                                // pt1-pt3, and pt3 becomes pi1.
                                CutEdge auxpt;
                                auxpt.Start = CsUtil.inters(pt3c1.Value, pt2c1.Value, pt3c2.Value, pt2c2.Value, false).Value;
                                auxpt.End = CsUtil.inters(pt1c1.Value, pt3c1.Value, pt1c2.Value, pt3c2.Value, false).Value;
                                edgecut.Add(auxpt);
                                pi1 = pt3c1.Value;
                                pi2 = pt2c1.Value;
                                pi3 = pt1c1.Value;
                            }
                        }
                        else
                        {
                            // grt == -1: the same three cases, mirrored, with the lone corner
                            // being the one with positive D.
                            if (D1 > 1e-7)
                            {
                                CutEdge auxpt;
                                auxpt.Start = CsUtil.inters(pt1c1.Value, pt2c1.Value, pt1c2.Value, pt2c2.Value, false).Value;
                                auxpt.End = CsUtil.inters(pt1c1.Value, pt3c1.Value, pt1c2.Value, pt3c2.Value, false).Value;
                                edgecut.Add(auxpt);
                                pi1 = pt1c1.Value;
                                pi2 = pt2c1.Value;
                                pi3 = pt3c1.Value;
                            }
                            else if (D2 > 1e-7)
                            {
                                CutEdge auxpt;
                                auxpt.Start = CsUtil.inters(pt1c1.Value, pt2c1.Value, pt1c2.Value, pt2c2.Value, false).Value;
                                auxpt.End = CsUtil.inters(pt2c1.Value, pt3c1.Value, pt2c2.Value, pt3c2.Value, false).Value;
                                edgecut.Add(auxpt);
                                pi1 = pt2c1.Value;
                                pi2 = pt1c1.Value;
                                pi3 = pt3c1.Value;
                            }
                            else if (D3 > 1e-7)
                            {
                                CutEdge auxpt;
                                auxpt.Start = CsUtil.inters(pt3c1.Value, pt2c1.Value, pt3c2.Value, pt2c2.Value, false).Value;
                                auxpt.End = CsUtil.inters(pt1c1.Value, pt3c1.Value, pt1c2.Value, pt3c2.Value, false).Value;
                                edgecut.Add(auxpt);
                                pi1 = pt3c1.Value;
                                pi2 = pt2c1.Value;
                                pi3 = pt1c1.Value;
                            }
                        }
                        // A segment was always added just above, because a grt of ±1 guarantees
                        // one of the three branches matched.
                        var pad = edgecut.Last().Start;
                        var pcd = edgecut.Last().End;
                        Point3d pa = new Point3d(pad.X, pad.Y, pad.Z);
                        Point3d pc = new Point3d(pcd.X, pcd.Y, pcd.Z);
                        // The corner triangle pi1-pa-pc is cut off, and the leftover quadrilateral
                        // pi2, pi3, pc, pa is split along pi2-pc. With pt1 as the lone corner this
                        // gives (pt1,pa,pc), (pt2,pa,pc) and (pt2,pt3,pc).
                        cutpts.Add(new facecrlist(pi1, pa, pc));
                        cutpts.Add(new facecrlist(pi2, pa, pc));
                        cutpts.Add(new facecrlist(pi2, pi3, pc));


                    }
                    else
                    {
                        // When there is no sign change, or a level case other than grt == 10, the
                        // fan piece is emitted on tri1's plane.
                        cutpts.Add(new facecrlist(pt1c1.Value, pt2c1.Value, pt3c1.Value));
                    }
                }
            };

            // Runs when any tri2 vertex lies in tri1 and the flags were not cleared above.
            if (p2t1in != null || p2t2in != null || p2t3in != null)
            {
                // When the tri1 pass also ran, tri2's outline is rebuilt from its inside vertices
                // and the first crossing on each adjacent edge, in boundary order. Each list read
                // at [0] must hold a crossing; an empty one makes the indexer throw.
                if (pt2in)
                {
                    if (p2t1in != null)
                    {
                        if (p2t2in != null)
                        {
                            // For two inside vertices this gives four points, p2t1, p2t2 and
                            // crossings on edges 2-3 and 3-1, so the fan yields two pieces.
                            p2pcut = new List<Point3d> { p2t1, p2t2, p23[0], p31[0] };
                        }
                        else if (p2t3in != null)
                        {
                            p2pcut = new List<Point3d> { p2t1, p12[0], p23[0], p2t3 };
                        }
                        else
                        {
                            // A single inside vertex with one crossing on each of its two edges
                            // gives three points and one piece.
                            p2pcut = new List<Point3d> { p2t1, p12[0], p31[0] };
                        }
                    }
                    else if (p2t2in != null)
                    {
                        if (p2t3in != null)
                        {
                            p2pcut = new List<Point3d> { p12[0], p2t2, p2t3, p31[0] };
                        }
                        else
                        {
                            p2pcut = new List<Point3d> { p2t2, p23[0], p12[0] };
                        }
                    }
                    else if (p2t3in != null)
                    {
                        p2pcut = new List<Point3d> { p2t3, p23[0], p31[0] };
                    }


                }
                // Without the tri1 pass, p2pcut is the walk built from the grouped lists; for tri2
                // wholly inside tri1 that is just its three vertices.
                Point3d pt1 = p2pcut[0];
                Point3d? pt1c1 = Pontri(pt1, p1t1, p1t2, p1t3, false);
                Point3d? pt1c2 = Pontri(pt1, p2t1, p2t2, p2t3, false);
                for (int i = 0; i < p2pcut.Count - 2; i++)
                {

                    Point3d pt2 = p2pcut[i + 1];
                    Point3d? pt2c1 = Pontri(pt2, p1t1, p1t2, p1t3, false);
                    Point3d? pt2c2 = Pontri(pt2, p2t1, p2t2, p2t3, false);

                    Point3d pt3 = p2pcut[i + 2];
                    Point3d? pt3c1 = Pontri(pt3, p1t1, p1t2, p1t3, false);
                    Point3d? pt3c2 = Pontri(pt3, p2t1, p2t2, p2t3, false);
                    // As before, Z against tri1 minus Z against tri2. c1 and c2 still refer to
                    // tri1 and tri2, even though the outline now follows tri2.
                    double D1 = pt1c1.Value.Z - pt1c2.Value.Z;
                    double D2 = pt2c1.Value.Z - pt2c2.Value.Z;
                    double D3 = pt3c1.Value.Z - pt3c2.Value.Z;

                    // Same tally: +1, -1 or +10 per corner, with a single level corner between
                    // opposite signs remapped to 1.
                    int grt = 0;
                    if (D1 > 1e-7) { grt++; }
                    else if (D1 < -1e-7) { grt--; }
                    else grt += 10;
                    if (D2 > 1e-7) { grt++; }
                    else if (D2 < -1e-7) { grt--; }
                    else grt += 10;
                    if (D3 > 1e-7) { grt++; }
                    else if (D3 < -1e-7) { grt--; }
                    else grt += 10;
                    if (grt == 10) grt = 1;

                    // Only a lone corner on the opposite side, grt of ±1, gets split; all other
                    // tallies keep the piece whole.
                    if (Math.Abs(grt) < 3)
                    {

                        Point3d pi1 = new Point3d();
                        Point3d pi2 = new Point3d();
                        Point3d pi3 = new Point3d();

                        // The lone corner has negative D here, and its two adjoining edges carry
                        // the crossings.
                        if (grt == 1)
                        {
                            if (D1 < -1e-7)
                            {
                                CutEdge auxpt;
                                auxpt.Start = CsUtil.inters(pt1c1.Value, pt2c1.Value, pt1c2.Value, pt2c2.Value, false).Value;
                                auxpt.End = CsUtil.inters(pt1c1.Value, pt3c1.Value, pt1c2.Value, pt3c2.Value, false).Value;
                                edgecut.Add(auxpt);
                                pi1 = pt1c1.Value;
                                pi2 = pt2c1.Value;
                                pi3 = pt3c1.Value;
                            }
                            else if (D2 < -1e-7)
                            {
                                CutEdge auxpt;
                                auxpt.Start = CsUtil.inters(pt1c1.Value, pt2c1.Value, pt1c2.Value, pt2c2.Value, false).Value;
                                auxpt.End = CsUtil.inters(pt2c1.Value, pt3c1.Value, pt2c2.Value, pt3c2.Value, false).Value;
                                edgecut.Add(auxpt);
                                pi1 = pt2c1.Value;
                                pi2 = pt1c1.Value;
                                pi3 = pt3c1.Value;
                            }
                            else if (D3 < -1e-7)
                            {
                                CutEdge auxpt;
                                auxpt.Start = CsUtil.inters(pt3c1.Value, pt2c1.Value, pt3c2.Value, pt2c2.Value, false).Value;
                                auxpt.End = CsUtil.inters(pt1c1.Value, pt3c1.Value, pt1c2.Value, pt3c2.Value, false).Value;
                                edgecut.Add(auxpt);
                                pi1 = pt3c1.Value;
                                pi2 = pt2c1.Value;
                                pi3 = pt1c1.Value;
                            }
                        }
                        else
                        {
                            // Mirror case: the lone corner has positive D.
                            if (D1 > 1e-7)
                            {
                                CutEdge auxpt;
                                auxpt.Start = CsUtil.inters(pt1c1.Value, pt2c1.Value, pt1c2.Value, pt2c2.Value, false).Value;
                                auxpt.End = CsUtil.inters(pt1c1.Value, pt3c1.Value, pt1c2.Value, pt3c2.Value, false).Value;
                                edgecut.Add(auxpt);
                                pi1 = pt1c1.Value;
                                pi2 = pt2c1.Value;
                                pi3 = pt3c1.Value;
                            }
                            else if (D2 > 1e-7)
                            {
                                CutEdge auxpt;
                                auxpt.Start = CsUtil.inters(pt1c1.Value, pt2c1.Value, pt1c2.Value, pt2c2.Value, false).Value;
                                auxpt.End = CsUtil.inters(pt2c1.Value, pt3c1.Value, pt2c2.Value, pt3c2.Value, false).Value;
                                edgecut.Add(auxpt);
                                pi1 = pt2c1.Value;
                                pi2 = pt1c1.Value;
                                pi3 = pt3c1.Value;
                            }
                            else if (D3 > 1e-7)
                            {
                                CutEdge auxpt;
                                auxpt.Start = CsUtil.inters(pt3c1.Value, pt2c1.Value, pt3c2.Value, pt2c2.Value, false).Value;
                                auxpt.End = CsUtil.inters(pt1c1.Value, pt3c1.Value, pt1c2.Value, pt3c2.Value, false).Value;
                                edgecut.Add(auxpt);
                                pi1 = pt3c1.Value;
                                pi2 = pt2c1.Value;
                                pi3 = pt1c1.Value;
                            }
                        }
                        // The cut segment just added supplies the two new vertices shared by all
                        // three pieces.
                        var pad = edgecut.Last().Start;
                        var pcd = edgecut.Last().End;
                        Point3d pa = new Point3d(pad.X, pad.Y, pad.Z);
                        Point3d pc = new Point3d(pcd.X, pcd.Y, pcd.Z);
                        // Corner triangle first, then the quadrilateral split along pi2-pc, all
                        // using tri1-side points and the two crossings.
                        cutpts.Add(new facecrlist(pi1, pa, pc));
                        cutpts.Add(new facecrlist(pi2, pa, pc));
                        cutpts.Add(new facecrlist(pi2, pi3, pc));


                    }
                    else
                    {
                        // As in the tri1 pass, the fan piece is emitted on tri1's plane when it
                        // needs no split.
                        cutpts.Add(new facecrlist(pt1c1.Value, pt2c1.Value, pt3c1.Value));
                    }
                };
            };


            // Neither triangle has a vertex inside the other, so any overlap outline consists only
            // of edge crossings. For example, in a six-pointed star each tri2 edge crosses tri1
            // twice, giving six points and four pieces.
            if (p1t1in == null && p1t2in == null && p1t3in == null && p2t1in == null && p2t2in == null && p2t3in == null)
            {
                // The check keeps p2pcut[0] from throwing when the edges never cross; the result
                // is then empty.
                if (p2pcut.Count != 0)
                {
                    Point3d pt1 = p2pcut[0];
                    Point3d? pt1c1 = Pontri(pt1, p1t1, p1t2, p1t3, false);
                    Point3d? pt1c2 = Pontri(pt1, p2t1, p2t2, p2t3, false);
                    // The same fan runs over the crossings, in the order the tri2 walk collected
                    // them.
                    for (int i = 0; i < p2pcut.Count - 2; i++)
                    {

                        Point3d pt2 = p2pcut[i + 1];
                        Point3d? pt2c1 = Pontri(pt2, p1t1, p1t2, p1t3, false);
                        Point3d? pt2c2 = Pontri(pt2, p2t1, p2t2, p2t3, false);

                        Point3d pt3 = p2pcut[i + 2];
                        Point3d? pt3c1 = Pontri(pt3, p1t1, p1t2, p1t3, false);
                        Point3d? pt3c2 = Pontri(pt3, p2t1, p2t2, p2t3, false);
                        // Height differences at the three corners, taken against tri1 and against
                        // tri2 at the same point.
                        double D1 = pt1c1.Value.Z - pt1c2.Value.Z;
                        double D2 = pt2c1.Value.Z - pt2c2.Value.Z;
                        double D3 = pt3c1.Value.Z - pt3c2.Value.Z;

                        // Same +1 / -1 / +10 tally as the earlier passes; here a value of 10 also
                        // falls through to the grt == 1 case.
                        int grt = 0;
                        if (D1 > 1e-7) { grt++; }
                        else if (D1 < -1e-7) { grt--; }
                        else grt += 10;
                        if (D2 > 1e-7) { grt++; }
                        else if (D2 < -1e-7) { grt--; }
                        else grt += 10;
                        if (D3 > 1e-7) { grt++; }
                        else if (D3 < -1e-7) { grt--; }
                        else grt += 10;
                        if (grt == 10) grt = 1;

                        // Only an odd corner out, grt of ±1, gets split.
                        if (Math.Abs(grt) < 3)
                        {

                            Point3d pi1 = new Point3d();
                            Point3d pi2 = new Point3d();
                            Point3d pi3 = new Point3d();

                            // The negative corner is the lone one; it becomes pi1 and its two
                            // edges carry the cut.
                            if (grt == 1)
                            {
                                if (D1 < -1e-7)
                                {
                                    CutEdge auxpt;
                                    auxpt.Start = CsUtil.inters(pt1c1.Value, pt2c1.Value, pt1c2.Value, pt2c2.Value, false).Value;
                                    auxpt.End = CsUtil.inters(pt1c1.Value, pt3c1.Value, pt1c2.Value, pt3c2.Value, false).Value;
                                    edgecut.Add(auxpt);
                                    pi1 = pt1c1.Value;
                                    pi2 = pt2c1.Value;
                                    pi3 = pt3c1.Value;
                                }
                                else if (D2 < -1e-7)
                                {
                                    CutEdge auxpt;
                                    auxpt.Start = CsUtil.inters(pt1c1.Value, pt2c1.Value, pt1c2.Value, pt2c2.Value, false).Value;
                                    auxpt.End = CsUtil.inters(pt2c1.Value, pt3c1.Value, pt2c2.Value, pt3c2.Value, false).Value;
                                    edgecut.Add(auxpt);
                                    pi1 = pt2c1.Value;
                                    pi2 = pt1c1.Value;
                                    pi3 = pt3c1.Value;
                                }
                                else if (D3 < -1e-7)
                                {
                                    CutEdge auxpt;
                                    auxpt.Start = CsUtil.inters(pt3c1.Value, pt2c1.Value, pt3c2.Value, pt2c2.Value, false).Value;
                                    auxpt.End = CsUtil.inters(pt1c1.Value, pt3c1.Value, pt1c2.Value, pt3c2.Value, false).Value;
                                    edgecut.Add(auxpt);
                                    pi1 = pt3c1.Value;
                                    pi2 = pt2c1.Value;
                                    pi3 = pt1c1.Value;
                                }
                            }
                            else
                            {
                                // Positive-D lone corner, with the same edge pairing as the
                                // negative branches above.
                                if (D1 > 1e-7)
                                {
                                    CutEdge auxpt;
                                    auxpt.Start = CsUtil.inters(pt1c1.Value, pt2c1.Value, pt1c2.Value, pt2c2.Value, false).Value;
                                    auxpt.End = CsUtil.inters(pt1c1.Value, pt3c1.Value, pt1c2.Value, pt3c2.Value, false).Value;
                                    edgecut.Add(auxpt);
                                    pi1 = pt1c1.Value;
                                    pi2 = pt2c1.Value;
                                    pi3 = pt3c1.Value;
                                }
                                else if (D2 > 1e-7)
                                {
                                    CutEdge auxpt;
                                    auxpt.Start = CsUtil.inters(pt1c1.Value, pt2c1.Value, pt1c2.Value, pt2c2.Value, false).Value;
                                    auxpt.End = CsUtil.inters(pt2c1.Value, pt3c1.Value, pt2c2.Value, pt3c2.Value, false).Value;
                                    edgecut.Add(auxpt);
                                    pi1 = pt2c1.Value;
                                    pi2 = pt1c1.Value;
                                    pi3 = pt3c1.Value;
                                }
                                else if (D3 > 1e-7)
                                {
                                    CutEdge auxpt;
                                    auxpt.Start = CsUtil.inters(pt3c1.Value, pt2c1.Value, pt3c2.Value, pt2c2.Value, false).Value;
                                    auxpt.End = CsUtil.inters(pt1c1.Value, pt3c1.Value, pt1c2.Value, pt3c2.Value, false).Value;
                                    edgecut.Add(auxpt);
                                    pi1 = pt3c1.Value;
                                    pi2 = pt2c1.Value;
                                    pi3 = pt1c1.Value;
                                }
                            }
                            // Start and End of the cut just recorded become pa and pc.
                            var pad = edgecut.Last().Start;
                            var pcd = edgecut.Last().End;
                            Point3d pa = new Point3d(pad.X, pad.Y, pad.Z);
                            Point3d pc = new Point3d(pcd.X, pcd.Y, pcd.Z);
                            // Three pieces: the lone corner's triangle and the two halves of the
                            // remaining quadrilateral.
                            cutpts.Add(new facecrlist(pi1, pa, pc));
                            cutpts.Add(new facecrlist(pi2, pa, pc));
                            cutpts.Add(new facecrlist(pi2, pi3, pc));


                        }
                        else
                        {
                            // No split: the piece is taken from the tri1-side Pontri results, as
                            // in the earlier passes.
                            cutpts.Add(new facecrlist(pt1c1.Value, pt2c1.Value, pt3c1.Value));
                        };
                    }
                }
            };
            // The result holds pieces from both outlines. The cut edges gathered in edgecut are
            // not returned.
            return cutpts;
        }
    }
}
#endregion
