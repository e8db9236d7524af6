/*
 * Commands for restationing a horizontal alignment kept as an xrecord in the named object
 * dictionary, offsetting an alignment, and grouping edgeline entities as an alignment offset.
 * REDEFINESTATION reads the alignment rows through GetHclFromXrecord and derives a station shift
 * from a picked point and a typed station. It rewrites the alignment record with that shift, then
 * passes each dependent record the user ticks to RestationDesignElement with the same shift.
 * HCLOFFSET and DEFEDGELINE work on the same alignment names, chosen through the SelectDesignItem
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

using ELRILOR;
using BellaVan;
using RalveTro;

namespace RalveTro
{
    public partial class PlanCommand
    {
        /// <summary>
        /// Shifts every station of one alignment so that a picked point gets a chosen station, then
        /// optionally shifts dependent design records by the same amount. An alignment name passed
        /// in skips the selection dialog.
        /// </summary>
        [CommandMethod("REDEFINESTATION")]
        public static void RedefineStation(string osovina = "")
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Undo recording is off while the dictionary records are rewritten and is turned back
            // on at the end of the method.
            doc.Database.DisableUndoRecording(true);
            if (osovina == "" || osovina == null)
            {
                SelectDesignItem sa = new SelectDesignItem("ELRILOR_Alignments", false);
                sa.Text = "Select alignment";
                DialogResult Result = Application.ShowModalDialog(sa);
                if (Result != DialogResult.OK) return;
                osovina = sa.strResult;
            }
            // Each row is { hex handle, start station, end station, "F" or "B" } for one alignment
            // element.
            List<string[]> Lista = GetHclFromXrecord(osovina);

            PromptPointOptions ppo = new PromptPointOptions("\nPick point for station redefinition");
            PromptPointResult ppr = doc.Editor.GetPoint(ppo);
            if (ppr.Status != PromptStatus.OK) return;
            Point3d pp = ppr.Value;
            double station, offsetOut;
            station = 0; offsetOut = 0;
            // The station of the picked point along the alignment comes back through the out
            // parameter and is the base for the shift.
            Point3d? point = BellaVan.BellaVan.GetStationOffsetHcl(Lista, pp, out station, out offsetOut);
            doc.Editor.WriteMessage("\nExisting station: " + BellaVan.CsUtil.realtostat(station, 5));

 
            PromptDoubleOptions pdo = new PromptDoubleOptions("\nNew station");
            PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK) return;
            double stationNew = pdr.Value;
            double delta = 0;
            // Example: existing station 125.0 and new station 1000.0 give delta 875.0, which is
            // then added to every start and end station.
            delta = stationNew - station;            

            List<string[]> NewLista = new List<string[]>();
            foreach (string[] ks in Lista)
            {
                // Only the two station columns change, written back with eight decimals; the
                // handle and direction text are kept.
                NewLista.Add(new string[] { ks[0], 
                    string.Format("{0:F8}", double.Parse(ks[1]) + delta),
                    string.Format("{0:F8}", double.Parse(ks[2]) + delta),
                    ks[3],});
            }

            // Record layout: alignment name, the first element's new start station as the overall
            // start, then four values per element. It is the same layout GetHclFromXrecord reads.
            ResultBuffer rb = new ResultBuffer();
            rb.Add(new TypedValue((int)DxfCode.Text, osovina));
            rb.Add(new TypedValue((int)DxfCode.Real,
                Convert.ToDouble(NewLista[0][1])));
            foreach (string[] ks in NewLista)
            {
                // Handles are kept as hexadecimal text, so they are parsed in base 16 to rebuild
                // the Handle.
                long number = Convert.ToInt64(ks[0], 16);
                Handle ID = new Handle(number);
                rb.Add(new TypedValue((int)DxfCode.Handle, ID));
                rb.Add(new TypedValue((int)DxfCode.Real,
                    Convert.ToDouble(ks[1])));
                rb.Add(new TypedValue((int)DxfCode.Real,
                    Convert.ToDouble(ks[2])));
                // "F" is stored as 1 and anything else as 0, which GetHclFromXrecord maps back to
                // "F" and "B".
                int iDirrecton = (ks[3] == "F") ? 1 : 0;
                rb.Add(new TypedValue((int)DxfCode.Int8, iDirrecton));
            }

            // The alignment record is replaced before any dependent record is offered, so it stays
            // shifted even if the user later cancels.
            BellaVan.NOD.updateXRecord("ELRILOR_Alignments", osovina, rb);

            rb.Dispose();

            // Record names are read from each dependent dictionary.
            List<string> ProfileALscnIds = NOD.ListaOsovina("ELRILOR_ProfileAlignments");
            List<string> ProfileALscnWHClNames = ProfileALscnIds.Select(x => x.Contains(osovina) ? x : null).ToList();
            List<string> ProfileIds = NOD.ListaOsovina("ELRILOR_Profiles");
            List<string> ProfileWHClNames = ProfileIds.Select(x => x.Contains(osovina) ? x : null).ToList();
            List<string> StationSetIds = NOD.ListaOsovina("CECS_StationsSet");
            List<string> StationWhclNames = StationSetIds.Select(x => x[0].ToString() == osovina ? x : null).ToList();
            List<string> SectionLinesSetIds = NOD.ListaOsovina("ELRILOR_SectionLinesSet");
            List<string> SectionLinesWhclNames = SectionLinesSetIds.Select(x => x[0].ToString() == osovina ? x : null).ToList();
            List<string> SuperPatternsIds = NOD.ListaOsovina("CECS_SuperelevationPattern");
            List<string> SuperPatternsCLWHclName = SuperPatternsIds.Select(x => x.Contains(osovina) ? x : null).ToList();


            // Each entry pairs a record name with its dictionary name. The entry's position in
            // this list is the index the checklist reports back in its selection list.
            List<string[]> AllListaString = new List<string[]>();
            AllListaString.AddRange(
                from string is1 in ProfileALscnIds select new string[] { is1, "ELRILOR_ProfileAlignments" });
            AllListaString.AddRange(
                from string is1 in ProfileIds select new string[] { is1, "ELRILOR_Profiles" });
            AllListaString.AddRange(
                from string is1 in StationSetIds select new string[] { is1, "CECS_StationsSet" });
            AllListaString.AddRange(
                from string is1 in SectionLinesSetIds select new string[] { is1, "ELRILOR_SectionLinesSet" });
            AllListaString.AddRange(
                from string is1 in SuperPatternsIds select new string[] { is1, "CECS_SuperelevationPattern" });

            CheckListDlg frmChecklist = new CheckListDlg(AllListaString);
            frmChecklist.ShowDialog();

            List<int> SelLista = frmChecklist._selLista;

            // Nothing is restationed when no entry is ticked or the dialog was not confirmed.
            if (SelLista.Count == 0) return;
            if (frmChecklist._rv == false) return;

            int NodElementNumber = 0;
            // NodElementNumber follows the position in AllListaString so it matches the checklist
            // indices.
            foreach (string[] NodElement in AllListaString)
            {
                if (SelLista.Contains(NodElementNumber))
                {
                    RestationDesignElement(NodElement[1], NodElement[0], delta, osovina);
                }
                NodElementNumber++;
            }

            doc.Database.DisableUndoRecording(false);
        }

        /// <summary>
        /// Rewrites one dependent record by adding delta to the X of each stored point, where X
        /// holds the station; Y and Z are kept. Each branch keeps its record's layout. A type not
        /// listed in the switch writes nothing.
        /// </summary>
        public static void RestationDesignElement(string type, string name, double delta, string osovina)
        {
            ResultBuffer rb = new ResultBuffer();
            switch (type)
            {
                case "ELRILOR_ProfileAlignments":
                    // Every value is cast to Point3d, so this record must hold points only.
                    TypedValue[] vaPrAlscn = NOD.getXRecord(type, name).AsArray();
                    List<double[]> Apr = new List<double[]>();
                    foreach (TypedValue tv in vaPrAlscn)
                    {
                        Point3d ptr = (Point3d)tv.Value;
                        Apr.Add(new double[] 
                        { 
                            ptr.X + delta, 
                            ptr.Y, 
                            ptr.Z 
                        });
                    }
                    foreach(double[] ap in  Apr)
                    {
                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataXCoordinate, 
                            new Point3d(ap[0], ap[1], ap[2])));
                    }
                    BellaVan.NOD.updateXRecord(type, name, rb);
                    rb.Dispose();
                    break;
                case "ELRILOR_Profiles":
                    TypedValue[] vpr = NOD.getXRecord(type, name).AsArray();
                    List<double[]> pr = new List<double[]>();
                    foreach (TypedValue tv in vpr)
                    {
                        Point3d ptr = (Point3d)tv.Value;
                        pr.Add(new double[]
                        {
                            ptr.X + delta,
                            ptr.Y,
                            ptr.Z
                        });
                    }
                    // Profile points are written with codes alternating from 1010: the first point
                    // gets 1010, the second 1011, the third 1010 again.
                    short shtype = 1010;
                    foreach (double[] ap in pr)
                    {
                        rb.Add(new TypedValue((int)shtype,
                            new Point3d(ap[0], ap[1], ap[2])));
                        shtype = (shtype == 1010) ? (short)1011 : (short)1010;
                    }
                    BellaVan.NOD.updateXRecord(type, name, rb);
                    rb.Dispose();
                    break;
                case "CECS_StationsSet":
                    TypedValue[] vss = NOD.getXRecord(type, name).AsArray();
                    List<double> ss = new List<double>();
                    // The first value is the alignment name and is rewritten below. The remaining
                    // values are station reals, shifted by delta like the other design items.
                    foreach (TypedValue tv in vss.Skip(1))
                    {
                        // Station values are parsed from their text form before delta is added.
                        ss.Add(double.Parse(tv.Value.ToString()) + delta);
                    }
                    // The name value is written as the current alignment name.
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, osovina));
                    foreach (double dd in ss)
                    {
                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataReal, dd));
                    }
                    BellaVan.NOD.updateXRecord(type, name, rb);
                    rb.Dispose();
                    break;
                // Layout here: alignment name, a 16-bit integer, a text value, then points from
                // index 3 on.
                case "ELRILOR_SectionLinesSet":
                    TypedValue[] vspr = NOD.getXRecord(type, name).AsArray();
                    List<double[]> spr = new List<double[]>();
                    foreach (TypedValue tv in vspr.Skip(3))
                    {
                        Point3d ptr = (Point3d)tv.Value;
                        spr.Add(new double[]
                        {
                            ptr.X + delta,
                            ptr.Y,
                            ptr.Z
                        });
                    }
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, osovina));
                    // The integer and text values are copied unchanged; only the points are
                    // shifted.
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataInteger16,
                        Int16.Parse(vspr[1].Value.ToString())));
                    rb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString,
                        vspr[2].Value.ToString()));
                    foreach (double[] dd in spr)
                    {
                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataXCoordinate,
                            new Point3d(dd[0], dd[1], dd[2])));
                    }
                    BellaVan.NOD.updateXRecord(type, name, rb);
                    rb.Dispose();
                    break;
                // This record holds only points, so every value is shifted.
                case "CECS_SuperelevationPattern":
                    TypedValue[] vspat = NOD.getXRecord(type, name).AsArray();
                    List<double[]> spat = new List<double[]>();
                    foreach (TypedValue tv in vspat)
                    {
                        Point3d ptr = (Point3d)tv.Value;
                        spat.Add(new double[]
                        {
                            ptr.X + delta,
                            ptr.Y,
                            ptr.Z
                        });
                    }
                    foreach (double[] dd in spat)
                    {
                        rb.Add(new TypedValue((int)DxfCode.ExtendedDataXCoordinate,
                            new Point3d(dd[0], dd[1], dd[2])));
                    }
                    BellaVan.NOD.updateXRecord(type, name, rb);
                    rb.Dispose();
                    break;
            }
        }

        /// <summary>
        /// Parses an alignment xrecord into one string row per element. Value 0 is the name and
        /// value 1 the overall start station. From index 2, each element takes four values: handle,
        /// start station, end station and direction. Example: 10 values give two rows, from indices
        /// 2–5 and 6–9. A trailing group shorter than four values makes an index read out of range.
        /// </summary>
        public static List<string[]> GetHclFromXrecord(string hclName)
        {
            List<string[]> Lista = new List<string[]>();

            TypedValue[] vaHcl = NOD.getXRecord("ELRILOR_Alignments", hclName).AsArray();

            string hclUser = vaHcl[0].Value.ToString();
            double UserStart = double.Parse(vaHcl[1].Value.ToString());

            for (int i = 2; i < vaHcl.Length; i++)
            {
                string handle = vaHcl[i].Value.ToString();
                // The loop index is advanced inside the body three times, and the for statement
                // adds the fourth step, moving to the next group.
                i++;
                string userstatSt = vaHcl[i].Value.ToString();
                i++;
                string userstatEn = vaHcl[i].Value.ToString();
                i++;
                short Direction = short.Parse(vaHcl[i].Value.ToString());
                // A direction of 1 becomes "F" and any other value becomes "B".
                string dir = (Direction == 1) ? "F" : "B";
                Lista.Add(new string[]
                {
                    handle,
                    userstatSt, userstatEn, dir
                });
            }
            return Lista;
        }

        /// <summary>
        /// Builds and shows a modal form with a drop-down of all alignment names, with the first
        /// one preselected when there are any. Only the dialog result is written to the command
        /// line; the chosen name is not returned.
        /// </summary>
        public static void SelectAlignmentDlg(Document  doc)
        {
            Form SelHclForm = new Form();
            SelHclForm.Size = new System.Drawing.Size(450, 150);
            SelHclForm.Text = "Select horizontal alignment";
            SelHclForm.WindowState = FormWindowState.Normal;
            SelHclForm.SizeGripStyle = SizeGripStyle.Hide;
            SelHclForm.MinimizeBox = false;
            SelHclForm.MaximizeBox = false;
            SelHclForm.ShowIcon = false;

            ComboBox cb = new ComboBox();
            cb.Location = new System.Drawing.Point(10, 50);
            cb.Size = new System.Drawing.Size(400, 50);
            
            cb.DropDownStyle = ComboBoxStyle.DropDownList;
            cb.Name = "comboboxHcl";
            SelHclForm.Controls.Add(cb);
            List<string> lhcl = BellaVan.NOD.ListaOsovina("ELRILOR_Alignments");
            cb.Items.AddRange(lhcl.ToArray());
            
            if (lhcl.Count != 0)cb.SelectedItem = cb.Items[0];


            // The drop-down follows the form width minus 40; for example, a 450-wide form gives a
            // 410-wide list.
            SelHclForm.Resize += (a, e) =>
            {
                cb.Size = new System.Drawing.Size(SelHclForm.Size.Width - 40,50);
            };

            DialogResult dr = SelHclForm.ShowDialog();

            doc.Editor.WriteMessage("{0}", dr.ToString());
        }

        /// <summary>
        /// Creates offset copies of an alignment for each value the user types, with an optional
        /// widening amount.
        /// </summary>
        [CommandMethod("HCLOFFSET")]
        public static void HclOffset(string osovina = "")
        {
            // The command stops at once without a valid license.
            if (!LicenseManager.Instance.TestValid()) return;
            
            Document doc = Application.DocumentManager.MdiActiveDocument;
            SelectDesignItem sa = new SelectDesignItem("ELRILOR_Alignments", false);
            if (osovina == "" || osovina == null)
            {
                sa.Text = "Select alignment";
                DialogResult Result = Application.ShowModalDialog(sa);
                if (Result != DialogResult.OK) return;
                osovina = sa.strResult;
            }
            WideningInput wide = new WideningInput();
            DialogResult result = Application.ShowModalDialog(wide);
            // Both OK and Cancel continue; Cancel only means no widening.
            if ((result != DialogResult.OK) && (result != DialogResult.Cancel)) return;
            // Example: lanes 2 and 1 with vehicle values 0.5 and 0.3 give 2×0.5 + 1×0.3 = 1.3.
            double Ws = wide._lane1 * wide._vehicle1 + wide._lane2 * wide._vehicle2;
            if (result == DialogResult.Cancel) Ws = 0;
            string strMsg = "\nEdge offset value (- for LEFT | + for RIGHT)";
            PromptDoubleOptions doubleo = new PromptDoubleOptions(strMsg);
            PromptDoubleResult doubler = doc.Editor.GetDouble(doubleo);
            // Each accepted value makes one offset. From the second prompt on, AllowNone lets an
            // empty Enter end the loop.
            while (doubler.Status == PromptStatus.OK)
            {
                double dEdgeOffset = doubler.Value;
                // The document is locked around each offset because the call changes the drawing
                // from a command context.
                DocumentLock docloc = doc.LockDocument();
                CSAlignment.OffsetAlignment(osovina, dEdgeOffset, Ws, false, "", 0);
                docloc.Dispose();
                doubleo.AllowNone = true;
                doubler = doc.Editor.GetDouble(doubleo);
            }            
        }

        /// <summary>
        /// Groups the selected lines, polylines and arcs as edgelines of an alignment at a given
        /// offset. The group carries a description and xdata naming that alignment.
        /// </summary>
        [CommandMethod("DEFEDGELINE")]
        public static void DefineEdgelinesAsOffset()
        {
            if (!LicenseManager.Instance.TestValid()) return;
            
            Document doc = Application.DocumentManager.MdiActiveDocument;
            
            // The -4 markers wrap the three entity types in an OR, so the selection accepts any of
            // them.
            TypedValue[] types = new TypedValue[]{
                    new TypedValue(-4, "<OR"),
                 new TypedValue(0,"LINE"), 
                 new TypedValue(0,"LWPOLYLINE"),
                 new TypedValue(0,"ARC"),
                    new TypedValue(-4, "OR>"),
           };

            SelectionFilter filter = new SelectionFilter(types);

            doc.Editor.WriteMessage("Select edgeline objects...");
            PromptSelectionResult psrEdge = doc.Editor.GetSelection(filter);
            if (psrEdge.Status != PromptStatus.OK) return;
                ObjectId[] EdgeLineSet = psrEdge.Value.GetObjectIds();
            ObjectIdCollection idCollection = new ObjectIdCollection(EdgeLineSet);

            PromptDoubleOptions pdo = new PromptDoubleOptions("\nEnter general offset value");
            PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK) return;

                double dOffset = pdr.Value;

            SelectDesignItem sa = new SelectDesignItem("ELRILOR_Alignments", false);
            sa.Text = "Select alignment";
            DialogResult Result = Application.ShowModalDialog(sa);
            if (Result != DialogResult.OK) return;
            string osovina = sa.strResult;

            // Example: alignment "A1" and offset 3.5 give
            // "CS__AlignmentOffset=A1;Offset=3.50;WidFactor=0".
            string strDesc = "CS__AlignmentOffset=" + osovina +
                ";" + "Offset=" + string.Format("{0:F2}", dOffset) + ";" + "WidFactor=0";
                DocumentLock doLock = doc.LockDocument();
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btdPr =
                        tr.GetObject(doc.Database.CurrentSpaceId,
                        OpenMode.ForRead) as BlockTableRecord;
                    DBDictionary doc_dic = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                    List<Group> PavementEdgeGroups = BellaVan.BellaVan.GetAllGroups("CS__AlignmentOffset");
                // A description already used by an existing group gets a numeric suffix. The first
                // try adds "_1"; if that is also taken, the next try appends to it, for example
                // "_1_2".
                if (PavementEdgeGroups.FindIndex(x => x.Description == strDesc) != -1)
                {
                    int i = 1;
                    strDesc = strDesc + "_" + i.ToString();
                    while(PavementEdgeGroups.FindIndex(x => x.Description == strDesc) != -1)
                    {
                        i++;
                        strDesc = strDesc + "_" + i.ToString();
                    }
                }
                Group PaveEdgeGr = new Group(strDesc, true);
                    // The "*" key makes the dictionary assign an anonymous name, so groups are
                    // told apart by their description.
                    doc_dic.SetAt("*", PaveEdgeGr);
                    PaveEdgeGr.Append(idCollection);
                    // The group must be added to the transaction before its xdata is set and the
                    // transaction commits.
                    tr.AddNewlyCreatedDBObject(PaveEdgeGr, true);


                    string strHost = "CS_PaveEdge";
                    string strValue = "HCL_OFFSET";
                    // The application name must be registered before xdata under it can be
                    // attached.
                    AddRegAppTableRecord(strHost);            
                    // Xdata layout: app name, the "HCL_OFFSET" tag, the alignment name, then two
                    // zero reals under codes 1040 and 1041.
                    ResultBuffer PaveEdge_rb = new ResultBuffer(new TypedValue(1001, strHost), new TypedValue(1000,strValue),
                              new TypedValue(1000, osovina),
                              new TypedValue(1040, 0.0),
                              new TypedValue(1041, 0.0));
                    PaveEdgeGr.XData = PaveEdge_rb;
                    PaveEdge_rb.Dispose();

                // Nothing is saved to the drawing unless the transaction commits.
                tr.Commit();
                }
            doLock.Dispose();
        }
    }

}
