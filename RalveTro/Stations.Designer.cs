namespace RalveTro
{
    partial class Stations
    {
        private System.Windows.Forms.Button buttonProfile;
        private System.Windows.Forms.Button buttonAlignment;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonSTA;
        private System.Windows.Forms.Button buttonStep;
        private System.Windows.Forms.Button buttonInteractiveFree;
        private System.Windows.Forms.ListView listViewStations;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem removeEntryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editEntryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortByStationsToolStripMenuItem1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem manageToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem autoToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stationStepToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alignmentKeyPointsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem profileAlignmentKeyPointsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem superelevationKeyPointsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fromExternalASCIIFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem manualToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem interactivlyDefineStationwidthToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sortByStationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem filterBasedOnMinDistanceToolStripMenuItem;
        private System.Windows.Forms.Label labelHCL;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem removeDuplicatesToolStripMenuItem;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Stations));
            this.buttonProfile = new System.Windows.Forms.Button();
            this.buttonAlignment = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonSTA = new System.Windows.Forms.Button();
            this.buttonStep = new System.Windows.Forms.Button();
            this.buttonInteractiveFree = new System.Windows.Forms.Button();
            this.listViewStations = new System.Windows.Forms.ListView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removeEntryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editEntryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByStationsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.manageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripSeparator();
            this.closeToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.autoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stationStepToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alignmentKeyPointsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.profileAlignmentKeyPointsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.superelevationKeyPointsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fromExternalASCIIFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.manualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.interactivlyDefineStationwidthToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sortByStationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.filterBasedOnMinDistanceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.removeDuplicatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.labelHCL = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.button5 = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.contextMenuStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonProfile
            // 
            this.buttonProfile.Location = new System.Drawing.Point(13, 60);
            this.buttonProfile.Name = "buttonProfile";
            this.buttonProfile.Size = new System.Drawing.Size(100, 23);
            this.buttonProfile.TabIndex = 1;
            this.buttonProfile.Text = "Profile alignment";
            this.buttonProfile.UseVisualStyleBackColor = true;
            this.buttonProfile.Click += new System.EventHandler(this.buttonProfile_Click);
            // 
            // buttonAlignment
            // 
            this.buttonAlignment.Location = new System.Drawing.Point(13, 19);
            this.buttonAlignment.Name = "buttonAlignment";
            this.buttonAlignment.Size = new System.Drawing.Size(100, 23);
            this.buttonAlignment.TabIndex = 0;
            this.buttonAlignment.Text = "Alignment";
            this.buttonAlignment.UseVisualStyleBackColor = true;
            this.buttonAlignment.Click += new System.EventHandler(this.buttonAlignment_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.FlatAppearance.BorderSize = 3;
            this.buttonSave.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonSave.ForeColor = System.Drawing.Color.FromArgb(0, 192, 0);
            this.buttonSave.Location = new System.Drawing.Point(153, 500);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(111, 23);
            this.buttonSave.TabIndex = 6;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonSTA
            // 
            this.buttonSTA.Location = new System.Drawing.Point(7, 29);
            this.buttonSTA.Name = "buttonSTA";
            this.buttonSTA.Size = new System.Drawing.Size(111, 23);
            this.buttonSTA.TabIndex = 3;
            this.buttonSTA.Text = "From ASCII file";
            this.buttonSTA.UseVisualStyleBackColor = true;
            this.buttonSTA.Click += new System.EventHandler(this.buttonSTA_Click);
            // 
            // buttonStep
            // 
            this.buttonStep.Location = new System.Drawing.Point(7, 82);
            this.buttonStep.Name = "buttonStep";
            this.buttonStep.Size = new System.Drawing.Size(111, 23);
            this.buttonStep.TabIndex = 4;
            this.buttonStep.Text = "Station step";
            this.buttonStep.UseVisualStyleBackColor = true;
            this.buttonStep.Click += new System.EventHandler(this.buttonStep_Click);
            // 
            // buttonInteractiveFree
            // 
            this.buttonInteractiveFree.Location = new System.Drawing.Point(7, 135);
            this.buttonInteractiveFree.Name = "buttonInteractiveFree";
            this.buttonInteractiveFree.Size = new System.Drawing.Size(111, 23);
            this.buttonInteractiveFree.TabIndex = 5;
            this.buttonInteractiveFree.Text = "Manual add";
            this.buttonInteractiveFree.UseVisualStyleBackColor = true;
            this.buttonInteractiveFree.Click += new System.EventHandler(this.buttonInteractiveFree_Click);
            // 
            // listViewStations
            // 
            this.listViewStations.AllowColumnReorder = true;
            this.listViewStations.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listViewStations.ContextMenuStrip = this.contextMenuStrip1;
            this.listViewStations.Cursor = System.Windows.Forms.Cursors.Hand;
            this.listViewStations.FullRowSelect = true;
            this.listViewStations.GridLines = true;
            this.listViewStations.HideSelection = false;
            this.listViewStations.LabelEdit = true;
            this.listViewStations.Location = new System.Drawing.Point(13, 37);
            this.listViewStations.MultiSelect = false;
            this.listViewStations.Name = "listViewStations";
            this.listViewStations.Size = new System.Drawing.Size(120, 564);
            this.listViewStations.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewStations.TabIndex = 23;
            this.listViewStations.UseCompatibleStateImageBehavior = false;
            this.listViewStations.View = System.Windows.Forms.View.Details;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeEntryToolStripMenuItem,
            this.editEntryToolStripMenuItem,
            this.sortByStationsToolStripMenuItem1});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(156, 70);
            // 
            // removeEntryToolStripMenuItem
            // 
            this.removeEntryToolStripMenuItem.Name = "removeEntryToolStripMenuItem";
            this.removeEntryToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.removeEntryToolStripMenuItem.Text = "Remove entry";
            this.removeEntryToolStripMenuItem.Click += new System.EventHandler(this.removeEntryToolStripMenuItem_Click);
            // 
            // editEntryToolStripMenuItem
            // 
            this.editEntryToolStripMenuItem.Name = "editEntryToolStripMenuItem";
            this.editEntryToolStripMenuItem.Size = new System.Drawing.Size(155, 22);
            this.editEntryToolStripMenuItem.Text = "Edit entry";
            this.editEntryToolStripMenuItem.Click += new System.EventHandler(this.editEntryToolStripMenuItem_Click);
            // 
            // sortByStationsToolStripMenuItem1
            // 
            this.sortByStationsToolStripMenuItem1.Name = "sortByStationsToolStripMenuItem1";
            this.sortByStationsToolStripMenuItem1.Size = new System.Drawing.Size(155, 22);
            this.sortByStationsToolStripMenuItem1.Text = "Sort by stations";
            this.sortByStationsToolStripMenuItem1.Click += new System.EventHandler(this.sortByStationsToolStripMenuItem1_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.manageToolStripMenuItem,
            this.autoToolStripMenuItem,
            this.manualToolStripMenuItem,
            this.toolsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(280, 24);
            this.menuStrip1.TabIndex = 14;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // manageToolStripMenuItem
            // 
            this.manageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.closeToolStripMenuItem,
            this.closeToolStripMenuItem1});
            this.manageToolStripMenuItem.Name = "manageToolStripMenuItem";
            this.manageToolStripMenuItem.Size = new System.Drawing.Size(62, 20);
            this.manageToolStripMenuItem.Text = "Manage";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.L)));
            this.openToolStripMenuItem.Size = new System.Drawing.Size(178, 22);
            this.openToolStripMenuItem.Text = "Open";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.S)));
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(178, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(175, 6);
            // 
            // closeToolStripMenuItem1
            // 
            this.closeToolStripMenuItem1.Name = "closeToolStripMenuItem1";
            this.closeToolStripMenuItem1.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Shift) 
            | System.Windows.Forms.Keys.Q)));
            this.closeToolStripMenuItem1.Size = new System.Drawing.Size(178, 22);
            this.closeToolStripMenuItem1.Text = "Close";
            this.closeToolStripMenuItem1.Click += new System.EventHandler(this.closeToolStripMenuItem1_Click);
            // 
            // autoToolStripMenuItem
            // 
            this.autoToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.stationStepToolStripMenuItem,
            this.alignmentKeyPointsToolStripMenuItem,
            this.profileAlignmentKeyPointsToolStripMenuItem,
            this.superelevationKeyPointsToolStripMenuItem,
            this.fromExternalASCIIFileToolStripMenuItem});
            this.autoToolStripMenuItem.Name = "autoToolStripMenuItem";
            this.autoToolStripMenuItem.Size = new System.Drawing.Size(45, 20);
            this.autoToolStripMenuItem.Text = "Auto";
            // 
            // stationStepToolStripMenuItem
            // 
            this.stationStepToolStripMenuItem.Name = "stationStepToolStripMenuItem";
            this.stationStepToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.stationStepToolStripMenuItem.Text = "Station step";
            this.stationStepToolStripMenuItem.Click += new System.EventHandler(this.stationStepToolStripMenuItem_Click);
            // 
            // alignmentKeyPointsToolStripMenuItem
            // 
            this.alignmentKeyPointsToolStripMenuItem.Name = "alignmentKeyPointsToolStripMenuItem";
            this.alignmentKeyPointsToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.alignmentKeyPointsToolStripMenuItem.Text = "Alignment key points";
            this.alignmentKeyPointsToolStripMenuItem.Click += new System.EventHandler(this.alignmentKeyPointsToolStripMenuItem_Click);
            // 
            // profileAlignmentKeyPointsToolStripMenuItem
            // 
            this.profileAlignmentKeyPointsToolStripMenuItem.Name = "profileAlignmentKeyPointsToolStripMenuItem";
            this.profileAlignmentKeyPointsToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.profileAlignmentKeyPointsToolStripMenuItem.Text = "Profile alignment key points";
            this.profileAlignmentKeyPointsToolStripMenuItem.Click += new System.EventHandler(this.profileAlignmentKeyPointsToolStripMenuItem_Click);
            // 
            // superelevationKeyPointsToolStripMenuItem
            // 
            this.superelevationKeyPointsToolStripMenuItem.Name = "superelevationKeyPointsToolStripMenuItem";
            this.superelevationKeyPointsToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.superelevationKeyPointsToolStripMenuItem.Text = "Superelevation key points";
            this.superelevationKeyPointsToolStripMenuItem.Click += new System.EventHandler(this.superelevationKeyPointsToolStripMenuItem_Click);
            // 
            // fromExternalASCIIFileToolStripMenuItem
            // 
            this.fromExternalASCIIFileToolStripMenuItem.Name = "fromExternalASCIIFileToolStripMenuItem";
            this.fromExternalASCIIFileToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.fromExternalASCIIFileToolStripMenuItem.Text = "From external ASCII file";
            this.fromExternalASCIIFileToolStripMenuItem.Click += new System.EventHandler(this.fromExternalASCIIFileToolStripMenuItem_Click);
            // 
            // manualToolStripMenuItem
            // 
            this.manualToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.interactivlyDefineStationwidthToolStripMenuItem});
            this.manualToolStripMenuItem.Name = "manualToolStripMenuItem";
            this.manualToolStripMenuItem.Size = new System.Drawing.Size(59, 20);
            this.manualToolStripMenuItem.Text = "Manual";
            // 
            // interactivlyDefineStationwidthToolStripMenuItem
            // 
            this.interactivlyDefineStationwidthToolStripMenuItem.Name = "interactivlyDefineStationwidthToolStripMenuItem";
            this.interactivlyDefineStationwidthToolStripMenuItem.Size = new System.Drawing.Size(207, 22);
            this.interactivlyDefineStationwidthToolStripMenuItem.Text = "Interactivly define station";
            this.interactivlyDefineStationwidthToolStripMenuItem.Click += new System.EventHandler(this.interactivlyDefineStationwidthToolStripMenuItem_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sortByStationsToolStripMenuItem,
            this.filterBasedOnMinDistanceToolStripMenuItem,
            this.toolStripSeparator1,
            this.removeDuplicatesToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.toolsToolStripMenuItem.Text = "Tools";
            // 
            // sortByStationsToolStripMenuItem
            // 
            this.sortByStationsToolStripMenuItem.Name = "sortByStationsToolStripMenuItem";
            this.sortByStationsToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            this.sortByStationsToolStripMenuItem.Text = "Sort ascending";
            this.sortByStationsToolStripMenuItem.Click += new System.EventHandler(this.sortByStationsToolStripMenuItem_Click);
            // 
            // filterBasedOnMinDistanceToolStripMenuItem
            // 
            this.filterBasedOnMinDistanceToolStripMenuItem.Name = "filterBasedOnMinDistanceToolStripMenuItem";
            this.filterBasedOnMinDistanceToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            this.filterBasedOnMinDistanceToolStripMenuItem.Text = "Filter based on min. distance";
            this.filterBasedOnMinDistanceToolStripMenuItem.Click += new System.EventHandler(this.filterBasedOnMinDistanceToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(222, 6);
            // 
            // removeDuplicatesToolStripMenuItem
            // 
            this.removeDuplicatesToolStripMenuItem.Name = "removeDuplicatesToolStripMenuItem";
            this.removeDuplicatesToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            this.removeDuplicatesToolStripMenuItem.Text = "Remove duplicates";
            this.removeDuplicatesToolStripMenuItem.Click += new System.EventHandler(this.removeDuplicatesToolStripMenuItem_Click);
            // 
            // labelHCL
            // 
            this.labelHCL.AutoSize = true;
            this.labelHCL.Location = new System.Drawing.Point(13, 605);
            this.labelHCL.Name = "labelHCL";
            this.labelHCL.Size = new System.Drawing.Size(16, 13);
            this.labelHCL.TabIndex = 24;
            this.labelHCL.Text = "...";
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.Black;
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.button1.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.button1.Location = new System.Drawing.Point(193, 37);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(53, 20);
            this.button1.TabIndex = 8;
            this.button1.Text = "Filter";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(13, 101);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(100, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "Superelevation";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.button2);
            this.groupBox1.Controls.Add(this.buttonProfile);
            this.groupBox1.Controls.Add(this.buttonAlignment);
            this.groupBox1.Location = new System.Drawing.Point(146, 68);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(123, 139);
            this.groupBox1.TabIndex = 27;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Design data";
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(7, 188);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(111, 23);
            this.button3.TabIndex = 28;
            this.button3.Text = "Station/offset labels";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button4
            // 
            this.button4.ForeColor = System.Drawing.Color.Blue;
            this.button4.Location = new System.Drawing.Point(153, 578);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(111, 23);
            this.button4.TabIndex = 29;
            this.button4.Text = "Apply in drawing";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // button5
            // 
            this.button5.Location = new System.Drawing.Point(7, 241);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(111, 23);
            this.button5.TabIndex = 30;
            this.button5.Text = "Layout labels";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.button5);
            this.groupBox2.Controls.Add(this.buttonSTA);
            this.groupBox2.Controls.Add(this.buttonInteractiveFree);
            this.groupBox2.Controls.Add(this.buttonStep);
            this.groupBox2.Controls.Add(this.button3);
            this.groupBox2.Location = new System.Drawing.Point(146, 213);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(124, 278);
            this.groupBox2.TabIndex = 31;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Inputs";
            // 
            // Stations
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(280, 620);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.labelHCL);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.listViewStations);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.groupBox2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(296, 659);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(296, 659);
            this.Name = "Stations";
            this.Text = "Special stations organizer";
            this.Load += new System.EventHandler(this.Stations_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
