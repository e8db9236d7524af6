/*
 * Draws slope tick lines into an AutoCAD drawing and inserts extra points into a 3D point string
 * wherever it crosses a triangulated surface. The public Tikovi builds ticks between two edges
 * given by four corner points. The private overload builds them from the edge pt11–pt12 down to a
 * 3D polyline, which it finds through intersections in the XY plane. In both, the tick count comes
 * from the 2D edge length and the razmera scale. New lines are appended inside an open-close
 * transaction and their ids are added to oIdColl. AddZeroSlopePoints walks each segment of a point
 * string, uses SurfaceCmd.ponsrf to compare both ends with nearby faces, and inserts the point
 * from Vector2Face where the sign changes.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using BellaVan;
using static Autodesk.AutoCAD.ApplicationServices.Core.Application;
namespace LorraLix
{
    public partial class CSModel
    {
        /// <summary>
        /// Builds ticks between the top edge pt11–pt21 and the bottom edge pt12–pt22, colours them
        /// tickcolor, and appends them to btr. Because AppendEntity needs write access, the caller
        /// must pass btr already open for write.
        /// </summary>
        public static void Tikovi(int tickcolor, Database db, BlockTableRecord btr, ref Point3d pt12, ref Point3d pt22, ref Point3d pt11, ref Point3d pt21, int razmera, double minslope, ref ObjectIdCollection oIdColl)
        {
            // The transaction is used only to register the new lines and is committed at the end.
            Transaction tr = db.TransactionManager.StartOpenCloseTransaction();
            // Both edge lengths are measured after flattening onto the XY plane, so elevation does
            // not lengthen an edge.
            double distTop = pt11.Convert2d(new Plane(0, 0, 1, 0)).GetDistanceTo(pt21.Convert2d(new Plane(0, 0, 1, 0)));
            double distBot = pt12.Convert2d(new Plane(0, 0, 1, 0)).GetDistanceTo(pt22.Convert2d(new Plane(0, 0, 1, 0)));
            // Bottom offsets are multiplied by this ratio, so each tick ends at the same relative
            // position along the bottom edge as it starts along the top.
            double odnosBD = distBot / distTop;
            // Tick spacing is 0.002 × razmera, and half the number of spacings is rounded down to
            // an even count from 0 to 16. Example: distTop 10 and razmera 500 give spacing 1, 10 /
            // 1 / 2 = 5, and the count is 4.
            double brOsnNiza = (distTop) / ((double)0.002 * razmera);
            brOsnNiza = brOsnNiza / 2;
            if (brOsnNiza < 3) brOsnNiza = 0;
            else if (brOsnNiza < 5) brOsnNiza = 2;
            else if (brOsnNiza < 7) brOsnNiza = 4;
            else if (brOsnNiza < 9) brOsnNiza = 6;
            else if (brOsnNiza < 11) brOsnNiza = 8;
            else if (brOsnNiza < 13) brOsnNiza = 10;
            else if (brOsnNiza < 15) brOsnNiza = 12;
            else if (brOsnNiza < 17) brOsnNiza = 14;
            else brOsnNiza = 16;

            List<Line> liniije = new List<Line>();
            // The ticks start from whichever edge is higher at the pt21/pt22 end. Here the top
            // edge is higher, so ticks hang from the top.
            if (pt21.Z > pt22.Z)
            {
                // The centre tick is a short one and reaches only part way towards the bottom
                // edge.
                Line l0 = new Line(pt11.mid(pt21), pt11.mid(pt21).mid(pt12.mid(pt22)));
                liniije.Add(new Line(pt11, pt12));
                liniije.Add(l0);
                double offsetosnova = (double)0.002 * razmera;
                Point3d midtop = pt11.mid(pt21);
                Point3d midbot = pt12.mid(pt22);
                for (int q = 1; q <= brOsnNiza; q++)
                {
                    // Each step places one tick on each side of the middle at the same distance,
                    // so the pattern is symmetric.
                    Point3d tc1 = midtop.polar(pt11.GetVectorTo(pt21), q * offsetosnova);
                    Point3d tc2 = midtop.polar(pt21.GetVectorTo(pt11), q * offsetosnova);

                    Point3d bc1;
                    Point3d bc2;

                    // On even steps the bottom end is pulled back halfway towards the top point,
                    // which makes every second tick short.
                    if (q % 2 == 0)
                    {
                        bc1 = midbot.polar(pt12.GetVectorTo(pt22), q * offsetosnova * odnosBD);
                        bc1 = tc1.polar(tc1.GetVectorTo(bc1), tc1.distance(bc1, true) * 0.5);
                        bc2 = midbot.polar(pt22.GetVectorTo(pt12), q * offsetosnova * odnosBD);
                        bc2 = tc2.polar(tc2.GetVectorTo(bc2), tc2.distance(bc2, true) * 0.5);
                    }
                    else
                    {
                        bc1 = midbot.polar(pt12.GetVectorTo(pt22), q * offsetosnova * odnosBD);
                        bc2 = midbot.polar(pt22.GetVectorTo(pt12), q * offsetosnova * odnosBD);
                    }
                    liniije.Add(new Line(tc1, bc1));
                    liniije.Add(new Line(tc2, bc2));
                }
            }
            else
            {
                // The bottom edge is higher here, so the roles swap: ticks start on the bottom
                // edge, and the short ones stop halfway towards the top.
                Line l0 = new Line(pt12.mid(pt22), pt11.mid(pt21).mid(pt12.mid(pt22)));
                liniije.Add(new Line(pt11, pt12));
                liniije.Add(l0);
                double offsetosnova = (double)0.002 * razmera;
                Point3d midtop = pt11.mid(pt21);
                Point3d midbot = pt12.mid(pt22);
                for (int q = 1; q <= brOsnNiza; q++)
                {
                    Point3d bc1 = midbot.polar(pt12.GetVectorTo(pt22), q * offsetosnova * odnosBD);
                    Point3d bc2 = midbot.polar(pt22.GetVectorTo(pt12), q * offsetosnova * odnosBD);
                    Point3d tc1;
                    Point3d tc2;
                    if (q % 2 == 0)
                    {
                        tc1 = midtop.polar(pt11.GetVectorTo(pt21), q * offsetosnova);
                        tc1 = bc1.polar(bc1.GetVectorTo(tc1), bc1.distance(tc1, true) * 0.5);
                        tc2 = midtop.polar(pt21.GetVectorTo(pt11), q * offsetosnova);
                        tc2 = bc2.polar(bc2.GetVectorTo(tc2), bc2.distance(tc2, true) * 0.5);
                    }
                    else
                    {
                        tc1 = midtop.polar(pt11.GetVectorTo(pt21), q * offsetosnova);
                        tc2 = midtop.polar(pt21.GetVectorTo(pt11), q * offsetosnova);
                    }

                    liniije.Add(new Line(bc1, tc1));
                    liniije.Add(new Line(bc2, tc2));
                }
            }

            foreach (Line linija in liniije)
            {
                linija.ColorIndex = tickcolor;
                // The test uses pt21 and pt22 for every line, so either all lines are drawn or
                // none are. The 0.001 keeps the division finite. Example: Z values 5 and 3 with a
                // 3D distance of 10 give about 0.2, which passes when minslope is 0.2 or less.
                if (Math.Abs(pt21.Z - pt22.Z) / (pt21.DistanceTo(pt22) + 0.001) + 0.00001 >= minslope)
                {
                    btr.AppendEntity(linija);
                    tr.AddNewlyCreatedDBObject(linija, true);
                    oIdColl.Add(linija.ObjectId);
                }
            }
            tr.Commit();
        }


        /// <summary>
        /// Draws ticks from the edge pt11–pt12 down to where lines perpendicular to it in plan meet
        /// plinija. It works in the active document's current space and its own transaction.
        /// </summary>
        private static void Tikovi(int tickcolor, ref Point3d pt11, ref Point3d pt12, Polyline3d plinija, int razmera, double minslope, ref ObjectIdCollection oIdColl)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Transaction tr = db.TransactionManager.StartOpenCloseTransaction();
            // The current space is opened for write so the new lines can be appended to it.
            BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            double distTop = pt11.Convert2d(new Plane(0, 0, 1, 0)).GetDistanceTo(pt12.Convert2d(new Plane(0, 0, 1, 0)));
            Plane XYP = new Plane(0, 0, 1, 0);
            double brOsnNiza = (distTop) / ((double)0.002 * razmera);
            brOsnNiza = brOsnNiza / 2;
            if (brOsnNiza < 3) brOsnNiza = 0;
            else if (brOsnNiza < 5) brOsnNiza = 2;
            else if (brOsnNiza < 7) brOsnNiza = 4;
            else if (brOsnNiza < 9) brOsnNiza = 6;
            else if (brOsnNiza < 11) brOsnNiza = 8;
            else if (brOsnNiza < 13) brOsnNiza = 10;
            else if (brOsnNiza < 15) brOsnNiza = 12;
            else if (brOsnNiza < 17) brOsnNiza = 14;
            else brOsnNiza = 16;

            List<Line> liniije = new List<Line>();
            Point3d mid = pt11.mid(pt12);

            // The cross line runs through mid at right angles to the edge in plan. Each side is
            // 10000 times the edge vector, and it is flattened to Z = 0 to lie in the same plane
            // as the projected polyline.
            Point3d tp1 = mid + pt11.GetVectorTo(pt12).RotateBy(Math.PI * 0.5, Vector3d.ZAxis).MultiplyBy(10000);
            Point3d p1 = new Point3d(tp1.X, tp1.Y, 0);
            Point3d tp2 = mid + pt11.GetVectorTo(pt12).RotateBy(Math.PI * 0.5, Vector3d.ZAxis).MultiplyBy(-10000);
            Point3d p2 = new Point3d(tp2.X, tp2.Y, 0);
            // Intersections are found against the polyline's projection onto XY, because the flat
            // cross line would rarely meet the 3D curve itself.
            Curve c2 = plinija.GetOrthoProjectedCurve(XYP);
            Point3dCollection p3dc = new Point3dCollection();
            c2.IntersectWith(new Line(p1, p2), Intersect.OnBothOperands, p3dc, 0, 0);
            // If there is no crossing, the lines built so far are disposed and the transaction is
            // disposed without a commit, so nothing is added to the drawing.
            if (p3dc.Count == 0) { foreach (Line l in liniije) l.Dispose(); tr.Dispose(); return; }
            List<Point3d> plist = new List<Point3d>();
            foreach (Point3d p in p3dc)
            {
                plist.Add(p);
            }
            // When the cross line meets the projection several times, the crossing nearest mid is
            // used.
            plist = plist.OrderBy(x => x.DistanceTo(mid)).ToList();
            Point3d centar = plist[0];
            // The flat crossing is carried back onto the 3D polyline along the Z axis to recover
            // its elevation.
            centar = plinija.GetClosestPointTo(centar, Vector3d.ZAxis, false);
            // The centre tick is short and starts from whichever end is higher, mid or centar.
            Line li = (mid.Z > centar.Z) ? new Line(mid, mid.mid(centar)) : new Line(centar, mid.mid(centar));
            liniije.Add(li);

            p3dc.Clear();
            plist.Clear();
            // The second cross line goes through pt11 and yields the end point of the full-length
            // line drawn from pt11.
            tp1 = pt11 + pt11.GetVectorTo(pt12).RotateBy(Math.PI * 0.5, Vector3d.ZAxis).MultiplyBy(10000);
            p1 = new Point3d(tp1.X, tp1.Y, 0);
            tp2 = pt11 + pt11.GetVectorTo(pt12).RotateBy(Math.PI * 0.5, Vector3d.ZAxis).MultiplyBy(-10000);
            p2 = new Point3d(tp2.X, tp2.Y, 0);
            c2.IntersectWith(new Line(p1, p2), Intersect.OnBothOperands, p3dc, 0, 0);
            if (p3dc.Count == 0) { foreach (Line l in liniije) l.Dispose(); tr.Dispose(); return; }
            foreach (Point3d p in p3dc)
            {
                plist.Add(p);
            }
            plist = plist.OrderBy(x => x.DistanceTo(mid)).ToList();
            Point3d bp = plist[0];
            bp = plinija.GetClosestPointTo(bp, Vector3d.ZAxis, false);
            liniije.Add(new Line(pt11, bp));
            double offsetosnova = (double)0.002 * razmera;
            for (int q = 1; q <= brOsnNiza; q++)
            {
                // bc1 and bc2 step away from mid in opposite directions along the edge, q spacings
                // each.
                Point3d bc1 = mid.polar(pt11.GetVectorTo(pt12), q * offsetosnova);
                Point3d bc2 = mid.polar(pt12.GetVectorTo(pt11), q * offsetosnova);

                p3dc.Clear();
                plist.Clear();
                // The same cross-line search is repeated for each step point, and the crossing
                // nearest that point is kept.
                tp1 = bc1 + bc1.GetVectorTo(pt12).RotateBy(Math.PI * 0.5, Vector3d.ZAxis).MultiplyBy(10000);
                p1 = new Point3d(tp1.X, tp1.Y, 0);
                tp2 = bc1 + bc1.GetVectorTo(pt12).RotateBy(Math.PI * 0.5, Vector3d.ZAxis).MultiplyBy(-10000);
                p2 = new Point3d(tp2.X, tp2.Y, 0);
                c2.IntersectWith(new Line(p1, p2), Intersect.OnBothOperands, p3dc, 0, 0);
                if (p3dc.Count == 0) { foreach (Line l in liniije) l.Dispose(); tr.Dispose(); return; }
                foreach (Point3d p in p3dc)
                {
                    plist.Add(p);
                }
                plist = plist.OrderBy(x => x.DistanceTo(bc1)).ToList();
                bp = plist[0];
                Point3d tc1 = plinija.GetClosestPointTo(bp, Vector3d.ZAxis, false);

                p3dc.Clear();
                plist.Clear();
                tp1 = bc2 + bc2.GetVectorTo(pt12).RotateBy(Math.PI * 0.5, Vector3d.ZAxis).MultiplyBy(10000);
                p1 = new Point3d(tp1.X, tp1.Y, 0);
                tp2 = bc2 + bc2.GetVectorTo(pt12).RotateBy(Math.PI * 0.5, Vector3d.ZAxis).MultiplyBy(-10000);
                p2 = new Point3d(tp2.X, tp2.Y, 0);
                c2.IntersectWith(new Line(p1, p2), Intersect.OnBothOperands, p3dc, 0, 0);
                if (p3dc.Count == 0) { foreach (Line l in liniije) l.Dispose(); tr.Dispose(); return; }
                foreach (Point3d p in p3dc)
                {
                    plist.Add(p);
                }
                plist = plist.OrderBy(x => x.DistanceTo(bc2)).ToList();
                bp = plist[0];
                Point3d tc2 = plinija.GetClosestPointTo(bp, Vector3d.ZAxis, false);

                // On even steps the tick is halved from its higher end: the lower end is moved
                // halfway towards the higher one.
                if (q % 2 == 0)
                {
                    if (bc1.Z > tc1.Z)
                        tc1 = bc1.polar(bc1.GetVectorTo(tc1), bc1.distance(tc1, true) * 0.5);
                    else
                        bc1 = tc1.polar(tc1.GetVectorTo(bc1), bc1.distance(tc1, true) * 0.5);
                    if (bc2.Z > tc2.Z)
                        tc2 = bc2.polar(bc2.GetVectorTo(tc2), bc2.distance(tc2, true) * 0.5);
                    else
                        bc2 = tc2.polar(tc2.GetVectorTo(bc2), bc2.distance(tc2, true) * 0.5);
                }
                liniije.Add(new Line(bc1, tc1));
                liniije.Add(new Line(bc2, tc2));
            }
            foreach (Line linija in liniije)
            {
                linija.ColorIndex = tickcolor;
                // Unlike the public overload, each line is tested against its own vertical drop
                // over its 3D length, so flat ticks can be left out one by one.
                if (Math.Abs(linija.EndPoint.Z - linija.StartPoint.Z) / (linija.EndPoint.DistanceTo(linija.StartPoint) + 0.001) + 0.00001 >= minslope)
                {
                    btr.AppendEntity(linija);
                    tr.AddNewlyCreatedDBObject(linija, true);
                    oIdColl.Add(linija.ObjectId);
                }
            }
            tr.Commit();
        }

        /// <summary>
        /// Returns the mean of the points as a running average. Example: X values 2, 4 and 9 give
        /// 2, then 2·½ + 4/2 = 3, then 3·⅔ + 9/3 = 5. An empty list returns the origin.
        /// </summary>
        public static Point3d ProsekStringa(List<Point3d> strlist)
        {
            double sumax = 0;
            double sumay = 0;
            double sumaz = 0;
            int i = 1;
            foreach (Point3d pt in strlist)
            {
                sumax = (sumax * ((i - 1) / (double)i)) + (pt.X / i);
                sumay = (sumay * ((i - 1) / (double)i)) + (pt.Y / i);
                sumaz = (sumaz * ((i - 1) / (double)i)) + (pt.Z / i);
                i++;
            }
            return new Point3d(sumax, sumay, sumaz);
        }

        /// <summary>
        /// Walks each segment of strlist and inserts a crossing point where the segment passes from
        /// one side of the (optionally offset) surface to the other. strlist is modified in place.
        /// </summary>
        public static void AddZeroSlopePoints(ref List<Point3d> strlist, List<SurfaceCmd.facecrlist> surface, double vOffset = 0)
        {
            Point3d p1;
            // Reading strlist[0] requires at least one point, so an empty list throws here.
            Point3d p0 = strlist[0];
            Point3d prosek = ProsekStringa(strlist);
            List<SurfaceCmd.facecrlist> filteredSurface = surface.OrderBy(x => prosek.DistanceTo(x.c) - x.r).ToList();
            int i = 0;
            int k = 0;
            using (ProgressMeter pm = new ProgressMeter())
            {
                pm.Start("Zero slope points analysis...");
                pm.SetLimit(strlist.Count);
                // strlist.Count is re-read on every pass, so points inserted earlier extend the
                // loop.
                while (i < strlist.Count - 1)
                {
                    p0 = strlist[i];
                    p1 = strlist[i + 1];

                    prosek = p0.mid(p1);
                    // Only faces whose x.c lies, in plan, within x.r plus half the segment length
                    // of the segment midpoint are passed on. This keeps the ponsrf and Vector2Face
                    // calls to nearby faces.
                    filteredSurface = surface.Where(x => new Point3d(prosek.X, prosek.Y, 0).DistanceTo(x.c) - x.r < prosek.DistanceTo(p1)).ToList();

                    // The nearby faces are shifted by the offset before the ponsrf calls.
                    if (vOffset != 0)
                    {
                        List<SurfaceCmd.facecrlist> t1 = new List<SurfaceCmd.facecrlist>();
                        t1.AddRange(filteredSurface);
                        filteredSurface.Clear();
                        foreach (SurfaceCmd.facecrlist t in t1)
                        {
                            Point3d pnt1 = t.t1.Add((Vector3d.ZAxis).MultiplyBy(vOffset));
                            Point3d pnt2 = t.t2.Add((Vector3d.ZAxis).MultiplyBy(vOffset));
                            Point3d pnt3 = t.t3.Add((Vector3d.ZAxis).MultiplyBy(vOffset));
                            filteredSurface.Add(new SurfaceCmd.facecrlist(pnt1, pnt2, pnt3));
                        }
                    }

                    Point3d? pons, popans;
                    pons = SurfaceCmd.ponsrf(p0, filteredSurface, true);
                    popans = SurfaceCmd.ponsrf(p1, filteredSurface, true);
                    // When ponsrf finds no surface point, the point's own Z is used, so that
                    // difference is 0 and no point is inserted for the segment.
                    double ptons = pons == null ? p0.Z : pons.Value.Z;
                    double f1 = p0.Z - ptons;
                    double popcans = popans == null ? p1.Z : popans.Value.Z;
                    double f2 = p1.Z - popcans;

                    // A negative product means one end is above the surface and the other below.
                    // Example: f1 = 0.4 and f2 = -0.3 give -0.12, so a crossing is looked for.
                    double mn = f1 * f2;

                    if (mn < 0)
                    {
                        Point3d? tp;
                        tp = Vector2Face(p0, p1, filteredSurface);
                        if (tp != null)
                        {
                            // After inserting, the index steps past the new point, so the next
                            // pass starts at the next original segment and does not re-test the
                            // inserted point.
                            strlist.Insert(i + 1, tp.Value);
                            i++;
                        }
                    }

                    k++;
                    i++;
                    pm.MeterProgress();
                }
                pm.Stop();
            }
            // The screen is refreshed once after the whole string has been processed.
            UpdateScreen();
        }
    }

}
