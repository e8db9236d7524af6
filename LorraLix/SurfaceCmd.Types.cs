/*
 * Holds static state shared across the surface commands, including the entity list, isoline step,
 * last entity, pivot and direction points, cell size, an integer list, transient graphics and a
 * pane, plus small value types for indexed points, cut edges and fill/cut border sets. facecrlist
 * keeps a triangle together with its plan circumcircle, computed once in its constructor, and
 * tests plan containment. prof only forwards to a shared helper.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace LorraLix
{
    public partial class SurfaceCmd
    {
        public static DBObjectCollection _transientgraphics = null;
        public static Autodesk.AutoCAD.Windows.Pane pane = new Autodesk.AutoCAD.Windows.Pane();
        public static bool _surfManagerDialogActive = false;
        static List<Entity> _entList = new List<Entity>();
        static double _isoStep;
        static Entity _lastEnt = null;
        static Point3d _pivotPt, _directionPt;
        static double _cellSize;
        static List<int> _rvlist = new List<int>();

        public enum DatFileFormat { PointNo, Description, X, Y, Z }

        public struct polylist
        {
            public int index;
            public Point2d pt;
        }

        public struct polylist3D
        {
            public int index;
            public Point3d pt;
        }

        public struct CutEdge
        {
            public Point3d Start, End;
        }

        public struct fillcutedge
        {
            public double fill, cut;
            public List<CutEdge> border;
        }

        /// <summary>
        /// Trougao sa opisanim krugom u osnovi (Center ima Z = 0, Radius je u osnovi).
        /// </summary>
        public struct facecrlist
        {
            public Point3d Vertex1, Vertex2, Vertex3, Center;
            public double Radius;
            public ObjectId FaceId;

            /// <summary>
            /// Read-only short aliases for the vertex, centre and radius fields.
            /// </summary>
            public Point3d t1 => Vertex1;
            public Point3d t2 => Vertex2;
            public Point3d t3 => Vertex3;
            public Point3d c => Center;
            public double r => Radius;

            public facecrlist(Point3d p1, Point3d p2, Point3d p3)
            {
                Vertex1 = p1; Vertex2 = p2; Vertex3 = p3; FaceId = ObjectId.Null;
                double bx = p2.X - p1.X, by = p2.Y - p1.Y, cx = p3.X - p1.X, cy = p3.Y - p1.Y;
                // d is twice the signed plan cross product of edges p1→p2 and p1→p3, and it is
                // zero exactly when the points are collinear in plan. Example: p1=(0,0), p2=(2,0),
                // p3=(0,2) give d=8 and Center=(1,1), so Radius is √2.
                double d = 2 * (bx * cy - by * cx);
                // Collinear in plan: no circumcircle, the midpoint of the first edge stands in.
                Center = d == 0 ? new Point3d(p1.X + bx / 2, p1.Y + by / 2, 0) : new Point3d(
                    p1.X + (cy * (bx * bx + by * by) - by * (cx * cx + cy * cy)) / d,
                    p1.Y + (bx * (cx * cx + cy * cy) - cx * (bx * bx + by * by)) / d, 0);
                // Measured from Vertex1 in plan only, so in the collinear case it is half the
                // first edge's plan length.
                Radius = Math.Sqrt((p1.X - Center.X) * (p1.X - Center.X) + (p1.Y - Center.Y) * (p1.Y - Center.Y));
            }

            public facecrlist(Face f) : this(f.GetVertexAt(0), f.GetVertexAt(1), f.GetVertexAt(2))
            {
                // Set after the chained constructor, which stores ObjectId.Null.
                FaceId = f.ObjectId;
            }

            /// <summary>
            /// Is the point inside the triangle, not on its border, in plan.
            /// </summary>
            public bool IsPointInside(Point3d p)
            {
                double s1 = (Vertex2.X - Vertex1.X) * (p.Y - Vertex1.Y) - (Vertex2.Y - Vertex1.Y) * (p.X - Vertex1.X);
                double s2 = (Vertex3.X - Vertex2.X) * (p.Y - Vertex2.Y) - (Vertex3.Y - Vertex2.Y) * (p.X - Vertex2.X);
                double s3 = (Vertex1.X - Vertex3.X) * (p.Y - Vertex3.Y) - (Vertex1.Y - Vertex3.Y) * (p.X - Vertex3.X);
                // A strict sign match on all three edges accepts either winding order. A zero on
                // any edge makes the result false, so points on an edge or vertex are rejected,
                // and so is every point of a triangle that is degenerate in plan.
                return (s1 > 0 && s2 > 0 && s3 > 0) || (s1 < 0 && s2 < 0 && s3 < 0);
            }
        }

        /// <summary>
        /// Tacka p na ivici a-b, sa Z interpolisanim duz ivice.
        /// </summary>
        public static Point3d? prof(Point3d p, Point3d a, Point3d b, bool onSeg)
        {
            return BellaVan.CsUtil.prof(p, a, b, onSeg);
        }
    }
}
