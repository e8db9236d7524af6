/*
 * Builds the list of special stations for the alignment named by OSOVINA from several sources:
 * alignment, profile and superelevation key points, a fixed step over the HCL range, STA or SEC
 * files, points picked in the drawing, and existing station/offset or layout labels. The
 * single-column ListView is the only working store. Every source appends item texts, and the tools
 * (sort, minimum-distance filter, duplicate removal) read those texts back through CU.stattoreal
 * and rebuild the list. Save writes the stations through NOD.DictManager under CECS_StationsSet,
 * Open reads such a set back, and Apply in drawing passes them to PlanCommand.StationHcl. Menu
 * items and several buttons share the same work by calling one handler from another with null
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using BellaVan;
using RalveTro;
using CO = BellaVan.BellaVan;
using CU = BellaVan.CsUtil;
using Surf = LorraLix;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace RalveTro
{
    public partial class Stations : System.Windows.Forms.Form
    {
        /// <summary>
        /// The name the form works on. It is shown in the title, used for every HCL lookup, stored
        /// as the first value of a saved set, and used to skip labels that belong to other names;
        /// Open replaces it with the name stored in the chosen set.
        /// </summary>
        public string OSOVINA;
        public string NIVELETA;
        /// <summary>
        /// Filled by FillInitialData; the step, filter and picking handlers read their own fresh
        /// copy through PlanCommand.GetHclFromXrecord instead of this field.
        /// </summary>
        public List<string[]> HCL;
        public Stations(string osovina)
        {
            // Set before InitializeComponent, so the name is already in place when the Load event
            // later calls FillInitialData.
            OSOVINA = osovina;
            InitializeComponent();
        }

        private void Stations_Load(object sender, EventArgs e)
        {
            // Load runs once, when the form is first shown; Open calls FillInitialData again
            // itself after switching names.
            FillInitialData();
        }
        public void FillInitialData()
        {

            HCL = PlanCommand.GetHclFromXrecord(OSOVINA);
            this.Text = "Alignment: " + OSOVINA;
            labelHCL.Text = "Set special stations for : " + OSOVINA;
            // ListView.Clear removes the columns as well as the items, so the one Station column
            // has to be added again; every entry is kept as the item text of that column.
            listViewStations.Clear();
            listViewStations.Columns.Add("Station", 95, HorizontalAlignment.Center);
        }
        #region Button Click Events and .... 
        /// <summary>
        /// Appends to the list and never replaces it, like every other source here, so repeated
        /// clicks produce duplicate entries that Remove duplicates can drop.
        /// </summary>
        private void buttonAlignment_Click(object sender, EventArgs e)
        {
            List<double> keyPoints = CO.AlignmentKeyPoints(OSOVINA);
            foreach (double kPoint in keyPoints)
            {
                ListViewItem item1;
                item1 = new ListViewItem(CU.realtostat(kPoint));
                listViewStations.Items.Add(item1);
            }
        }

        private void buttonProfile_Click(object sender, EventArgs e)
        {


            // The picker lists ELRILOR_ProfileAlignments items; any result other than OK leaves
            // the list untouched. The chosen name, not OSOVINA, is what is passed on.
            SelectDesignItem sdiFrm = new SelectDesignItem("ELRILOR_ProfileAlignments", false);
            DialogResult result = AcApp.ShowModalDialog(null, sdiFrm, true);
            if (result != DialogResult.OK) return;
            string nivName = sdiFrm.strResult;
            List<double> keyPoints = CO.ProfileAlignmentKeyPoints(nivName, true);
            foreach (double kPoint in keyPoints)
            {
                ListViewItem item1;
                item1 = new ListViewItem(CU.realtostat(kPoint));
                listViewStations.Items.Add(item1);
            }
        }
        /// <summary>
        /// Rebuilds the list in numeric order. Each text is read back with CU.stattoreal and held
        /// as a one-element array.
        /// </summary>
        private void buttonSort_Click(object sender, EventArgs e)
        {
            List<double[]> ooo = new List<double[]>();
            foreach (ListViewItem sta in listViewStations.Items.Cast<ListViewItem>())
            {
                ooo.Add(new double[] { CU.stattoreal(sta.SubItems[0].Text) });
            }
            try
            {
                // The comparer returns -1 only for a smaller value and 1 otherwise, including for
                // equal values. Any exception thrown by Sort is caught, and the order as read is
                // written back.
                ooo.Sort((x, y) => { if (x[0] < y[0])return -1; else return 1; });
            }
            catch (Exception) { }
            listViewStations.Items.Clear();
            // The designer sets Sorting to Ascending, which orders items by their text. Turning it
            // off keeps the numeric order added below, and later additions then stay where they
            // were added.
            listViewStations.Sorting = SortOrder.None;
            foreach (double[] stat in ooo)
            {
                ListViewItem item1;
                item1 = new ListViewItem(CU.realtostat(stat[0]));
                listViewStations.Items.Add(item1);
            }
        }

        /// <summary>
        /// Adds stations at whole multiples of a step across the HCL range.
        /// </summary>
        private void buttonStep_Click(object sender, EventArgs e)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
            PromptDoubleOptions pdo = new PromptDoubleOptions("");
            pdo.Message = "\nStation step";
            PromptDoubleResult pdr = ed.GetDouble(pdo);
            double hstep = pdr.Value;
            // A zero or negative step could never move sta past end, so the loop below would not
            // stop.
            if (hstep <= 0) return;

            List<string[]> hcl = PlanCommand.GetHclFromXrecord(OSOVINA);
            // The range runs from the start value in column 1 of the first HCL row to the end
            // value in column 2 of the last row.
            double start = double.Parse(hcl[0][1]);
            double end = double.Parse(hcl[hcl.Count - 1][2]);
            // This gives the first multiple strictly above start. For example, start 12.3 and step
            // 20 give floor(0.615) = 0 and sta = 20, then 40, 60 and so on up to end. A start of
            // exactly 40 gives 60, so the start itself is not added.
            double sta = (1 + Math.Floor(start / hstep)) * hstep;

            while (sta <= end)
            {

                ListViewItem item1;
                item1 = new ListViewItem(CU.realtostat(sta));
                listViewStations.Items.Add(item1);

                sta += hstep;
            }
        }
        /// <summary>
        /// Lets the user pick a CECS_SuperelevationPattern item and appends each value returned for
        /// it.
        /// </summary>
        private void superelevationKeyPointsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            SelectDesignItem sdiFrm = new SelectDesignItem("CECS_SuperelevationPattern", false);
            DialogResult result = AcApp.ShowModalDialog(null, sdiFrm, true);
            if (result != DialogResult.OK) return;
            string sectionName = sdiFrm.strResult;
            List<double> keyPoints = CO.SuperelevationKeyPoints(sectionName);

            foreach (double kPoint in keyPoints)
            {
                ListViewItem item1;
                item1 = new ListViewItem(CU.realtostat(kPoint));
                listViewStations.Items.Add(item1);
            }
        }

        /// <summary>
        /// These wrappers pass null for sender and e; the handlers they call never read either one.
        /// </summary>
        private void profileAlignmentKeyPointsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.buttonProfile_Click(null, null);
        }

        private void alignmentKeyPointsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.buttonAlignment_Click(null, null);
        }

        private void stationStepToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.buttonStep_Click(null, null);
        }

        /// <summary>
        /// Imports stations from a file chosen at the AutoCAD prompt, starting in the drawing's
        /// folder (DWGPREFIX).
        /// </summary>
        private void buttonSTA_Click(object sender, EventArgs e)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            PromptOpenFileOptions acFileDialogOptions = new PromptOpenFileOptions("Select SEC section lines, or STA stations file:      ");
            acFileDialogOptions.InitialDirectory = AcadApp.GetSystemVariable("DWGPREFIX") as string;
            acFileDialogOptions.Filter = "Section lines file (*.SEC)|*.sec|Special stations file (*.STA)|*.sta";
            PromptFileNameResult pfnr = ed.GetFileNameForOpen(acFileDialogOptions);
            // Both Cancel and None end here without changing the list.
            if (pfnr.Status == PromptStatus.Cancel || pfnr.Status == PromptStatus.None) return;

            // The extension is compared in upper case, so .sta and .STA both match; every other
            // file is read as SEC.
            if (System.IO.Path.GetExtension(pfnr.StringResult).ToUpper() == ".STA")
            {
                ed.WriteMessage("\nStatios file selected\n");
                List<double> staList = Surf.SurfaceCmd.ReadSTAFile(pfnr.StringResult);

                foreach (double staLocal in staList)
                {
                    double sta = staLocal;

                    ListViewItem item1;
                    item1 = new ListViewItem(CU.realtostat(sta));
                    listViewStations.Items.Add(item1);
                }
            }
            else
            {
                ed.WriteMessage("\nSections file selected\n");
                List<double[]> sections = Surf.SurfaceCmd.ReadSECFile(pfnr.StringResult);

                double sstart = sections[0][0];
                double send = sections[0][1];

                // The first SEC row is skipped; for each later row, its first value is taken as
                // the station.
                foreach (double[] val in sections.Skip(1))
                {
                    double sta = val[0];
                    ListViewItem item1;
                    item1 = new ListViewItem(CU.realtostat(sta));
                    listViewStations.Items.Add(item1);
                }
            }
        }

        private void fromExternalASCIIFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.buttonSTA_Click(null, null);
        }

        /// <summary>
        /// The record layout is the name as XTextString, followed by one XReal per list entry in
        /// list order. openToolStripMenuItem_Click depends on this layout: it reads the first value
        /// as the name and casts every later value to double.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            ListView.ListViewItemCollection items = listViewStations.Items;

            List<TypedValue> tvl = new List<TypedValue>();
            tvl.Add(new TypedValue((int)DxfCode.XTextString, OSOVINA));  
            foreach (ListViewItem item in items)
            {

                double staloc = CU.stattoreal(item.Text);
                tvl.Add(new TypedValue((int)DxfCode.XReal, staloc));  
            }
            BellaVan.NOD.DictManager("CECS_StationsSet", OSOVINA, tvl.ToArray());
        }

        /// <summary>
        /// Adds a station for each point the user picks, while a preview line follows the cursor.
        /// </summary>
        private void buttonInteractiveFree_Click(object sender, EventArgs e)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // ed_PointMonitor draws the preview line while GetPoint waits; it is detached once
            // picking ends.
            ed.PointMonitor += new PointMonitorEventHandler(ed_PointMonitor);
            PromptPointOptions pPtOpts = new PromptPointOptions("\nPick point for station");
            PromptPointResult pPtRes = ed.GetPoint(pPtOpts);
            // Only Cancel ends the loop; every other result is taken as a pick. HCL is read again
            // for each pick.
            while (!pPtRes.Status.Equals(PromptStatus.Cancel))
            {
                Point3d pickedPoint = pPtRes.Value;
                List<string[]> hcl = PlanCommand.GetHclFromXrecord(OSOVINA);

                double station; double offset;
                Point3d? closestProfilePoint = BellaVan.BellaVan.GetStationOffsetHcl(hcl, pickedPoint, out station, out offset);
                offset = Math.Abs(offset);
                ListViewItem item1;
                // The station is passed to CU.realtostat with a second argument of 4, as in Edit
                // entry, while the other sources use the one-argument form.
                item1 = new ListViewItem(CU.realtostat(station, 4));
                listViewStations.Items.Add(item1);
                pPtRes = ed.GetPoint(pPtOpts);
            }
            // Detaching a newly built delegate works because C# delegates compare equal by target
            // and method.
            ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitor);
            // Clears whatever preview line the monitor left on screen once picking stops.
            Surf.SurfaceCmd.ClearTransientGraphics();
        }

        /// <summary>
        /// Runs on each cursor move during picking. It finds the closest point that
        /// GetStationOffsetHcl gives for the cursor position and draws a white line from the cursor
        /// to that point.
        /// </summary>
        void ed_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            Surf.SurfaceCmd.ClearTransientGraphics();
            Point3d ptMouse = e.Context.ComputedPoint;
            List<string[]> hcl = PlanCommand.GetHclFromXrecord(OSOVINA);

            double station; double offset;
            Point3d? closestProfilePoint = BellaVan.BellaVan.GetStationOffsetHcl(hcl, ptMouse, out station, out offset);


            Surf.SurfaceCmd.ClearTransientGraphics();
            // When GetStationOffsetHcl returns null, no line is drawn for this move.
            if (closestProfilePoint != null)
            {

                try
                {
                    // The shared collection is replaced on every move, so it holds only the line
                    // for the current cursor position.
                    Surf.SurfaceCmd._transientgraphics = new DBObjectCollection();
                    Autodesk.AutoCAD.GraphicsInterface.TransientManager tm = Autodesk.AutoCAD.GraphicsInterface.TransientManager.CurrentTransientManager;
                    Point3d cPoint = (Point3d)closestProfilePoint;
                    Line l = new Line(ptMouse, cPoint);
                    l.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(255, 255, 255);
                    Surf.SurfaceCmd._transientgraphics.Add((Autodesk.AutoCAD.DatabaseServices.DBObject)l);
                    tm.AddTransient((Autodesk.AutoCAD.GraphicsInterface.Drawable)l, Autodesk.AutoCAD.GraphicsInterface.TransientDrawingMode.Main, 128, new IntegerCollection());

                }
                catch (Exception cx)
                {
                    // Errors while drawing are shown in a message box, and picking goes on.
                    MessageBox.Show(cx.Message);
                }
            }
        }

        #endregion

        /// <summary>
        /// Loads a saved CECS_StationsSet and makes its stored name the current one.
        /// </summary>
        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectDesignItem sdiFrm = new SelectDesignItem("CECS_StationsSet", false);
            DialogResult result = AcApp.ShowModalDialog(sdiFrm);
            if (result != DialogResult.OK) return;
            TypedValue[] tvs = NOD.getXRecord("CECS_StationsSet", sdiFrm.strResult).AsArray();
            // The name is switched before FillInitialData runs, so the title, label and HCL are
            // loaded for the saved set's name, not for the one the form opened with.
            OSOVINA = tvs[0].Value.ToString();
            listViewStations.Clear();
            this.FillInitialData();

            foreach (TypedValue tv in tvs.Skip(1))
            {
                // Assumes the Save layout: every value after the name is a real.
                double locsta = (double)tv.Value;
                ListViewItem item1;
                item1 = new ListViewItem(CU.realtostat(locsta));
                listViewStations.Items.Add(item1);
            }
        }

        private void saveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.buttonSave_Click(null, null);
        }

        private void closeToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void interactivlyDefineStationwidthToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.buttonInteractiveFree_Click(null, null);
        }

        private void sortByStationsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.buttonSort_Click(null, null);
        }

        /// <summary>
        /// Thins the list so that kept stations are at least mindist apart, measured in list order.
        /// </summary>
        private void filterBasedOnMinDistanceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
            PromptDoubleOptions pdo = new PromptDoubleOptions("");
            pdo.DefaultValue = 5;
            pdo.UseDefaultValue = true;
            pdo.Message = "\nMin distance between stations";
            PromptDoubleResult pdr = ed.GetDouble(pdo);
            // Pressing Enter accepts the default of 5.
            double mindist = pdr.Value;

            List<string[]> hcl = PlanCommand.GetHclFromXrecord(OSOVINA);
            double start = double.Parse(hcl[0][1]);
            double end = double.Parse(hcl[hcl.Count - 1][2]);
            List<double> staList = new List<double>();
            foreach (ListViewItem sta in listViewStations.Items)
            {
                staList.Add(CU.stattoreal(sta.Text));
            }
            // An empty list has nothing to filter.
            if (staList.Count == 0) return;
            // clear listview:
            listViewStations.Items.Clear();
            // Gaps are taken in list order, so the list should be sorted first. A station below the
            // current one gives a negative gap and is dropped.
            double currentSta = staList[0];
            ListViewItem item1;
            item1 = new ListViewItem(CU.realtostat(currentSta));
            listViewStations.Items.Add(item1);

            List<string> removed = new List<string>();
            // Each station is compared with the last kept one. For example, with mindist 5, the
            // list 0, 3, 10, 12 keeps 0, drops 3, keeps 10, and then, because 10 is a multiple of
            // 5, replaces 10 with 12. The result is 0 and 12.
            for (int i = 1; i < staList.Count; i++)
            {
                if (staList[i] - currentSta < mindist)
                {
                    // When the last kept station lies on a multiple of 5 (within 0.0001), the
                    // nearer new station takes its place and the old one is reported as removed.
                    // At i == 1 this swap is skipped, so the first station is kept and the second
                    // one is dropped.
                    if ((i != 1) && (currentSta % 5 < 0.0001))
                    {
                        currentSta = staList[i];
                        removed.Add(listViewStations.Items[listViewStations.Items.Count - 1].Text);
                        listViewStations.Items.RemoveAt(listViewStations.Items.Count - 1);
                        item1 = new ListViewItem(CU.realtostat(currentSta));
                        listViewStations.Items.Add(item1);
                        continue;
                    }
                    removed.Add(CU.realtostat(staList[i]));
                    continue;
                }
                currentSta = staList[i];
                item1 = new ListViewItem(CU.realtostat(currentSta));
                listViewStations.Items.Add(item1); 
            }
            // Lists every dropped or replaced station on the command line.
            ed.WriteMessage("\nRemoved stations at: ");
            foreach (string s in removed)
            {
                ed.WriteMessage(s + "; ");
            }
            ed.WriteMessage("\n");
        }

        private void removeEntryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one item is selected; with none selected, nothing
            // happens.
            if (listViewStations.SelectedItems.Count == 0) return;
            ListViewItem lvItem = listViewStations.SelectedItems[0];
            lvItem.Remove();
        }

        private void editEntryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listViewStations.SelectedItems.Count == 0) return;
            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ListViewItem item = listViewStations.SelectedItems[0];
            PromptDoubleOptions pdo = new PromptDoubleOptions("\nStation");
            // The current entry is offered as the default, so pressing Enter keeps its value,
            // written back with CU.realtostat using 4.
            pdo.DefaultValue = CU.stattoreal(item.SubItems[0].Text);
            pdo.UseDefaultValue = true;
            pdo.AllowNone = false;
            PromptDoubleResult pdr = ed.GetDouble(pdo);
            // Any status other than OK leaves the entry unchanged.
            if (pdr.Status != PromptStatus.OK) return;
            double station = pdr.Value;
            item.SubItems[0].Text = CU.realtostat(station, 4);
        }

        private void sortByStationsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // The context menu item goes through the Tools menu handler to buttonSort_Click.
            this.sortByStationsToolStripMenuItem_Click(null, null);
        }

        /// <summary>
        /// Adds the station text of selected multileader labels that belong to OSOVINA.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // Group 0 is the entity type and 1001 the xdata application name, so only multileaders
            // carrying CECS_StationOffset xdata can be selected.
            SelectionFilter filter = new SelectionFilter(
              new TypedValue[]{
            new TypedValue(0, "MULTILEADER"),
            new TypedValue(1001, "CECS_StationOffset")
              });

            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
            // Lock the document

            using DocumentLock acLckDoc = acDoc.LockDocument();

            acDoc.Editor.WriteMessage("\nSelect stations/offsets...");

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "Add station/offset labels...";
            pso.MessageForRemoval = "Remove labels";

            PromptSelectionResult acSSPrompt = acDoc.Editor.GetSelection(pso, filter);

            // If the prompt status is OK, objects were selected
            if (acSSPrompt.Status != PromptStatus.OK) return;
            SelectionSet acSSet = acSSPrompt.Value;
            if (acSSet == null) return;

            ObjectIdCollection acObjIdColl = new ObjectIdCollection(acSSet.GetObjectIds());
            using (Transaction tr = acDoc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId oi in acObjIdColl)
                {
                    MLeader mld = (MLeader)tr.GetObject(oi, OpenMode.ForRead);
                    TypedValue[] tvs = mld.GetXDataForApplication("CECS_StationOffset").AsArray();
                    // Value 1 of the xdata is compared with OSOVINA; labels for other names are
                    // skipped.
                    if (tvs[1].Value.ToString() != OSOVINA) continue;
                    string contents = mld.MText.Contents;
                    // The text before the first '/' is added as it stands, without going through
                    // CU.realtostat, so "A/B" adds "A".
                    string[] na = contents.Split('/');
                    string sta = na[0];

                    ListViewItem item1;
                    item1 = new ListViewItem(sta);
                    listViewStations.Items.Add(item1);

                }
                tr.Commit();
            }




        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.filterBasedOnMinDistanceToolStripMenuItem_Click(null, null);
        }

        /// <summary>
        /// Removes entries whose values, read back through CU.stattoreal, are exactly equal.
        /// </summary>
        private void removeDuplicatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            List<double> staList = new List<double>();
            foreach (ListViewItem sta in listViewStations.Items)
            {
                staList.Add(CU.stattoreal(sta.Text));
            }
            listViewStations.Items.Clear();
            int noit = staList.Count;

            // Distinct keeps the first occurrence of each value in list order. For example, 10,
            // 20, 10, 30, 20 becomes 10, 20, 30, and the count printed below is 2.
            staList = staList.Distinct().ToList();
            foreach (double sta in staList)
            {
                ListViewItem item1;
                item1 = new ListViewItem(CU.realtostat(sta));
                listViewStations.Items.Add(item1);
            }
            ed.WriteMessage("\nRemoved {0} entries!\n", noit - staList.Count);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.superelevationKeyPointsToolStripMenuItem_Click(null, null);
        }

        /// <summary>
        /// Passes the values of all entries, in list order, to PlanCommand.StationHcl for OSOVINA.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            ListView.ListViewItemCollection items = listViewStations.Items;

            List<double> staList = new List<double>();
            foreach (ListViewItem item in items)
            {

                double staloc = CU.stattoreal(item.Text);
                staList.Add(staloc);  
                
            }
            PlanCommand.StationHcl(OSOVINA, staList);
        }

        /// <summary>
        /// Adds the LABEL_DOWN text of selected layout-label block references that belong to
        /// OSOVINA.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // Only INSERT entities carrying ELRILOR_LayoutLabel xdata can be selected.
            SelectionFilter filter = new SelectionFilter(
              new TypedValue[]{
            new TypedValue(0, "INSERT"),
            new TypedValue(1001, "ELRILOR_LayoutLabel")
              });

            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
            // Lock the document

            using DocumentLock acLckDoc = acDoc.LockDocument();

            acDoc.Editor.WriteMessage("\nSelect layout labels...");

            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "Add layout labels...";
            pso.MessageForRemoval = "Remove labels";

            PromptSelectionResult acSSPrompt = acDoc.Editor.GetSelection(pso, filter);

            // If the prompt status is OK, objects were selected
            if (acSSPrompt.Status != PromptStatus.OK) return;
            SelectionSet acSSet = acSSPrompt.Value;
            if (acSSet == null) return;

            ObjectIdCollection acObjIdColl = new ObjectIdCollection(acSSet.GetObjectIds());
            using (Transaction tr = acDoc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId oi in acObjIdColl)
                {
                    BlockReference blr = (BlockReference)tr.GetObject(oi, OpenMode.ForRead);
                    TypedValue[] tvs = blr.GetXDataForApplication("ELRILOR_LayoutLabel").AsArray();
                    // As with the multileader labels, value 1 of the xdata must match OSOVINA.
                    if (tvs[1].Value.ToString() != OSOVINA) continue;
                    AttributeCollection atrCollection = blr.AttributeCollection;
                    string downtext = "";
                    foreach (ObjectId id in atrCollection)
                    {
                        AttributeReference atr = (AttributeReference)tr.GetObject(id, OpenMode.ForRead);
                        // When several attributes carry the LABEL_DOWN tag, the last one read
                        // supplies the text.
                        if (atr.Tag == "LABEL_DOWN") downtext = atr.TextString;
                    }

                    ListViewItem item1;
                    item1 = new ListViewItem($"{downtext:F3}");
                    listViewStations.Items.Add(item1);

                }
                tr.Commit();
            }
        }
    }
}
