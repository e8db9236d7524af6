namespace LorraLix
{
    partial class SurfaceManager
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.surfacesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.createTINThroughTirangulationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.renameToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.eraseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.overlapSurfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripComboBoxOverlap = new System.Windows.Forms.ToolStripComboBox();
            this.combineSurfacesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator16 = new System.Windows.Forms.ToolStripSeparator();
            this.createOffsetedSurfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.exportToLandXMLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.dataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.areaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.convertToPointsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.volumeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.surfaceVolumeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.calculateCutFillToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.generatePointsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showTriangleFacesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showSurfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.borderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
            this.createFilteredTriangleFacesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.surfaceEditorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.fitBreaklinesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.filterTrianglesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.rainfallToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.waterdopPathToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.watershedsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.addPointsToSurfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.add3dPolylineToSurfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.updateSurfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.createContoursIsolinesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonNew = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonRename = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator17 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.surfaceReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.areaToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator19 = new System.Windows.Forms.ToolStripSeparator();
            this.displayTINToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.encircleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator18 = new System.Windows.Forms.ToolStripSeparator();
            this.renameToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteSurfaceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.surfacesToolStripMenuItem,
            this.dataToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.toolsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(260, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.MouseEnter += new System.EventHandler(this.menuStrip1_MouseEnter);
            // 
            // surfacesToolStripMenuItem
            // 
            this.surfacesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.createTINThroughTirangulationToolStripMenuItem,
            this.toolStripSeparator2,
            this.renameToolStripMenuItem,
            this.eraseToolStripMenuItem,
            this.toolStripSeparator3,
            this.overlapSurfaceToolStripMenuItem,
            this.toolStripSeparator16,
            this.createOffsetedSurfaceToolStripMenuItem,
            this.toolStripSeparator12,
            this.exportToLandXMLToolStripMenuItem,
            this.toolStripSeparator1,
            this.quitToolStripMenuItem});
            this.surfacesToolStripMenuItem.Name = "surfacesToolStripMenuItem";
            this.surfacesToolStripMenuItem.Text = "Surfaces";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Text = "New";
            this.newToolStripMenuItem.Click += new System.EventHandler(this.newToolStripMenuItem_Click);
            // 
            // createTINThroughTirangulationToolStripMenuItem
            // 
            this.createTINThroughTirangulationToolStripMenuItem.Name = "createTINThroughTirangulationToolStripMenuItem";
            this.createTINThroughTirangulationToolStripMenuItem.Text = "Create TIN through triangulation";
            this.createTINThroughTirangulationToolStripMenuItem.Click += new System.EventHandler(this.createTINThroughTirangulationToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // renameToolStripMenuItem
            // 
            this.renameToolStripMenuItem.Name = "renameToolStripMenuItem";
            this.renameToolStripMenuItem.Text = "Rename";
            this.renameToolStripMenuItem.Click += new System.EventHandler(this.renameToolStripMenuItem_Click);
            // 
            // eraseToolStripMenuItem
            // 
            this.eraseToolStripMenuItem.Name = "eraseToolStripMenuItem";
            this.eraseToolStripMenuItem.Text = "Erase";
            this.eraseToolStripMenuItem.Click += new System.EventHandler(this.eraseToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // overlapSurfaceToolStripMenuItem
            // 
            this.overlapSurfaceToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripComboBoxOverlap,
            this.combineSurfacesToolStripMenuItem});
            this.overlapSurfaceToolStripMenuItem.Name = "overlapSurfaceToolStripMenuItem";
            this.overlapSurfaceToolStripMenuItem.Text = "Overlap with surface";
            // 
            // toolStripComboBoxOverlap
            // 
            this.toolStripComboBoxOverlap.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxOverlap.Name = "toolStripComboBoxOverlap";
            // 
            // combineSurfacesToolStripMenuItem
            // 
            this.combineSurfacesToolStripMenuItem.Name = "combineSurfacesToolStripMenuItem";
            this.combineSurfacesToolStripMenuItem.Text = "Combine surfaces";
            this.combineSurfacesToolStripMenuItem.Click += new System.EventHandler(this.combineSurfacesToolStripMenuItem_Click);
            // 
            // toolStripSeparator16
            // 
            this.toolStripSeparator16.Name = "toolStripSeparator16";
            // 
            // createOffsetedSurfaceToolStripMenuItem
            // 
            this.createOffsetedSurfaceToolStripMenuItem.Name = "createOffsetedSurfaceToolStripMenuItem";
            this.createOffsetedSurfaceToolStripMenuItem.Text = "Create offset surface";
            this.createOffsetedSurfaceToolStripMenuItem.Click += new System.EventHandler(this.createOffsetedSurfaceToolStripMenuItem_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            // 
            // exportToLandXMLToolStripMenuItem
            // 
            this.exportToLandXMLToolStripMenuItem.Name = "exportToLandXMLToolStripMenuItem";
            this.exportToLandXMLToolStripMenuItem.Text = "Export to LandXML";
            this.exportToLandXMLToolStripMenuItem.Click += new System.EventHandler(this.exportToLandXMLToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // quitToolStripMenuItem
            // 
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            this.quitToolStripMenuItem.Text = "Quit";
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // dataToolStripMenuItem
            // 
            this.dataToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.areaToolStripMenuItem,
            this.convertToPointsToolStripMenuItem,
            this.toolStripSeparator5,
            this.volumeToolStripMenuItem,
            this.toolStripSeparator14,
            this.generatePointsToolStripMenuItem});
            this.dataToolStripMenuItem.Name = "dataToolStripMenuItem";
            this.dataToolStripMenuItem.Text = "Data";
            // 
            // areaToolStripMenuItem
            // 
            this.areaToolStripMenuItem.Name = "areaToolStripMenuItem";
            this.areaToolStripMenuItem.Text = "Area";
            this.areaToolStripMenuItem.Click += new System.EventHandler(this.areaToolStripMenuItem_Click);
            // 
            // convertToPointsToolStripMenuItem
            // 
            this.convertToPointsToolStripMenuItem.Name = "convertToPointsToolStripMenuItem";
            this.convertToPointsToolStripMenuItem.Text = "Surface report";
            this.convertToPointsToolStripMenuItem.Click += new System.EventHandler(this.convertToPointsToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            // 
            // volumeToolStripMenuItem
            // 
            this.volumeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.surfaceVolumeToolStripMenuItem,
            this.toolStripSeparator11,
            this.toolStripComboBox,
            this.calculateCutFillToolStripMenuItem});
            this.volumeToolStripMenuItem.Name = "volumeToolStripMenuItem";
            this.volumeToolStripMenuItem.Text = "Volume";
            // 
            // surfaceVolumeToolStripMenuItem
            // 
            this.surfaceVolumeToolStripMenuItem.Name = "surfaceVolumeToolStripMenuItem";
            this.surfaceVolumeToolStripMenuItem.Text = "Volume to Z=0 plane";
            this.surfaceVolumeToolStripMenuItem.Click += new System.EventHandler(this.surfaceVolumeToolStripMenuItem_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            // 
            // toolStripComboBox
            // 
            this.toolStripComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBox.Name = "toolStripComboBox";
            // 
            // calculateCutFillToolStripMenuItem
            // 
            this.calculateCutFillToolStripMenuItem.Name = "calculateCutFillToolStripMenuItem";
            this.calculateCutFillToolStripMenuItem.Text = "Calculate cut/fill";
            this.calculateCutFillToolStripMenuItem.Click += new System.EventHandler(this.calculateCutFillToolStripMenuItem_Click);
            // 
            // toolStripSeparator14
            // 
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            // 
            // generatePointsToolStripMenuItem
            // 
            this.generatePointsToolStripMenuItem.Name = "generatePointsToolStripMenuItem";
            this.generatePointsToolStripMenuItem.Text = "Generate points";
            this.generatePointsToolStripMenuItem.Click += new System.EventHandler(this.generatePointsToolStripMenuItem_Click);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showTriangleFacesToolStripMenuItem,
            this.showSurfaceToolStripMenuItem,
            this.toolStripMenuItem1,
            this.toolStripSeparator13,
            this.borderToolStripMenuItem,
            this.toolStripSeparator15,
            this.createFilteredTriangleFacesToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Text = "View";
            // 
            // showTriangleFacesToolStripMenuItem
            // 
            this.showTriangleFacesToolStripMenuItem.Name = "showTriangleFacesToolStripMenuItem";
            this.showTriangleFacesToolStripMenuItem.Text = "Show TIN (3D faces)";
            this.showTriangleFacesToolStripMenuItem.Click += new System.EventHandler(this.showTriangleFacesToolStripMenuItem_Click);
            // 
            // showSurfaceToolStripMenuItem
            // 
            this.showSurfaceToolStripMenuItem.Name = "showSurfaceToolStripMenuItem";
            this.showSurfaceToolStripMenuItem.Text = "Show surface (preview)";
            this.showSurfaceToolStripMenuItem.Click += new System.EventHandler(this.showSurfaceToolStripMenuItem_Click_1);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Text = "Surface data";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            // 
            // borderToolStripMenuItem
            // 
            this.borderToolStripMenuItem.Name = "borderToolStripMenuItem";
            this.borderToolStripMenuItem.Text = "Border";
            this.borderToolStripMenuItem.Click += new System.EventHandler(this.borderToolStripMenuItem_Click_1);
            // 
            // toolStripSeparator15
            // 
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            // 
            // createFilteredTriangleFacesToolStripMenuItem
            // 
            this.createFilteredTriangleFacesToolStripMenuItem.Name = "createFilteredTriangleFacesToolStripMenuItem";
            this.createFilteredTriangleFacesToolStripMenuItem.Text = "Band faces (elevation range)";
            this.createFilteredTriangleFacesToolStripMenuItem.Click += new System.EventHandler(this.createFilteredTriangleFacesToolStripMenuItem_Click);
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.surfaceEditorToolStripMenuItem,
            this.toolStripSeparator6,
            this.fitBreaklinesToolStripMenuItem,
            this.filterTrianglesToolStripMenuItem,
            this.toolStripSeparator7,
            this.rainfallToolStripMenuItem,
            this.waterdopPathToolStripMenuItem,
            this.watershedsToolStripMenuItem,
            this.toolStripSeparator8,
            this.addPointsToSurfaceToolStripMenuItem,
            this.add3dPolylineToSurfaceToolStripMenuItem,
            this.toolStripSeparator9,
            this.updateSurfaceToolStripMenuItem,
            this.toolStripSeparator10,
            this.createContoursIsolinesToolStripMenuItem});
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            this.toolsToolStripMenuItem.Text = "Tools";
            // 
            // surfaceEditorToolStripMenuItem
            // 
            this.surfaceEditorToolStripMenuItem.Name = "surfaceEditorToolStripMenuItem";
            this.surfaceEditorToolStripMenuItem.Text = "Surface editor";
            this.surfaceEditorToolStripMenuItem.Click += new System.EventHandler(this.surfaceEditorToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            // 
            // fitBreaklinesToolStripMenuItem
            // 
            this.fitBreaklinesToolStripMenuItem.Name = "fitBreaklinesToolStripMenuItem";
            this.fitBreaklinesToolStripMenuItem.Text = "Fit breaklines";
            this.fitBreaklinesToolStripMenuItem.Click += new System.EventHandler(this.fitBreaklinesToolStripMenuItem_Click);
            // 
            // filterTrianglesToolStripMenuItem
            // 
            this.filterTrianglesToolStripMenuItem.Name = "filterTrianglesToolStripMenuItem";
            this.filterTrianglesToolStripMenuItem.Text = "Filter triangles";
            this.filterTrianglesToolStripMenuItem.Click += new System.EventHandler(this.filterTrianglesToolStripMenuItem_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            // 
            // rainfallToolStripMenuItem
            // 
            this.rainfallToolStripMenuItem.Name = "rainfallToolStripMenuItem";
            this.rainfallToolStripMenuItem.Text = "Rainfall";
            this.rainfallToolStripMenuItem.Click += new System.EventHandler(this.rainfallToolStripMenuItem_Click);
            // 
            // waterdopPathToolStripMenuItem
            // 
            this.waterdopPathToolStripMenuItem.Name = "waterdopPathToolStripMenuItem";
            this.waterdopPathToolStripMenuItem.Text = "Waterdrop path";
            this.waterdopPathToolStripMenuItem.Click += new System.EventHandler(this.waterdopPathToolStripMenuItem_Click);
            // 
            // watershedsToolStripMenuItem
            // 
            this.watershedsToolStripMenuItem.Name = "watershedsToolStripMenuItem";
            this.watershedsToolStripMenuItem.Text = "Watersheds";
            this.watershedsToolStripMenuItem.Click += new System.EventHandler(this.watershedsToolStripMenuItem_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            // 
            // addPointsToSurfaceToolStripMenuItem
            // 
            this.addPointsToSurfaceToolStripMenuItem.Name = "addPointsToSurfaceToolStripMenuItem";
            this.addPointsToSurfaceToolStripMenuItem.Text = "Add points to surface";
            this.addPointsToSurfaceToolStripMenuItem.Click += new System.EventHandler(this.AddPointsToSurfaceToolStripMenuItem_Click);
            // 
            // add3dPolylineToSurfaceToolStripMenuItem
            // 
            this.add3dPolylineToSurfaceToolStripMenuItem.Name = "add3dPolylineToSurfaceToolStripMenuItem";
            this.add3dPolylineToSurfaceToolStripMenuItem.Text = "Add 3D polyline to surface";
            this.add3dPolylineToSurfaceToolStripMenuItem.Click += new System.EventHandler(this.add3dPolylineToSurfaceToolStripMenuItem_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            // 
            // updateSurfaceToolStripMenuItem
            // 
            this.updateSurfaceToolStripMenuItem.Name = "updateSurfaceToolStripMenuItem";
            this.updateSurfaceToolStripMenuItem.Text = "Update surface";
            this.updateSurfaceToolStripMenuItem.Click += new System.EventHandler(this.updateSurfaceToolStripMenuItem_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            // 
            // createContoursIsolinesToolStripMenuItem
            // 
            this.createContoursIsolinesToolStripMenuItem.Name = "createContoursIsolinesToolStripMenuItem";
            this.createContoursIsolinesToolStripMenuItem.Text = "Create contours (isolines)";
            this.createContoursIsolinesToolStripMenuItem.Click += new System.EventHandler(this.createContoursIsolinesToolStripMenuItem_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonNew,
            this.toolStripButton3,
            this.toolStripSeparator4,
            this.toolStripButtonRename,
            this.toolStripButtonDelete,
            this.toolStripSeparator17,
            this.toolStripButton2,
            this.toolStripButton1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(260, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.MouseEnter += new System.EventHandler(this.toolStrip1_MouseEnter);
            // 
            // toolStripButtonNew
            // 
            this.toolStripButtonNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonNew.Name = "toolStripButtonNew";
            this.toolStripButtonNew.Text = "New";
            this.toolStripButtonNew.Click += new System.EventHandler(this.toolStripButtonNew_Click);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Text = "TIN";
            this.toolStripButton3.Click += new System.EventHandler(this.toolStripButton3_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            // 
            // toolStripButtonRename
            // 
            this.toolStripButtonRename.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonRename.Name = "toolStripButtonRename";
            this.toolStripButtonRename.Text = "Rename";
            this.toolStripButtonRename.Click += new System.EventHandler(this.toolStripButtonRename_Click);
            // 
            // toolStripButtonDelete
            // 
            this.toolStripButtonDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonDelete.Name = "toolStripButtonDelete";
            this.toolStripButtonDelete.Text = "Delete";
            this.toolStripButtonDelete.Click += new System.EventHandler(this.toolStripButtonDelete_Click);
            // 
            // toolStripSeparator17
            // 
            this.toolStripSeparator17.Name = "toolStripSeparator17";
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Text = "Show TIN";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Text = "Refresh";
            this.toolStripButton1.Click += new System.EventHandler(this.ToolStripButton1_Click_1);
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.Location = new System.Drawing.Point(3, 52);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(254, 20);
            this.textBox1.TabIndex = 2;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // listBox1
            // 
            this.listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listBox1.ContextMenuStrip = this.contextMenuStrip1;
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(3, 76);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(254, 329);
            this.listBox1.TabIndex = 3;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            this.listBox1.MouseEnter += new System.EventHandler(this.listBox1_MouseEnter);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.surfaceReportToolStripMenuItem,
            this.areaToolStripMenuItem1,
            this.toolStripSeparator19,
            this.displayTINToolStripMenuItem,
            this.encircleToolStripMenuItem,
            this.toolStripSeparator18,
            this.renameToolStripMenuItem1,
            this.deleteSurfaceToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(160, 148);
            // 
            // surfaceReportToolStripMenuItem
            // 
            this.surfaceReportToolStripMenuItem.Name = "surfaceReportToolStripMenuItem";
            this.surfaceReportToolStripMenuItem.Text = "Surface report";
            this.surfaceReportToolStripMenuItem.Click += new System.EventHandler(this.surfaceReportToolStripMenuItem_Click);
            // 
            // areaToolStripMenuItem1
            // 
            this.areaToolStripMenuItem1.Name = "areaToolStripMenuItem1";
            this.areaToolStripMenuItem1.Text = "Area";
            this.areaToolStripMenuItem1.Click += new System.EventHandler(this.areaToolStripMenuItem1_Click);
            // 
            // toolStripSeparator19
            // 
            this.toolStripSeparator19.Name = "toolStripSeparator19";
            // 
            // displayTINToolStripMenuItem
            // 
            this.displayTINToolStripMenuItem.Name = "displayTINToolStripMenuItem";
            this.displayTINToolStripMenuItem.Text = "Display TIN";
            this.displayTINToolStripMenuItem.Click += new System.EventHandler(this.displayTINToolStripMenuItem_Click);
            // 
            // encircleToolStripMenuItem
            // 
            this.encircleToolStripMenuItem.Name = "encircleToolStripMenuItem";
            this.encircleToolStripMenuItem.Text = "Border";
            this.encircleToolStripMenuItem.Click += new System.EventHandler(this.encircleToolStripMenuItem_Click);
            // 
            // toolStripSeparator18
            // 
            this.toolStripSeparator18.Name = "toolStripSeparator18";
            // 
            // renameToolStripMenuItem1
            // 
            this.renameToolStripMenuItem1.Name = "renameToolStripMenuItem1";
            this.renameToolStripMenuItem1.Text = "Rename";
            this.renameToolStripMenuItem1.Click += new System.EventHandler(this.renameToolStripMenuItem1_Click);
            // 
            // deleteSurfaceToolStripMenuItem
            // 
            this.deleteSurfaceToolStripMenuItem.Name = "deleteSurfaceToolStripMenuItem";
            this.deleteSurfaceToolStripMenuItem.Text = "Delete surface";
            this.deleteSurfaceToolStripMenuItem.Click += new System.EventHandler(this.deleteSurfaceToolStripMenuItem_Click);
            // 
            // SurfaceManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(260, 411);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MainMenuStrip = this.menuStrip1;
            this.MinimumSize = new System.Drawing.Size(200, 200);
            this.Name = "SurfaceManager";
            this.Text = "Surface Manager";
            this.Activated += new System.EventHandler(this.SurfaceManager_Activated);
            this.Deactivate += new System.EventHandler(this.SurfaceManager_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SurfaceManager_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SurfaceManager_FormClosed);
            this.Load += new System.EventHandler(this.SurfaceManager_Load);
            this.SizeChanged += new System.EventHandler(this.SurfaceManager_SizeChanged);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SurfaceManager_MouseDown);
            this.MouseEnter += new System.EventHandler(this.SurfaceManager_MouseEnter);
            this.MouseHover += new System.EventHandler(this.SurfaceManager_MouseHover);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
