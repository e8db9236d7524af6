namespace RalveTro
{
    partial class Superelevation
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelAlignment;
        private System.Windows.Forms.RadioButton radioButtonPlanar;
        private System.Windows.Forms.RadioButton radioButtonCrowned;
        private System.Windows.Forms.ListView listViewScheme;
        private System.Windows.Forms.ColumnHeader columnHeaderStation;
        private System.Windows.Forms.ColumnHeader columnHeaderLeft;
        private System.Windows.Forms.ColumnHeader columnHeaderRight;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonDraw;
        private System.Windows.Forms.Button button2;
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
            this.label1 = new System.Windows.Forms.Label();
            this.labelAlignment = new System.Windows.Forms.Label();
            this.radioButtonPlanar = new System.Windows.Forms.RadioButton();
            this.radioButtonCrowned = new System.Windows.Forms.RadioButton();
            this.listViewScheme = new System.Windows.Forms.ListView();
            this.columnHeaderStation = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderLeft = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderRight = new System.Windows.Forms.ColumnHeader();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonDraw = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Alignment:";
            // 
            // labelAlignment
            // 
            this.labelAlignment.AutoSize = true;
            this.labelAlignment.Location = new System.Drawing.Point(74, 12);
            this.labelAlignment.Name = "labelAlignment";
            this.labelAlignment.Size = new System.Drawing.Size(10, 13);
            this.labelAlignment.TabIndex = 1;
            this.labelAlignment.Text = "-";
            // 
            // radioButtonPlanar
            // 
            this.radioButtonPlanar.AutoSize = true;
            this.radioButtonPlanar.Checked = true;
            this.radioButtonPlanar.Location = new System.Drawing.Point(12, 34);
            this.radioButtonPlanar.Name = "radioButtonPlanar";
            this.radioButtonPlanar.Size = new System.Drawing.Size(57, 17);
            this.radioButtonPlanar.TabIndex = 2;
            this.radioButtonPlanar.TabStop = true;
            this.radioButtonPlanar.Text = "Planar";
            this.radioButtonPlanar.UseVisualStyleBackColor = true;
            this.radioButtonPlanar.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonCrowned
            // 
            this.radioButtonCrowned.AutoSize = true;
            this.radioButtonCrowned.Location = new System.Drawing.Point(100, 34);
            this.radioButtonCrowned.Name = "radioButtonCrowned";
            this.radioButtonCrowned.Size = new System.Drawing.Size(68, 17);
            this.radioButtonCrowned.TabIndex = 3;
            this.radioButtonCrowned.Text = "Crowned";
            this.radioButtonCrowned.UseVisualStyleBackColor = true;
            this.radioButtonCrowned.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // listViewScheme
            // 
            this.listViewScheme.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderStation,
            this.columnHeaderLeft,
            this.columnHeaderRight});
            this.listViewScheme.FullRowSelect = true;
            this.listViewScheme.GridLines = true;
            this.listViewScheme.Location = new System.Drawing.Point(12, 57);
            this.listViewScheme.Name = "listViewScheme";
            this.listViewScheme.Size = new System.Drawing.Size(300, 240);
            this.listViewScheme.TabIndex = 4;
            this.listViewScheme.UseCompatibleStateImageBehavior = false;
            this.listViewScheme.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderStation
            // 
            this.columnHeaderStation.Text = "Station";
            this.columnHeaderStation.Width = 100;
            // 
            // columnHeaderLeft
            // 
            this.columnHeaderLeft.Text = "Left [%]";
            this.columnHeaderLeft.Width = 90;
            // 
            // columnHeaderRight
            // 
            this.columnHeaderRight.Text = "Right [%]";
            this.columnHeaderRight.Width = 90;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(12, 306);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(90, 23);
            this.buttonSave.TabIndex = 5;
            this.buttonSave.Text = "Save pattern";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonDraw
            // 
            this.buttonDraw.Location = new System.Drawing.Point(108, 306);
            this.buttonDraw.Name = "buttonDraw";
            this.buttonDraw.Size = new System.Drawing.Size(90, 23);
            this.buttonDraw.TabIndex = 6;
            this.buttonDraw.Text = "Draw diagram";
            this.buttonDraw.UseVisualStyleBackColor = true;
            this.buttonDraw.Click += new System.EventHandler(this.buttonDraw_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(237, 306);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 7;
            this.button2.Text = "Close";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // Superelevation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(324, 341);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.buttonDraw);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.listViewScheme);
            this.Controls.Add(this.radioButtonCrowned);
            this.Controls.Add(this.radioButtonPlanar);
            this.Controls.Add(this.labelAlignment);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Superelevation";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Superelevation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
