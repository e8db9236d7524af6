/*
 * Formats AutoCAD points as space-separated text with eight decimals, putting Y before X.
 */
using Autodesk.AutoCAD.Geometry;

namespace RalveTro
{
    public static class Point3dExtension
    {
        public static string ToStr(this Point3d pt)
        {
            // (1,2,0) gives "2.00000000 1.00000000".
            return string.Format("{0:F8} {1:F8}", pt.Y, pt.X);
        }

        public static string ToStr3d(this Point3d pt)
        {
            return string.Format("{0:F8} {1:F8} {2:F8}", pt.Y, pt.X, pt.Z);
        }
    }
}
