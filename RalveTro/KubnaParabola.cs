/*
 * Builds a cubic-parabola transition curve as a polyline and inserts it into the current drawing
 * space. The constructor stores the length, radius, start point and tangent, then calls KubnaData.
 * KubnaData places the vertices along the tangent and derives the end point, the end tangent
 * angle, the shift values and the circle centre. Draw registers the DUCKPLAN application name,
 * attaches XData to the stored polyline and appends it to current space.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using BellaVan;

namespace RalveTro
{
    class KubnaParabola : Polyline
    {
        #region Atributi

        #region protected
        /// <summary>
        /// Working values filled by KubnaData. Tau is the tangent angle at the end point, Xm and Ym
        /// locate the circle centre in local coordinates, and dr is the radial shift.
        /// </summary>
        private double L;
        private double Tau;
        private double Xm;
        private double Ym;
        private double dr;
        private double Xc;
        private double Yc;
        #endregion

        #region internal
        internal Point2d C;
        internal Point2d kpk;
        internal Point2d Centar;
        #endregion

        #region public
        public double A { get; set; }
        public double R0 { get; set; }
        public double R { get; set; }
        public Point2d Ppk { get; set; }
        public Vector2d Tang { get; set; }
        public double Length { get { return L; } }
        public double XM { get { return Xm; } }
        public double YM { get { return Ym; } }
        public double X { get { return Xc; } }
        public double Y { get { return Yc; } }
        public double dR { get { return dr; } }
        public double Tauangle { get { return Tau; } }
        public Point2d Center { get { return C; } }
        public Point2d Kpk { get { return kpk; } }

        #endregion

        /// <summary>
        /// The vertices go into this separate polyline, not into the KubnaParabola instance, and
        /// Draw appends this object.
        /// </summary>
        internal Polyline parabola = new Polyline();

        #endregion

        #region Konstruktor
        public KubnaParabola(double l, double r, Point2d ppk, Vector2d tangenta)
        {
            L = Math.Abs(l);
            // The sign of l carries the turning direction in A. For example, l = -60 and r = 300
            // give A = -sqrt(18000) ≈ -134.16.
            A = Math.Sign(l) * Math.Sqrt(L * r);
            R0 = 0;
            R = r;
            Ppk = ppk;
            Tang = tangenta;
            KubnaData();
        }
        #endregion

        #region Metode
        protected void KubnaData()
        {
            double x = 0;
            double y = 0;
            double u = 0;
            double step = 0;
            double uukupno = 0;
            //orijentacija A i tangente//
            double orijA = -1.0 * A / Math.Abs(A);
            double modA = Math.Abs(A);
            Vector2d dirTang = new Vector2d(Tang.X / Tang.Length, Tang.Y / Tang.Length);
            Vector2d dirTang1 = Tang;

            //GENERISANJE KUBNE PARABOLE//
            double Tau = this.Tau;
            // The long form is used when the length reaches R/3.5 or more. With R = 300, that
            // threshold is about 85.7.
            bool KPLDOV_KONF = L >= R / 3.5;
            double LkubParabole = L;
            if (KPLDOV_KONF)
            {
                LkubParabole = L;
                double L_proracunskog = L - Math.Pow(L, 3) / (40.0 * R * R);
                L = L /L_proracunskog;
            }

            if (R0 == 0)
            {
                parabola.AddVertexAt(0, Ppk, 0, 0, 0);
                // A²/R gives back |l|, so Length ends up as the input length. For example, 18000 /
                // 300 = 60.
                L = Math.Pow(modA, 2) / R;
                this.Tau = L / (2.0 * R);

                //broj tačaka u kubnoj parabloli//
                Tau = this.Tau;
                // The step is at most 5 units and gets shorter as the end angle grows. With Tau =
                // 60/600 = 0.1, the step is min(5, 7.5) = 5, so vertices fall at 5, 10, …, 60,
                // which is 13 points including Ppk.
                u = Math.Min(5, 0.75 / this.Tau);
                step = u;
                Point2d p = Ppk;
                int i = 1;
                uukupno = 0;

                while (uukupno < LkubParabole)
                {
                    uukupno += step;

                    y = Math.Pow(uukupno, 3) / (6.0 * R * L);
                    if (KPLDOV_KONF)
                    {
                        y = Math.Pow(uukupno, 3) / (6.0 * R * LkubParabole);
                        // In the long form, each offset is scaled by (1 + (L/2R)²)^(3/2).
                        y *= Math.Sqrt(Math.Pow(1 + Math.Pow((LkubParabole / (2.0 * R)), 2), 3));
                    }
                    // An overshooting step is clamped so the last vertex lands exactly at the full
                    // length. For L = 62, the step to 65 becomes 62.
                    if (uukupno > LkubParabole)
                    {
                        uukupno = LkubParabole;
                        y = Math.Pow(uukupno, 3) / (6.0 * R * L);
                        if (KPLDOV_KONF)
                        {
                            y = Math.Pow(uukupno, 3) / (6.0 * R * LkubParabole);
                            y *= Math.Sqrt(Math.Pow(1 + Math.Pow((LkubParabole / (2.0 * R)), 2), 3));
                        }
                    }
                    Point2d vert = new Point2d();
                    Point2d vert1 = new Point2d();
                    vert = Ppk + dirTang * uukupno;
                    vert1 = vert + dirTang * y;

                    // vert is the station on the tangent, and vert1 lies y further along that
                    // tangent. Rotating vert1 a quarter-turn about vert moves the offset
                    // perpendicular to the tangent, on the side chosen by orijA.
                    vert = vert1.RotateBy((Math.PI) * (orijA) * 0.5, vert);
                    parabola.AddVertexAt(i, vert, 0, 0, 0);
                    i += 1;
                }
           }
            //4.prolazenje kroz Kpk//
            kpk = parabola.EndPoint.Convert2d(new Plane(0, 0, 1, 0));
            Point3d Ppk3d = new Point3d(Ppk.X, Ppk.Y, 0);
            Point3d Kpk3d = new Point3d(kpk.X, kpk.Y, 0);
            Xc = LkubParabole;
            // For the example with L = 60 and R = 300, Yc = 216000 / 108000 = 2.
            Yc = Math.Pow(Xc, 3) / (6.0 * R * LkubParabole);
            Tau = LkubParabole / (2.0 * R);
            if (KPLDOV_KONF)
            {
                Yc = Math.Pow(Xc, 3) / (6.0 * R * LkubParabole);
                Yc *= Math.Sqrt(Math.Pow(1 + Math.Pow((LkubParabole / (2.0 * R)), 2), 3));
                // In the long form, the end angle is taken from the slope 3Yc/L rather than L/2R.
                Tau = Math.Atan(3.0 * Yc / LkubParabole);
            }
            // With Tau = 0.1 and R = 300, this gives Xm ≈ 60 − 29.95 = 30.05 and Ym ≈ 2 + 298.50 =
            // 300.50, so dr ≈ 0.50.
            Xm = Xc - R * Math.Sin(Tau);
            Ym = Yc + R * Math.Cos(Tau);
            dr = Ym - R;



            //center circle//
            Vector2d rt = dirTang1.RotateBy(orijA * Tau);
            // The end tangent is the start tangent turned by Tau. C lies at distance R from kpk,
            // at a quarter-turn from that end tangent.
            C = CsUtil.polar(kpk, CsUtil.angle(kpk, kpk + rt) + orijA * 0.5 * Math.PI, R);
            // Centar is where the line from C to the end point meets the normal to the start
            // tangent at Ppk. The result is nullable, so Value throws if CsUtil.inters returns
            // null.
            Centar = CsUtil.inters(new Point3d(new Plane(0, 0, 1, 0), C),
            Kpk3d, Ppk3d, Ppk3d + (new Vector3d(new Plane(0, 0, 1, 0), Tang)).RotateBy(Math.PI / 2.0,
                    Vector3d.ZAxis), false).Value.Convert2d(new Plane(0, 0, 1, 0));
        }
        public void Draw(Database db)
        {
            //Dodavanje "DUCKPLAN" tipa u tabelu registrovanih aplikacija 
            //ukoliko vec ne postoji 
            string RegAppName = "DUCKPLAN";
            // The application name must exist in the RegApp table before XData that uses it can be
            // assigned.
            AddRegAppTableRecord(RegAppName);

            ResultBuffer rb;
            // Code 1010 packs A, R0 and R into one point, and code 1013 packs the tangent
            // components.
            rb = new ResultBuffer(new TypedValue(1001, RegAppName),
                new TypedValue(1010, new Point3d(A, this.R0, R)),
                new TypedValue(1013, new Point3d(Tang.X, Tang.Y, 0.1)));
            //pocetak transakcije
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // upisujemo u prethodno kreiran XDATA  
                this.parabola.XData = rb;
                rb.Dispose();

                // The polyline is placed in whichever space is current, model or paper.
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                // append poligon u current space
                ObjectId polyId = btr.AppendEntity(this.parabola);

                //Transakcija o dodavanju novog objekta
                tr.AddNewlyCreatedDBObject(this.parabola, true);

                //Ubacivanje u crtez
                tr.Commit();

            }

        }
        /// <summary> 
        /// Adds a new RegAppTableRecord to the 
        /// DB's RegAppTable 
        /// </summary> 
        /// <param name="regAppName">The name of 
        /// the new RegAppTableRecord</param> 
        /// 
        private static void AddRegAppTableRecord(string regAppName)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.
                 DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            // Start a transaction 
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // Open the Registered applications table for read 
                RegAppTable rat;
                // The table is opened for read first and upgraded to write only when the name is
                // missing, so a name that already exists is left untouched.
                rat = (RegAppTable)tr.GetObject(db.RegAppTableId,
                                   OpenMode.ForRead, false);

                if (!rat.Has(regAppName))
                {

                    // Upgrade the table for write 
                    rat.UpgradeOpen();
                    // Create a new RegAppTableRecord 
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = regAppName;

                    // Add the new RegAppTableRecord to the table 
                    // and the transaction 
                    rat.Add(ratr);
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }

                // Save the database changes and dispose of the transaction 
                tr.Commit();
            }
        }
        #endregion
    }
}
