/*
 * Measures, at a point on a path, the signed distances across the path to the nearest inner and
 * nearest outer edge entities. A cross line through the point is intersected with each entity of
 * the inner set, then of the outer set, and the closest hit of each set is kept. Each distance is
 * then signed by the sign of CsUtil.LevoDesno for that hit against the forward direction.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using LorraLix;
using System;
using System.Linq;
using CsUtil = BellaVan.CsUtil;

namespace RalveTro
{
    public partial class CSAlignment
    {
        public static double[] FindOffsetsForEdges(Point3d pt, Vector3d forward, short side, Entity[] outer, Entity[] inner)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database dataBase = doc.Database;
            Editor editor = doc.Editor;
            Plane plane = new Plane(0, 0, 1, 0);
            Point3d ptBot = pt;
            Point3d ptTop = pt;

            // Normalizing keeps each half of the cross line exactly maksVidljivost long, whatever
            // the length of forward.
            forward = forward.GetNormal();

            // Half-length of the cross line, so edges farther than this from pt along it produce
            // no hit.
            double maksVidljivost = 150;


            double left = 0;
            double right = 0;

            Point3dCollection tacke = new Point3dCollection();
            if (inner != null)
            {
                foreach (Entity e in inner)
                {
                    // With side 1, pt (0,0,0) and forward (1,0,0), the point (150,0,0) rotates to
                    // (0,150,0) and (0,-150,0), giving a 300-long line through pt perpendicular to
                    // forward.
                    using (Line sideLine = new Line(pt.Add(forward.MultiplyBy(maksVidljivost)).RotateBy(side * 0.5 * Math.PI, Vector3d.ZAxis, pt), pt.Add(forward.MultiplyBy(maksVidljivost)).RotateBy(side * -0.5 * Math.PI, Vector3d.ZAxis, pt)))
                        e.IntersectWith(sideLine, Intersect.OnBothOperands, tacke, IntPtr.Zero, IntPtr.Zero);
                    if (tacke.Count != 0)
                    {
                        var sorted = tacke.Cast<Point3d>().OrderBy(x => x.DistanceTo(pt));
                        // ptBot still equal to pt means no hit yet, so the first hit is taken as
                        // is and later hits replace it only when nearer.
                        if (pt.DistanceTo(ptBot) == 0)
                            ptBot = sorted.First();
                        else if (pt.DistanceTo(sorted.First()) < pt.DistanceTo(ptBot))
                            ptBot = sorted.First();
                        // IntersectWith appends to the shared collection, so it is emptied before
                        // the next entity.
                        tacke.Clear();
                    }
                }
            }
            if (outer != null)
            {
                foreach (Entity e in outer)
                {
                    using (Line sideLine = new Line(pt.Add(forward.MultiplyBy(maksVidljivost)).RotateBy(side * 0.5 * Math.PI, Vector3d.ZAxis, pt), pt.Add(forward.MultiplyBy(maksVidljivost)).RotateBy(side * -0.5 * Math.PI, Vector3d.ZAxis, pt)))
                        e.IntersectWith(sideLine, Intersect.OnBothOperands, tacke, IntPtr.Zero, IntPtr.Zero);
                    if (tacke.Count != 0)
                    {
                        var sorted = tacke.Cast<Point3d>().OrderBy(x => x.DistanceTo(pt));
                        if (pt.DistanceTo(ptTop) == 0)
                            ptTop = sorted.First();
                        else if (pt.DistanceTo(sorted.First()) < pt.DistanceTo(ptTop))
                            ptTop = sorted.First();
                        tacke.Clear();
                    }
                }
            }
            // If no entity was hit, the point is still pt and the offset is 0.
            left = ptBot.DistanceTo(pt);
            right = ptTop.DistanceTo(pt);
            if (CsUtil.LevoDesno(pt, pt.Add(forward), ptBot) < 0) left *= -1;
            if (CsUtil.LevoDesno(pt, pt.Add(forward), ptTop) < 0) right *= -1;
            // Index 0 comes from the inner entities and index 1 from the outer ones.
            return new double[] { left, right };
        }
    }
}
