/*
 * Splits a triangle where a second triangle crosses it. The code finds the overlap from 2D edge
 * crossings and places each cut line where the two triangles' heights cross. IntersectTri walks
 * the boundary of each triangle, collecting its vertices that Pontri reports inside the other
 * triangle and the points where its edges cross the other's edges. The crossings on each edge are
 * ordered from the edge's start vertex through the static comparept and sortlist_mindist. Each
 * walk is fanned into triangles from its first point, and any fan triangle with points on both
 * sides of tri2 is cut into three faces at tri1's heights. Teziste separately returns a point two
 * thirds of the way from one vertex toward the opposite side.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using CsUtil = BellaVan.CsUtil;


namespace LorraLix
{
    public partial class SurfaceCmd
    {
        /// <summary>
        /// Reference point read by sortlist_mindist. It is static and shared, so IntersectTri
        /// assigns it just before each Sort that uses the comparer, and that sort must finish
        /// before the next assignment.
        /// </summary>
        static Point3d comparept;

        /// <summary>
        /// Builds a list of faces in up to three passes. The first fans tri1's boundary walk when
        /// any tri1 vertex lies in tri2. The second fans tri2's walk or outline when any tri2
        /// vertex lies in tri1. The third fans tri2's crossing points when neither triangle has a
        /// vertex inside the other. With no inside vertex and no crossing, the list comes back
        /// empty.
        /// </summary>
        public static List<facecrlist> IntersectTri(facecrlist tri1, facecrlist tri2)
        {
            // CutEdge is filled field by field without new, which C# permits only for a struct, so
            // each edges.Add stores a copy and later writes to edge leave earlier entries
            // unchanged.
            CutEdge edge;
            Point3d e1, e2;
            edge.Start = new Point3d();
            edge.End = new Point3d();
            // Scratch list for the crossings of the tri1 edge being processed; it is sorted and
            // trimmed for that edge, then cleared before the next edge.
            List<Point3d> inters2dpts = new List<Point3d>();//vonali metszéspontok
            // Crossings that lie on tri2's edge p0_2–p1_2, gathered from all three tri1 edges;
            // later ordered from p0_2 for tri2's walk.
            List<Point3d> tricutpts = new List<Point3d>();//háromszög metszéspontok
            // Boundary walk of tri1: its vertices inside tri2 plus up to two crossings per edge,
            // in the order p0_1, edge 0–1, p1_1, edge 1–2, p2_1, edge 2–0.
            List<Point3d> tripts1 = new List<Point3d>();//háromszög1 metszett élei
            // Crossings on tri2's edge p2_2–p0_2, later ordered from p2_2.
            List<Point3d> tricuts1 = new List<Point3d>();
            // Boundary walk of tri2, assembled from the three crossing lists in the same
            // vertex-then-edge order as tripts1.
            List<Point3d> tripts2 = new List<Point3d>();
            // Crossings on tri2's edge p1_2–p2_2, later ordered from p1_2.
            List<Point3d> tricuts2 = new List<Point3d>();

            Point3d p0_1 = tri1.Vertex1;
            Point3d p1_1 = tri1.Vertex2;
            Point3d p2_1 = tri1.Vertex3;
            Point3d p0_2 = tri2.Vertex1;
            Point3d p1_2 = tri2.Vertex2;
            Point3d p2_2 = tri2.Vertex3;

            Point3d? interspt = new Point3d();
            Point3d? is010 = new Point3d();
            Point3d? is011 = new Point3d();
            Point3d? is012 = new Point3d();
            Point3d? is021 = new Point3d();
            Point3d? is022 = new Point3d();
            Point3d? is023 = new Point3d();

            // With the flag true, a non-null Pontri result is taken as the vertex lying inside
            // tri2, so the vertex enters the walk; the same nullable is tested again later to
            // decide which passes run.
            is010 = Pontri(p0_1, p0_2, p1_2, p2_2, true);
            if (is010 != null) tripts1.Add(p0_1);

            // Edge p0_1–p1_1 is tested against each tri2 edge in turn; each crossing goes to the
            // per-edge list and also to the list of the tri2 edge it was found on, so both walks
            // use the same points.
            interspt = CsUtil.inters2d(p0_1, p1_1, p0_2, p1_2, true);
            if (interspt != null)
            {
                inters2dpts.Add(interspt.Value);
                tricutpts.Add(interspt.Value);
            }
            interspt = CsUtil.inters2d(p0_1, p1_1, p1_2, p2_2, true);
            if (interspt != null)
            {
                inters2dpts.Add(interspt.Value);
                tricuts2.Add(interspt.Value);
            }
            interspt = CsUtil.inters2d(p0_1, p1_1, p2_2, p0_2, true);
            if (interspt != null)
            {
                inters2dpts.Add(interspt.Value);
                tricuts1.Add(interspt.Value);
            }
            // Sorting from the edge's start vertex puts its crossings in walk order; e.g.
            // crossings 4 and 1 units from p0_1 are reordered so the 1-unit point comes first.
            comparept = p0_1;
            inters2dpts.Sort(sortlist_mindist);
            // At most two crossings per edge enter the walk, the two nearest the start vertex;
            // with none, the walk goes straight on to the next vertex.
            if (inters2dpts.Count > 0) tripts1.Add(inters2dpts[0]);
            if (inters2dpts.Count > 1) tripts1.Add(inters2dpts[1]);
            
            // p1_1 is appended only after edge 0–1's crossings, and only when it lies inside tri2.
            is011 = Pontri(p1_1, p0_2, p1_2, p2_2, true);
            if (is011 != null) tripts1.Add(p1_1);

            inters2dpts.Clear();
            // The middle edge is passed as p2_1 to p1_1, but its crossings are ordered from p1_1
            // below, which keeps the walk running from p1_1 toward p2_1.
            interspt = CsUtil.inters2d(p2_1, p1_1, p0_2, p1_2, true);
            if (interspt != null)
            {
                inters2dpts.Add(interspt.Value);
                tricutpts.Add(interspt.Value);
            }
            interspt = CsUtil.inters2d(p2_1, p1_1, p1_2, p2_2, true);
            if (interspt != null)
            {
                inters2dpts.Add(interspt.Value);
                tricuts2.Add(interspt.Value);
            }
            interspt = CsUtil.inters2d(p2_1, p1_1, p2_2, p0_2, true);
            if (interspt != null)
            {
                inters2dpts.Add(interspt.Value);
                tricuts1.Add(interspt.Value);
            }
            comparept = p1_1;
            inters2dpts.Sort(sortlist_mindist);
            if (inters2dpts.Count > 0) tripts1.Add(inters2dpts[0]);
            if (inters2dpts.Count > 1) tripts1.Add(inters2dpts[1]);

            is012 = Pontri(p2_1, p0_2, p1_2, p2_2, true);
            if (is012 != null) tripts1.Add(p2_1);

            inters2dpts.Clear();
            // Closing edge of tri1; ordering its crossings from p2_1 makes the walk end heading
            // back toward p0_1.
            interspt = CsUtil.inters2d(p0_1, p2_1, p0_2, p1_2, true);
            if (interspt != null)
            {
                inters2dpts.Add(interspt.Value);
                tricutpts.Add(interspt.Value);
            }
            interspt = CsUtil.inters2d(p0_1, p2_1, p1_2, p2_2, true);
            if (interspt != null)
            {
                inters2dpts.Add(interspt.Value);
                tricuts2.Add(interspt.Value);
            }
            interspt = CsUtil.inters2d(p0_1, p2_1, p2_2, p0_2, true);
            if (interspt != null)
            {
                inters2dpts.Add(interspt.Value);
                tricuts1.Add(interspt.Value);
            }
            comparept = p2_1;
            inters2dpts.Sort(sortlist_mindist);
            if (inters2dpts.Count > 0) tripts1.Add(inters2dpts[0]);
            if (inters2dpts.Count > 1) tripts1.Add(inters2dpts[1]);

            // From here tri2 is walked: each tri2 vertex inside tri1, followed by the nearest two
            // crossings on the edge that leaves it.
            inters2dpts.Clear();
            is021 = Pontri(p0_2, p0_1, p1_1, p2_1, true);
            if (is021 != null) tripts2.Add(p0_2);

            comparept = p0_2;
            // tricutpts already holds the crossings from all three tri1 edges on tri2 edge
            // p0_2–p1_2, so only its order from p0_2 is set here.
            tricutpts.Sort(sortlist_mindist);
            if (tricutpts.Count > 0) tripts2.Add(tricutpts[0]);
            if (tricutpts.Count > 1) tripts2.Add(tricutpts[1]);

            // tri2 vertices are tested against tri1 with the same flag, each placed before the
            // crossings on the edge it starts.
            is022 = Pontri(p1_2, p0_1, p1_1, p2_1, true);
            if (is022 != null) tripts2.Add(p1_2);

            comparept = p1_2;
            // The list names do not follow edge order: tricuts2 was filled for edge p1_2–p2_2 and
            // tricuts1 for edge p2_2–p0_2, so each is sorted from that edge's start vertex.
            tricuts2.Sort(sortlist_mindist);
            if (tricuts2.Count > 0) tripts2.Add(tricuts2[0]);
            if (tricuts2.Count > 1) tripts2.Add(tricuts2[1]);

            is023 = Pontri(p2_2, p0_1, p1_1, p2_1, true);
            if (is023 != null) tripts2.Add(p2_2);

            comparept = p2_2;
            tricuts1.Sort(sortlist_mindist);
            if (tricuts1.Count > 0) tripts2.Add(tricuts1[0]);
            if (tricuts1.Count > 1) tripts2.Add(tricuts1[1]);

            // edges collects the cut line of every split window in all passes; only its last entry
            // is read, right after it is added.
            List<CutEdge> edges = new List<CutEdge>();
            List<facecrlist> faces = new List<facecrlist>();

            // Set when tri1 has a vertex inside tri2; it makes the tri2 pass use a hand-built
            // outline and keeps the third pass from running.
            bool exitcut = false;

            if (is010 != null || is011 != null || is012 != null)
            {
                exitcut = true;

                //kitöröljük az irreleváns metszéspontokat
                if (is010 != null && is011 != null && is012 != null)
                {
                    // When every tri1 vertex lies inside tri2, clearing tri2's vertex flags skips
                    // the tri2 pass, so only tri1's fan is emitted.
                    is021 = null;
                    is022 = null;
                    is023 = null;
                }
                int i = 0;
                // The fan's apex is tripts1[0]; its heights i01 and i02 are computed once and
                // reused in every window, so each step evaluates the triangle (tripts1[0],
                // tripts1[i+1], tripts1[i+2]). This block is reached only after a tri1 vertex was
                // added, so index 0 exists.
                Point3d p0 = tripts1[i];
                // Each walk point is evaluated against both triangles with the flag false, and
                // only the Z of the two results is compared; .Value throws
                // InvalidOperationException if Pontri returns null here.
                Point3d? i01 = Pontri(p0, p0_1, p1_1, p2_1, false);
                Point3d? i02 = Pontri(p0, p0_2, p1_2, p2_2, false);

                //3 pontonként értékeli 1 felszíne változatlan, 2 oldala megtartása, 3 belül-kívűl-átmetsző
                while(i < tripts1.Count - 2)//2 pont kimarad
                {
                    // A walk of n points gives n − 2 fan windows; e.g. 5 points give (0,1,2),
                    // (0,2,3) and (0,3,4), and fewer than 3 give none.
                    Point3d p01 = tripts1[i+1];
                    Point3d? i11 = Pontri(p01, p0_1, p1_1, p2_1, false);
                    Point3d? i12 = Pontri(p01, p0_2, p1_2, p2_2, false);
                    Point3d p02 = tripts1[i+2];
                    Point3d? i21 = Pontri(p02, p0_1, p1_1, p2_1, false);
                    Point3d? i22 = Pontri(p02, p0_2, p1_2, p2_2, false);

                    // Each of the three points adds +1 when tri1's Z exceeds tri2's by more than
                    // 1e-07, −1 when it is lower by more than that, and +10 when within tolerance.
                    // Above, above, below sums to 1; above, below, below to −1; all above to 3; a
                    // tie with one above and one below to 10.
                    int tricase = 0;

                    if(i01.Value.Z - i02.Value.Z > 1e-07)
                    {
                        tricase += 1;
                    }
                    else if(i01.Value.Z - i02.Value.Z < -1e-07)
                    {
                        tricase -= 1;
                    }
                    else
                    {
                        tricase += 10;
                    }

                    if (i11.Value.Z - i12.Value.Z > 1e-07)
                    {
                        tricase += 1;
                    }
                    else if (i11.Value.Z - i12.Value.Z < -1e-07)
                    {
                        tricase -= 1;
                    }
                    else
                    {
                        tricase += 10;
                    }

                    if (i21.Value.Z - i22.Value.Z > 1e-07)
                    {
                        tricase += 1;
                    }
                    else if (i21.Value.Z - i22.Value.Z < -1e-07)
                    {
                        tricase -= 1;
                    }
                    else
                    {
                        tricase += 10;
                    }
                    
                    // A tie plus one point on each side (sum 10) is treated as the sum-1 case, so
                    // the search below picks the one point lying under tri2 as the lone corner.
                    if (tricase == 10) tricase = 1;

                    // Only the sums ±1 get here, meaning the window has points on both sides of
                    // tri2. Sums of 3, −3, 8, 12 or more mean it lies on one side, ties allowed,
                    // and it is not cut.
                    if (Math.Abs(tricase) < 3)
                    {
                        Point3d pt1,pt2,pt3,p11,p12,p21;

                        //side1
                        if (tricase == 1)
                        {
                            // For sum 1 the single point below tri2 is sought; whichever of the
                            // three it is becomes pt1, the lone corner of the cut, and the other
                            // two become pt2 and pt3.
                            if (i01.Value.Z - i02.Value.Z < -1e-07)
                            {
                                // Each end of the cut line is where CsUtil.inters finds a segment
                                // from the lone point crossing between its tri1 heights and its
                                // tri2 heights; .Value throws InvalidOperationException if a call
                                // returns null.
                                edge.Start = CsUtil.inters(i01.Value, i11.Value, i02.Value, i12.Value, false).Value;
                                edge.End = CsUtil.inters(i01.Value, i21.Value, i02.Value, i22.Value, false).Value;
                                edges.Add(edge);

                                pt1 = i01.Value;
                                pt2 = i11.Value;
                                pt3 = i21.Value;
                                p11 = i02.Value;
                                p12 = i12.Value;
                                p21 = i22.Value;

                            }
                            else if (i11.Value.Z - i12.Value.Z < -1e-07)
                            {
                                // Lone point in the middle: the cut runs from the crossing on
                                // segment 0–1 to the one on segment 1–2, and the apex becomes pt2.
                                edge.Start = CsUtil.inters(i01.Value, i11.Value, i02.Value, i12.Value, false).Value;
                                edge.End = CsUtil.inters(i11.Value, i21.Value, i12.Value, i22.Value, false).Value;
                                edges.Add(edge);

                                pt1 = i11.Value;
                                pt2 = i01.Value;
                                pt3 = i21.Value;
                                p11 = i12.Value;
                                p12 = i02.Value;
                                p21 = i22.Value;

                            }
                            else if(i21.Value.Z - i22.Value.Z < -1e-07)
                            {
                                // Lone point last: the cut runs from the crossing on segment 2–1
                                // to the one on segment 0–2, and the apex becomes pt3.
                                edge.Start = CsUtil.inters(i21.Value, i11.Value, i22.Value, i12.Value, false).Value;
                                edge.End = CsUtil.inters(i01.Value, i21.Value, i02.Value, i22.Value, false).Value;
                                edges.Add(edge);

                                pt1 = i21.Value;
                                pt2 = i11.Value;
                                pt3 = i01.Value;
                                p11 = i22.Value;
                                p12 = i12.Value;
                                p21 = i02.Value;


                            }
                            else
                            {
                                pt1 = new Point3d();
                                pt2 = new Point3d();
                                pt3 = new Point3d();
                                p11 = new Point3d();
                                p12 = new Point3d();
                                p21 = new Point3d();
                            
                            }

                        }
                        else//-1
                        {
                            // Mirror of the sum-1 case: with two points below tri2 and one above,
                            // the single point above is the lone corner.
                            if (i01.Value.Z - i02.Value.Z > 1e-07)
                            {
                                edge.Start = CsUtil.inters(i01.Value, i11.Value, i02.Value, i12.Value, false).Value;
                                edge.End = CsUtil.inters(i01.Value, i21.Value, i02.Value, i22.Value, false).Value;
                                edges.Add(edge);

                                pt1 = i01.Value;
                                pt2 = i11.Value;
                                pt3 = i21.Value;
                                p11 = i02.Value;
                                p12 = i12.Value;
                                p21 = i22.Value;
                            }
                            else if (i11.Value.Z - i12.Value.Z > 1e-07)
                            {
                                edge.Start = CsUtil.inters(i01.Value, i11.Value, i02.Value, i12.Value, false).Value;
                                edge.End = CsUtil.inters(i11.Value, i21.Value, i12.Value, i22.Value, false).Value;
                                edges.Add(edge);

                                pt1 = i11.Value;
                                pt2 = i01.Value;
                                pt3 = i21.Value;
                                p11 = i12.Value;
                                p12 = i02.Value;
                                p21 = i22.Value;
                            }
                            else if (i21.Value.Z - i22.Value.Z > 1e-07)
                            {
                                edge.Start = CsUtil.inters(i21.Value, i11.Value, i22.Value, i12.Value, false).Value;
                                edge.End = CsUtil.inters(i01.Value, i21.Value, i02.Value, i22.Value, false).Value;
                                edges.Add(edge);

                                pt1 = i21.Value;
                                pt2 = i11.Value;
                                pt3 = i01.Value;
                                p11 = i22.Value;
                                p12 = i12.Value;
                                p21 = i02.Value;
                            }
                            else
                            {
                                pt1 = new Point3d();
                                pt2 = new Point3d();
                                pt3 = new Point3d();
                                p11 = new Point3d();
                                p12 = new Point3d();
                                p21 = new Point3d();
                            
                            }
                        }

                        // The faces use the cut line just added; pc1 and pc2 are new points with
                        // the coordinates of its two ends.
                        e1 = edges.Last().Start;
                        e2 = edges.Last().End;
                        Point3d pc1 = new Point3d(e1.X, e1.Y, e1.Z);
                        Point3d pc2 = new Point3d(e2.X, e2.Y, e2.Z);
                        // Three faces replace the window: (pt1, pc1, pc2) is the corner cut off on
                        // the lone point's side, and (pt2, pc1, pc2) with (pt2, pt3, pc2) split
                        // the four-sided rest along pt2–pc2. All corners are the tri1 results i01,
                        // i11 and i21, so the faces lie at tri1's heights.
                        faces.Add(new facecrlist(pt1, pc1, pc2));
                        faces.Add(new facecrlist(pt2, pc1, pc2));
                        faces.Add(new facecrlist(pt2, pt3, pc2));
                        
                    }
                    else
                    {
                        // A window on one side of tri2 is not split; this pass adds the whole of
                        // tri1 instead, once for each such window.
                        faces.Add(tri1);
                    }

                    i++;
                }
            }



            // Second pass, over tri2's points; it runs when a tri2 vertex lies inside tri1 and its
            // flag was not cleared above.
            if (is021 != null || is022 != null || is023 != null)
            {
                // When both triangles have vertices inside the other, tripts2 is replaced by an
                // outline of tri2's inside vertices plus entry [0] of the matching crossing lists.
                // Each such entry is the crossing nearest the vertex its list was sorted from, and
                // [0] throws ArgumentOutOfRangeException on an empty list.
                if (exitcut)
                {
                    if (is021 != null)
                    {

                        if (is022 != null)
                        {
                            // p0_2 and p1_2 inside: the outline continues with one crossing on
                            // edge 1–2 and one on edge 2–0.
                            tripts2 = (new Point3d[]{ p0_2, p1_2, tricuts2[0], tricuts1[0] }).ToList();
                        }
                        else if (is023 != null)
                        {
                            // p0_2 and p2_2 inside: crossings on edges 0–1 and 1–2 lie between the
                            // two vertices.
                            tripts2 = (new Point3d[]{ p0_2, tricutpts[0], tricuts2[0], p2_2 }).ToList();
                        }
                        else//metszet
                        {
                            // Only p0_2 inside: one crossing on each edge meeting at it, 0–1 and
                            // 2–0.
                            tripts2 = (new Point3d[]{ p0_2, tricutpts[0], tricuts1[0] }).ToList();
                        }
                    }
                    else if (is022 != null)
                    {
                        if (is023 != null)
                        {
                            // p1_2 and p2_2 inside: crossings on edges 0–1 and 2–0 close the
                            // outline.
                            tripts2 = (new Point3d[]{ tricutpts[0], p1_2, p2_2, tricuts1[0] }).ToList();
                        }
                        else//metszet
                        {
                            // Only p1_2 inside: one crossing on each edge meeting at it, 1–2 and
                            // 0–1.
                            tripts2 = (new Point3d[]{ p1_2, tricuts2[0], tricutpts[0] }).ToList(); 
                        }
                    }
                    else if (is023 != null)
                    {
                        // Only p2_2 inside: one crossing on each edge meeting at it, 1–2 and 2–0.
                        tripts2 = (new Point3d[]{ p2_2, tricuts2[0], tricuts1[0] }).ToList();
                    }
                }

                int i = 0;
                // Same fan as the tri1 pass, with tripts2[0] as the fixed apex. tripts2 is not
                // empty here, because each outline has three or four points and otherwise an
                // inside tri2 vertex was added to the walk.
                Point3d p0 = tripts2[i];
                Point3d? i01 = Pontri(p0, p0_1, p1_1, p2_1, false);
                Point3d? i02 = Pontri(p0, p0_2, p1_2, p2_2, false);

                // As in the tri1 pass, n points give n − 2 windows and fewer than three give no
                // faces.
                while (i < tripts2.Count - 2)
                {
                    Point3d p01 = tripts2[i+1];
                    Point3d? i11 = Pontri(p01, p0_1, p1_1, p2_1, false);
                    Point3d? i12 = Pontri(p01, p0_2, p1_2, p2_2, false);
                    Point3d p02 = tripts2[i+2];
                    Point3d? i21 = Pontri(p02, p0_1, p1_1, p2_1, false);
                    Point3d? i22 = Pontri(p02, p0_2, p1_2, p2_2, false);

                    int tricase = 0;

                    if (i01.Value.Z - i02.Value.Z > 1e-07)
                    {
                        tricase += 1;
                    }
                    else if (i01.Value.Z - i02.Value.Z < -1e-07)
                    {
                        tricase -= 1;
                    }
                    else
                    {
                        tricase += 10;
                    }

                    if (i11.Value.Z - i12.Value.Z > 1e-07)
                    {
                        tricase += 1;
                    }
                    else if (i11.Value.Z - i12.Value.Z < -1e-07)
                    {
                        tricase -= 1;
                    }
                    else
                    {
                        tricase += 10;
                    }

                    if (i21.Value.Z - i22.Value.Z > 1e-07)
                    {
                        tricase += 1;
                    }
                    else if (i21.Value.Z - i22.Value.Z < -1e-07)
                    {
                        tricase -= 1;
                    }
                    else
                    {
                        tricase += 10;
                    }

                    if (tricase == 10) tricase = 1;

                    // Windows are classified with the same sums and cut into the same three faces
                    // as in the tri1 pass, again at tri1's heights.
                    if (Math.Abs(tricase) < 3)
                    {
                        Point3d pt1, pt2, pt3, p11, p12, p21;

                        //side1
                        if (tricase == 1)
                        {
                            if (i01.Value.Z - i02.Value.Z < -1e-07)
                            {
                                edge.Start = CsUtil.inters(i01.Value, i11.Value, i02.Value, i12.Value, false).Value;
                                edge.End = CsUtil.inters(i01.Value, i21.Value, i02.Value, i22.Value, false).Value;
                                edges.Add(edge);

                                pt1 = i01.Value;
                                pt2 = i11.Value;
                                pt3 = i21.Value;
                                p11 = i02.Value;
                                p12 = i12.Value;
                                p21 = i22.Value;

                            }
                            else if (i11.Value.Z - i12.Value.Z < -1e-07)
                            {
                                edge.Start = CsUtil.inters(i01.Value, i11.Value, i02.Value, i12.Value, false).Value;
                                edge.End = CsUtil.inters(i11.Value, i21.Value, i12.Value, i22.Value, false).Value;
                                edges.Add(edge);

                                pt1 = i11.Value;
                                pt2 = i01.Value;
                                pt3 = i21.Value;
                                p11 = i12.Value;
                                p12 = i02.Value;
                                p21 = i22.Value;
                            }
                            else if (i21.Value.Z - i22.Value.Z < -1e-07)
                            {
                                edge.Start = CsUtil.inters(i21.Value, i11.Value, i22.Value, i12.Value, false).Value;
                                edge.End = CsUtil.inters(i01.Value, i21.Value, i02.Value, i22.Value, false).Value;
                                edges.Add(edge);

                                pt1 = i21.Value;
                                pt2 = i11.Value;
                                pt3 = i01.Value;
                                p11 = i22.Value;
                                p12 = i12.Value;
                                p21 = i02.Value;
                            }
                            else
                            {
                                pt1 = new Point3d();
                                pt2 = new Point3d();
                                pt3 = new Point3d();
                                p11 = new Point3d();
                                p12 = new Point3d();
                                p21 = new Point3d();
                            }
                        }
                        else//-1
                        {
                            if (i01.Value.Z - i02.Value.Z > 1e-07)
                            {
                                edge.Start = CsUtil.inters(i01.Value, i11.Value, i02.Value, i12.Value, false).Value;
                                edge.End = CsUtil.inters(i01.Value, i21.Value, i02.Value, i22.Value, false).Value;
                                edges.Add(edge);

                                pt1 = i01.Value;
                                pt2 = i11.Value;
                                pt3 = i21.Value;
                                p11 = i02.Value;
                                p12 = i12.Value;
                                p21 = i22.Value;
                            }
                            else if (i11.Value.Z - i12.Value.Z > 1e-07)
                            {
                                edge.Start = CsUtil.inters(i01.Value, i11.Value, i02.Value, i12.Value, false).Value;
                                edge.End = CsUtil.inters(i11.Value, i21.Value, i12.Value, i22.Value, false).Value;
                                edges.Add(edge);

                                pt1 = i11.Value;
                                pt2 = i01.Value;
                                pt3 = i21.Value;
                                p11 = i12.Value;
                                p12 = i02.Value;
                                p21 = i22.Value;
                            }
                            else if (i21.Value.Z - i22.Value.Z > 1e-07)
                            {
                                edge.Start = CsUtil.inters(i21.Value, i11.Value, i22.Value, i12.Value, false).Value;
                                edge.End = CsUtil.inters(i01.Value, i21.Value, i02.Value, i22.Value, false).Value;
                                edges.Add(edge);

                                pt1 = i21.Value;
                                pt2 = i11.Value;
                                pt3 = i01.Value;
                                p11 = i22.Value;
                                p12 = i12.Value;
                                p21 = i02.Value;
                            }
                            else
                            {
                                pt1 = new Point3d();
                                pt2 = new Point3d();
                                pt3 = new Point3d();
                                p11 = new Point3d();
                                p12 = new Point3d();
                                p21 = new Point3d();
                            }
                        }

                        e1 = edges.Last().Start;
                        e2 = edges.Last().End;
                        Point3d pc1 = new Point3d(e1.X, e1.Y, e1.Z);
                        Point3d pc2 = new Point3d(e2.X, e2.Y, e2.Z);
                        faces.Add(new facecrlist(pt1, pc1, pc2));
                        faces.Add(new facecrlist(pt2, pc1, pc2));
                        faces.Add(new facecrlist(pt2, pt3, pc2));
                    }
                    else
                    {
                        // Unlike the tri1 pass, an uncut window here adds the fan triangle itself
                        // at tri1's heights, rather than the whole of tri1.
                        faces.Add(new facecrlist(i01.Value, i11.Value, i21.Value));
                    }
                    i++;
                }
            }







            // Reached when no vertex of either triangle lies inside the other. exitcut is false
            // only when tri1's flags are all null, and tri2's flags are cleared only when it is
            // true, so this leaves triangles whose edges merely cross or that do not meet.
            if (is010 == null && is011 == null && is012 == null
                &&
                is021 == null && is022 == null && is023 == null
                && exitcut==false)
            {
                // tripts2 then holds only crossing points on tri2's edges; with none, no face is
                // added and the returned list stays empty.
                if (tripts2.Count != 0)
                {

                    int i = 0;
                    Point3d p0 = tripts2[i];
                    Point3d? i01 = Pontri(p0, p0_1, p1_1, p2_1, false);
                    Point3d? i02 = Pontri(p0, p0_2, p1_2, p2_2, false);

                    // The crossings are fanned from the first one, and each window is classified
                    // and cut as in the passes above.
                    while (i < tripts2.Count - 2)
                    {
                        Point3d p01 = tripts2[i + 1];
                        Point3d? i11 = Pontri(p01, p0_1, p1_1, p2_1, false);
                        Point3d? i12 = Pontri(p01, p0_2, p1_2, p2_2, false);
                        Point3d p02 = tripts2[i + 2];
                        Point3d? i21 = Pontri(p02, p0_1, p1_1, p2_1, false);
                        Point3d? i22 = Pontri(p02, p0_2, p1_2, p2_2, false);

                        int tricase = 0;

                        if (i01.Value.Z - i02.Value.Z > 1e-07)
                        {
                            tricase += 1;
                        }
                        else if (i01.Value.Z - i02.Value.Z < -1e-07)
                        {
                            tricase -= 1;
                        }
                        else
                        {
                            tricase += 10;
                        }

                        if (i11.Value.Z - i12.Value.Z > 1e-07)
                        {
                            tricase += 1;
                        }
                        else if (i11.Value.Z - i12.Value.Z < -1e-07)
                        {
                            tricase -= 1;
                        }
                        else
                        {
                            tricase += 10;
                        }

                        if (i21.Value.Z - i22.Value.Z > 1e-07)
                        {
                            tricase += 1;
                        }
                        else if (i21.Value.Z - i22.Value.Z < -1e-07)
                        {
                            tricase -= 1;
                        }
                        else
                        {
                            tricase += 10;
                        }

                        if (tricase == 10) tricase = 1;

                        if (Math.Abs(tricase) < 3)
                        {
                            Point3d pt1, pt2, pt3, p11, p12, p21;

                            //side1
                            if (tricase == 1)
                            {
                                if (i01.Value.Z - i02.Value.Z < -1e-07)
                                {
                                    edge.Start = CsUtil.inters(i01.Value, i11.Value, i02.Value, i12.Value, false).Value;
                                    edge.End = CsUtil.inters(i01.Value, i21.Value, i02.Value, i22.Value, false).Value;
                                    edges.Add(edge);

                                    pt1 = i01.Value;
                                    pt2 = i11.Value;
                                    pt3 = i21.Value;
                                    p11 = i02.Value;
                                    p12 = i12.Value;
                                    p21 = i22.Value;

                                }
                                else if (i11.Value.Z - i12.Value.Z < -1e-07)
                                {
                                    edge.Start = CsUtil.inters(i01.Value, i11.Value, i02.Value, i12.Value, false).Value;
                                    edge.End = CsUtil.inters(i11.Value, i21.Value, i12.Value, i22.Value, false).Value;
                                    edges.Add(edge);

                                    pt1 = i11.Value;
                                    pt2 = i01.Value;
                                    pt3 = i21.Value;
                                    p11 = i12.Value;
                                    p12 = i02.Value;
                                    p21 = i22.Value;

                                }
                                else if (i21.Value.Z - i22.Value.Z < -1e-07)
                                {
                                    edge.Start = CsUtil.inters(i21.Value, i11.Value, i22.Value, i12.Value, false).Value;
                                    edge.End = CsUtil.inters(i01.Value, i21.Value, i02.Value, i22.Value, false).Value;
                                    edges.Add(edge);

                                    pt1 = i21.Value;
                                    pt2 = i11.Value;
                                    pt3 = i01.Value;
                                    p11 = i22.Value;
                                    p12 = i12.Value;
                                    p21 = i02.Value;


                                }
                                else
                                {
                                    pt1 = new Point3d();
                                    pt2 = new Point3d();
                                    pt3 = new Point3d();
                                    p11 = new Point3d();
                                    p12 = new Point3d();
                                    p21 = new Point3d();

                                }

                            }
                            else//-1
                            {
                                if (i01.Value.Z - i02.Value.Z > 1e-07)
                                {
                                    edge.Start = CsUtil.inters(i01.Value, i11.Value, i02.Value, i12.Value, false).Value;
                                    edge.End = CsUtil.inters(i01.Value, i21.Value, i02.Value, i22.Value, false).Value;
                                    edges.Add(edge);

                                    pt1 = i01.Value;
                                    pt2 = i11.Value;
                                    pt3 = i21.Value;
                                    p11 = i02.Value;
                                    p12 = i12.Value;
                                    p21 = i22.Value;
                                }
                                else if (i11.Value.Z - i12.Value.Z > 1e-07)
                                {
                                    edge.Start = CsUtil.inters(i01.Value, i11.Value, i02.Value, i12.Value, false).Value;
                                    edge.End = CsUtil.inters(i11.Value, i21.Value, i12.Value, i22.Value, false).Value;
                                    edges.Add(edge);

                                    pt1 = i11.Value;
                                    pt2 = i01.Value;
                                    pt3 = i21.Value;
                                    p11 = i12.Value;
                                    p12 = i02.Value;
                                    p21 = i22.Value;
                                }
                                else if (i21.Value.Z - i22.Value.Z > 1e-07)
                                {
                                    edge.Start = CsUtil.inters(i21.Value, i11.Value, i22.Value, i12.Value, false).Value;
                                    edge.End = CsUtil.inters(i01.Value, i21.Value, i02.Value, i22.Value, false).Value;
                                    edges.Add(edge);

                                    pt1 = i21.Value;
                                    pt2 = i11.Value;
                                    pt3 = i01.Value;
                                    p11 = i22.Value;
                                    p12 = i12.Value;
                                    p21 = i02.Value;
                                }
                                else
                                {
                                    pt1 = new Point3d();
                                    pt2 = new Point3d();
                                    pt3 = new Point3d();
                                    p11 = new Point3d();
                                    p12 = new Point3d();
                                    p21 = new Point3d();

                                }
                            }

                            e1 = edges.Last().Start;
                            e2 = edges.Last().End;
                            Point3d pc1 = new Point3d(e1.X, e1.Y, e1.Z);
                            Point3d pc2 = new Point3d(e2.X, e2.Y, e2.Z);
                            faces.Add(new facecrlist(pt1, pc1, pc2));
                            faces.Add(new facecrlist(pt2, pc1, pc2));
                            faces.Add(new facecrlist(pt2, pt3, pc2));

                        }
                        else
                        {
                            // As in the tri1 pass, an uncut window adds the whole of tri1.
                            faces.Add(tri1);
                        }
                        i++;
                    }
                }
            }



            // Faces from every pass that ran, in pass order: tri1's fan first, then tri2's.
            return faces;
        }

        /// <summary>
        /// Returns p1 moved two thirds of the way toward CsUtil.mid(p2, p3). With the midpoint of
        /// p2 and p3 this is the centroid; for (0,0,0), (3,0,0) and (0,3,0) the midpoint is
        /// (1.5,1.5,0) and the result is (1,1,0).
        /// </summary>
        public static Point3d Teziste(Point3d p1, Point3d p2, Point3d p3)
        {
            Point3d res = Point3d.Origin;
            res = p1.Add(p1.GetVectorTo(CsUtil.mid(p2, p3)).MultiplyBy(2.0 / 3.0));
            return res;
        }

        /// <summary>
        /// Comparison for List.Sort that puts points nearer comparept first. It never returns 0:
        /// with comparept at the origin, (2,0,0) against (0,5,0) gives −1, and against (0,2,0), at
        /// equal distance, gives 1.
        /// </summary>
        static int sortlist_mindist(Point3d x, Point3d y) //ha nagyobb mint 0 akkor végére megy
        {
            if (x.DistanceTo(comparept) < y.DistanceTo(comparept)) return -1;
            return 1;
        }


    }


}
