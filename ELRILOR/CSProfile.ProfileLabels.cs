/*
 * Three AutoCAD commands that label points on a profile view with their station and elevation.
 * Each one asks GetProfileView for the view's handle, its start station, base elevation, vertical
 * scale and origin, registers an XData application name, and reads the text height from USERR1
 * (where 0 means 2.5) and the decimal precision from USERI4. A picked drawing point becomes a
 * station (its X offset from the origin plus the start station) and an elevation (its Y offset
 * divided by the vertical scale, plus the base elevation). STATIONELEV draws multileaders;
 * PROFILELABELS inserts attributed ProfileLabel blocks, either at picked points or at positions
 * read back from selected ELRILOR_LayoutLabel blocks; LBLPROFPOLY puts a Kota block on each
 * polyline vertex and a slope text on each segment. The settings prompts write back to USERR1 and
 * USERI4, so later runs start from the values chosen.
 */
using System;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace ELRILOR
{
    public partial class CSProfile
    {
        /// <summary>
        /// Station/elevation markers in the profile view given, or picked when none is given: a
        /// leader from each picked point to its label location, reading "station/elevation" of the
        /// point with the CECS_StationElevation view handle that the live update reads. Text
        /// height and precision are those of USERR1 and USERI4.
        /// </summary>
        [CommandMethod("STATIONELEV")]
        public static void StationElevation(Entity view = null)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            // Only the start station, base elevation, vertical exaggeration and origin are used
            // here. A returned handle whose value is 0 ends the command before anything is
            // registered or prompted.
            Handle pvid = GetProfileView(out _, out double stastart, out _, out double ymin, out _, out double vegzag, out Point3d origin, view);
            if (pvid.Value == 0) return;
            AddRegAppTableRecord("CECS_StationElevation");
            // The system variable is parsed from its string form. A stored 0 falls back to a text
            // height of 2.5.
            double txtheight = double.Parse(Application.GetSystemVariable("USERR1").ToString());
            txtheight = txtheight != 0 ? txtheight : 2.5;
            int precision = int.Parse(Application.GetSystemVariable("USERI4").ToString());
            PromptPointOptions ppo = new PromptPointOptions("\nPick point");
            // With AllowNone, pressing Enter returns None instead of a point. Any status other
            // than OK leaves the loop and ends the command.
            ppo.AllowNone = true;
            PromptPointResult ppr = ed.GetPoint(ppo);
            while (ppr.Status == PromptStatus.OK)
            {
                PromptPointOptions ppo2 = new PromptPointOptions("\nPick label location");
                // The label prompt draws a dashed rubber-band line from the picked point, so the
                // user can see the leader before placing it.
                ppo2.BasePoint = ppr.Value;
                ppo2.UseBasePoint = true;
                ppo2.UseDashedLine = true;
                PromptPointResult ppr2 = ed.GetPoint(ppo2);
                // Cancelling at the label prompt ends the whole command. Markers from earlier
                // passes were committed in their own transactions, so they stay.
                if (ppr2.Status != PromptStatus.OK) return;
                // As the live update computes it: station from the view's left edge, elevation
                // from its bottom through the exaggeration.
                double station = ppr.Value.X - origin.X + stastart, elevation = ymin + (ppr.Value.Y - origin.Y) / vegzag;
                // A menu click is no command, so the drawing is locked before it is changed.
                using (DocumentLock docLock = doc.LockDocument())
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    // The leader goes into whichever space is current, while the other two
                    // commands always write to model space.
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    MLeader mleader = new MLeader();
                    // The arrow scales with the text: at a height of 2.5 it is 1.5.
                    mleader.ArrowSize = 0.6 * txtheight;
                    // AddLeaderLine starts a leader line at the label location and returns its
                    // index. AddFirstVertex then makes the picked point the line's first vertex.
                    mleader.AddFirstVertex(mleader.AddLeaderLine(ppr2.Value), ppr.Value);
                    mleader.ContentType = ContentType.MTextContent;
                    MText mtext = new MText();
                    // Example: with origin (100,100), start station 1000, base elevation 50,
                    // exaggeration 10 and a pick at (350,140), the station is 1250 and the
                    // elevation is 50 + 40/10 = 54. At precision 2 the elevation part reads
                    // "54.00", and the station is formatted by realtostat.
                    mtext.Contents = BellaVan.CsUtil.realtostat(station, precision) + "/" + string.Format("{0:F" + precision.ToString() + "}", elevation);
                    mtext.TextHeight = txtheight;
                    mleader.MText = mtext;
                    // The application name was registered before the loop, so this XData can be
                    // attached. The view handle is stored as a string (group 1000), not as a
                    // handle group.
                    mleader.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "CECS_StationElevation"),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, pvid.ToString()));
                    btr.AppendEntity(mleader);
                    tr.AddNewlyCreatedDBObject(mleader, true);
                    // Each marker is committed on its own, so it stays even if a later prompt is
                    // cancelled.
                    tr.Commit();
                }
                ppr = ed.GetPoint(ppo);
            }
        }

        /// <summary>
        /// Inserts ProfileLabel blocks whose ELEV, STAC and DESC attributes show station, elevation
        /// and description. The Manual keyword places blocks at picked points. Any other keyword
        /// copies selected ELRILOR_LayoutLabel blocks onto this view. SEttings loops back to the
        /// keyword prompt.
        /// </summary>
        [CommandMethod("PROFILELABELS")]
        public static void LayoutLabel2Profile(Entity view = null)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            string profilename = "";

            // data from profile view
            double stas0, elevs0, elevr0, space0, vscale0;
            Point3d origin0;
            // The handle returned here is not checked before it is stored in the label XData.
            Handle pvid = GetProfileView(out profilename, out stas0, out elevs0, out elevr0, out space0, out vscale0, out origin0, view);

            // XDATA
            string regapp = "CECS_ProfileLabel";
            AddRegAppTableRecord(regapp);
            // Every label carries the registered application name (1001) followed by the profile
            // view's handle (1005). The layout branch adds a third item.
            TypedValue[] xdata_profile = new TypedValue[]
            {
                new TypedValue(1001, regapp),
                new TypedValue(1005, pvid)
            };

            double uservar;
            int uservar2;
            uservar = double.Parse(Application.GetSystemVariable("USERR1").ToString());
            // A stored 0 becomes 2.5 for this run.
            uservar = (uservar != 0 ? uservar : 2.5);
            uservar2 = int.Parse(Application.GetSystemVariable("USERI4").ToString());
            double txtheight = uservar;
            int decimal_precision = uservar2;

            // The ProfileLabel definition is registered once, using the drawing's folder from
            // DWGPREFIX. Its id is used for every insert below.
            ObjectId blockobjidend = BellaVan.BellaVan.RegisterBlockDef("ProfileLabel", Application.GetSystemVariable("DWGPREFIX").ToString());
            BlockTableRecord btr = null;

            ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", txtheight, decimal_precision);

            PromptKeywordOptions pko = new PromptKeywordOptions("\nChoose option");
            pko.Keywords.Add("LayoutLabels");
            pko.Keywords.Add("Manual entry");
            pko.Keywords.Add("SEttings");
            PromptResult pr = doc.Editor.GetKeywords(pko);
            if (pr.Status != PromptStatus.OK) return;
            string keyword = pr.StringResult;

            // Each pass updates both values and writes them to USERR1 and USERI4, so they persist.
            // Any non-OK answer ends the command. Entering 0 as the height keeps 0 for this run,
            // while the next run reads it back as 2.5.
            while (keyword == "SEttings")
            {
                PromptDoubleOptions promtpdou_txtheight = new PromptDoubleOptions("\nText height");
                promtpdou_txtheight.DefaultValue = txtheight;
                promtpdou_txtheight.UseDefaultValue = true;
                PromptDoubleResult resultdou_txtheight = doc.Editor.GetDouble(promtpdou_txtheight);
                if (resultdou_txtheight.Status != PromptStatus.OK) return;
                txtheight = resultdou_txtheight.Value;
                Application.SetSystemVariable("USERR1", txtheight);
                PromptIntegerOptions promtpint_decimal_precision = new PromptIntegerOptions("\nPrecision");
                promtpint_decimal_precision.DefaultValue = decimal_precision;
                promtpint_decimal_precision.UseDefaultValue = true;
                // Negative values are refused because the precision becomes the digit count of an
                // "F" format string.
                promtpint_decimal_precision.AllowNegative = false;
                PromptIntegerResult resultpint_decimal_precision = doc.Editor.GetInteger(promtpint_decimal_precision);
                if (resultpint_decimal_precision.Status != PromptStatus.OK) return;
                decimal_precision = resultpint_decimal_precision.Value;
                Application.SetSystemVariable("USERI4", decimal_precision);
                ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", txtheight, decimal_precision);
                pr = ed.GetKeywords(pko);
                if (pr.Status != PromptStatus.OK) return;
                keyword = pr.StringResult;
            }
            if (keyword == "Manual")
            {
                PromptPointOptions ppo = new PromptPointOptions("\nPick point");
                ppo.AllowNone = true;
                PromptPointResult ppr = doc.Editor.GetPoint(ppo);
                // The loop ends on Escape (Cancel) or on Enter (None, which AllowNone permits).
                while (ppr.Status != PromptStatus.Cancel && ppr.Status != PromptStatus.None)
                {
                    Point3d plocation = ppr.Value;
                    double station = plocation.X - origin0.X + stas0;
                    // Example: with origin Y 100, vertical scale 10 and base elevation 50, a pick
                    // at Y 140 gives an elevation of 54.
                    double elevation = (plocation.Y - origin0.Y) / vscale0 + elevr0;
                    PromptStringOptions pso = new PromptStringOptions("\nEnter description");
                    // AllowSpaces lets the description contain spaces. Only Enter finishes the
                    // input.
                    pso.AllowSpaces = true;
                    PromptResult pr_description = doc.Editor.GetString(pso);
                    // Cancelling the description ends the command. Labels already inserted stay
                    // committed.
                    if (pr_description.Status != PromptStatus.OK) return;
                    string description = pr_description.StringResult;
                    PromptPointOptions ppo2 = new PromptPointOptions("\nPick label location");
                    ppo2.BasePoint = plocation;
                    ppo2.UseBasePoint = true;
                    ppo2.UseDashedLine = true;
                    PromptPointResult ppr2 = ed.GetPoint(ppo2);
                    if (ppr2.Status != PromptStatus.OK)
                    {
                    }
                    else
                    {
                        Point3d pnewlocation = ppr2.Value;
                        ObjectId blockobjid = ObjectId.Null;
                        // Manual labels carry only the two shared XData items, with no source
                        // handle.
                        TypedValue[] xdata = xdata_profile;
                        using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                        {
                            BlockTable bt = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead, false);
                            BlockTableRecord btrec = (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false);
                            // The block is inserted at the picked profile point, not at the label
                            // location. It is scaled uniformly by the text height, e.g. 2.5 in X,
                            // Y and Z.
                            BlockReference blockref = new BlockReference(plocation, blockobjidend);
                            blockref.ScaleFactors = new Scale3d(txtheight);
                            blockref.XData = new ResultBuffer(xdata);
                            blockobjid = btrec.AppendEntity(blockref);
                            tr.AddNewlyCreatedDBObject(blockref, true);
                            btr = (BlockTableRecord)tr.GetObject(blockobjidend, OpenMode.ForRead);
                            // Each attribute definition in the block definition is checked by tag.
                            // ELEV, STAC and DESC each get a matching attribute reference, and
                            // definitions with other tags get none. The continue statements mean
                            // one definition fills at most one attribute.
                            if (btr.HasAttributeDefinitions)
                            {
                                foreach (ObjectId id in btr)
                                {
                                    DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                                    if (obj.GetType() == typeof(AttributeDefinition))
                                    {
                                        AttributeDefinition attdef = (AttributeDefinition)obj;
                                        if (attdef.Tag == "ELEV")
                                        {
                                            AttributeReference attref = new AttributeReference();
                                            // Using the reference's BlockTransform puts the
                                            // attribute where the definition sits once the block
                                            // is moved and scaled.
                                            attref.SetAttributeFromBlock((AttributeDefinition)obj, blockref.BlockTransform);
                                            // With precision 3, an elevation of 54.1234 prints as
                                            // "54.123".
                                            string elevationlabel = string.Format("{0:F" + decimal_precision.ToString() + "}", elevation);
                                            attref.TextString = elevationlabel;
                                            ObjectId attref_id = blockref.AttributeCollection.AppendAttribute(attref);
                                            tr.AddNewlyCreatedDBObject(attref, true);
                                            continue;
                                        }
                                        if (attdef.Tag == "STAC")
                                        {
                                            AttributeReference attref = new AttributeReference();
                                            attref.SetAttributeFromBlock((AttributeDefinition)obj, blockref.BlockTransform);
                                            string stationlabel = BellaVan.CsUtil.realtostat(station, decimal_precision);
                                            attref.TextString = stationlabel;
                                            ObjectId attref_id = blockref.AttributeCollection.AppendAttribute(attref);
                                            tr.AddNewlyCreatedDBObject(attref, true);
                                            continue;
                                        }
                                        if (attdef.Tag == "DESC")
                                        {
                                            AttributeReference attref = new AttributeReference();
                                            attref.SetAttributeFromBlock((AttributeDefinition)obj, blockref.BlockTransform);
                                            string descriptionlabel = description;
                                            attref.TextString = descriptionlabel;
                                            ObjectId attref_id = blockref.AttributeCollection.AppendAttribute(attref);
                                            tr.AddNewlyCreatedDBObject(attref, true);
                                            continue;
                                        }
                                    }
                                }
                            }
                            tr.Commit();
                        }

                        // A second transaction reopens the reference just committed, for write, so
                        // its dynamic properties can be set.
                        using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                        {
                            BlockReference br = (BlockReference)tr.GetObject(blockobjid, OpenMode.ForWrite);
                            // The label grip is moved by the offset from the picked point to the
                            // label location. For example, a pick at (100,50) with the label at
                            // (112,58) sets Position1 X to 12 and Position1 Y to 8. Blocks that
                            // are not dynamic are left as inserted.
                            if (br.IsDynamicBlock)
                            {
                                DynamicBlockReferencePropertyCollection pc = br.DynamicBlockReferencePropertyCollection;
                                foreach (DynamicBlockReferenceProperty prop in pc)
                                {
                                    if (prop.PropertyName == "Position1 X")
                                    {
                                        prop.Value = pnewlocation.X - plocation.X;
                                    }
                                    if (prop.PropertyName == "Position1 Y")
                                    {
                                        prop.Value = pnewlocation.Y - plocation.Y;
                                    }
                                }
                            }
                            // Marks the reference's graphics as changed so it is redrawn with the
                            // new property values.
                            br.RecordGraphicsModified(true);
                            tr.Commit();
                        }
                        // The next point prompt is issued only after a label has been placed.
                        ppr = doc.Editor.GetPoint(ppo);
                    }
                }
            }else
            {
                // Only entities carrying ELRILOR_LayoutLabel XData can be selected.
                SelectionFilter sf = new SelectionFilter(new TypedValue[] { new TypedValue(1001, "ELRILOR_LayoutLabel") });
                PromptSelectionOptions pso = new PromptSelectionOptions();
                PromptSelectionResult psr = doc.Editor.GetSelection(pso, sf);
                if (psr.Status != PromptStatus.OK) return;
                // One transaction covers every selected label, and all new blocks are committed
                // together at the end.
                ObjectId[] oids = psr.Value.GetObjectIds();
                Transaction tr = doc.Database.TransactionManager.StartTransaction();
                using (tr)
                {
                    BlockTable bt = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead, false);
                    BlockTableRecord btrec = (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false);
                    // These values are declared outside the loop. When an entity does not set
                    // them, the values from the previous entity are used.
                    Point3d plocation = Point3d.Origin;
                    double station = 0;
                    double elevation = 0;
                    string description = "";
                    foreach (ObjectId oid in oids)
                    {
                        Entity ent = (Entity)tr.GetObject(oid, OpenMode.ForRead);
                        // Only an exact BlockReference type matches, so subclasses are not read.
                        if (ent.GetType() == typeof(BlockReference))
                        {
                            BlockReference br = (BlockReference)ent;
                            plocation = br.Position;
                            // The elevation comes from the Z of the source block's insertion
                            // point.
                            elevation = plocation.Z;
                            ResultBuffer rlb = ent.GetXDataForApplication("ELRILOR_LayoutLabel");
                            // The second XData item of the source label is compared, as a string,
                            // with the name GetProfileView returned. Labels for other profiles are
                            // skipped without creating a new block.
                            string handle = rlb.AsArray()[1].Value.ToString();
                            if (handle != profilename) continue;
                            foreach (ObjectId oid2 in br.AttributeCollection)
                            {
                                AttributeReference attref = (AttributeReference)tr.GetObject(oid2, OpenMode.ForRead);
                                // LABEL_DOWN is read back into a station through stattoreal, and
                                // LABEL_UP becomes the description.
                                if (attref.Tag == "LABEL_DOWN") station = BellaVan.CsUtil.stattoreal(attref.TextString);
                                if (attref.Tag == "LABEL_UP") description = attref.TextString;
                            }
                        }
                        // The label is placed back on this view. X is origin0.X + station − stas0.
                        // Elevations below elevr0 are clamped to the view's bottom line. For
                        // example, with elevr0 50 and vscale0 10, an elevation of 54 sits 40 above
                        // origin0.Y, while 48 sits at origin0.Y.
                        plocation = new Point3d(origin0.X + station - stas0, origin0.Y + (Math.Max(elevation, elevr0) - elevr0) * vscale0, 0);
                        BlockReference blockref = new BlockReference(plocation, blockobjidend);
                        blockref.ScaleFactors = new Scale3d(txtheight);
                        // The third handle item links the new label to the source layout label it
                        // was built from.
                        blockref.XData = new ResultBuffer(new TypedValue[]
                            {
                                xdata_profile[0],
                                xdata_profile[1],
                                new TypedValue(1005, ent.Handle)
                            });
                        ObjectId blockobjid = btrec.AppendEntity(blockref);
                        tr.AddNewlyCreatedDBObject(blockref, true);
                        btr = (BlockTableRecord)tr.GetObject(blockobjidend, OpenMode.ForRead);
                        // The same ELEV, STAC and DESC fill as in the manual branch, using the
                        // station and elevation read from the source label.
                        if (btr.HasAttributeDefinitions)
                        {
                            foreach (ObjectId id in btr)
                            {
                                DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                                if (obj.GetType() == typeof(AttributeDefinition))
                                {
                                    AttributeDefinition attdef = (AttributeDefinition)obj;
                                    if (attdef.Tag == "ELEV")
                                    {
                                        AttributeReference attref = new AttributeReference();
                                        attref.SetAttributeFromBlock((AttributeDefinition)obj, blockref.BlockTransform);
                                        string elevationlabel = string.Format("{0:F" + decimal_precision.ToString() + "}", elevation);
                                        attref.TextString = elevationlabel;
                                        ObjectId attref_id = blockref.AttributeCollection.AppendAttribute(attref);
                                        tr.AddNewlyCreatedDBObject(attref, true);
                                        continue;
                                    }
                                    if (attdef.Tag == "STAC")
                                    {
                                        AttributeReference attref = new AttributeReference();
                                        attref.SetAttributeFromBlock((AttributeDefinition)obj, blockref.BlockTransform);
                                        string stationlabel = BellaVan.CsUtil.realtostat(station, decimal_precision);
                                        attref.TextString = stationlabel;
                                        ObjectId attref_id = blockref.AttributeCollection.AppendAttribute(attref);
                                        tr.AddNewlyCreatedDBObject(attref, true);
                                        continue;
                                    }
                                    if (attdef.Tag == "DESC")
                                    {
                                        AttributeReference attref = new AttributeReference();
                                        attref.SetAttributeFromBlock((AttributeDefinition)obj, blockref.BlockTransform);
                                        string descriptionlabel = description;
                                        attref.TextString = descriptionlabel;
                                        ObjectId attref_id = blockref.AttributeCollection.AppendAttribute(attref);
                                        tr.AddNewlyCreatedDBObject(attref, true);
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Takes one picked lightweight polyline at a time. It puts a Kota block showing elevation
        /// on every vertex and a slope text on every segment, all tagged with the profile view and
        /// polyline handles. SEttings is offered only before the first pick.
        /// </summary>
        [CommandMethod("LBLPROFPOLY")]
        public static void LabelProfilePolyline()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            string profilename = "";

            // data from profile view
            double stas0, elevs0, elevr0, space0, vscale0;
            Point3d origin0;
            // The profile view is chosen by GetProfileView itself, since no view entity is passed
            // in.
            Handle pvid = GetProfileView(out profilename, out stas0, out elevs0, out elevr0, out space0, out vscale0, out origin0, null);

            // XDATA
            string regapp = "CECS_ProfileLabel";
            AddRegAppTableRecord(regapp);
            TypedValue[] xdata_profile = new TypedValue[]
            {
                new TypedValue(1001, regapp),
                new TypedValue(1005, pvid)
            };

            double uservar;
            int uservar2;
            uservar = double.Parse(Application.GetSystemVariable("USERR1").ToString());
            uservar = (uservar != 0 ? uservar : 2.5);
            uservar2 = int.Parse(Application.GetSystemVariable("USERI4").ToString());
            double txtheight = uservar;
            int decimal_precision = uservar2;

            BlockTableRecord btr = null;

            ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", txtheight, decimal_precision);
            // pick entity
            PromptEntityOptions peo = new PromptEntityOptions("\nPick polyline");
            peo.SetRejectMessage("\nPicked entity MUST be LWPOLYLINE!!!");
            // Only Polyline objects can be picked, and the true argument lets exact-class matching
            // apply.
            peo.AddAllowedClass(typeof(Polyline), true);
            peo.Keywords.Add("SEttings");
            PromptEntityResult per = doc.Editor.GetEntity(peo);
            // Typing the keyword returns Keyword status, which runs the settings prompts and then
            // asks for the polyline again.
            while (per.Status == PromptStatus.Keyword)
            {
                PromptDoubleOptions promtpdou_txtheight = new PromptDoubleOptions("\nText height");
                promtpdou_txtheight.DefaultValue = txtheight;
                promtpdou_txtheight.UseDefaultValue = true;
                PromptDoubleResult resultdou_txtheight = doc.Editor.GetDouble(promtpdou_txtheight);
                if (resultdou_txtheight.Status != PromptStatus.OK) return;
                txtheight = resultdou_txtheight.Value;
                Application.SetSystemVariable("USERR1", txtheight);
                PromptIntegerOptions promtpint_decimal_precision = new PromptIntegerOptions("\nPrecision");
                promtpint_decimal_precision.DefaultValue = decimal_precision;
                promtpint_decimal_precision.UseDefaultValue = true;
                promtpint_decimal_precision.AllowNegative = false;
                PromptIntegerResult resultpint_decimal_precision = doc.Editor.GetInteger(promtpint_decimal_precision);
                if (resultpint_decimal_precision.Status != PromptStatus.OK) return;
                decimal_precision = resultpint_decimal_precision.Value;
                Application.SetSystemVariable("USERI4", decimal_precision);
                ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", txtheight, decimal_precision);
                per = doc.Editor.GetEntity(peo);
            }
            while (per.Status == PromptStatus.OK)
            {
                // Clearing the keywords means later picks no longer offer SEttings.
                peo.Keywords.Clear();
                ObjectId pickedid = per.ObjectId;
                Transaction tr = doc.Database.TransactionManager.StartTransaction();
                using (tr)
                {
                    BlockTable bt = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead, false);
                    BlockTableRecord btrec = (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite, false);

                    Polyline pl = (Polyline)tr.GetObject(pickedid, OpenMode.ForRead);
                    // The Kota definition is registered from the drawing's folder once for each
                    // picked polyline.
                    ObjectId blockobjid = BellaVan.BellaVan.RegisterBlockDef("Kota", Application.GetSystemVariable("DWGPREFIX").ToString());
                    for (int i = 0; i < pl.NumberOfVertices; i++)
                    {
                        // Example: with origin Y 100, vertical scale 10 and base elevation 50, a
                        // vertex at Y 135 gives an elevation of 53.5.
                        double elevation = (pl.GetPoint3dAt(i).Y - origin0.Y) / vscale0 + elevr0;
                        BlockReference blockref = new BlockReference(pl.GetPoint3dAt(i), blockobjid);
                        blockref.ScaleFactors = new Scale3d(txtheight);
                        // The array grows to three items, the third being the picked polyline's
                        // handle. It is then shared by the vertex blocks and the slope texts of
                        // that polyline.
                        Array.Resize(ref xdata_profile, 3);
                        xdata_profile[2] = new TypedValue(1005, pl.Handle);
                        blockref.XData = new ResultBuffer(xdata_profile);
                        ObjectId blockobjid2 = btrec.AppendEntity(blockref);
                        tr.AddNewlyCreatedDBObject(blockref, true);
                        btr = (BlockTableRecord)tr.GetObject(blockobjid, OpenMode.ForRead);
                        if (btr.HasAttributeDefinitions)
                        {
                            foreach (ObjectId id in btr)
                            {
                                DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                                if (obj.GetType() == typeof(AttributeDefinition))
                                {
                                    AttributeDefinition attdef = (AttributeDefinition)obj;
                                    // Only the KOTA attribute is filled. Other attribute
                                    // definitions in the block get no reference.
                                    if (attdef.Tag == "KOTA")
                                    {
                                        AttributeReference attref = new AttributeReference();
                                        attref.SetAttributeFromBlock((AttributeDefinition)obj, blockref.BlockTransform);
                                        string kotalabel = string.Format("{0:F" + decimal_precision.ToString() + "}", elevation);
                                        attref.TextString = kotalabel;
                                        ObjectId attref_id = blockref.AttributeCollection.AppendAttribute(attref);
                                        tr.AddNewlyCreatedDBObject(attref, true);
                                    }
                                }
                            }
                        }
                        // Slopes belong to segments, so the first vertex has none. A polyline with
                        // n vertices gets n − 1 slope texts.
                        if (i == 0) continue;
                        // The text is placed at the point CsUtil.mid gives for the segment's two
                        // ends.
                        Point3d plocation = BellaVan.CsUtil.mid(pl.GetPoint3dAt(i - 1), pl.GetPoint3dAt(i));
                        DBText text = new DBText();
                        text.Position = plocation;
                        text.Justify = AttachmentPoint.BottomCenter;
                        // Because the justification is not left, the text is positioned by
                        // AlignmentPoint, which sits a tenth of the text height above the segment
                        // (0.25 at a height of 2.5).
                        text.AlignmentPoint = plocation.Add(new Vector3d(0, txtheight * 0.1, 0));
                        text.Height = txtheight;
                        // The text is rotated to the angle CsUtil.angle gives for the segment.
                        text.Rotation = BellaVan.CsUtil.angle(pl.GetPoint3dAt(i - 1), pl.GetPoint3dAt(i));
                        // The value from CsUtil.grade is multiplied by 100 and divided by the
                        // vertical scale. With vscale0 10, a value of 0.5 becomes 5, shown as
                        // "5.00%" at precision 2.
                        double slope = 100 * BellaVan.CsUtil.grade(pl.GetPoint3dAt(i - 1), pl.GetPoint3dAt(i), false) / vscale0;
                        text.TextString = string.Format("{0:F" + decimal_precision.ToString() + "}%", slope);
                        text.XData = new ResultBuffer(xdata_profile);
                        ObjectId blockobjid3 = btrec.AppendEntity(text);
                        tr.AddNewlyCreatedDBObject(text, true);
                    }
                    // Each polyline's blocks and texts are committed together before the next
                    // pick.
                    tr.Commit();
                }
                per = ed.GetEntity(peo);
                // Escape ends the loop here. Any other non-OK status ends it at the loop
                // condition.
                if (per.Status == PromptStatus.Cancel) break;
            }
        }
    }
}
