/*
 * Fits clothoid transition spirals between arcs and lines in the AutoCAD drawing and previews such
 * spirals while the cursor moves. The STS command takes two arcs and the A parameters (or spiral
 * lengths) for two spirals. It finds a common tangent between the arcs' shifted circles, draws a
 * spiral at each end joined by a straight line, and trims both arcs where their spirals end. The
 * TSC command takes one arc and one line, offers a default A from CloUpitT, and passes both
 * entities to ConstructTSC. The point-monitor handler reads and writes static fields of the
 * partial class (A1, A2, R1, R2, ARC1, ARC2, P1, TEME, STEP, C2, pane, _transientgraphics), so
 * those fields must be set before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Windows;


using BellaVan;
using LorraLix;

namespace RalveTro
{
    public partial class PlanCommand
    {
        /// <summary>
        /// Point-monitor handler that moves a copy of ARC2 by the cursor's offset from TEME and
        /// derives one A, used for both spirals, from the moved copy. When the value changes, it
        /// writes A and the spiral lengths to the tooltip and the pane. When the circles are apart,
        /// it also redraws a transient preview of two spirals meeting at a common point and the
        /// arcs trimmed to them. The new centre of the second arc is stored in C2.
        /// </summary>
        static void ed_PointMonitorFreeRev(object sender, PointMonitorEventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;

            Point3d cop = e.Context.ComputedPoint;

            // The offset from the reference point TEME to the cursor; the preview applies it to
            // ARC2 to give a shifted copy.
            Vector3d v = TEME.GetVectorTo(cop);

            // Working copies of the shared state; A and tmpA1 are replaced below by the rounded
            // value, so both spirals get the same parameter.
            double A = A1;
            double tmpA1 = A1;
            double r1 = R1;
            double r2 = R2;
            Autodesk.AutoCAD.DatabaseServices.Arc arc1 = ARC1;
            Autodesk.AutoCAD.DatabaseServices.Arc arc2 = ARC2;
            Point3d Pc1 = P1;

            // A temporary arc with ARC2's radius and angles but a translated centre; ARC2 itself
            // is not modified.
            Point3d newc2 = ARC2.Center.Add(v);
            Autodesk.AutoCAD.DatabaseServices.Arc tmpArc2 = new Autodesk.AutoCAD.DatabaseServices.Arc(newc2, ARC2.Radius,
                ARC2.StartAngle, ARC2.EndAngle);

            double cloupit = CloUpit(arc1, tmpArc2);
            // Rounds down to a multiple of STEP with STEP as the floor, e.g. with STEP 5 a value
            // of 12.7 gives floor(2.54)*5 = 10, and 3 gives max(5, 0) = 5.
            cloupit = Math.Max(STEP, Math.Floor(cloupit / STEP) * STEP);

            A = tmpA1 = cloupit;

            // A2 holds the last value shown, so the tooltip, pane and preview are only rebuilt
            // when the rounded A changes.
            if (A2 == A) return;

            A1 = A2 = A;

            double alfa1, beta1, gama1, delta1, xn1, yn1;
            double alfa2, beta2, gama2, delta2, xn2, yn2;

            // Both calls use the same A at this point, since tmpA1 equals A; only the radius
            // differs.
            CalculateClothidParams(A, r1, 0, out alfa1, out beta1, out gama1, out delta1, out xn1, out _, out yn1);
            CalculateClothidParams(tmpA1, r2, 0, out alfa2, out beta2, out gama2, out delta2, out xn2, out _, out yn2);

            double beta = Math.Atan2(delta1 + delta2, xn1 + xn2);
            // Gap between the two circles, measured with the unmoved ARC2 centre; it is positive
            // when the circles lie apart.
            double dX = CsUtil.distance(CsUtil.Point2D(arc1.Center), CsUtil.Point2D(arc2.Center)) - r1 - r2;

            // True selects the two-spiral case for separated circles; otherwise a single spiral
            // between nested circles is reported.
            bool same = dX > 0;
            bool notSharp= Math.Max(r1, r2) > Math.Min(r1,r2) + CsUtil.distance(CsUtil.Point2D(arc1.Center), CsUtil.Point2D(arc2.Center));

            if (same)
            {
                // Each spiral length is L = A²/R, e.g. A = 100 with R1 = 200 and R2 = 400 gives L1
                // = 50 and L2 = 25.
                e.AppendToolTipText(String.Format("A1 = A2 = {0:F2}\nL1 = {1:F2} L2 = {2:F2}", new object[] { A1, A1 * A1 / R1, A1 * A1 / R2 }));
                pane.Text = (String.Format("A1=A2={0:F2};L1={1:F2},L2={2:F2}", new object[] { A1, A1 * A1 / R1, A1 * A1 / R2 }));
            }

            else
            {
                // A single spiral between two curvatures has the difference of the two lengths as
                // its length, e.g. |50 − 25| = 25 for the numbers above.
                e.AppendToolTipText(String.Format("A = {0:F2}\nL = {1:F2}", new object[] {A1, Math.Abs(A1 * A1 / R1 - A1 * A1 / R2)}));
                pane.Text = (String.Format("A={0:F2};L={1:F2}", new object[] { A1,  Math.Abs(A1 * A1 / R1 - A1 * A1 / R2) }));
            } 

            double dx = same ? r1 + r2 + dX : Math.Abs(r1 - r2) - dX;

            if (same)
            {

                beta = Math.Atan2(delta1 + delta2, xn1 + xn2);
                // Distance between the circles needed for the spirals: each shifted radius r + yn
                // is projected along the angle beta, then the plain radius is subtracted.
                dX = (r1 + yn1) / Math.Cos(beta) - r1 + (r2 + yn2) / Math.Cos(beta) - r2;

                // The new centre lies on the ray from arc1's centre toward the cursor, so the
                // cursor sets the direction while A sets the distance.
                newc2 = arc1.Center.Add(arc1.Center.GetVectorTo(e.Context.ComputedPoint).GetNormal().MultiplyBy(r1 + r2 + dX));
                C2 = newc2;
            }
            else
            {
                // For nested circles the angle is folded past a right angle when the smaller
                // circle has the larger xn.
                beta = Math.Atan2(Math.Abs(delta1-delta2), Math.Abs(xn1 - xn2));
                if (r2 < r1 && xn2 > xn1) beta = Math.PI - beta;
                if (r2 > r1 && xn2 < xn1) beta = Math.PI - beta;
                
                // Together with the next line this makes dx equal to sqrt((delta1−delta2)² +
                // (xn1−xn2)²); the centre moves along the direction toward the unmoved ARC2.
                dX = Math.Abs(r2 - r1)  - Math.Sqrt(Math.Pow(delta1-delta2,2)+Math.Pow(xn1-xn2,2));
                dx = Math.Abs(r1-r2) - dX;
                newc2 = arc1.Center.Add(arc1.Center.GetVectorTo(arc2.Center).GetNormal().MultiplyBy(dx));
                C2 = newc2;
            }

                Point3d p13 = arc1.Center;
                Point3d p23 = Point3d.Origin, p33 = Point3d.Origin;
                Point3d p14 = Point3d.Origin, p24 = Point3d.Origin, p34 = Point3d.Origin;
                // These stay at their defaults unless the separated-circle branch below fills
                // them.
                Clothoid c1 = null, c2 = null;

            // The transient preview is built only when the circles are apart.
            if (same)
            {
                // The two candidate contact directions at ±beta from the centre line; the one
                // nearer the pick P1, projected onto arc1, places p23 on the shifted circle r1 +
                // yn1.
                Point2d pa = CsUtil.polar(arc1.Center, CsUtil.angle(arc1.Center, newc2) + beta, r1);
                Point2d pb = CsUtil.polar(arc1.Center, CsUtil.angle(arc1.Center, newc2) - beta, r1);
                Point2d pc = CsUtil.polar(arc1.Center, CsUtil.angle(arc1.Center, Pc1), r1);

                p23 = CsUtil.distance(pa, pc) < CsUtil.distance(pb, pc) ?
                    new Point3d(horplane, CsUtil.polar(arc1.Center, CsUtil.angle(arc1.Center, newc2) + beta, r1 + yn1)) :
                    new Point3d(horplane, CsUtil.polar(arc1.Center, CsUtil.angle(arc1.Center, newc2) - beta, r1 + yn1));

                // pd lies r1 + r2 from p23 toward the midpoint between the centres; it is the
                // reference for choosing the side on the second circle, as P1 is for the first.
                Point3d mid = new Point3d(horplane, CsUtil.polar(arc1.Center, CsUtil.angle(arc1.Center, newc2), 0.5 * arc1.Center.DistanceTo(newc2)));
                Point3d pd = new Point3d(horplane, CsUtil.polar(p23, CsUtil.angle(p23, mid), r1 + r2));

                pa = CsUtil.polar(newc2, CsUtil.angle(newc2, arc1.Center) + beta, r2);
                pb = CsUtil.polar(newc2, CsUtil.angle(newc2, arc1.Center) - beta, r2);
                pc = CsUtil.polar(newc2, CsUtil.angle(newc2, pd), r2);

                p33 = CsUtil.distance(pa, pc) < CsUtil.distance(pb, pc) ?
                    new Point3d(horplane, CsUtil.polar(newc2, CsUtil.angle(newc2, arc1.Center) + beta, r2 + yn2)) :
                    new Point3d(horplane, CsUtil.polar(newc2, CsUtil.angle(newc2, arc1.Center) - beta, r2 + yn2));

                // The common zero-curvature point of both spirals, delta1 from p23 along the line
                // toward p33.
                p14 = new Point3d(horplane, CsUtil.polar(p23, CsUtil.angle(p23, p33), delta1));

                // When arc1's centre is on the negative side of p14→p23, both A values are
                // negated; this flips the curvature direction given to the Clothoid constructors
                // and which arc end is trimmed below.
                if (CsUtil.LevoDesno(p14, p23, arc1.Center) < 0)
                {
                    A *= -1;
                    tmpA1 *= -1;
                }

                // Both spirals start at p14, one tangent toward p23 and the other toward p33.
                c1 = new Clothoid(A, 0, r1, CsUtil.Point2D(p14), CsUtil.Point2D(p14.GetVectorTo(p23)));
                c2 = new Clothoid(tmpA1, 0, r2, CsUtil.Point2D(p14), CsUtil.Point2D(p14.GetVectorTo(p33)));

                // Removes the previous preview; the new list keeps these drawables so the next
                // event can clear them.
                ClearTransientGraphics();
                _transientgraphics = new List<Drawable>();
                Autodesk.AutoCAD.GraphicsInterface.TransientManager tm =
                    Autodesk.AutoCAD.GraphicsInterface.TransientManager.CurrentTransientManager;
                int tmMode = 128;

                Autodesk.AutoCAD.DatabaseServices.Arc tmparc1;
                // The sign of A decides whether the start or end angle of the temporary arc moves
                // to the spiral end Kpk; arc1 itself is left unchanged.
                if (A < 0)
                {
                    tmparc1 = new Autodesk.AutoCAD.DatabaseServices.Arc(arc1.Center, arc1.Radius,
                        p13.GetVectorTo(new Point3d(horplane, c1.Kpk)).AngleOnPlane(horplane), arc1.EndAngle);
                }
                else
                {
                    tmparc1 = new Autodesk.AutoCAD.DatabaseServices.Arc(arc1.Center, arc1.Radius,
                        arc1.StartAngle, p13.GetVectorTo(new Point3d(horplane, c1.Kpk)).AngleOnPlane(horplane));
                }

                Autodesk.AutoCAD.DatabaseServices.Arc tmparc2;
                if (tmpA1 < 0)
                {
                    // Built on the moved centre newc2 with the shifted copy's angles, trimmed the
                    // same way by the sign of tmpA1.
                    tmparc2 = new Autodesk.AutoCAD.DatabaseServices.Arc(newc2, tmpArc2.Radius,
                        newc2.GetVectorTo(new Point3d(horplane, c2.Kpk)).AngleOnPlane(horplane), tmpArc2.EndAngle);
                }
                else
                {
                    tmparc2 = new Autodesk.AutoCAD.DatabaseServices.Arc(newc2, tmpArc2.Radius,
                        tmpArc2.StartAngle, newc2.GetVectorTo(new Point3d(horplane, c2.Kpk)).AngleOnPlane(horplane));
                }

                // Distinct color indices separate the two spirals from the trimmed arcs in the
                // preview.
                c1.klotoida.ColorIndex = 3;
                c2.klotoida.ColorIndex = 1;
                tmparc1.ColorIndex = 51;
                tmparc2.ColorIndex = 51;

                _transientgraphics.Add(c1.klotoida);
                _transientgraphics.Add(c2.klotoida);
                _transientgraphics.Add(tmparc2);
                _transientgraphics.Add(tmparc1);

                // The spirals use DirectTopmost so they show over other geometry, while the arcs
                // use Main.
                tm.AddTransient(c1.klotoida, TransientDrawingMode.DirectTopmost, tmMode, new IntegerCollection());
                tm.AddTransient(c2.klotoida, TransientDrawingMode.DirectTopmost, tmMode, new IntegerCollection());
                tm.AddTransient(tmparc2, TransientDrawingMode.Main, tmMode, new IntegerCollection());
                tm.AddTransient(tmparc1, TransientDrawingMode.Main, tmMode, new IntegerCollection());


            }
        }

        /// <summary>
        /// Command STS: joins two arcs with two transition spirals and a straight line between
        /// them, and trims both arcs.
        /// </summary>
        [CommandMethod("STS", CommandFlags.Modal)]

        public static void PrelazniceMedjupravac()
        {
            if (!LicenseManager.Instance.TestValid()) return;

            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;

            // Kept in a shared field as the first-pick prompt text.
            _selectFirstFixArc = "\nSelect first arc:";

            PromptEntityOptions opt = new PromptEntityOptions(_selectFirstFixArc);
            opt.SetRejectMessage("\nYou have to select ARC entity!");
            // The true argument admits only Arc itself, so other curve types are rejected with the
            // message above.
            opt.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Arc), true);
            opt.AllowNone = false;

            PromptEntityResult per = ed.GetEntity(opt);

            if (per.Status != PromptStatus.OK) return;

            Point3d p1, p2;
            Entity ent1, ent2;
            Autodesk.AutoCAD.DatabaseServices.Arc arc1, arc2;


            // The transaction is used only to open both picks for reading and is never committed;
            // returning inside it disposes it.
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                ent1 = (Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                // The pick points decide below on which side of the centre line each spiral runs.
                p1 = per.PickedPoint;

                opt.Message = "\nSelect second arc:";

                per = ed.GetEntity(opt);

                if (per.Status != PromptStatus.OK) return;

                ent2 = (Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                p2 = per.PickedPoint;


                tr.Dispose();
            }

            arc1 = (Autodesk.AutoCAD.DatabaseServices.Arc)ent1;
            arc2 = (Autodesk.AutoCAD.DatabaseServices.Arc)ent2;

            Point3d c1 = ((Autodesk.AutoCAD.DatabaseServices.Arc)ent1).Center;
            Point3d c2 = ((Autodesk.AutoCAD.DatabaseServices.Arc)ent2).Center;

            double r1 = arc1.Radius;
            double r2 = arc2.Radius;

            ed.WriteMessage(String.Format("R1 = {0:F2}; R2 = {1:F2}", new object[] { r1, r2 }));

            double yn1, yn2 = 0, gama1, gama2, delta1, delta2, R1, R2, dx;

            double Alength = 0;
            double Arclength = 0;

            PromptDoubleOptions dopt = new PromptDoubleOptions("\nA1");
            dopt.Keywords.Add("Length");
            // The default A equals the radius, which gives a spiral length equal to R.
            dopt.DefaultValue = r1;
            dopt.UseDefaultValue = true;

            PromptDoubleResult pdr = ed.GetDouble(dopt);
            if (pdr.Status != PromptStatus.OK && pdr.Status != PromptStatus.Keyword) return;
            if (pdr.Status == PromptStatus.Keyword)
            {
                PromptDoubleResult temp = ed.GetDouble(new PromptDoubleOptions("\nClothoid length L1"));
                if (temp.Status != PromptStatus.OK) return;
                // A from a typed length: A = sqrt(L·R), e.g. L1 = 40 on R = 250 gives sqrt(10000)
                // = 100.
                Alength = Math.Sqrt(temp.Value * r1);
            }
            else
            {
                Alength = pdr.Value;
            }

            dopt = new PromptDoubleOptions("\nA2");
            dopt.Keywords.Add("Length");
            dopt.DefaultValue = r2;
            dopt.UseDefaultValue = true;

            pdr = ed.GetDouble(dopt);
            if (pdr.Status != PromptStatus.OK && pdr.Status != PromptStatus.Keyword) return;
            if (pdr.Status == PromptStatus.Keyword)
            {
                PromptDoubleResult temp = ed.GetDouble(new PromptDoubleOptions("\nClothoid length L2"));
                if (temp.Status != PromptStatus.OK) return;
                Arclength = Math.Sqrt(temp.Value * r2);
            }
            else
            {
                Arclength = pdr.Value;
            }


            double alfa1, beta1;
            double alfa2, beta2;

            // yn is the shift of the circle caused by the spiral and delta the along-tangent
            // offset of the spiral's start; both set the tangent geometry below.
            CalculateClothidParams(Alength, r1, 0, out alfa1, out beta1, out gama1, out delta1, out R1, out _, out yn1);
            CalculateClothidParams(Arclength, r2, 0, out alfa2, out beta2, out gama2, out delta2, out R2, out _, out yn2);

            // Side of each pick relative to its own centre-to-centre direction; as the two
            // directions are opposite, a positive product means the picks lie on opposite sides,
            // so an internal tangent is used.
            short levi1 = CsUtil.LevoDesno(c1, c2, p1);
            short levi2 = CsUtil.LevoDesno(c2, c1, p2);

            bool same = levi1 * levi2 > 0;

            Point2d p11, p21;


            if (!same)
            {
                // External tangent between the shifted circles: with d = 500 and shifted radii 400
                // and 100, sqrt(250000 − 90000) = 400. When d is smaller than the radius
                // difference, the square root and Asin give NaN.
                double dx1 = Math.Sqrt(Math.Pow(c1.DistanceTo(c2), 2) - Math.Pow(r1 + yn1 - (r2 + yn2), 2));
                dx = dx1 - delta1 - delta2;

                double alpha = Math.Asin(Math.Abs(r1 + yn1 - (r2 + yn2)) / c1.DistanceTo(c2));
                // Built from the larger circle's centre: the centre line is turned by a quarter
                // turn toward the pick side, then corrected by alpha; both tangent points use this
                // one angle because their radii are parallel.
                double angle = r1 > r2 ? CsUtil.angle(c1, c2) - levi1 * 0.5 * Math.PI + levi1 * alpha :
                    CsUtil.angle(c2, c1) - levi2 * 0.5 * Math.PI + levi2 * alpha;
                p11 = CsUtil.polar(c1, angle, r1 + yn1);
                p21 = CsUtil.polar(c2, angle, r2 + yn2);
            }
            else
            {
                // Internal tangent uses the sum of the shifted radii, e.g. d = 500 and sum 300
                // gives 400; the circles must be at least that far apart or the result is NaN.
                double dx1 = Math.Sqrt(Math.Pow(c1.DistanceTo(c2), 2) - Math.Pow(r1 + yn1 + (r2 + yn2), 2));
                dx = dx1 - delta1 - delta2;

                double alpha = Math.Asin(Math.Abs(r1 + yn1 + (r2 + yn2)) / c1.DistanceTo(c2));
                p11 = CsUtil.polar(c1, CsUtil.angle(c1, c2) - levi1 * 0.5 * Math.PI + levi1 * alpha, r1 + yn1);
                p21 = CsUtil.polar(c2, CsUtil.angle(c2, c1) - levi1 * 0.5 * Math.PI + levi2 * alpha, r2 + yn2);


            }

            Vector2d perpVector2d = p11.GetVectorTo(p21);
            perpVector2d = perpVector2d.GetNormal();
            // The spiral origin z21 lies delta1 from the tangent point toward the other circle,
            // where the straight part begins.
            Point2d z21 = p11.Add(perpVector2d.MultiplyBy(delta1));

            // The pick side gives the sign of A and so the turning direction of the first spiral.
            double A = levi1 * Alength;
            double ym = 0;
            double R = r1;
            double[] zPoint = z21.ToArray();
            // The reversed, unnormalised tangent makes the spiral run from z21 back toward arc1.
            perpVector2d = p11.GetVectorTo(p21);
            perpVector2d = perpVector2d.Negate();
            double[] tPoint = perpVector2d.ToArray();

            Clothoid clo1 = new Clothoid(A, ym, R, zPoint, tPoint);

            clo1.Draw(db,true);

            perpVector2d = p21.GetVectorTo(p11);
            perpVector2d = perpVector2d.GetNormal();
            // Same construction from the second circle: origin delta2 from p21 toward p11, tangent
            // pointing back toward arc2.
            Point2d z22 = p21.Add(perpVector2d.MultiplyBy(delta2));

            A = levi2 * Arclength;
            ym = 0;
            R = r2;
            zPoint = z22.ToArray();
            perpVector2d = p21.GetVectorTo(p11);
            perpVector2d = perpVector2d.Negate();
            tPoint = perpVector2d.ToArray();

            Clothoid clo2 = new Clothoid(A, ym, R, zPoint, tPoint);

            clo2.Draw(db,true);

            // The document is locked while the line is added and the arcs are changed, then
            // released after the commit.
            DocumentLock loc = doc.LockDocument();

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {

                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                // The straight piece between the two spiral origins.
                Line l = new Line(new Point3d(horplane, z21), new Point3d(horplane, z22));

                btr.AppendEntity(l);
                tr.AddNewlyCreatedDBObject(l, true);

                arc1 = (Autodesk.AutoCAD.DatabaseServices.Arc)tr.GetObject(arc1.ObjectId, OpenMode.ForWrite);

                // The pick side decides which end of the arc meets the spiral; that end angle is
                // moved to the spiral's end point Kpk.
                if (levi1 < 0)
                {
                    arc1.StartAngle = c1.GetVectorTo(new Point3d(horplane, clo1.Kpk)).AngleOnPlane(horplane);
                }
                else
                {
                    arc1.EndAngle = c1.GetVectorTo(new Point3d(horplane, clo1.Kpk)).AngleOnPlane(horplane);
                }

                arc2 = (Autodesk.AutoCAD.DatabaseServices.Arc)tr.GetObject(arc2.ObjectId, OpenMode.ForWrite);

                if (levi2 < 0)
                {
                    arc2.StartAngle = c2.GetVectorTo(new Point3d(horplane, clo2.Kpk)).AngleOnPlane(horplane);
                }
                else
                {
                    arc2.EndAngle = c2.GetVectorTo(new Point3d(horplane, clo2.Kpk)).AngleOnPlane(horplane);
                }

                tr.Commit();

            }
            loc.Dispose();
            // Reports the length of the straight piece between the two spirals.
            ed.WriteMessage("\nTangent length = {0:F3}",new object[]{z21.GetDistanceTo(z22)});
        }

        /// <summary>
        /// Command TSC: places a transition spiral between an arc and a line, one fixed and one
        /// floating, with A chosen by the user.
        /// </summary>
        [CommandMethod("TSC", CommandFlags.Modal)]

        public static void PrelazniceLukPravac()
        {
            if (!LicenseManager.Instance.TestValid()) return;

            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;

            _selectFirstFixArc = "\nSelect fix element (ARC or LINE):";

            PromptEntityOptions opt = new PromptEntityOptions(_selectFirstFixArc);
            opt.SetRejectMessage("\nYou have to select ARC or LINE entity!");
            opt.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Arc), true);
            opt.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Line), true);
            opt.AllowNone = false;

            PromptEntityResult per = ed.GetEntity(opt);

            if (per.Status != PromptStatus.OK) return;

            Point3d p1, p2;
            Entity ent1, ent2;
            bool line = false;
            Autodesk.AutoCAD.DatabaseServices.Arc arc;
            Autodesk.AutoCAD.DatabaseServices.Line l;

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                ent1 = (Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                p1 = per.PickedPoint;

                // The second pick must be the other type: an arc first asks for a LINE and removes
                // Arc from the allowed classes, and the reverse for a line.
                string tmpentity = ent1.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Arc) ? "LINE" : "ARC";
                Type tmptype = ent1.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Arc) ?
                    typeof(Autodesk.AutoCAD.DatabaseServices.Arc) : typeof(Autodesk.AutoCAD.DatabaseServices.Line);

                line = ent1.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line);

                opt.Message = "\nSelect floating element (" + tmpentity + ")";
                opt.SetRejectMessage("\nYou have to select " + tmpentity + " entity!");
                opt.RemoveAllowedClass(tmptype);

                per = ed.GetEntity(opt);

                if (per.Status != PromptStatus.OK) return;

                ent2 = (Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                p2 = per.PickedPoint;

                tr.Dispose();
            }

            // Sorts the two picks into arc and line whatever order they came in; after this, p1
            // always holds the point picked on the line.
            if (line)
            {
                arc = (Autodesk.AutoCAD.DatabaseServices.Arc)ent2;
                l = (Autodesk.AutoCAD.DatabaseServices.Line)ent1;
            }
            else
            {
                arc = (Autodesk.AutoCAD.DatabaseServices.Arc)ent1;
                l = (Autodesk.AutoCAD.DatabaseServices.Line)ent2;

                //swap picking points
                p1 = p2;
            }

            Point3d sc = l.StartPoint;
            Point3d ec = l.EndPoint;
            Point3d c1 = arc.Center;
            double r = arc.Radius;

            ed.WriteMessage("\nR = {0:F2}", new object[] { r });

            // The foot of the perpendicular from the arc centre to the line, found by intersecting
            // the line with a 100-unit ray perpendicular to it. With the last argument false both
            // are unbounded lines, so they always meet.
            Point3d? intc1 = CsUtil.inters2d(sc, ec, c1, new Point3d(horplane, CsUtil.polar(c1, CsUtil.angle(sc, ec) + 0.5 * Math.PI, 100)), false);
           
            Point3d c2 = intc1.Value;
            // Default A offered in the prompt, computed from the arc and the line.
            double cloupit = CloUpitT(arc, l);
            
            PromptDoubleOptions pdo=new PromptDoubleOptions("\nA = ");
            pdo.DefaultValue = cloupit;
            pdo.UseDefaultValue = true;
            PromptDoubleResult pdr = ed.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK) return;
            double A = pdr.Value;

            DocumentLock loc = doc.LockDocument();
            
            // The document lock covers this call; the second pick is passed as the floating
            // element and the first as the fixed one.
            ConstructTSC(line,A, ent2, ent1,p1, p2);

            loc.Dispose();
        }
    }
}
