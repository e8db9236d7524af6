using System;
using System.Globalization;
using Autodesk.AutoCAD.Geometry;

namespace FendaDex
{
    public static class StringExtension
    {
        public static Point3d ToPoint(this string str)
        {
            // Text is northing then easting, so token 1 becomes X and token 0 becomes Y; extra
            // tokens past the third are ignored. Parsing uses the invariant culture.
            if (str.Split(' ').Length > 2) return new Point3d(Double.Parse(str.Split(' ')[1], CultureInfo.InvariantCulture), Double.Parse(str.Split(' ')[0], CultureInfo.InvariantCulture), Double.Parse(str.Split(' ')[2], CultureInfo.InvariantCulture));
            else return new Point3d(Double.Parse(str.Split(' ')[1], CultureInfo.InvariantCulture), Double.Parse(str.Split(' ')[0], CultureInfo.InvariantCulture), 0.0);
        }

    }
    public static class Point3dExtension
    {
        public static string ToStr(this Point3d pt)
        {
            // Northing (Y) is written first to match ToPoint's input order.
            return String.Format(CultureInfo.InvariantCulture, "{0:F8} {1:F8}", pt.Y, pt.X);
        }

        public static string ToStr3d(this Point3d pt)
        {
            return String.Format(CultureInfo.InvariantCulture, "{0:F8} {1:F8} {2:F8}", pt.Y, pt.X, pt.Z);
        }
    }
}
