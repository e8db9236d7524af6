/*
 * Registers an AutoCAD command that attaches a clothoid transition spiral to a picked line, arc or
 * spiral polyline. The user picks the element and answers a radius or A/R ratio prompt, depending
 * on its type. A point is then picked while a point-monitor handler is hooked, and the distance
 * from the element to that point sets the spiral length. Two mirrored candidate spirals are built
 * from the same start, and a second "side-length" pick keeps one of them. The kept spiral is
 * written to the current space as a polyline carrying its xdata, together with a matching circular
 * arc unless the element was an arc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using ACmg = Autodesk.AutoCAD.Geometry;
using BellaVan;

namespace RalveTro
{
    public partial class PlanCommand
    {
        [CommandMethod("ATTACHCLOTHOID")]
        public static void AttachElement()
        {
            // Stops silently, before any prompt, when the license check fails.
            if (!LicenseManager.Instance.TestValid()) return;

            Document AcDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;

            // Ensures the DUCKPLAN application name exists; the polyline branch below reads its
            // xdata under this name.
            AddRegAppTableRecord("DUCKPLAN");

            PromptEntityOptions peo = new PromptEntityOptions("\nSelect alignment element (LINE, ARC or CLOTHOID):");
            peo.SetRejectMessage("\nLINE, ARC or POLYLINE entity not selected!");
            peo.AddAllowedClass(typeof(Line), true);
            peo.AddAllowedClass(typeof(Arc), true);
            // Polylines are accepted, but the polyline branch gives up on any polyline that has no
            // DUCKPLAN xdata.
            peo.AddAllowedClass(typeof(Polyline), true);
            peo.AllowNone = false;

            PromptEntityResult per = ed.GetEntity(peo);
            if (per.Status != PromptStatus.OK)
                return;

            using (Transaction Tx = AcDoc.TransactionManager.StartTransaction())
            {
                // The entity is cloned so it can be used as an in-memory copy after the read-only
                // transaction, which is never committed, is disposed; _ent is a class field.
                _ent = (Entity)((Entity)Tx.GetObject(per.ObjectId, OpenMode.ForRead)).Clone();
            }

            double rad = 0;
            // Only an arc asks for a target radius; the default 0 leaves RAD at 0, which skips the
            // radius swap in the arc branch.
            if (_ent.GetType() == typeof(Arc))
            {
                PromptDoubleOptions pdr = new PromptDoubleOptions("\nGo to radius");
                pdr.DefaultValue = 0;
                pdr.UseDefaultValue = true;
                PromptDoubleResult dr = AcDoc.Editor.GetDouble(pdr);
                if (dr.Status != PromptStatus.OK) return;
                rad = dr.Value;
            }
            // RAD and _ratio are stored in class fields before the point prompt, during which the
            // monitor handler runs.
            RAD = rad;

            double ratio = 1;
            // Only a line asks for an A/R ratio; the line branch divides the spiral length by it
            // to get the circle radius, so the default 1 makes the two equal.
            if (_ent.GetType() == typeof(Line))
            {
                PromptDoubleOptions pdr = new PromptDoubleOptions("\nA/R ratio:");
                pdr.DefaultValue = 1;
                pdr.UseDefaultValue = true;
                PromptDoubleResult dr = AcDoc.Editor.GetDouble(pdr);
                if (dr.Status != PromptStatus.OK) return;
                ratio = dr.Value;
            }
            _ratio = ratio;

            PromptPointOptions ppo = new PromptPointOptions("\nPick point");
            // The status pane and the PointMonitor handler exist only for this GetPoint; both are
            // removed right after, whatever its status, so the handler does not fire on the later
            // side-length prompt.
            Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Panes.Add(pane);
            AcDoc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_AttachClothoidPointMonitor);
            PromptPointResult pr2 = AcDoc.Editor.GetPoint(ppo);
            AcDoc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_AttachClothoidPointMonitor);
            Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Panes.Remove(pane);

            if (pr2.Status != PromptStatus.OK)
            {
                // Transient preview graphics left by the monitor are cleared on both the cancel
                // path and the success path.
                ClearTransientGraphics();
                return;
            }

            Point3d pt2 = pr2.Value;
            ClearTransientGraphics();

            // XY plane at z=0, used to convert the polyline start point to 2D and back.
            Plane pl = new Plane(0, 0, 1, 0);

            Circle c = new Circle();
            Circle c2 = new Circle();
            Polyline pline = new Polyline();
            Arc arc = new Arc();
            Point2dCollection pc2d = new Point2dCollection();
            Point2dCollection pc2d2 = new Point2dCollection();
            ResultBuffer xdata = new ResultBuffer();
            ResultBuffer xdata2 = new ResultBuffer();
            // _c1 ends up as the attachment point on the element and becomes the base point of the
            // side-length prompt.
            Point3d closest=Point3d.Origin, center=Point3d.Origin, _c1 = Point3d.Origin;

            if (_ent.GetType() == typeof(Arc))
            {
                arc = (Arc)_ent;
                _c1 = arc.GetClosestPointTo(pt2, false);
                double separator = _c1.DistanceTo(pt2);
                // Gives the smallest multiple of 5 strictly greater than ten times the pick
                // distance: a distance of 1.23 gives floor(2.46)+1 = 3, so a length of 15.
                double dovoz = (Math.Floor(10 * separator / 5) + 1) * 5;
                // Rotating the arc center a quarter turn about the attachment point gives a
                // reference point used only for the direction angles below.
                center = arc.Center.RotateBy(Math.PI / 2d, Vector3d.ZAxis, _c1);

                double Ra = arc.Radius;
                // Arithmetic swap so that Ra holds the smaller radius: Ra=200, RAD=100 becomes
                // Ra=300, RAD=200, Ra=100.
                if (RAD != 0 && RAD < Ra)
                {
                    Ra = RAD + Ra;
                    RAD = Ra - RAD;
                    Ra = Ra - RAD;
                }

                double A2, Xs, Ys, Dx, Ds, Y, Splus;
                CalculateClothidParams(dovoz, Ra, RAD, out Splus, out Xs, out Ys, out Dx, out Ds, out A2, out Y);

                // Each candidate's start is found by stepping back Xs from _c1 along the reference
                // direction turned by A2, then Ys sideways. The two candidates differ in the sign
                // of the length, the reference direction, the sign applied to A2 and the side of
                // the Ys step.
                double ang1 = CsUtil.angle(center, _c1) - A2;
                Point2d cp1 = CsUtil.polar(_c1, ang1 + Math.PI, Xs);
                cp1 = CsUtil.polar(cp1, ang1 - Math.PI / 2, Ys);
                ang1 = CsUtil.NormalizeAngle(ang1);
                Clothoid c1 = new Clothoid(-1d * dovoz, RAD, Ra, new Point2d(cp1.X, cp1.Y), new Vector2d(Math.Cos(ang1), Math.Sin(ang1)));
                pc2d = c1.Draw(false);
                xdata = c1.GetXData();

                ang1 = CsUtil.angle(_c1, center) + A2;
                Point2d cp2 = CsUtil.polar(_c1, ang1 + Math.PI, Xs);
                cp2 = CsUtil.polar(cp2, ang1 + Math.PI / 2, Ys);
                ang1 = CsUtil.NormalizeAngle(ang1);
                Clothoid c2a = new Clothoid(dovoz, RAD, Ra, new Point2d(cp2.X, cp2.Y), new Vector2d(Math.Cos(ang1), Math.Sin(ang1)));
                pc2d2 = c2a.Draw(false);
                xdata2 = c2a.GetXData();

            }
            else if (_ent.GetType() == typeof(Polyline))
            {
                Polyline pl1 = (Polyline)_ent;
                // Returns without a message when the DUCKPLAN xdata is missing; otherwise the
                // existing spiral is rebuilt from that xdata and the polyline start.
                if (pl1.GetXDataForApplication("DUCKPLAN") == null) return;
                TypedValue[] pval = pl1.GetXDataForApplication("DUCKPLAN").AsArray();
                Clothoid cl = new Clothoid(pval, pl1.StartPoint.Convert2d(pl));

                Point3d _ctr = new Point3d(pl, cl.Centar);

                // The new spirals start at the existing polyline's start point, heading opposite
                // its tangent; the two candidates differ only in the sign of the first argument.
                _c1 = pl1.StartPoint;
                double separator = _c1.DistanceTo(pt2);
                double dovoz = (Math.Floor(10 * separator / 5) + 1) * 5;
                double _dovoz = dovoz;

                Clothoid c1 = new Clothoid(cl.A, 0, _dovoz, new Point2d(_c1.X, _c1.Y), cl.Tang.Negate());
                pc2d = c1.Draw(false);
                xdata = c1.GetXData();

                Clothoid c2a = new Clothoid(-1d * cl.A, 0, _dovoz, new Point2d(_c1.X, _c1.Y), cl.Tang.Negate());
                pc2d2 = c2a.Draw(false);
                xdata2 = c2a.GetXData();

                Point2d center1 = c1.Center;
                Point2d center2 = c2a.Center;
                // Circles sharing each candidate's center, with radius _dovoz; the one kept by the
                // side-length pick becomes the arc added after the spiral.
                c = new Circle(new Point3d(center1.X, center1.Y, 0), Vector3d.ZAxis, _dovoz);
                c2 = new Circle(new Point3d(center2.X, center2.Y, 0), Vector3d.ZAxis, _dovoz);
            }
            else if (_ent.GetType() == typeof(Line))
            {
                Line ln = (Line)_ent;

                Point3dCollection pc3d = new Point3dCollection();
                _c1 = ln.GetClosestPointTo(pt2, false);
                double separator = _c1.DistanceTo(pt2);
                double dovoz = (Math.Floor(10 * separator / 5) + 1) * 5;
                // With the default ratio 1 a length of 15 gives 15; a ratio of 2 gives 7.5.
                double _dovoz = dovoz / _ratio;
                double signed = CsUtil.LevoDesno(ln.StartPoint, ln.EndPoint, pt2) < 0 ? dovoz : -1d * dovoz;
                // Two candidates are built from the same point, one heading toward each end of the line,
                // with opposite signs so both bend toward that side. The side-length pick chooses between them.
                Clothoid c1 = new Clothoid(signed, 0, _dovoz, new Point2d(_c1.X, _c1.Y), CsUtil.Point2D(ln.EndPoint.GetVectorTo(ln.StartPoint)));
                pc2d = c1.Draw(false);
                xdata = c1.GetXData();
                Clothoid c2a = new Clothoid(-1d * signed, 0, _dovoz, new Point2d(_c1.X, _c1.Y), CsUtil.Point2D(ln.StartPoint.GetVectorTo(ln.EndPoint)));
                pc2d2 = c2a.Draw(false);
                xdata2 = c2a.GetXData();

                Point2d center1 = c1.Center;
                Point2d center2 = c2a.Center;
                c = new Circle(new Point3d(center1.X, center1.Y, 0), Vector3d.ZAxis, _dovoz);
                c2 = new Circle(new Point3d(center2.X, center2.Y, 0), Vector3d.ZAxis, _dovoz);
            }

            // Rubber-bands from the attachment point; only the picked position matters, for
            // choosing between the candidates.
            ppo = new PromptPointOptions("\nPick side-length");
            ppo.BasePoint = _c1;
            ppo.UseBasePoint = true;
            pr2 = AcDoc.Editor.GetPoint(ppo);
            if (pr2.Status != PromptStatus.OK)
            {
                ClearTransientGraphics();
                return;
            }
            Point2d pt3 = CsUtil.Point2D(pr2.Value);

            // Of the two candidate spirals, keeps the one whose end point lies nearer the
            // side-length pick. Ends as near (on an arc both end at the picked point) leave it to the starts.
            if (pt3.GetDistanceTo(pc2d2.ToArray().Last()) < pt3.GetDistanceTo(pc2d.ToArray().Last()) - 0.0001)
            {
                pc2d = pc2d2;
                xdata = xdata2;
                c = c2;
            }
            else if (Math.Abs(pt3.GetDistanceTo(pc2d2.ToArray().Last()) - pt3.GetDistanceTo(pc2d.ToArray().Last())) <= 0.0001)
            {
                if (pt3.GetDistanceTo(pc2d2.ToArray().First()) < pt3.GetDistanceTo(pc2d.ToArray().First()))
                {
                    pc2d = pc2d2;
                    xdata = xdata2;
                    c = c2;
                }
            }

            // Vertices get zero bulge and width, so the spiral is stored as straight segments
            // through the points Draw returned.
            for (int n = 0; n < pc2d.Count; n++)
            {
                pline.AddVertexAt(n, pc2d[n], 0, 0, 0);
            }
            pline.XData = xdata;

            // Angle subtended on the circle by an arc as long as the spiral: a 50-unit spiral on a
            // circle of radius 100 gives 0.5 rad.
            double sang = pline.Length / c.Radius;
            // Reads the X of the point at index 1 of the kept spiral's xdata; its sign decides
            // which side of the spiral end the arc extends to.
            double spal = ((Point3d)xdata.AsArray()[1].Value).X;
            // Both angles start from the direction from the circle center to the spiral end. For a
            // negative value the arc runs counterclockwise from there by sang; for a positive one
            // it ends there. For zero it spans sang on each side.
            double EA = (spal) < 0 ? CsUtil.angle(CsUtil.Point2D(c.Center), pc2d.ToArray().Last()) : CsUtil.angle(CsUtil.Point2D(c.Center), pc2d.ToArray().Last())-sang;
            double SA = (spal) > 0 ? CsUtil.angle(CsUtil.Point2D(c.Center), pc2d.ToArray().Last()) : CsUtil.angle(CsUtil.Point2D(c.Center), pc2d.ToArray().Last()) +sang;
            // EA is passed as the start angle and SA as the end angle, and the arc runs
            // counterclockwise between them.
            arc = new Arc(c.Center, c.Radius, EA, SA);

            // The lock is held through the write transaction and released by the Dispose call
            // after it.
            DocumentLock dl = AcDoc.LockDocument();

            using (Transaction Tx = AcDoc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)Tx.GetObject(AcDoc.Database.CurrentSpaceId, OpenMode.ForWrite);
                btr.AppendEntity(pline);
                Tx.AddNewlyCreatedDBObject(pline, true);
                // The circles c and c2 are only built in the line and polyline branches, so for an
                // arc element only the spiral polyline is written.
                if (_ent.GetType() != typeof(Arc))
                {
                    btr.AppendEntity(arc);
                    Tx.AddNewlyCreatedDBObject(arc, true);
                }
                Tx.Commit();
            }
            dl.Dispose();
        }

    }
}
