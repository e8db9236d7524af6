/*
 * Draws profile views and fits vertical curves between grade tangents in the current drawing.
 * DrawProfile draws a framed view and tags it with CECS_ProfileView xdata, and GetProfileView
 * reads that tag back to get stations, elevations and exaggeration. FREEVERTCURVE sets the static
 * fields TEME, TANG1, TANG2, VEGZAG and STEP before it attaches ed_PointMonitorFreeVertCurve. On
 * each cursor move that handler reads those fields, sets CurveRadius and redraws a transient
 * preview. After the pick, the command builds the curve from the last CurveRadius and trims both
 * tangents to it. _transientgraphics holds the preview until ClearTransientGraphics erases it.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;


using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using TransientManager = Autodesk.AutoCAD.GraphicsInterface.TransientManager;
using TransientDrawingMode = Autodesk.AutoCAD.GraphicsInterface.TransientDrawingMode;
using Drawable = Autodesk.AutoCAD.GraphicsInterface.Drawable;
using LorraLix;
using ELRILOR;
#endregion

namespace ELRILOR
{
    public partial class CSProfile
    {
        /// <summary>
        /// Command that lets the user drag out a vertical curve between two picked tangent lines,
        /// with the radius snapped to a chosen step. It then adds the curve as a polyline and
        /// shortens both tangents so they end at it.
        /// </summary>
        [CommandMethod("FREEVERTCURVE")]
        public static void FreeVerticalCurve(Entity ent = null)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            string osovina = "";
            double stastart, staend, ymin, ymax, vegzag;
            Point3d startPt;
            List<string[]> hcl_data;
            PromptEntityOptions entopt;
            PromptEntityResult ent_res;
            Point3d ins1;
            Point3d ins2;
            Entity ent1;
            Entity ent2;
            Line tang1;
            Line tang2;
            ObjectId id1, id2;
            Transaction tr;
            Point3d? ins_p;
            Point3d parni;

            // A zero handle means no tagged view was found, or the pick was cancelled, so the
            // exaggeration has to be entered by hand.
            if (GetProfileView(out osovina, out stastart, out staend, out ymin, out ymax, out vegzag, out startPt, ent).Value == 0)
            {
                PromptDoubleOptions scaleopt = new PromptDoubleOptions("\nVertical to horizontal scale multiplier");
                PromptDoubleResult scaleres = doc.Editor.GetDouble(scaleopt);
                if (scaleres.Status != PromptStatus.OK) return;
                vegzag = scaleres.Value;
            }
            hcl_data = RalveTro.PlanCommand.GetHclFromXrecord(osovina);

            entopt = new PromptEntityOptions("\nSelect first (left) tangent:");
            entopt.SetRejectMessage("\n LINE entity not selected!");
            // Passing true to AddAllowedClass accepts Line objects only, not classes derived from
            // Line.
            entopt.AddAllowedClass(typeof(Line), true);
            entopt.AllowNone = false;
            ent_res = ed.GetEntity(entopt);
            if (ent_res.Status != PromptStatus.OK) return;
            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                ent1 = (Entity)trans.GetObject(ent_res.ObjectId, OpenMode.ForRead);
                ins1 = ent_res.PickedPoint;

                entopt.Message = "\nSelect second (right) tangent:";
                ent_res = ed.GetEntity(entopt);
                if (ent_res.Status != PromptStatus.OK) return;
                ent2 = (Entity)trans.GetObject(ent_res.ObjectId, OpenMode.ForRead);
                ins2 = ent_res.PickedPoint;
                // Clones keep the tangent geometry usable by the monitor handler after this
                // transaction ends. The ids are kept so the real lines can be reopened for write
                // once the curve exists.
                tang1 = (Line)ent1.Clone();
                tang2 = (Line)ent2.Clone();
                id1 = ent1.ObjectId;
                id2 = ent2.ObjectId;
                trans.Dispose();
            }
            // The two tangents are intersected as lines. When inters2d returns null, TEME falls
            // back to Point3d.Origin.
            ins_p = BellaVan.CsUtil.inters2d(tang1.StartPoint, tang1.EndPoint, tang2.StartPoint, tang2.EndPoint, false);
            parni = ins_p == null ? Point3d.Origin : ins_p.Value;

            // The point-monitor handler reads these static fields on every cursor move, so they
            // must be set before the handler is attached.
            TEME = parni;
            TANG1 = tang1;
            TANG2 = tang2;
            VEGZAG = vegzag;

            PromptDoubleOptions pdo = new PromptDoubleOptions("\nVertical curve Rv step value:");
            pdo.DefaultValue = 50.0;
            pdo.UseDefaultValue = true;
            PromptDoubleResult pdr = ed.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK) return;
            double rv_step = pdr.Value;

            // STEP is the increment that the live radius is rounded down to in the handler.
            STEP = rv_step;

            //add pane to status bar if needed.
            Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Panes.Add(pane);
            // While GetPoint waits, each cursor move runs the handler. The handler recomputes
            // CurveRadius and replaces the preview curve.
            ed.PointMonitor += new PointMonitorEventHandler(ed_PointMonitorFreeVertCurve);
            PromptPointOptions prPtoptions = new PromptPointOptions("\nPick point to construct vertical curve...");
            PromptPointResult prPtResult = ed.GetPoint(prPtoptions);

            ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorFreeVertCurve);
            // On cancel, the preview and the status-bar pane are removed before returning, so
            // nothing is left on screen.
            if (prPtResult.Status != PromptStatus.OK)
            {
                ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorFreeVertCurve);
                ClearTransientGraphics();
                Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Panes.Remove(pane);
                return;
            }
            Point3d ppt = prPtResult.Value;

            ClearTransientGraphics();
            //remove pane
            Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Panes.Remove(pane);
            // The curve uses the CurveRadius set by the last monitor event, not a value recomputed
            // from ppt.
            Polyline pline = VerticalCurve(tang1, tang2, CurveRadius, vegzag);
            // Writing to the database here needs the document lock. It is released after the
            // transaction commits.
            DocumentLock docloc = doc.LockDocument();
            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                Line ln1 = (Line)trans.GetObject(id1, OpenMode.ForWrite);
                // The left tangent is trimmed at its higher-X end. For a line drawn from X 0 to X
                // 100, EndPoint moves to the curve start; if drawn from X 100 to X 0, StartPoint
                // moves instead.
                if (ln1.StartPoint.X < ln1.EndPoint.X) ln1.EndPoint = pline.StartPoint;
                else ln1.StartPoint = pline.StartPoint;
                Line ln2 = (Line)trans.GetObject(id2, OpenMode.ForWrite);
                // The right tangent is trimmed at its lower-X end, which moves to the curve end.
                if (ln2.StartPoint.X < ln2.EndPoint.X) ln2.StartPoint = pline.EndPoint;
                else ln2.EndPoint = pline.EndPoint;
                btr.AppendEntity(pline);
                trans.AddNewlyCreatedDBObject(pline, true);
                trans.Commit();
            }
            docloc.Dispose();
        }
        /// <summary>
        /// Runs on every cursor move. It finds the radius of a curve that passes near the cursor,
        /// rounds it to STEP, previews it and shows its values in the tooltip and pane.
        /// </summary>
        static void ed_PointMonitorFreeVertCurve(object sender, PointMonitorEventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;
            DocumentLock docloc = doc.LockDocument();
            Point3d tang1bindpoint, tang1freepoint;
            // The bind point is the lower-X end, so slopes are taken left to right whichever way
            // each line was drawn.
            if (TANG1.StartPoint.X > TANG1.EndPoint.X)
            {
                tang1bindpoint = TANG1.EndPoint;
                tang1freepoint = TANG1.StartPoint;
            }
            else
            {
                tang1bindpoint = TANG1.StartPoint;
                tang1freepoint = TANG1.EndPoint;
            }
            Point3d tang2bindpoint, tang2freepoint;
            if (TANG2.StartPoint.X > TANG2.EndPoint.X)
            {
                tang2bindpoint = TANG2.EndPoint;
                tang2freepoint = TANG2.StartPoint;
            }
            else
            {
                tang2bindpoint = TANG2.StartPoint;
                tang2freepoint = TANG2.EndPoint;
            }
            //slopes
            double tang1s = (tang1freepoint.Y - tang1bindpoint.Y) / (tang1freepoint.X - tang1bindpoint.X);
            // Dividing by VEGZAG turns a drawn slope into a real grade. A drawn rise of 10 over
            // 100 at exaggeration 10 gives 0.1 / 10 = 0.01, which is 1 %.
            tang1s = tang1s / VEGZAG;
            double tang2s = (tang2freepoint.Y - tang2bindpoint.Y) / (tang2freepoint.X - tang2bindpoint.X);
            tang2s = tang2s / VEGZAG;
            // deltaIdec is the change in grade from the left tangent to the right one; only its
            // absolute value enters the sizing below.
            double deltaIdec = tang2s - tang1s;

            //free / controlpoint
            Point3d ppt1;
            Point3d ppt = e.Context.ComputedPoint;
            // A cursor left of the intersection is measured against the left tangent, otherwise
            // against the right. The short vertical segment through the cursor meets the tangent
            // at the point directly above or below the cursor.
            if (ppt.X < TEME.X)
                ppt1 = BellaVan.CsUtil.inters2d(TANG1.StartPoint, TANG1.EndPoint, ppt,
                    ppt.Add(Vector3d.YAxis.MultiplyBy(100)), false).Value;
            else
                ppt1 = BellaVan.CsUtil.inters2d(TANG2.StartPoint, TANG2.EndPoint, ppt,
                        ppt.Add(Vector3d.YAxis.MultiplyBy(100)), false).Value;
            // len1 is the cursor's vertical offset from the tangent, in real elevation units.
            double len1 = ppt.DistanceTo(ppt1) / VEGZAG;
            // This is the horizontal distance from the tangent intersection to the point below or
            // above the cursor.
            double XdistFromBindingPoint = Math.Abs(TEME.X - ppt1.X) ;

            // These lines apply the parabola relations T = 4E/|Δi|, R = T²/(2E) and T = R·|Δi|/2.
            // With len1 0.1 and deltaIdec 0.04, T = 10, RT = 100 / 0.2 = 500 and Xdist = 10. When
            // the cursor is right over the intersection, delta is 10 and TgToCurveToCross starts
            // at 0.
            double TgToCurveTangets = 4 * len1 / Math.Abs(deltaIdec);
            double RT = TgToCurveTangets * TgToCurveTangets / (2 * len1);
            double Xdist = RT * Math.Abs(deltaIdec) * 0.5;
            double delta = Xdist - XdistFromBindingPoint;
            double TgToCurveToCross = TgToCurveTangets - delta;
            double trialSlope = deltaIdec;
            // Each pass shrinks trialSlope by 0.001 %, which lengthens TgToCurveTangets and raises
            // RT. Because Xdist still uses deltaIdec, TgToCurveToCross falls. The loop stops once
            // it is at most 0.00001, and does not run when the starting horizontal distance is 0.
            while (TgToCurveToCross > 0.00001)
            {       //apply small change...
                trialSlope = trialSlope * 0.99999;
                TgToCurveTangets = 4 * len1 / Math.Abs(trialSlope);
                RT = TgToCurveTangets * TgToCurveTangets / (2 * len1);
                Xdist = RT * Math.Abs(deltaIdec) * 0.5;
                delta = Xdist - XdistFromBindingPoint;
                TgToCurveToCross = TgToCurveTangets - delta;
            }
            // The radius is rounded down to a multiple of STEP but never below STEP. With RT 537
            // and STEP 50 it gives 500; with RT 30 it gives 50.
            CurveRadius = Math.Max((Math.Floor(RT / STEP) * STEP), STEP);
            // The previous preview is erased first, so only the curve for the current cursor
            // position stays on screen.
            ClearTransientGraphics();
            TransientManager tm = TransientManager.CurrentTransientManager;
            Polyline pline = VerticalCurve(TANG1, TANG2, CurveRadius, VEGZAG);
            // The new preview is kept in _transientgraphics so ClearTransientGraphics can later
            // erase and dispose it.
            _transientgraphics = new DBObjectCollection();
            _transientgraphics.Add(pline);
            tm.AddTransient(pline, TransientDrawingMode.Highlight, 128, new IntegerCollection());
            // The tooltip reads entries 2, 3 and 4 of the curve's DUCKPROF xdata. Entry 3 is
            // multiplied by -100 to show it as a percentage.
            TypedValue[] res = pline.GetXDataForApplication("DUCKPROF").AsArray();
            e.AppendToolTipText(string.Format("Rv={0:F2}\nTg={1:F2}\nΔi={2:F2}%\nBs={3:F2}",CurveRadius,
                double.Parse(res[2].Value.ToString()), -100* double.Parse(res[3].Value.ToString()),
                double.Parse(res[4].Value.ToString())));
            pane.Text = string.Format("Rv={0:F2}", CurveRadius);

            docloc.Dispose();
        }
        /// <summary>
        /// Erases every drawable in _transientgraphics from the transient manager and disposes it.
        /// When the collection is null, nothing is erased.
        /// </summary>
        public static void ClearTransientGraphics()
        {
            TransientManager tm = TransientManager.CurrentTransientManager;
            IntegerCollection iColl = new IntegerCollection();
            if (_transientgraphics != null)
            {
                for (int idx = 0; idx < _transientgraphics.Count; idx++)
                {
                    Drawable drawable = _transientgraphics[idx];
                    tm.EraseTransient(drawable, iColl);
                    drawable.Dispose();
                    drawable = null;
                }
            }
            // Nulling the collection stops a later call from erasing objects that are already
            // disposed.
            _transientgraphics = null;
        }


        /// <summary>
        /// Adds regAppName to the registered-application table when it is absent. Xdata may only be
        /// written under a registered name. The table is opened for read and upgraded only when a
        /// record must be added.
        /// </summary>
        private static void AddRegAppTableRecord(string regAppName)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                //create new regAppTableRecord
                RegAppTable rAppTable = (RegAppTable)trans.GetObject(db.RegAppTableId, OpenMode.ForRead, false);
                if (!rAppTable.Has(regAppName))
                {
                    rAppTable.UpgradeOpen();
                    RegAppTableRecord rAppRecord = new RegAppTableRecord();
                    rAppRecord.Name = regAppName;
                    rAppTable.Add(rAppRecord);
                    trans.AddNewlyCreatedDBObject(rAppRecord, true);
                }
                trans.Commit();
            }
        }
        /// <summary>
        /// Reads the profile view given, or picked when view is null, as DrawProfile wrote it: the
        /// alignment, start station, base elevation and exaggeration from its CECS_ProfileView
        /// xdata, the end station and top elevation from its extents, its first vertex as origin.
        /// Returns the view's handle, or a handle of value 0 (outs at defaults) when there is none.
        /// </summary>
        public static Handle GetProfileView(out string alignment, out double stastart, out double staend, out double ymin,
                            out double ymax, out double vegzag, out Point3d origin, Entity view = null)
        {
            // These are the values the caller gets when no tagged view is found.
            alignment = ""; stastart = staend = ymin = ymax = 0; vegzag = 1; origin = Point3d.Origin;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (view == null)
            {
                PromptEntityOptions peo = new PromptEntityOptions("\nSelect profile view:");
                peo.SetRejectMessage("\nNot a polyline!");
                peo.AddAllowedClass(typeof(Polyline), true);
                PromptEntityResult per = doc.Editor.GetEntity(peo);
                // A cancelled pick returns a default Handle, whose value is 0, so callers test
                // Value == 0.
                if (per.Status != PromptStatus.OK) return new Handle();
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    view = (Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                    // Recursing with the picked entity reuses the xdata-reading path below while
                    // this transaction keeps the entity open.
                    return GetProfileView(out alignment, out stastart, out staend, out ymin, out ymax, out vegzag, out origin, view);
                }
            }
            ResultBuffer rb = view.GetXDataForApplication("CECS_ProfileView");
            if (rb == null || !(view is Polyline)) return new Handle();
            // The indices follow the order that DrawProfile writes: 0 is the app name, 1 the
            // alignment, 2 the profile, 3 the start station, 4 the base elevation and 5 the
            // exaggeration.
            TypedValue[] tv = rb.AsArray();
            alignment = tv[1].Value.ToString();
            stastart = Convert.ToDouble(tv[3].Value);
            ymin = Convert.ToDouble(tv[4].Value);
            vegzag = Convert.ToDouble(tv[5].Value);
            Extents3d ext = view.GeometricExtents;
            // Frame width maps one drawing unit to one station unit. With stastart 1000 and a
            // width of 500, staend is 1500.
            staend = stastart + ext.MaxPoint.X - ext.MinPoint.X;
            // Height is scaled back by the exaggeration. A height of 40 at vegzag 10 with ymin 200
            // gives ymax 204.
            ymax = ymin + (ext.MaxPoint.Y - ext.MinPoint.Y) / vegzag;
            origin = ((Polyline)view).StartPoint;
            return view.Handle;
        }

        /// <summary>
        /// Returns the drawn length of a segment after the vertical part is scaled by vegzag. With
        /// len 10 the result is 10 at angle 0 and 100 at π/2 with vegzag 10.
        /// </summary>
        public static double disveg(double len, double angle, double vegzag)
        {
            return Math.Sqrt(Math.Pow(len * Math.Cos(angle), 2) + Math.Pow(len * vegzag * Math.Sin(angle), 2));
        }
        /// <summary>
        /// Draws a closed frame for the station and elevation range at startPt and tags it for
        /// GetProfileView. It then draws the profile lines, station bars and labels, and elevation
        /// ticks, and collects the bars and ticks into groups inside one transaction.
        /// </summary>
        public static Polyline DrawProfile(string tcl, Point3d startPt, string osovina, string profile, List<double[]> prof,
                            double stastart, double staend, double ymin, double ymax, double vegzag, double hstep, double vstep)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Polyline pline = new Polyline();
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                Plane plane = new Plane(0.0, 0.0, 1.0, 0.0);
                // The frame runs counter-clockwise from startPt as its bottom-left corner. It is
                // staend - stastart wide and vegzag·(ymax - ymin) high.
                pline.AddVertexAt(0, BellaVan.CsUtil.Point2D(startPt), 0.0, 0.0, 0.0);
                Point2d p2d = BellaVan.CsUtil.Point2D(startPt.Add(Vector3d.XAxis.MultiplyBy(staend - stastart)));
                pline.AddVertexAt(1, p2d, 0.0, 0.0, 0.0);
                p2d = p2d.Add(Vector2d.YAxis.MultiplyBy(vegzag * (ymax - ymin)));
                pline.AddVertexAt(2, p2d, 0.0, 0.0, 0.0);
                p2d = p2d.Add(Vector2d.XAxis.MultiplyBy(-1 * (staend - stastart)));
                pline.AddVertexAt(3, p2d, 0.0, 0.0, 0.0);
                pline.Closed = true;
                btr.AppendEntity(pline);
                trans.AddNewlyCreatedDBObject(pline, true);

                // The app name must be registered before XData is assigned below. The helper uses
                // its own transaction for this.
                AddRegAppTableRecord("CECS_ProfileView");
                TypedValue[] typedValue = new TypedValue[6]
                {
                    new TypedValue((int) DxfCode.ExtendedDataRegAppName, "CECS_ProfileView"),
                    new TypedValue((int) DxfCode.ExtendedDataAsciiString, osovina),
                    new TypedValue((int) DxfCode.ExtendedDataAsciiString, profile),
                    new TypedValue((int) DxfCode.ExtendedDataReal, stastart),
                    new TypedValue((int) DxfCode.ExtendedDataReal, ymin),
                    new TypedValue((int) DxfCode.ExtendedDataReal, vegzag)
                };
                ResultBuffer resultBuffer = new ResultBuffer(typedValue);
                pline.XData = resultBuffer;
                DBText dbText = new DBText();
                dbText.Height = 9;
                dbText.Justify = AttachmentPoint.BottomLeft;
                // The title sits on the frame's top-left corner.
                dbText.Position = startPt.Add(Vector3d.YAxis.MultiplyBy(vegzag * (ymax - ymin)));
                dbText.Rotation = 0;
                dbText.AlignmentPoint = dbText.Position;
                dbText.TextString = "Profile for:" + osovina;
                btr.AppendEntity(dbText);
                trans.AddNewlyCreatedDBObject(dbText, true);
                dbText.WidthFactor = 1.1;

                ObjectIdCollection profileviewObj = new ObjectIdCollection();
                List<double[]> vertices = new List<double[]>();
                // DrawProfileLines fills vertices with segments. The loop below uses them as start
                // station, start elevation, end station and end elevation.
                Group grp = DrawProfileLines(out DBDictionary dbDict, startPt, prof, stastart, staend, ymin, ymax, vegzag,
                    btr, trans, vertices, profileviewObj, tcl, false);
                ObjectIdCollection heightBarsObj = new ObjectIdCollection();
                // Bars start at the first multiple of hstep above stastart. With stastart 1013 and
                // hstep 20, the first bar is at 1020; a start of 1000 also gives 1020.
                for (double sta = hstep + Math.Floor(stastart / hstep) * hstep; sta < (int)Math.Floor(staend); sta += hstep)
                {
                    // Picks the segments whose station span holds sta, start inclusive and end
                    // exclusive; stations in no segment get no bar.
                    double[][] barpts = vertices.Where(x => x[0] <= sta && sta < x[2]).ToArray();
                    if (barpts.Length == 0) continue;
                    // The Math.Max floor keeps a zero-length segment from dividing by zero.
                    // Elevation is then interpolated linearly along the first matching segment.
                    double slope = (barpts[0][3] - barpts[0][1]) / Math.Max(barpts[0][2] - barpts[0][0], 0.0000000001);
                    double y = barpts[0][1] + (sta - barpts[0][0]) * slope;
                    Point3d barstart = startPt.Add(Vector3d.XAxis.MultiplyBy(sta - stastart));
                    Point3d barend = startPt.Add(Vector3d.XAxis.MultiplyBy(sta - stastart));
                    // Each bar rises from the frame's bottom edge to the profile elevation, scaled
                    // by vegzag.
                    Line bar = new Line(barstart, barend.Add(Vector3d.YAxis.MultiplyBy((vegzag * (y - ymin)))));
                    btr.AppendEntity(bar);
                    trans.AddNewlyCreatedDBObject(bar, true);
                    heightBarsObj.Add(bar.ObjectId);
                    DBText dbStaNum = new DBText();
                    dbStaNum.Height = 2.25;
                    dbStaNum.Justify = AttachmentPoint.MiddleLeft;
                    // The station label sits 1 unit below the frame and is rotated 1.5π, so it
                    // reads downward.
                    dbStaNum.Position = startPt.Add(Vector3d.XAxis.MultiplyBy(sta - stastart)).Add(Vector3d.YAxis.MultiplyBy(-1));
                    dbStaNum.Rotation = 1.5 * Math.PI;
                    dbStaNum.AlignmentPoint = dbStaNum.Position;
                    dbStaNum.TextString = BellaVan.CsUtil.realtostat(sta, 2);
                    btr.AppendEntity(dbStaNum);
                    trans.AddNewlyCreatedDBObject(dbStaNum, true);
                    dbStaNum.WidthFactor = 0.8;
                    heightBarsObj.Add(dbStaNum.ObjectId);
                }
                // Under the key "*" the group dictionary assigns the group an anonymous name, so
                // repeated views do not collide on a name.
                grp = new Group("CS__ProfileViewHeightBars", true);
                dbDict.SetAt("*", grp);
                grp.Append(heightBarsObj);
                trans.AddNewlyCreatedDBObject(grp, true);
                // Elevation ticks start at the first multiple of vstep above ymin and stop below
                // floor(ymax).
                ObjectIdCollection ocidg3 = new ObjectIdCollection();
                //z axes
                for (double value = vstep + Math.Floor(ymin / vstep) * vstep; value < Math.Floor(ymax); value += vstep)
                {
                    Point3d start = startPt.Add(Vector3d.YAxis.MultiplyBy(vegzag * (value - ymin)));
                    // Each tick runs from the frame's left edge inward by 0.2·hstep, at the height
                    // of its elevation.
                    Point3d end = startPt.Add(Vector3d.XAxis.MultiplyBy(0.2 * hstep));
                    Line bar = new Line(start, end.Add(Vector3d.YAxis.MultiplyBy(vegzag * (value - ymin))));
                    btr.AppendEntity(bar);
                    trans.AddNewlyCreatedDBObject(bar, true);
                    ocidg3.Add(bar.ObjectId);
                    DBText dbText2 = new DBText();
                    dbText2.Height = 2.25;
                    dbText2.Justify = AttachmentPoint.MiddleRight;
                    // The elevation label is right-aligned 2.25 units to the left of the frame.
                    dbText2.Position = startPt.Add(Vector3d.YAxis.MultiplyBy(vegzag * (value - ymin))).Add(Vector3d.XAxis.MultiplyBy(-2.25));
                    dbText2.Rotation = 0.0;
                    dbText2.AlignmentPoint = dbText2.Position;
                    dbText2.TextString = $"{value:F2}";
                    btr.AppendEntity(dbText2);
                    trans.AddNewlyCreatedDBObject(dbText2, true);
                    dbText2.WidthFactor = 0.9;
                    ocidg3.Add(dbText2.ObjectId);
                }


                // The ticks and labels go into a second anonymous group, added through the same
                // dictionary before the single commit.
                grp = new Group("CS__ProfileViewElevations", true);
                dbDict.SetAt("*", grp);
                grp.Append(ocidg3);
                trans.AddNewlyCreatedDBObject(grp, true);
                trans.Commit();
            }
            return pline;
        }
    }
}
