/*
 * Labels every distinct vertex of a picked 3D polyline with its station and offset, measured
 * against alignment data read from a design item the user chooses in a dialog. The command runs in
 * a fixed order: license check, dialog, polyline pick, document lock, an optional settings loop,
 * then one transaction that creates one framed multileader per vertex in the current space, each
 * tagged with xdata. Label height and precision are kept in USERR1 and USERI4 between runs. The
 * point-monitor handler is separate. It reads the shared fields _featureline, _vertices and
 * _start, and it rebuilds SurfaceCmd's transient graphics on every cursor move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BellaVan;
using System.Windows.Forms;
using CsUtil = BellaVan.CsUtil;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using RalveTro;
using System.DirectoryServices;

namespace LorraLix
{
    public partial class CSModel
    {
        /// <summary>
        /// UsePickSet lets an entity that was selected before the command starts be read through
        /// SelectImplied below.
        /// </summary>
        [CommandMethod("STATOFSFTLINE", CommandFlags.UsePickSet)]
        public static void FeaturelineStationOffset()
        {

            // An invalid license ends the command silently, before any prompt.
            if (!LicenseManager.Instance.TestValid()) return;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            SelectDesignItem sd = new SelectDesignItem("ELRILOR_Alignments", false);
            DialogResult dlResult = Application.ShowModalDialog(sd);
            if (dlResult == DialogResult.Cancel) return;

            // The same name list is used for every vertex lookup in GetStationOffsetHcl.
            List<string[]> hclNames = PlanCommand.GetHclFromXrecord(sd.strResult);

            #region

            string regAppName = "CECS_StationOffset";

            // The application name has to be in the RegApp table before xdata naming it can be
            // attached to the leaders.
            PlanCommand.AddRegAppTableRecord(regAppName);

            // Group 1001 names the application, and group 1000 records the chosen design item, so
            // each leader keeps which alignment it was measured against.
            TypedValue[] mlLeaderXData = new TypedValue[]
            {
                new TypedValue(1001,regAppName),
                new TypedValue(1000,sd.strResult)
            };

            #endregion

            double dblTxtHeight = double.Parse(Application.GetSystemVariable("USERR1").ToString());
            int itxtPrec = int.Parse(Application.GetSystemVariable("USERI4").ToString());

            // A stored height of 0 falls back to 2.5. A stored precision of 0 is used as it is,
            // giving whole numbers.
            double dblHeight = dblTxtHeight != 0 ? dblTxtHeight : 2.5;
            int ilPrec = itxtPrec;

            ObjectId lyrId = ObjectId.Null;

            // A pick set is used only when it holds exactly one object. If that object is not a
            // Polyline3d, the user is prompted instead. The transaction exists only for this type
            // check and is disposed without a commit.
            if (doc.Editor.SelectImplied().Value != null && doc.Editor.SelectImplied().Value.Count == 1)
            {
                lyrId = doc.Editor.SelectImplied().Value.GetObjectIds()[0];
                Transaction aTransaction = doc.Database.TransactionManager.StartTransaction();
                DBObject obj = aTransaction.GetObject(lyrId, OpenMode.ForRead);

                if (obj.GetType() != typeof(Polyline3d))
                {

                    PromptEntityOptions ly = new PromptEntityOptions("\nPick featureline");
                    ly.SetRejectMessage("Please select featureline 3d polyline entity!");
                    // Passing true requires an exact Polyline3d match, so other entity types are
                    // rejected with the message above.
                    ly.AddAllowedClass(typeof(Polyline3d), true);

                    PromptEntityResult entResultH = doc.Editor.GetEntity(ly);
                    if (entResultH.Status != PromptStatus.OK) { aTransaction.Dispose(); return; }
                    lyrId = entResultH.ObjectId;
                }
                aTransaction.Dispose();
            }
            else
            {
                PromptEntityOptions ly = new PromptEntityOptions("\nPick featureline");
                ly.SetRejectMessage("Please select featureline 3d polyline entity!");
                ly.AddAllowedClass(typeof(Polyline3d), true);

                PromptEntityResult entResultH = doc.Editor.GetEntity(ly);
                if (entResultH.Status != PromptStatus.OK) return;
                lyrId = entResultH.ObjectId;
            }

            // The document is locked for the rest of the command; cancelling a later prompt
            // still releases the lock.
            DocumentLock docLock = doc.LockDocument();
            try
            {

            MLeader ml = null;

            ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", dblHeight, ilPrec);

            PromptPointOptions pPtOpts = new PromptPointOptions("\nClick to label");
            pPtOpts.Keywords.Add("Settings");
            pPtOpts.AppendKeywordsToMessage = true;

            // Because only Cancel stops the command at the check below, pressing Enter (status
            // None) also goes on to label every vertex.
            pPtOpts.AllowNone = true;

            PromptPointResult pPtRes = ed.GetPoint(pPtOpts);
            // Each pass through the Settings keyword writes the new values to the system variables
            // at once, so they persist even if a later prompt is cancelled. A cancel inside the
            // loop returns, and the finally block still releases the lock.
            while (pPtRes.Status == PromptStatus.Keyword)
            {
                PromptDoubleOptions pdResults = new PromptDoubleOptions("\nText height");
                pdResults.DefaultValue = dblHeight;
                pdResults.UseDefaultValue = true;

                PromptDoubleResult pdRes1 = doc.Editor.GetDouble(pdResults);
                if (pdRes1.Status != PromptStatus.OK) return;
                dblHeight = pdRes1.Value;
                Application.SetSystemVariable("USERR1", dblHeight);

                PromptIntegerOptions intResults = new PromptIntegerOptions("\nPrecision");
                intResults.DefaultValue = ilPrec;
                intResults.UseDefaultValue = true;
                // Negatives are refused because the precision becomes the digit count in an "F"
                // format string.
                intResults.AllowNegative = false;

                PromptIntegerResult pdRes2 = doc.Editor.GetInteger(intResults);
                if (pdRes2.Status != PromptStatus.OK) return;
                ilPrec = pdRes2.Value;

                Application.SetSystemVariable("USERI4", ilPrec);

                ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", dblHeight, ilPrec);

                pPtRes = ed.GetPoint(pPtOpts);

            }

            if (pPtRes.Status == PromptStatus.Cancel) return;

            using (Transaction acTrans = doc.Database.TransactionManager.StartTransaction())
            {
                // Open the Block table record of the current space for write
                BlockTableRecord acBlkTblRec = (BlockTableRecord)acTrans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                Polyline3d fLine = (Polyline3d)acTrans.GetObject(lyrId, OpenMode.ForRead);

                List<Point3d> vPt3ds = new List<Point3d>();

                // Vertex positions are collected in the polyline's enumeration order, and erased
                // vertices are skipped.
                foreach (ObjectId acPline in fLine)
                {
                    PolylineVertex3d fLinev = (PolylineVertex3d)acTrans.GetObject(acPline, OpenMode.ForRead);
                    if (fLinev.IsErased) continue;

                    vPt3ds.Add(fLinev.Position);
                }

                // Vertices at exactly equal positions get only one label.
                vPt3ds = vPt3ds.Distinct().ToList();

                ObjectIdCollection ids = new ObjectIdCollection();

                foreach (Point3d item in vPt3ds)
                {
                    double sta = 0, offset = 0;
                    // A message is printed whether or not a point on the alignment is found, and
                    // the leader is created in either case.
                    if (BellaVan.BellaVan.GetStationOffsetHcl(hclNames, item, out sta, out offset) != null)
                        ed.WriteMessage("\nStation: {0}   Offset: {1}", sta, offset);
                    else
                        ed.WriteMessage("\nNo valid point on alignment found!");

                    // Create MLeader
                    ml = new MLeader();

                    ml.ArrowSize = 0.6 * dblHeight;
                    // The leader's landing is offset diagonally by five text heights. For example,
                    // a height of 2.5 puts it 12.5 units along both X and Y, with an arrow size of
                    // 1.5.
                    int idx = ml.AddLeaderLine(item.Add(new Vector3d(5 * dblHeight, 5 * dblHeight, 0)));

                    // The arrowhead sits on the vertex itself.
                    ml.AddFirstVertex(idx, item);

                    ml.ContentType = ContentType.MTextContent;
                    // The plane coefficients describe z − Z = 0, a horizontal plane at the vertex
                    // elevation.
                    ml.SetPlane(new Plane(0, 0, 1, -1 * item.Z));

                    ml.EnableDogleg = true;
                    ml.EnableFrameText = true;
                    ml.EnableLanding = true;

                    MText mText = new MText();
                    // The text reads station/offset. For example, with a precision of 2, an offset
                    // of 3.456 is shown as 3.46.
                    mText.Contents = CsUtil.realtostat(sta, ilPrec) + "/" + String.Format("{0:F" + ilPrec.ToString() + "}", offset);
                    mText.TextHeight = dblHeight;

                    ml.MText = mText;

                    // Every leader receives the same xdata values.
                    ml.XData = new ResultBuffer(mlLeaderXData);

                    // Add the new object to the block table record and the transaction
                    acBlkTblRec.AppendEntity(ml);

                    acTrans.AddNewlyCreatedDBObject(ml, true);
                }
                // Save the new object to the database
                acTrans.Commit();
            }

            }
            finally
            {
                // Releasing the lock in finally also covers the early returns in the settings
                // loop.
                docLock.Dispose();
            }
        }


        /// <summary>
        /// Runs on each cursor move. It draws a white line from the cursor to the featureline and
        /// adds elevation and grade to the tooltip. When _start is set, it also draws a red chain
        /// along the vertices between the start and the cursor.
        /// </summary>
        private static void Editor_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            // The handler does nothing until a featureline is assigned. _vertices must then be
            // non-empty, or First below throws.
            if (_featureline == null) return;

            Point3d pt1 = e.Context.ComputedPoint;
            // The nearest vertex is found in plan only, and its Z lifts the cursor point for the
            // 3D closest-point query. For example, a cursor at (10,0,0) with vertices (9,0,5) and
            // (20,0,7) queries from (10,0,5).
            Point3d closestVertex = _vertices.OrderBy(x => Math.Pow(x.X - pt1.X, 2) + Math.Pow(x.Y - pt1.Y, 2)).First();
            Point3d ptOnBoundary =
              _featureline.GetClosestPointTo(new Point3d(pt1.X, pt1.Y, closestVertex.Z), false);

            // The previous frame's transients are cleared and a fresh collection is created, so
            // each move replaces the graphics rather than adding to them.
            SurfaceCmd.ClearTransientGraphics();
            SurfaceCmd._transientgraphics = new DBObjectCollection();
            TransientManager tm = TransientManager.CurrentTransientManager;

            Line line = new Line(pt1, ptOnBoundary);
            line.Color = Color.FromRgb(255, 255, 255);
            SurfaceCmd._transientgraphics.Add(line);
            tm.AddTransient(
              line,
              TransientDrawingMode.DirectShortTerm,
              128,
              new IntegerCollection());

            //Result hazırla
            double distAtP = 0;
            try
            {
                // If the distance lookup throws, the tooltip is skipped, but the white line drawn
                // above stays on screen.
                distAtP = _featureline.GetDistAtPoint(ptOnBoundary);
            }
            catch (System.Exception)
            {
                return;
            }
            Point3d startPt = _vertices.First();
            double i = 0;

            // The grade shown is of the segment under the cursor, from the last vertex before it to
            // the first vertex past it, as a percentage; if the cursor is beyond the last vertex, i
            // stays 0.
            foreach (Point3d v in _vertices)
            {
                double distAtPv = _featureline.GetDistAtPoint(_featureline.GetClosestPointTo(v, false));
                if (distAtPv > distAtP)
                {
                    i = CsUtil.grade3d(startPt, v) * 100;
                    break;
                }
                startPt = v;
            }

            // The format indexes are swapped, so elevation ({1}) is printed before the grade
            // ({0}).
            e.AppendToolTipText(string.Format("Elevation={1:F3} i={0:F3}%", i, ptOnBoundary.Z));

            if (_start == null) return;

            // _start is nullable. The chain begins at its projection onto the featureline.
            Point3d ptOnBoundary2 = _featureline.GetClosestPointTo((Point3d)_start, false);

            double distAtP2 = _featureline.GetDistAtPoint(_featureline.GetClosestPointTo((Point3d)_start, false));

            double distAtP1 =
                _featureline.GetDistAtPoint(
                    _featureline.GetClosestPointTo(new Point3d(pt1.X, pt1.Y, closestVertex.Z), false));

            foreach (Point3d v in _vertices)
            {
                // This loop relies on _vertices being ordered along the polyline. Vertices before
                // the start are skipped, and the loop stops at the first vertex past the cursor's
                // distance.
                if (_featureline.GetDistAtPoint(v) < distAtP2)
                { continue; }

                if (_featureline.GetDistAtPoint(v) > distAtP1)
                { break; }

                Line linev = new Line(ptOnBoundary2, v);
                linev.Color = Color.FromRgb(255, 0, 0);
                linev.LineWeight = LineWeight.LineWeight030;
                SurfaceCmd._transientgraphics.Add(linev);
                tm.AddTransient(
                  linev,
              TransientDrawingMode.DirectShortTerm,
              128,
              new IntegerCollection());

                // Each chained vertex is marked with a white circle of radius 0.25 in the XY
                // plane.
                Circle c = new Circle(v, Vector3d.ZAxis, 0.25);
                c.Color = Color.FromRgb(255, 255, 255);
                SurfaceCmd._transientgraphics.Add(c);
                tm.AddTransient(
              c,
              TransientDrawingMode.DirectShortTerm,
              128,
              new IntegerCollection());

                // Each red segment starts where the previous one ended, forming a polyline-like
                // chain.
                ptOnBoundary2 = v;
            }
        }
    }
}
