/*
 * A WinForms window lists the surface names stored under the "ELRILOR_Surfaces" entry and runs
 * drawing commands against the selected one. PopulateList reloads the names into the list box and
 * both combo boxes. It runs at construction, whenever a document is activated, on every filter
 * keystroke, and after each create, erase or rename. NewSurface prompts in the drawing for a
 * selection method, sample 3D faces and a selection, then asks for a name and hands the selection
 * to SurfaceCmd.SaveSurfaceToDictionary. The area command and GetSurfaceBorders both read a stored
 * record as a flat run of points, three per triangle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using CsUtil = BellaVan.CsUtil;

namespace LorraLix
{
    public partial class SurfaceManager : Form
    {
        public int _height = 450;
        public bool _changeSize = true;
        public static int _stackTracer;
        public static bool CommandEscaped;
        private IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem surfacesToolStripMenuItem;
        private ToolStripMenuItem newToolStripMenuItem;
        private ToolStripMenuItem eraseToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem quitToolStripMenuItem;
        private ToolStripMenuItem dataToolStripMenuItem;
        private ToolStripMenuItem areaToolStripMenuItem;
        private ToolStripMenuItem convertToPointsToolStripMenuItem;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButtonNew;
        private ListBox listBox1;
        private TextBox textBox1;
        private ToolStripMenuItem renameToolStripMenuItem;
        private ToolStripButton toolStripButtonDelete;
        private ToolStripButton toolStripButtonRename;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem showTriangleFacesToolStripMenuItem;
        private ToolStripMenuItem showSurfaceToolStripMenuItem;
        private ToolStripMenuItem volumeToolStripMenuItem;
        private ToolStripComboBox toolStripComboBox;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem calculateCutFillToolStripMenuItem;
        private ToolStripMenuItem generatePointsToolStripMenuItem;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem surfaceEditorToolStripMenuItem;
        private ToolStripMenuItem rainfallToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem watershedsToolStripMenuItem;
        private ToolStripMenuItem fitBreaklinesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem waterdopPathToolStripMenuItem;
        private ToolStripMenuItem borderToolStripMenuItem;
        private ToolStripMenuItem filterTrianglesToolStripMenuItem;
        private ToolStripButton toolStripButton1;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem addPointsToSurfaceToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripMenuItem updateSurfaceToolStripMenuItem;
        private ToolStripMenuItem surfaceVolumeToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripMenuItem add3dPolylineToSurfaceToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator12;
        private ToolStripMenuItem createOffsetedSurfaceToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator14;
        private ToolStripSeparator toolStripSeparator13;
        private ToolStripMenuItem createFilteredTriangleFacesToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator15;
        private ToolStripSeparator toolStripSeparator16;
        private ToolStripMenuItem overlapSurfaceToolStripMenuItem;
        private ToolStripComboBox toolStripComboBoxOverlap;
        private ToolStripMenuItem combineSurfacesToolStripMenuItem;
        private ToolStripButton toolStripButton2;
        private ToolStripMenuItem encircleToolStripMenuItem;
        private ToolStripMenuItem createTINThroughTirangulationToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton toolStripButton3;
        private ToolStripSeparator toolStripSeparator17;
        private ToolStripMenuItem createContoursIsolinesToolStripMenuItem;
        private ToolStripMenuItem surfaceReportToolStripMenuItem;
        private ToolStripMenuItem areaToolStripMenuItem1;
        private ToolStripMenuItem displayTINToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator18;
        private ToolStripMenuItem deleteSurfaceToolStripMenuItem;
        private ToolStripMenuItem renameToolStripMenuItem1;
        private ToolStripMenuItem exportToLandXMLToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator19;

        /// <summary>
        /// An empty srfName skips preselection. Otherwise the first list entry equal to srfName is
        /// added to the selection on top of the index 0 that PopulateList already chose. The two
        /// handlers are attached to application-wide events, so they keep firing for this form
        /// until detached.
        /// </summary>
        public SurfaceManager(string srfName = "")
        {
            InitializeComponent();
            PopulateList("");
            if (srfName != "") foreach (String s in listBox1.Items.Cast<string>().Where(s => s == srfName))
                {
                    listBox1.SelectedItems.Add(s);
                    break;
                }
            // Reloading on activation keeps the list in step with whichever drawing is now active,
            // since the names are read from that drawing.
            Application.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;
            Application.QuitWillStart += Application_QuitWillStart;
        }

        /// <summary>
        /// Closes the window once the application starts to quit.
        /// </summary>
        void Application_QuitWillStart(object sender, EventArgs e)
        {
            Application.QuitWillStart += Application_QuitWillStart;
            this.Close();
        }

        void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            PopulateList("");
        }


        /// <summary>
        /// The entry is created if absent before its keys are read. Both combo boxes always receive
        /// the full, unfiltered key list and reset to their first item. Only the list box is
        /// narrowed by the case-sensitive prefix filter. For example, with keys "Ground", "Grade"
        /// and "Top" and filter "Gr", the list box shows "Ground" and "Grade" while each combo box
        /// still holds all three. An empty filter matches every key.
        /// </summary>
        public void PopulateList(String filter)
        {
            BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
            List<String> keys = BellaVan.NOD.ListaOsovina("ELRILOR_Surfaces");
            toolStripComboBox.Items.Clear();
            toolStripComboBox.Items.AddRange(keys.ToArray());
            if (toolStripComboBox.Items.Count > 0) toolStripComboBox.SelectedItem = toolStripComboBox.Items[0];
            toolStripComboBoxOverlap.Items.Clear();
            toolStripComboBoxOverlap.Items.AddRange(keys.ToArray());
            if (toolStripComboBoxOverlap.Items.Count > 0) toolStripComboBoxOverlap.SelectedItem = toolStripComboBoxOverlap.Items[0];

            keys = keys.Where(x => x.StartsWith(filter)).ToList();
            listBox1.Items.Clear();
            listBox1.Items.AddRange(keys.ToArray());
            // When nothing matches, the list box stays empty with no selection; otherwise its
            // first item is selected.
            if (listBox1.Items.Count == 0) return;
            listBox1.SelectedIndex = 0;
        }

        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void newToolStripMenuItem_Click(object sender, EventArgs e)
        {
            NewSurface(true);
        }

        /// <summary>
        /// The document lock taken here is held across all prompts and disposed on every early
        /// exit. On the normal path it is released just before the save call. The show flag decides
        /// whether the list is reloaded afterwards.
        /// </summary>
        private void NewSurface(bool show)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            DocumentLock allowband = doc.LockDocument();

            Utils.SetFocusToDwgView();
            Utils.SetFocusToDwgView();
            PromptKeywordOptions pko = new PromptKeywordOptions("\nPick selection method option:");
            pko.Keywords.Add("Layer");
            pko.Keywords.Add("layer and Color");
            pko.Keywords.Add("Multiple layers");
            pko.Keywords.Add("Free");
            pko.Keywords.Default = "Free";
            pko.AppendKeywordsToMessage = true;

            // Any status other than OK, such as a cancelled prompt, ends the command without
            // saving anything.
            PromptResult pr = doc.Editor.GetKeywords(pko);

            if (pr.Status != PromptStatus.OK) { allowband.Dispose(); return; }
            string field = pr.StringResult;


            String layer = "";
            int color = 0;
            // Every option except "Free" asks for a sample 3D face, and its layer and color index
            // seed the selection filter built below.
            if (field != "Free")
            {
                PromptEntityOptions prEntOpts = new PromptEntityOptions("\nSelect sample 3D face:");
                prEntOpts.SetRejectMessage("\nEntity has to be 3DFACE! Try again.\n");
                prEntOpts.AddAllowedClass(typeof(Face), true);
                PromptEntityResult prEntRes = doc.Editor.GetEntity(prEntOpts);
                if (prEntRes.Status != PromptStatus.OK) { allowband.Dispose(); return; }
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    Entity ent = tr.GetObject(prEntRes.ObjectId, OpenMode.ForRead) as Entity;
                    layer = ent.Layer;
                    color = ent.ColorIndex;
                    tr.Commit();
                }
            }
            // For "Multiple", further faces are requested until a prompt does not return OK. Each
            // face's layer is appended with a comma, so picks on layers A, then B, then C give
            // "A,B,C". A layer filter treats a comma-separated value as a list of accepted names.
            if (field == "Multiple")
            {
                PromptEntityOptions prEntOpts2 = new PromptEntityOptions("\nSelect another sample 3D face:");
                prEntOpts2.SetRejectMessage("\nEntity has to be 3DFACE! Try again.\n");
                prEntOpts2.AddAllowedClass(typeof(Face), true);
                PromptEntityResult prEntRes2 = doc.Editor.GetEntity(prEntOpts2);
                while (prEntRes2.Status == PromptStatus.OK)
                {
                    using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        Entity ent = tr.GetObject(prEntRes2.ObjectId, OpenMode.ForRead) as Entity;
                        layer = layer + "," + ent.Layer;
                        tr.Commit();
                    }
                    prEntRes2 = doc.Editor.GetEntity(prEntOpts2);
                }
            }
            TypedValue[] filList;
            // Every branch restricts the selection to 3DFACE entities. "Layer" adds the sample
            // layer, "Color" adds both the sample layer and its color index, and "Multiple" adds
            // the comma-joined layer list. Any other result filters by type alone.
            switch (field)
            {
                case "Layer":
                    filList = new[]
                    {
                        new TypedValue((int) DxfCode.Start, "3DFACE"),
                        new TypedValue((int) DxfCode.LayerName, layer) // filter layer
                    };
                    break;
                case "Color":
                    filList = new[]
                    {
                        new TypedValue((int) DxfCode.Start, "3DFACE"),
                        new TypedValue((int) DxfCode.LayerName, layer), // filter layer
						new TypedValue((int) DxfCode.Color, color)
					};
                    break;
                case "Multiple":
                    filList = new[]
                    {
                        new TypedValue((int) DxfCode.Start, "3DFACE"),
                        new TypedValue((int) DxfCode.LayerName, layer)
                    };
                    break;

                case "Free":
                    filList = new[]
                    {
                        new TypedValue((int) DxfCode.Start, "3DFACE")
                    };
                    break;
                default:
                    filList = new[]
                    {
                        new TypedValue((int) DxfCode.Start, "3DFACE")
					};
                    break;
            }
            SelectionFilter filter = new SelectionFilter(filList);
            PromptSelectionOptions pOpts = new PromptSelectionOptions();

            // The user picks faces under the filter, and a cancelled or empty selection ends the
            // command.
            PromptSelectionResult result = doc.Editor.GetSelection(pOpts, filter);
            if (result.Status != PromptStatus.OK) { allowband.Dispose(); return; }

            // The naming dialog receives the dictionary name, and its strResult becomes the key
            // the surface is stored under.
            BellaVan.SelectDesignItem inputForm = new BellaVan.SelectDesignItem("ELRILOR_Surfaces", true);

            inputForm.Text = "Surface name:";
            var dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, inputForm, true);
            if (dr != DialogResult.OK) { allowband.Dispose(); return; }
            String kljuc = inputForm.strResult;

            allowband.Dispose();
            // The selected object ids and the chosen name are passed on together, and the stored
            // triangle data is built from them.
            SurfaceCmd.SaveSurfaceToDictionary(result.Value, kljuc);

            if (show) PopulateList("");
        }

        private void toolStripButtonNew_Click(object sender, EventArgs e)
        {
            NewSurface(true);
        }

        /// <summary>
        /// Erasing requires a selection and an OK confirmation. It removes the drawing group whose
        /// description is "CS__Surface;Name=" plus the surface name, if such a group exists, and
        /// then removes the stored record. The lock is released before the list is reloaded.
        /// </summary>
        private void eraseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;
            DocumentLock allowband = Application.DocumentManager.MdiActiveDocument.LockDocument();
            DialogResult dr = MessageBox.Show("Remove selected surface?", "Warning", MessageBoxButtons.OKCancel);
            if (dr != DialogResult.OK) { allowband.Dispose(); return; }
            var kljuc = listBox1.SelectedItem.ToString();
            var result2 = "CS__Surface;Name=" + kljuc;
            Group myGroup = BellaVan.BellaVan.GetGroupForDesc(result2);
            if (myGroup != null)
            {
                // The group is opened directly rather than through a transaction, and the using
                // block closes it after Erase.
                using (Group grpToDelete = myGroup.ObjectId.Open(OpenMode.ForWrite) as Group)
                {
                    grpToDelete.Erase();
                }
            }
            BellaVan.NOD.removeXRecord("ELRILOR_Surfaces", kljuc);
            allowband.Dispose();
            PopulateList("");
        }

        /// <summary>
        /// Each step of three values forms one triangle, so a record of 12 points gives four
        /// triangles at i = 0, 3, 6 and 9. The slanted total uses the 3D points, while the
        /// horizontal total uses the same points flattened to Z = 0. Any NaN returned by TriArea is
        /// left out of its sum.
        /// </summary>
        private void areaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;
            String key = listBox1.SelectedItem.ToString();
            var result = BellaVan.NOD.getXRecord("ELRILOR_Surfaces", key);
            TypedValue[] coords = (TypedValue[]) result.AsArray().Clone();
            Double areaAbs = 0;
            Double areaPro = 0;
            for (int i = 0; i < coords.Length; i += 3)
            {
                Point3d p1 = (Point3d) coords[i].Value;
                Point3d p2 = (Point3d) coords[i + 1].Value;
                Point3d p3 = (Point3d) coords[i + 2].Value;
                Double ar = SurfaceCmd.TriArea(p1, p2, p3, false);
                if (!Double.IsNaN(ar)) areaAbs += ar;
                ar = SurfaceCmd.TriArea(new Point3d(p1.X, p1.Y, 0), new Point3d(p2.X, p2.Y, 0), new Point3d(p3.X, p3.Y, 0), false);
                if (!Double.IsNaN(ar)) areaPro += ar;
            }
            // Both totals are formatted with three decimals and group separators. They are shown
            // in an alert and also written to the command line.
            Application.ShowAlertDialog($"Surface area (slanted) = {areaAbs:N3}\nSurface area (horizontal) = {areaPro:N3}");
            Document doc = Application.DocumentManager.MdiActiveDocument;
            doc.Editor.WriteMessage($"\nSurface area (slanted) = {areaAbs:N3}\nSurface area (horizontal) = {areaPro:N3}\n");
        }

        /// <summary>
        /// The new name is read at the command line with spaces allowed. The old and new names go
        /// to updateDictName, and the list is then reloaded from the stored keys.
        /// </summary>
        private void renameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;

            var srfTip = BellaVan.NOD.getXRecord("ELRILOR_Surfaces", listBox1.SelectedItem.ToString());
            srfTip.Dispose();

            PromptStringOptions prStrOpts = new PromptStringOptions("\nEnter new name for surface: \""
                                                                    + listBox1.SelectedItem?.ToString() + "\" ");
            prStrOpts.AllowSpaces = true;
            var prStrRes = Application.DocumentManager.MdiActiveDocument.Editor.GetString(prStrOpts);

            // Cancelling the prompt leaves the stored name unchanged.
            if (prStrRes.Status != PromptStatus.OK) return;

            BellaVan.NOD.updateDictName("ELRILOR_Surfaces", listBox1.SelectedItem.ToString(), prStrRes.StringResult);
            PopulateList("");
        }

        /// <summary>
        /// Each keystroke re-reads the stored keys and refilters the list. As a side effect, both
        /// combo boxes are reset to their first item.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            PopulateList(textBox1.Text);
        }

        /// <summary>
        /// The toolbar buttons reuse the menu handlers. Passing null for sender and args is
        /// harmless because those handlers read neither.
        /// </summary>
        private void toolStripButtonRename_Click(object sender, EventArgs e)
        {
            renameToolStripMenuItem_Click(null, null);
        }

        private void toolStripButtonDelete_Click(object sender, EventArgs e)
        {
            eraseToolStripMenuItem_Click(null, null);
        }

        /// <summary>
        /// Returns border/outline polylines of specified surfaces
        /// </summary>
        /// <param name="srfName">Surface model name string</param>
        /// <param name="polyList">List of 2D polylines</param>
        /// <returns>List of 3D polyline</returns>
        public static List<Polyline3d> GetSurfaceBorders(String srfName, out List<Polyline> polyList)
        {
            // Each triangle edge is stored under the plan (2D) midpoint of its endpoints. An edge
            // shared by two triangles is met twice: the first visit adds it and the second removes
            // it. Only edges used by a single triangle, which form the outline, remain.
            var tmpDict = new Dictionary<Point2d, Point3d[]>();
            var outputList = new List<Polyline3d>();
            var result = BellaVan.NOD.getXRecord("ELRILOR_Surfaces", srfName);
            TypedValue[] coords = (TypedValue[]) result.AsArray().Clone();

            Point3d[] p;
            Boolean found;

            for (int i = 0; i < coords.Length; i += 3)
            {
                Point3d p1 = (Point3d) coords[i].Value;
                Point3d p2 = (Point3d) coords[i + 1].Value;
                Point3d p3 = (Point3d) coords[i + 2].Value;
                var m1 = CsUtil.mid2d(p1, p2);
                found = tmpDict.TryGetValue(m1, out p);
                if (!found)
                {
                    // When no key matches exactly, every key is scanned for one within 0.001 in
                    // plan, so midpoints that differ by rounding still pair up. This scan is
                    // linear in the number of open edges. Any two edges whose plan midpoints
                    // coincide cancel each other, even if their Z values or endpoints differ.
                    var list = tmpDict.Where(x => m1.GetDistanceTo(x.Key) < 0.001).ToList();
                    found = list.Count > 0;
                    if (found) m1 = list[0].Key;
                }
                // Example: triangles (0,0),(1,0),(0,1) and (1,0),(1,1),(0,1) both have an edge
                // with midpoint (0.5,0.5). The first triangle adds that edge and the second
                // removes it, leaving the four sides of the unit square.
                if (found) tmpDict.Remove(m1);
                else tmpDict.Add(m1, new[] {p1, p2});

                var m2 = CsUtil.mid2d(p1, p3);
                found = tmpDict.TryGetValue(m2, out p);
                if (!found)
                {
                    var list = tmpDict.Where(x => m2.GetDistanceTo(x.Key) < 0.001).ToList();
                    found = list.Count > 0;
                    if (found) m2 = list[0].Key;
                }
                if (found) tmpDict.Remove(m2);
                else tmpDict.Add(m2, new[] {p1, p3});

                var m3 = CsUtil.mid2d(p2, p3);
                found = tmpDict.TryGetValue(m3, out p);
                if (!found)
                {
                    var list = tmpDict.Where(x => m3.GetDistanceTo(x.Key) < 0.001).ToList();
                    found = list.Count > 0;
                    if (found) m3 = list[0].Key;
                }
                if (found) tmpDict.Remove(m3);
                else tmpDict.Add(m3, new[] {p3, p2});
            }
            // The remaining edges become Line objects and are joined into 3D polylines for the
            // return value. A second, separate set of Lines is grouped into the 2D polylines
            // returned through polyList.
            outputList = SurfaceCmd.GroupPoly3D(tmpDict.Select(x => new Line(x.Value[0], x.Value[1])).ToList());
            polyList = SurfaceCmd.GroupPoly(tmpDict.Select(x => new Line(x.Value[0], x.Value[1])).ToList());
            return outputList;
        }
    }
}
