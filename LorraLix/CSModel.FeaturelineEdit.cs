/*
 * Lets the user draw a 3D polyline through picked points, and re-spaces the vertices of an
 * existing one at a fixed distance. FeaturelineEdit (command FTLINEEDIT) picks a Polyline3d and
 * loads its vertices into the shared static fields _featureline and _vertices. It then marks each
 * segment with green transient chevrons and asks for a spacing and whether to keep the original
 * vertices. Finally it builds a replacement polyline from the start point, the evenly spaced
 * points and, if chosen, the original vertices in between. The original is erased; the new
 * polyline takes its layer, colour index and XData, and the shared fields are reset at the end.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.GraphicsInterface;
using System.Linq;
using CsUtil = BellaVan.CsUtil;

namespace LorraLix
{
    public partial class CSModel
    {
        /// <summary>
        /// Draws a featureline, a 3D polyline through the picked points (with their Z), until Enter.
        /// </summary>
        public static void CreateFeatureLine()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Point3dCollection pts = new Point3dCollection();
            PromptPointResult ppr = doc.Editor.GetPoint(new PromptPointOptions("\nStarting point"));
            // Picking continues until a prompt returns anything but OK; the later prompts allow an
            // empty answer, so Enter ends input.
            while (ppr.Status == PromptStatus.OK)
            {
                pts.Add(ppr.Value);
                ppr = doc.Editor.GetPoint(new PromptPointOptions("\nNext point") { BasePoint = ppr.Value, UseBasePoint = true, AllowNone = true });
            }
            // With fewer than two points there is no segment, so nothing is added to the drawing.
            if (pts.Count < 2) return;
            using (DocumentLock docLock = doc.LockDocument())
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                Polyline3d featureline = new Polyline3d(Poly3dType.SimplePoly, pts, false);
                btr.AppendEntity(featureline);
                tr.AddNewlyCreatedDBObject(featureline, true);
                tr.Commit();
            }
        }

        [CommandMethod("FTLINEEDIT")]
        public static void FeaturelineEdit()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            PromptEntityOptions peo = new PromptEntityOptions("\nPick featureline");
            peo.SetRejectMessage("Please select featureline 3d polyline entity!");
            peo.AddAllowedClass(typeof(Polyline3d), true);
            PromptEntityResult per = doc.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;
            ObjectId featurelineid = per.ObjectId;
            // Shared state from any earlier run is reset before the new polyline is read.
            _featureline = null;
            _vertices = new List<Point3d>();
            _start = null;
            using (Transaction tx = doc.Database.TransactionManager.StartTransaction())
            {
                _featureline = (Polyline3d)tx.GetObject(featurelineid, OpenMode.ForRead);
                _vertices.Clear();
                foreach (ObjectId vid in _featureline)
                {
                    PolylineVertex3d vertex = (PolylineVertex3d)tx.GetObject(vid, OpenMode.ForRead);
                    // Erased vertices are skipped, so _vertices holds only the live positions, in
                    // polyline order.
                    if (!vertex.IsErased)
                        _vertices.Add(vertex.Position);
                }
            }

            SurfaceCmd.ClearTransientGraphics();
            DBObjectCollection dbc = new DBObjectCollection();
            TransientManager tm = TransientManager.CurrentTransientManager;
            // For each segment, two lines meet at its midpoint and are rotated ±135° in plan from
            // the segment direction, forming a chevron that points the way the polyline runs.
            for (int i = 0; i < _vertices.Count - 1; i++)
            {
                Point3d p1 = _vertices[i];            
                Point3d p2 = CsUtil.mid(p1, _vertices[i + 1]);
                // The chevron arms are a third of the half-segment. For a 12-unit segment the
                // midpoint is 6 from p1, so each arm is 1.998 long.
                double dist = (0.333 *  p1.DistanceTo(p2));
                Line l = null; 
                Vector3d vec = p1.GetVectorTo(p2);
                vec = vec.RotateBy(Math.PI * 3 / 4, Vector3d.ZAxis);
                vec = vec.GetNormal();
                l = new Line(p2.Add(vec.MultiplyBy(dist)), p2);
                l.Color = Color.FromRgb(0, 255, 0);
                dbc.Add(l);
                tm.AddTransient(l, TransientDrawingMode.Main, 128, new IntegerCollection());
                vec = p1.GetVectorTo(p2);
                vec = vec.RotateBy(-Math.PI * 3 / 4, Vector3d.ZAxis);
                vec = vec.GetNormal();
                l = new Line(p2.Add(vec.MultiplyBy(dist)), p2);
                l.Color = Color.FromRgb(0, 255, 0);
                dbc.Add(l);
                tm.AddTransient(l, TransientDrawingMode.Main, 128, new IntegerCollection());
            }
            SurfaceCmd.ClearTransientGraphics();

            // The spacing must be positive, which guarantees the distance loop below always
            // advances.
            PromptDoubleOptions pdo = new PromptDoubleOptions("\nAdd vertices at equidistance: ");
            pdo.DefaultValue = 5;
            pdo.UseDefaultValue = true;
            pdo.AllowZero = false;
            pdo.AllowNegative = false;
            PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);           
            // The chevrons in dbc are cleared once the spacing prompt ends, whether or not it
            // succeeded.
            SurfaceCmd.ClearTransientGraphics(dbc);
            if (pdr.Status != PromptStatus.OK)
            {
                return;
            }
            double dblval = pdr.Value;
            PromptKeywordOptions pko = new PromptKeywordOptions("\nInclude existing vertices points?");
            pko.Keywords.Add("Yes");
            pko.Keywords.Add("No");
            pko.Keywords.Default = "Yes";
            pko.AppendKeywordsToMessage = true;
            PromptResult pr = doc.Editor.GetKeywords(pko);
            if (pr.Status != PromptStatus.OK)
            {
                return;
            }
            string kwd = pr.StringResult;

            using (Transaction tx = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)tx.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                Polyline3d featureline = (Polyline3d)tx.GetObject(featurelineid, OpenMode.ForWrite);
                // The XData is captured before the polyline is rebuilt, so it can be copied onto
                // the replacement.
                ResultBuffer rb = featureline.XData;
                // dblend is the full length of the polyline, measured to its end parameter.
                double dblend = featureline.GetDistanceAtParameter(featureline.EndParam);
                List<Point3d> lp = new List<Point3d>();
                foreach (ObjectId vid in featureline)
                {
                    PolylineVertex3d vertex = (PolylineVertex3d)tx.GetObject(vid, OpenMode.ForRead, false);
                    if (!vertex.IsErased)
                        lp.Add(vertex.Position);
                }
                // The first vertex is dropped because the start point is added to lpnew
                // explicitly. The list still holds the end vertex.
                lp = lp.Skip(1).ToList();
                List<Point3d> lpnew = new List<Point3d>();
                lpnew.Add(featureline.StartPoint);
                // Rounding can leave the pass pulled back onto the end (below) a little past it;
                // that pass still runs.
                for (double d = dblval; d <= dblend + 0.0001; d += dblval)
                {
                    featureline = (Polyline3d)tx.GetObject(featurelineid, OpenMode.ForWrite);
                    // The requested distance is clamped just short of the length, so the point is
                    // always taken on the curve.
                    Point3d p =  featureline.GetPointAtDist(Math.Min(d, dblend - 0.0001));
                    // Each step takes every original vertex still left that lies at or before d,
                    // in order; the loop runs over a copy, since the list changes as they are taken.
                    foreach (Point3d pn in lp.ToList())
                    {
                        if (featureline.GetDistAtPoint(pn) <= d)
                        {
                            // A vertex lying exactly at d (at most the end) is dropped, since the
                            // spaced point added next takes its place.
                            if (featureline.GetDistAtPoint(pn) != Math.Min(d, dblend) && kwd == "Yes")
                                lpnew.Add(pn);
                            // Each original vertex is removed once handled, so it is added at most
                            // once. When lp empties, the pull-back below stops.
                            lp.Remove(pn);
                        }
                    }
                    // The spaced point follows any original vertices taken at this step, so lpnew
                    // stays ordered by distance along the line.
                    lpnew.Add(p);
                    // If original vertices remain and the next step would pass the end, d is
                    // pulled back so the next pass lands exactly on the end. In the 12-unit
                    // example, d becomes 7, then steps to 12, giving a last point at 11.9999.
                    // A pass that already reached the end point (within the 0.0001 above) is
                    // the last, even if rounding left d a little short of it.
                    if (lp.Count != 0 && (d + dblval) > dblend && d < dblend - 0.0001)
                        d = dblend - dblval;
                }
                // The replacement is built from lpnew as an open, simple 3D polyline that keeps
                // each point's Z.
                featureline.Erase();
                Polyline3d pl = new Polyline3d(Poly3dType.SimplePoly,
                        new Point3dCollection(lpnew.ToArray()),false);
                pl.Layer = featureline.Layer;
                pl.ColorIndex = featureline.ColorIndex;
                space.AppendEntity(pl);
                tx.AddNewlyCreatedDBObject(pl, true);
                if (rb != null)
                    pl.XData = rb;
                // The shared fields are cleared again after the commit, so no state from this edit
                // carries into the next command.
                _featureline = featureline;
                _vertices.Clear();
                tx.Commit();
            }
            _featureline = null;
            _vertices = new List<Point3d>();
            _start = null;
            SurfaceCmd.ClearTransientGraphics();
            SurfaceCmd.ClearTransientGraphics(dbc);
        }
    }
}
