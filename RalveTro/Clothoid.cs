/*
 * Models a clothoid spiral from parameter A, start radius R0, end radius R, start point Ppk and
 * direction Tang. CloData samples the curve into the internal polyline klotoida, using series for
 * x and y in terms of the angle h²/(2A²) at arc length h. It then derives the end point, the
 * end-circle centre and the shift values. Every constructor sets the five inputs before calling
 * CloData, so the derived fields exist only after construction. GetRadiusAt and GetVectorAt
 * measure along klotoida, and GetPointAt builds a second clothoid. The two Draw methods recompute
 * the vertices themselves and add a lightweight polyline whose DUCKPLAN xdata the TypedValue[]
 * constructor reads back.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BellaVan;
using Drawing = System.Drawing;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using static BellaVan.CsUtil;
using Autodesk.AutoCAD.EditorInput;

namespace RalveTro
{
    /// <summary>
    /// Derives from Polyline, but none of these members adds vertices to the inherited polyline
    /// itself; the sampled geometry lives in klotoida and in the separate entities the Draw methods
    /// append.
    /// </summary>
    public class Clothoid : Autodesk.AutoCAD.DatabaseServices.Polyline
    {
        #region Parameters
        /// <summary>
        /// Clothoid parameter; its sign picks the turning side. A positive A gives Za = -1, which
        /// turns the perpendicular offset clockwise from Tang; a negative A turns it the other way.
        /// Both Draw methods produce nothing when A is zero.
        /// </summary>
        double a;
        public double A
        {
            get { return a; }
            set { a = value; }
        }

        /// <summary>
        /// Radius at the start of the sampled piece. Zero makes the curve start at its
        /// zero-curvature origin (Ppk). Any other value starts it A²/R0 along the spiral from that
        /// origin.
        /// </summary>
        double r0;
        public double R0
        {
            get { return r0; }
            set { r0 = value; }
        }

        /// <summary>
        /// Radius at the end of the curve; the spiral's length from its origin to this radius is
        /// A²/R.
        /// </summary>
        double r;
        public double R
        {
            get { return r; }
            set { r = value; }
        }

        /// <summary>
        /// In the R0 ≠ 0 branch, CloData moves this to the spiral origin while sampling, then
        /// resets it to the first sampled vertex, so afterwards it is the start of the drawn piece.
        /// </summary>
        Point2d ppk;
        public Point2d Ppk
        {
            get { return ppk; }
            set { ppk = value; }
        }

        /// <summary>
        /// Direction of the spiral at its zero-curvature origin, not at Ppk when R0 ≠ 0. CloData
        /// and Draw use only its unit direction, while GetXData stores the raw components.
        /// </summary>
        Vector2d tang;
        public Vector2d Tang
        {
            get { return tang; }
            set { tang = value; }
        }

        /// <summary>
        /// Length from the zero-curvature origin to radius R, A²/R; for example A = 100, R = 200
        /// gives 50. When R0 ≠ 0 this includes the unsampled A²/R0 before the start.
        /// </summary>
        double l;
        public double Length
        {
            get { return l; }
        }

        double xm;
        public double XM
        {
            get { return xm; }
        }

        double ym;
        public double YM
        {
            get { return ym; }
        }

        /// <summary>
        /// End-point coordinates relative to the start, measured along and across Tang before
        /// CloData turns them by the start angle.
        /// </summary>
        double xc;
        public double X
        {
            get { return xc; }
        }

        double yc;
        public double Y
        {
            get { return yc; }
        }

        /// <summary>
        /// Offset of the end circle from the start tangent, ym − R, set at the end of CloData.
        /// </summary>
        double dr;
        public double dR
        {
            get { return dr; }
        }

        /// <summary>
        /// After CloData this holds the angle h²/(2A²) of the last sample, which is A²/(2R²) when
        /// the last sample lands exactly on l.
        /// </summary>
        double tau;
        public double Tauangle
        {
            get { return tau; }
        }

        /// <summary>
        /// Point at distance R from kpk, across the end tangent, on the turning side chosen by Za.
        /// </summary>
        internal Point2d c;
        public Point2d Center
        {
            get { return c; }
        }

        /// <summary>
        /// Last vertex of klotoida, that is the end point at radius R.
        /// </summary>
        internal Point2d kpk;
        public Point2d Kpk
        {
            get { return kpk; }
        }

        /// <summary>
        /// Result of inters on the line from c to the end point and the line through the start
        /// along the turned start tangent; it stays Point2d.Origin when inters returns no value.
        /// </summary>
        internal Point2d centar;
        internal Point2d Centar => centar;

        /// <summary>
        /// Holds the vertices sampled by CloData. GetRadiusAt and GetVectorAt measure along it, and
        /// the R0 ≠ 0 branches of both Draw methods replace it.
        /// </summary>
        internal Autodesk.AutoCAD.DatabaseServices.Polyline klotoida = new Polyline();
        #endregion


        #region ObjectData
        #region ObjectIDS
        /// <summary>
        /// _cloOId ostavlja mogucnost cuvanja ID-a referentnog objekta. (ID objekta od kog je u datom trenutku napravljena klotoida)
        /// </summary>
        public ObjectId _cloOId = ObjectId.Null;
        #endregion
        #endregion


        #region Constructors
        /// <summary>
        /// Konstructor koji formira klotoidu na osnovu datih parametara.
        /// </summary>
        public Clothoid(double a, double r0, double r, Point2d ppk, Vector2d tangenta)
        {
            // All five inputs must be assigned before CloData, because it reads every one of them
            // and fills klotoida from them.
            A = a;
            R0 = r0;
            R = r;
            Ppk = ppk;
            Tang = tangenta;

            CloData();
        }

        /// <summary>
        /// Konstructor koji formira klotoidu na osnovu datih parametrara, tako sto dohvata iz Overrule objekta xdata.
        /// </summary>
        public Clothoid(TypedValue[] clodata, Point2d ppk)
        {
            // Expects the layout GetXData writes: index 1 is a Point3d (A, R0, R) and index 2 a
            // Point3d whose X and Y are the tangent. The start point is not in the xdata, so the
            // caller supplies it. A non-Point3d value at either index makes the cast throw.
            A = ((Point3d)clodata[1].Value).X;
            R0 = ((Point3d)clodata[1].Value).Y;
            R = ((Point3d)clodata[1].Value).Z;
            Ppk = ppk;
            Tang = new Vector2d(((Point3d)clodata[2].Value).X, ((Point3d)clodata[2].Value).Y);

            CloData();
        }

        /// <summary>
        /// Konstructor koji formira klotoidu na osnovu datih parametro.
        /// </summary>
        public Clothoid(double a, double r0, double r, double[] ppk, double[] tangenta)
        {
            // The arrays give X then Y, as the Point2d and Vector2d constructors that take
            // double[] read them.
            A = a;
            R0 = r0;
            R = r;
            Ppk = new Point2d(ppk);
            Tang = new Vector2d(tangenta);

            CloData();
        }
        #endregion


        #region Methods
        /// <summary>
        /// metoda koja izracunava osnovne parametre klotoide, koristi se u svim konstrukcionim metodama da bi se izbegla duplikacija koda.
        /// </summary>
        protected void CloData()
        {
            // Za is −A/|A|, for example −1 for A = 100 and +1 for A = −100. pravj is Tang scaled
            // to unit length, so only Tang's direction matters.
            double xij, yij, Fi;
            double Za = -1 * A / Math.Abs(A);
            double _a = Math.Abs(A);
            Vector2d pravj = new Vector2d(Tang.X / Tang.Length, Tang.Y / Tang.Length);

            Vector2d tangent = Tang;

            // tau is still 0 on first construction; both branches overwrite Fitemp before it is
            // used at the end.
            double Fitemp = tau;
            double xij1 = 0.0;
            double yij1 = 0.0;

            Autodesk.AutoCAD.Geometry.Point3d pt;
            Autodesk.AutoCAD.Geometry.Point3d pt_ppk;

            // With no start radius, Ppk itself is the zero-curvature origin, so it becomes vertex
            // 0 and sampling starts just past it at h = 0.25.
            if (R0 == 0.0)
            {
                klotoida.AddVertexAt(0, ppk, 0, 0, 0);
                l = Math.Pow(_a, 2) / R; // ukupna du§ina prelazne krive 
                double h = 0.25;// 0.25 za pocetak krive
                tau = (l / 2) / R; // ukupan ugao skretanja
                Fitemp = tau;
                // Example with A = 100, R = 200: l = 50, tau = 0.125 and minStep = 10. Samples
                // fall at h = 0.25, 10.25, 20.25, 30.25, 40.25 and then 50, giving seven vertices
                // with Ppk.
                double minStep = 1.25 / tau;

                int n = 1;

                while (h <= l)
                {
                    // Fi is the tangent angle at arc length h. The two series give the distance
                    // along the origin tangent (xij) and across it (yij), with terms up to Fi¹⁸
                    // and Fi¹⁹.
                    Fi = (Math.Pow(h, 2) / (2 * Math.Pow(_a, 2)));
                    tau = Fi;
                    xij = _a * Math.Sqrt(2 * Fi) * (1 - Math.Pow(Fi, 2) / (5 * Faktoriel(2)) + Math.Pow(Fi, 4) / (9 * Faktoriel(4))
                    - Math.Pow(Fi, 6) / (13 * Faktoriel(6)) + Math.Pow(Fi, 8) / (17 * Faktoriel(8))
                    - Math.Pow(Fi, 10) / (21 * Faktoriel(10)) + Math.Pow(Fi, 12) / (25 * Faktoriel(12))
                    - Math.Pow(Fi, 14) / (29 * Faktoriel(14)) + Math.Pow(Fi, 16) / (33 * Faktoriel(16))
                    - Math.Pow(Fi, 18) / (37 * Faktoriel(18)));
                    yij = _a * Math.Sqrt(2 * Fi) * ((Fi / 3) - Math.Pow(Fi, 3) / (7 * Faktoriel(3))
                    + Math.Pow(Fi, 5) / (11 * Faktoriel(5)) - Math.Pow(Fi, 7) / (15 * Faktoriel(7)) + Math.Pow(Fi, 9) / (19 * Faktoriel(9))
                    - Math.Pow(Fi, 11) / (23 * Faktoriel(11)) + Math.Pow(Fi, 13) / (27 * Faktoriel(13))
                    - Math.Pow(Fi, 15) / (31 * Faktoriel(15)) + Math.Pow(Fi, 17) / (35 * Faktoriel(17))
                    - Math.Pow(Fi, 19) / (39 * Faktoriel(19)));

                    Point2d points = new Point2d();
                    Point2d points2 = new Point2d();

                    // Steps xij along the tangent, then yij further along it, and then turns that
                    // second point by ±90° about the first, so yij ends up perpendicular on the
                    // side chosen by Za.
                    points = this.ppk.Add(pravj * xij);
                    points2 = points.Add(pravj * yij);

                    points = points2.RotateBy(Math.PI * Za * 0.5, points);
                    klotoida.AddVertexAt(n, points, 0, 0, 0);

                    h = h + minStep;

                    // When a step overshoots l and the previous sample was more than 1e-6 short of
                    // it, h is pulled back to l so the last vertex falls exactly on the end. On
                    // the next pass h − minStep − l is 0, so the loop stops.
                    if (h > l)
                    {
                        if (h - minStep - l < -0.000001)
                        {
                            h = l;
                        }
                    }
                    n++;
                }
            }
            else
            {
                // d_lo_r is the length from radius R0 to radius R. Sampling starts at h = A²/R0,
                // and Fitemp is the angle there. Example: A = 100, R0 = 400, R = 200 gives l = 50,
                // start h = 25, d_lo_r = 25 and Fitemp = 625/20000 = 0.03125.
                l = Math.Pow(_a, 2) / R;
                double d_lo_r = l - Math.Pow(_a, 2) / R0;

                Fitemp = Math.Pow(l - d_lo_r, 2) / (2 * Math.Pow(_a, 2));

                // Coordinates of the R0 point measured from the spiral's origin, used to move Ppk
                // back to that origin.
                xij = _a * Math.Sqrt(2 * Fitemp) * (1 - Math.Pow(Fitemp, 2) / (5 * Faktoriel(2)) + Math.Pow(Fitemp, 4) / (9 * Faktoriel(4))
                - Math.Pow(Fitemp, 6) / (13 * Faktoriel(6)) + Math.Pow(Fitemp, 8) / (17 * Faktoriel(8))
                - Math.Pow(Fitemp, 10) / (21 * Faktoriel(10)) + Math.Pow(Fitemp, 12) / (25 * Faktoriel(12))
                - Math.Pow(Fitemp, 14) / (29 * Faktoriel(14)) + Math.Pow(Fitemp, 16) / (33 * Faktoriel(16))
                - Math.Pow(Fitemp, 18) / (37 * Faktoriel(18)));
                yij = _a * Math.Sqrt(2 * Fitemp) * ((Fitemp / 3) - Math.Pow(Fitemp, 3) / (7 * Faktoriel(3))
                + Math.Pow(Fitemp, 5) / (11 * Faktoriel(5)) - Math.Pow(Fitemp, 7) / (15 * Faktoriel(7)) + Math.Pow(Fitemp, 9) / (19 * Faktoriel(9))
                - Math.Pow(Fitemp, 11) / (23 * Faktoriel(11)) + Math.Pow(Fitemp, 13) / (27 * Faktoriel(13))
                - Math.Pow(Fitemp, 15) / (31 * Faktoriel(15)) + Math.Pow(Fitemp, 17) / (35 * Faktoriel(17))
                - Math.Pow(Fitemp, 19) / (39 * Faktoriel(19)));


                // Ppk is shifted through polar and angle by −xij in Tang's direction and by −yij
                // across it. The loop below then samples from the origin frame, and Ppk is reset
                // at the end of the branch.
                Ppk = polar(Ppk, angle(Ppk, Ppk.Add(Tang)), -1 * xij);
                Ppk = polar(Ppk, angle(Ppk, Ppk.Add(Tang)) + Za * 0.5 * Math.PI, -1 * yij);
                //Odredjivanje tacke PPk


                double h = l - d_lo_r;

                // tau is the total angle at R. Subtracting the start angle A²/(2R0²) leaves the
                // turn of the sampled piece; in the example that is 0.125 − 0.03125 = 0.09375.
                tau = (l / 2) / R;

                Fitemp = tau - Math.Pow(_a, 2) / r0 * (Math.Pow(_a, 2) / r0) / (2 * a * a);
                // Start tangent: Tang turned by the angle h²/(2A²) at the R0 point, in the Za
                // sense. Only the centar construction at the end reads it.
                tangent = tang.RotateBy((Za) * h * h / (2 * a * a));

                // The step is 3.5/tau, capped at 8 and at l/16, with a floor of 1 applied last, so
                // the floor wins when l < 16. In the example 28 becomes 8, then 3.125, giving nine
                // samples from h = 25 to 50.
                double minStep = 3.5 / tau;
                if (minStep > 8) minStep = 8;
                if (minStep > l / 16) minStep = l / 16;
                if (minStep < 1) minStep = 1;
                // No leading Ppk vertex here, so the first sample, the start point at radius R0,
                // is vertex 0.
                int n = 0;
                while (h <= l)
                {
                    Fi = (Math.Pow(h, 2) / (2 * Math.Pow(_a, 2)));
                    tau = Fi;
                    xij = _a * Math.Sqrt(2 * Fi) * (1 - Math.Pow(Fi, 2) / (5 * Faktoriel(2)) + Math.Pow(Fi, 4) / (9 * Faktoriel(4))
                    - Math.Pow(Fi, 6) / (13 * Faktoriel(6)) + Math.Pow(Fi, 8) / (17 * Faktoriel(8))
                    - Math.Pow(Fi, 10) / (21 * Faktoriel(10)) + Math.Pow(Fi, 12) / (25 * Faktoriel(12))
                    - Math.Pow(Fi, 14) / (29 * Faktoriel(14)) + Math.Pow(Fi, 16) / (33 * Faktoriel(16))
                    - Math.Pow(Fi, 18) / (37 * Faktoriel(18)));
                    yij = _a * Math.Sqrt(2 * Fi) * ((Fi / 3) - Math.Pow(Fi, 3) / (7 * Faktoriel(3))
                    + Math.Pow(Fi, 5) / (11 * Faktoriel(5)) - Math.Pow(Fi, 7) / (15 * Faktoriel(7)) + Math.Pow(Fi, 9) / (19 * Faktoriel(9))
                    - Math.Pow(Fi, 11) / (23 * Faktoriel(11)) + Math.Pow(Fi, 13) / (27 * Faktoriel(13))
                    - Math.Pow(Fi, 15) / (31 * Faktoriel(15)) + Math.Pow(Fi, 17) / (35 * Faktoriel(17))
                    - Math.Pow(Fi, 19) / (39 * Faktoriel(19)));

                    Point2d points = new Point2d();
                    Point2d points2 = new Point2d();

                    points = this.ppk.Add(pravj * xij);
                    points2 = points.Add(pravj * yij);

                    points = points2.RotateBy(Math.PI * Za * 0.5, points);
                    klotoida.AddVertexAt(n, points, 0, 0, 0);

                    h = h + minStep;

                    if (h > l)
                    {
                        if (h - minStep - l < -0.000001)
                        {
                            h = l;
                        }
                    }
                    // Keeps the start point's origin-frame coordinates so that the end coordinates
                    // can later be taken relative to the start.
                    if (n == 0)
                    {
                        xij1 = xij;
                        yij1 = yij;
                    }
                    n++;

                }

                // Replaces the temporary origin with the first sampled vertex, so Ppk ends as the
                // curve's start point.
                Ppk = klotoida.StartPoint.Convert2d(new Autodesk.AutoCAD.Geometry.Plane(Point3d.Origin, Vector3d.ZAxis));
            }

            kpk = klotoida.EndPoint.Convert2d(new Autodesk.AutoCAD.Geometry.Plane(Point3d.Origin, Vector3d.ZAxis));

            // pt is the start point and pt_ppk the end point, both lifted to z = 0.
            pt = new Autodesk.AutoCAD.Geometry.Point3d(Ppk.X, Ppk.Y, 0.0);
            pt_ppk = new Autodesk.AutoCAD.Geometry.Point3d(kpk.X, kpk.Y, 0.0);

            // Evaluated at tau, which now holds the last sample's angle, with a shorter series
            // than the sampling loops. In the R0 = 0 branch xij1 and yij1 stay 0, so xc and yc
            // remain the end coordinates from Ppk.
            xc = _a * Math.Sqrt(2 * tau) * (1 - Math.Pow(tau, 2) / (5 * Faktoriel(2)) + Math.Pow(tau, 4) / (9 * Faktoriel(4))
                - Math.Pow(tau, 6) / (13 * Faktoriel(6)) + Math.Pow(tau, 8) / (17 * Faktoriel(8))
                - Math.Pow(tau, 10) / (21 * Faktoriel(10)));
            yc = _a * Math.Sqrt(2 * tau) * ((tau / 3) - Math.Pow(tau, 3) / (7 * Faktoriel(3))
            + Math.Pow(tau, 5) / (11 * Faktoriel(5)) - Math.Pow(tau, 7) / (15 * Faktoriel(7)) + Math.Pow(tau, 9) / (19 * Faktoriel(9))
            - Math.Pow(tau, 11) / (23 * Faktoriel(11)));

            xc -= xij1;
            yc -= yij1;

            // Centre of the circle of radius R in local coordinates, xm = x − R·sin φ and ym = y +
            // R·cos φ, where dR = ym − R is the shift of that circle.
            // x and y are first turned into the frame of the start tangent, by the start angle A²/(2R0²).
            double fi0 = R0 == 0.0 ? 0.0 : _a * _a / (2 * R0 * R0);
            xm = xc * Math.Cos(fi0) + yc * Math.Sin(fi0) - R * Math.Sin(Fitemp);
            ym = -xc * Math.Sin(fi0) + yc * Math.Cos(fi0) + R * Math.Cos(Fitemp);
            dr = ym - R;

            // End tangent: Tang turned by l²/(2A²), which equals A²/(2R²), in the Za sense. c lies
            // R away from the end point, across that tangent.
            Vector2d pravjkpk = Tang.RotateBy(Za * l * l / (2 * a * a));
            c = polar(kpk, angle(kpk, kpk.Add(pravjkpk)) + Za * 0.5 * Math.PI, R);

            // Passes inters two pairs: c with the end point, and the start point with that point
            // plus the start tangent turned 90° counterclockwise.
            var centar = inters(new Autodesk.AutoCAD.Geometry.Point3d(new Autodesk.AutoCAD.Geometry.Plane(Autodesk.AutoCAD.Geometry.Point3d.Origin, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis), c), pt_ppk, pt, pt.Add(new Autodesk.AutoCAD.Geometry.Vector3d(new Autodesk.AutoCAD.Geometry.Plane(Autodesk.AutoCAD.Geometry.Point3d.Origin, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis), tangent).RotateBy(System.Math.PI / 2, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis)), false);
            this.centar = centar.HasValue ? centar.Value.Convert2d(new Autodesk.AutoCAD.Geometry.Plane(Autodesk.AutoCAD.Geometry.Point3d.Origin, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis)) : Autodesk.AutoCAD.Geometry.Point2d.Origin;
        }

        /// <summary>
        /// Metoda koja formira ResultBuffer objekat sa XData objektima na klotoidi.
        /// </summary>
        public Autodesk.AutoCAD.DatabaseServices.ResultBuffer GetXData()
        {
            // Group 1001 names the application, 1010 packs (A, R0, R) into one point and 1013
            // holds the tangent with Z = 0. This is the order the TypedValue[] constructor reads
            // at indexes 1 and 2; Ppk is not stored.
            ResultBuffer kloBuffer = new ResultBuffer(new TypedValue(1001, "DUCKPLAN"),
                new TypedValue(1010, new Autodesk.AutoCAD.Geometry.Point3d(a, r0, r)),
                new TypedValue(1013, new Autodesk.AutoCAD.Geometry.Point3d(tang.X, tang.Y, 0)));

            return kloBuffer;
        }

        /// <summary>
        /// metoda koja dohvata tacku klotoide na zadatom polumeru.
        /// </summary>
        public Point2d GetPointAt(double rad)
        {
            // Builds a second clothoid with the same A, R0, start and Tang but ending at radius
            // rad, and returns that curve's end point.
            Clothoid mklo = new Clothoid(A, R0, rad, Ppk, Tang);

            return mklo.Kpk;
        }

        public double GetRadiusAt(Point3d pt)
        {
            // Projects pt onto klotoida (extended) to get arc length s, then uses R·L = A², with
            // the origin A²/R0 before the start. Example: A = 100, R0 = 400, s = 25 gives
            // 10000/(25 + 25) = 200. At s = 0 it returns R0, or 9.99999999e8 when R0 is zero.
            Point3d proj = this.klotoida.GetClosestPointTo(pt, true);
            double r0 = this.R0 == 0.0 ? 9.99999999e8 : this.R0;
            return this.klotoida.GetDistAtPoint(proj) != 0 ? this.A * A / (this.klotoida.GetDistAtPoint(proj) + A * A / r0) : r0;
        }

        public Vector3d GetVectorAt(Point3d pt)
        {
            Point3d proj = this.klotoida.GetClosestPointTo(pt, true);
            double r0 = this.R0 == 0.0 ? 9.99999999e8 : this.R0;
            // dist is the arc length from the zero-curvature origin, and the tangent angle there
            // is dist²/(2A²). Example: A = 100, R0 = 400 at the start gives dist 25 and 0.03125
            // rad, turned clockwise for positive A like Za in CloData.
            double dist = this.klotoida.GetDistAtPoint(proj) + A * A / r0;
            double angldif = 0.5 * (dist * dist / (this.A * this.A));
            var _newtngnt = Tang.RotateBy(-System.Math.Sign(A) * angldif);
            return new Autodesk.AutoCAD.Geometry.Vector3d(new Autodesk.AutoCAD.Geometry.Plane(Autodesk.AutoCAD.Geometry.Point3d.Origin, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis), _newtngnt);
        }


        /// <summary>
        /// Metoda koja daje faktorijel broja x.
        /// </summary>
        public static long Faktoriel(int x)
        {
            // Returns 1 for x ≤ 0. The series use at most 19! (about 1.2e17), which fits a long;
            // past 20 the product no longer fits.
            long Temp = 1;
            for (int i = 1; i <= x; i++)
            {
                Temp = Temp * i;
            }
            return Temp;
        }

        public ObjectId Draw(Autodesk.AutoCAD.DatabaseServices.Database db, bool draw = true)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            ObjectId objid = ObjectId.Null;
            double xij, yij;
            // Recomputes the vertices from the parameters and does not read klotoida. A zero A
            // skips everything and returns ObjectId.Null.
            double Za = -1 * A / Math.Abs(A);
            double _a = Math.Abs(A);
            Vector2d pravj = new Vector2d(Tang.X / Tang.Length, Tang.Y / Tang.Length);

            Point2dCollection points3 = new Point2dCollection();
            try
            {
                if (_a != 0)
                {
                    if (R0 == 0)
                    {
                        // Same sampling as CloData's R0 = 0 branch, but the step is capped at 5
                        // and at tmpl/16 with no floor. Example: A = 100, R = 200 gives 10 → 5 →
                        // 3.125.
                        points3.Add(Ppk);
                        double tmpl = Math.Pow(_a, 2) / R; // ukupna du§ina prelazne krive 
                        double h = 0.25;// 0.25 za pocetak krive
                        double taux = (tmpl / 2) / R; // ukupan ugao skretanja
                        double minStep = 1.25 / taux;
                        if (minStep > 5) minStep = 5;
                        if (minStep > tmpl / 16) minStep = tmpl / 16;

                        Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                        while (h <= tmpl)
                        {
                            taux = Math.Pow(h, 2) / (2 * Math.Pow(_a, 2));
                            // The series stop at taux¹⁰ and taux¹¹, shorter than in CloData, so
                            // these vertices can differ slightly from klotoida's.
                            xij = _a * Math.Sqrt(2 * taux) * (1 - Math.Pow(taux, 2) / (5 * Faktoriel(2)) + Math.Pow(taux, 4) / (9 * Faktoriel(4))
                            - Math.Pow(taux, 6) / (13 * Faktoriel(6)) + Math.Pow(taux, 8) / (17 * Faktoriel(8))
                            - Math.Pow(taux, 10) / (21 * Faktoriel(10)));
                            yij = _a * Math.Sqrt(2 * taux) * ((taux / 3) - Math.Pow(taux, 3) / (7 * Faktoriel(3))
                        + Math.Pow(taux, 5) / (11 * Faktoriel(5)) - Math.Pow(taux, 7) / (15 * Faktoriel(7)) + Math.Pow(taux, 9) / (19 * Faktoriel(9))
                        - Math.Pow(taux, 11) / (23 * Faktoriel(11)));
                            Point2d points1 = new Point2d();
                            Point2d points2 = new Point2d();

                            points1 = Ppk.Add(pravj * xij);
                            points2 = points1.Add(pravj * yij);

                            points1 = points2.RotateBy(Math.PI * Za * 0.5, points1);


                            points3.Add(points1);
                            h = h + minStep;
                            if (h > tmpl)
                            {
                                // Same end snapping as CloData, with a looser 1e-5 margin.
                                if (h - minStep - tmpl < -0.00001)
                                {
                                    h = tmpl;
                                }
                            }

                        }

                        if (draw)
                        {
                            // Xdata under an application name can be attached only after that name
                            // is in the RegAppTable, so registration comes before the buffer is
                            // assigned.
                            AddRegAppTableRecord("DUCKPLAN");
                            ResultBuffer kloBuffer = new ResultBuffer(new TypedValue(1001, "DUCKPLAN"),
                                new TypedValue(1010, new Autodesk.AutoCAD.Geometry.Point3d(A, R0, R)),
                                new TypedValue(1013, new Autodesk.AutoCAD.Geometry.Point3d(Tang.X, Tang.Y, 0)));
                            // One zero bulge per vertex keeps every segment straight.
                            DoubleCollection dc = new DoubleCollection();
                            foreach (Point2d pt in points3)
                            {
                                dc.Add(0);
                            }

                            // A temporary 2D polyline is built from the points and converted into
                            // a lightweight Polyline; ConvertFrom with false keeps the new
                            // entity's own identity.
                            Polyline2d poly = new Polyline2d(Poly2dType.SimplePoly, Pt2dColPt3dCol(points3), 0, false, 0, 0, dc);

                            using (Transaction trans = db.TransactionManager.StartTransaction())
                            {
                                Polyline klotoidk = new Polyline();
                                klotoidk.ConvertFrom(poly, false);
                                klotoidk.XData = kloBuffer;
                                kloBuffer.Dispose();

                                // The entity goes into the current space of the passed database.
                                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(
                                                                            db.CurrentSpaceId,
                                                                            OpenMode.ForWrite
                                                                          );
                                objid = btr.AppendEntity(klotoidk);
                                trans.AddNewlyCreatedDBObject(klotoidk, true);
                                trans.Commit();
                            }
                        }
                    }

                    else
                    {
                        // Sampling starts at the R0 point, h = A²/R0, and is measured from Ppk
                        // with Tang's direction. Example: A = 100, R0 = 400, R = 200 gives h from
                        // 25 to 50 with step 3.125.
                        double tmpl = Math.Pow(_a, 2) / R;
                        double d_lo_r = tmpl - Math.Pow(_a, 2) / R0;

                        double h = tmpl - d_lo_r;

                        double taux = (tmpl / 2) / R;

                        double minStep = 3.5 / taux;
                        if (minStep > 8) minStep = 8;
                        if (minStep > tmpl / 16) minStep = tmpl / 16;
                        if (minStep < 1) minStep = 1;

                        Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                        // The 2500-point cap bounds the loop however small the step gets.
                        while (h <= tmpl && points3.Count < 2500)
                        {
                            taux = Math.Pow(h, 2) / (2 * Math.Pow(_a, 2));
                            xij = _a * Math.Sqrt(2 * taux) * (1 - Math.Pow(taux, 2) / (5 * Faktoriel(2)) + Math.Pow(taux, 4) / (9 * Faktoriel(4))
                            - Math.Pow(taux, 6) / (13 * Faktoriel(6)) + Math.Pow(taux, 8) / (17 * Faktoriel(8))
                            - Math.Pow(taux, 10) / (21 * Faktoriel(10)) + Math.Pow(taux, 12) / (25 * Faktoriel(12))
                            - Math.Pow(taux, 14) / (29 * Faktoriel(14)) + Math.Pow(taux, 16) / (33 * Faktoriel(16))
                            - Math.Pow(taux, 18) / (37 * Faktoriel(18)));
                            yij = _a * Math.Sqrt(2 * taux) * ((taux / 3) - Math.Pow(taux, 3) / (7 * Faktoriel(3))
                        + Math.Pow(taux, 5) / (11 * Faktoriel(5)) - Math.Pow(taux, 7) / (15 * Faktoriel(7)) + Math.Pow(taux, 9) / (19 * Faktoriel(9))
                        - Math.Pow(taux, 11) / (23 * Faktoriel(11)) + Math.Pow(taux, 13) / (27 * Faktoriel(13))
                        - Math.Pow(taux, 15) / (31 * Faktoriel(15)) + Math.Pow(taux, 17) / (35 * Faktoriel(17))
                        - Math.Pow(taux, 19) / (39 * Faktoriel(19)));
                            Point2d points1 = new Point2d();
                            Point2d points2 = new Point2d();

                            points1 = Ppk.Add(pravj * xij);
                            points2 = points1.Add(pravj * yij);

                            points1 = points2.RotateBy(Math.PI * Za * 0.5, points1);

                            points3.Add(points1);

                            h = h + minStep;

                            if (h > tmpl)
                            {
                                // Snaps to the end with no margin: any previous sample short of
                                // tmpl makes the next one tmpl, and then the loop ends.
                                if (h - minStep < tmpl
                                   )
                                {
                                    h = tmpl;
                                }
                            }
                        }

                        if (draw)
                        {
                            AddRegAppTableRecord("DUCKPLAN");
                            ResultBuffer kloBuffer = new ResultBuffer(new TypedValue(1001, "DUCKPLAN"),
                                new TypedValue(1010, new Autodesk.AutoCAD.Geometry.Point3d(A, R0, R)),
                                new TypedValue(1013, new Autodesk.AutoCAD.Geometry.Point3d(Tang.X, Tang.Y, 0)));
                            DoubleCollection dc = new DoubleCollection();
                            foreach (Point2d pt in points3)
                            {
                                dc.Add(0);
                            }

                            Polyline2d poly = new Polyline2d(Poly2dType.SimplePoly, Pt2dColPt3dCol(points3), 0, false, 0, 0, dc);

                            using (Transaction trans = db.TransactionManager.StartTransaction())
                            {
                                Polyline klotoidk = new Polyline();
                                klotoidk.ConvertFrom(poly, false);
                                klotoidk.XData = kloBuffer;
                                kloBuffer.Dispose();
                                // Replaces the CloData polyline, so GetRadiusAt and GetVectorAt
                                // then measure along a copy of the added entity.
                                klotoida = (Polyline)klotoidk.Clone();
                                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(
                                                                            db.CurrentSpaceId,
                                                                            OpenMode.ForWrite
                                                                          );
                                ObjectId objId = btr.AppendEntity(klotoidk);
                                trans.AddNewlyCreatedDBObject(klotoidk, true);
                                trans.Commit();
                                objid = objId;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Shows the full exception text; objid stays ObjectId.Null unless the entity had
                // already been appended.
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                return objid;
            }
            return objid;
        }

        private static void AddRegAppTableRecord(string regAppName)
        {
            // Works on the active document's database. The table is opened for read and upgraded
            // only when the name is missing, so repeated calls add nothing.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Transaction tr = doc.TransactionManager.StartTransaction();
            using (tr)
            {
                Autodesk.AutoCAD.DatabaseServices.RegAppTable rat = (Autodesk.AutoCAD.DatabaseServices.RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead, false);
                if (!rat.Has(regAppName))
                {
                    rat.UpgradeOpen();
                    Autodesk.AutoCAD.DatabaseServices.RegAppTableRecord ratr = new Autodesk.AutoCAD.DatabaseServices.RegAppTableRecord();
                    ratr.Name = regAppName;
                    rat.Add(ratr);
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Same sampling as the other Draw, but it uses the working database, stores the new id in
        /// _cloOId and returns the vertices. With draw false nothing touches the database, and null
        /// comes back for a zero A or any exception.
        /// </summary>
        public Point2dCollection Draw(bool draw)
        {
            double xij, yij;
            double Za = -1 * A / Math.Abs(A);
            double _a = Math.Abs(A);
            Vector2d pravj = new Vector2d(Tang.X / Tang.Length, Tang.Y / Tang.Length);

            Point2dCollection points3 = new Point2dCollection();
            try
            {
                if (_a != 0)
                {
                    if (R0 == 0)
                    {
                        points3.Add(Ppk);
                        double tmpl = Math.Pow(_a, 2) / R; // ukupna du§ina prelazne krive 
                        double h = 0.25;// 0.25 za pocetak krive
                        double taux = (tmpl / 2) / R; // ukupan ugao skretanja
                        double minStep = 1.25 / taux;
                        if (minStep > 5) minStep = 5;
                        if (minStep > tmpl / 16) minStep = tmpl / 16;

                        Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                        while (h <= tmpl)
                        {
                            taux = Math.Pow(h, 2) / (2 * Math.Pow(_a, 2));
                            xij = _a * Math.Sqrt(2 * taux) * (1 - Math.Pow(taux, 2) / (5 * Faktoriel(2)) + Math.Pow(taux, 4) / (9 * Faktoriel(4))
                            - Math.Pow(taux, 6) / (13 * Faktoriel(6)) + Math.Pow(taux, 8) / (17 * Faktoriel(8))
                            - Math.Pow(taux, 10) / (21 * Faktoriel(10)));
                            yij = _a * Math.Sqrt(2 * taux) * ((taux / 3) - Math.Pow(taux, 3) / (7 * Faktoriel(3))
                        + Math.Pow(taux, 5) / (11 * Faktoriel(5)) - Math.Pow(taux, 7) / (15 * Faktoriel(7)) + Math.Pow(taux, 9) / (19 * Faktoriel(9))
                        - Math.Pow(taux, 11) / (23 * Faktoriel(11)));
                            Point2d points1 = new Point2d();
                            Point2d points2 = new Point2d();

                            points1 = Ppk.Add(pravj * xij);
                            points2 = points1.Add(pravj * yij);

                            points1 = points2.RotateBy(Math.PI * Za * 0.5, points1);


                            points3.Add(points1);
                            h = h + minStep;
                            if (h > tmpl)
                            {
                                if (h - minStep - tmpl < -0.00001)
                                {

                                    h = tmpl;
                                }
                            }

                        }

                        if (draw)
                        {
                            AddRegAppTableRecord("DUCKPLAN");
                            ResultBuffer kloBuffer = new ResultBuffer(new TypedValue(1001, "DUCKPLAN"),
                                new TypedValue(1010, new Autodesk.AutoCAD.Geometry.Point3d(A, R0, R)),
                                new TypedValue(1013, new Autodesk.AutoCAD.Geometry.Point3d(Tang.X, Tang.Y, 0)));
                            DoubleCollection dc = new DoubleCollection();
                            foreach (Point2d pt in points3)
                            {
                                dc.Add(0);
                            }

                            Polyline2d poly = new Polyline2d(Poly2dType.SimplePoly, Pt2dColPt3dCol(points3), 0, false, 0, 0, dc);

                            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                            Autodesk.AutoCAD.DatabaseServices.Database db = HostApplicationServices.WorkingDatabase;
                            using (Transaction trans = db.TransactionManager.StartTransaction())
                            {
                                Polyline klotoidk = new Polyline();
                                klotoidk.ConvertFrom(poly, false);
                                klotoidk.XData = kloBuffer;
                                kloBuffer.Dispose();

                                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(
                                                                            db.CurrentSpaceId,
                                                                            OpenMode.ForWrite
                                                                          );
                                ObjectId objId = btr.AppendEntity(klotoidk);
                                trans.AddNewlyCreatedDBObject(klotoidk, true);
                                trans.Commit();
                                _cloOId = objId;
                            }
                        }
                    }

                    else
                    {
                        double tmpl = Math.Pow(_a, 2) / R;
                        double d_lo_r = tmpl - Math.Pow(_a, 2) / R0;

                        double h = tmpl - d_lo_r;

                        double taux = (tmpl / 2) / R;

                        double minStep = 3.5 / taux;
                        if (minStep > 8) minStep = 8;
                        if (minStep > tmpl / 16) minStep = tmpl / 16;
                        if (minStep < 1) minStep = 1;

                        Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
                        while (h <= tmpl && points3.Count < 2500)
                        {
                            taux = Math.Pow(h, 2) / (2 * Math.Pow(_a, 2));
                            xij = _a * Math.Sqrt(2 * taux) * (1 - Math.Pow(taux, 2) / (5 * Faktoriel(2)) + Math.Pow(taux, 4) / (9 * Faktoriel(4))
                            - Math.Pow(taux, 6) / (13 * Faktoriel(6)) + Math.Pow(taux, 8) / (17 * Faktoriel(8))
                            - Math.Pow(taux, 10) / (21 * Faktoriel(10)) + Math.Pow(taux, 12) / (25 * Faktoriel(12))
                            - Math.Pow(taux, 14) / (29 * Faktoriel(14)) + Math.Pow(taux, 16) / (33 * Faktoriel(16))
                            - Math.Pow(taux, 18) / (37 * Faktoriel(18)));
                            yij = _a * Math.Sqrt(2 * taux) * ((taux / 3) - Math.Pow(taux, 3) / (7 * Faktoriel(3))
                        + Math.Pow(taux, 5) / (11 * Faktoriel(5)) - Math.Pow(taux, 7) / (15 * Faktoriel(7)) + Math.Pow(taux, 9) / (19 * Faktoriel(9))
                        - Math.Pow(taux, 11) / (23 * Faktoriel(11)) + Math.Pow(taux, 13) / (27 * Faktoriel(13))
                        - Math.Pow(taux, 15) / (31 * Faktoriel(15)) + Math.Pow(taux, 17) / (35 * Faktoriel(17))
                        - Math.Pow(taux, 19) / (39 * Faktoriel(19)));
                            Point2d points1 = new Point2d();
                            Point2d points2 = new Point2d();

                            points1 = Ppk.Add(pravj * xij);
                            points2 = points1.Add(pravj * yij);

                            points1 = points2.RotateBy(Math.PI * Za * 0.5, points1);


                            points3.Add(points1);



                            h = h + minStep;

                            if (h > tmpl)
                            {
                                if (h - minStep < tmpl
                                    )
                                {
                                    h = tmpl;
                                }
                            }
                        }

                        if (draw)
                        {
                            AddRegAppTableRecord("DUCKPLAN");
                            ResultBuffer kloBuffer = new ResultBuffer(new TypedValue(1001, "DUCKPLAN"),
                                new TypedValue(1010, new Autodesk.AutoCAD.Geometry.Point3d(A, R0, R)),
                                new TypedValue(1013, new Autodesk.AutoCAD.Geometry.Point3d(Tang.X, Tang.Y, 0)));
                            DoubleCollection dc = new DoubleCollection();
                            foreach (Point2d pt in points3)
                            {
                                dc.Add(0);
                            }

                            Polyline2d poly = new Polyline2d(Poly2dType.SimplePoly, Pt2dColPt3dCol(points3), 0, false, 0, 0, dc);

                            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                            Autodesk.AutoCAD.DatabaseServices.Database db = HostApplicationServices.WorkingDatabase;
                            using (Transaction trans = db.TransactionManager.StartTransaction())
                            {
                                Polyline klotoidk = new Polyline();
                                klotoidk.ConvertFrom(poly, false);
                                klotoidk.XData = kloBuffer;
                                kloBuffer.Dispose();
                                // Here klotoida becomes the appended entity itself rather than a
                                // clone.
                                klotoida = klotoidk;
                                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(
                                                                            db.CurrentSpaceId,
                                                                            OpenMode.ForWrite
                                                                          );
                                ObjectId objId = btr.AppendEntity(klotoidk);
                                trans.AddNewlyCreatedDBObject(klotoidk, true);
                                trans.Commit();
                                _cloOId = objId;
                            }
                        }
                    }

                    return points3;
                }
                else
                {
                    return null;
                }

            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Lifts each point to z = 0, keeping the order, for the Polyline2d constructor.
        /// </summary>
        public static Point3dCollection Pt2dColPt3dCol(Point2dCollection col2d)
        {
            Point3dCollection col3d = new Point3dCollection();
            foreach (Point2d p2d in col2d)
            {
                Point3d pt3d = new Point3d(p2d.X, p2d.Y, 0.0);
                col3d.Add(pt3d);
            }
            return col3d;
        }
    }
}
