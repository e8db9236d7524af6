/*
 * Builds a spiral–arc–spiral curve (clothoid, circular arc, clothoid) between two tangent lines in
 * AutoCAD. The FREESCS command reads the two lines and finds the vertex where they meet and the
 * deflection angle between them. It then asks for a radius step and an A/R ratio and keeps all of
 * these in static fields shared with ed_PointMonitorFreeSCS. While the cursor moves, that monitor
 * turns its distance from the vertex into a radius, stores RAD, A1 and A2, and draws a transient
 * preview. When a point is picked, ConstructARA takes those last stored values, adds the clothoids
 * and arc to the current space and can trim the tangents.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using BellaVan;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Windows;
namespace RalveTro
{
    public partial class PlanCommand
    {
        /// <summary>
        /// Computes the curve from the clothoid parameters a1 and a2, radius rad and deflection
        /// gama, appends it to the active document's current space, and returns the two points on
        /// the tangents where the curve starts. It returns null after an alert when the spirals
        /// leave no room for an arc.
        /// </summary>
        public static Point3d[] ConstructARA(
            double a1, double rad, double a2, double gama, 
            Point3d teme, Point3d p1, Point3d p2, Line tangenta1, Line tangenta2,
            bool askForTrim = true
            )
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor ed = acDoc.Editor;
            Point3d PRECKA = Point3d.Origin;
            Point3d PNASTAV = Point3d.Origin;

            // An a1 of -1 asks for defaults: both parameters become rad·sqrt(gama), ignoring the
            // passed a2. For example, rad 100 and gama 0.5 give A = 70.71 on each side.
            if (a1 == -1)
                a1 = a2 = Math.Sqrt(gama * rad * rad);

            double x0, n, ksi, psi, tg, t, dk,
                    x0_1, n_1, ksi_1, psi_1, tg_1, t_1, dk_1;
            double Dgama, xc;
            // Each call fills the same seven outputs for one spiral. The t values are subtracted
            // from gama below, while psi, tg and dk place the start points and the arc centre.
            CalculateClothidParams(a1, rad, 0, out x0, out n, out ksi, out psi, out tg, out t, out dk);
            CalculateClothidParams(a2, rad, 0, out x0_1, out n_1, out ksi_1, out psi_1, out tg_1, out t_1, out dk_1);
            // Dgama is what is left of gama after both t values. Zero is accepted here; a negative
            // value shows the alert and returns null.
            Dgama = gama - (t + t_1);
            if (Dgama >= 0)
            {
                // xc = rad·tan(gama/2) is the base distance from the vertex along each tangent.
                // For example, rad 100 with gama π/2 gives 100. The psi and dk terms are added to
                // it below.
                xc = rad * Math.Tan(gama * .5);
                Point2d O = CsUtil.polar(CsUtil.Point2D(teme), CsUtil.angle(teme, p1), xc);
                // The first assignment is overwritten: O is measured from teme toward p1 by xc
                // plus psi and two terms from the other spiral's dk_1 and this spiral's dk,
                // divided by sin and tan of π−gama.
                O = CsUtil.polar(teme, CsUtil.angle(teme, p1), xc + psi + dk_1 / Math.Sin(Math.PI - gama) + dk / Math.Tan(Math.PI - gama));

                Point2d O1 = CsUtil.polar(CsUtil.Point2D(teme), CsUtil.angle(teme, p1), xc);
                // O1 is built the same way toward p2, with psi_1 and the two dk values trading
                // places.
                O1 = CsUtil.polar(teme, CsUtil.angle(teme, p2), xc + psi_1 + dk / Math.Sin(Math.PI - gama) + dk_1 / Math.Tan(Math.PI - gama));
                // OO is the midpoint of O and O1. LevoDesno of a start point, the vertex and OO
                // multiplies a1 and a2, so the parameter passed to Clothoid carries the side the
                // curve turns to.
                Point2d OO = CsUtil.polar(O, CsUtil.angle(O, O1), 0.5 * CsUtil.distance(O, O1));
                a1 = CsUtil.LevoDesno(O, CsUtil.Point2D(teme), OO) * a1;
                a2 = CsUtil.LevoDesno(O1, CsUtil.Point2D(teme), OO) * a2;
                // The arc centre S lies psi from O toward the vertex and then tg at a right angle.
                // The side of that right angle is again set by LevoDesno.
                Point2d S = CsUtil.polar(O, CsUtil.angle(O, CsUtil.Point2D(teme)), psi);
                S = CsUtil.polar(S, CsUtil.angle(O, CsUtil.Point2D(teme)) + (-1) * CsUtil.LevoDesno(O, CsUtil.Point2D(teme), OO) * 0.5 * Math.PI, tg);

                Point2d T_O = O;
                Point2d T_O1 = O1;
                ObjectId _clooid = ObjectId.Null;
                ObjectId _clooid1 = ObjectId.Null;
                ObjectId _arcoId = ObjectId.Null;
                // A zero parameter (A/R ratio 0) creates no spiral and leaves T_O at O.
                if (a1 != 0)
                {
                    // Draw(true) returns the spiral's points, and its object id is read from
                    // _cloOId afterwards. The last point is where the spiral hands over to the
                    // arc.
                    Clothoid clo = new Clothoid(a1, 0, rad, O, O.GetVectorTo(CsUtil.Point2D(teme)));
                    Point2dCollection co = clo.Draw(true);
                    T_O = co.ToArray()[co.Count - 1];
                    _clooid = clo._cloOId;
                }

                if (a2 != 0)
                {
                    Clothoid clo1 = new Clothoid(a2, 0, rad, O1, O1.GetVectorTo(CsUtil.Point2D(teme)));
                    Point2dCollection co1 = clo1.Draw(true);
                    T_O1 = co1.ToArray()[co1.Count - 1];
                    _clooid1 = clo1._cloOId;
                }
                // An AutoCAD arc runs counterclockwise from its start angle to its end angle, so
                // the two spiral ends are swapped when the curve turns the other way.
                if (CsUtil.LevoDesno(O1, CsUtil.Point2D(teme), OO) > 0) { Point2d tmpp = T_O; T_O = T_O1; T_O1 = tmpp; }
                // S is placed on horplane as the arc centre. The Circle only supplies the
                // circumference for the check below and is never added to the drawing.
                Arc ac = new Arc(new Point3d(horplane, S), rad, CsUtil.angle(S, T_O1), CsUtil.angle(S, T_O));
                Circle circ = new Circle(new Point3d(horplane, S), Vector3d.ZAxis, rad);
                // An arc within 0.0001 of zero length or of the full circle is not appended, and
                // _arcoId stays null.
                if (ac.Length > 0.0001 && ac.Length < circ.Circumference - 0.0001)
                {
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        BlockTableRecord acBlkTblRec = (BlockTableRecord)acTrans.GetObject(acCurDb.CurrentSpaceId, OpenMode.ForWrite);
                        _arcoId = acBlkTblRec.AppendEntity(ac);
                        acTrans.AddNewlyCreatedDBObject(ac, true);
                        acTrans.Commit();
                    }
                }
                // Ids are collected in drawing order, first spiral, arc, second spiral, skipping
                // any that were not created.
                if (_clooid != ObjectId.Null) _objIdCollection.Add(_clooid);
                if (_arcoId != ObjectId.Null) _objIdCollection.Add(_arcoId);
                if (_clooid1 != ObjectId.Null) _objIdCollection.Add(_clooid1);
                if (askForTrim)
                {
                    PromptKeywordOptions pk = new PromptKeywordOptions("\nTrim tangents?");
                    pk.Keywords.Add("Yes"); pk.Keywords.Add("No"); pk.Keywords.Default = "Yes";
                    PromptResult pKeyRes = ed.GetKeywords(pk);
                    if (pKeyRes.StringResult == "Yes")
                    {
                        // On each tangent, the endpoint nearer the vertex moves to that tangent's
                        // curve start (O on the first line, O1 on the second), and the far end
                        // stays. Each edit uses its own transaction.
                        if (CsUtil.distance(tangenta1.StartPoint, teme) < CsUtil.distance(tangenta1.EndPoint, teme))
                        {
                            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                            {
                                Entity ent = (Entity)acTrans.GetObject(tangenta1.ObjectId, OpenMode.ForWrite);
                                Line line = (Line)ent;
                                line.StartPoint = CsUtil.pt3d(O);
                                acTrans.Commit();
                            }
                        }
                        else
                        {
                            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                            {
                                Entity ent = (Entity)acTrans.GetObject(tangenta1.ObjectId, OpenMode.ForWrite);
                                Line line = (Line)ent;
                                line.EndPoint = CsUtil.pt3d(O);
                                acTrans.Commit();
                            }
                        }
                        if (CsUtil.distance(tangenta2.StartPoint, teme) < CsUtil.distance(tangenta2.EndPoint, teme))
                        {
                            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                            {
                                Entity ent = (Entity)acTrans.GetObject(tangenta2.ObjectId, OpenMode.ForWrite);
                                Line line = (Line)ent;
                                line.StartPoint = CsUtil.pt3d(O1);
                                acTrans.Commit();
                            }
                        }
                        else
                        {
                            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                            {
                                Entity ent = (Entity)acTrans.GetObject(tangenta2.ObjectId, OpenMode.ForWrite);
                                Line line = (Line)ent;
                                line.EndPoint = CsUtil.pt3d(O1);
                                acTrans.Commit();
                            }
                        }
                    }
                }
                // These are the points returned to the caller; they stay at the origin only on the
                // null path, which returns earlier.
                PRECKA = CsUtil.pt3d(O);
                PNASTAV = CsUtil.pt3d(O1);
            }
            else
            {
                Application.ShowAlertDialog("No solution possible!\nTry smaller A/R ratio...");
                return null;
            }
            return new Point3d[] { PRECKA, PNASTAV };
        }
        [CommandMethod("FREESCS", CommandFlags.Modal)]
        public static void ProstaPutnaKrivinaFree()
        {
            // Without a valid licence the command ends silently.
            if (!LicenseManager.Instance.TestValid()) return;
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database database = HostApplicationServices.WorkingDatabase;
            PromptEntityOptions prO = new PromptEntityOptions("\nSelect first tangent:");
            prO.SetRejectMessage("\n LINE entity not selected!");
            // Only Line entities can be picked. Both selections are opened in one transaction, and
            // cancelling the second ends the command.
            prO.AddAllowedClass(typeof(Line), true); prO.AllowNone = false;
            PromptEntityResult prR = ed.GetEntity(prO);
            if (prR.Status != PromptStatus.OK) { return; }
            Point3d pp1, p2;
            Entity ent, ent2;
            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = acDoc.TransactionManager.StartTransaction())
            { ent = (Entity)tr.GetObject(prR.ObjectId, OpenMode.ForRead); pp1 = prR.PickedPoint; prO.Message = "\nSelect second tangent:"; prR = ed.GetEntity(prO); if (prR.Status != PromptStatus.OK) { return; } ent2 = (Entity)tr.GetObject(prR.ObjectId, OpenMode.ForRead); p2 = prR.PickedPoint; tr.Dispose(); }
            // The picked point is moved onto the tangent: its closest point on the extended line
            // is flattened to Z = 0, and the line is then intersected in 2D with the segment from
            // the pick to that foot. Using .Value requires that this intersection exists.
            Line line = (Line)ent; Line line1 = (Line)ent2; Point3d pp2 = line.GetClosestPointTo(pp1, true); Point3d mmm = new Point3d(pp2.X, pp2.Y, 0);
            pp1 = CsUtil.inters2d(line.StartPoint, line.EndPoint, pp1, mmm, false).Value;
            pp2 = line1.GetClosestPointTo(p2, true); Point3d mmm1 = new Point3d(pp2.X, pp2.Y, 0);
            p2 = CsUtil.inters2d(line1.StartPoint, line1.EndPoint, p2, mmm1, false).Value;
            // The tangents are treated as infinite lines. When they have no intersection, r is
            // null and the command does nothing more.
            LinearEntity3d le3d = new Line3d(line.StartPoint, line.EndPoint);
            Point3d[] r = le3d.IntersectWith(new Line3d(line1.StartPoint, line1.EndPoint));
            if (r != null)
            {
                Point3d teme;
                teme = r[0];
                Vector3d v3d11 = teme.GetVectorTo(p2);
                // gama is the angle between the direction pp1→teme and teme→p2, i.e. the
                // deflection at the vertex. Tangents at right angles give π/2.
                double gama = pp1.GetVectorTo(teme).GetAngleTo(v3d11);
                PromptDoubleOptions po = new PromptDoubleOptions("\nRadius step");
                po.DefaultValue = 5.0;
                po.AllowNegative = false; po.AllowZero = false;
                PromptDoubleResult r1 = ed.GetDouble(po);
                if (r1.Status != PromptStatus.OK) { return; }
                double step = r1.Value;
                // The same options are reused for the ratio, but now zero is allowed, so a ratio
                // of 0 gives both spirals A = 0 and a plain arc.
                po.AllowZero = true; po.Message = "\nA/R ratio "; po.DefaultValue = 1.0;
                PromptDoubleResult r2 = ed.GetDouble(po);
                if (r2.Status != PromptStatus.OK) { return; }
                // These statics are what ed_PointMonitorFreeSCS reads on every cursor move, so
                // they must be set before it is attached.
                RATIO = r2.Value;
                STEP = step;
                GAMA = gama;
                TEME = teme;
                P1 = pp1;
                P2 = p2;
                TANGENTA1 = line;
                TANGENTA2 = line1;
                Application.StatusBar.Panes.Add(pane);
                // The preview monitor replaces the tooltip monitor for the point prompt. The
                // tooltip monitor is attached again only when BellaVan._ToolTip is set.
                ed.PointMonitor -= new PointMonitorEventHandler(AppExtension.ed_PointMonitorCDD);
                ed.PointMonitor += new PointMonitorEventHandler(ed_PointMonitorFreeSCS);
                PromptPointOptions p1o = new PromptPointOptions("\nPick point to construct curve...");
                PromptPointResult p1r = ed.GetPoint(p1o);
                ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorFreeSCS);
                if (BellaVan.BellaVan._ToolTip) ed.PointMonitor += new PointMonitorEventHandler(AppExtension.ed_PointMonitorCDD);

                // On cancel, the preview and the status pane are removed before returning.
                if (p1r.Status != PromptStatus.OK) { ClearTransientGraphics(); Application.StatusBar.Panes.Remove(pane); return; }
                Point3d pip8 = p1r.Value;
                ClearTransientGraphics();
                Application.StatusBar.Panes.Remove(pane);
                Autodesk.AutoCAD.ApplicationServices.DocumentLock docLock = acDoc.LockDocument();
                // The picked point itself is not passed on: A1, RAD and A2 are the values last
                // stored by the monitor, so the built curve matches the final preview. The
                // document is locked while it is written.
                ConstructARA(A1, RAD, A2, GAMA, TEME, P1, P2, TANGENTA1, TANGENTA2);
                docLock.Dispose();
            }
        }
        /// <summary>
        /// Runs on each cursor move during the FREESCS point prompt. It derives a radius from the
        /// cursor, stores RAD, A1 and A2 for ConstructARA, shows them in the tooltip and the status
        /// pane, and redraws the curve as transient graphics only.
        /// </summary>
        static private void ed_PointMonitorFreeSCS(object sender, PointMonitorEventArgs e)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database database = HostApplicationServices.WorkingDatabase;

            Autodesk.AutoCAD.ApplicationServices.DocumentLock docLock = acDoc.LockDocument();
            double l = e.Context.ComputedPoint.DistanceTo(TEME);
            // sqrt(tan²+1) equals sec(GAMA/2), so the cursor distance l is used as the external
            // distance of a circular curve, E = R(sec(γ/2)−1). For example, GAMA π/2 and l = 10
            // give R = 10/0.4142 ≈ 24.14.
            double R = l / (Math.Sqrt(Math.Pow(Math.Tan(GAMA / 2), 2) + 1) - 1);
            // R is rounded down to a multiple of STEP and never drops below STEP. With step 5,
            // 24.14 becomes 20, and a cursor on the vertex gives 5.
            R = Math.Max(Math.Floor(R / STEP) * STEP, STEP);

            // Both spirals get the same parameter A = R·RATIO, e.g. R 20 with ratio 1 gives A =
            // 20.
            double aa1 = R * RATIO;
            double aa2 = R * RATIO;
            A1 = aa1;
            A2 = aa2;
            RAD = R;
            double gg = GAMA;
            Point3d TT = TEME; Point3d PP1 = P1; Point3d PP2 = P2;
            e.AppendToolTipText(String.Format("R={0}, A1={1}, A2={2}", R, aa1, aa2));
            pane.Text = String.Format("R={0}, A1={1}, A2={2}", R, aa1, aa2);
            double x0, n, ksi, psi, tg, t, dk,
                    x0_1, n_1, ksi_1, psi_1, tg_1, t_1, dk_1;
            double Dgama, xc;
            CalculateClothidParams(aa1, R, 0, out x0, out n, out ksi, out psi, out tg, out t, out dk);
            CalculateClothidParams(aa2, R, 0, out x0_1, out n_1, out ksi_1, out psi_1, out tg_1, out t_1, out dk_1);
            Dgama = gg - (t + t_1);
            // Here Dgama must be strictly positive, while ConstructARA also accepts zero. When no
            // arc fits, nothing is cleared or redrawn, so the last preview stays on screen.
            if (Dgama > 0)
            {
                xc = R * Math.Tan(gg * .5);
                Point2d O = CsUtil.polar(CsUtil.Point2D(TT), CsUtil.angle(TT, PP1), xc);
                O = CsUtil.polar(TT, CsUtil.angle(TT, PP1), xc + psi + dk_1 / Math.Sin(Math.PI - gg) + dk / Math.Tan(Math.PI - gg));

                Point2d O1 = CsUtil.polar(CsUtil.Point2D(TT), CsUtil.angle(TT, PP1), xc);
                O1 = CsUtil.polar(TT, CsUtil.angle(TT, PP2), xc + psi_1 + dk / Math.Sin(Math.PI - gg) + dk_1 / Math.Tan(Math.PI - gg));
                Point2d OO = CsUtil.polar(O, CsUtil.angle(O, O1), 0.5 * CsUtil.distance(O, O1));
                aa1 = CsUtil.LevoDesno(O, CsUtil.Point2D(TT), OO) * aa1;
                aa2 = CsUtil.LevoDesno(O1, CsUtil.Point2D(TT), OO) * aa2;
                Point2d S = CsUtil.polar(O, CsUtil.angle(O, CsUtil.Point2D(TT)), psi);
                S = CsUtil.polar(S, CsUtil.angle(O, CsUtil.Point2D(TT)) + (-1) * CsUtil.LevoDesno(O, CsUtil.Point2D(TT), OO) * 0.5 * Math.PI, tg);

                Point2d T_O = O;
                Point2d T_O1 = O1;
                Point2dCollection pointcol = new Point2dCollection();
                Point2dCollection pointcol1 = new Point2dCollection();

                if (aa1 != 0)
                {
                    Clothoid clo = new Clothoid(aa1, 0, R, O, O.GetVectorTo(CsUtil.Point2D(TT)));
                    // Draw(false) is used here for the preview points, while ConstructARA uses
                    // Draw(true) and reads the resulting object id.
                    pointcol = clo.Draw(false);
                    T_O = pointcol.ToArray()[pointcol.Count - 1];
                }

                if (aa2 != 0)
                {
                    Clothoid clo1 = new Clothoid(aa2, 0, R, O1, O1.GetVectorTo(CsUtil.Point2D(TT)));
                    pointcol1 = clo1.Draw(false);
                    T_O1 = pointcol1.ToArray()[pointcol1.Count - 1];
                }
                if (CsUtil.LevoDesno(O1, CsUtil.Point2D(TT), OO) > 0) { Point2d tmpp = T_O; T_O = T_O1; T_O1 = tmpp; }
                // This arc is a transient only and is never appended to the database.
                Arc ac = new Arc(new Point3d(horplane, S), R, CsUtil.angle(S, T_O1), CsUtil.angle(S, T_O));
                ClearTransientGraphics();
                TransientManager transientmanager = TransientManager.CurrentTransientManager;
                // A spiral skipped because its parameter is zero leaves an empty collection and so
                // an empty polyline.
                Polyline pl = new Polyline(pointcol.Count), pl1 = new Polyline(pointcol1.Count);
                for (int i = 0; i < pointcol.Count; i++)
                {
                    pl.AddVertexAt(i, pointcol[i], 0, 0, 0);
                }
                for (int i = 0; i < pointcol1.Count; i++)
                {
                    pl1.AddVertexAt(i, pointcol1[i], 0, 0, 0);
                }
                // The list is replaced on every move and holds exactly the three drawables shown
                // below.
                _transientgraphics = new List<Drawable>();
                _transientgraphics.Add(ac); _transientgraphics.Add(pl); _transientgraphics.Add(pl1);
                transientmanager.AddTransient(ac, TransientDrawingMode.DirectTopmost, 128, new IntegerCollection());
                transientmanager.AddTransient(pl, TransientDrawingMode.DirectTopmost, 128, new IntegerCollection());
                transientmanager.AddTransient(pl1, TransientDrawingMode.DirectTopmost, 128, new IntegerCollection());
            }
            docLock.Dispose();
        }
    }
}
