/*************** PONTO SOBRE SUPERFICIE ********************/

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using CsUtil = BellaVan.CsUtil;

namespace LorraLix
{
    public partial class SurfaceCmd
    {
        //Ponto na triangular
        public static Point3d? Pontri(Point3d pt, Face tri, bool ontri)
        {
            // Only X and Y are used for the containment test, through copies of pt and the
            // vertices with Z set to 0, while the full 3D vertices a, b and c are kept for the
            // plane that gives the height.
            Point3d a = tri.GetVertexAt(0), b = tri.GetVertexAt(1), c = tri.GetVertexAt(2), ptrec2 = new Point3d(pt.X, pt.Y, 0);
            Point3d a2 = new Point3d(a.X, a.Y, 0), b2 = new Point3d(b.X, b.Y, 0), c2 = new Point3d(c.X, c.Y, 0);
            double areatri, area1, area2, area3;
            // These are the areas of the three sub-triangles that pt forms with each edge. A point
            // inside or on the triangle makes them add up to the triangle's own area, and a point
            // outside makes the sum larger. For example, triangle (0,0),(1,0),(0,1) has area 0.5;
            // pt (0.25,0.25) gives 0.125+0.125+0.25 = 0.5, while pt (1,1) gives 0.5+0.5+0.5 = 1.5.
            areatri = TriArea(ptrec2, a2, b2, false);
            area1 = TriArea(ptrec2, a2, c2, false);
            area2 = TriArea(ptrec2, c2, b2, false);
            area3 = TriArea(a2, b2, c2, false);
            // With ontri false the test below is forced to pass, so the height comes from the
            // triangle's plane even when pt lies outside the triangle in plan.
            if (!ontri) area3 = areatri + area1 + area2;
            // The difference, rounded to six decimals, must be at most 0.000001 (10e-7); otherwise
            // the method returns null.
            if (Math.Round(Math.Abs(area3 - (areatri + area1 + area2)), 6) <= 10e-7)
            {
                double x;
                double y;
                double z3;
                // The cross product of the two edges from a gives the plane normal (area3, x, y),
                // and z3 is the plane constant, so the plane is area3*X + x*Y + y*Z + z3 = 0; from
                // here on area3 holds a normal component, not an area.
                Vector3d v1 = a.GetVectorTo(b);
                Vector3d v2 = a.GetVectorTo(c);
                area3 = v1.Y * v2.Z - v1.Z * v2.Y;
                x = v1.Z * v2.X - v1.X * v2.Z;
                y = v1.X * v2.Y - v1.Y * v2.X;
                // A zero normal Z means the triangle stands vertical in plan. The tiny substitute
                // avoids a division by zero but yields a very large Z.
                if (y == 0) y = 0.00000000001;
                z3 = -1 * (area3 * a.X + x * a.Y + y * a.Z);
                // Solves the plane equation for Z at pt's X and Y. For example, a=(0,0,0),
                // b=(1,0,0), c=(0,1,1) give normal (0,-1,1) and constant 0, so pt (0.2,0.5) gets Z
                // = 0.5, which lies on the plane z = y.
                return new Point3d(pt.X, pt.Y, (-1 * (z3 + area3 * pt.X + x * pt.Y)) / y);
            }
            return null;
        }
        //Ponto na triangular 2
        public static Point3d? Pontri(Point3d pt, Point3d t1, Point3d t2, Point3d t3, bool ontri = false)
        {
            // This is the same computation as the Face overload but on three loose vertices, with
            // ontri defaulting to false.
            double area1, area2, area3, area4, cx, cy, cz;
            Point3d pt2 = new Point3d(pt.X, pt.Y, 0);
            Point3d a = new Point3d(t1.X, t1.Y, 0), b = new Point3d(t2.X, t2.Y, 0), c = new Point3d(t3.X, t3.Y, 0);
            area4 = TriArea(pt2, a, b, false);
            area1 = TriArea(pt2, a, c, false);
            area2 = TriArea(pt2, c, b, false);
            area3 = TriArea(a, b, c, false);
            // Zeroing all four areas makes the difference 0, so with ontri false the test always
            // passes and the plane height is returned wherever pt lies.
            if (!ontri)
            {
                area1 = area2 = area3 = area4 = 0;
            }
            if (Math.Round(Math.Abs(area3 - (area4 + area1 + area2)), 6) <= 10e-7)
            {
                Vector3d v1 = t1.GetVectorTo(t2);
                Vector3d v2 = t1.GetVectorTo(t3);
                area4 = v1.Y * v2.Z - v1.Z * v2.Y;
                cx = v1.Z * v2.X - v1.X * v2.Z;
                cy = v1.X * v2.Y - v1.Y * v2.X;
                // The same guard against a vertical triangle as in the Face overload.
                if (cy == 0) cy = 0.00000000001;
                cz = -1 * (area4 * t1.X + cx * t1.Y + cy * t1.Z);
                return new Point3d(pt.X, pt.Y, (-1 * (cz + area4 * pt.X + cx * pt.Y)) / cy);
            }
            return null;
        }
        //ponto sobre superficie 4 start
        public static Point3d? ponsrf(Point3d pt, List<Face> trilist)
        {
            // The result stays null unless some face in the list contains pt.
            Point3d? retnormal = null;
            for (int k = 0; k < trilist.Count; k++)
            {
                Face fac = trilist[k];
                double a, b, c, d;
                // Heron's formula on three distances gives each area: b for pt with vertices 0 and
                // 1, c for vertices 0 and 2, d for vertices 1 and 2, and finally a1 for the face
                // itself. Math.Abs keeps rounding error from making the square-root argument
                // negative.
                double a1 = CsUtil.distance(pt, fac.GetVertexAt(0), false);
                double b1 = CsUtil.distance(pt, fac.GetVertexAt(1), false);
                double c1 = CsUtil.distance(fac.GetVertexAt(0), fac.GetVertexAt(1), false);
                a = 0.5 * (a1 + b1 + c1);
                b = Math.Sqrt(Math.Abs(a * (a - a1) * (a - b1) * (a - c1)));
                a1 = CsUtil.distance(pt, fac.GetVertexAt(0), false);
                b1 = CsUtil.distance(pt, fac.GetVertexAt(2), false);
                c1 = CsUtil.distance(fac.GetVertexAt(0), fac.GetVertexAt(2), false);
                a = 0.5 * (a1 + b1 + c1);
                c = Math.Sqrt(Math.Abs(a * (a - a1) * (a - b1) * (a - c1)));
                a1 = CsUtil.distance(pt, fac.GetVertexAt(1), false);
                b1 = CsUtil.distance(pt, fac.GetVertexAt(2), false);
                c1 = CsUtil.distance(fac.GetVertexAt(1), fac.GetVertexAt(2), false);
                a = 0.5 * (a1 + b1 + c1);
                d = Math.Sqrt(Math.Abs(a * (a - a1) * (a - b1) * (a - c1)));
                a1 = CsUtil.distance(fac.GetVertexAt(0), fac.GetVertexAt(1), false);
                b1 = CsUtil.distance(fac.GetVertexAt(1), fac.GetVertexAt(2), false);
                c1 = CsUtil.distance(fac.GetVertexAt(0), fac.GetVertexAt(2), false);
                a = 0.5 * (a1 + b1 + c1);
                a1 = Math.Sqrt(Math.Abs(a * (a - a1) * (a - b1) * (a - c1)));
                // The same area-sum containment test as Pontri, with a tolerance of 0.000001.
                if (Math.Round(Math.Abs(a1 - (b + c + d)), 6) <= 10e-7)
                {
                    double z2;
                    Vector3d v1 = fac.GetVertexAt(0).GetVectorTo(fac.GetVertexAt(1));
                    Vector3d v2 = fac.GetVertexAt(0).GetVectorTo(fac.GetVertexAt(2));
                    a1 = v1.Y * v2.Z - v1.Z * v2.Y;
                    b1 = v1.Z * v2.X - v1.X * v2.Z;
                    c1 = v1.X * v2.Y - v1.Y * v2.X;
                    if (c1 == 0) c1 = 0.00000000001;
                    z2 = -1 * (a1 * fac.GetVertexAt(0).X + b1 * fac.GetVertexAt(0).Y + c1 * fac.GetVertexAt(0).Z);

                    // Height of pt on the face's plane, found the same way as in Pontri.
                    retnormal = new Point3d(pt.X, pt.Y, (-1 * (z2 + a1 * pt.X + b1 * pt.Y)) / c1);
                    // Setting k to the count ends the loop, so the first matching face in list
                    // order wins and later faces are not checked.
                    k = trilist.Count;
                }
            }





            return retnormal;
        }
        //ponto sobre superficie 4 start
        public static Point3d? ponsrf(Point3d pt, List<facecrlist> trilist, bool order = true)
        {
            // The result stays null when no candidate triangle contains pt.
            Point3d? retnormal = null;
            comparept = pt;
            // Only triangles whose circle contains pt in plan are kept. Center and pt
            // share the same Z, so the distance is horizontal. A point exactly on a circle,
            // as a vertex of the triangle is, is kept.
            if(order)
                trilist = trilist.AsParallel().Where(fcr => pt.DistanceTo(new Point3d(fcr.Center.X, fcr.Center.Y, pt.Z)) <= fcr.Radius).ToList();

            trilist.OrderBy(x => x.Center.DistanceTo(pt));
            for (int k = 0; k < trilist.Count; k++)
            {
                // Vertices of the candidate triangle; the same Heron area-sum test and plane
                // height as the Face overload follow.
                Point3d a = trilist[k].Vertex1, b = trilist[k].Vertex2, c = trilist[k].Vertex3;
                double A, B, C, D;
                double a1 = CsUtil.distance(pt, a, false);
                double b1 = CsUtil.distance(pt, b, false);
                double c1 = CsUtil.distance(a, b, false);
                A = 0.5 * (a1 + b1 + c1);
                B = Math.Sqrt(Math.Abs(A * (A - a1) * (A - b1) * (A - c1)));
                //A2
                a1 = CsUtil.distance(pt, a, false);
                b1 = CsUtil.distance(pt, c, false);
                c1 = CsUtil.distance(a, c, false);
                A = 0.5 * (a1 + b1 + c1);
                C = Math.Sqrt(Math.Abs(A * (A - a1) * (A - b1) * (A - c1)));
                //A3
                a1 = CsUtil.distance(pt, b, false);
                b1 = CsUtil.distance(pt, c, false);
                c1 = CsUtil.distance(b, c, false);
                A = 0.5 * (a1 + b1 + c1);
                D = Math.Sqrt(Math.Abs(A * (A - a1) * (A - b1) * (A - c1)));
                //A4
                a1 = CsUtil.distance(a, b, false);
                b1 = CsUtil.distance(b, c, false);
                c1 = CsUtil.distance(a, c, false);
                A = 0.5 * (a1 + b1 + c1);
                a1 = Math.Sqrt(Math.Abs(A * (A - a1) * (A - b1) * (A - c1)));
                // This overload accepts a larger mismatch of 0.00025 between the triangle's area
                // and the sum of the three sub-areas, so points just outside an edge still count
                // as on the triangle.
                if (Math.Round(Math.Abs(a1 - (B + C + D)), 6) <= 0.00025)
                {
                    double z2;
                    Vector3d v1 = a.GetVectorTo(b);
                    Vector3d v2 = a.GetVectorTo(c);
                    a1 = v1.Y * v2.Z - v1.Z * v2.Y;
                    b1 = v1.Z * v2.X - v1.X * v2.Z;
                    c1 = v1.X * v2.Y - v1.Y * v2.X;
                    if (c1 == 0) c1 = 0.00000000001;
                    z2 = -1 * (a1 * a.X + b1 * a.Y + c1 * a.Z);
                    retnormal = new Point3d(pt.X, pt.Y, (-1 * (z2 + a1 * pt.X + b1 * pt.Y)) / c1);
                    // The first triangle that passes ends the loop.
                    k = trilist.Count;
                }
            }


            return retnormal;
        }
        public static Point3d? ponsrf(Point3d pt, List<facecrlist> trilist, out facecrlist tri)
        {
            Point3d? retnormal = null;
            // tri starts at its default value so the out parameter is assigned even when no
            // triangle matches and null is returned.
            tri = default(facecrlist);
            comparept = pt;
            // Unlike the overload above, the circle filter is always applied here, and it builds a
            // new list, so the caller's list is not changed.
            trilist = trilist.ToList().Where(fcr => pt.DistanceTo(new Point3d(fcr.Center.X, fcr.Center.Y, pt.Z)) <= fcr.Radius).ToList();
            trilist.OrderBy(x => x.Center.DistanceTo(pt)).ToList();
            for (int k = 0; k < trilist.Count; k++)
            {
                Point3d a = trilist[k].Vertex1, b = trilist[k].Vertex2, c = trilist[k].Vertex3;
                double A, B, C, D;
                double a1 = CsUtil.distance(pt, a, false);
                double b1 = CsUtil.distance(pt, b, false);
                double c1 = CsUtil.distance(a, b, false);
                A = 0.5 * (a1 + b1 + c1);
                B = Math.Sqrt(Math.Abs(A * (A - a1) * (A - b1) * (A - c1)));
                //A2
                a1 = CsUtil.distance(pt, a, false);
                b1 = CsUtil.distance(pt, c, false);
                c1 = CsUtil.distance(a, c, false);
                A = 0.5 * (a1 + b1 + c1);
                C = Math.Sqrt(Math.Abs(A * (A - a1) * (A - b1) * (A - c1)));
                //A3
                a1 = CsUtil.distance(pt, b, false);
                b1 = CsUtil.distance(pt, c, false);
                c1 = CsUtil.distance(b, c, false);
                A = 0.5 * (a1 + b1 + c1);
                D = Math.Sqrt(Math.Abs(A * (A - a1) * (A - b1) * (A - c1)));
                //A4
                a1 = CsUtil.distance(a, b, false);
                b1 = CsUtil.distance(b, c, false);
                c1 = CsUtil.distance(a, c, false);
                A = 0.5 * (a1 + b1 + c1);
                a1 = Math.Sqrt(Math.Abs(A * (A - a1) * (A - b1) * (A - c1)));
                // The tolerance here is the tighter 0.000001, not the 0.00025 used by the overload
                // above.
                if (Math.Round(Math.Abs(a1 - (B + C + D)), 6) <= 10e-7)
                {
                    double z2;
                    Vector3d v1 = a.GetVectorTo(b);
                    Vector3d v2 = a.GetVectorTo(c);
                    a1 = v1.Y * v2.Z - v1.Z * v2.Y;
                    b1 = v1.Z * v2.X - v1.X * v2.Z;
                    c1 = v1.X * v2.Y - v1.Y * v2.X;
                    if (c1 == 0) c1 = 0.00000000001;
                    z2 = -1 * (a1 * a.X + b1 * a.Y + c1 * a.Z);
                    retnormal = new Point3d(pt.X, pt.Y, (-1 * (z2 + a1 * pt.X + b1 * pt.Y)) / c1);
                    // The matching triangle is handed back so the caller knows which face the
                    // height came from.
                    tri = trilist[k];
                    k = trilist.Count;
                }
            }


            // This is null with tri at its default value when pt fell in no candidate triangle.
            return retnormal;
        }
    }
}
