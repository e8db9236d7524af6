/*
 * Labels contour lines with their elevation and chains loose line segments into polylines. The
 * LBLISO command puts the contours it works on into the shared static fields _entList and
 * _isoStep. It then attaches EditorContours_PointMonitor, which on each cursor move rebuilds a
 * preview text in _lastEnt and in the transient graphics set. Each accepted pick appends that same
 * text to the current space, with a masking wipeout appended just before it. The handler is
 * detached while other prompts run and again before the command ends. GroupPoly and GroupPoly3D
 * separately join segments that share endpoints into open 2D or 3D polylines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using BellaVan;
using ACad = Autodesk.AutoCAD.ApplicationServices.Application;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace LorraLix
{
    public partial class SurfaceCmd
    {
        #region Contour labels
        /// <summary>
        /// Takes the contours from the group holding the picked entity, or the picked entity alone,
        /// then loops over point prompts: the Settings keyword edits text height and precision,
        /// each picked point commits the previewed label, and Enter or cancel ends the command.
        /// </summary>
        [CommandMethod("LBLISO")]
        public static void LabelContours()
        {
            Document doc = ACad.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            PromptEntityOptions peo = new PromptEntityOptions("\nPick contour");
            PromptEntityResult peres = doc.Editor.GetEntity(peo);
            if (peres.Status != PromptStatus.OK) return;
            ObjectId grid = peres.ObjectId;
            int surffragmentfactor = 5;
            double isostep = 1;
            List<Entity> entlist = new List<Entity>();
            string xdat = "";
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                Entity ent = (Entity)tr.GetObject(grid, OpenMode.ForRead);
                Group gr = RalveTro.PlanCommand.GetGroupForObjectId(grid);
                if (gr != null)
                {
                    xdat = gr.Description;
                    // The group description is split on ';': the text after the last '=' of the
                    // second field is the contour step, and that of the last field is an integer
                    // factor. For a description such as "x;s=0.5;f=5" this gives 0.5 and 5. Parse
                    // throws if a field is missing or not numeric.
                    isostep = Double.Parse(xdat.Split(';')[1].Split('=').Last());
                    surffragmentfactor = int.Parse(xdat.Split(';').Last().Split('=').Last());
                    entlist = RalveTro.CSAlignment.GetGroupEntities(gr).ToList();
                }
                else entlist.Add(ent);
                tr.Commit();
            }
            // Copied into statics because the point monitor handler reads them; they must be set
            // before it is attached below.
            _entList = entlist;
            _isoStep = isostep;
            // USERR1 and USERI4 carry text height and decimal places between runs, and the monitor
            // rereads them on every cursor move.
            double textheight = double.Parse(ACad.GetSystemVariable("USERR1").ToString());
            int decimalPrecision = int.Parse(ACad.GetSystemVariable("USERI4").ToString());
            // The lock is held until the command ends; every early return disposes it first.
            DocumentLock doclock = doc.LockDocument();
            PromptPointOptions ppo = new PromptPointOptions("\nPick point on contour to label");
            ppo.Keywords.Add("Settings");
            ppo.AppendKeywordsToMessage = true;
            ppo.AllowNone = true;
            ed.PointMonitor += EditorContours_PointMonitor;
            PromptPointResult pres = doc.Editor.GetPoint(ppo);
            while (pres.Status == PromptStatus.Keyword)
            {
                // PointMonitor fires during any prompt, so the preview is detached while the
                // settings are typed. A cancel at either value prompt ends the whole command.
                ed.PointMonitor -= EditorContours_PointMonitor;
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nText height");
                pdo.DefaultValue = textheight;
                pdo.UseDefaultValue = true;
                PromptDoubleResult pdres = doc.Editor.GetDouble(pdo);
                if (pdres.Status != PromptStatus.OK) { doclock.Dispose(); return; }
                textheight = pdres.Value;
                // Written back so the monitor, which reads the variables rather than these locals,
                // draws with the new values.
                ACad.SetSystemVariable("USERR1", textheight);
                PromptIntegerOptions iop = new PromptIntegerOptions("\nPrecision");
                iop.DefaultValue = decimalPrecision;
                iop.UseDefaultValue = true;
                iop.AllowNegative = false;
                PromptIntegerResult ipres = doc.Editor.GetInteger(iop);
                if (ipres.Status != PromptStatus.OK) { doclock.Dispose(); return; }
                decimalPrecision = ipres.Value;
                ACad.SetSystemVariable("USERI4", decimalPrecision);
                ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", textheight, decimalPrecision);
                ed.PointMonitor += EditorContours_PointMonitor;
                pres = ed.GetPoint(ppo);
            }
            Plane plane = new Plane(0, 0, 1, 0);
            // A value of 0 hides wipeout borders so only the masking shows.
            ACad.SetSystemVariable("WIPEOUTFRAME", 0);
            while (pres.Status == PromptStatus.OK)
            {
                doc.Editor.PointMonitor -= EditorContours_PointMonitor;
                Point3d pt = pres.Value;
                Point3d poriginal = Point3d.Origin;
                // With a single contour there is no neighbour to judge sides by, so an extra point
                // is asked for; its side of the label decides at the flip below whether the text
                // is turned.
                if (_entList.Count == 1)
                {
                    PromptPointOptions ppo1 = new PromptPointOptions("\nPick upward orientation");
                    PromptPointResult pres1 = doc.Editor.GetPoint(ppo1);
                    if (pres1.Status != PromptStatus.OK) { doclock.Dispose(); return; }
                    poriginal = pres1.Value;
                }
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    // If the monitor never built a preview, the loop ends; the transaction is
                    // disposed without commit, so nothing is added.
                    if (_lastEnt == null) break;
                    double ang = ((DBText)_lastEnt).Rotation;
                    Point3d ppt = ((DBText)_lastEnt).Position;
                    // Rotating the copy to zero angle about the insertion point makes its bounds
                    // axis aligned, so ptmax is the upper right corner of the unrotated text.
                    Entity clone = (Entity)((DBText)_lastEnt).GetTransformedCopy(Matrix3d.Rotation(-1 * ang, Vector3d.ZAxis, ppt));
                    Point3d ptmax = ((DBText)clone).Bounds.Value.MaxPoint;
                    // Rectangle from the insertion point to that corner, grown by 0.15 text height
                    // on every side (0.3 for height 2). The polygon is closed by repeating p2d0.
                    Point2d p2d0 = new Point2d(ppt.X, ppt.Y).Add(new Vector2d(-0.15 * textheight, -0.15 * textheight));
                    Point2d p2d1 = new Point2d(ptmax.X, ppt.Y).Add(new Vector2d(0.15 * textheight, -0.15 * textheight));
                    Point2d p2d2 = new Point2d(ptmax.X, ptmax.Y).Add(new Vector2d(0.15 * textheight, 0.15 * textheight));
                    Point2d p2d3 = new Point2d(ppt.X, ptmax.Y).Add(new Vector2d(-0.15 * textheight, 0.15 * textheight));
                    Wipeout wo = new Wipeout();
                    wo.SetFrom(new Point2dCollection(new Point2d[] { p2d0, p2d1, p2d2, p2d3, p2d0 }), Vector3d.ZAxis);
                    wo.DisplayOptions = ImageDisplayOptions.Clip;
                    // Turned back to the text angle about the same point so it covers the real
                    // label.
                    wo.TransformBy(Matrix3d.Rotation(ang, Vector3d.ZAxis, ppt));
                    // The wipeout is appended before the text so the text follows it in the space.
                    btr.AppendEntity(wo);
                    tr.AddNewlyCreatedDBObject(wo, true);
                    DBText t = ((DBText)_lastEnt);
                    // Origin here means no orientation point was asked for; an orientation point
                    // picked exactly at the origin is treated the same.
                    if (poriginal != Point3d.Origin)
                    {
                        // A point 10 units along the text direction gives the baseline. If
                        // LevoDesno puts the orientation point on its positive side, the text is
                        // turned 180 degrees about the centre of its extents, staying in place but
                        // reading the other way.
                        Point2d ppol = CsUtil.polar(t.Position, ang, 10);
                        if (CsUtil.LevoDesno(t.Position, new Point3d(ppol.X, ppol.Y, 0), poriginal) > 0) t.TransformBy(Matrix3d.Rotation(Math.PI, Vector3d.ZAxis, CsUtil.mid(t.GeometricExtents.MinPoint, t.GeometricExtents.MaxPoint)));
                    }
                    // t is the same DBText object shown as the preview; from here it is database
                    // resident, and the next cursor move builds a new one.
                    btr.AppendEntity(t);
                    tr.AddNewlyCreatedDBObject(t, true);
                    tr.Commit();
                }
                doc.Editor.PointMonitor += EditorContours_PointMonitor;
                pres = doc.Editor.GetPoint(ppo);
            }
            // Detach, then drop the last preview so no transient label remains on screen.
            doc.Editor.PointMonitor -= EditorContours_PointMonitor;
            ClearTransientGraphics();
            _transientgraphics = new DBObjectCollection();
            doc.Editor.UpdateScreen();
            doclock.Dispose();
        }
        /// <summary>
        /// Builds the label preview for the cursor. It finds the nearest contour and a neighbour
        /// within two steps of elevation. It then orients the text along the contour, so the
        /// reading direction depends on which side the neighbour, mirrored to the uphill side,
        /// lies.
        /// </summary>
        private static void EditorContours_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            Point3d pt = e.Context.ComputedPoint;
            Plane plane = new Plane(0, 0, 1, 0);
            double mindist = 999999;
            Curve pline = null;
            foreach (Entity ent in _entList)
            {
                // Picks the curve whose closest point lies nearest the cursor in plan. Every entry
                // must be a Curve: a contour polyline, plain or spline-fit.
                double d = CsUtil.Distance2d(pt, ((Curve)ent).GetClosestPointTo(pt, false));
                if (d < mindist)
                {
                    mindist = d;
                    pline = (Curve)ent;
                }
            }
            // A zero height is replaced by 1 so the label and its offsets never collapse to
            // nothing.
            double thetextheight = double.Parse(ACad.GetSystemVariable("USERR1").ToString());
            if (thetextheight == 0) thetextheight = 1;
            int decimalPrecision = int.Parse(ACad.GetSystemVariable("USERI4").ToString());
            if (pline != null)
            {
                // The contour elevation is taken from the curve start Z.
                double height = pline.StartPoint.Z;
                ClearTransientGraphics();
                _transientgraphics = new DBObjectCollection();
                Point3d pptia = pline.GetClosestPointTo(pt, false);
                double mindist2 = 999999;
                Curve pline2d = null;
                // Only contours within two steps of this one are neighbour candidates; with step 1
                // and elevation 100 that is 98 to 102.
                foreach (Entity ent in _entList)
                {
                    if (ent != pline)
                    {
                        double tacnaKota = ((Curve)ent).StartPoint.Z;
                        if (Math.Abs(tacnaKota - height) > 2 * _isoStep) continue;
                        double d = CsUtil.Distance2d(pptia, ((Curve)ent).GetClosestPointTo(pt, false));
                        if (d < mindist2)
                        {
                            mindist2 = d;
                            pline2d = (Curve)ent;
                        }
                    }
                }
                // 999999 marks that no neighbour was found.
                double pherev = pline2d != null ? pline2d.StartPoint.Z : 999999;
                Point3d pherr = pline2d != null ? pline2d.GetClosestPointTo(pptia, false) : Point3d.Origin;
                // A point on a lower neighbour is mirrored through pptia, so pherr always lies
                // toward higher ground. Example: pptia (10,0) and lower point (10,-5) give (10,5).
                if (pherev < height)
                {
                    pherr = pptia.Add(pherr.GetVectorTo(pptia));
                }
                // With no neighbour, the cursor itself is the side reference.
                if (pherev == 999999) pherr = pt;
                double distant = 0;
                try
                {
                    // If GetDistAtPoint throws, the label falls back to the start of the curve.
                    distant = ((Curve)pline).GetDistAtPoint(pptia);
                }
                catch (System.Exception)
                {
                    distant = 0;
                }
                // Points one text height before and after the pick along the curve, clamped to the
                // start and to 0.1 short of the end. With height 1 and length 10: distance 0.4
                // gives 0 and 1.4; distance 9.5 gives 8.5 and 9.9.
                Point3d p3d0 = ((Curve)pline).GetPointAtDist(Math.Max(distant, thetextheight) - thetextheight), p3d1 = ((Curve)pline).GetPointAtDist(Math.Min(distant + thetextheight, pline.GetDistanceAtParameter(pline.EndParam) - 0.1));
                // Reverses the direction when pherr lies on the positive LevoDesno side of p3d0 to
                // p3d1, so the reading direction follows the reference side.
                if (CsUtil.LevoDesno(p3d0, p3d1, pherr) > 0)
                {
                    Point3d temppt = p3d0;
                    p3d0 = p3d1;
                    p3d1 = temppt;
                }
                TransientManager tm = TransientManager.CurrentTransientManager;
                // The position is pptia moved half a text height to the right of the direction, so
                // text of that height, rising to the left of its baseline, straddles the contour
                // starting at the pick. Precision 2 and elevation 123.456 give "123.46".
                DBText txt = new DBText()
                {
                    Position = pptia.Add((p3d0.GetVectorTo(p3d1)).RotateBy(-Math.PI / 2, Vector3d.ZAxis).GetNormal().MultiplyBy(0.5 * thetextheight)),
                    Rotation = p3d0.GetVectorTo(p3d1).AngleOnPlane(plane),
                    TextString = string.Format("{0:F" + decimalPrecision.ToString() + "}", height),
                    Height = thetextheight
                };
                // Kept in _lastEnt for LabelContours to commit, and in the transient set so the
                // next move clears it.
                _lastEnt = txt;
                _transientgraphics.Add(txt);
                tm.AddTransient(txt, TransientDrawingMode.Contrast, 128, new IntegerCollection());
                tm.Dispose();
            }
        }
        #endregion

        #region grouping lines
        /// <summary>
        /// Orders lines by the nearer of their endpoints to the static comparept. It never returns
        /// 0; ties give 1.
        /// </summary>
        private static int sortlist_closest(Line x, Line y)
        {
            if (Math.Min(x.StartPoint.DistanceTo(comparept), x.EndPoint.DistanceTo(comparept)) < Math.Min(y.StartPoint.DistanceTo(comparept), y.EndPoint.DistanceTo(comparept))) return -1;
            else return 1;
        }
        /// <summary>
        /// Orders by the distance of Center to the static comparept. It never returns 0; ties give
        /// 1.
        /// </summary>
        private static int sortlist_closest(facecrlist x, facecrlist y)
        {
            if (x.Center.DistanceTo(comparept) < y.Center.DistanceTo(comparept)) return -1;
            else return 1;
        }
        /// <summary>
        /// Joins lines whose endpoints meet in plan into lightweight polylines, all at the
        /// elevation of the first line's start Z. The caller's list is emptied; an empty list gives
        /// an empty result.
        /// </summary>
        public static List<Polyline> GroupPoly(List<Line> lista)
        {
            List<Polyline> plineres = new List<Polyline>();
            Plane plane = new Plane(0, 0, 1, 0);
            if (lista.Count == 0)
            {
                return new List<Polyline>(0);
            }
            double height = lista[0].StartPoint.Z;
            List<polylist> tempol = new List<polylist>();
            while (lista.Count != 0)
            {
                tempol.Clear();
                // pstart and pend are the chain's two open ends. Points added at pend get indices
                // 2, 3, and so on, and points added at pstart get -1, -2, and so on, so sorting by
                // index yields end to end order.
                Point2d pstart = CsUtil.Point2D(lista[0].StartPoint), pend = CsUtil.Point2D(lista[0].EndPoint);
                polylist templist;
                templist.index = 0;
                templist.pt = CsUtil.Point2D(lista[0].StartPoint);
                tempol.Add(templist);
                templist.index = 1;
                templist.pt = CsUtil.Point2D(lista[0].EndPoint);
                tempol.Add(templist);
                int cnt = 2, mincnt = -1;
                lista.RemoveAt(0);
                if (lista.Count != 0)
                {
                    comparept = new Point3d(plane, pend);
                    lista.OrderBy(x => Math.Min(x.StartPoint.DistanceTo(comparept), x.EndPoint.DistanceTo(comparept)));
                    int pointloop = 0, brojac = 0;
                    // When a line touches either open end within 0.0001, its far endpoint extends
                    // the chain, the line is removed and the scan restarts at 0; reaching the last
                    // line with no match ends the chain. Example: seed (0,0)-(1,0) with lines
                    // (1,0)-(2,0) and (-1,0)-(0,0) gives indices -1..2 and points
                    // (-1,0),(0,0),(1,0),(2,0).
                    while (lista.Count != 0 && pointloop == 0)
                    {
                        if (pend.GetDistanceTo(CsUtil.Point2D(lista[brojac].StartPoint)) < 0.0001)
                        {
                            templist.index = cnt;
                            templist.pt = CsUtil.Point2D(lista[brojac].EndPoint);
                            tempol.Add(templist);
                            cnt++;
                            pend = templist.pt;
                            lista.RemoveAt(brojac);
                            brojac = 0;
                        }
                        else if (pend.GetDistanceTo(CsUtil.Point2D(lista[brojac].EndPoint)) < 0.0001)
                        {
                            templist.index = cnt;
                            templist.pt = CsUtil.Point2D(lista[brojac].StartPoint);
                            tempol.Add(templist);
                            cnt++;
                            pend = templist.pt;
                            lista.RemoveAt(brojac);
                            brojac = 0;
                        }
                        else if (pstart.GetDistanceTo(CsUtil.Point2D(lista[brojac].StartPoint)) < 0.0001)
                        {
                            templist.index = mincnt;
                            templist.pt = CsUtil.Point2D(lista[brojac].EndPoint);
                            tempol.Add(templist);
                            mincnt--;
                            pstart = templist.pt;
                            lista.RemoveAt(brojac);
                            brojac = 0;
                        }
                        else if (pstart.GetDistanceTo(CsUtil.Point2D(lista[brojac].EndPoint)) < 0.0001)
                        {
                            templist.index = mincnt;
                            templist.pt = CsUtil.Point2D(lista[brojac].StartPoint);
                            tempol.Add(templist);
                            mincnt--;
                            pstart = templist.pt;
                            lista.RemoveAt(brojac);
                            brojac = 0;
                        }
                        else if (brojac == lista.Count - 1) pointloop++;
                        else brojac++;
                    }

                }
                // Points sorted by index. Closed is never set, so a ring of lines yields an open
                // polyline whose end vertices coincide.
                var ls1 = tempol.AsParallel().OrderBy(x => x.index).Select(x => x.pt).ToList();
                Polyline pl1 = new Polyline(tempol.Count);
                pl1.Elevation = height;
                int pcounter = 0;
                foreach (Point2d ppt in ls1.AsParallel())
                {
                    pl1.AddVertexAt(pcounter, ppt, 0, 0, 0);
                    pcounter++;
                }
                plineres.Add(pl1);
            }
            return plineres;
        }
        /// <summary>
        /// Same chaining as GroupPoly but with 3D distances, so each vertex keeps its own Z and
        /// lines must meet in space.
        /// </summary>
        public static List<Polyline3d> GroupPoly3D(List<Line> lista)
        {
            List<Polyline3d> plineres = new List<Polyline3d>();
            while (lista.Count != 0)
            {
                Point3d pstart, pend;
                List<polylist3D> tempol = new List<polylist3D>();
                pstart = lista[0].StartPoint;
                pend = lista[0].EndPoint;
                polylist3D templist;
                templist.index = 0;
                templist.pt = (lista[0].StartPoint);
                tempol.Add(templist);
                templist.index = 1;
                templist.pt = (lista[0].EndPoint);
                tempol.Add(templist);
                int cnt = 2, mincnt = -1;
                // On the first pass this removes from the caller's list; the next line rebinds
                // lista to a sorted copy, so later removals leave the caller's list alone. Sorting
                // is by midpoint distance to the first remaining line.
                lista.RemoveAt(0);
                comparept = pend;
                lista = lista.OrderBy(x => CsUtil.mid(lista[0]).DistanceTo(CsUtil.mid(x))).ToList();
                int pointloop = 0, brojac = 0;
                while (lista.Count != 0 && pointloop == 0)
                {
                    if (pend.DistanceTo(lista[brojac].StartPoint) < 0.0001)
                    {
                        templist.index = cnt;
                        templist.pt = lista[brojac].EndPoint;
                        tempol.Add(templist);
                        cnt++;
                        pend = templist.pt;
                        lista.RemoveAt(brojac);
                        brojac = 0;
                    }
                    else if (pend.DistanceTo(lista[brojac].EndPoint) < 0.0001)
                    {
                        templist.index = cnt;
                        templist.pt = lista[brojac].StartPoint;
                        tempol.Add(templist);
                        cnt++;
                        pend = templist.pt;
                        lista.RemoveAt(brojac);
                        brojac = 0;
                    }
                    else if (pstart.DistanceTo(lista[brojac].StartPoint) < 0.0001)
                    {
                        templist.index = mincnt;
                        templist.pt = lista[brojac].EndPoint;
                        tempol.Add(templist);
                        mincnt--;
                        pstart = templist.pt;
                        lista.RemoveAt(brojac);
                        brojac = 0;
                    }
                    else if (pstart.DistanceTo(lista[brojac].EndPoint) < 0.0001)
                    {
                        templist.index = mincnt;
                        templist.pt = lista[brojac].StartPoint;
                        tempol.Add(templist);
                        mincnt--;
                        pstart = templist.pt;
                        lista.RemoveAt(brojac);
                        brojac = 0;
                    }
                    else if (brojac == lista.Count - 1) pointloop++;
                    else brojac++;
                }
                Point3d[] pts = new Point3d[tempol.Count];
                foreach (polylist3D ppl in tempol.AsParallel())
                {
                    // mincnt ends one below the lowest index, so index - mincnt - 1 maps the
                    // lowest to slot 0; indices -1..2 with mincnt -2 fill slots 0..3.
                    pts[ppl.index - mincnt - 1] = ppl.pt;
                }
                // Built open as a simple polyline; a ring again repeats its end point.
                Polyline3d pl3d = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(pts), false);
                plineres.Add(pl3d);
            }
            return plineres;
        }
        #endregion
    }
}
