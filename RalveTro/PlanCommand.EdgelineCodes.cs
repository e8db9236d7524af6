/*
 * Defines four AutoCAD commands and one helper method that work with a horizontal alignment's
 * station and offset geometry. The commands number the vertices of a grouped edgeline with code
 * blocks, offset an edgeline between two stations, offset a clothoid polyline with an end
 * widening, and label stations. Each command checks the license first and collects input through
 * editor prompts or the alignment selection dialog. It then either writes entities inside one
 * transaction or hands the values to CSAlignment routines. EDGELINECODES and EDGELINEOFFSET load
 * the alignment into the shared static _activehcl field before computing stations, and
 * EDGELINEOFFSET guards its point-monitor subscription with the shared _StatOffsetMonitorActive
 * flag. The StationHcl overload that takes a station list is not a command; it keeps text height
 * and precision in the USERR1 and USERI4 system variables between calls.
 */
using BellaVan;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

[assembly: CommandClass(typeof(RalveTro.PlanCommand))]

namespace RalveTro
{

    public partial class PlanCommand
    {
        /// <summary>
        /// Places a code block at every distinct vertex of the edgeline group that contains the
        /// picked entity. The block used depends on which side of the alignment the vertex lies,
        /// and numbering continues from earlier blocks that carry the same code name.
        /// </summary>
        [CommandMethod("EDGELINECODES")]
        static public void EdgelineCodes()
        {
            // License Test
            if (!LicenseManager.Instance.TestValid())
                return;

            Document doc = Application.DocumentManager.MdiActiveDocument;

            // SELECT EDGELINE
            PromptEntityOptions eOpt = new PromptEntityOptions("\nSelect edgeline");

            eOpt.SetRejectMessage("\nLINE, LWPOLYLINE or ARC form edgeline group must be selected!!!");

            // Passing true requires an exact type match, so only these three entity types can be
            // picked.
            eOpt.AddAllowedClass(typeof(Line), true);
            eOpt.AddAllowedClass(typeof(Polyline), true);
            eOpt.AddAllowedClass(typeof(Arc), true);

            PromptEntityResult eRes = doc.Editor.GetEntity(eOpt);

            if (eRes.Status != PromptStatus.OK)
                return;

            // INPUT DATA
            ObjectId eId = eRes.ObjectId;


            // The group lookup runs twice: once to exit when the entity belongs to no group, and
            // again to get the group name, which then resolves the Group whose members are used
            // below.
            if (GetGroupForObjectId(eId) == null)
            {
                doc.Editor.WriteMessage("\nNo edgeline group found for selected entity! Exiting\n");
                return;
            }
            string eGroupName = GetGroupForObjectId(eId).Name;
            Group edgeGroup = GetGroupForName(eGroupName);

            string activeHCL = "";
            try
            {
                // The description must start with a key=value pair before the first ';', and the
                // value names the alignment; for example, "A=OS1;B=3" yields "OS1". A missing '='
                // throws, and any exception here, including one from loading the alignment, falls
                // through to the alignment dialog.
                activeHCL = edgeGroup.Description.Split(';')[0].Split('=')[1];
                _activehcl = PlanCommand.GetHclFromXrecord(activeHCL);
            }
            catch (System.Exception)
            {
                // Pick alignment

                SelectDesignItem selAlignment = new SelectDesignItem("ELRILOR_Alignments", false);
                selAlignment.Text = "Select alignment";
                if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, selAlignment, true) != DialogResult.OK)
                    return;
                activeHCL = selAlignment.strResult;
                _activehcl = PlanCommand.GetHclFromXrecord(activeHCL);
            }

            // hcl refers to the alignment list just stored in the shared field, and every station
            // lookup in this command uses it.
            List<string[]> hcl = _activehcl;

            PromptDoubleOptions dblRequestSize = new PromptDoubleOptions("\nCODE Block scale");

            PromptDoubleResult dblSize = doc.Editor.GetDouble(dblRequestSize);
            if (dblSize.Status != PromptStatus.OK)
                return;

            double size = dblSize.Value;


            // CODE STRING PREFIX

            PromptStringOptions pStrOpts = new PromptStringOptions("\nCode string name");
            PromptResult pStrRes = doc.Editor.GetString(pStrOpts);
            if (pStrRes.Status != PromptStatus.OK)
                return;

            string codePart = pStrRes.StringResult;

            // DETERMINE NUMBERING
            int num = 0;
            // Finds code blocks placed earlier, which are block references carrying DUCKCODES
            // xdata; the main loop attaches that xdata to every block it inserts. When nothing
            // matches, Value is null, idArray stays null and numbering starts from 0.
            PromptSelectionResult pRes = doc.Editor.SelectAll(new SelectionFilter(new[]
            {
                new TypedValue((int)DxfCode.Start,"INSERT"),
                new TypedValue((int)DxfCode.ExtendedDataRegAppName,"DUCKCODES")
            }));

            ObjectId[] idArray = pRes.Value != null ? pRes.Value.GetObjectIds() : null;

            if (idArray != null)
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                    foreach (ObjectId id in idArray)
                    {
                        BlockReference br = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
                        AttributeCollection attCol = br.AttributeCollection;
                        // proceed is reset for each block and set only when that block's NAME
                        // attribute equals the code name, so a NUM attribute counts only if it is
                        // read after that match in the same collection.
                        bool proceed = false;
                        foreach (ObjectId attId in attCol)
                        {
                            AttributeReference attRef = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                            if (attRef.Tag == "NAME" && attRef.TextString == codePart)
                                proceed = true;
                            // Keeps the largest NUM seen. With earlier blocks numbered 3 and 7 for
                            // this name, num becomes 7 and the new blocks start at 8. A NUM text
                            // that is not an integer makes int.Parse throw.
                            if (proceed && attRef.Tag == "NUM" && !(int.Parse(attRef.TextString) < num))
                                num = int.Parse(attRef.TextString);
                        }
                    }

            //Registration for blockss
            ObjectId btrCODEPTS1Id = BellaVan.BellaVan.RegisterBlockDef("CODEPTS1",
                                     Application.GetSystemVariable("DWGPREFIX").ToString());

            // DWGPREFIX, the folder of the current drawing, is passed with each block name; both
            // definitions are registered before the transaction because the side of each vertex
            // decides which one is inserted.
            ObjectId btrCODEPTS2Id = BellaVan.BellaVan.RegisterBlockDef("CODEPTS2",
                                    Application.GetSystemVariable("DWGPREFIX").ToString());

            // REGISTER XDATA
            PlanCommand.AddRegAppTableRecord("DUCKCODES");

            // Every inserted block gets this xdata, which is what the selection filter above
            // matches on a later run of the command.
            TypedValue[] PointCodeTV = new[]
            {
                new TypedValue((int) DxfCode.ExtendedDataRegAppName, "DUCKCODES"),
                new TypedValue((int) DxfCode.ExtendedDataAsciiString, "CODEPTS1/2")
            };

            using (var trans = doc.Database.TransactionManager.StartTransaction())
            {

                // Blocks go into whichever space is current, model or a layout, so that space is
                // opened for write.
                BlockTableRecord btrContainer =
                        trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                // This value is only a starting point; the main loop reopens the definition that
                // matches each point's side.
                BlockTableRecord btrReference =
                        trans.GetObject(btrCODEPTS1Id, OpenMode.ForRead) as BlockTableRecord;

                // SET BOUNDS FOR EDGELINE
                ObjectId[] entsArray = edgeGroup.GetAllEntityIds();

                // GATHER STATIONS AND OFFSETS FOR LOOKUP TABLE

                var objsStatOff = new List<Tuple<double, double, Curve>>();

                // Each group member is cast to Curve, so a member that is not a curve throws here.
                // Only the stations are kept; the offsets are overwritten and recomputed in the
                // main loop.
                foreach (ObjectId oId in entsArray)
                {
                    double staSt;
                    double off;
                    double staEn;

                    Curve curv = (Curve)trans.GetObject(oId, OpenMode.ForRead);

                    // Stations and offset for starting point
                    Point3d? pointResult1 = BellaVan.BellaVan.GetStationOffsetHcl(hcl, curv.StartPoint, out staSt, out off);

                    // Stations and offset for end point
                    Point3d? pointResult2 = BellaVan.BellaVan.GetStationOffsetHcl(hcl, curv.EndPoint, out staEn, out off);

                    // Each tuple holds the start station, the end station and the curve itself.
                    objsStatOff.Add(new Tuple<double, double, Curve>(staSt, staEn, curv));

                }

                // Collects distinct vertices keyed by station. Adjacent curves share endpoints,
                // and the 0.005 station tolerance keeps one point per shared station.
                var persistAlign = new List<Tuple<double, Point3d>>();

                foreach (var item in objsStatOff)
                {
                    double staS = item.Item1;
                    Curve curv = item.Item3;

                    // For example, a line from station 10.000 to 20.000 followed by one from
                    // 20.003 to 30.000 gives points at 10, 20 and 30. Station 20.003 lies within
                    // 0.005 of 20.000, so the point stored first wins.
                    if (
                        persistAlign.FindAll(x => Math.Abs(x.Item1 - staS) < 0.005).Count == 0)
                        persistAlign.Add(new Tuple<double, Point3d>(staS, curv.StartPoint));
                    double staE = item.Item2;
                    if (
                        persistAlign.FindAll(x => Math.Abs(x.Item1 - staE) < 0.005).Count == 0)
                        persistAlign.Add(new Tuple<double, Point3d>(staE, curv.EndPoint));
                }

                // SORT THE RESULT
                persistAlign = persistAlign.OrderBy(x => x.Item1).ToList();

                // MAIN CYCLE
                foreach (var item in persistAlign)
                {
                    // Station and offset are recomputed at the stored point, and only the sign of
                    // the offset is used here.
                    double stationValue = 0;
                    double offsetValue = 0;
                    Point3d? pointResult1 = BellaVan.BellaVan.GetStationOffsetHcl(hcl, item.Item2, out stationValue, out offsetValue);

                    // A negative offset selects CODEPTS2; a zero or positive offset selects
                    // CODEPTS1.
                    ObjectId btrOnRightSide = offsetValue < 0 ? btrCODEPTS2Id : btrCODEPTS1Id;

                    btrReference = trans.GetObject(btrOnRightSide, OpenMode.ForRead) as BlockTableRecord;

                    BlockReference bRef = new BlockReference(item.Item2, btrOnRightSide);
                    // The prompted scale is applied uniformly on all three axes.
                    bRef.ScaleFactors = new Scale3d(size);

                    btrContainer.AppendEntity(bRef);
                    trans.AddNewlyCreatedDBObject(bRef, true);

                    // num is incremented before the attributes are filled, so the first new block
                    // carries the previous maximum plus one.
                    num++;

                    // An inserted block reference gets no attribute references by itself, so one
                    // is created here for each attribute definition.
                    if (btrReference.HasAttributeDefinitions)
                    {
                        int i = 0;
                        foreach (ObjectId id in btrReference)
                        {
                            DBObject obj = trans.GetObject(id, OpenMode.ForRead);
                            if (obj.GetType() == typeof(AttributeDefinition))
                            {
                                AttributeReference bAtRef = new AttributeReference();
                                // The definition's properties are copied and placed through the
                                // reference's transform, so position, rotation and scale follow
                                // bRef.
                                bAtRef.SetAttributeFromBlock((AttributeDefinition)obj, bRef.BlockTransform);
                                // The first attribute definition met receives the code name and
                                // every later one the running number, in the order the definitions
                                // are stored in the block definition.
                                string atrStrig = i == 0 ? codePart : num.ToString();
                                bAtRef.TextString = atrStrig;
                                ObjectId bAtObjectId = bRef.AttributeCollection.AppendAttribute(bAtRef);
                                trans.AddNewlyCreatedDBObject(bAtRef, true);
                                i++;
                            }
                        }
                    }

                    bRef.XData = new ResultBuffer(PointCodeTV);

                }
                // Committing keeps all inserted blocks and attributes; an exception before this
                // point discards them together.
                trans.Commit();
            }

        }

        /// <summary>
        /// Offsets the edgeline group of a picked entity between a start station and an end station
        /// of an alignment. The alignment comes from osovina when it is given, and from the
        /// selection dialog otherwise. Stations are picked as points or typed after the Station
        /// keyword, and the offset itself is built by CSAlignment.OffsetEdgeline.
        /// </summary>
        [CommandMethod("EDGELINEOFFSET")]
        static public void EdgelineOffset(string osovina = "")
        {
            // License Test
            if (!LicenseManager.Instance.TestValid())
                return;

            #region inputData

            Document doc = Application.DocumentManager.MdiActiveDocument;

            // Pick alignment

            if (osovina == "" || osovina == null)
            {
                SelectDesignItem selAlignment = new SelectDesignItem("ELRILOR_Alignments", false);
                selAlignment.Text = "Select alignment";
                if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, selAlignment, true) != DialogResult.OK)
                    return;
                osovina = selAlignment.strResult;
            }


            // SELECT EDGELINE
            PromptEntityOptions eOpt = new PromptEntityOptions("\nSelect edgeline");


            // Unlike EDGELINECODES, no type filter is set, so any entity is accepted as long as it
            // belongs to a group.
            PromptEntityResult eRes = doc.Editor.GetEntity(eOpt);

            if (eRes.Status != PromptStatus.OK)
                return;

            ObjectId eId = eRes.ObjectId;

            if (GetGroupForObjectId(eId) == null)
            {
                doc.Editor.WriteMessage("\nNo edgeline group found for selected entity! Exiting\n");
                return;
            }
            string eGroupName = GetGroupForObjectId(eId).Name;
            Group edgeGroup = GetGroupForName(eGroupName);

            // The station lookups for the picked points below read the alignment from this shared
            // field.
            _activehcl = PlanCommand.GetHclFromXrecord(osovina);

            #region // PointMonitor init

            // The flag keeps the handler from being subscribed twice. Each early return after this
            // point unsubscribes it and clears the flag, as both cancel branches do.
            if (!_StatOffsetMonitorActive)
            {
                doc.Editor.PointMonitor += new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                _StatOffsetMonitorActive = true;
            }

            #endregion

            double s, e;

            s = 0;
            e = 0;

            #region Interactive data input

            // Starting point
            PromptPointOptions ptOptStart = new PromptPointOptions("\nPick starting point");
            ptOptStart.Keywords.Add("Station");
            ptOptStart.AppendKeywordsToMessage = true;
            // AllowNone lets Enter return None, which the status check below handles like a
            // cancel.
            ptOptStart.AllowNone = true;
            PromptPointResult ptResStart = doc.Editor.GetPoint(ptOptStart);

            if (ptResStart.Status != PromptStatus.OK &&
                ptResStart.Status != PromptStatus.Keyword)
            {
                // Removing through a new delegate instance works because delegates compare equal
                // when their target and method match.
                doc.Editor.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                _StatOffsetMonitorActive = false;

                return;
            }

            // The Station keyword switches from picking a point to typing the station directly.
            if (ptResStart.Status == PromptStatus.Keyword)
            {
                // Get typed station
                PromptDoubleOptions prStatOpts = new PromptDoubleOptions("\nStarting station");
                PromptDoubleResult prStatRes = doc.Editor.GetDouble(prStatOpts);
                s = prStatRes.Value;
            }
            else
            {
                Point3d ptIns = ptResStart.Value;

                double st;
                double ofs;
                // Only the station is used; the picked point's offset is ignored, and the station
                // is echoed as formatted by CsUtil.realtostat.
                BellaVan.BellaVan.GetStationOffsetHcl(_activehcl, ptIns, out st, out ofs);
                doc.Editor.WriteMessage(CsUtil.realtostat(st, 2));
                s = st;
            }

            // Ending point
            ptOptStart = new PromptPointOptions("\nPick ending point");
            ptOptStart.Keywords.Add("Station");
            ptOptStart.AppendKeywordsToMessage = true;
            ptOptStart.AllowNone = true;
            ptResStart = doc.Editor.GetPoint(ptOptStart);

            if (ptResStart.Status != PromptStatus.OK &&
                ptResStart.Status != PromptStatus.Keyword)
            {
                doc.Editor.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                _StatOffsetMonitorActive = false;
                return;
            }

            if (ptResStart.Status == PromptStatus.Keyword)
            {
                // Get typed station
                PromptDoubleOptions prStatOpts = new PromptDoubleOptions("\nEnding station");
                PromptDoubleResult prStatRes = doc.Editor.GetDouble(prStatOpts);
                e = prStatRes.Value;
            }
            else
            {
                Point3d ptIns = ptResStart.Value;

                double st;
                double ofs;

                BellaVan.BellaVan.GetStationOffsetHcl(_activehcl, ptIns, out st, out ofs);
                doc.Editor.WriteMessage(CsUtil.realtostat(st, 2));
                e = st;
            }

            // Point input is finished, so the monitor is detached before the offset prompt, and
            // cancelling that prompt needs no further cleanup.
            doc.Editor.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
            _StatOffsetMonitorActive = false;

            // Outter offset

            PromptDoubleOptions pdOffsOpts = new PromptDoubleOptions("\nOutter offset");
            PromptDoubleResult pdOffsRes = doc.Editor.GetDouble(pdOffsOpts);

            if (pdOffsRes.Status != PromptStatus.OK)
                return;

            // The outer offset is passed as typed, sign included, together with the station range
            // s to e.
            double offsetValue = pdOffsRes.Value;
            #endregion

            #endregion

            // Call the logic
            CSAlignment.OffsetEdgeline(osovina, offsetValue, edgeGroup, s, e, true, "",0);
        }

        /// <summary>
        /// Offsets a clothoid polyline by a given distance with a widening at its end. The widening
        /// is either typed or derived from an arc that the offset should meet, and
        /// CSAlignment.OffsetClothoid builds the geometry under a document lock.
        /// </summary>
        [CommandMethod("CLOOFFSET")]
        static public void ClothoidOffset()
        {
            // License Test
            if (!LicenseManager.Instance.TestValid())
                return;

            Document doc = Application.DocumentManager.MdiActiveDocument;

            // Pick clothoid entity
            PromptEntityOptions eOpt = new PromptEntityOptions("\nSelect transitional curve - clothoid");
            eOpt.SetRejectMessage("POLYLINE must be selected!");
            eOpt.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult eRes = doc.Editor.GetEntity(eOpt);
            if (eRes.Status != PromptStatus.OK)
                return;
            ObjectId closId = eRes.ObjectId;


            // Pick outter offset
            string strPrompt = "\nOffset value";
            PromptDoubleOptions pdOpts = new PromptDoubleOptions(strPrompt);

            PromptDoubleResult pdRes = doc.Editor.GetDouble(pdOpts);
            if (pdRes.Status != PromptStatus.OK)
                return;

            double outOffset = pdRes.Value;


            // Pick widening value at end of clothoid
            strPrompt = "\nWidening value at end";
            pdOpts = new PromptDoubleOptions(strPrompt);
            // Entering this keyword instead of a number switches to deriving the widening from an
            // arc.
            pdOpts.Keywords.Add("Pick arc");
            pdOpts.AllowZero = true;
            pdRes = doc.Editor.GetDouble(pdOpts);
            if (pdRes.Status != PromptStatus.OK &&
                pdRes.Status != PromptStatus.Keyword)
                return;

            double widening = 0;
            if (pdRes.Status == PromptStatus.Keyword)
            {
                //Calculate widening automagically

                // Pick arc entity
                eOpt = new PromptEntityOptions("\nPick offseted arc to attach to");
                eOpt.SetRejectMessage("\nARC must be selected!");
                eOpt.AddAllowedClass(typeof(Arc), true);
                eRes = doc.Editor.GetEntity(eOpt);
                if (eRes.Status != PromptStatus.OK)
                    return;
                ObjectId arcId = eRes.ObjectId;

                // Calculate widening

                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    Arc arc = (Arc)tr.GetObject(arcId, OpenMode.ForRead);



                    Polyline pLine = (Polyline)tr.GetObject(closId, OpenMode.ForRead);


                    // The widening is the distance from the clothoid's end to the nearer end of
                    // the arc, minus the size of the offset. For example, distances of 3.5 and
                    // 40.0 with an offset of -3.0 give 3.5 - 3.0 = 0.5.
                    widening = Math.Min(
                                        CsUtil.Distance2d(pLine.EndPoint, arc.StartPoint),
                                        CsUtil.Distance2d(pLine.EndPoint, arc.EndPoint))
                                    - Math.Abs(outOffset);


                    // Nothing was modified, so the commit only closes the read.
                    tr.Commit();
                }

            }
            else
                widening = pdRes.Value;


            // Call the outer routine

            DocumentLock docLoc = doc.LockDocument();

            // The document lock is held just around the call that changes the drawing.
            CSAlignment.OffsetClothoid(closId, outOffset, widening);

            docLoc.Dispose();
            return;
        }

        /// <summary>
        /// Labels stations along a chosen alignment at major and minor steps, using a fixed text
        /// height of 2.5 and precision of 2 at the 1:1000 (CECS_Plan) annotation scale.
        /// </summary>
        [CommandMethod("STATIONHCL")]
        static public void StationHcl()
        {
            // License Test
            if (!LicenseManager.Instance.TestValid())
                return;

            Document doc = Application.DocumentManager.MdiActiveDocument;

            // Pick alignment
            SelectDesignItem selAlignment = new SelectDesignItem("ELRILOR_Alignments", false);
            selAlignment.Text = "Select alignment";
            if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, selAlignment, true) != DialogResult.OK)
                return;
            string hclname = selAlignment.strResult;


            // Prompt for major step
            string strPrompt = "\nMajor step";
            PromptDoubleOptions pdOpts = new PromptDoubleOptions(strPrompt);
            // A zero major step is refused, but this prompt still accepts negative values.
            pdOpts.AllowZero = false;

            PromptDoubleResult pdRes = doc.Editor.GetDouble(pdOpts);
            if (pdRes.Status != PromptStatus.OK)
                return;

            double major = pdRes.Value;


            // Prompt for minor step
            strPrompt = "\nMinor step";
            pdOpts = new PromptDoubleOptions(strPrompt);
            pdOpts.AllowNegative = false;
            // A zero minor step is accepted and passed on to StationTextMarks unchanged.
            pdOpts.AllowZero = true;

            pdRes = doc.Editor.GetDouble(pdOpts);
            if (pdRes.Status != PromptStatus.OK)
                return;

            double minor = pdRes.Value;


            // Additional parameter

            ObjectContextManager ocm = doc.Database.ObjectContextManager;

            // Labelling runs inside this check, so a drawing without an annotation scale
            // collection gets no labels.
            ObjectContextCollection occ = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");

            if (occ != null)
            {
                AnnotationScale scale;

                // The scale of 1 paper unit to 1000 drawing units is created on first use and
                // found by name on later runs.
                if (!occ.HasContext("1:1000 (CECS_Plan)"))
                {
                    scale = new AnnotationScale();
                    scale.Name = "1:1000 (CECS_Plan)";
                    scale.PaperUnits = 1;
                    scale.DrawingUnits = 1000;
                    occ.AddContext(scale);
                }
                else
                    scale = occ.GetContext("1:1000 (CECS_Plan)") as AnnotationScale;

                // Call Command
                double txtHeight = 2.5;
                int precision = 2;

                CSAlignment.StationTextMarks(hclname, major, minor, txtHeight, precision, scale);
            }

        }

        /// <summary>
        /// Labels a given list of stations with blocks; this method is not a command. Text height
        /// and precision start from USERR1 and USERI4, a Settings loop lets the user change and
        /// store them, and CSAlignment.StationWithBlocks does the labelling. The document lock is
        /// disposed on every return path.
        /// </summary>
        static public void StationHcl(string osovina, List<double> statList)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // Prompt for needed data
            DocumentLock docLoc = doc.LockDocument();
            ObjectContextManager ocm = doc.Database.ObjectContextManager;

            ObjectContextCollection occ = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");

            // USERR1 holds the text height: a stored 0 falls back to 2.5, while a stored 1.8 is
            // used as is. The precision comes from USERI4.
            double? inpTxtHeight = double.Parse(Application.GetSystemVariable("USERR1").ToString());  // txtHeight
            int? inpPrecision = int.Parse(Application.GetSystemVariable("USERI4").ToString());        // precision

            double txtHeight = inpTxtHeight != 0 ? (double)inpTxtHeight : 2.5;
            int precision = inpPrecision != null ? (int)inpPrecision : 2;
            ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", txtHeight, precision);

            // This default stays in use only when the drawing has no annotation scale collection.
            AnnotationScale scale = new AnnotationScale();

            if (occ != null)
            {

                if (!occ.HasContext("1:1000 (CECS_Plan)"))
                {
                    scale = new AnnotationScale();
                    scale.Name = "1:1000 (CECS_Plan)";
                    scale.PaperUnits = 1;
                    scale.DrawingUnits = 1000;
                    occ.AddContext(scale);
                }
                else
                    scale = occ.GetContext("1:1000 (CECS_Plan)") as AnnotationScale;


            }
            // Choose additional options
            PromptKeywordOptions pkoOptionsKwords = new PromptKeywordOptions("\nChoose option");
            pkoOptionsKwords.Keywords.Add("Settings");
            pkoOptionsKwords.Keywords.Add("Label");
            // Pressing Enter accepts Label and goes straight to labelling.
            pkoOptionsKwords.Keywords.Default = "Label";

            PromptResult pkrOptions = doc.Editor.GetKeywords(pkoOptionsKwords);

            if (pkrOptions.Status != PromptStatus.OK)
            {
                docLoc.Dispose();
                return;
            }


            string option = pkrOptions.StringResult;

            // Each Settings round prompts with the current values as defaults and writes them back
            // to USERR1 and USERI4, so later calls start from them. The keyword prompt repeats
            // until Label is chosen, and cancelling any prompt releases the lock and returns.
            while (option == "Settings")
            {
                // Text height

                PromptDoubleOptions pdoTextHeightOpts = new PromptDoubleOptions("\nText height");
                pdoTextHeightOpts.DefaultValue = txtHeight;
                pdoTextHeightOpts.UseDefaultValue = true;
                PromptDoubleResult pdrResTh = doc.Editor.GetDouble(pdoTextHeightOpts);
                if (pdrResTh.Status != PromptStatus.OK)
                {
                    docLoc.Dispose();
                    return;
                }
                txtHeight = pdrResTh.Value;
                // Salving
                Application.SetSystemVariable("USERR1", txtHeight);

                // Precision

                PromptIntegerOptions pioPrecisionOpts = new PromptIntegerOptions("\nPrecision");
                pioPrecisionOpts.DefaultValue = precision;
                pioPrecisionOpts.UseDefaultValue = true;
                pioPrecisionOpts.AllowNegative = false;
                PromptIntegerResult pirPresR = doc.Editor.GetInteger(pioPrecisionOpts);
                if (pirPresR.Status != PromptStatus.OK)
                {
                    docLoc.Dispose();
                    return;
                }
                precision = pirPresR.Value;
                // Salving
                Application.SetSystemVariable("USERI4", precision);

                ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", txtHeight, precision);

                pkrOptions = doc.Editor.GetKeywords(pkoOptionsKwords);
                if (pkrOptions.Status != PromptStatus.OK)
                {
                    docLoc.Dispose();
                    return;
                }

                option = pkrOptions.StringResult;
            }


            // Call Command

            CSAlignment.StationWithBlocks(osovina, statList, txtHeight, precision, scale);

            docLoc.Dispose();
        }
    }
}
