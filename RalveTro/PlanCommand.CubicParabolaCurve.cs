/*
 * Two AutoCAD commands build curves in plan from picked entities. PCP takes two Line tangents and
 * finds their vertex and deflection angle. It then asks for a radius and two cubic-parabola
 * lengths, and ConstructPRP turns them into transition offsets with CalcKubnaData, places the
 * transition starts on the tangents, draws the parabolas through KubnaParabola and the joining
 * Arc, and can trim the tangents back. REVCURVE picks a fixed and a floating Arc, collects
 * clothoid parameters A1 and A2 (or lengths converted to A), and passes them to ConstructSOKriva
 * under a document lock. The ClearTransientGraphics overloads erase and dispose transient
 * drawables, either from the shared _transientgraphics field or from a given list.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using ACAD = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using BellaVan;
using Autodesk.AutoCAD.Windows;

namespace RalveTro
{
    public partial class PlanCommand
    {
        /// <summary>
        /// Runs the simple-curve flow; any cancelled prompt ends the command before anything is
        /// written, and all drawing happens in ConstructPRP.
        /// </summary>
        [CommandMethod("PCP", CommandFlags.Modal)]
        public static void ProstaPutnaKrivinaKubnaParabola()
        {
            if (!LicenseManager.Instance.TestValid()) { return; }
            Document doc = ACAD.DocumentManager.MdiActiveDocument;
            Editor ed = ACAD.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;
            Point3d pkt1, pkt2;
            Entity ent1, ent2;
            Line line1, line2;
            PromptEntityOptions peo = new PromptEntityOptions("\nSelect first tangent:");
            peo.SetRejectMessage("\n LINE entity not selected!");
            // Exact-match filtering accepts only Line, which is what lets the later casts to Line
            // hold.
            peo.AddAllowedClass(typeof(Line), true);
            peo.AllowNone = false;
            PromptEntityResult per = ed.GetEntity(peo);
            if (per.Status != PromptStatus.OK) { return; };
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                ent1 = (Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                // The picked point can lie off the line; it only serves to mark which way each
                // tangent runs away from the vertex.
                pkt1 = per.PickedPoint;
                peo.Message = "\nSelect second tangent:";
                per = ed.GetEntity(peo);
                if (per.Status != PromptStatus.OK) { return; };
                ent2 = (Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                pkt2 = per.PickedPoint;
                tr.Dispose();
            }
            line1 = (Line)ent1;
            line2 = (Line)ent2;
            // Projecting onto the extended line (true) puts each pick exactly on its tangent, even
            // past the segment's ends, so vectors built from it run along the tangent.
            pkt1 = line1.GetClosestPointTo(pkt1, true);
            pkt2 = line2.GetClosestPointTo(pkt2, true);
            // Unbounded Line3d copies let the vertex be found even when the drawn segments stop
            // short of each other; parallel tangents give null and reach the alert below.
            LinearEntity3d line3d1 = new Line3d(line1.StartPoint, line1.EndPoint);
            Point3d[] res = line3d1.IntersectWith(new Line3d(line2.StartPoint, line2.EndPoint));
            if (res != null)
            {
                Point3d teme = res[0];
                Vector3d vec1 = teme.GetVectorTo(pkt2);
                // gama is the deflection: the angle between travel into the vertex along tangent 1
                // and travel out along tangent 2. Tangents running straight through give 0, a
                // hairpin approaches π.
                double gama = pkt1.GetVectorTo(teme).GetAngleTo(vec1);
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nRadius");
                pdo.AllowNegative = false;
                pdo.AllowNone = false;
                pdo.AllowZero = false;
                PromptDoubleResult pdr = ed.GetDouble(pdo);
                if (pdr.Status != PromptStatus.OK) { return; }
                double R = pdr.Value;
                // From here on zero is accepted, so either side can have no transition at all.
                pdo.AllowZero = true;
                pdo.Message = "\nCubic parabolae L1";
                PromptDoubleResult pdr1 = ed.GetDouble(pdo);
                if (pdr1.Status != PromptStatus.OK) { return; }
                // The entered length L becomes the parameter A = √(L·R); e.g. L = 40, R = 250
                // gives A = 100, and ConstructPRP recovers L as A²/R = 40.
                double lt1 = Math.Sqrt(pdr1.Value * R);
                pdo.DefaultValue = pdr1.Value;
                pdo.Message = "\nCubic parabolae L2";
                PromptDoubleResult pdr2 = ed.GetDouble(pdo);
                if (pdr2.Status != PromptStatus.OK) { return; }
                double lt2 = Math.Sqrt(pdr2.Value * R);
                // The document is locked while ConstructPRP adds and edits entities, and released
                // afterwards.
                DocumentLock dLock = doc.LockDocument();
                ConstructPRP(lt1, R, lt2, gama, teme, pkt1, pkt2, line1, line2);
                dLock.Dispose();
            }
            else
            {
                ACAD.ShowAlertDialog("No intersection point for selected tangents!\nExiting...!");
                return;
            }
        }

        /// <summary>
        /// From length l and radius rad, returns Xm (abscissa of the circle centre from the
        /// transition start), Ym (centre offset from the tangent), tau (tangent angle at the
        /// transition end) and dR = Ym − rad, the circle's shift. Example: l = 10, rad = 100 is
        /// uncorrected (10 &lt; 28.57): yt = 0.1667, tau = 0.05, Xm ≈ 5.002, Ym ≈ 100.042, dR ≈
        /// 0.042.
        /// </summary>
        protected static void CalcKubnaData(double l, double rad, out double Xm, out double Ym, out double tau, out double dR)
        {
            tau = l / (2.0 * rad);
            // Lengths of at least rad/3.5 get the corrected ordinate and angle below; shorter ones
            // keep yt = l²/(6·rad) and tau = l/(2·rad).
            bool Corr = l >= rad / 3.5;
            double ll = l;
            if (Corr)
            {
                ll = l;
                double delta = l - (Math.Pow(l, 3) / (40 * rad * rad));
                l = l / delta;
            }
            double xt;
            double yt;
            xt = ll;
            // At ll = 0 the formula would be 0/0, so a zero-length transition yields yt = 0, tau =
            // 0, Xm = 0, Ym = rad and dR = 0.
            yt = ll == 0 ? 0 : Math.Pow(xt, 3.0) / (6.0 * rad * ll);
            tau = ll / (2.0 * rad);
            // The correction scales yt by (1 + l²/(4·rad²))^1.5 and takes tau from the end slope
            // of y = kx³, which at x = l is 3y/l.
            if (Corr) { yt *= Math.Sqrt(Math.Pow(1.0 + (ll * ll) / (4.0 * rad * rad), 3)); tau = Math.Atan(3.0 * yt / ll); }
            // The centre sits one radius back along the normal at the transition end.
            Xm = xt - rad * Math.Sin(tau); Ym = yt + rad * Math.Cos(tau);
            dR = Ym - rad;
        }

        /// <summary>
        /// a1 and a2 are A parameters, gama the deflection, teme the vertex, p1 and p2 points
        /// giving each tangent's direction away from teme; tangenta1 and tangenta2 are the lines
        /// that may be trimmed.
        /// </summary>
        private static void ConstructPRP(double a1, double rad, double a2, double gama, Point3d teme, Point3d p1, Point3d p2, Line tangenta1, Line tangenta2)
        {
            Document doc = ACAD.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // Outputs bind by position: lc = Xm, lt = Ym, yy = tau, dr = dR.
            CalcKubnaData(a1*a1/rad, rad, out double lc1, out double lt1, out double yy1, out double dr1);
            CalcKubnaData(a2*a2/rad, rad, out double lc2, out double lt2, out double yy2, out double dr2);
            // The transitions together turn by yy1 + yy2; a circular part exists only if the
            // deflection exceeds that, otherwise the alert at the end is shown.
            if ((gama - (yy1 + yy2)) > 0)
            {
                // Tangent length of the plain circle, R·tan(γ/2).
                double l1 = rad*Math.Tan(0.5 * gama);
                Point2d radok1 = CsUtil.polar(CsUtil.Point2D(teme), CsUtil.angle(teme, p1), l1);
                // Vertex-to-transition-1 distance: plain tangent length plus Xm1 plus dr2/sin γ
                // and dr1/tan(π−γ), the last equal to −dr1·cot γ. With equal shifts dr the two
                // terms add up to dr·tan(γ/2).
                radok1 = CsUtil.polar(teme, CsUtil.angle(teme, p1), l1 + lc1 + (dr2/Math.Sin(Math.PI-gama)) + (dr1/Math.Tan(Math.PI-gama)));
                Point2d radok2 = CsUtil.polar(CsUtil.Point2D(teme), CsUtil.angle(teme, p1), l1);
                // Same for tangent 2 toward p2, with dr1 and dr2 swapped.
                radok2 = CsUtil.polar(teme, CsUtil.angle(teme, p2), l1 + lc2 + (dr1/Math.Sin(Math.PI-gama)) + (dr2/Math.Tan(Math.PI-gama)));
                // Taken half the radok1–radok2 distance from radok1 toward radok2; it serves only
                // as the reference point for the side tests below.
                Point2d centar = CsUtil.polar(radok1, CsUtil.angle(radok1, radok2), 0.5 * CsUtil.distance(radok1, radok2));
                // The side value from CsUtil.LevoDesno goes into the signs of a1 and a2, so the
                // turning direction travels with the lengths passed to KubnaParabola.
                a1 = CsUtil.LevoDesno(radok1, CsUtil.Point2D(teme), centar) * a1;
                a2 = CsUtil.LevoDesno(radok2, CsUtil.Point2D(teme), centar) * a2;
                // The arc centre comes from transition 1: Xm1 from radok1 toward the vertex, then
                // Ym1 at a right angle, to the side given by the negated LevoDesno value.
                Point2d pcirkula = CsUtil.polar(radok1, CsUtil.angle(radok1, CsUtil.Point2D(teme)), lc1);
                pcirkula = CsUtil.polar(pcirkula, CsUtil.angle(radok1, CsUtil.Point2D(teme))+ (-1)*CsUtil.LevoDesno(radok1, CsUtil.Point2D(teme), centar)*0.5*Math.PI, lt1);
                // With a zero parameter no parabola is drawn, and the arc meets the tangent
                // directly at radok1 or radok2.
                Point2d firstTangentPoint=radok1, lastTangentPoint=radok2;
                if (a1!= 0.0)
                {
                    // Math.Sign(a1)·a1²/rad is the signed length L1; the parabola starts at radok1
                    // heading toward the vertex, and its polyline's end point is where the arc
                    // starts.
                    KubnaParabola k1 = new KubnaParabola(Math.Sign(a1) * a1 * a1 / rad, rad, radok1, radok1.GetVectorTo(CsUtil.Point2D(teme)));
                    k1.Draw(doc.Database);
                    Polyline tPoly = k1.parabola;
                    firstTangentPoint = new Point2d(tPoly.EndPoint.X, tPoly.EndPoint.Y);
                }
                if (a2!= 0.0)
                {
                    KubnaParabola k2 = new KubnaParabola(Math.Sign(a2) * a2 * a2 / rad, rad, radok2, radok2.GetVectorTo(CsUtil.Point2D(teme)));
                    k2.Draw(doc.Database);
                    Polyline tPoly = k2.parabola;
                    lastTangentPoint = new Point2d(tPoly.EndPoint.X, tPoly.EndPoint.Y);
                }
                // Arc angles sweep counterclockwise from start to end, so on this side the two
                // ends are swapped to make the sweep cover the stretch between the transition
                // ends.
                if (CsUtil.LevoDesno(radok2, CsUtil.Point2D(teme), centar)>0) 
                { 
                    Point2d temp = firstTangentPoint;
                    firstTangentPoint = lastTangentPoint;
                    lastTangentPoint = temp;
                }
                // Both angles are measured from pcirkula; the radius stays rad, while the end
                // points come from the parabolas.
                Arc circula = new Arc(new Point3d(horplane, pcirkula), rad, CsUtil.angle(pcirkula, lastTangentPoint), CsUtil.angle(pcirkula, firstTangentPoint));
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The arc is appended to the current space, opened for write.
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    ObjectId id = btr.AppendEntity(circula);
                    tr.AddNewlyCreatedDBObject(circula, true);
                    tr.Commit();
                }
                PromptKeywordOptions pko = new PromptKeywordOptions("\nTrim tangents?");
                pko.Keywords.Add("Yes");
                pko.Keywords.Add("No");
                pko.Keywords.Default = "Yes";
                PromptResult pr = ed.GetKeywords(pko);
                if (pr.StringResult == "Yes")
                {
                    // The end of tangent 1 nearer the vertex moves to radok1, so the line stops
                    // where transition 1 begins; the far end stays put. The line is reopened by
                    // ObjectId in a fresh transaction for writing.
                    if (CsUtil.distance(tangenta1.StartPoint, teme,false) < CsUtil.distance(tangenta1.EndPoint, teme, false))
                    {
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            Entity ent = (Entity)tr.GetObject(tangenta1.ObjectId, OpenMode.ForWrite);
                            Line line1 = (Line)ent;
                            line1.StartPoint = CsUtil.pt3d(radok1);
                            tr.Commit();
                        }
                    }
                    else
                    {
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            Entity ent = (Entity)tr.GetObject(tangenta1.ObjectId, OpenMode.ForWrite);
                            Line line1 = (Line)ent;
                            line1.EndPoint = CsUtil.pt3d(radok1);
                            tr.Commit();
                        }
                    }
                    // Tangent 2 is trimmed the same way, to radok2.
                    if (CsUtil.distance(tangenta2.StartPoint, teme, false) < CsUtil.distance(tangenta2.EndPoint, teme, false))
                    {
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            Entity ent = (Entity)tr.GetObject(tangenta2.ObjectId, OpenMode.ForWrite);
                            Line line1 = (Line)ent;
                            line1.StartPoint = CsUtil.pt3d(radok2);
                            tr.Commit();
                        }
                    }
                    else
                    {
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            Entity ent = (Entity)tr.GetObject(tangenta2.ObjectId, OpenMode.ForWrite);
                            Line line1 = (Line)ent;
                            line1.EndPoint = CsUtil.pt3d(radok2);
                            tr.Commit();
                        }
                    }
                }
            }
            else
            {
                ACAD.ShowAlertDialog("No solution possible!\nTry smaller L/R ratio...");
                return;
            }                       
        }

        /// <summary>
        /// Erases each drawable in _transientgraphics from the transient display, passing an empty
        /// viewport collection, disposes it, and then sets the field to null; a null field skips
        /// the loop.
        /// </summary>
        public static void ClearTransientGraphics()
        {
            TransientManager tm = TransientManager.CurrentTransientManager;
            IntegerCollection intcol = new IntegerCollection();
            if (_transientgraphics != null)
            {
                for (int i = 0; i < _transientgraphics.Count; i++)
                {
                    Drawable gr = _transientgraphics[i];
                    tm.EraseTransient(gr, intcol);
                    gr.Dispose();
                    gr = null;
                }
            }
            _transientgraphics = null;
        }

        /// <summary>
        /// Same erase-and-dispose loop for a list supplied by the caller; its entries stay in that
        /// list after they are disposed.
        /// </summary>
        public static void ClearTransientGraphics(List<Drawable> listToErase)
        {
            TransientManager tm = TransientManager.CurrentTransientManager;
            IntegerCollection intcol = new IntegerCollection();
            if (listToErase != null)
            {
                for (int i = 0; i < listToErase.Count; i++)
                {
                    Drawable gr = listToErase[i];
                    tm.EraseTransient(gr, intcol);
                    gr.Dispose();
                    gr = null;
                }
            }
            listToErase = null;
        }

        /// <summary>
        /// Reads a fixed and a floating arc, settles A1 and A2, then passes them to
        /// ConstructSOKriva with the first pick and Point3d.Origin.
        /// </summary>
        [CommandMethod("REVCURVE", CommandFlags.Modal)]
        public static void SiOkrivina()
        {
            if (!LicenseManager.Instance.TestValid()) { return; }
            Document doc = ACAD.DocumentManager.MdiActiveDocument;
            Editor ed = ACAD.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;
            _selectFirstFixArc = "\nSelect first \"FIX\" arc:";
            PromptEntityOptions peo = new PromptEntityOptions(_selectFirstFixArc);
            peo.SetRejectMessage("\nYou have to select ARC entity!");
            peo.AddAllowedClass(typeof(Arc), true);
            peo.AllowNone = false;
            PromptEntityResult per = ed.GetEntity(peo);
            if (per.Status != PromptStatus.OK) { return; }
            Point3d pkt1, pkt2;
            Entity ent1, ent2;
            Transaction tr = doc.TransactionManager.StartTransaction();
            using (tr)
            {
                ent1 = (Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                pkt1 = per.PickedPoint;
                peo.Message = "\nSelect second \"FLOATING\" arc:";
                per = ed.GetEntity(peo);
                if (per.Status != PromptStatus.OK) { return; }
                ent2 = (Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                pkt2 = per.PickedPoint;
                tr.Dispose();
            }
            Point3d c1 = ((Arc)ent1).Center;
            Point3d c2 = ((Arc)ent2).Center;
            double r1 = ((Arc)ent1).Radius;
            double r2 = ((Arc)ent2).Radius;
            // od is the gap between the two circles, centre distance minus both radii; e.g.
            // centres 500 apart with radii 200 and 150 give od = 150.
            double od =(CsUtil.distance(CsUtil.Point2D(c1), CsUtil.Point2D(c2)) - r1 - r2);
            // Only with a positive gap is a separate A2 asked for; otherwise A2 equals A1.
            bool korekcija = od > 0;
            bool izmeni = Math.Max(r1, r2) > (Math.Min(r1, r2) + CsUtil.distance(CsUtil.Point2D(c1), CsUtil.Point2D(c2)));
            // CloUpit's result is the default A1 taken when Enter is pressed.
            double alpha0 = CloUpit((Arc)ent1, (Arc)ent2);
            PromptDoubleOptions pdo = new PromptDoubleOptions("\nA1");
            pdo.Keywords.Add("Length");
            pdo.DefaultValue = alpha0;
            pdo.UseDefaultValue = true;
            PromptDoubleResult res = ed.GetDouble(pdo);
            double l1;
            // The Length keyword lets the user enter a clothoid length instead, converted with A =
            // √(L·r1) using the fixed arc's radius; any other status such as a cancel ends the
            // command.
            if (res.Status== PromptStatus.Keyword)
            {
                var temp = ed.GetDouble(new PromptDoubleOptions("\nClothoid length L1"));
                l1 = Math.Sqrt(temp.Value * r1);
            }
            else if (res.Status == PromptStatus.OK)
                l1 = res.Value;
            else return;
            double l2 = 0;
            if (korekcija)
            {
                pdo = new PromptDoubleOptions("\nA2");
                pdo.Keywords.Add("Length");
                pdo.DefaultValue = l1;
                pdo.UseDefaultValue = true;
                res = ed.GetDouble(pdo);
                if (res.Status == PromptStatus.Keyword)
                {
                    var temp = ed.GetDouble(new PromptDoubleOptions("\nClothoid length L2"));
                    // L2 is converted with the floating arc's radius r2.
                    l2 = Math.Sqrt(temp.Value * r2);
                }
                else if (res.Status == PromptStatus.OK)
                    l2 = res.Value;
                else return;
            }
            else
            {
                l2 = l1;
            }
            // The lock covers the database writes done by ConstructSOKriva.
            DocumentLock dLock = doc.LockDocument();
            ConstructSOKriva((Arc)ent1, (Arc)ent2, l1, l2, pkt1, Point3d.Origin);
            dLock.Dispose();
        }
    }
}
