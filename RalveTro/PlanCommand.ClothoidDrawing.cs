/*
 * Computes clothoid transition curves as point lists and can draw them, and also holds several
 * alignment commands that collect user choices and pass them to CSAlignment. ClothoidDraw samples
 * the curve with series expansions built on Faktoriel. When asked to draw, it registers DUCKPLAN
 * through AddRegAppTableRecord, converts the points with Pt2dColPt3dCol and appends a polyline
 * that carries the curve parameters as XData. The labelling and tangent-polygon methods each begin
 * with a modal alignment picker, then read keywords, values and system variables at the command
 * line before the final CSAlignment call.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using System.Drawing.Text;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.PlottingServices;


using BellaVan;
using RalveTro;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;


namespace RalveTro
{
    public partial class PlanCommand
    {
        /// <summary>
        /// Returns sampled points of a clothoid with parameter |A|, whose zero-curvature origin is
        /// start and whose tangent there is tang. With R0 of zero the points run from start to the
        /// point of radius R. Otherwise they cover only the stretch between radius R0 and radius R,
        /// still placed relative to the origin at start. When draw is true the same points are also
        /// added to the current space as a polyline.
        /// </summary>
        public Autodesk.AutoCAD.Geometry.Point2dCollection ClothoidDraw(double A, double R, double R0, Point2d start, Vector2d tang, bool draw)
        {
            double L, x, y, length, step, bigr;           
            // This is minus the sign of A, so the perpendicular offset below turns clockwise (to
            // the right of travel) for positive A and counter-clockwise for negative A. For A of
            // zero it is NaN, but that case returns null before it is used.
            double strana = -1 * A / Math.Abs(A);
            double A1 = Math.Abs(A);           
            Point2dCollection col = new Point2dCollection();
            // Unit tangent direction. A zero-length tang gives NaN components and therefore NaN
            // points.
            Vector2d e1 = new Vector2d(tang.X / tang.Length, tang.Y / tang.Length);
            try
            {
                if (A1 != 0)
                {
                    // R0 of zero means the curve starts at the origin with zero curvature, so
                    // start itself becomes the first point.
                    if (R0 == 0)
                    {
                        col.Add(start);
                        // Arc length from the origin to the point where the radius is R, from the
                        // clothoid relation A² = R·L.
                        length = Math.Pow(A1, 2) / R;
                        // Sampling starts 0.25 along the arc rather than at zero, because the
                        // origin point was already added.
                        bigr = 0.25;
                        // x is the tangent angle in radians at the end, L/(2R). A sharper curve
                        // gets a smaller step, capped at 5 units and at a sixteenth of the length.
                        // Example: A=100, R=200 gives length 50 and x=0.125, so step 10, which is
                        // capped to 5 and then to 3.125.
                        x = length / (2 * R);
                        step = 1.25 / x;
                        if (step > 5) step = 5;
                        if (step > length / 16) step = length / 16;
                        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

                        while (bigr <= length)
                        {
                            // Tangent angle τ at arc length bigr. The two series below are the
                            // Fresnel expansions giving the local coordinates along (L) and across
                            // (y) the origin tangent, each truncated after six terms.
                            x = Math.Pow(bigr, 2) / (2 * Math.Pow(A1, 2));
                            L = A1 * Math.Sqrt(2 * x) * (1 - Math.Pow(x, 2) / (5 * PlanCommand.Faktoriel(2)) + Math.Pow(x, 4) / (9 * PlanCommand.Faktoriel(4)) - Math.Pow(x, 6) / (13 * PlanCommand.Faktoriel(6)) + Math.Pow(x, 8) / (17 * PlanCommand.Faktoriel(8)) - Math.Pow(x, 10) / (21 * PlanCommand.Faktoriel(10)));
                            y = A1 * Math.Sqrt(2 * x) * (x / 3 - Math.Pow(x, 3) / (7 * PlanCommand.Faktoriel(3)) + Math.Pow(x, 5) / (11 * PlanCommand.Faktoriel(5)) - Math.Pow(x, 7) / (15 * PlanCommand.Faktoriel(7)) + Math.Pow(x, 9) / (19 * PlanCommand.Faktoriel(9)) - Math.Pow(x, 11) / (23 * PlanCommand.Faktoriel(11)));
                            Point2d pt = new Point2d(0, 0), pt1 = new Point2d(0, 0);
                            // Moves L along the tangent, then y further along it, then rotates
                            // that second point a quarter turn about the first. This leaves the
                            // point y off the tangent line on the side chosen by strana.
                            pt = start.Add(e1 * L);
                            pt1 = pt.Add(e1 * y);
                            pt = pt1.RotateBy(Math.PI * strana * 0.5, pt);
                            col.Add(pt);
                            // When the step passes the end, the last sample is pulled back to
                            // exactly length so the curve ends at radius R. If the previous sample
                            // already was length, bigr stays beyond it and the loop stops. In the
                            // example this samples 0.25, 3.375, … 47.125 and then 50, which gives
                            // 18 points counting start.
                            bigr += step;
                            if (bigr > length)
                            {
                                if (bigr - step < length)
                                {
                                    bigr = length;
                                }
                            }
                        }
                        if (draw)
                        {
                            // XData under an application name is accepted only once that name is
                            // in the RegAppTable.
                            AddRegAppTableRecord("DUCKPLAN");
                            // The XData keeps the signed A together with R0 and R packed into one
                            // point, plus the tangent as a direction, so the curve parameters
                            // travel with the drawn entity.
                            ResultBuffer rbXab = new ResultBuffer(new TypedValue(1001, "DUCKPLAN"), new TypedValue(1010, new Autodesk.AutoCAD.Geometry.Point3d(A, R0, R)), new TypedValue(1013, new Autodesk.AutoCAD.Geometry.Point3d(tang.X, tang.Y, 0)));

                            // One zero bulge per vertex, so every segment is straight.
                            DoubleCollection it = new DoubleCollection();
                            foreach (Point2d ptt in col)
                            {
                                it.Add(0);
                            }
                            // A non-database Polyline2d used only as the source for the
                            // lightweight Polyline below. false leaves it open, and the last
                            // argument holds the bulges.
                            Polyline2d poli2d = new Polyline2d(Poly2dType.SimplePoly, Pt2dColPt3dCol(col), 0.0, false, 0.0, 0.0, it);
                            Document doc = Application.DocumentManager.MdiActiveDocument;
                            Database db = HostApplicationServices.WorkingDatabase;
                            using (Transaction trx = db.TransactionManager.StartTransaction())
                            {
                                Polyline poli = new Polyline();
                                // Copies the geometry from the temporary polyline. XData is set
                                // before appending, so it is stored with the new entity.
                                poli.ConvertFrom(poli2d, false);
                                poli.XData = rbXab;
                                rbXab.Dispose();
                                // Appends to whichever space is current.
                                BlockTableRecord btr = (BlockTableRecord)trx.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                                ObjectId id = btr.AppendEntity(poli);
                                trx.AddNewlyCreatedDBObject(poli, true);
                                trx.Commit();
                            }
                        }
                    }
                    else
                    {
                        // In this branch the curve begins at radius R0 instead of the origin: bigr
                        // starts at A²/R0, the arc length where the radius is R0, and runs to
                        // A²/R. The start point is not added. If that start lies beyond length (R0
                        // smaller than R for positive radii), the loop never runs and the list
                        // stays empty.
                        length = Math.Pow(A1, 2) / R;
                        double l = length - Math.Pow(A1, 2) / R0;
                        bigr = length - l;
                        // Coarser sampling than the first branch: 3.5 over the end angle, capped
                        // at 8 and at a sixteenth of the length, but never below 1. A curve
                        // shorter than 16 units therefore gets fewer than 16 steps. Example:
                        // A=100, R=200, R0=400 gives length 50 and start 25, with step 28, then 8,
                        // then 3.125, for samples 25, 28.125 … 46.875 and 50.
                        x = length / (2 * R);
                        step = 3.5 / x;
                        if (step > 8) step = 8;
                        if (step > length / 16) step = length / 16;
                        if(step<1) step = 1;
                        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
                        while (bigr <= length)
                        {
                            // Same angle as the first branch, but each series here runs to ten
                            // terms instead of six.
                            x = Math.Pow(bigr, 2) / (2 * Math.Pow(A1, 2));
                            L = A1 * Math.Sqrt(2 * x) * (1 - Math.Pow(x, 2) / (5 * PlanCommand.Faktoriel(2)) + Math.Pow(x, 4) / (9 * PlanCommand.Faktoriel(4)) - Math.Pow(x, 6) / (13 * PlanCommand.Faktoriel(6)) + Math.Pow(x, 8) / (17 * PlanCommand.Faktoriel(8)) - Math.Pow(x, 10) / (21 * PlanCommand.Faktoriel(10)) + Math.Pow(x, 12) / (25 * PlanCommand.Faktoriel(12)) - Math.Pow(x, 14) / (29 * PlanCommand.Faktoriel(14)) + Math.Pow(x, 16) / (33 * PlanCommand.Faktoriel(16)) - Math.Pow(x, 18) / (37 * PlanCommand.Faktoriel(18)));
                            y = A1 * Math.Sqrt(2 * x) * (x / 3 - Math.Pow(x, 3) / (7 * PlanCommand.Faktoriel(3)) + Math.Pow(x, 5) / (11 * PlanCommand.Faktoriel(5)) - Math.Pow(x, 7) / (15 * PlanCommand.Faktoriel(7)) + Math.Pow(x, 9) / (19 * PlanCommand.Faktoriel(9)) - Math.Pow(x, 11) / (23 * PlanCommand.Faktoriel(11)) + Math.Pow(x, 13) / (27 * PlanCommand.Faktoriel(13)) - Math.Pow(x, 15) / (31 * PlanCommand.Faktoriel(15)) + Math.Pow(x, 17) / (35 * PlanCommand.Faktoriel(17)) - Math.Pow(x, 19) / (39 * PlanCommand.Faktoriel(19)));
                            Point2d pt = new Point2d(0, 0), pt1 = new Point2d(0, 0);
                            pt = start.Add(e1 * L);
                            pt1 = pt.Add(e1 * y);
                            pt = pt1.RotateBy(Math.PI * strana * 0.5, pt);
                            col.Add(pt);
                            bigr += step;
                            if (bigr > length)
                            {
                                if (bigr - step < length)
                                {
                                    bigr = length;
                                }
                            }
                        }
                        // Same polyline and XData as the first branch, so a nonzero R0 in the
                        // stored point marks a partial curve.
                        if (draw)
                        {
                            AddRegAppTableRecord("DUCKPLAN");
                            ResultBuffer rbXab = new ResultBuffer(new TypedValue(1001, "DUCKPLAN"), new TypedValue(1010, new Autodesk.AutoCAD.Geometry.Point3d(A, R0, R)), new TypedValue(1013, new Autodesk.AutoCAD.Geometry.Point3d(tang.X, tang.Y, 0)));

                            DoubleCollection it = new DoubleCollection();
                            foreach (Point2d ptt in col)
                            {
                                it.Add(0);
                            }
                            Polyline2d poli2d = new Polyline2d(Poly2dType.SimplePoly, Pt2dColPt3dCol(col), 0.0, false, 0.0, 0.0, it);
                            Document doc = Application.DocumentManager.MdiActiveDocument;
                            Database db = HostApplicationServices.WorkingDatabase;
                            using (Transaction trx = db.TransactionManager.StartTransaction())
                            {
                                Polyline poli = new Polyline();
                                poli.ConvertFrom(poli2d, false);
                                poli.XData = rbXab;
                                rbXab.Dispose();
                                BlockTableRecord btr = (BlockTableRecord)trx.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                                ObjectId id = btr.AppendEntity(poli);
                                trx.AddNewlyCreatedDBObject(poli, true);
                                trx.Commit();
                            }
                        }
                    }
                    // The points are returned whether or not they were drawn.
                    return col;
                }
                return null;
            }
            catch (System.Exception ex)
            {
                // Any failure is shown with its full exception text in a message box and reported
                // to the caller as null.
                MessageBox.Show(ex.ToString());
                return null;
            }
        }
       
        /// <summary>
        /// Registers regAppName in the active document's RegAppTable if it is missing. The table is
        /// opened for read and upgraded for write only when a record must be added, and the
        /// transaction commits either way, so repeated calls add nothing.
        /// </summary>
        public static void AddRegAppTableRecord(string regAppName)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;
            Transaction tr = doc.TransactionManager.StartTransaction();
            using (tr)
            {
                RegAppTable rat = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead);
                if (!rat.Has(regAppName))
                {
                    rat.UpgradeOpen();
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = regAppName;
                    rat.Add(ratr);
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// Lifts each 2D point to a 3D point at Z=0, keeping the order.
        /// </summary>
        public static Autodesk.AutoCAD.Geometry.Point3dCollection Pt2dColPt3dCol(Autodesk.AutoCAD.Geometry.Point2dCollection col2d)
        {
            Autodesk.AutoCAD.Geometry.Point3dCollection col3d = new Autodesk.AutoCAD.Geometry.Point3dCollection();
            foreach (Autodesk.AutoCAD.Geometry.Point2d pt2d in col2d)
            {
                Autodesk.AutoCAD.Geometry.Point3d pt3d = new Autodesk.AutoCAD.Geometry.Point3d(pt2d.X, pt2d.Y, 0);
                col3d.Add(pt3d);
            }
            return col3d;
        }
        
        /// <summary>
        /// Product 1·2·…·x, which returns 1 for x of zero or below. A long holds results up to 20!,
        /// and the series above ask for at most 19!.
        /// </summary>
        public static long Faktoriel(int x)
        {
            long vysledek = 1;
            for (int i = 1; i <= x; i++)
            {
                vysledek *= i;
            }
            return vysledek;
        }
        /// <summary>
        /// Command LBLALI. After the licence check it opens the LabelAlignment form as a modeless
        /// dialog, so the drawing stays usable while the form is open.
        /// </summary>
        [CommandMethod("LBLALI")]
        public static void LabelAlignments()
        {
            if (!LicenseManager.Instance.TestValid()) return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            LabelAlignment ali = new LabelAlignment();
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(null, ali, true);
        }
       
        /// <summary>
        /// Lets the user pick an alignment and a polygon type keyword, then hands both to
        /// CSAlignment.TangentPolygon.
        /// </summary>
        public void TanPol()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = doc.Database;

            SelectDesignItem itemsel = new SelectDesignItem("ELRILOR_Alignments", false);
            DialogResult res = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(itemsel);
            // Cancelling the alignment selection aborts; otherwise the alignment name is passed on.
            if (res == DialogResult.Cancel) return;
            List<string[]> lopts = GetHclFromXrecord(itemsel.strResult);
            PromptKeywordOptions pko1 = new PromptKeywordOptions("\nSelect tangent polygon type");
            pko1.Keywords.Add("Typical");
            pko1.Keywords.Add("Element based");
            pko1.AppendKeywordsToMessage = true;
           
            PromptResult pr1 = ed.GetKeywords(pko1);
            // Escape or any other non-keyword result ends the command without drawing.
            if (pr1.Status != PromptStatus.OK) return;
            string resKeyword = pr1.StringResult;
            
            CSAlignment.TangentPolygon(itemsel.strResult, resKeyword, false, true );
        }

        /// <summary>
        /// Labels curve data along a chosen alignment. After the licence check it asks for an
        /// alignment and for the curve label dialog, and takes text height and precision from
        /// USERR1 and USERI4. It can let the user change those values along with a PI prefix and
        /// starting number, then calls CSAlignment.LabelTangentPolygon.
        /// </summary>
        public void LabelAlignmentCurves()
        {
            if (!LicenseManager.Instance.TestValid()) return;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = doc.Database;
            SelectDesignItem itemsel = new SelectDesignItem("ELRILOR_Alignments", false);
            DialogResult res = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(itemsel);
            if (res == DialogResult.Cancel) return;
            List<string[]> lopts = GetHclFromXrecord(itemsel.strResult);

            CurveDataLabelsDlg curlbl = new CurveDataLabelsDlg();
            DialogResult res1 = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, curlbl, true);
            if (res1 == DialogResult.Cancel) return;
            // USERR1 and USERI4 are saved with the drawing, so values chosen in an earlier run on
            // the same drawing come back as the starting defaults here.
            double sysTH = double.Parse(Application.GetSystemVariable("USERR1").ToString());
            int sysDPO = int.Parse(Application.GetSystemVariable("USERI4").ToString());

            // A USERR1 of zero falls back to a text height of 2.5. Precision is used exactly as
            // stored.
            double txtH = sysTH != 0 ? sysTH : 2.5;
            int decP = sysDPO;
            // The PI prefix and starting number are not stored anywhere, so every run starts them
            // as T and 0.
            int startPI = 0;
            string newPrefixPI = "T";


            ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", txtH, decP);
            ed.WriteMessage("\nPrefix: '" + newPrefixPI + "' & starting number for Point of Intersection: {0}\n", startPI);
            PromptKeywordOptions pk = new PromptKeywordOptions("\nChoose option");
            pk.Keywords.Add("Settings");
            pk.Keywords.Add("Label");
            // Pressing Enter takes Label, so the usual path skips the settings loop.
            pk.Keywords.Default = "Label";
            PromptResult pr = doc.Editor.GetKeywords(pk);
            if (pr.Status != PromptStatus.OK) return;
            string keyword = pr.StringResult;
            // Each pass prompts the four settings in turn and then asks the keyword again:
            // Settings repeats the pass and Label leaves the loop. Cancelling any prompt ends the
            // command, but values already written to USERR1 or USERI4 stay in the drawing.
            while (keyword == "Settings")
            {
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nText height");
                pdo.DefaultValue = txtH;
                pdo.UseDefaultValue = true;
                pdo.AllowNegative = false;
                pdo.AllowZero = false;
                PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
                if (pdr.Status != PromptStatus.OK) return;
                txtH = pdr.Value;
                Application.SetSystemVariable("USERR1", txtH);
                PromptIntegerOptions pio = new PromptIntegerOptions("\nDecimal precision");
                pio.DefaultValue = decP;
                pio.UseDefaultValue = true;
                pio.AllowNegative = false;

                PromptIntegerResult pir = doc.Editor.GetInteger(pio);
                if (pir.Status != PromptStatus.OK) return;
                decP = pir.Value;
                Application.SetSystemVariable("USERI4", decP);
                PromptStringOptions psto = new PromptStringOptions("\nEnter prefix for PI - Point of Intersection");
                psto.DefaultValue = newPrefixPI;
                psto.UseDefaultValue=true;
                PromptResult prs = ed.GetString(psto);
                if (prs.Status != PromptStatus.OK) return;
                newPrefixPI = prs.StringResult;
                pio = new PromptIntegerOptions("\nStarting number");
                // The starting number prompt always defaults to 0, not to the value entered on a
                // previous pass.
                pio.DefaultValue = 0;
                pio.UseDefaultValue = true;
                pir = doc.Editor.GetInteger(pio);
                if (pir.Status != PromptStatus.OK) return;
                startPI = pir.Value;
                pr = doc.Editor.GetKeywords(pk);
                // The current values are echoed before the keyword result is checked, so they show
                // even when the user cancels.
                ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", txtH, decP);
                ed.WriteMessage("\nPrefix: '" + newPrefixPI + "' & starting number for Point of Intersection: {0}\n", startPI);
                if (pr.Status != PromptStatus.OK) return;
                keyword = pr.StringResult;               
            }
            // Uses the values from the last settings pass, or the initial ones if Settings was
            // never chosen.
            CSAlignment.LabelTangentPolygon(itemsel.strResult, curlbl._dataList, txtH, decP,newPrefixPI,startPI);
        }
    }
    
}
