/*
 * Previews and builds curves attached to a picked Line, Arc or Polyline carrying DUCKPLAN xdata.
 * Editor_AttachClothoidPointMonitor runs on each cursor move: it clears the old transients,
 * derives a clothoid parameter A from the cursor's distance to the element, and draws two
 * candidate spirals (plus end circles for lines and polylines) with A and R in the tooltip and
 * status pane. AttachArc stores a clone of the element in _ent and the entered step in _ratio,
 * then takes a point and a side point and appends the shorter arc of one tangent circle to the
 * current space.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.GraphicsInterface;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace RalveTro
{
    public partial class PlanCommand
    {
        private static void Editor_AttachClothoidPointMonitor(object sender, PointMonitorEventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;

            using (DocumentLock docLock = doc.LockDocument())
            {

            // ComputedPoint is the cursor position after object snaps and ortho, so previews
            // follow the point the prompt would return.
            Point3d pickPoint = e.Context.ComputedPoint;

            // Each cursor move throws away the previous preview and starts a fresh list, so only
            // the drawables added below stay on screen.
            ClearTransientGraphics();

            _transientgraphics = new List<Drawable>();
            TransientManager tsm = TransientManager.CurrentTransientManager;
            // Every transient below uses style 128 and DirectShortTerm mode with an empty viewport
            // collection, which draws it in all viewports.
            int style = 128;

            Plane plane = new Plane(0, 0, 1, 0);

            Point2dCollection pc = new Point2dCollection();
            Point2dCollection pc1 = new Point2dCollection();

            // The branches test the exact runtime type, so a subclass of Arc, Polyline or Line
            // matches none of them, and pc and pc1 stay empty.
            if (_ent.GetType() == typeof(Arc))
            {
                Arc arc = (Arc)_ent;

                Point3d fp = arc.GetClosestPointTo(pickPoint, false);
                double L = fp.DistanceTo(pickPoint);
                // The clothoid parameter is rounded up as ATTACHCLOTHOID rounds it, so the preview
                // shows the spiral the pick will draw. For a distance of 12: 10*12/5 = 24, floor 24,
                // (24+1)*5 = 125. An exact multiple still moves up one step.
                double A = (Math.Floor(10 * L / 5) + 1) * 5;
                // Rotating the arc center a quarter turn about the foot point gives a point along
                // the arc's tangent at fp; its angle is the base direction of both spirals.
                Point3d c = arc.Center.RotateBy(Math.PI / 2, Vector3d.ZAxis, fp);
                double Rk = arc.Radius;

                // No preview is drawn when A²/(2·Rk²) exceeds 3. For A = 125 and Rk = 20:
                // 15625/800 ≈ 19.5, so it returns here.
                if ((A * A) / (2 * Rk * Rk) > 3)
                    return;

                // Add-and-subtract swap of RAD and Rk when RAD is smaller, so RAD ends up the
                // larger radius and Rk the smaller. With RAD = 10, Rk = 20: Rk = 30, RAD = 20, Rk
                // = 10. The swap writes back to RAD itself, not a local copy, so later calls see
                // the swapped value.
                if (RAD != 0 && RAD < Rk)
                {
                    Rk = RAD + Rk;
                    RAD = Rk - RAD;
                    Rk = Rk - RAD;
                }

                // The out values give the spiral's offsets from the foot point (dx, dy) and its
                // angle correction Xs; the two spirals below are placed with them.
                CalculateClothidParams(A, Rk, RAD, out double Rk1, out double dx, out double dy, out double L1, out double Ls1, out double Xs, out double Ys);

                // First spiral: the tangent angle is turned back by Xs and the start point is
                // shifted back by dx and sideways by dy, so the spiral with parameter -A meets the
                // arc at fp.
                double angleclothoid = BellaVan.CsUtil.angle(c, fp) - Xs;
                Point2d p = BellaVan.CsUtil.polar(fp, angleclothoid + Math.PI, dx);
                p = BellaVan.CsUtil.polar(p, angleclothoid - Math.PI / 2, dy);

                angleclothoid = BellaVan.CsUtil.NormalizeAngle(angleclothoid);
                Clothoid clothoid = new Clothoid(-1.0 * A, RAD, Rk, new Point2d(p.X, p.Y), new Vector2d(Math.Cos(angleclothoid), Math.Sin(angleclothoid)));
                pc = clothoid.Draw(false);

                // Second spiral mirrors the first: the direction is reversed (fp toward c), Xs is
                // added and the sideways shift is the other way, with parameter +A.
                angleclothoid = BellaVan.CsUtil.angle(fp, c) + Xs;
                Point2d p1 = BellaVan.CsUtil.polar(fp, angleclothoid + Math.PI, dx);
                p1 = BellaVan.CsUtil.polar(p1, angleclothoid + Math.PI / 2, dy);

                angleclothoid = BellaVan.CsUtil.NormalizeAngle(angleclothoid);
                Clothoid clothoid1 = new Clothoid(A, RAD, Rk, new Point2d(p1.X, p1.Y), new Vector2d(Math.Cos(angleclothoid), Math.Sin(angleclothoid)));
                pc1 = clothoid1.Draw(false);

                // Rk is shown after the swap above, so the smaller of the two radii is reported.
                e.AppendToolTipText(string.Format("A={0:F3} R={1:F3}", A, Rk));
                pane.Text = string.Format("A={0:F3} R={1:F3}", A, Rk);
            }
            else if (_ent.GetType() == typeof(Polyline))
            {
                Polyline clothoid3 = (Polyline)_ent;

                // Only polylines carrying DUCKPLAN xdata are treated as clothoids; others give no
                // preview at all.
                if (clothoid3.GetXDataForApplication("DUCKPLAN") == null)
                    return;

                Clothoid c = new Clothoid(clothoid3.GetXDataForApplication("DUCKPLAN").AsArray(), clothoid3.StartPoint.Convert2d(new Plane(0, 0, 1, 0)));
                Point3d ct = new Point3d(plane, c.Centar);
                Point3d sp = clothoid3.StartPoint;

                // Here A comes from the distance to the polyline's start point, not to its closest
                // point, and the circle radius equals A.
                double l = sp.DistanceTo(pickPoint);
                double A = (Math.Floor(10 * l / 5) + 1) * 5;
                double radius = A;
                // Both spirals start at the clothoid's start point heading opposite to its stored
                // tangent, one with +A and one with -A, so they turn to opposite sides.
                Clothoid c1 = new Clothoid(c.A, 0, radius, new Point2d(sp.X, sp.Y), c.Tang.Negate());
                pc = c1.Draw(false);
                Clothoid c2 = new Clothoid(-1.0 * c.A, 0, radius, new Point2d(sp.X, sp.Y), c.Tang.Negate());
                pc1 = c2.Draw(false);

                Point2d ppk1 = c1.Center;
                Point2d ppk2 = c2.Center;

                // Yellow (2) and orange (30) circles mark the end radius of each spiral at its
                // center point.
                Circle circ = new Circle(new Point3d(ppk1.X, ppk1.Y, 0), Vector3d.ZAxis, radius);
                Circle circ1 = new Circle(new Point3d(ppk2.X, ppk2.Y, 0), Vector3d.ZAxis, radius);
                circ.ColorIndex = 2;
                circ1.ColorIndex = 30;

                _transientgraphics.Add(circ);
                _transientgraphics.Add(circ1);
                tsm.AddTransient(circ, TransientDrawingMode.DirectShortTerm, style, new IntegerCollection());
                tsm.AddTransient(circ1, TransientDrawingMode.DirectShortTerm, style, new IntegerCollection());

                e.AppendToolTipText(string.Format("A={0:F3} R={1:F3}", A, radius));
                pane.Text = string.Format("A={0:F3} R={1:F3}", A, radius);
            }
            else if (_ent.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line))
            {
                Autodesk.AutoCAD.DatabaseServices.Line L = (Autodesk.AutoCAD.DatabaseServices.Line)_ent;
                Point3dCollection pcol = new Point3dCollection();

                Point3d fp = L.GetClosestPointTo(pickPoint, false);
                double l = fp.DistanceTo(pickPoint);
                // For a distance of 3: 10*3/5 = 6, floor 6, (6+1)*5 = 35.
                double A = (Math.Floor(10 * l / 5) + 1) * 5;
                // _ratio is the A/R ratio entered in ATTACHCLOTHOID.
                double radius = A / _ratio;

                // The sign of A follows the side of the line the cursor is on, and flips for the
                // curve running toward the end, so both curves bend toward the cursor. They start
                // at the foot point and run in opposite directions along the line.
                double distanceClothoid = BellaVan.CsUtil.LevoDesno(L.StartPoint, L.EndPoint, pickPoint) < 0 ? A : -1.0 * A;
                // The first curve heads toward the line's start and the second toward its end,
                // both from the foot point fp.
                Clothoid clothoid = new Clothoid(distanceClothoid, 0, radius, new Point2d(fp.X, fp.Y), BellaVan.CsUtil.Point2D(L.EndPoint.GetVectorTo(L.StartPoint)));
                pc = clothoid.Draw(false);
                Clothoid clothoid1 = new Clothoid(-1.0 * distanceClothoid, 0, radius, new Point2d(fp.X, fp.Y), BellaVan.CsUtil.Point2D(L.StartPoint.GetVectorTo(L.EndPoint)));
                pc1 = clothoid1.Draw(false);

                // The curve centers are where the end circles are drawn, yellow for the one toward
                // the start and orange for the one toward the end.
                Point2d cp = clothoid.Center;
                Point2d cp1 = clothoid1.Center;

                Circle circ = new Circle(new Point3d(cp.X, cp.Y, 0), Vector3d.ZAxis, radius);
                Circle circ1 = new Circle(new Point3d(cp1.X, cp1.Y, 0), Vector3d.ZAxis, radius);
                circ.ColorIndex = 2;
                circ1.ColorIndex = 30;

                _transientgraphics.Add(circ);
                _transientgraphics.Add(circ1);
                tsm.AddTransient(circ, TransientDrawingMode.DirectShortTerm, style, new IntegerCollection());
                tsm.AddTransient(circ1, TransientDrawingMode.DirectShortTerm, style, new IntegerCollection());

                e.AppendToolTipText(string.Format("A={0:F3} R={1:F3}", A, radius));
                pane.Text = string.Format("A={0:F3} R={1:F3}", A, radius);
            }

            // Too many points skip the polylines; circles already added in the line or polyline
            // branch stay on screen.
            if (pc.Count > 2500)
                return;

            Autodesk.AutoCAD.DatabaseServices.Polyline pl = new Autodesk.AutoCAD.DatabaseServices.Polyline();
            Autodesk.AutoCAD.DatabaseServices.Polyline pl1 = new Autodesk.AutoCAD.DatabaseServices.Polyline();
            // Red (1) is the first candidate curve, cyan (4) the second.
            pl.ColorIndex = 1;
            pl1.ColorIndex = 4;

            for (int i = 0; i < pc.Count; i++)
            {
                pl.AddVertexAt(i, pc[i], 0, 0, 0);
            }

            for (int i = 0; i < pc1.Count; i++)
            {
                pl1.AddVertexAt(i, pc1[i], 0, 0, 0);
            }

            _transientgraphics.Add(pl);
            _transientgraphics.Add(pl1);
            tsm.AddTransient(pl, TransientDrawingMode.DirectShortTerm, style, new IntegerCollection());
            tsm.AddTransient(pl1, TransientDrawingMode.DirectShortTerm, style, new IntegerCollection());
            }
        }

        /// <summary>
        /// Command flow: select element, enter the radius step, pick a point with the preview
        /// running, pick a side point, then append one arc.
        /// </summary>
        [CommandMethod("ATTACHARC", CommandFlags.Modal)]
        public static void AttachArc()
        {
            // An invalid license ends the command silently, before any prompt.
            if (!BellaVan.LicenseManager.Instance.TestValid())
                return;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;

            AddRegAppTableRecord("DUCKPLAN");

            PromptEntityOptions peo = new PromptEntityOptions("\nSelect alignment element (LINE, ARC or CLOTHOID)");
            peo.SetRejectMessage("\nLINE, ARC or POLYLINE entity not selected!");
            peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Line), true);
            peo.AddAllowedClass(typeof(Arc), true);
            peo.AddAllowedClass(typeof(Polyline), true);
            peo.AllowNone = false;

            PromptEntityResult solEnt = ed.GetEntity(peo);

            if (solEnt.Status != PromptStatus.OK)
                return;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // A clone is kept rather than the opened object, so _ent can still be read by the
                // point monitor after the transaction ends.
                _ent = (Entity)((Entity)tr.GetObject(solEnt.ObjectId, OpenMode.ForRead)).Clone();
                tr.Dispose();
            }

            PromptDoubleOptions pr = new PromptDoubleOptions("\nRadius step:");
            pr.DefaultValue = 5;
            pr.UseDefaultValue = true;

            PromptDoubleResult pdrl = ed.GetDouble(pr);
            if (pdrl.Status != PromptStatus.OK)
                return;

            double rstep = pdrl.Value;
            // The step is stored in _ratio, which both the monitor and the radius rounding below
            // read.
            _ratio = rstep;

            PromptPointOptions ppro = new PromptPointOptions("\nPick point");
            // The pane and handler exist only while this prompt runs; both are removed right after
            // GetPoint returns, whatever its status.
            Application.StatusBar.Panes.Add(pane);
            doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_AttachArcPointMonitor);

            PromptPointResult pdr = doc.Editor.GetPoint(ppro);
            doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_AttachArcPointMonitor);
            Application.StatusBar.Panes.Remove(pane);

            // On cancel the preview is cleared before leaving, since no later step would clear it.
            if (pdr.Status != PromptStatus.OK)
            {
                ClearTransientGraphics();
                return;
            }

            Point3d pickPoint = pdr.Value;

            ClearTransientGraphics();

            Plane plane = new Plane(0, 0, 1, 0);
            Circle circ = new Circle();
            Circle circ1 = new Circle();
            Autodesk.AutoCAD.DatabaseServices.Polyline polCurve = new Autodesk.AutoCAD.DatabaseServices.Polyline();
            Arc arcCurve = new Arc();
            Point2dCollection pc = new Point2dCollection();
            Point2dCollection pc1 = new Point2dCollection();
            ResultBuffer rb = new ResultBuffer();
            ResultBuffer rb1 = new ResultBuffer();
            Point3d p3dp = Point3d.Origin;
            Point3d p3ds = Point3d.Origin;
            Point3d cp = Point3d.Origin;

            if (_ent.GetType() == typeof(Arc))
            {
                arcCurve = (Arc)_ent;
                p3dp = arcCurve.GetClosestPointTo(pickPoint, false);

                double l = p3dp.DistanceTo(pickPoint);
                double A = (Math.Floor(6 * l / 5) + 1) * 5;
                Point3d c = arcCurve.Center;
                // As in the monitor, rotating the center about the foot point gives a tangent
                // direction n at p3dp; turning n by ±90° points along the radius line, so both
                // circles touch the arc at p3dp from opposite sides.
                Vector3d w = p3dp.GetVectorTo(c.RotateBy(Math.PI / 2, Vector3d.ZAxis, p3dp));
                Vector3d n = w.GetNormal();
                double r = arcCurve.Radius;
                // The radius is the distance rounded up to the next step. With l = 12 and _ratio =
                // 5: 12/5 = 2.4, floor 2, (2+1)*5 = 15. An exact multiple still moves up one step:
                // l = 10 gives 15.
                double radius = (Math.Floor(l / _ratio) + 1) * _ratio;

                w = n.RotateBy(Math.PI / 2, Vector3d.ZAxis);
                Point3d c1 = p3dp.Add(w.MultiplyBy(radius));
                w = n.RotateBy(-Math.PI / 2, Vector3d.ZAxis);
                Point3d c2 = p3dp.Add(w.MultiplyBy(radius));

                circ = new Circle(new Point3d(c1.X, c1.Y, 0), Vector3d.ZAxis, radius);
                circ1 = new Circle(new Point3d(c2.X, c2.Y, 0), Vector3d.ZAxis, radius);
            }
            else if (_ent.GetType() == typeof(Polyline))
            {
                Polyline clothoid = (Polyline)_ent;

                if (clothoid.GetXDataForApplication("DUCKPLAN") == null)
                    return;

                Clothoid c = new Clothoid(clothoid.GetXDataForApplication("DUCKPLAN").AsArray(), clothoid.StartPoint.Convert2d(new Plane(0, 0, 1, 0)));
                Point3d ct = new Point3d(plane, c.Centar);
                p3dp = clothoid.GetClosestPointTo(pickPoint, false);

                // The clothoid's radius at the picked point is rounded up to the next step, and
                // the point at that radius replaces the pick as the tangent point.
                double radiusclothoid = c.GetRadiusAt(p3dp);

                radiusclothoid = (Math.Floor(radiusclothoid / _ratio) + 1) * _ratio;

                Point2d po2d = c.GetPointAt(radiusclothoid);

                p3dp = new Point3d(po2d.X, po2d.Y, 0);

                // A clothoid with the same A, start and tangent but ending at the rounded radius
                // supplies the center ct used to place the circle.
                c = new Clothoid(c.A, 0, radiusclothoid, new double[] { c.Ppk.X, c.Ppk.Y }, new double[] { c.Tang.X, c.Tang.Y });
                ct = new Point3d(plane, c.Centar);
                p3ds = p3dp;
                Vector3d w1 = p3ds.GetVectorTo(ct);
                w1 = w1.GetNormal();

                // The circle center lies radiusclothoid from the tangent point toward ct, on the
                // side the clothoid bends to.
                Point3d ctr = p3ds.Add(w1.MultiplyBy(radiusclothoid));

                circ = new Circle(ctr, Vector3d.ZAxis, radiusclothoid);
                // Both candidates are the same circle, so the side pick below cannot switch to
                // another one.
                circ1 = circ;
            }
            else if (_ent.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line))
            {
                Autodesk.AutoCAD.DatabaseServices.Line l = (Autodesk.AutoCAD.DatabaseServices.Line)_ent;
                Point3dCollection pc2 = new Point3dCollection();
                p3dp = l.GetClosestPointTo(pickPoint, false);

                Point3d P1 = l.StartPoint;
                // n is the line direction; turning it by ±90° gives the two normals, so the
                // circles touch the line at the foot point from either side.
                Vector3d w = P1.GetVectorTo(l.EndPoint);
                Vector3d n = w.GetNormal();

                double L1 = p3dp.DistanceTo(pickPoint);

                double radius = (Math.Floor(L1 / _ratio) + 1) * _ratio;

                w = n.RotateBy(Math.PI / 2, Vector3d.ZAxis);
                Point3d c1 = p3dp.Add(w.MultiplyBy(radius));
                w = n.RotateBy(-Math.PI / 2, Vector3d.ZAxis);
                Point3d c2 = p3dp.Add(w.MultiplyBy(radius));

                circ = new Circle(new Point3d(c1.X, c1.Y, 0), Vector3d.ZAxis, radius);
                circ1 = new Circle(new Point3d(c2.X, c2.Y, 0), Vector3d.ZAxis, radius);
            }

            PromptPointOptions ppro1 = new PromptPointOptions("\nPick side-length");
            // The rubber band runs from the tangent point, so the user sees the arc length being
            // chosen.
            ppro1.BasePoint = p3dp;
            ppro1.UseBasePoint = true;
            pdr = doc.Editor.GetPoint(ppro1);

            if (pdr.Status != PromptStatus.OK)
            {
                ClearTransientGraphics();
                return;
            }

            Point3d ep = pdr.Value;

            // The candidate whose center is nearer the second pick is kept, which picks the side
            // of the element the arc lies on.
            if (BellaVan.CsUtil.Distance2d(ep, circ1.Center) < BellaVan.CsUtil.Distance2d(ep, circ.Center))
            {
                circ = circ1;
            }

            // Both angles are measured from the circle center in the XY plane, one to the tangent
            // point and one to the side pick; the arc ends on the ray toward ep, not necessarily
            // at ep.
            Vector3d w2 = circ.Center.GetVectorTo(p3dp);
            double angle1 = w2.AngleOnPlane(plane);
            w2 = circ.Center.GetVectorTo(ep);
            double angle2 = w2.AngleOnPlane(plane);

            // AutoCAD arcs run counterclockwise from start to end angle, so a1 and a2 are the two
            // complementary arcs. With angle1 = 0 and angle2 = π/2, a1 spans 90° and a2 270°, so
            // a1 is kept.
            Arc a1 = new Arc(circ.Center, circ.Radius, angle1, angle2);
            Arc a2 = new Arc(circ.Center, circ.Radius, angle2, angle1);

            if (a2.Length < a1.Length)
                arcCurve = a2;
            else
                arcCurve = a1;

            // The document is locked for the write, and the lock is released after the transaction
            // commits.
            DocumentLock user = doc.LockDocument();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord curSpace = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                curSpace.AppendEntity(arcCurve);
                tr.AddNewlyCreatedDBObject(arcCurve, true);
                tr.Commit();
            }
            user.Dispose();
        }
    }
}
