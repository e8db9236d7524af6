/*
 * Adds AutoCAD commands for annotating and exchanging data in the active drawing. They place
 * numbered code markers as block inserts with attributes and tagged extended data, build a
 * coordinate Table from dialog input, edit one entity's extended data in a dialog, label picked
 * points with X/Y or X/Y/Z multileaders, and convert between grid coordinates and
 * latitude/longitude through AGROS. The marker, table and label commands lock the document, prompt
 * through the editor and write new entities to the current space inside transactions. The label
 * commands keep text height and precision between runs in the USERR1 and USERI4 system variables.
 * CopyWithGroups writes the selected entities and their groups to a fixed text file as an ENTITIES
 * section and a GROUPS section, and PasteWithGroups reads the entity records from that file and
 * rebuilds the entities in the current space.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;


namespace BellaVan
{
    /// <summary>
    /// Holds the command methods. Most of them are static; LATLONG, LATLONG2DKS and LICENSEINFO are
    /// instance methods, so AutoCAD creates an instance of this class to run them, and none of the
    /// methods use instance state.
    /// </summary>
    public class CmdUtility
    {
        /// <summary>
        /// Gathers a block scale, a code name and a starting number, then runs a placement loop.
        /// Each pick point plus an orientation point inserts CODEPTS1 or CODEPTS2 holding the name
        /// and the current number in its attributes and tagged with DUCKCODES extended data, and
        /// then the number is incremented. The loop runs until a point prompt returns neither a
        /// point nor the Undo keyword.
        /// </summary>
        [CommandMethod("CODES")]
        public static void PointCodes()
        {
            Document AcDoc = AcAp.DocumentManager.MdiActiveDocument;
            DocumentLock dLock = AcDoc.LockDocument();
            // No limits are set on this prompt, so whatever value is entered goes straight into
            // the uniform Scale3d of every marker placed in this run.
            PromptDoubleOptions pDO = new PromptDoubleOptions("\nCODE Block scale");
            PromptDoubleResult dR = AcDoc.Editor.GetDouble(pDO);
            if (dR.Status != PromptStatus.OK) { return; }
            double Scale = dR.Value;

            // The entered name is compared exactly, case included, with NAME attribute text in the
            // scan below, and it is written into the first attribute of every new marker.
            PromptStringOptions pSO = new PromptStringOptions("\nCode string name");
            PromptResult pR = AcDoc.Editor.GetString(pSO);
            if (pR.Status != PromptStatus.OK) { return; }
            string strName = pR.StringResult;

            // Holds the highest NUM found for this name. It stays 0 when no insert carries a NAME
            // equal to the entered string.
            int numStrt = 0;
            // Only inserts carrying DUCKCODES extended data are scanned. That is the application
            // name this command writes on every marker it places.
            PromptSelectionResult pSR = AcDoc.Editor.SelectAll(new SelectionFilter(new TypedValue[] {
                new TypedValue( 0, "INSERT" ), new TypedValue( 1001, "DUCKCODES" ) }));
            // SelectAll gives a null Value when nothing matches. numStrt then stays 0, and the
            // default starting number is 1.
            ObjectId[] ids = pSR.Value != null ? pSR.Value.GetObjectIds() : null;

            if (ids != null)
            {
                // A read-only scan: the transaction is disposed without Commit, and because
                // nothing was opened for write, nothing in the drawing changes.
                using (Transaction Trans = AcDoc.Database.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in ids)
                    {
                        BlockReference bRef = (BlockReference)Trans.GetObject(id, OpenMode.ForRead);
                        AttributeCollection aCol = bRef.AttributeCollection;
                        // Reset for each insert, so a NAME match in one insert never lets the NUM
                        // values of another insert count.
                        bool Found = false;
                        foreach (ObjectId attId in aCol)
                        {
                            AttributeReference attRef = (AttributeReference)Trans.GetObject(attId, OpenMode.ForRead);
                            // Attributes are read in collection order, and NUM counts only after a
                            // NAME attribute equal to the entered string has been seen earlier in
                            // the same block. NAME must therefore come before NUM for a marker to
                            // count.
                            if (attRef.Tag == "NAME" && ((DBText)attRef).TextString == strName)
                            {
                                Found = true;
                            }
                            if (Found && attRef.Tag == "NUM")
                            {
                                // Keeps the highest NUM among markers with this name. For NUM
                                // values 3, 7 and 5 the result is 7, so the prompt below offers 8.
                                // int.Parse throws if NUM text is not an integer.
                                if (int.Parse(((DBText)attRef).TextString) >= numStrt)
                                {
                                    numStrt = int.Parse(((DBText)attRef).TextString);
                                }
                            }
                        }
                    }
                }
            }

            // The user can accept the default or type any other integer; the loop then counts up
            // from the value given.
            PromptIntegerOptions pIO = new PromptIntegerOptions("\nStarting code number");
            // Starts the default one past the highest existing number for this code name.
            pIO.DefaultValue = numStrt + 1;
            pIO.UseDefaultValue = true;
            PromptIntegerResult pIR = AcDoc.Editor.GetInteger(pIO);
            if (pIR.Status != PromptStatus.OK) { return; }
            numStrt = pIR.Value;

            // Both marker definitions are looked up before picking starts, through
            // BellaVan.RegisterBlockDef, with the drawing's folder from DWGPREFIX passed along.
            // The left/right test below only switches between these two ids.
            ObjectId idBlkr = BellaVan.RegisterBlockDef("CODEPTS1", Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("DWGPREFIX").ToString());
            ObjectId idBlkl = BellaVan.RegisterBlockDef("CODEPTS2", Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("DWGPREFIX").ToString());

            // The application name must exist in the RegApp table before extended data using it is
            // assigned at the end of the transaction below.
            RalveTro.PlanCommand.AddRegAppTableRecord("DUCKCODES");
            // Every marker gets the same two-item extended data: the registered application name
            // and a fixed text string.
            TypedValue[] tv = new TypedValue[2] { new TypedValue(1001, "DUCKCODES"), new TypedValue(1000, "CODEPTS1/2") };

            // The first point prompt is issued before the loop, so the loop condition has a result
            // to test on entry.
            PromptPointOptions pPO = new PromptPointOptions("\nPick point (#" + numStrt.ToString() + ")");
            PromptPointResult pPR = AcDoc.Editor.GetPoint(pPO);

            // Acts as a stack for Undo. Each pick pushes one array, holding the insert's id
            // followed by its attribute ids, and Undo pops the last one.
            List<ObjectId[]> oids = new List<ObjectId[]>();
            // The Undo keyword is added after the first point prompt has already been issued, so
            // it is offered only from the second pick onward.
            pPO.Keywords.Add("Undo");
            pPO.AppendKeywordsToMessage = true;

            // Any other status, such as Cancel or Enter with no point, ends the loop and the
            // command.
            while (pPR.Status == PromptStatus.OK || pPR.Status == PromptStatus.Keyword)
            {
                if (pPR.Status == PromptStatus.Keyword)
                {
                    // Undo with nothing placed during this run ends the command.
                    if (oids.Count == 0) { return; }
                    using (Transaction Trans = AcDoc.Database.TransactionManager.StartTransaction())
                    {
                        // Each entry in oids holds the block reference and attribute ids from one
                        // pick. Erasing the last entry and stepping the counter back keeps the
                        // numbering continuous. If 8 and 9 were placed, Undo removes 9 and the
                        // prompt shows #9 again.
                        foreach (ObjectId id in oids.Last())
                        {
                            if (id.IsErased) continue; // the attributes go with their block reference
                            Entity ent = (Entity)Trans.GetObject(id, OpenMode.ForWrite);
                            ent.Erase();
                        }
                        oids.RemoveAt(oids.Count - 1);
                        Trans.Commit();
                    }
                    numStrt -= 1;
                    pPO.Message = "\nPick point (#" + numStrt.ToString() + ")";
                    pPR = AcDoc.Editor.GetPoint(pPO);
                    continue;
                }

                Point3d p1 = pPR.Value;
                // The true and false undo marks bracket the work of one pick. An AutoCAD UNDO then
                // removes one marker with its attributes in a single step.
                Autodesk.AutoCAD.Internal.Utils.SetUndoMark(true);

                // Only the X difference between this point and the pick point is used below. The
                // orientation point's Y and Z have no effect on the marker.
                PromptPointOptions pPO2 = new PromptPointOptions("\nOrientation point");
                pPO2.BasePoint = p1;
                pPO2.UseBasePoint = true;
                PromptPointResult pPR2 = AcDoc.Editor.GetPoint(pPO2);
                if (pPR2.Status != PromptStatus.OK)
                {
                    // Closes the undo group opened for this pick before leaving, so it is not left
                    // open.
                    Autodesk.AutoCAD.Internal.Utils.SetUndoMark(false);
                    return;
                }
                Point3d p2 = pPR2.Value;

                // Assigned in both branches below; the empty ObjectId is only an initial value.
                ObjectId idBlk = new ObjectId();
                // An orientation point to the right of the marker, or directly above or below it,
                // uses CODEPTS1; one to the left uses CODEPTS2. For example, p1.X = 10 and p2.X =
                // 9.5 gives CODEPTS2.
                if (p2.X - p1.X >= 0) { idBlk = idBlkr; }
                else { idBlk = idBlkl; }

                List<ObjectId> newIds = new List<ObjectId>();

                using (Transaction Trans = AcDoc.Database.TransactionManager.StartTransaction())
                {
                    // The marker goes into whichever space is current, model space or a layout.
                    BlockTableRecord btmr = (BlockTableRecord)Trans.GetObject(AcDoc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    BlockTableRecord btr = (BlockTableRecord)Trans.GetObject(idBlk, OpenMode.ForRead);
                    // The insert point is the picked point and no rotation is set, so the
                    // left/right look comes only from which of the two definitions is used.
                    BlockReference br = new BlockReference(p1, idBlk);
                    // A uniform scale on all three axes, taken from the first prompt.
                    br.ScaleFactors = new Scale3d(Scale);
                    btmr.AppendEntity(br);
                    Trans.AddNewlyCreatedDBObject(br, true);
                    newIds.Add(br.ObjectId);

                    // Inserting a BlockReference does not create its attribute references, so each
                    // attribute definition of the block is copied into the new insert here.
                    if (btr.HasAttributeDefinitions)
                    {
                        int Ct = 0;
                        foreach (ObjectId id in btr)
                        {
                            DBObject dbo = Trans.GetObject(id, OpenMode.ForRead);
                            // An exact type comparison: any other entities in the block definition
                            // are skipped and do not advance Ct.
                            if (dbo.GetType() == typeof(AttributeDefinition))
                            {
                                AttributeDefinition AD = (AttributeDefinition)dbo;
                                AttributeReference AR = new AttributeReference();
                                // Takes position, style and default text from the definition,
                                // placed through the insert's transform, so the attribute follows
                                // the insert's point and scale.
                                AR.SetAttributeFromBlock(AD, br.BlockTransform);
                                // The first attribute definition met in the block definition gets
                                // the code name, and every later one gets the number. Reordering
                                // the definitions in the block swaps what is written.
                                string strTxt = (Ct == 0) ? strName : numStrt.ToString();
                                AR.TextString = strTxt;
                                ObjectId attId = br.AttributeCollection.AppendAttribute(AR);
                                Trans.AddNewlyCreatedDBObject(AR, true);
                                newIds.Add(attId);
                                Ct++;
                            }
                        }
                    }

                    // Set after the attributes and before Commit. This tag is what the SelectAll
                    // filter at the top of the next run looks for.
                    br.XData = new ResultBuffer(tv);
                    Trans.Commit();
                }
                // Recorded only after Commit, so if the transaction above throws, Undo is never
                // left holding ids of objects that were never added.
                oids.Add(newIds.ToArray());
                Autodesk.AutoCAD.Internal.Utils.SetUndoMark(false);

                // Example: a start of 8 and two picks place markers 8 and 9, and the next prompt
                // shows #10.
                numStrt++;
                pPO.Message = "\nPick point (#" + numStrt.ToString() + ")";
                pPR = AcDoc.Editor.GetPoint(pPO);
            }
            dLock.Dispose();
        }

        /// <summary>
        /// Builds a coordinate table from the dialog's data. It has a title row, a header row and
        /// one data row per coordinate entry, with columns for number, X or Station, Y or Offset,
        /// and an optional Z. Station and offset are computed against an alignment picked in a
        /// second dialog.
        /// </summary>
        [CommandMethod("TABLECODES")]
        public static void TabulateCodes()
        {
            Document AcDoc = AcAp.DocumentManager.MdiActiveDocument;
            DocumentLock dLock = AcDoc.LockDocument();
            // The dialog supplies every setting used below: _tableStyle, _Name, _ucs, _z, _prec
            // and _coordData. _coordData is a list whose items pair a number (Item1) with an array
            // read at indices 0, 1 and 2 (Item2).
            TabulateCodesInput TC = new TabulateCodesInput();
            DialogResult dR = AcAp.ShowModalDialog(TC);
            if (dR != DialogResult.OK) { return; }

            PromptPointOptions pPO = new PromptPointOptions("\nPick starting point");
            PromptPointResult pPR = AcDoc.Editor.GetPoint(pPO);
            if (pPR.Status != PromptStatus.OK) { return; }
            Point3d pt1 = pPR.Value;

            // Created outside any transaction. It is only added to the database at the end, after
            // all of its rows and cells are filled.
            Table AcTb = new Table();

            // Gives the variable an initial value. It is replaced by each style read in the loop,
            // and it is reopened from AcTb.TableStyle further down anyway.
            TableStyle AcTbs = new TableStyle();
            bool Found = false;
            using (Transaction Trans = AcDoc.Database.TransactionManager.StartTransaction())
            {
                // The table style dictionary maps style names to TableStyle ids. It is only read
                // here, and the transaction ends without Commit.
                DBDictionary acTbsDict = (DBDictionary)Trans.GetObject(AcDoc.Database.TableStyleDictionaryId, OpenMode.ForRead);
                DbDictionaryEnumerator iter = acTbsDict.GetEnumerator();
                // Stops at the first table style whose name equals the one chosen in the dialog.
                // If none matches, the table falls back to the drawing's current table style.
                while (!Found && iter.MoveNext())
                {
                    AcTbs = (TableStyle)Trans.GetObject(iter.Current.Value, OpenMode.ForRead);
                    // Flipping Found from false to true both records the match and ends the while
                    // loop on its next test.
                    if (AcTbs.Name == TC._tableStyle) { Found = !Found; }
                }
            }
            if (Found) { AcTb.TableStyle = AcTbs.ObjectId; }
            else { AcTb.TableStyle = AcDoc.Database.Tablestyle; }

            string strNames = "";
            List<string[]> Hcl = new List<string[]>();

            // _ucs equal to 1 selects alignment mode. Any other value keeps plain X and Y columns
            // and skips the alignment dialog.
            if (TC._ucs == 1)
            {
                // Opened with "ELRILOR_Alignments" and false. Cancelling this dialog ends the
                // command before anything is built.
                SelectDesignItem sDI = new SelectDesignItem("ELRILOR_Alignments", false);
                sDI.Text = "Select alignment";
                dR = AcAp.ShowModalDialog(sDI);
                if (dR != DialogResult.OK) { return; }

                // The name picked in the dialog selects which alignment geometry is loaded for
                // station and offset.
                strNames = sDI.strResult;
                // The returned List<string[]> is passed unchanged to BellaVan.GetStationOffsetHcl
                // for every data row.
                Hcl = RalveTro.PlanCommand.GetHclFromXrecord(strNames);
            }

            using (Transaction Trans = AcDoc.Database.TransactionManager.StartTransaction())
            {
                // The picked point becomes the table's insertion point.
                AcTb.Position = pt1;
                // Reopens whichever style ended up on the table, the matched one or the drawing
                // default, so the text heights below come from the style actually used.
                AcTbs = (TableStyle)Trans.GetObject(AcTb.TableStyle, OpenMode.ForRead);

                // The heights are read per cell style name. Only the Title and Data heights drive
                // sizes; Ht2, the header height, is read but not used in any size.
                double Ht1 = AcTbs.TextHeight("Title");
                double Ht2 = AcTbs.TextHeight("Header");
                double Ht3 = AcTbs.TextHeight("Data");
                // Title row height is 2.5 times the title text height, and column width is 10
                // times it. A 3.5 title height gives rows of 8.75 and columns of 35. Data rows are
                // sized the same way from the data text height.
                double rHt = Ht1 * 2.5;
                double cWidth = 10 * Ht1;

                // Applies to the rows and columns that exist at this point. Rows and columns
                // inserted later get their sizes from the rHt and cWidth values passed to
                // InsertRows and InsertColumns.
                AcTb.SetRowHeight(rHt);
                AcTb.SetColumnWidth(cWidth);
                Cell cl;

                cl = AcTb.Cells[0, 0];
                cl.Style = "Title";
                cl.Alignment = CellAlignment.MiddleCenter;
                cl.Value = TC._Name;

                // Data sizing follows the same factors: a data text height of 2.5 gives rows of
                // 6.25 and columns of 25.
                rHt = Ht3 * 2.5;
                cWidth = 10 * Ht3;
                // A Z column is added only when the dialog asks for elevations. The header and
                // data loops below check the same flag before touching column 3.
                if (TC._z == 1)
                {
                    // Three columns are inserted before the existing one when Z is wanted, and two
                    // otherwise. The cells written below use indices 0 to 3, or 0 to 2.
                    AcTb.InsertColumns(0, cWidth, 3);
                }
                else
                {
                    AcTb.InsertColumns(0, cWidth, 2);
                }
                // The header row is appended after the title row, and Rows.Count - 1 then
                // addresses it.
                AcTb.InsertRows(AcTb.Rows.Count, rHt, 1);

                cl = AcTb.Cells[AcTb.Rows.Count - 1, 0];
                cl.Style = "Header";
                cl.Value = "No. #";

                cl = AcTb.Cells[AcTb.Rows.Count - 1, 1];
                cl.Style = "Header";
                cl.Value = (TC._ucs == 1) ? "Station" : "X";

                cl = AcTb.Cells[AcTb.Rows.Count - 1, 2];
                cl.Style = "Header";
                cl.Value = (TC._ucs == 1) ? "Offset" : "Y";
                if (TC._z == 1)
                {
                    cl = AcTb.Cells[AcTb.Rows.Count - 1, 3];
                    cl.Style = "Header";
                    cl.Value = "Z";
                }

                // One table row per _coordData entry, in list order. An empty list leaves only the
                // title and header rows.
                for (int i = 0; i < TC._coordData.Count; i++)
                {
                    // Each entry appends a row at the bottom, so Rows.Count - 1 in the cell
                    // lookups below always points at the row just added.
                    AcTb.InsertRows(AcTb.Rows.Count, rHt, 1);
                    double stat = 0;
                    double offs = 0;
                    // Station and offset are computed against the chosen alignment only in
                    // alignment mode. Otherwise both stay 0 and the raw X and Y are written.
                    if (TC._ucs == 1)
                    {
                        // The entry's three coordinates form the point, and station and offset
                        // come back through the out parameters.
                        BellaVan.GetStationOffsetHcl(Hcl, new Point3d(TC._coordData[i].Item2[0], TC._coordData[i].Item2[1], TC._coordData[i].Item2[2]), out stat, out offs);
                    }

                    cl = AcTb.Cells[AcTb.Rows.Count - 1, 0];
                    cl.Style = "Data";
                    // Item1 is written with its default ToString, with no precision applied.
                    cl.Value = TC._coordData[i].Item1.ToString();

                    cl = AcTb.Cells[AcTb.Rows.Count - 1, 1];
                    cl.Style = "Data";
                    // _prec becomes the fixed-point digit count. With _prec = 3, 12.34567 is
                    // written as "12.346". In alignment mode the station text comes from
                    // CsUtil.realtostat instead.
                    cl.Value = (TC._ucs != 1) ? string.Format("{0:F" + TC._prec + "}", TC._coordData[i].Item2[0]) : CsUtil.realtostat(stat, TC._prec);

                    cl = AcTb.Cells[AcTb.Rows.Count - 1, 2];
                    cl.Style = "Data";
                    // Offset uses the same fixed-point format as X and Y; only the station gets
                    // the special realtostat formatting.
                    cl.Value = (TC._ucs != 1) ? string.Format("{0:F" + TC._prec + "}", TC._coordData[i].Item2[1]) : string.Format("{0:F" + TC._prec + "}", offs);

                    if (TC._z == 1)
                    {
                        cl = AcTb.Cells[AcTb.Rows.Count - 1, 3];
                        cl.Style = "Data";
                        // Z is always the raw coordinate, in both plain and alignment mode.
                        cl.Value = string.Format("{0:F" + TC._prec + "}", TC._coordData[i].Item2[2]);
                    }
                }

                // The finished table is appended to the current space and committed together with
                // all of its cell contents.
                BlockTableRecord AcBlkTblRec = (BlockTableRecord)Trans.GetObject(AcDoc.Database.CurrentSpaceId, OpenMode.ForWrite);
                AcBlkTblRec.AppendEntity(AcTb);
                Trans.AddNewlyCreatedDBObject(AcTb, true);
                Trans.Commit();
            }
            dLock.Dispose();
        }

        /// <summary>
        /// Opens one entity's extended data in XDataEditor and, when the dialog returns OK, writes
        /// the edited set back, replacing everything the entity had.
        /// </summary>
        [CommandMethod("EDITXDATA")]
        public static void EditXData()
        {
            Document AcDoc = AcAp.DocumentManager.MdiActiveDocument;
            PromptEntityOptions pEO = new PromptEntityOptions("\nPick entity with XData");
            PromptEntityResult pER = AcDoc.Editor.GetEntity(pEO);
            if (pER.Status != PromptStatus.OK) { return; }
            ObjectId id = pER.ObjectId;

            ResultBuffer rb;
            // Read-only access; the early return on missing extended data leaves the transaction
            // uncommitted, which changes nothing.
            using (Transaction Trans = AcDoc.Database.TransactionManager.StartTransaction())
            {
                Entity ent = (Entity)Trans.GetObject(id, OpenMode.ForRead);
                rb = ent.XData;
                if (rb == null)
                {
                    AcDoc.Editor.WriteMessage("\nNo extended entity data found! Exiting...\n");
                    return;
                }
            }

            // The values are copied to an array before the buffer is disposed, and the editor
            // dialog works on that copy.
            TypedValue[] tv = rb.AsArray();
            rb.Dispose();

            // The editor receives the flat TypedValue array. After OK, its _xList holds the values
            // grouped by application name, which the rebuild below relies on.
            XDataEditor XDE = new XDataEditor(tv);
            DialogResult dR = AcAp.ShowModalDialog(XDE);
            // Cancelling the dialog leaves the entity's extended data unchanged.
            if (dR != DialogResult.OK) { return; };

            // Any failure while writing back is caught and reported on the command line instead of
            // ending the command with an exception.
            try
            {
                using (Transaction Trans = AcDoc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord AcBlkTblRec = (BlockTableRecord)Trans.GetObject(AcDoc.Database.CurrentSpaceId, OpenMode.ForRead);
                    Entity ent = (Entity)Trans.GetObject(id, OpenMode.ForWrite);
                    // The extended data is rebuilt from the editor's list. Each key becomes a 1001
                    // application-name entry, followed by that key's values, in the list's order.
                    // The new buffer replaces all extended data on the entity.
                    ent.XData = new ResultBuffer(XDE._xList.SelectMany(pair => new[] { new TypedValue(1001, pair.Key) }.Concat(pair.Value)).ToArray());
                    Trans.Commit();
                }
            }
            catch (System.Exception ex)
            {
                // Writes the message, the inner exception (if any) and the source on one line.
                AcDoc.Editor.WriteMessage(ex.Message + "\n" + ex.InnerException + " from " + ex.Source);
            }
        }

        /// <summary>
        /// Labels picked points with a multileader showing X and Y, in a loop. Before the first
        /// point, a Settings keyword lets the user change text height and precision; both are saved
        /// in USERR1 and USERI4 and reused on the next run.
        /// </summary>
        [CommandMethod("XY")]
        public static void XYCoordinates()
        {
            Document AcDoc = AcAp.DocumentManager.MdiActiveDocument;
            Editor AcEd = AcDoc.Editor;
            // USERR1 and USERI4 hold the label text height and precision between runs. A stored
            // height of 0 is treated as unset and replaced by 2.5.
            double TxtH = double.Parse(AcAp.GetSystemVariable("USERR1").ToString());
            int Prec = int.Parse(AcAp.GetSystemVariable("USERI4").ToString());
            double txtH = (TxtH != 0.0) ? TxtH : 2.5;
            int prec = Prec;

            DocumentLock dLock = AcDoc.LockDocument();

            // Registered before any label carries it in extended data, because assigning extended
            // data needs the name in the RegApp table.
            string regappName = "ELRILOR_Coordinates";
            RalveTro.PlanCommand.AddRegAppTableRecord(regappName);

            // The precision is recorded in each label's extended data under the coordinates
            // application name.
            TypedValue[] tv = new TypedValue[2] { new TypedValue(1001, regappName), new TypedValue(1000, prec) };

            // Shows the settings that will be used before the first prompt, with the height fixed
            // to two decimals.
            AcEd.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", txtH, prec);
            PromptPointOptions PPO = new PromptPointOptions("\nPick point");
            PPO.Keywords.Add("Settings");
            PPO.AppendKeywordsToMessage = true;
            // AllowNone lets a bare Enter return PromptStatus.None, which the labelling loop below
            // treats as the end of the command.
            PPO.AllowNone = true;
            PromptPointResult PPR = AcEd.GetPoint(PPO);

            // Each time Settings is chosen, the user is asked for height and precision, both are
            // written back to the system variables, and the point prompt repeats. Cancelling
            // either question ends the command.
            while (PPR.Status == PromptStatus.Keyword)
            {
                PromptDoubleOptions PDO = new PromptDoubleOptions("\nText height");
                PDO.DefaultValue = txtH;
                // Pressing Enter keeps the current height, because the default is set to it.
                PDO.UseDefaultValue = true;
                PromptDoubleResult PDR = AcDoc.Editor.GetDouble(PDO);
                if (PDR.Status != PromptStatus.OK) { return; }
                txtH = PDR.Value;
                AcAp.SetSystemVariable("USERR1", txtH);

                PromptIntegerOptions PIO = new PromptIntegerOptions("\nPrecision");
                PIO.DefaultValue = prec;
                PIO.UseDefaultValue = true;
                // Precision feeds a numeric format string, so negative values are refused here.
                PIO.AllowNegative = false;
                PromptIntegerResult PIR = AcDoc.Editor.GetInteger(PIO);
                if (PIR.Status != PromptStatus.OK) { return; }
                prec = PIR.Value;
                AcAp.SetSystemVariable("USERI4", prec);

                AcEd.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", txtH, prec);
                PPR = AcEd.GetPoint(PPO);
            }

            tv[1] = new TypedValue(1000, prec); // the precision the labels are written with
            // The Settings keyword is removed once labelling starts, so later prompts accept only
            // a point, Enter or Cancel.
            PPO.Keywords.Clear();
            PPO.AppendKeywordsToMessage = true;
            // Pressing Enter on the point prompt (allowed by AllowNone) or cancelling ends
            // labelling.
            while (PPR.Status != PromptStatus.Cancel && PPR.Status != PromptStatus.None)
            {
                // The point is used as GetPoint returns it: it becomes the leader's first vertex
                // and supplies the X and Y values written in the label.
                Point3d PPt = PPR.Value;

                try
                {
                    PromptPointOptions pPPO = new PromptPointOptions("\nPick label location");
                    pPPO.BasePoint = PPt;
                    pPPO.UseBasePoint = true;
                    pPPO.UseDashedLine = true;
                    PromptPointResult pPPR = AcEd.GetPoint(pPPO);
                    // Cancelling the label location drops that point only and goes back to the
                    // point prompt.
                    if (pPPR.Status != PromptStatus.OK)
                    {
                        PPR = AcEd.GetPoint(PPO);
                        continue;
                    }
                    // The label point takes the picked point's elevation, so the leader stays in
                    // one horizontal plane.
                    Point3d PPt2 = new Point3d(pPPR.Value.X, pPPR.Value.Y, PPt.Z);

                    // An open-close transaction per label, so each label is committed on its own
                    // and an exception on one does not undo earlier labels.
                    using (Transaction Trans = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartOpenCloseTransaction())
                    {
                        BlockTableRecord ms = (BlockTableRecord)Trans.GetObject(AcDoc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        MLeader L = new MLeader();
                        // Arrow size follows text height: 2.5 gives 1.5.
                        L.ArrowSize = 0.6 * txtH;
                        // The leader line is created at the label point and the picked point is
                        // inserted before it as the first vertex, so the arrow ends at the picked
                        // point.
                        int idx = L.AddLeaderLine(PPt2);
                        L.AddFirstVertex(idx, PPt);
                        L.ContentType = ContentType.MTextContent;
                        // The plane z − Z = 0, written with coefficients (0, 0, 1, −Z), is the
                        // horizontal plane at the point's elevation. For Z = 120 that is (0, 0, 1,
                        // −120).
                        L.SetPlane(new Plane(0, 0, 1, -1 * PPt.Z));
                        L.EnableDogleg = true;
                        L.EnableLanding = true;
                        MText MT = new MText();
                        // The N format adds group separators for the current culture. With prec =
                        // 2, 4567890.123 becomes "4,567,890.12" under a culture using commas.
                        MT.Contents = string.Format("X:{0:N" + prec + "}", PPt.X) + string.Format("\nY:{0:N" + prec + "}", PPt.Y);

                        // The label text uses the same height whose 0.6 factor sets the arrow size
                        // above.
                        MT.TextHeight = txtH;
                        L.MText = MT;

                        // Each label records the precision it was written with, under the
                        // coordinates application name.
                        L.XData = new ResultBuffer(tv);

                        ms.AppendEntity(L);
                        Trans.AddNewlyCreatedDBObject(L, true);
                        Trans.Commit();
                    }
                }
                catch (System.Exception ex)
                {
                    // A failure on one label is shown, and the loop still moves on to the next
                    // point prompt.
                    MessageBox.Show(ex.Message);
                }
                PPR = AcEd.GetPoint(PPO);
            }
            dLock.Dispose();
        }

        /// <summary>
        /// Same flow as XY, with the same settings variables and extended data; the label gains a
        /// third line with the elevation.
        /// </summary>
        [CommandMethod("XYZ")]
        public static void XYZCoordinates()
        {
            Document AcDoc = AcAp.DocumentManager.MdiActiveDocument;
            Editor AcEd = AcDoc.Editor;
            // Reads the shared settings; a height set in XY is used here too, because both
            // commands read and write USERR1 and USERI4.
            double TxtH = double.Parse(AcAp.GetSystemVariable("USERR1").ToString());
            int Prec = int.Parse(AcAp.GetSystemVariable("USERI4").ToString());
            // Same settings rule as XY: a stored height of 0 falls back to 2.5.
            double txtH = (TxtH != 0.0) ? TxtH : 2.5;
            int prec = Prec;

            DocumentLock dLock = AcDoc.LockDocument();

            // Same application name as XY, so labels from both commands carry identical extended
            // data tags.
            string regappName = "ELRILOR_Coordinates";
            RalveTro.PlanCommand.AddRegAppTableRecord(regappName);

            TypedValue[] tv = new TypedValue[2] { new TypedValue(1001, regappName), new TypedValue(1000, prec) };

            AcEd.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", txtH, prec);
            PromptPointOptions PPO = new PromptPointOptions("\nPick point");
            // Choosing Settings repeats the height and precision prompts until a point, Enter or
            // Cancel is given, as in XY.
            PPO.Keywords.Add("Settings");
            PPO.AppendKeywordsToMessage = true;
            PPO.AllowNone = true;
            PromptPointResult PPR = AcEd.GetPoint(PPO);

            while (PPR.Status == PromptStatus.Keyword)
            {
                PromptDoubleOptions PDO = new PromptDoubleOptions("\nText height");
                PDO.DefaultValue = txtH;
                PDO.UseDefaultValue = true;
                PromptDoubleResult PDR = AcDoc.Editor.GetDouble(PDO);
                if (PDR.Status != PromptStatus.OK) { return; }
                txtH = PDR.Value;
                AcAp.SetSystemVariable("USERR1", txtH);

                PromptIntegerOptions PIO = new PromptIntegerOptions("\nPrecision");
                PIO.DefaultValue = prec;
                PIO.UseDefaultValue = true;
                PIO.AllowNegative = false;
                PromptIntegerResult PIR = AcDoc.Editor.GetInteger(PIO);
                if (PIR.Status != PromptStatus.OK) { return; }
                prec = PIR.Value;
                AcAp.SetSystemVariable("USERI4", prec);

                AcEd.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", txtH, prec);
                PPR = AcEd.GetPoint(PPO);
            }

            // Keeps the last precision chosen in Settings, which may differ from the value stored
            // in tv when the array was built.
            tv[1] = new TypedValue(1000, prec); // the precision the labels are written with
            PPO.Keywords.Clear();
            PPO.AppendKeywordsToMessage = true;
            // Ends on Cancel or on Enter with no point; any other status goes on to the label
            // prompt.
            while (PPR.Status != PromptStatus.Cancel && PPR.Status != PromptStatus.None)
            {
                Point3d PPt = PPR.Value;

                try
                {
                    // Rubber-band prompt from the picked point with a dashed line to the cursor;
                    // cancelling it returns to the point prompt.
                    PromptPointOptions pPPO = new PromptPointOptions("\nPick label location");
                    pPPO.BasePoint = PPt;
                    pPPO.UseBasePoint = true;
                    pPPO.UseDashedLine = true;
                    PromptPointResult pPPR = AcEd.GetPoint(pPPO);
                    if (pPPR.Status != PromptStatus.OK)
                    {
                        PPR = AcEd.GetPoint(PPO);
                        continue;
                    }
                    // The label point takes the picked point's elevation, so the multileader lies
                    // in one horizontal plane.
                    Point3d PPt2 = new Point3d(pPPR.Value.X, pPPR.Value.Y, PPt.Z);

                    using (Transaction Trans = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartOpenCloseTransaction())
                    {
                        BlockTableRecord ms = (BlockTableRecord)Trans.GetObject(AcDoc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        // Arrow size follows text height with the same 0.6 factor as XY.
                        MLeader L = new MLeader();
                        L.ArrowSize = 0.6 * txtH;
                        int idx = L.AddLeaderLine(PPt2);
                        L.AddFirstVertex(idx, PPt);
                        L.ContentType = ContentType.MTextContent;
                        // The leader plane is set at the picked point's elevation, as in XY.
                        L.SetPlane(new Plane(0, 0, 1, -1 * PPt.Z));
                        L.EnableDogleg = true;
                        L.EnableLanding = true;
                        MText MT = new MText();
                        // Same as XY, with a third line for the elevation in the same format.
                        MT.Contents = string.Format("X:{0:N" + prec + "}", PPt.X) + string.Format("\nY:{0:N" + prec + "}", PPt.Y) + string.Format("\nZ:{0:N" + prec + "}", PPt.Z);

                        MT.TextHeight = txtH;
                        L.MText = MT;

                        L.XData = new ResultBuffer(tv);

                        ms.AppendEntity(L);
                        Trans.AddNewlyCreatedDBObject(L, true);
                        Trans.Commit();
                    }
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                PPR = AcEd.GetPoint(PPO);
            }
            dLock.Dispose();
        }

        /// <summary>
        /// Opens the map view form with Show, so the form is modeless and the command returns while
        /// it stays open.
        /// </summary>
        [CommandMethod("GOOGLEMAPSVIEW", CommandFlags.Redraw)]
        public static void GoogleMapsView()
        {
            // The map view opens only when the licence check passes.
            if (!LicenseManager.Instance.TestValid()) { return; }
            GoogleMapView GMV = new GoogleMapView();
            GMV.Show();
        }

        /// <summary>
        /// Converts one picked point with AGROS.Invert and prints latitude and longitude to eight
        /// decimals, with the current culture's group separators from the N format.
        /// </summary>
        [CommandMethod("LATLONG")]
        public void GetLatitudeLongitudeFromDKS()
        {
            Document AcDoc = AcAp.DocumentManager.MdiActiveDocument;
            PromptPointOptions PPO = new PromptPointOptions("\nTačka u državnom koordinatnom sistemu");
            PromptPointResult PPR = AcDoc.Editor.GetPoint(PPO);

            if (PPR.Status != PromptStatus.OK) { return; }
            Point3d PPt = PPR.Value;

            // The picked point is treated as national grid X and Y, and its elevation is ignored.
            // The result gives latitude at index 0 and longitude at index 1.
            double[] llarr = AGROS.Invert(new double[3] { PPt.X, PPt.Y, 0 });
            // Only indices 0 and 1 of the result are printed.
            AcDoc.Editor.WriteMessage(string.Format("\nLatitude,Longitude: {0:N8},{1:N8}\n", llarr[0], llarr[1]));
        }

        /// <summary>
        /// Converts one picked point read as latitude and longitude into grid X and Y with
        /// AGROS.Konvert, and reports it twice.
        /// </summary>
        [CommandMethod("LATLONG2DKS")]
        public void GetDKSFromLatitudeLongitude()
        {

            Document AcDoc = AcAp.DocumentManager.MdiActiveDocument;
            PromptPointOptions PPO = new PromptPointOptions("\nTačka u LAT,LONG formatu");
            PromptPointResult PPR = AcDoc.Editor.GetPoint(PPO);

            if (PPR.Status != PromptStatus.OK) { return; }
            Point3d PPt = PPR.Value;
            // The picked X is used as latitude and Y as longitude, in the same order as LATLONG
            // prints them.
            double[] llarr = AGROS.Konvert(new double[3] { PPt.X, PPt.Y, 0 });
            // F3 prints plain digits; the N3 format in the dialog below adds group separators.
            AcDoc.Editor.WriteMessage(string.Format("\nX,Y: {0:F3},{1:F3}\n", llarr[0], llarr[1]));
            // The result is also shown in a dialog, in addition to the command-line message.
            AcAp.ShowAlertDialog(string.Format("\nX,Y: {0:N3}, {1:N3}\n", llarr[0], llarr[1]));
        }

        /// <summary>
        /// Passes entirely to the LicenseManager singleton; what GetLicenseInfo shows or returns is
        /// decided there.
        /// </summary>
        [CommandMethod("LICENSEINFO")]
        public void FuncCommand_1()
        {
            Document AcDoc = AcAp.DocumentManager.MdiActiveDocument;
            LicenseManager authManager = LicenseManager.Instance;
            authManager.GetLicenseInfo();
        }

        /// <summary>
        /// Writes the pickfirst selection, or a newly prompted one, to the transfer file. The
        /// ENTITIES section has one record per entity, and the GROUPS section has one record per
        /// group that holds any selected entity.
        /// </summary>
        public void CopyWithGroups()
        {
            Document AcDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            // Value is null when nothing was preselected, and that null sends the code to the
            // selection prompt.
            SelectionSet selSet = AcDoc.Editor.SelectImplied().Value;

            if (selSet == null)
            {
                AcDoc.Editor.WriteMessage("\nSelect entities to copy...");
                PromptSelectionOptions pSO = new PromptSelectionOptions();
                PromptSelectionResult pSR = AcDoc.Editor.GetSelection(pSO);
                if (pSR.Status != PromptStatus.OK) { return; }

                selSet = pSR.Value;
                if (selSet.Count == 0) { return; }
            }

            List<Entity> Entities = new List<Entity>();
            List<Group> Groups = new List<Group>();

            // Collects the selected entities and, through GetGroupForObjectId, the groups they
            // belong to. An entity outside any group adds nothing to Groups.
            using (Transaction Trans = AcDoc.Database.TransactionManager.StartOpenCloseTransaction())
            {
                BlockTableRecord AcBlkTblRec = (BlockTableRecord)Trans.GetObject(AcDoc.Database.CurrentSpaceId, OpenMode.ForRead);

                foreach (ObjectId id in selSet.GetObjectIds())
                {
                    Entity ent = (Entity)Trans.GetObject(id, OpenMode.ForRead);
                    Entities.Add(ent);

                    Group gRp = RalveTro.PlanCommand.GetGroupForObjectId(id);
                    if (gRp != null)
                    {
                        // Contains keeps each Group object from being listed twice when several
                        // selected members return it.
                        if (!Groups.Contains(gRp)) { Groups.Add(gRp); }
                    }
                }
                Trans.Commit();
            }
            AcDoc.Editor.WriteMessage("\n{0} entites, and {1} groups prepared!", Entities.Count, Groups.Count);

            // The transfer file has a fixed location and is overwritten on every copy.
            StreamWriter SW = new StreamWriter("C:\\CS_CopyPaste.cst", false);

            SW.WriteLine("ENTITIES");
            foreach (Entity ent in Entities)
            {
                // The last segment of the type name, for example "Line", is the key the switch
                // below and the paste reader both match on.
                string EntTyp = ent.GetType().ToString().Split('.').Last();
                string EntLayer = ent.Layer;
                int EntColor = ent.ColorIndex;
                ResultBuffer RB = ent.XData;

                // Each record starts with a header of handle, type, layer and color index. It is
                // followed by type-specific lines, an optional "XData" block of code,value lines,
                // and a blank line that ends the record.
                SW.WriteLine(ent.Handle.ToString() + "," + EntTyp + "," + EntLayer + "," + EntColor.ToString());

                // Types not listed here write only the header line, plus any extended data, and
                // the paste skips them.
                switch (EntTyp)
                {
                    case "Line":
                        Line Ln = (Line)ent;
                        // Start point, then end point, each on its own line as X,Y,Z, in the order
                        // the paste reads them.
                        SW.WriteLine(Ln.StartPoint.X.ToString() + "," + Ln.StartPoint.Y.ToString() + "," + Ln.StartPoint.Z.ToString());
                        SW.WriteLine(Ln.EndPoint.X.ToString() + "," + Ln.EndPoint.Y.ToString() + "," + Ln.EndPoint.Z.ToString());
                        break;
                    case "Arc":
                        Arc A = (Arc)ent;
                        SW.WriteLine(A.Center.X.ToString() + "," + A.Center.Y.ToString() + "," + A.Center.Z.ToString());
                        // Radius, then start and end angles as the Arc stores them, in radians.
                        SW.WriteLine(A.Radius.ToString() + "," + A.StartAngle.ToString() + "," + A.EndAngle.ToString());
                        break;
                    case "Circle":
                        Circle C = (Circle)ent;
                        SW.WriteLine(C.Center.X.ToString() + "," + C.Center.Y.ToString() + "," + C.Center.Z.ToString());
                        // Circle writes only the center and radius. The circle is rebuilt with a
                        // Z-axis normal on paste.
                        SW.WriteLine(C.Radius);
                        break;
                    case "DBText":
                        DBText T = (DBText)ent;
                        SW.WriteLine(T.Position.X.ToString() + "," + T.Position.Y.ToString() + "," + T.Position.Z.ToString());
                        // Rotation, height, width factor and oblique angle on one line, in the
                        // order the paste reads them.
                        SW.WriteLine(T.Rotation.ToString() + "," + T.Height.ToString() + "," + T.WidthFactor.ToString() + "," + T.Oblique.ToString());
                        // Style name first, then the text, both on one line; the paste looks the
                        // style up by this name.
                        SW.WriteLine(T.TextStyleName + "," + T.TextString);
                        break;
                    case "DBPoint":
                        DBPoint P = (DBPoint)ent;
                        SW.WriteLine(P.Position.X.ToString() + "," + P.Position.Y.ToString() + "," + P.Position.Z.ToString());
                        break;
                    case "Polyline":
                        Polyline Pl = (Polyline)ent;
                        for (int i = 0; i < Pl.NumberOfVertices; i++)
                        {
                            Point2d v = Pl.GetPoint2dAt(i);
                            // One vertex per line as X,Y; no Z, bulge or per-vertex width is
                            // written.
                            SW.WriteLine(v.X.ToString() + "," + v.Y.ToString());
                        }
                        // The closed flag and constant width follow the vertex lines, and the
                        // reader looks for this line to stop reading vertices.
                        SW.WriteLine(Pl.Closed + "," + Pl.ConstantWidth);
                        break;
                    case "BlockReference":
                        BlockReference BR = (BlockReference)ent;
                        // The block name goes on its own line so the paste can look up the
                        // definition by name.
                        SW.WriteLine(BR.Name);
                        SW.WriteLine(BR.Position.X.ToString() + "," + BR.Position.Y.ToString() + "," + BR.Position.Z.ToString());
                        // Rotation in radians, then the X, Y and Z scale factors.
                        SW.WriteLine(BR.Rotation.ToString() + "," + BR.ScaleFactors.X.ToString() + "," + BR.ScaleFactors.Y.ToString() + "," + BR.ScaleFactors.Z.ToString());
                        using (Transaction Trans = AcDoc.Database.TransactionManager.StartTransaction())
                        {
                            BlockTableRecord AcBlkTblRec = (BlockTableRecord)Trans.GetObject(AcDoc.Database.CurrentSpaceId, OpenMode.ForRead);
                            for (int i = 0; i < BR.AttributeCollection.Count; i++)
                            {
                                ObjectId Aid = BR.AttributeCollection[i];
                                AttributeReference AR = (AttributeReference)Trans.GetObject(Aid, OpenMode.ForRead);
                                // Attribute values are written comma-separated, with a trailing
                                // comma, in collection order. A comma inside a value would shift
                                // the fields on paste.
                                SW.Write(AR.TextString + ",");
                            }
                        }
                        SW.WriteLine();
                        break;
                    default:
                        break;
                }
                // Written only when the entity has extended data; otherwise the blank line below
                // ends the record right after the geometry.
                if (RB != null)
                {
                    SW.WriteLine("XData");
                    TypedValue[] TVs = RB.AsArray();
                    foreach (TypedValue TV in TVs)
                    {
                        // Values are written as text. Their type code is kept, but the original
                        // value type is not.
                        SW.WriteLine(TV.TypeCode.ToString() + "," + TV.Value.ToString());
                    }
                }
                SW.WriteLine();
            }

            SW.WriteLine();
            // The extra blank line above and this marker separate the entity records from the
            // group records.
            SW.WriteLine("GROUPS");
            foreach (Group gRp in Groups)
            {
                using (Transaction Trans = AcDoc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord AcBlkTblRec = (BlockTableRecord)Trans.GetObject(AcDoc.Database.CurrentSpaceId, OpenMode.ForRead);
                    // The group's Description, followed by a comma, is the first line of each
                    // group record.
                    SW.WriteLine(gRp.Description + ",");
                    string GroupName = gRp.Description;
                    ResultBuffer RB = gRp.XData;
                    // Each member handle is followed by a comma on one line, in the order
                    // GetAllEntityIds returns them.
                    for (int i = 0; i < gRp.NumEntities; i++)
                    {
                        // Members are listed by handle so they can be matched to the handles
                        // written in the entity section.
                        ObjectId id = gRp.GetAllEntityIds()[i];
                        Entity ent = (Entity)Trans.GetObject(id, OpenMode.ForRead);
                        SW.Write(ent.Handle.ToString() + ",");
                    }
                    // Ends the handle line. Extended data, when present, follows in the same
                    // code,value form as for entities.
                    SW.WriteLine();
                    if (RB != null)
                    {
                        SW.WriteLine("XData");
                        TypedValue[] TVs = RB.AsArray();
                        foreach (TypedValue TV in TVs)
                        {
                            SW.WriteLine(TV.TypeCode.ToString() + "," + TV.Value.ToString());
                        }
                    }
                    Trans.Commit();
                }
                SW.WriteLine();
            }
            // A final blank line, after which the writer is closed, flushing the file to disk.
            SW.WriteLine();
            SW.Close();
        }

        /// <summary>
        /// Reads the transfer file line by line and rebuilds each recognised entity record inside
        /// one transaction, then appends all rebuilt entities to the current space and commits. Any
        /// exception, such as a missing file or an unparsable number, is reported on the command
        /// line; because Commit is then never reached, the transaction adds nothing.
        /// </summary>
        public void PasteWithGroups()
        {
            Document AcDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            List<string> tNames = new List<string>();

            try
            {
                // Opens the same fixed path that CopyWithGroups writes.
                StreamReader SR = new StreamReader("C:\\CS_CopyPaste.cst");
                Dictionary<string, Entity> AcEnts = new Dictionary<string, Entity>();
                string lineF = SR.ReadLine();
                bool isGroup = false;
                // Everything below runs in this one transaction, so the entities are either all
                // appended with the final Commit or none are.
                using (Transaction Trans = AcDoc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord AcBlkTblRec = (BlockTableRecord)Trans.GetObject(AcDoc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    // Runs until ReadLine returns null at the end of the file.
                    while (lineF != null)
                    {
                        // Dispatches on the whole line: the two section markers and blank lines
                        // are consumed here, and anything else is handled as a record header.
                        switch (lineF)
                        {
                            case "ENTITIES":
                                lineF = SR.ReadLine();
                                break;
                            case "":
                                lineF = SR.ReadLine();
                                break;
                            case "GROUPS":
                                // Marks that the group section has been reached; the lines after
                                // it go through the same header handling below.
                                isGroup = true;
                                lineF = SR.ReadLine();
                                break;
                            default:
                                // Any line that is not a section marker or blank is treated as a
                                // record header. Field 1 holds the type name written by the copy.
                                string[] fParts = lineF.Split(',');
                                // Field 0 is the source handle, field 2 the layer and field 3 the
                                // color index, as written by the copy.
                                switch (fParts[1])
                                {
                                    case "Line":
                                        string hndl0 = fParts[0];
                                        string layr0 = fParts[2];
                                        string color0 = fParts[3];
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        // Parsed with the current culture, as the copy wrote it
                                        // with ToString.
                                        Point3d p3d0 = new Point3d(double.Parse(fParts[0]), double.Parse(fParts[1]), double.Parse(fParts[2]));
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        Point3d p3d1 = new Point3d(double.Parse(fParts[0]), double.Parse(fParts[1]), double.Parse(fParts[2]));
                                        Line Ln = new Line(p3d0, p3d1);
                                        Ln.Layer = layr0;
                                        // Restores the color index; the layer is set by name and
                                        // must already exist in this drawing for the assignment to
                                        // succeed.
                                        Ln.ColorIndex = int.Parse(color0);
                                        lineF = SR.ReadLine();
                                        // After the geometry, a blank line ends the record, or
                                        // "XData" starts a run of code,value lines that ends at a
                                        // blank line.
                                        if (lineF != "")
                                        {
                                            if (lineF == "XData")
                                            {
                                                List<TypedValue> TVs = new List<TypedValue>();
                                                lineF = SR.ReadLine();
                                                while (lineF != "")
                                                {
                                                    fParts = lineF.Split(',');
                                                    // Every value is restored as a string, whatever its
                                                    // type code was.
                                                    TVs.Add(new TypedValue(int.Parse(fParts[0]), fParts[1]));
                                                    lineF = SR.ReadLine();
                                                }
                                                Ln.XData = new ResultBuffer(TVs.ToArray());
                                            }
                                        }
                                        // Entities are keyed by their handle in the source
                                        // drawing. A handle already present makes Add throw.
                                        AcEnts.Add(hndl0, Ln);
                                        break;
                                    case "Arc":
                                        string hndl1 = fParts[0];
                                        string layr1 = fParts[2];
                                        string color1 = fParts[3];
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        // Center first, then radius and the start and end angles
                                        // in radians, matching the two lines the copy wrote.
                                        Point3d cent = new Point3d(double.Parse(fParts[0]), double.Parse(fParts[1]), double.Parse(fParts[2]));
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        double radi = double.Parse(fParts[0]);
                                        double angS = double.Parse(fParts[1]);
                                        double angE = double.Parse(fParts[2]);
                                        // This constructor overload takes no normal, so the arc is
                                        // built with its default orientation.
                                        Arc A = new Arc(cent, radi, angS, angE);
                                        A.Layer = layr1;
                                        A.ColorIndex = int.Parse(color1);
                                        lineF = SR.ReadLine();
                                        if (lineF != "")
                                        {
                                            if (lineF == "XData")
                                            {
                                                List<TypedValue> TVs = new List<TypedValue>();
                                                lineF = SR.ReadLine();
                                                while (lineF != "")
                                                {
                                                    fParts = lineF.Split(',');
                                                    TVs.Add(new TypedValue(int.Parse(fParts[0]), fParts[1]));
                                                    lineF = SR.ReadLine();
                                                }
                                                A.XData = new ResultBuffer(TVs.ToArray());
                                            }
                                        }
                                        AcEnts.Add(hndl1, A);
                                        break;
                                    case "Circle":
                                        string hndl2 = fParts[0];
                                        string layr2 = fParts[2];
                                        string color2 = fParts[3];
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        Point3d cent2 = new Point3d(double.Parse(fParts[0]), double.Parse(fParts[1]), double.Parse(fParts[2]));
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        double radi2 = double.Parse(fParts[0]);
                                        // Rebuilt flat, with a Z-axis normal, from center and
                                        // radius only.
                                        Circle CR = new Circle(cent2, Vector3d.ZAxis, radi2);
                                        CR.Layer = layr2;
                                        CR.ColorIndex = int.Parse(color2);
                                        lineF = SR.ReadLine();
                                        if (lineF != "")
                                        {
                                            if (lineF == "XData")
                                            {
                                                List<TypedValue> TVs = new List<TypedValue>();
                                                lineF = SR.ReadLine();
                                                while (lineF != "")
                                                {
                                                    fParts = lineF.Split(',');
                                                    TVs.Add(new TypedValue(int.Parse(fParts[0]), fParts[1]));
                                                    lineF = SR.ReadLine();
                                                }
                                                CR.XData = new ResultBuffer(TVs.ToArray());
                                            }
                                        }
                                        AcEnts.Add(hndl2, CR);
                                        break;
                                    case "DBPoint":
                                        string hndl3 = fParts[0];
                                        string layr3 = fParts[2];
                                        string color3 = fParts[3];
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        Point3d pnt = new Point3d(double.Parse(fParts[0]), double.Parse(fParts[1]), double.Parse(fParts[2]));
                                        // A single position line, then the optional extended data
                                        // block.
                                        DBPoint PT = new DBPoint(pnt);
                                        PT.Layer = layr3;
                                        PT.ColorIndex = int.Parse(color3);
                                        lineF = SR.ReadLine();
                                        if (lineF != "")
                                        {
                                            if (lineF == "XData")
                                            {
                                                List<TypedValue> TVs = new List<TypedValue>();
                                                lineF = SR.ReadLine();
                                                while (lineF != "")
                                                {
                                                    fParts = lineF.Split(',');
                                                    TVs.Add(new TypedValue(int.Parse(fParts[0]), fParts[1]));
                                                    lineF = SR.ReadLine();
                                                }
                                                PT.XData = new ResultBuffer(TVs.ToArray());
                                            }
                                        }
                                        AcEnts.Add(hndl3, PT);
                                        break;
                                    case "DBText":
                                        string hndl4 = fParts[0];
                                        string layr4 = fParts[2];
                                        string color4 = fParts[3];
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        Point3d pnt2 = new Point3d(double.Parse(fParts[0]), double.Parse(fParts[1]), double.Parse(fParts[2]));
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        double radi3 = double.Parse(fParts[0]);
                                        double hei = double.Parse(fParts[1]);
                                        double wdth = double.Parse(fParts[2]);
                                        double obl = double.Parse(fParts[3]);
                                        // Rotation, height, width factor and oblique are taken
                                        // from the second line; text and style come from the
                                        // third.
                                        DBText TXT = new DBText();
                                        TXT.Rotation = radi3;
                                        TXT.Height = hei;
                                        TXT.WidthFactor = wdth;
                                        TXT.Oblique = obl;
                                        TXT.Layer = layr4;
                                        TXT.ColorIndex = int.Parse(color4);
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        string dbTxStl = fParts[0];
                                        string dbText = fParts[1];
                                        TXT.TextString = dbText;
                                        TXT.Position = pnt2;
                                        // The saved style is applied only when this drawing has a
                                        // style of that name; otherwise the new text keeps its
                                        // default style.
                                        TextStyleTable tsTbl = (TextStyleTable)Trans.GetObject(AcDoc.Database.TextStyleTableId, OpenMode.ForRead);
                                        if (tsTbl.Has(dbTxStl)) { TXT.TextStyleId = tsTbl[dbTxStl]; }
                                        lineF = SR.ReadLine();
                                        if (lineF != "")
                                        {
                                            if (lineF == "XData")
                                            {
                                                List<TypedValue> TVs = new List<TypedValue>();
                                                lineF = SR.ReadLine();
                                                while (lineF != "")
                                                {

                                                    fParts = lineF.Split(',');
                                                    TVs.Add(new TypedValue(int.Parse(fParts[0]), fParts[1]));
                                                    lineF = SR.ReadLine();
                                                }
                                                TXT.XData = new ResultBuffer(TVs.ToArray());
                                            }
                                        }
                                        AcEnts.Add(hndl4, TXT);
                                        break;
                                    case "BlockReference":
                                        string hndl5 = fParts[0];
                                        string layr5 = fParts[2];
                                        string color5 = fParts[3];
                                        lineF = SR.ReadLine();
                                        // The line after the header is the block name alone, read
                                        // as it stands.
                                        string blkName = lineF;
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        Point3d pnt3 = new Point3d(double.Parse(fParts[0]), double.Parse(fParts[1]), double.Parse(fParts[2]));
                                        BlockTableRecord btr = new BlockTableRecord();
                                        BlockReference BR;
                                        // A nested transaction for the block lookup and attribute
                                        // edits; it commits into the outer transaction, which
                                        // decides whether anything is kept.
                                        using (Transaction TransB = AcDoc.Database.TransactionManager.StartTransaction())
                                        {
                                            BlockTable blkTbl = (BlockTable)TransB.GetObject(AcDoc.Database.BlockTableId, OpenMode.ForRead);
                                            // The indexer throws if the drawing has no block
                                            // definition with the saved name.
                                            btr = (BlockTableRecord)TransB.GetObject(blkTbl[blkName], OpenMode.ForRead);
                                            lineF = SR.ReadLine();
                                            fParts = lineF.Split(',');
                                            double ang = double.Parse(fParts[0]);
                                            double sfx = double.Parse(fParts[1]);
                                            double sfy = double.Parse(fParts[2]);
                                            double sfz = double.Parse(fParts[3]);
                                            BR = new BlockReference(pnt3, btr.ObjectId);
                                            BR.Rotation = ang;
                                            BR.ScaleFactors = new Scale3d(sfx, sfy, sfz);
                                            BR.Layer = layr5;
                                            BR.ColorIndex = int.Parse(color5);
                                            // This line is an attribute line, the XData marker, or
                                            // the blank line that ends the record.
                                            lineF = SR.ReadLine();
                                            // An attribute line is present only when the next line
                                            // is neither blank nor "XData". Its values are
                                            // assigned to the attributes by position.
                                            if (lineF != "" && lineF != "XData")
                                            {
                                                fParts = lineF.Split(',');
                                                AttributeCollection attC = BR.AttributeCollection;
                                                int Ct = 0;
                                                foreach (ObjectId id in attC)
                                                {
                                                    AttributeReference AR = (AttributeReference)TransB.GetObject(id, OpenMode.ForWrite);
                                                    // Attribute values are applied by position. The
                                                    // copy's trailing comma leaves an empty last field,
                                                    // so fParts has one more entry than the attributes
                                                    // written.
                                                    AR.TextString = fParts[Ct];
                                                    Ct++;
                                                }
                                            }
                                            if (lineF != "")
                                            {
                                                if (lineF == "XData")
                                                {
                                                    List<TypedValue> TVs = new List<TypedValue>();
                                                    lineF = SR.ReadLine();
                                                    while (lineF != "")
                                                    {
                                                        fParts = lineF.Split(',');
                                                        TVs.Add(new TypedValue(int.Parse(fParts[0]), fParts[1]));
                                                        lineF = SR.ReadLine();
                                                    }
                                                    BR.XData = new ResultBuffer(TVs.ToArray());
                                                }
                                            }
                                            TransB.Commit();
                                        }
                                        AcEnts.Add(hndl5, BR);
                                        break;
                                    case "Polyline":
                                        string hndl6 = fParts[0];
                                        string layr6 = fParts[2];
                                        string color6 = fParts[3];
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        // The first vertex line is read before the loop so the
                                        // polyline starts with one vertex.
                                        Point2d cen2 = new Point2d(double.Parse(fParts[0]), double.Parse(fParts[1]));
                                        Polyline Pl = new Polyline();
                                        Pl.Layer = layr6;
                                        Pl.ColorIndex = int.Parse(color6);
                                        // Vertices are added with zero bulge and zero start and
                                        // end width; the constant width is applied after the loop.
                                        Pl.AddVertexAt(0, cen2, 0, 0, 0);
                                        lineF = SR.ReadLine();
                                        fParts = lineF.Split(',');
                                        // bool.ToString writes "True" or "False", so a line
                                        // starting with either marks the closed/width line that
                                        // follows the vertices. For example, "12.5,4" adds a
                                        // vertex, while "True,0.5" stops the loop.
                                        while (fParts[0] != "True" && fParts[0] != "False")
                                        {
                                            cen2 = new Point2d(double.Parse(fParts[0]), double.Parse(fParts[1]));
                                            Pl.AddVertexAt(Pl.NumberOfVertices, cen2, 0, 0, 0);
                                            lineF = SR.ReadLine();
                                            fParts = lineF.Split(',');
                                        }
                                        // Field 0 restores the closed flag and field 1 the
                                        // constant width.
                                        Pl.Closed = bool.Parse(fParts[0]);
                                        Pl.ConstantWidth = double.Parse(fParts[1]);

                                        lineF = SR.ReadLine();
                                        if (lineF != "")
                                        {
                                            if (lineF == "XData")
                                            {
                                                List<TypedValue> TVs = new List<TypedValue>();
                                                lineF = SR.ReadLine();
                                                while (lineF != "")
                                                {
                                                    fParts = lineF.Split(',');
                                                    TVs.Add(new TypedValue(int.Parse(fParts[0]), fParts[1]));
                                                    lineF = SR.ReadLine();
                                                }
                                                Pl.XData = new ResultBuffer(TVs.ToArray());
                                            }
                                        }
                                        AcEnts.Add(hndl6, Pl);
                                        break;
                                    default:
                                        break;
                                }
                                // Reads past the blank line that ended the record.
                                lineF = SR.ReadLine();
                                break;
                        }
                    }

                    // Every rebuilt entity is appended only after the whole file has been read, so
                    // any exception before this point leaves the drawing unchanged.
                    foreach (Entity ent in AcEnts.Values)
                    {
                        AcBlkTblRec.AppendEntity(ent);
                        Trans.AddNewlyCreatedDBObject(ent, true);
                    }
                    Trans.Commit();
                }
            }
            catch (System.Exception ex)
            {
                // Only the exception message is shown.
                AcDoc.Editor.WriteMessage("\n{0}", ex.Message);
            }
        }
    }
}
