/*
 * Supports drawing a spiral–curve–spiral transition between two lines in AutoCAD: a cursor monitor
 * previews candidate radii, a command gathers the tangents and parameters, and a helper computes
 * clothoid geometry. The SCS command asks for two Line entities and finds where their unbounded
 * extensions meet. It then reads a radius and the clothoid parameters A1 and A2, or lengths
 * converted to A, and passes them with the deflection angle to ConstructARA under a document lock
 * inside an open transaction. The point monitor reads the shared _ent, _ratio, pane and
 * _transientgraphics fields and rebuilds the transient preview on each cursor move, rounding a
 * distance or spiral radius up to a multiple of _ratio. CalculateClothidParams turns A and R into
 * the spiral length, end angle, end coordinates and circle-centre shift.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Windows;
using BellaVan;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;

namespace RalveTro
{
    public partial class PlanCommand
    {
        /// <summary>
        /// Point monitor handler that redraws the radius preview around the entity held in _ent;
        /// branches match on exact GetType equality, so an entity of a derived type falls through
        /// every branch and only the closing polylines are added.
        /// </summary>
        static void Editor_AttachArcPointMonitor(object sender, PointMonitorEventArgs e)
        {
            Document doc = ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database acCurDb = HostApplicationServices.WorkingDatabase;
            // Lock is taken for the transient work and released when the handler returns.
            using DocumentLock loc = doc.LockDocument();
            Point3d pkdown = e.Context.ComputedPoint;

            // The clear call and the fresh list come before any early return, so the return for a
            // polyline without DUCKPLAN data exits with the new list still empty.
            ClearTransientGraphics();
            _transientgraphics = new List<Drawable>();
            TransientManager tsmngr = TransientManager.CurrentTransientManager;
            int incr = 128;
            Plane pl = new Plane(0, 0, 1, 0);
            Point2dCollection t1Pts = new Point2dCollection();
            Point2dCollection t2Pts = new Point2dCollection();

            if (_ent.GetType() == typeof(Arc))
            {
                Arc arc = (Arc)_ent;
                Point3d pp = arc.GetClosestPointTo(pkdown, false);
                double dist = pp.DistanceTo(pkdown);
                Point3d c = arc.Center;
                // Rotating the centre a quarter turn about pp and taking the vector to it gives a
                // direction perpendicular to the radius, which is the arc's tangent at pp.
                Vector3d tang = pp.GetVectorTo(c.RotateBy(Math.PI / 2, Vector3d.ZAxis, pp));
                Vector3d vn = tang.GetNormal();
                // Rounds the cursor's distance from the arc strictly up to the next multiple of
                // _ratio: with _ratio 10, a distance of 37 gives R 40 and exactly 40 gives 50, so
                // R exceeds the distance for a positive _ratio.
                double R = (Math.Floor(dist / _ratio) + 1) * _ratio;

                Point3d c1, c2;
                // Offsetting pp by R along both normals gives the centres of two circles of radius
                // R that touch the arc at pp, one on each side; colours 2 and 30 tell them apart.
                tang = vn.RotateBy(Math.PI / 2, Vector3d.ZAxis);
                c1 = pp.Add(tang.MultiplyBy(R));
                tang = vn.RotateBy(-Math.PI / 2, Vector3d.ZAxis);
                c2 = pp.Add(tang.MultiplyBy(R));
                Circle cv1, cv2;
                cv1 = new Circle(new Point3d(c1.X, c1.Y, 0), Vector3d.ZAxis, R);
                cv2 = new Circle(new Point3d(c2.X, c2.Y, 0), Vector3d.ZAxis, R);
                cv1.ColorIndex = 2;
                cv2.ColorIndex = 30;
                _transientgraphics.Add(cv1);
                _transientgraphics.Add(cv2);
                tsmngr.AddTransient(cv1, TransientDrawingMode.Main, incr, new IntegerCollection());
                tsmngr.AddTransient(cv2, TransientDrawingMode.Main, incr, new IntegerCollection());
                // The rounded radius is shown both in the cursor tooltip and in pane.Text.
                e.AppendToolTipText($"R={R:F3}");
                pane.Text = $"R={R:F3}";
            }
            else if (_ent.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Polyline))
            {
                Autodesk.AutoCAD.DatabaseServices.Polyline pline = (Autodesk.AutoCAD.DatabaseServices.Polyline)_ent;
                // Only polylines carrying DUCKPLAN extended data are handled; that data and the
                // polyline's start point in the XY plane rebuild the Clothoid.
                if (pline.GetXDataForApplication("DUCKPLAN") == null)
                    return;

                TypedValue[] tvs;
                tvs = pline.GetXDataForApplication("DUCKPLAN").AsArray();
                Clothoid cl1;
                cl1 = new Clothoid(tvs, pline.StartPoint.Convert2d(new Plane(0, 0, 1, 0)));
                Point3d cntr = new Point3d(pl, cl1.Centar);
                Point3d pp = pline.GetClosestPointTo(pkdown, false);
                // The radius at the nearest point on the polyline is rounded up to a multiple of
                // _ratio, as for arcs, and pp is replaced by the point cl1.GetPointAt returns for
                // that rounded radius.
                double R = cl1.GetRadiusAt(pp);
                R = (Math.Floor(R / _ratio) + 1) * _ratio;
                Point2d p2d = cl1.GetPointAt(R);
                pp = new Point3d(p2d.X, p2d.Y, 0);
                // A second Clothoid is built from the same A, start point Ppk and tangent Tang
                // with arguments 0 and R, and its Centar sets the direction of the circle centre
                // below.
                cl1 = new Clothoid(cl1.A, 0, R, new double[] { cl1.Ppk.X, cl1.Ppk.Y }, new double[] { cl1.Tang.X, cl1.Tang.Y });
                cntr = new Point3d(pl, cl1.Centar);
                Point3d pi = pp;
                // The single circle, colour 1, touches pp and has its centre R away from pp on the
                // side facing that Centar.
                Vector3d tang = pi.GetVectorTo(cntr);
                tang = tang.GetNormal();
                Point3d c1 = pi.Add(tang.MultiplyBy(R));
                Circle cv1;
                cv1 = new Circle(c1, Vector3d.ZAxis, R);
                cv1.ColorIndex = 1;
                _transientgraphics.Add(cv1);
                tsmngr.AddTransient(cv1, TransientDrawingMode.Main, incr, new IntegerCollection());
                e.AppendToolTipText($"R={R:F3}");
                pane.Text = $"R={R:F3}";
            }

            else if (_ent.GetType() == typeof(Line))
            {
                Line ent = (Line)_ent;
                // For a line the normals come from the line's own direction, so the two candidate
                // circles touch the line at the point nearest the cursor; R is rounded the same
                // way as for arcs.
                Point3d pp = ent.GetClosestPointTo(pkdown, false);
                Point3d pt = ent.StartPoint;
                Vector3d tang = pt.GetVectorTo(ent.EndPoint);
                Vector3d vn = tang.GetNormal();
                double dist, R;
                dist = pp.DistanceTo(pkdown);
                R = (Math.Floor(dist / _ratio) + 1) * _ratio;
                Point3d c1, c2;
                tang = vn.RotateBy(Math.PI / 2, Vector3d.ZAxis);
                c1 = pp.Add(tang.MultiplyBy(R));
                tang = vn.RotateBy(-Math.PI / 2, Vector3d.ZAxis);
                c2 = pp.Add(tang.MultiplyBy(R));
                Circle cv1, cv2;
                cv1 = new Circle(new Point3d(c1.X, c1.Y, 0), Vector3d.ZAxis, R);
                cv2 = new Circle(new Point3d(c2.X, c2.Y, 0), Vector3d.ZAxis, R);
                cv1.ColorIndex = 2;
                cv2.ColorIndex = 30;
                _transientgraphics.Add(cv1);
                _transientgraphics.Add(cv2);
                tsmngr.AddTransient(cv1, TransientDrawingMode.Main, incr, new IntegerCollection());
                tsmngr.AddTransient(cv2, TransientDrawingMode.Main, incr, new IntegerCollection());
                e.AppendToolTipText($"R={R:F3}");
                pane.Text = $"R={R:F3}";
            }
            if (t1Pts.Count > 2500)
                return;

            // Two polylines in colours 1 and 4 take the points of t1Pts and t2Pts in order and are
            // shown as transients with the same mode and value as the circles.
            Autodesk.AutoCAD.DatabaseServices.Polyline pl1;
            pl1 = new Autodesk.AutoCAD.DatabaseServices.Polyline();
            Autodesk.AutoCAD.DatabaseServices.Polyline pl2;
            pl2 = new Autodesk.AutoCAD.DatabaseServices.Polyline();
            pl1.ColorIndex = 1;
            pl2.ColorIndex = 4;
            for (int i = 0; i < t1Pts.Count; i++)
            {
                pl1.AddVertexAt(i, t1Pts[i], 0, 0, 0);
            }

            for (int i1 = 0; i1 < t2Pts.Count; i1++)
            {
                pl2.AddVertexAt(i1, t2Pts[i1], 0, 0, 0);
            }
            _transientgraphics.Add(pl1);
            _transientgraphics.Add(pl2);
            tsmngr.AddTransient(pl1, TransientDrawingMode.Main, incr, new IntegerCollection());
            tsmngr.AddTransient(pl2, TransientDrawingMode.Main, incr, new IntegerCollection());
        }

        /// <summary>
        /// After a licence check, collects two Line tangents, a radius and two clothoid parameters
        /// and calls ConstructARA; cancelling a tangent or radius prompt ends the command with no
        /// drawing changes.
        /// </summary>
        [CommandMethod("SCS", CommandFlags.Modal)]
        public static void ProstaPutnaKrivina()
        {
            if (!LicenseManager.Instance.TestValid())
            {
                return;
            }
            Document doc = ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database acCurDb = HostApplicationServices.WorkingDatabase;
            PromptEntityOptions peo = new PromptEntityOptions("\nSelect first tangent:");
            peo.SetRejectMessage("\n LINE entity not selected!");
            // Exact matching accepts only Line entities; anything else shows the rejection message
            // and the prompt repeats.
            peo.AddAllowedClass(typeof(Line), true);
            peo.AllowNone = false;
            PromptEntityResult per = ed.GetEntity(peo);
            if (per.Status != PromptStatus.OK)
                return;
            Point3d pkdown, pkup;

            Autodesk.AutoCAD.DatabaseServices.Entity entl1, entl2;
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // Both lines are opened read-only in one transaction that stays open until
                // ConstructARA has run.
                entl1 = (Autodesk.AutoCAD.DatabaseServices.Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                pkdown = per.PickedPoint;
                peo.Message = "\nSelect second tangent:";
                per = ed.GetEntity(peo);
                if (per.Status != PromptStatus.OK)
                    return;

                entl2 = (Autodesk.AutoCAD.DatabaseServices.Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                pkup = per.PickedPoint;
                Line l1 = (Line)entl1;
                Line l2 = (Line)entl2;
                // Picks are projected onto the lines extended without limit, so a pick past a
                // segment's end still lands on its line; these points fix the direction each
                // tangent runs from the intersection.
                pkdown = l1.GetClosestPointTo(pkdown, true);
                pkup = l2.GetClosestPointTo(pkup, true);
                LinearEntity3d le3 = new Line3d(l1.StartPoint, l1.EndPoint);
                Point3d pi;
                // Line3d is unbounded, so the lines meet even when the drawn segments do not; when
                // IntersectWith returns null the alert below is shown instead.
                Point3d[] pis = le3.IntersectWith(new Line3d(l2.StartPoint, l2.EndPoint));
                if (pis != null)
                {
                    pi = pis[0];
                    Vector3d tang = pi.GetVectorTo(pkup);
                    // delta is the deflection angle between the incoming direction pkdown→PI and
                    // the outgoing direction PI→pkup, between 0 and pi radians; a straight
                    // continuation gives 0 and a right-angle turn gives pi/2.
                    double delta = pkdown.GetVectorTo(pi).GetAngleTo(tang);
                    PromptDoubleOptions pdo;
                    pdo = new PromptDoubleOptions("\nRadius");
                    pdo.AllowNegative = false;
                    pdo.AllowNone = false;
                    pdo.AllowZero = false;
                    PromptDoubleResult pdr = ed.GetDouble(pdo);
                    if (pdr.Status != PromptStatus.OK)
                        return;
                    double R = pdr.Value;
                    // The suggested A range is R/3 to R; for R 300 it prints 100.000-300.000.
                    ed.WriteMessage("\nRadius={0:f3}\nRecommended A value: {1:f3}-{2:f3}",
                        R, R / 3, R);
                    double p1, p2;
                    // The Length keyword lets the user give a spiral length instead of A; since A
                    // squared equals L times R, L1 60 with R 300 gives A1 = sqrt(18000), about
                    // 134.164. Zero is accepted for A from here on.
                    pdo.Keywords.Add("Length");
                    pdo.AllowZero = true;
                    pdo.Message = "\nClothoid parameter A1";
                    PromptDoubleResult pdr1 = ed.GetDouble(pdo);
                    if (pdr1.Status == PromptStatus.Keyword)
                    {
                        PromptDoubleResult pdro = ed.GetDouble(new PromptDoubleOptions("\nClothoid length L1"));
                        p1 = Math.Sqrt(pdro.Value * R);
                    }
                    else
                    {
                        p1 = pdr1.Value;
                    }
                    // A2 defaults to A1 and, for this prompt only, may be negative; the Length
                    // keyword stays registered, so the length route works here too.
                    pdo.DefaultValue = p1;
                    pdo.Message = "\nClothoid parameter A2";
                    pdo.AllowNegative = true;
                    PromptDoubleResult pdr2 = ed.GetDouble(pdo);
                    if (pdr2.Status == PromptStatus.Keyword)
                    {
                        PromptDoubleResult pdro = ed.GetDouble(new PromptDoubleOptions("\nClothoid length L2"));
                        p2 = Math.Sqrt(pdro.Value * R);
                    }
                    else if (pdr2.Value < 0)
                    {
                        // A negative A2 sets both parameters to -1, and ConstructARA receives them
                        // as such.
                        p2 = p1 = -1;
                    }
                    else
                    {
                        p2 = pdr2.Value;
                    }
                    // The document is locked only around ConstructARA, the step that edits the
                    // drawing; the last argument is passed as true.
                    DocumentLock loc = doc.LockDocument();
                    ConstructARA(p1, R, p2, delta, pi, pkdown, pkup, l1, l2, true);
                    loc.Dispose();
                }
                else
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("No intersection point for selected tangents!\nExiting...!");
                }
                // The tangents stay open for ConstructARA, which trims them in nested
                // transactions whose changes this Commit keeps.
                tr.Commit();
            }
        }

        static void CalculateClothidParams(double a, double rad, double rad0, out double l, out double X,
            out double Y, out double Xm, out double Ym,
            out double tau, out double dR)
        {
            // Spiral length l = A²/R and end tangent angle tau = l/(2R) in radians: A 100 and R
            // 200 give l 50 and tau 0.125.
            l = a * a / rad;
            tau = l / (2 * rad);
            // X and Y are ten-term alternating series in tau for the spiral end point along and
            // across the start tangent; each divisor is an odd number times Faktoriel of that
            // term's power. For A 100, R 200 they give X ≈ 49.922 and Y ≈ 2.081.
            X = a * Math.Sqrt(2 * tau) * (1 - Math.Pow(tau, 2) / (5 * Faktoriel(2)) + Math.Pow(tau, 4) / (9 * Faktoriel(4))
                                          - Math.Pow(tau, 6) / (13 * Faktoriel(6)) + Math.Pow(tau, 8) / (17 * Faktoriel(8))
                                          - Math.Pow(tau, 10) / (21 * Faktoriel(10)) + Math.Pow(tau, 12) / (25 * Faktoriel(12))
                                          - Math.Pow(tau, 14) / (29 * Faktoriel(14)) + Math.Pow(tau, 16) / (33 * Faktoriel(16))
                                          - Math.Pow(tau, 18) / (37 * Faktoriel(18)));
            Y = a * Math.Sqrt(2 * tau) * (tau / 3 - Math.Pow(tau, 3) / (7 * Faktoriel(3)) + Math.Pow(tau, 5) / (11 * Faktoriel(5))
                                          - Math.Pow(tau, 7) / (15 * Faktoriel(7)) + Math.Pow(tau, 9) / (19 * Faktoriel(9))
                                          - Math.Pow(tau, 11) / (23 * Faktoriel(11)) + Math.Pow(tau, 13) / (27 * Faktoriel(13))
                                          - Math.Pow(tau, 15) / (31 * Faktoriel(15)) + Math.Pow(tau, 17) / (35 * Faktoriel(17))
                                          - Math.Pow(tau, 19) / (39 * Faktoriel(19)));
            // Xm and Ym locate the circle centre from the spiral start, and dR = Ym - R is the
            // circle's shift off the tangent; the example gives Xm ≈ 24.987, Ym ≈ 200.521 and dR ≈
            // 0.521.
            Xm = X - rad * Math.Sin(tau);
            Ym = Y + rad * Math.Cos(tau);
            dR = Ym - rad;
        }
    }
}
