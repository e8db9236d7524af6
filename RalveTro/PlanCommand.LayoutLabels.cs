/*
 * Defines two AutoCAD commands that insert "LayoutLabel" block references tied to an alignment
 * picked in a dialog. Each label carries xdata with the alignment's result string, an upper
 * attribute holding a description and a lower attribute holding the formatted station. LAYOUTLABEL
 * places labels from interactive point picks, attaching a point monitor between picks. It keeps
 * the _StatOffsetMonitorActive flag in step with that subscription. MTEXT2LAYOUTLABELS turns
 * selected MText into labels, each placed at the nearest start point of a line on the same layer
 * and colour. Both commands read and write text height and precision through the USERR1 and USERI4
 * system variables, so a change made in one is the default in the next run.
 */
namespace RalveTro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.Colors;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Internal;
    using Autodesk.AutoCAD.Runtime;
    using BellaVan;
    using LorraLix;
    using Application = Autodesk.AutoCAD.ApplicationServices.Application;

    public partial class PlanCommand
    {
        /// <summary>
        /// Runs a pick loop until the user presses Esc or Enter. For each pick it finds station and
        /// offset on the alignment and asks for a description. It then inserts a label in one
        /// transaction and sets its dynamic properties in a second one. Each early exit removes the
        /// point monitor and clears transient graphics before returning.
        /// </summary>
        [CommandMethod("LAYOUTLABEL")]
        public static void LayoutLabel()
        {
            // Ends the command without a message when the licence check fails.
            if (!LicenseManager.Instance.TestValid())
            {
                return;
            }
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = doc.Database;
            // The dialog's strResult is used twice: it is parsed into the alignment data and it is
            // stored unchanged in each label's xdata.
            var select = new SelectDesignItem("ELRILOR_Alignments", false);
            DialogResult dr = Application.ShowModalDialog(select);
            List<string[]> hcl = GetHclFromXrecord(select.strResult);

            var sRegAppName = "ELRILOR_LayoutLabel";
            // The application name must be in the RegApp table before xdata using it can be
            // assigned at the lbl.XData line, so registration comes first.
            AddRegAppTableRecord(sRegAppName);
            TypedValue[] tv = new TypedValue[2] {
                    new TypedValue(1001, sRegAppName),
                    new TypedValue(1000, select.strResult), // xdata is geometrystring
                };

            // USERR1 holds the text height, and zero falls back to 2.5, so a value of 0 gives 2.5
            // while 3.0 stays 3.0.
            double d1 = Double.Parse(Application.GetSystemVariable("USERR1").ToString());
            int i4 = Int32.Parse(Application.GetSystemVariable("USERI4").ToString());
            double textheight = d1 != 0 ? d1 : 2.5;
            int precision = i4;
            // Passes the drawing's folder from DWGPREFIX along with the block name, and the
            // returned id is used for every insertion below.
            ObjectId blockId = BellaVan.RegisterBlockDef("LayoutLabel", Application.GetSystemVariable("DWGPREFIX").ToString());
            BlockTableRecord lblblockdef = null;

            _activehcl = hcl;
            Boolean onAlignment = true;
            ed.WriteMessage("\nLabel placement:{2}\tText height: {0:F2}\tDecimal precision: {1}\n", textheight, precision, "on Alignment");
            // activate point monitor
            if (!_StatOffsetMonitorActive)
            {
                doc.Editor.PointMonitor += new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                _StatOffsetMonitorActive = true;
            }
            var pp = new PromptPointOptions("\nPick point");
            pp.Keywords.Add("Settings");
            pp.AppendKeywordsToMessage = true;
            // Allowing an empty response lets Enter return PromptStatus.None, which ends the main
            // loop below without placing a label.
            pp.AllowNone = true;
            PromptPointResult res = ed.GetPoint(pp);
            // Choosing Settings asks for placement, height and precision in turn, then re-prompts
            // for a point. Cancelling any of these prompts ends the whole command.
            while (res.Status == PromptStatus.Keyword)
            {
                PromptKeywordOptions pkop = new PromptKeywordOptions("\nLabel placement");
                pkop.Keywords.Add("on Alignment");
                pkop.Keywords.Add("picked Point");
                pkop.AppendKeywordsToMessage = true;
                var ppr = doc.Editor.GetKeywords(pkop);
                if (ppr.Status != PromptStatus.OK)
                {
                    ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                    _StatOffsetMonitorActive = false;
                    SurfaceCmd.ClearTransientGraphics();
                    return;
                }
                // Only a keyword result equal to "Alignment" keeps placement on the alignment; any
                // other result places labels at the picked point.
                onAlignment = (ppr.StringResult == "Alignment");

                PromptDoubleOptions pdo = new PromptDoubleOptions("\nText height");
                pdo.DefaultValue = textheight;
                pdo.UseDefaultValue = true;
                PromptDoubleResult result = doc.Editor.GetDouble(pdo);
                if (result.Status != PromptStatus.OK)
                {
                    ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                    _StatOffsetMonitorActive = false;
                    SurfaceCmd.ClearTransientGraphics();
                    return;
                }
                textheight = result.Value;
                // Storing the height in USERR1 makes it the default for the next run of either
                // command.
                Application.SetSystemVariable("USERR1", textheight);

                PromptIntegerOptions pio = new PromptIntegerOptions("\nPrecision");
                pio.DefaultValue = precision;
                pio.UseDefaultValue = true;
                pio.AllowNegative = false;
                PromptIntegerResult resultInt = doc.Editor.GetInteger(pio);
                if (resultInt.Status != PromptStatus.OK)
                {
                    ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                    _StatOffsetMonitorActive = false;
                    SurfaceCmd.ClearTransientGraphics();
                    return;
                }
                precision = resultInt.Value;
                // Precision is stored the same way in USERI4, and AllowNegative keeps it at zero
                // or above.
                Application.SetSystemVariable("USERI4", precision);
                ed.WriteMessage("\nLabel placement:{2}\tText height: {0:F2}\tDecimal precision: {1}\n", textheight, precision, ppr.StringResult);

                res = ed.GetPoint(pp);
            };

            // Declared outside the loop and passed by ref, so each pick starts from the direction
            // left by the previous call.
            Vector3d ortho = default(Vector3d);
            // Esc gives Cancel and Enter gives None, and both end the loop. Any picked point goes
            // through the body.
            while (res.Status != PromptStatus.Cancel && res.Status != PromptStatus.None)
            {
                var pt = res.Value;
                double dStation;
                double dOffset;

                // Returns null when no point on the alignment is found, and fills dStation and
                // dOffset for the picked point.
                Point3d? resultPt = BellaVan.GetStationOffsetHcl(hcl, pt, out dStation, out dOffset);
                // Called with the computed station and offset so that ortho is updated for the
                // label rotation below.
                Point3d? onHcl = BellaVan.FindPtByStationOffset(hcl, dStation, dOffset, ref ortho);
                if (resultPt.HasValue) ed.WriteMessage(String.Format("\nStation: {0}   Offset: {1}", dStation, dOffset));
                else ed.WriteMessage("\nNo valid point on alignment found!");

                // get label
                var optpr = new PromptStringOptions("\nEnter description");
                optpr.AllowSpaces = true;
                PromptResult pr = doc.Editor.GetString(optpr);

                // Cancelling the description ends the whole command rather than only skipping this
                // label.
                if (pr.Status != PromptStatus.OK)
                {
                    // deactivate point monitor
                    ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                    _StatOffsetMonitorActive = false;
                    SurfaceCmd.ClearTransientGraphics();
                    return;
                }
                var lbltext = pr.StringResult;

                SurfaceCmd.ClearTransientGraphics();
                // With no point found on the alignment, nothing is inserted and the loop goes
                // straight to the next pick.
                if (resultPt.HasValue)
                {
                    Utils.SetUndoMark(true);
                    try
                    {
                        // The monitor is detached while the database is changed and attached again
                        // after the try block.
                        ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                        _StatOffsetMonitorActive = false;
                        ObjectId BrId = ObjectId.Null;
#pragma warning disable 0612
                        // The document lock is held across both transactions and released after
                        // the second commit.
                        DocumentLock acLckDoc = doc.LockDocument();
#pragma warning restore 0612
                        using (Transaction trans = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartOpenCloseTransaction())
                        {
                            var modelSpace = (BlockTableRecord)trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                            var pickpt = new Point3d(resultPt.Value.X, resultPt.Value.Y, pt.Z);
                            // Both placements keep the picked Z. On alignment, X and Y come from
                            // the point found on the alignment; otherwise the picked point is used
                            // as is.
                            var lbl = !onAlignment
                                          ? new BlockReference(pt, blockId)
                                          : new BlockReference(new Point3d(resultPt.Value.X, resultPt.Value.Y, pt.Z), blockId);
                            // Rotation is the angle of ortho from the X axis minus a quarter turn.
                            // For example, ortho along +Y (π/2) gives rotation 0.
                            lbl.Rotation = ortho.AngleOnPlane(new Plane(0, 0, 1, 0)) - Math.PI * 0.5;
                            // The block is scaled uniformly by the text height, so a height of 2.5
                            // scales all three axes by 2.5.
                            lbl.ScaleFactors = new Scale3d(textheight);
                            lbl.XData = new ResultBuffer(tv);
                            BrId = modelSpace.AppendEntity(lbl);
                            trans.AddNewlyCreatedDBObject(lbl, true);
                            // Attributes are created from the definition's attribute definitions.
                            // The exact type check skips every other entity in the block.
                            lblblockdef = (BlockTableRecord)trans.GetObject(blockId, OpenMode.ForRead);
                            if (lblblockdef.HasAttributeDefinitions)
                            {
                                //set label attributes
                                foreach (ObjectId attId in lblblockdef)
                                {
                                    DBObject attDef = trans.GetObject(attId, OpenMode.ForRead);
                                    if (attDef.GetType() == typeof(AttributeDefinition))
                                    {
                                        AttributeDefinition ad = (AttributeDefinition)attDef;
                                        if (ad.Tag == "LABEL_UP")
                                        {
                                            AttributeReference ar = new AttributeReference();
                                            // Using the reference's BlockTransform places the
                                            // attribute according to the label's position,
                                            // rotation and scale.
                                            ar.SetAttributeFromBlock(attDef as AttributeDefinition, lbl.BlockTransform);

                                            string txt = lbltext;
                                            ar.TextString = txt;
                                            ObjectId id = lbl.AttributeCollection.AppendAttribute(ar);
                                            trans.AddNewlyCreatedDBObject(ar, true);
                                        }
                                        if (ad.Tag == "LABEL_DOWN")
                                        {
                                            AttributeReference ar = new AttributeReference();
                                            ar.SetAttributeFromBlock(attDef as AttributeDefinition, lbl.BlockTransform);

                                            // The lower attribute gets the station formatted by
                                            // realtostat with the chosen precision.
                                            string txt = CsUtil.realtostat(dStation, precision);
                                            ar.TextString = txt;
                                            ObjectId id = lbl.AttributeCollection.AppendAttribute(ar);
                                            trans.AddNewlyCreatedDBObject(ar, true);
                                        }
                                    }
                                }
                            }
                            // The commit must happen before the second transaction, which reopens
                            // the reference by BrId.
                            trans.Commit();
                        }

                        // dynamic block properties are set after the drawings regen
                        using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                        {
                            // The reference is reopened in a normal transaction to set its dynamic
                            // block properties.
                            BlockReference br = (BlockReference)trans.GetObject(BrId, OpenMode.ForWrite);
                            if (br.IsDynamicBlock)
                            {
                                DynamicBlockReferencePropertyCollection pc = br.DynamicBlockReferencePropertyCollection;
                                // Properties are read by index. The first one is set to 1 only
                                // when the offset is negative and that property is named "Flip
                                // state", so a label right of the alignment keeps its default
                                // state.
                                if (dOffset < 0 && pc[0].PropertyName == "Flip state")
                                {
                                    pc[0].Value = (short)1;
                                }
                                // The second dynamic property gets the offset magnitude, but never
                                // less than 0.1. An offset of -3.2 stores 3.2, and 4.7 stays 4.7.
                                pc[1].Value = Math.Max(Math.Abs(dOffset), 0.1);
                            }
                            // Marks the graphics as modified so the changed dynamic properties are
                            // redrawn.
                            br.RecordGraphicsModified(true);
                            trans.Commit();
                        }
                        acLckDoc.Dispose();
                    }
                    catch (System.Exception ex)
                    {
                        // A failure in either transaction is shown in a message box, and the loop
                        // goes on with the next pick.
                        MessageBox.Show(ex.Message);
                    }
                    Utils.SetUndoMark(false);
                }

                // Attaches the monitor again after an insertion so the next pick has it. A pick
                // with no alignment point skips this because the monitor was never detached.
                if (!_StatOffsetMonitorActive)
                {
                    doc.Editor.PointMonitor += new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                    _StatOffsetMonitorActive = true;
                }
                // Clearing the keywords means Settings is offered only before the first point.
                pp.Keywords.Clear();
                res = ed.GetPoint(pp);
            }
            // deactivate point monitor
            ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
            _StatOffsetMonitorActive = false;
            SurfaceCmd.ClearTransientGraphics();
        }

        /// <summary>
        /// For each selected MText it collects every LINE on the same layer and colour index. The
        /// label goes at the line start point nearest to the MText location, is rotated like the
        /// MText and takes its text. One transaction covers all labels, and no point monitor is
        /// used.
        /// </summary>
        [CommandMethod("MTEXT2LAYOUTLABELS")]
        public static void MText2LayoutLabel()
        {
            if (!LicenseManager.Instance.TestValid())
            {
                return;
            }
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = doc.Database;

            var select = new SelectDesignItem("ELRILOR_Alignments", false);
            DialogResult dr = Application.ShowModalDialog(select);
            List<string[]> hcl = GetHclFromXrecord(select.strResult);

            var sRegAppName = "ELRILOR_LayoutLabel";
            AddRegAppTableRecord(sRegAppName);
            TypedValue[] tv = new TypedValue[2] {
                    new TypedValue(1001, sRegAppName),
                    new TypedValue(1000, select.strResult), // xdata is geometrystring
                };

            double d1 = Double.Parse(Application.GetSystemVariable("USERR1").ToString());
            int i4 = Int32.Parse(Application.GetSystemVariable("USERI4").ToString());
            double textheight = d1 != 0 ? d1 : 2.5;
            int precision = i4;
            ObjectId blockId = BellaVan.RegisterBlockDef("LayoutLabel", Application.GetSystemVariable("DWGPREFIX").ToString());
            BlockTableRecord lblblockdef = null;

            _activehcl = hcl;
            ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", textheight, precision);

            // Any answer other than the Settings keyword, including Enter, goes on to the
            // selection. Settings asks for height and precision and then repeats this prompt.
            var pio = new PromptIntegerOptions("\nAccept");
            pio.Keywords.Add("Settings");
            pio.AppendKeywordsToMessage = true;
            pio.AllowNone = true;
            PromptIntegerResult resultInt = ed.GetInteger(pio);
            while (resultInt.Status == PromptStatus.Keyword)
            {
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nText height");
                pdo.DefaultValue = textheight;
                pdo.UseDefaultValue = true;
                PromptDoubleResult result = doc.Editor.GetDouble(pdo);
                // Unlike LAYOUTLABEL, cancelling here simply returns, because no monitor has been
                // attached.
                if (result.Status != PromptStatus.OK) return;
                textheight = result.Value;
                Application.SetSystemVariable("USERR1", textheight);

                var pioPrecision = new PromptIntegerOptions("\nPrecision");
                pioPrecision.DefaultValue = precision;
                pioPrecision.UseDefaultValue = true;
                pioPrecision.AllowNegative = false;
                PromptIntegerResult resultPrecision = doc.Editor.GetInteger(pioPrecision);
                if (resultPrecision.Status != PromptStatus.OK) return;
                precision = resultPrecision.Value;
                Application.SetSystemVariable("USERI4", precision);
                ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", textheight, precision);

                resultInt = ed.GetInteger(pio);
            };
            // Only MTEXT entities can be selected, so each cast to MText below holds.
            var fFilter = new SelectionFilter(new TypedValue[] { new TypedValue(0, "MTEXT") });
            var opts = new PromptSelectionOptions();
            var res = ed.GetSelection(opts, fFilter);
            if (res.Status != PromptStatus.OK) return;
            var selSet = res.Value;
            if (selSet == null) return;
            var idArray = selSet.GetObjectIds();
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord modelSpace = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                // The current space is opened for read and then upgraded, because labels are
                // appended to it inside the loop.
                modelSpace.UpgradeOpen();
                foreach (ObjectId id in idArray)
                {
                    var mTxt = (MText)trans.GetObject(id, OpenMode.ForRead);
                    //find nearest start point of line for pt with correct layer and color.
                    fFilter = new SelectionFilter(new TypedValue[] {
                                        new TypedValue(0, "LINE"),
                                        new TypedValue(8, mTxt.Layer),
                                        new TypedValue(62, mTxt.ColorIndex.ToString()),
                                    });
                    opts = new PromptSelectionOptions();
                    // SelectAll searches the whole drawing using the layer and the colour index as
                    // a string. An MText without matching lines is skipped.
                    res = doc.Editor.SelectAll(fFilter);
                    if (res.Status != PromptStatus.OK) continue;
                    selSet = res.Value;
                    if (selSet == null)
                    {
                        continue;
                    }
                    var lIdArray = selSet.GetObjectIds();
                    var lastpt = mTxt.Location;
                    // The search starts at the MText location with a large limit. A line start
                    // 12.0 away replaces the default, a nearer one at 3.5 then wins, and if no
                    // start is closer than the limit the MText location is kept.
                    double min = 99999999;
                    foreach (ObjectId lId in lIdArray)
                    {
                        var curve = (Line)trans.GetObject(lId, OpenMode.ForRead);
                        if (curve.StartPoint.DistanceTo(mTxt.Location) < min)
                        {
                            min = curve.StartPoint.DistanceTo(mTxt.Location);
                            lastpt = curve.StartPoint;
                        }
                    }
                    // lastpt is now nearest start point of line with correct layer, color
                    // find nearest point on alignment
                    double dStation;
                    double dOffset;
                    // Only the station and the null check are used. The label is placed at lastpt,
                    // not at the projected point.
                    Point3d? resultPt = BellaVan.GetStationOffsetHcl(hcl, lastpt, out dStation, out dOffset);
                    if (!resultPt.HasValue)
                    {
                        continue;
                    }

                    var lbl = new BlockReference(lastpt, blockId);
                    // The label takes the MText's rotation rather than a direction taken from the
                    // alignment.
                    lbl.Rotation = mTxt.Rotation;
                    lbl.ScaleFactors = new Scale3d(textheight);
                    lbl.XData = new ResultBuffer(tv);
                    ObjectId BrId = modelSpace.AppendEntity(lbl);
                    trans.AddNewlyCreatedDBObject(lbl, true);
                    lblblockdef = (BlockTableRecord)trans.GetObject(blockId, OpenMode.ForRead);
                    if (lblblockdef.HasAttributeDefinitions)
                    {
                        //set label attributes
                        foreach (ObjectId attId in lblblockdef)
                        {
                            DBObject attDef = trans.GetObject(attId, OpenMode.ForRead);
                            if (attDef.GetType() == typeof(AttributeDefinition))
                            {
                                AttributeDefinition ad = (AttributeDefinition)attDef;
                                if (ad.Tag == "LABEL_UP")
                                {
                                    AttributeReference ar = new AttributeReference();
                                    ar.SetAttributeFromBlock(attDef as AttributeDefinition, lbl.BlockTransform);

                                    // The text is split on line breaks, and the upper attribute
                                    // takes the lines before the last one; a single line is kept.
                                    string[] tokens = mTxt.Text.Split('\n');

                                    // For "A\nB\nC" there are three tokens, so the first two give
                                    // "A\nB". For "A" there is one token, and Math.Max keeps "A".
                                    // TrimEnd removes a trailing carriage return.
                                    string txt = string.Join("\n", tokens, 0, Math.Max(1, tokens.Length - 1)).TrimEnd('\r');
                                    ar.TextString = txt;
                                    ObjectId attribId = lbl.AttributeCollection.AppendAttribute(ar);
                                    trans.AddNewlyCreatedDBObject(ar, true);
                                }
                                if (ad.Tag == "LABEL_DOWN")
                                {
                                    AttributeReference ar = new AttributeReference();
                                    ar.SetAttributeFromBlock(attDef as AttributeDefinition, lbl.BlockTransform);

                                    // The lower attribute shows the station of lastpt, formatted
                                    // with the chosen precision.
                                    string txt = CsUtil.realtostat(dStation, precision);
                                    ar.TextString = txt;
                                    ObjectId attribId = lbl.AttributeCollection.AppendAttribute(ar);
                                    trans.AddNewlyCreatedDBObject(ar, true);
                                }
                            }
                        }
                    }
                }
                // One commit covers all labels, so an exception anywhere in the loop leaves none
                // of them in the drawing.
                trans.Commit();
            }
        }
    }
}
