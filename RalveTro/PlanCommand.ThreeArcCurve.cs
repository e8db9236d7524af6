/*
 * Adds a command that fits a three-centre compound curve between two tangent entities, each a
 * line, arc or lightweight polyline. The command reads both picked tangents and the middle radius
 * R2. ThreeArcCurveCalcParams then intersects the tangent directions and derives the tangent
 * points, the two joints and the three centres, iterating when a tangent is curved.
 * ConstructThreeArcCurve uses only those outputs and the side value to draw arcs of radius 2·R2,
 * R2 and 3·R2, and to split each tangent at its curve end unless that point already sits at an
 * end.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices.Core;
using BellaVan;

using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using LorraLix;

namespace RalveTro
{
    public partial class PlanCommand
    {
        

        
        /// <summary>
        /// Prompts for the exiting tangent, the entering tangent and R2, in that order; cancelling
        /// any prompt ends the command before anything is written.
        /// </summary>
        [Autodesk.AutoCAD.Runtime.CommandMethod("3ARCCURVE", Autodesk.AutoCAD.Runtime.CommandFlags.Modal)]
        public static void TrocentricnaKrivina()
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            // One options object serves both tangent prompts; only its message changes before the
            // second pick, so both picks accept the same three entity classes.
            PromptEntityOptions poLine = new PromptEntityOptions("\nSelect first (exiting) tangent entity:");
            poLine.SetRejectMessage("\nLINE or ARC or LWPOLYLINE entity not selected!");
            poLine.AddAllowedClass(typeof(Line), true);
            poLine.AddAllowedClass(typeof(Arc), true);
            poLine.AddAllowedClass(typeof(Polyline), true);
            poLine.AllowNone = false;
            PromptEntityResult plnres1 = ed.GetEntity(poLine);
            if (plnres1.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                return;

            Point3d pln1_InterPt,pln2_InterPt;
            Curve tangent1, tangent2;
            using (Transaction tr = acDoc.TransactionManager.StartTransaction())
            {
                
                // Opened for read only to sample geometry; the write open happens later in
                // ConstructThreeArcCurve.
                tangent1 = (Curve)tr.GetObject(plnres1.ObjectId, OpenMode.ForRead);

                // The pick point is projected onto the entity without extending it, giving the
                // point where the tangent direction is sampled.
                pln1_InterPt = tangent1.GetClosestPointTo(plnres1.PickedPoint, false);

                poLine.Message = "\nSelect second (entering) tangent entity:";
                plnres1 = ed.GetEntity(poLine);
                if (plnres1.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                    return;
                tangent2 = (Curve)tr.GetObject(plnres1.ObjectId, OpenMode.ForRead);

                pln2_InterPt = tangent2.GetClosestPointTo(plnres1.PickedPoint, false);

                // R2 must be positive because the prompt rejects zero and negative values; the
                // offered default is 10.
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nMiddle arc radius (R2)");
                pdo.DefaultValue = 10;
                pdo.UseDefaultValue = true;
                pdo.AllowNegative = false;
                pdo.AllowZero = false;
                pdo.AllowNone = false;
                PromptDoubleResult pdr = ed.GetDouble(pdo);
                if (pdr.Status != PromptStatus.OK)
                    return;
                double radius = pdr.Value;
                // The outer radii are fixed multiples of R2; with R2 = 10 this prints
                // 20.00:10.00:30.00, the same radii ConstructThreeArcCurve draws.
                ed.WriteMessage("\n3 center curve R1:R2:R3={0:F2}:{1:F2}:{2:F2}=(2:1:3)\n", 2*radius, radius, 3*radius);

            

                Point3d pt1 = Point3d.Origin, pt2 = Point3d.Origin,
                    pt3 = Point3d.Origin, pt4 = Point3d.Origin, c1 = Point3d.Origin, c2 = Point3d.Origin, c3 = Point3d.Origin;

                short side;
                // A false result means the tangent directions had no single intersection, for
                // example when they are parallel, and the command ends without drawing.
                if (ThreeArcCurveCalcParams(tangent1, tangent2, pln1_InterPt, pln2_InterPt, radius, out pt1, out pt4, out c1, out c3, out pt2, out pt3, out c2, out side) == false)
                    return;


                // The document is locked only around the drawing step, which writes to the current
                // space and to both tangents.
                DocumentLock docLock = acDoc.LockDocument();
                ConstructThreeArcCurve(acDoc, db, c1, radius, pt2, pt1, c2, pt3, c3, pt4, tangent1, tangent2, side);
                docLock.Dispose();

                // The tangents are only read in this transaction. ConstructThreeArcCurve reopens
                // them for write in a nested one, whose changes this Commit keeps.
                tr.Commit();
            }
        }

        /// <summary>
        /// Arc angles run counter-clockwise from start to end, so side decides which endpoint gives
        /// the start angle; with the other order each arc would cover the complementary part of its
        /// circle.
        /// </summary>
        private static void ConstructThreeArcCurve(Document doc, Database db, Point3d c1, double r2, Point3d pt2, Point3d pt1, Point3d c2, Point3d pt3, Point3d c3, Point3d pt4, Curve tang1, Curve tang2, short side)
        {
            // The plane z = 0 with normal +Z; every angle below is measured in it, so the points
            // are expected to lie in the XY plane.
            Plane plane = new Plane(0, 0, 1, 0);

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                // First arc: centre c1, radius 2·R2, between the tangent point pt1 and the joint
                // pt2.
                Arc a = side == 1 ? new Arc(c1, 2 * r2, c1.GetVectorTo(pt2).AngleOnPlane(plane), c1.GetVectorTo(pt1).AngleOnPlane(plane))
                    : new Arc(c1, 2 * r2, c1.GetVectorTo(pt1).AngleOnPlane(plane), c1.GetVectorTo(pt2).AngleOnPlane(plane));
                btr.AppendEntity(a);
                tr.AddNewlyCreatedDBObject(a, true);

                // Middle arc: radius R2 around c2, joining pt2 to pt3.
                a = side == 1 ? new Arc(c2, r2, c2.GetVectorTo(pt3).AngleOnPlane(plane), c2.GetVectorTo(pt2).AngleOnPlane(plane))
                            : new Arc(c2, r2, c2.GetVectorTo(pt2).AngleOnPlane(plane), c2.GetVectorTo(pt3).AngleOnPlane(plane));
                btr.AppendEntity(a);
                tr.AddNewlyCreatedDBObject(a, true);

                // Last arc: radius 3·R2 around c3, between the joint pt3 and the entering tangent
                // point pt4.
                a = side == 1 ? new Arc(c3, 3 * r2, c3.GetVectorTo(pt4).AngleOnPlane(plane), c3.GetVectorTo(pt3).AngleOnPlane(plane))
                            : new Arc(c3, 3 * r2, c3.GetVectorTo(pt3).AngleOnPlane(plane), c3.GetVectorTo(pt4).AngleOnPlane(plane));
                btr.AppendEntity(a);
                tr.AddNewlyCreatedDBObject(a, true);

                // Reopening by ObjectId for write replaces the read-only references passed in, and
                // only these write-open objects are modified below.
                tang1 = (Curve)tr.GetObject(tang1.ObjectId, OpenMode.ForWrite);
                tang2 = (Curve)tr.GetObject(tang2.ObjectId, OpenMode.ForWrite);

                // Each tangent is paired with the curve end it touches: the first with pt1, the
                // second with pt4.
                foreach (var tng in new List<Tuple<Curve, Point3d>>() { new Tuple<Curve, Point3d>(tang1, pt1), new Tuple<Curve, Point3d>(tang2, pt4) })
                {
                    Curve c = tng.Item1;
                    Point3d p = tng.Item2;


                    // Projecting onto the entity gives the actual split point, since the computed
                    // end point can lie slightly off a curved tangent.
                    p = c.GetClosestPointTo(p, false);

                    if (c.GetType() == typeof(Line))
                    {
                        // No split happens when the point is within 0.00001 of either end, because
                        // one of the parts would have zero length.
                        if (c.GetDistAtPoint(p) < 0.00001 || c.GetDistAtPoint(c.EndPoint) - c.GetDistAtPoint(p) < 0.00001)
                            continue;
                        // The original line keeps start to p, and a new line with the same layer
                        // and colour takes p to the old end.
                        Line l = new Line(p, c.EndPoint);
                        l.Layer = c.Layer;
                        l.Color = c.Color;
                        btr.AppendEntity(l);
                        tr.AddNewlyCreatedDBObject(l, true);
                        c.EndPoint = p;

                    }
                    else if (c.GetType() == typeof(Arc))
                    {
                        if (c.GetDistAtPoint(p) < 0.00001 || c.GetDistAtPoint(c.EndPoint) - c.GetDistAtPoint(p) < 0.00001)
                            continue;
                        // The new arc runs from p to the old end angle, and the original arc is
                        // then cut back so it ends at p.
                        Arc aa = new Arc(((Arc)c).Center, ((Arc)c).Radius, ((Arc)c).Center.GetVectorTo(p).AngleOnPlane(plane), ((Arc)c).EndAngle);
                        aa.Layer = c.Layer;
                        aa.Color = c.Color;
                        btr.AppendEntity(aa);
                        tr.AddNewlyCreatedDBObject(aa, true);
                        ((Arc)c).EndAngle = ((Arc)c).Center.GetVectorTo(p).AngleOnPlane(plane);


                    }
                    else
                    {
                        if (c.GetDistAtPoint(p) < 0.00001 || c.GetDistAtPoint(c.EndPoint) - c.GetDistAtPoint(p) < 0.00001)
                            continue;
                        Polyline pl2 = new Polyline();
                        pl2.Layer = c.Layer;
                        pl2.Color = c.Color;
                        int pl2_pos = 0;
                        // Walks the vertices in order: the first vertex at or beyond p splits its
                        // segment, and later ones move to pl2. RemoveVertexAt shifts the remaining
                        // vertices down, so i-- stops the next one from being skipped.
                        for (int i = 0; i < ((Polyline)c).NumberOfVertices; i++)
                        {

                            if (c.GetDistAtPoint(((Polyline)c).GetPoint3dAt(i)) >= c.GetDistAtPoint(p))
                            {
                                // A bulge is tan(θ/4) of the segment's included angle θ, so
                                // 4·atan|bulge| recovers θ and length/θ gives the radius. A
                                // straight segment (bulge 0) gives r = infinity, and both new
                                // bulges come out 0.
                                double bulge = ((Polyline)c).GetBulgeAt(i - 1);
                                int bulgeSign = Math.Sign(bulge);
                                double length = ((Curve)((Polyline)c)).GetDistAtPoint(((Polyline)c).GetPoint3dAt(i)) - ((Curve)((Polyline)c)).GetDistAtPoint(((Polyline)c).GetPoint3dAt(i - 1));
                                double r = length / (Math.Atan(Math.Abs(bulge)) * 4);

                                double rlength_p = ((Curve)((Polyline)c)).GetDistAtPoint(p) - ((Curve)((Polyline)c)).GetDistAtPoint(((Polyline)c).GetPoint3dAt(i - 1));
                                // Each part keeps the bulge sign and its share of the angle: a
                                // semicircular segment (bulge 1) split at half its length gives
                                // rlength/(4r) = π/8, so each new bulge is tan(π/8) ≈ 0.414, a
                                // quarter circle.
                                double newbulge_p = bulgeSign * Math.Tan(rlength_p / (4 * r));
                                double rlength_i = ((Curve)((Polyline)c)).GetDistAtPoint(((Polyline)c).GetPoint3dAt(i)) - ((Curve)((Polyline)c)).GetDistAtPoint(p);
                                double newbulge_i = bulgeSign * Math.Tan(rlength_i / (4 * r));
                                // At the first vertex past p, the original segment is shortened to
                                // end at the inserted p, and p starts pl2 with the bulge of the
                                // remaining piece. The loop then steps over p to the old vertex i.
                                if (pl2_pos == 0)
                                {
                                    ((Polyline)c).SetBulgeAt(i - 1, newbulge_p);
                                    ((Polyline)c).AddVertexAt(i, BellaVan.CsUtil.Point2D(p), 0, 0, 0);
                                    pl2.AddVertexAt(pl2_pos, BellaVan.CsUtil.Point2D(p), newbulge_i, 0, 0);
                                    pl2_pos++;
                                   

                                }
                                else
                                {
                                    // Later vertices are copied into pl2 with their bulges and
                                    // removed from the original, which is left ending at p.
                                    pl2.AddVertexAt(pl2_pos, ((Polyline)c).GetPoint2dAt(i), ((Polyline)c).GetBulgeAt(i), 0, 0);
                                    pl2_pos++;
                                    ((Polyline)c).RemoveVertexAt(i);
                                    i--;
                                }
                               


                            }
                        }
                        // pl2 now holds p and every vertex beyond it, with the source layer and
                        // colour.
                        btr.AppendEntity(pl2);
                        tr.AddNewlyCreatedDBObject(pl2, true);
                    }



                }

                tr.Commit();
            }
        }

        /// <summary>
        /// Outputs pt1 and pt4 on the tangents, the joints pt2 and pt3, the centres c1, c2 and c3,
        /// and side, the sign used for every rotation. Returns false when the tangent directions
        /// have no single intersection.
        /// </summary>
        private static bool ThreeArcCurveCalcParams(Curve tang1, Curve tang2, Point3d p1, Point3d p2, 
            double r2, out Point3d pt1, out Point3d pt4, out Point3d c1, out Point3d c3, out Point3d pt2, out Point3d pt3, out Point3d c2, out short side)
        {
            // Out parameters get defaults first, so every early return leaves them assigned.
            pt1 = Point3d.Origin;
            pt2 = Point3d.Origin;
            pt3 = Point3d.Origin;
            pt4 = Point3d.Origin;
            c1 = Point3d.Origin;
            c2 = Point3d.Origin;
            c3 = Point3d.Origin;
            Point3d tpoint1 = Point3d.Origin, tpoint2 = Point3d.Origin;
            side = 1;
            Type t1 = tang1.GetType();
            Type t2 = tang2.GetType();

            // Finds a second point on each tangent direction. For a line it is the far endpoint
            // (the end point when p1 sits on the start); for an arc it lies along the tangent at
            // p1, one radius away; for a polyline it lies 0.0001 back along the curve.
            if (t1 == typeof(Line))
            {
                tpoint1 = tang1.StartPoint.DistanceTo(p1) > 0.0001 ? tang1.StartPoint : tang1.EndPoint;
            }
            else if (t1 == typeof(Arc))
            {
                Vector3d vect = p1.GetVectorTo(((Arc)tang1).Center);
                tpoint1 = p1.Add(vect.RotateBy(Math.PI * 0.5, Vector3d.ZAxis));

            }
            else
            {
                Polyline pl = (Polyline)tang1;
                tpoint1 = pl.GetPointAtDist(pl.GetDistAtPoint(p1) - 0.0001);
            }

            if (t2 == typeof(Line))
            {
                tpoint2 = tang2.StartPoint.DistanceTo(p2) > 0.0001 ? tang2.StartPoint : tang2.EndPoint;
            }
            else if (t2 == typeof(Arc))
            {
                Vector3d vect = p2.GetVectorTo(((Arc)tang2).Center);
                tpoint2 = p2.Add(vect.RotateBy(Math.PI * 0.5, Vector3d.ZAxis));

            }
            else
            {
                Polyline pl = (Polyline)tang2;

                tpoint2 = pl.GetPointAtDist(pl.GetDistAtPoint(p2) - 0.0001);

            }
            // Both direction lines are unbounded Line3d objects, so their intersection pint can
            // lie beyond either entity.
            Line3d l1 = new Line3d(p1, tpoint1);
            Point3d[] intersections = l1.IntersectWith(new Line3d(p2, tpoint2));
            if (intersections?.Length != 1)
                return false;
            Point3d pint = intersections[0];

            // side is used only as a multiplier on rotation angles and to choose arc endpoint
            // order, where 1 selects one order and any other value the other.
            side = BellaVan.CsUtil.LevoDesno(p1, pint, p2);
            Vector3d tp = pint.GetVectorTo(p2);
            Vector3d l1p = p1.GetVectorTo(pint);
            // pi_delta is the angle between the incoming direction p1→pint and the outgoing
            // direction pint→p2; it is 0 when the tangents run straight on.
            double pi_delta = l1p.GetAngleTo(tp);
            // Fixed rotation angles, in radians, that move the tangent points around c1 and c3 to
            // the joints.
            double d1 = 0.2748893571891069;
            double d2 = 0.3534291735288517;

         
 

            double trel2 = pi_delta - d1 - d2;
            double r1 = 0.54288 * r2;
            double r3 = 0.07509 * r2;
            double t21 = 1.0383 * r2;
            double t32 = 0.1854 * r2;

            // These are the distances from pint to the curve ends. For pi_delta = π/2 (tan 1, sin
            // 1) and R2 = 10, t2len = 10·(0.2714+1.0375+0.0861) = 13.95 and t3 =
            // 10·(0.6922+1.1236−0.0861) = 17.297.
            double t2len = r2 * (0.2714 + 1.0375 * Math.Tan(0.5 * pi_delta) + (0.0861 / Math.Sin(pi_delta)));
            double t3 = r2 * (0.6922 + 1.1236 * Math.Tan(0.5 * pi_delta) - (0.0861 / Math.Sin(pi_delta)));

            Vector3d t2v = pint.GetVectorTo(p1);
            t2v = t2v.GetNormal();
            // pt1 lies t2len from pint toward p1, and pt4 lies t3 from pint toward p2, both on the
            // straight direction lines.
            pt1 = pint.Add(t2v.MultiplyBy(t2len));

            Vector3d t3v = pint.GetVectorTo(p2);
            t3v = t3v.GetNormal();
            pt4 = pint.Add(t3v.MultiplyBy(t3));


            Vector3d c1v = pt1.GetVectorTo(pint);
            c1v = c1v.GetNormal();
            // A quarter turn by −side puts c1 2·R2 from pt1, perpendicular to the tangent there.
            // c3 turns by +side because its direction vector points from pt4 back toward pint.
            c1v = c1v.RotateBy(-0.5 * side * Math.PI, Vector3d.ZAxis);
            c1 = pt1.Add(c1v.MultiplyBy(2 * r2));

            Vector3d c3v = pt4.GetVectorTo(pint);
            c3v = c3v.GetNormal();
            c3v = c3v.RotateBy(0.5 * side * Math.PI, Vector3d.ZAxis);
            c3 = pt4.Add(c3v.MultiplyBy(3 * r2));

            // Rotation about a centre keeps the distance, so pt2 stays 2·R2 from c1 and pt3 stays
            // 3·R2 from c3.
            pt2 = pt1.RotateBy(-1 * side * d1, Vector3d.ZAxis, c1);
            pt3 = pt4.RotateBy(side * d2, Vector3d.ZAxis, c3);

            c2 = BellaVan.CsUtil.mid(pt2, c1);

            double t2d = 0, t3d = 0;
            // On a curved tangent the direction line only touches the curve at p1, so pt1 can miss
            // the entity; t2d is half the gap between the distances pint–pt1 and pint–p1. Lines
            // start at 0 because pt1 lies on their own line.
            if (t1 != typeof(Line))
            {

                if (Math.Abs(pint.DistanceTo(pt1) - pint.DistanceTo(p1)) > 0.00001)
                {
                    t2d = 0.5 * (pint.DistanceTo(pt1) - pint.DistanceTo(p1));
                }
                else
                    t2d = 0;
            }

            if (t2 != typeof(Line))
            {
                if (Math.Abs(pint.DistanceTo(pt4) - pint.DistanceTo(p2)) > 0.00001)
                {
                    t3d = 0.5 * (pint.DistanceTo(pt4) - pint.DistanceTo(p2));
                }
                else
                    t3d = 0;
            }

            int counter = 0;
            // Repeats until both gaps are within 0.00001 or 100000 passes have run; after the cap,
            // the last computed points are returned with true.
            while (!(t2d == 0 && t3d == 0) && counter < 100000)
            {
                var temp1 = tang1;
                Vector3d aaa = pint.GetVectorTo(pt1);
                aaa = aaa.GetNormal();
                // Slide the tangent point half way along the curved tangent toward the computed curve
                // start, then re-derive the local tangent direction and the intersection point
                // from there.
                p1 = temp1.GetClosestPointTo(pint.Add(aaa.MultiplyBy(t2len - t2d)), false);

                var temp2 = tang2;
                aaa = pint.GetVectorTo(pt4);
                aaa = aaa.GetNormal();
                // The entering tangent gets the same halving: p2 moves to the point on tang2
                // nearest the spot halfway, by distance from pint, between p2 and pt4.
                p2 = temp2.GetClosestPointTo(pint.Add(aaa.MultiplyBy(t3 - t3d)), false);

                if (t1 == typeof(Line))
                {
                    tpoint1 = tang1.StartPoint.DistanceTo(p1) > 0.0001 ? tang1.StartPoint : tang1.EndPoint;
                }
                else if (t1 == typeof(Arc))
                {
                    Vector3d vect = p1.GetVectorTo(((Arc)tang1).Center);
                    tpoint1 = p1.Add(vect.RotateBy(Math.PI * 0.5, Vector3d.ZAxis));

                }
                else
                {
                    Polyline pl = (Polyline)tang1;
                    tpoint1 = pl.GetPointAtDist(pl.GetDistAtPoint(p1) - 0.0001);
                }

                if (t2 == typeof(Line))
                {
                    tpoint2 = tang2.StartPoint.DistanceTo(p2) > 0.0001 ? tang2.StartPoint : tang2.EndPoint;
                }
                else if (t2 == typeof(Arc))
                {
                    Vector3d vect = p2.GetVectorTo(((Arc)tang2).Center);
                    tpoint2 = p2.Add(vect.RotateBy(Math.PI * 0.5, Vector3d.ZAxis));

                }
                else
                {
                    Polyline pl = (Polyline)tang2;

                    // For the entering polyline, the chord steps forward instead when p2 is within
                    // 0.0001 of the start, so GetPointAtDist never gets a negative distance.
                    tpoint2 = pl.GetDistAtPoint(p2) >= 0.0001 ? pl.GetPointAtDist(pl.GetDistAtPoint(p2) - 0.0001) : pl.GetPointAtDist(pl.GetDistAtPoint(p2) + 0.0001);
                }
                l1 = new Line3d(p1, tpoint1);
                intersections = l1.IntersectWith(new Line3d(p2, tpoint2));

                // A pass whose new directions fail to meet ends the whole calculation with false.
                if (intersections?.Length != 1)
                    return false;

                pint = intersections[0];
                tp = pint.GetVectorTo(p2);
                l1p = p1.GetVectorTo(pint);
                // From pi_delta onward everything is recomputed exactly as before the loop, using
                // the moved tangent points.
                pi_delta = l1p.GetAngleTo(tp);

                t2len = r2 * (0.2714 + 1.0375 * Math.Tan(0.5 * pi_delta) + (0.0861 / Math.Sin(pi_delta)));
                t3 = r2 * (0.6922 + 1.1236 * Math.Tan(0.5 * pi_delta) - (0.0861 / Math.Sin(pi_delta)));

                t2v = pint.GetVectorTo(p1);
                t2v = t2v.GetNormal();
                pt1 = pint.Add(t2v.MultiplyBy(t2len));

                t3v = pint.GetVectorTo(p2);
                t3v = t3v.GetNormal();
                pt4 = pint.Add(t3v.MultiplyBy(t3));

                c1v = pt1.GetVectorTo(pint);
                c1v = c1v.GetNormal();
                c1v = c1v.RotateBy(-0.5 * side * Math.PI, Vector3d.ZAxis);
                c1 = pt1.Add(c1v.MultiplyBy(2 * r2));

                c3v = pt4.GetVectorTo(pint);
                c3v = c3v.GetNormal();
                c3v = c3v.RotateBy(0.5 * side * Math.PI, Vector3d.ZAxis);
                c3 = pt4.Add(c3v.MultiplyBy(3 * r2));

                pt2 = pt1.RotateBy(-1 * side * d1, Vector3d.ZAxis, c1);
                pt3 = pt4.RotateBy(side * d2, Vector3d.ZAxis, c3);
                c2 = BellaVan.CsUtil.mid(pt2, c1);


                // New gaps are measured for both tangents, lines included, and each must fall to
                // 0.00001 or less for the loop to stop.
                if (Math.Abs(pint.DistanceTo(pt1) - pint.DistanceTo(p1)) > 0.00001)
                {
                    t2d = 0.5 * (pint.DistanceTo(pt1) - pint.DistanceTo(p1));
                }
                else
                    t2d = 0;

                if (Math.Abs(pint.DistanceTo(pt4) - pint.DistanceTo(p2)) > 0.00001)
                {
                    t3d = 0.5 * (pint.DistanceTo(pt4) - pint.DistanceTo(p2));
                }
                else
                    t3d = 0;
                counter++;


            }

            

                return true;
        }
    }
}
