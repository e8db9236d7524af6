namespace BellaVan
{
    using System;
    using System.Collections.Generic;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.ApplicationServices;
    using System.Windows.Forms;

    /// <summary>
    /// Static geometry helpers for the add-in. Angles are in radians, measured counterclockwise
    /// from the +X axis, unless a method says otherwise.
    /// </summary>
    public static class CsUtil
    {
        public struct rezgrupa
        {
            public bool tf;
            public Point2d pt;
        }


        /// <summary>
        /// Formats a chainage as kilometres + metres. The metre part always has three integer
        /// digits and numdec decimals. For example, 12345.678 with numdec 2 becomes "12+345.68",
        /// and 5.2 with numdec 1 becomes "0+005.2".
        /// </summary>
        public static string realtostat(double station, int numdec = 2)
        {
            // Rounding comes before the split, so 999.996 with 2 decimals becomes "1+000.00" and
            // not "0+1000.00".
            station = Math.Round(station, numdec);
            string format1 = "";
            for (int i = 0; i < numdec; i++)
            {
                format1 = format1 + "0";
            }
            format1 = "{0:000." + format1 + "}";
            string newstation = string.Format("{0}", Math.Floor(station / 1000)) + "+" + string.Format(format1, station % 1000);//string station
            return newstation;
        }

        /// <summary>
        /// Inverse of realtostat. The text is split at the last '+', and the part after it keeps
        /// the sign, so "12+345.68" gives 12000 + 345.68 = 12345.68. Text without '+' makes
        /// Substring throw ArgumentOutOfRangeException. Parsing uses the current culture, which
        /// matches the separator written by realtostat.
        /// </summary>
        public static double stattoreal(string station)
        {
            double newstat = double.Parse(station.Substring(0, station.LastIndexOf("+"))) * 1000;
            newstat = newstat + double.Parse(station.Substring(station.LastIndexOf("+")));
            return newstat;
        }



        /// <summary>
        /// Precizan metod za utvrdjivanje unutrasnjosti poligona
        /// </summary>
        /// <param name="p"></param>
        /// <param name="polygon"></param>
        /// <returns></returns>
        public static bool InsidePolygon(Point3d p, Entity polygon)
        {
            Point3dCollection pointsOfIntersection = new Point3dCollection();
            // Ray casting: a ray 1,000,000 units long is cast in +X from p, and an odd number of
            // crossings means inside. Polygon parts more than that far along X from p are never
            // crossed. A ray through a vertex or along an edge can change the count.
            polygon.IntersectWith(new Line(p, p.Add(new Vector3d(1000000.0, 0, 0))), Intersect.OnBothOperands,
                pointsOfIntersection, new IntPtr(0), new IntPtr(0));
            return pointsOfIntersection.Count % 2 > 0.5;
        }

        /// <summary>
        /// Same ray test against a closed polyline built from the XY of each point. Z values and
        /// bulges are dropped, and the list order sets the edge order.
        /// </summary>
        public static bool InsidePolygon(Point3d p, List<Point3d> polygon)
        {
            Point3dCollection pointsOfIntersection = new Point3dCollection();
            Polyline p1 = new Polyline();
            for (int i = 0; i < polygon.Count; i++)
            {
                Point3d p2 = polygon[i];
                p1.AddVertexAt(i, new Point2d(p2.X, p2.Y), 0, 0, 0);
            }
            p1.Closed = true;
            p1.IntersectWith(new Line(p, p.Add(new Vector3d(1000000.0, 0, 0))), Intersect.OnBothOperands,
                pointsOfIntersection, new IntPtr(0), new IntPtr(0));
            return pointsOfIntersection.Count % 2 > 0.5;
        }

        /// <summary>
        /// Deli dva broja na "prirodan" nacin
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public static double cecsdivide(double x, double y)
        {
            // A zero divisor becomes 1e-12, so 5/0 gives 5e12 and 0/0 gives 0, not infinity or
            // NaN. A negative divisor close to zero is left as it is.
            if (y == 0) y = 0.000000000001;
            return x / y;
        }

        /// <summary>
        /// Pravi point2d iz point3d
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static Point2d flatpt(Point3d p)
        {
            return new Point2d(p.X, p.Y);
        }

        public static Point2d Point2D(this Point3d p)
        {
            return new Point2d(p.X, p.Y);
        }

        public static Vector2d Point2D(this Vector3d p)
        {
            return new Vector2d(p.X, p.Y);
        }

        /// <summary>
        /// Pravi point3d iz point2d
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static Point3d pt3d(Point2d p)
        {
            return new Point3d(p.X, p.Y, 0);
        }

        /// <summary>
        /// Metoda koja racuna rastojanje izmedju dve tacke
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="spatial"></param>
        /// <returns></returns>
        public static double distance(this Point3d p1, Point3d p2, bool spatial = false)
        {
            if (!spatial) return Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
            else return Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y) + (p2.Z - p1.Z) * (p2.Z - p1.Z));
        }

        public static double distance(Point2d p1, Point2d p2)
        {
            return Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
        }


        public static double Distance2d(this Point3d p1, Point3d p2)
        {
            return Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
        }


        /// <summary>
        /// Changes only the vertex whose position in the vertex sequence equals i. A negative or
        /// too-large i changes nothing. The polyline must belong to the active document's database.
        /// </summary>
        public static void SetPl3dVertex(this Polyline3d pl, int i, Point3d newPos)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                int num = 0;
                foreach (ObjectId id in pl)
                {
                    PolylineVertex3d pvert = (PolylineVertex3d)trans.GetObject(id, OpenMode.ForRead);
                    if (i == num)
                    {
                        pvert.UpgradeOpen();
                        pvert.Position = newPos;
                    }
                    pvert.Close();
                    num++;
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// Returns null when i is outside the vertex range.
        /// </summary>
        public static PolylineVertex3d GetPl3dVertex(this Polyline3d pl, int i)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            PolylineVertex3d pvert = null;
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                int num = 0;
                foreach (ObjectId id in pl)
                {
                    if (i == num)
                    {
                        pvert = (PolylineVertex3d)trans.GetObject(id, OpenMode.ForRead).Clone();
                    }
                    if (pvert != null) break;
                    num++;
                }
                trans.Commit();
            }
            return pvert;
        }

        /// <summary>
        /// medjutacka izmedju 2 tacke
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static Point2d mid(Point2d p1, Point2d p2)
        {
            Point2d ret = new Point2d(0.5 * (p2.X + p1.X), 0.5 * (p2.Y + p1.Y));
            return ret;

        }

        /// <summary>
        /// medjutacka izmedju 2 tacke
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static Point3d mid(this Point3d p1, Point3d p2)
        {
            Point3d ret = new Point3d(0.5 * (p2.X + p1.X), 0.5 * (p2.Y + p1.Y), 0.5 * (p2.Z + p1.Z));
            return ret;

        }

        /// <summary>
        /// medjutacka linije
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public static Point3d mid(this Line line)
        {
            Point3d p1 = line.StartPoint, p2 = line.EndPoint;
            Point3d ret = new Point3d(0.5 * (p2.X + p1.X), 0.5 * (p2.Y + p1.Y), 0.5 * (p2.Z + p1.Z));
            return ret;
        }

        /// <summary>
        /// Polarna tacka
        /// </summary>
        /// <param name="p"></param>
        /// <param name="angle"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static Point2d polar(Point2d p, double angle, double distance)
        {
            Point2d ret = new Point2d(p.X + distance * Math.Cos(angle), p.Y + distance * Math.Sin(angle));
            return ret;
        }

        /// <summary>
        /// Polarna tacka, 2d
        /// </summary>
        /// <param name="p"></param>
        /// <param name="angle"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static Point2d polar(Point3d p, double angle, double distance)
        {
            Point2d ret = new Point2d(p.X + distance * Math.Cos(angle), p.Y + distance * Math.Sin(angle));
            return ret;
        }

        /// <summary>
        /// Polarna tacka, 3d
        /// </summary>
        /// <param name="p"></param>
        /// <param name="vector"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public static Point3d polar(this Point3d p, Vector3d vector, double distance)
        {
            // The direction is scaled to unit length, so distance is the true offset. A zero
            // vector gives NaN coordinates.
            vector = new Vector3d(vector.X / vector.Length, vector.Y / vector.Length, vector.Z / vector.Length);
            Point3d ret = new Point3d(p.X + distance * vector.X, p.Y + distance * vector.Y, p.Z + distance * vector.Z);
            return ret;
        }

        /// <summary>
        /// Ugao definisan sa dve tacke
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double angle(Point2d p1, Point2d p2)
        {
            double ret;
            // The dx and dy signs pick the quadrant, so the result is in [0, 2π). For example,
            // (0,0) to (-1,-1) gives π + π/4 = 5π/4. A zero dx makes the division infinite, but
            // the axis branches below return the exact value. Coincident points return 0.
            ret = Math.Atan(Math.Abs(p2.Y - p1.Y)
                / Math.Abs(p2.X - p1.X));
            if (p2.Y - p1.Y > 0 && p2.X - p1.X > 0)
                return ret;
            else if (p2.Y - p1.Y > 0 && p2.X - p1.X < 0)
                return Math.PI - ret;
            else if (p2.Y - p1.Y < 0 && p2.X - p1.X < 0)
                return Math.PI + ret;
            else if (p2.Y - p1.Y < 0 && p2.X - p1.X > 0)
                return 2 * Math.PI - ret;
            else if (p2.Y - p1.Y == 0 && p2.X - p1.X > 0)
                return 0;
            else if (p2.Y - p1.Y == 0 && p2.X - p1.X < 0)
                return Math.PI;
            else if (p2.Y - p1.Y > 0 && p2.X - p1.X == 0)
                return Math.PI / 2;
            else if (p2.Y - p1.Y < 0 && p2.X - p1.X == 0)
                return 3 * Math.PI / 2;
            else if (p2.Y - p1.Y == 0 && p2.X - p1.X == 0)
                return 0;
            else return ret;
        }

        /// <summary>
        /// Ugao definisan sa dve tacke
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double angle(Point3d p1, Point3d p2)
        {
            double ret;
            // Same as the 2D overload; Z is ignored.
            ret = Math.Atan(Math.Abs(p2.Y - p1.Y)
                / Math.Abs(p2.X - p1.X));
            if (p2.Y - p1.Y > 0 && p2.X - p1.X > 0)
                return ret;
            else if (p2.Y - p1.Y > 0 && p2.X - p1.X < 0)
                return Math.PI - ret;
            else if (p2.Y - p1.Y < 0 && p2.X - p1.X < 0)
                return Math.PI + ret;
            else if (p2.Y - p1.Y < 0 && p2.X - p1.X > 0)
                return 2 * Math.PI - ret;
            else if (p2.Y - p1.Y == 0 && p2.X - p1.X > 0)
                return 0;
            else if (p2.Y - p1.Y == 0 && p2.X - p1.X < 0)
                return Math.PI;
            else if (p2.Y - p1.Y > 0 && p2.X - p1.X == 0)
                return Math.PI / 2;
            else if (p2.Y - p1.Y < 0 && p2.X - p1.X == 0)
                return 3 * Math.PI / 2;
            else if (p2.Y - p1.Y == 0 && p2.X - p1.X == 0)
                return 0;
            else return ret;
        }

        /// <summary>
        /// Presecna tacka 2 poligona, u 3d
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="p4"></param>
        /// <param name="onSeg"></param>
        /// <returns></returns>
        public static Point3d? inters(Point3d p1, Point3d p2, Point3d p3, Point3d p4, bool onSeg = false)
        {
            // Only the first intersection point is returned, and null means no intersection. With
            // onSeg both inputs are bounded segments; without it they are infinite lines. Skew 3D
            // lines do not meet, so they give null.
            Point3d[] pttemp;
            if (onSeg)
            {
                LineSegment3d line = new LineSegment3d(p1, p2);
                LineSegment3d segment = new LineSegment3d(p3, p4);
                pttemp = line.IntersectWith(segment);
            }
            else
            {
                Line3d line = new Line3d(p1, p2);
                Line3d segment = new Line3d(p3, p4);
                pttemp = line.IntersectWith(segment);
            }
            if (pttemp != null) return pttemp[0];
            else return null;
        }

        /// <summary>
        /// Presecna tacka 2 poligona, u 2d
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="p4"></param>
        /// <param name="onSeg"></param>
        /// <returns></returns>
        public static Point3d? inters2d(this Point3d p1, Point3d p2, Point3d p3, Point3d p4, bool onSeg = false)
        {
            // Z is set to 0 first, so lines at different heights still meet in plan. The returned
            // point has Z = 0.
            Point3d[] pttemp;
            LinearEntity3d line, segment;
            if (onSeg)
            {
                line = new LineSegment3d(new Point3d(p1.X, p1.Y, 0), new Point3d(p2.X, p2.Y, 0));
                segment = new LineSegment3d(new Point3d(p3.X, p3.Y, 0), new Point3d(p4.X, p4.Y, 0));
            }
            else
            {
                line = new Line3d(new Point3d(p1.X, p1.Y, 0), new Point3d(p2.X, p2.Y, 0));
                segment = new Line3d(new Point3d(p3.X, p3.Y, 0), new Point3d(p4.X, p4.Y, 0));
            }
            pttemp = line.IntersectWith(segment);
            if (pttemp != null) return pttemp[0];
            else return null;
        }

        public static Point3d? inters2d(Point2d p1, Point2d p2, Point2d p3, Point2d p4, bool onSeg)
        {
            Point3d[] pttemp;
            LinearEntity3d line, segment;
            if (onSeg)
            {
                line = new LineSegment3d(new Point3d(p1.X, p1.Y, 0), new Point3d(p2.X, p2.Y, 0));
                segment = new LineSegment3d(new Point3d(p3.X, p3.Y, 0), new Point3d(p4.X, p4.Y, 0));
            }
            else
            {
                line = new Line3d(new Point3d(p1.X, p1.Y, 0), new Point3d(p2.X, p2.Y, 0));
                segment = new Line3d(new Point3d(p3.X, p3.Y, 0), new Point3d(p4.X, p4.Y, 0));
            }
            pttemp = line.IntersectWith(segment);
            if (pttemp != null) return pttemp[0];
            else return null;
        }

        /// <summary>
        /// Ako je tacka levo - vraca -1
        /// Ako je desno - vraca 1
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static short LevoDesno(Point3d p1, Point3d p2, Point3d p)
        {
            // The angle to p is taken relative to the direction p1→p2. Both angles are in [0, 2π),
            // so one NormalizeAngle step brings the difference into range. For example, with p1
            // (0,0), p2 (1,0) and p (0,1) the difference is π/2, which gives -1 (left). A point on
            // the line ahead gives -1, and one behind gives 1.
            double al = angle(p1, p2); //trebalo bi da bude u smeru kretanja
            double a = angle(p1, p);
            if (NormalizeAngle(a - al) < Math.PI) return -1;
            else return 1;
        }

        /// <summary>
        /// Ako je tacka levo - vraca -1
        /// Ako je desno - vraca 1
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static short LevoDesno(Point2d start, Point2d end, Point2d p)
        {
            // Same test as the 3D overload; a difference below π means p is counterclockwise of
            // the direction, which is left.
            double al = angle(start, end); //trebalo bi da bude u smeru kretanja
            double a = angle(start, p);
            double res = NormalizeAngle(a - al);
            if (res < Math.PI) return -1;
            else return 1;
        }

        /// <summary>
        /// Normalizuje ugao, vraca rezultat u rasponu od 0 do 2PI
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static double NormalizeAngle(double angle)
        {
            // Only one 2π is added or subtracted. The result is in [0, 2π] only for inputs from
            // -2π to 4π. An input of exactly 2π is returned unchanged.
            if (angle < 0)
                return 2 * Math.PI + angle;
            else if (angle > 2 * Math.PI)
                return angle - 2 * Math.PI;
            else return angle;
        }

        /// <summary>
        /// For input in [0, 2π] this gives the smaller turn in [0, π]; for example 3π/2 gives π/2.
        /// A negative input returns its absolute value with no wrapping.
        /// </summary>
        public static double DeltaAngle(double angle)
        {
            if (angle < 0)
                return Math.Abs(angle);
            else if (angle > Math.PI)
                return 2 * Math.PI - angle;
            else return angle;
        }

        /// <summary>
        /// Konvertuje 0,5656565 deg u 0,33,56 dms
        /// </summary>
        public static double[] DegToDMS(double angle)
        {
            // Math.Floor rounds negative angles downward, so -0.5 gives -1° 30' 0", which adds up
            // to -0.5.
            double deg = Math.Floor(angle);
            double min = Math.Floor(60 * (angle - deg));
            double sec = 60 * (60 * (angle - deg) - min);
            return new double[] { deg, min, sec };
        }

        /// <summary>
        /// Konvertuje dms u deg
        /// </summary>
        /// <param name="d"></param>
        /// <param name="m"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public static double DMSToDeg(int d, int m, double s)
        {
            // The minutes and seconds are always added, so a negative d needs negative m and s as
            // well. For example, (-12, 30, 0) gives -11.5 and not -12.5.
            return d + (double)m / 60 + s / 3600.0;
        }

        /// <summary>
        /// Metoda koja vraca informaciju da li je tacka u ekstentsu
        /// </summary>
        /// <param name="point"></param>
        /// <param name="LL"></param>
        /// <param name="UR"></param>
        /// <returns></returns>
        public static bool InsideExtents(Point3d point, Point3d LL, Point3d UR, bool bordersincluded = true)
        {
            // Only X and Y are compared, and Z is ignored. LL must be the minimum corner and UR
            // the maximum, otherwise nothing is inside.
            if (bordersincluded)
            {
                if (point.X <= UR.X && point.X >= LL.X && point.Y <= UR.Y && point.Y >= LL.Y) return true;
            }
            else
            {
                if (point.X < UR.X && point.X > LL.X && point.Y < UR.Y && point.Y > LL.Y) return true;
            }
            return false;
        }

        /// <summary>
        /// Metoda koja vraca informaciju da li je linija u ekstentsu
        /// </summary>
        /// <param name="line"></param>
        /// <param name="LL"></param>
        /// <param name="UR"></param>
        /// <param name="complete"></param>
        /// <returns></returns>
        public static bool InsideExtents(Line line, Point3d LL, Point3d UR, bool complete = true)
        {
            // The endpoint checks always include the borders. With complete = false, at least one
            // endpoint must be inside. A line that crosses the extents with both ends outside
            // gives false.
            if (complete)
            {
                if (InsideExtents(line.StartPoint, LL, UR) && InsideExtents(line.EndPoint, LL, UR)) return true;
            }
            else
            {
                if (InsideExtents(line.StartPoint, LL, UR) || InsideExtents(line.EndPoint, LL, UR)) return true;
            }
            return false;
        }

        /// <summary>
        /// Konvertuje matematicki ugao u azimut
        /// </summary>
        /// <param name="ang"></param>
        /// <returns></returns>
        public static double MathAngleToAzimouth(double ang)
        {
            // Converts counterclockwise-from-east to clockwise-from-north. For example, 0 gives
            // π/2 (east), π gives 3π/2 (west), π/4 stays π/4, and -π/2 gives π (south). Inputs in
            // (-3π/2, 5π/2] give a result in [0, 2π).
            if (ang <= 0) return Math.PI / 2 - ang;
            else if (ang > Math.PI / 2) { return 5 * Math.PI / 2 - ang; }
            else
            {
                return Math.PI / 2 - ang;
            }
        }

        /// <summary>
        /// Nagib u profilu (dY/dX), u procentima ako je percent
        /// </summary>
        public static double grade(Point3d p1, Point3d p2, bool percent)
        {
            return cecsdivide(p2.Y - p1.Y, p2.X - p1.X) * (percent ? 100 : 1);
        }

        /// <summary>
        /// Nagib u prostoru: dZ podeljeno sa rastojanjem u osnovi
        /// </summary>
        public static double grade3d(Point3d p1, Point3d p2)
        {
            return cecsdivide(p2.Z - p1.Z, Distance2d(p1, p2));
        }

        /// <summary>
        /// Najbliza tacka duzi a-b tacki pt, u osnovi (Z se interpolira duz duzi)
        /// </summary>
        public static Point3d ClosestPoint(Point3d pt, Point3d a, Point3d b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double t = Math.Max(0, Math.Min(1, cecsdivide((pt.X - a.X) * dx + (pt.Y - a.Y) * dy, dx * dx + dy * dy)));
            return a + (b - a) * t;
        }

        /// <summary>
        /// medjutacka izmedju 2 tacke, u osnovi
        /// </summary>
        public static Point2d mid2d(Point3d p1, Point3d p2)
        {
            return new Point2d(0.5 * (p2.X + p1.X), 0.5 * (p2.Y + p1.Y));
        }

        /// <summary>
        /// Svodi ugao na (-PI, PI]
        /// </summary>
        public static double skralfa(double angle)
        {
            while (angle > Math.PI) angle -= 2 * Math.PI;
            while (angle <= -Math.PI) angle += 2 * Math.PI;
            return angle;
        }

        /// <summary>
        /// Tacka p (u osnovi) na ivici a-b, sa Z interpolisanim duz ivice. Sa onSeg je null van ivice.
        /// </summary>
        public static Point3d? prof(this Point3d p, Point3d a, Point3d b, bool onSeg)
        {
            double t = cecsdivide(Distance2d(a, p), Distance2d(a, b));
            if (onSeg && (t > 1 || Distance2d(ClosestPoint(p, a, b), p) > 1e-6)) return null;
            return new Point3d(p.X, p.Y, a.Z + t * (b.Z - a.Z));
        }
    }
}
