/*
 * Tests points against a stored AutoCAD line: the side comes from the sign of CsUtil.LevoDesno on
 * its start and end points, and the distance from projecting onto the line extended past its ends.
 * "Far" compares that projection with mid. Callers must set line and mid before any call. Polar
 * places CsUtil.polar's result in the plane z = 0.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BellaVan;

namespace RalveTro
{
  public partial class PlanCommand
  {
    private sealed class LineSideFilter
    {
      public Line line;
      public Point3d mid;

      public LineSideFilter() { }

      internal bool IsLeft(Point3d x)
      {
        return CsUtil.LevoDesno(((Curve) line).StartPoint, ((Curve) line).EndPoint, x) > 0;
      }

      /// <summary>
      /// Gives the same value as DistanceRight; the side of the point is not checked.
      /// </summary>
      internal double DistanceLeft(Point3d x)
      {
        return ((Curve) line).GetClosestPointTo(x, true).DistanceTo(x);
      }

      internal bool IsFarLeft(Point3d x)
      {
        // Passing true extends the line, so the projection may fall beyond its ends; with length
        // 10, a point counts as far once its projection lies over 6.5 from mid.
        return ((Curve) line).GetClosestPointTo(x, true).DistanceTo(mid) > 0.65 * line.Length;
      }

      internal bool IsRight(Point3d x)
      {
        return CsUtil.LevoDesno(((Curve) line).StartPoint, ((Curve) line).EndPoint, x) < 0;
      }

      internal double DistanceRight(Point3d x)
      {
        return ((Curve) line).GetClosestPointTo(x, true).DistanceTo(x);
      }

      internal bool IsFarRight(Point3d x)
      {
        return ((Curve) line).GetClosestPointTo(x, true).DistanceTo(mid) > 0.65 * line.Length;
      }
    }
  }
  
  public static class Point3dExtensionMethods
  {
    public static Point3d Polar(this Point3d p, double angle, double dist)
    {
      return new Point3d((PlanarEntity) new Plane(0.0, 0.0, 1.0, 0.0), CsUtil.polar(p, angle, dist));
    }
  }
}
