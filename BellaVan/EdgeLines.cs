/*
 * Lets the user choose a road's edge lines from the offset groups of one alignment and returns the
 * chosen group names. On load the alignment's HCL_OFFSET groups are fetched, keyed by the number
 * in their description, sorted by that number, and placed into four drop-down boxes, each followed
 * by a pick entry. Choosing the pick entry hides the form, asks for an entity in the active
 * AutoCAD document and selects that entity's group. Any other choice re-reads the groups and
 * refreshes the offset labels beside all four boxes. The carriageway radio buttons enable the
 * inner boxes and set the flag that Accept uses to keep or clear the inner picks before OK is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static BellaVan.BellaVan;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Geometry;

namespace BellaVan
{
    /// <summary>
    /// Dialog for choosing the outer edge lines, and for a dual carriageway also the inner edge
    /// lines, from the offset groups of one alignment. The caller reads the picks from _LOPE,
    /// _LIPE, _RIPE and _ROPE after an OK result.
    /// </summary>
    public class EdgeLines : Form
    {
        /// <summary>
        /// The four labelXX labels show the offset of the group chosen in the matching box, with
        /// two decimals. They hold "`" until load or a selection change fills them.
        /// </summary>
        private System.Windows.Forms.Label labelRI;
        private System.Windows.Forms.Label labelLI;
        private System.Windows.Forms.Label labelRO;
        private System.Windows.Forms.Label labelLO;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxRI;
        private System.Windows.Forms.ComboBox comboBoxRO;
        private System.Windows.Forms.ComboBox comboBoxLI;
        private System.Windows.Forms.ComboBox comboBoxLO;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radioButtonDual;
        private System.Windows.Forms.RadioButton radioButtonSingle;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Alignment name used for every group lookup. An empty name leaves the boxes without
        /// items, so every pick reads back as "".
        /// </summary>
        public string _osovina = "";
        public string _stacionaze = "";
        /// <summary>
        /// Group names returned to the caller, or "" when the matching box had no selection.
        /// </summary>
        public string _LOPE = "";
        public string _LIPE = "";
        public string _RIPE = "";
        public string _ROPE = "";
        /// <summary>
        /// Starts false to match radioButtonSingle, which InitializeComponent checks by default.
        /// </summary>
        private bool _median = false;
        /// <summary>
        /// With an empty name the combo boxes stay empty and no change handlers are attached.
        /// </summary>
        public EdgeLines(string Osovina)
        {
            InitializeComponent();
            _osovina = Osovina;
        }
        private void EdgeLines_Load(object sender, EventArgs e)
        {
            if (_osovina != "")
            {
                List<Group> grupeOff = RalveTro.PlanCommand.GetGroupsForAlignment(_osovina, "HCL_OFFSET");
                // Keyed by offset value, so two groups with the same offset make Add throw. The
                // catch below reports that group and skips it.
                Dictionary<double, Group> orderedGrupeDict = new Dictionary<double, Group>();
                foreach (var grupa in grupeOff)
                {
                    try
                    {
                        // The key is found by searching every ';' field for one that starts with
                        // "Offset=". A group without such a field is skipped silently. For
                        // example, "A;Offset=-3.5" gives the key -3.5.
                        var list = grupa.Description.Split(';').ToList();
                        var index = list.FindIndex(x => x.StartsWith("Offset="));
                        if (index != -1)
                            orderedGrupeDict.Add(Double.Parse(list[index].Split('=')[1]), grupa);
                    }
                    catch (Exception ex)
                    {
                        // The alert does not stop the loop, so the remaining groups are still
                        // added.
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("<<" + grupa.Description + ">> group could not be added\nReason: " + ex.Message);
                    }
                }
               
                // Sorted by ascending offset. The first group becomes the left outer edge and the
                // last the right outer edge. The second and second-to-last become the inner edges.
                // For example, offsets -7, -1, 1, 7 give LO=-7, LI=-1, RI=1, RO=7.
                List<Group> orderedGrupe = orderedGrupeDict.OrderBy(x => x.Key).Select(x => x.Value).ToList();
                // Outer edges need at least two groups and inner edges at least four. With fewer
                // groups those boxes hold only the pick entry.
                if (orderedGrupe.Count >= 2)
                {
                    comboBoxLO.Items.AddRange(orderedGrupe.Select(x => x.Name).ToArray());
                    comboBoxLO.SelectedItem = orderedGrupe[0].Name;
                    // The displayed offset is read from the second ';' field of the description,
                    // with two decimals, e.g. 3.5 shows "3.50".
                    labelLO.Text = string.Format("{0:F2}", double.Parse(orderedGrupe[0].Description.Split(';')[1].Split('=')[1]));
                    // The inner boxes get group items only in this branch. With two or three
                    // groups they hold just the pick entry.
                    if (orderedGrupe.Count >= 4)
                    {
                        comboBoxLI.Items.AddRange(orderedGrupe.Select(x => x.Name).ToArray());
                        comboBoxLI.SelectedItem = orderedGrupe[1].Name;
                        labelLI.Text = string.Format("{0:F2}", double.Parse(orderedGrupe[1].Description.Split(';')[1].Split('=')[1]));
                        comboBoxRI.Items.AddRange(orderedGrupe.Select(x => x.Name).ToArray());
                        comboBoxRI.SelectedItem = orderedGrupe[orderedGrupe.Count - 2].Name;
                        labelRI.Text = string.Format("{0:F2}", double.Parse(orderedGrupe[orderedGrupe.Count - 2].Description.Split(';')[1].Split('=')[1]));
                    }
                    comboBoxRO.Items.AddRange(orderedGrupe.Select(x => x.Name).ToArray());
                    comboBoxRO.SelectedItem = orderedGrupe.Last().Name;
                    labelRO.Text = string.Format("{0:F2}", double.Parse(orderedGrupe.Last().Description.Split(';')[1].Split('=')[1]));
                }

                // Appended after the group names, so it is always the last item.
                comboBoxLO.Items.Insert(comboBoxLO.Items.Count, "Pick in drawing...");
                comboBoxLI.Items.Insert(comboBoxLI.Items.Count, "Pick in drawing...");
                comboBoxRI.Items.Insert(comboBoxRI.Items.Count, "Pick in drawing...");
                comboBoxRO.Items.Insert(comboBoxRO.Items.Count, "Pick in drawing...");

                // Attached only after the initial selections, so setting SelectedItem above does
                // not run the handler.
                comboBoxLO.SelectedIndexChanged += comboBoxGroup_SelectedIndexChanged;
                comboBoxLI.SelectedIndexChanged += comboBoxGroup_SelectedIndexChanged;
                comboBoxRI.SelectedIndexChanged += comboBoxGroup_SelectedIndexChanged;
                comboBoxRO.SelectedIndexChanged += comboBoxGroup_SelectedIndexChanged;

                // The picture is set here only when an alignment name was given.
                pictureBox1.Image = Properties.Resources.SingleCarriageway;
            }
            // Inner offsets stay hidden until Dual carriageway is chosen.
            labelLI.Visible = false;
            labelRI.Visible = false;
        }
        private void comboBoxGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            // All four boxes share this handler, so the sender tells which box changed.
            ComboBox combo = (ComboBox)sender;
            // Must match the text inserted at load exactly.
            if ((string)combo.SelectedItem == "Pick in drawing...")
            {
                // Hidden so the user can select in the drawing.
                this.Hide();
                Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;
                Autodesk.AutoCAD.EditorInput.PromptEntityOptions peo = new Autodesk.AutoCAD.EditorInput.PromptEntityOptions("\nSelect edgeline");
                var per = doc.Editor.GetEntity(peo);
                if (per.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                {
                    // Index 0 is the lowest-offset group when groups were listed. Setting it
                    // raises this handler again, and the else branch refreshes the labels.
                    combo.SelectedIndex = 0;
                    this.Show();
                    return;
                }
                ObjectId idLin3D = per.ObjectId;
                var grupaName = RalveTro.PlanCommand.GetGroupForObjectId(idLin3D).Name;
                List<string> comboItems = new List<string>();
                // The items are copied into a string list so the group name can be found by plain
                // string equality.
                foreach (object item in combo.Items)
                {
                    comboItems.Add((string)item);
                }
                // A line whose group is not listed selects index 0. Changing SelectedIndex raises
                // this handler again, and the else branch then refreshes the labels.
                int grupaIndex = combo.Items.Contains(grupaName) ? comboItems.FindIndex(x => x == grupaName) : 0;
                combo.SelectedIndex = grupaIndex;
                this.Show();
            }
            else
            {
                // All four boxes are read, not only the sender, so every label is rewritten on
                // each change, including those of disabled inner boxes.
                string LOPE = (string)comboBoxLO.SelectedItem == null ? "" : (string)comboBoxLO.SelectedItem;
                string LIPE = (string)comboBoxLI.SelectedItem == null ? "" : (string)comboBoxLI.SelectedItem;
                string RIPE = (string)comboBoxRI.SelectedItem == null ? "" : (string)comboBoxRI.SelectedItem;
                string ROPE = (string)comboBoxRO.SelectedItem == null ? "" : (string)comboBoxRO.SelectedItem;

                // Rebuilt on every change. Every offset group needs a numeric second field,
                // otherwise Parse throws here. As at load, a repeated offset keeps the first group.
                List<Group> grupeOff = RalveTro.PlanCommand.GetGroupsForAlignment(_osovina, "HCL_OFFSET");
                Dictionary<double, Group> orderedGrupeDict = new Dictionary<double, Group>();
                foreach (var grupa in grupeOff)
                {
                    // Unlike at load, the offset is read from the second ';' field instead of a
                    // searched "Offset=" field, and there is no try/catch. A description such as
                    // "A;Offset=2" gives 2.
                    double offsetKey = Double.Parse(grupa.Description.Split(';')[1].Split('=')[1]);
                    // The ContainsKey check keeps the first group for a repeated offset instead of
                    // throwing as Add would.
                    if (!orderedGrupeDict.ContainsKey(offsetKey))
                        orderedGrupeDict.Add(offsetKey, grupa);
                }
                if (LOPE != "")
                {
                    // First throws if the selected name is no longer among the alignment's offset
                    // groups.
                    labelLO.Text = string.Format("{0:F2}", double.Parse(orderedGrupeDict.First(x => x.Value.Name == LOPE).Value.Description.Split(';')[1].Split('=')[1]));
                }
                if (LIPE != "")
                {
                    labelLI.Text = string.Format("{0:F2}", double.Parse(orderedGrupeDict.First(x => x.Value.Name == LIPE).Value.Description.Split(';')[1].Split('=')[1]));
                }
                if (RIPE != "")
                {
                    labelRI.Text = string.Format("{0:F2}", double.Parse(orderedGrupeDict.First(x => x.Value.Name == RIPE).Value.Description.Split(';')[1].Split('=')[1]));
                }
                if (ROPE != "")
                {
                    labelRO.Text = string.Format("{0:F2}", double.Parse(orderedGrupeDict.First(x => x.Value.Name == ROPE).Value.Description.Split(';')[1].Split('=')[1]));
                }
            }
        }
        private void button1_Click(object sender, EventArgs e)
        {
            // SelectedItem is null when a box has no items or nothing is selected, and then the
            // field gets "".
            _LOPE = (string)comboBoxLO.SelectedItem == null ? "" : (string)comboBoxLO.SelectedItem;
            _LIPE = (string)comboBoxLI.SelectedItem == null ? "" : (string)comboBoxLI.SelectedItem;
            _RIPE = (string)comboBoxRI.SelectedItem == null ? "" : (string)comboBoxRI.SelectedItem;
            _ROPE = (string)comboBoxRO.SelectedItem == null ? "" : (string)comboBoxRO.SelectedItem;
            // In single carriageway mode the inner picks are returned empty whatever the boxes
            // show.
            if (!_median)
            {
                _LIPE = "";
                _RIPE = "";
            }
            // Setting DialogResult closes the dialog when it is shown modally.
            this.DialogResult = DialogResult.OK;
        }
        private void button2_Click(object sender, EventArgs e)
        {
            // button2 also carries DialogResult.Cancel and is the form's CancelButton, so the
            // Escape key closes the form the same way.
            this.DialogResult = DialogResult.Cancel;
        }
        /// <summary>
        /// This handler sets Dual mode without checking the radio button's Checked value.
        /// </summary>
        private void radioButtonDual_CheckedChanged(object sender, EventArgs e)
        {
            comboBoxLI.Enabled = true;
            comboBoxRI.Enabled = true;
            labelLI.Visible = true;
            labelRI.Visible = true;
            // The picture switches between the two resource images in step with the mode.
            pictureBox1.Image = Properties.Resources.DualCarriageway;
            // Read on Accept to decide whether the inner picks are kept.
            _median = true;
        }
        private void radioButtonSingle_CheckedChanged(object sender, EventArgs e)
        {
            comboBoxLI.Enabled = false;
            comboBoxRI.Enabled = false;
            labelLI.Visible = false;
            labelRI.Visible = false;
            pictureBox1.Image = Properties.Resources.SingleCarriageway;
            _median = false;
        }

        /// <summary>
        /// Disposes the designer container when disposing is true. base.Dispose then releases the
        /// form and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. Every box is a DropDownList, so only listed items can be chosen. The
        /// inner boxes start disabled and Single carriageway starts checked, which matches _median
        /// being false. Accept and Cancel are set as the form's AcceptButton and CancelButton, so
        /// Enter runs button1_Click. EdgeLines_Load is attached to Load here, so the group lists
        /// are filled when the form is first shown, not in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EdgeLines));
            this.labelRI = new System.Windows.Forms.Label();
            this.labelLI = new System.Windows.Forms.Label();
            this.labelRO = new System.Windows.Forms.Label();
            this.labelLO = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxRI = new System.Windows.Forms.ComboBox();
            this.comboBoxRO = new System.Windows.Forms.ComboBox();
            this.comboBoxLI = new System.Windows.Forms.ComboBox();
            this.comboBoxLO = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radioButtonDual = new System.Windows.Forms.RadioButton();
            this.radioButtonSingle = new System.Windows.Forms.RadioButton();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // labelRI
            // 
            this.labelRI.AutoSize = true;
            this.labelRI.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelRI.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.labelRI.Location = new System.Drawing.Point(149, 218);
            this.labelRI.Name = "labelRI";
            this.labelRI.Size = new System.Drawing.Size(11, 13);
            this.labelRI.TabIndex = 41;
            this.labelRI.Text = "`";
            // 
            // labelLI
            // 
            this.labelLI.AutoSize = true;
            this.labelLI.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLI.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.labelLI.Location = new System.Drawing.Point(115, 218);
            this.labelLI.Name = "labelLI";
            this.labelLI.Size = new System.Drawing.Size(11, 13);
            this.labelLI.TabIndex = 40;
            this.labelLI.Text = "`";
            // 
            // labelRO
            // 
            this.labelRO.AutoSize = true;
            this.labelRO.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelRO.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.labelRO.Location = new System.Drawing.Point(244, 122);
            this.labelRO.Name = "labelRO";
            this.labelRO.Size = new System.Drawing.Size(11, 13);
            this.labelRO.TabIndex = 39;
            this.labelRO.Text = "`";
            // 
            // labelLO
            // 
            this.labelLO.AutoSize = true;
            this.labelLO.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelLO.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.labelLO.Location = new System.Drawing.Point(18, 122);
            this.labelLO.Name = "labelLO";
            this.labelLO.Size = new System.Drawing.Size(11, 13);
            this.labelLO.TabIndex = 38;
            this.labelLO.Text = "`";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(115, 175);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(66, 13);
            this.label2.TabIndex = 37;
            this.label2.Text = "Inner edges:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(115, 119);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 36;
            this.label1.Text = "Outer edges:";
            // 
            // comboBoxRI
            // 
            this.comboBoxRI.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRI.Enabled = false;
            this.comboBoxRI.FormattingEnabled = true;
            this.comboBoxRI.Location = new System.Drawing.Point(147, 194);
            this.comboBoxRI.Name = "comboBoxRI";
            this.comboBoxRI.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.comboBoxRI.Size = new System.Drawing.Size(110, 21);
            this.comboBoxRI.TabIndex = 34;
            // 
            // comboBoxRO
            // 
            this.comboBoxRO.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRO.FormattingEnabled = true;
            this.comboBoxRO.Location = new System.Drawing.Point(163, 140);
            this.comboBoxRO.Name = "comboBoxRO";
            this.comboBoxRO.Size = new System.Drawing.Size(110, 21);
            this.comboBoxRO.TabIndex = 33;
            // 
            // comboBoxLI
            // 
            this.comboBoxLI.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLI.Enabled = false;
            this.comboBoxLI.FormattingEnabled = true;
            this.comboBoxLI.Location = new System.Drawing.Point(31, 194);
            this.comboBoxLI.Name = "comboBoxLI";
            this.comboBoxLI.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.comboBoxLI.Size = new System.Drawing.Size(110, 21);
            this.comboBoxLI.TabIndex = 32;
            // 
            // comboBoxLO
            // 
            this.comboBoxLO.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLO.FormattingEnabled = true;
            this.comboBoxLO.Location = new System.Drawing.Point(14, 140);
            this.comboBoxLO.Name = "comboBoxLO";
            this.comboBoxLO.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.comboBoxLO.Size = new System.Drawing.Size(110, 21);
            this.comboBoxLO.TabIndex = 31;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.pictureBox1);
            this.groupBox2.Controls.Add(this.radioButtonDual);
            this.groupBox2.Controls.Add(this.radioButtonSingle);
            this.groupBox2.Location = new System.Drawing.Point(12, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(262, 104);
            this.groupBox2.TabIndex = 35;
            this.groupBox2.TabStop = false;
            // 
            // radioButtonDual
            // 
            this.radioButtonDual.AutoSize = true;
            this.radioButtonDual.Location = new System.Drawing.Point(7, 10);
            this.radioButtonDual.Name = "radioButtonDual";
            this.radioButtonDual.Size = new System.Drawing.Size(107, 17);
            this.radioButtonDual.TabIndex = 11;
            this.radioButtonDual.Text = "Dual carriageway";
            this.radioButtonDual.UseVisualStyleBackColor = true;
            this.radioButtonDual.CheckedChanged += new System.EventHandler(this.radioButtonDual_CheckedChanged);
            // 
            // radioButtonSingle
            // 
            this.radioButtonSingle.AutoSize = true;
            this.radioButtonSingle.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.radioButtonSingle.Checked = true;
            this.radioButtonSingle.Location = new System.Drawing.Point(144, 10);
            this.radioButtonSingle.Name = "radioButtonSingle";
            this.radioButtonSingle.Size = new System.Drawing.Size(114, 17);
            this.radioButtonSingle.TabIndex = 12;
            this.radioButtonSingle.TabStop = true;
            this.radioButtonSingle.Text = "Single carriageway";
            this.radioButtonSingle.UseVisualStyleBackColor = true;
            this.radioButtonSingle.CheckedChanged += new System.EventHandler(this.radioButtonSingle_CheckedChanged);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(147, 241);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(129, 23);
            this.button1.TabIndex = 42;
            this.button1.Text = "Accept";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(14, 241);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 43;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.InitialImage = Properties.Resources.SingleCarriageway;
            this.pictureBox1.Location = new System.Drawing.Point(0, 28);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(261, 70);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 13;
            this.pictureBox1.TabStop = false;
            // 
            // EdgeLines
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(288, 276);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.labelRI);
            this.Controls.Add(this.labelLI);
            this.Controls.Add(this.labelRO);
            this.Controls.Add(this.labelLO);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBoxRI);
            this.Controls.Add(this.comboBoxRO);
            this.Controls.Add(this.comboBoxLI);
            this.Controls.Add(this.comboBoxLO);
            this.Controls.Add(this.groupBox2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EdgeLines";
            this.Text = "Edge lines select";
            this.Load += new System.EventHandler(this.EdgeLines_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
