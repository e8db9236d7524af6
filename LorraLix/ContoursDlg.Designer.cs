namespace LorraLix
{
    partial class ContoursDlg
    {
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton3;
        private System.Windows.Forms.RadioButton radioButton4;
        private System.Windows.Forms.RadioButton radioButton5;
        private System.Windows.Forms.RadioButton radioButton6;
        public System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBoxStep;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numericUpDownHighlight;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown numericUpDownColor;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox comboBoxLwt;
        private System.Windows.Forms.CheckBox checkBoxLayer;
        private System.Windows.Forms.ComboBox comboBoxLayer;
        private System.Windows.Forms.CheckBox checkBoxSplined;
        private System.Windows.Forms.Button button1;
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
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton3 = new System.Windows.Forms.RadioButton();
            this.radioButton4 = new System.Windows.Forms.RadioButton();
            this.radioButton5 = new System.Windows.Forms.RadioButton();
            this.radioButton6 = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxStep = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.numericUpDownHighlight = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDownColor = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.comboBoxLwt = new System.Windows.Forms.ComboBox();
            this.checkBoxLayer = new System.Windows.Forms.CheckBox();
            this.comboBoxLayer = new System.Windows.Forms.ComboBox();
            this.checkBoxSplined = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHighlight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownColor)).BeginInit();
            this.SuspendLayout();
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Location = new System.Drawing.Point(6, 19);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(222, 17);
            this.radioButton1.TabIndex = 1;
            this.radioButton1.Text = "Pick face: all faces on its layer";
            this.radioButton1.UseVisualStyleBackColor = true;
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(6, 42);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(240, 17);
            this.radioButton2.TabIndex = 2;
            this.radioButton2.Text = "Pick face: select faces on its layer";
            this.radioButton2.UseVisualStyleBackColor = true;
            // 
            // radioButton3
            // 
            this.radioButton3.AutoSize = true;
            this.radioButton3.Location = new System.Drawing.Point(6, 65);
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.Size = new System.Drawing.Size(228, 17);
            this.radioButton3.TabIndex = 3;
            this.radioButton3.Text = "Pick face: all faces of its colour";
            this.radioButton3.UseVisualStyleBackColor = true;
            // 
            // radioButton4
            // 
            this.radioButton4.AutoSize = true;
            this.radioButton4.Location = new System.Drawing.Point(6, 88);
            this.radioButton4.Name = "radioButton4";
            this.radioButton4.Size = new System.Drawing.Size(246, 17);
            this.radioButton4.TabIndex = 4;
            this.radioButton4.Text = "Pick face: select faces of its colour";
            this.radioButton4.UseVisualStyleBackColor = true;
            // 
            // radioButton5
            // 
            this.radioButton5.AutoSize = true;
            this.radioButton5.Location = new System.Drawing.Point(6, 111);
            this.radioButton5.Name = "radioButton5";
            this.radioButton5.Size = new System.Drawing.Size(108, 17);
            this.radioButton5.TabIndex = 5;
            this.radioButton5.Text = "Stored surface";
            this.radioButton5.UseVisualStyleBackColor = true;
            // 
            // radioButton6
            // 
            this.radioButton6.AutoSize = true;
            this.radioButton6.Checked = true;
            this.radioButton6.Location = new System.Drawing.Point(6, 134);
            this.radioButton6.Name = "radioButton6";
            this.radioButton6.Size = new System.Drawing.Size(96, 17);
            this.radioButton6.TabIndex = 6;
            this.radioButton6.TabStop = true;
            this.radioButton6.Text = "Select faces";
            this.radioButton6.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButton1);
            this.groupBox1.Controls.Add(this.radioButton2);
            this.groupBox1.Controls.Add(this.radioButton3);
            this.groupBox1.Controls.Add(this.radioButton4);
            this.groupBox1.Controls.Add(this.radioButton5);
            this.groupBox1.Controls.Add(this.radioButton6);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(300, 161);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Faces";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 186);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Contour step:";
            // 
            // textBoxStep
            // 
            this.textBoxStep.Location = new System.Drawing.Point(160, 183);
            this.textBoxStep.Name = "textBoxStep";
            this.textBoxStep.Size = new System.Drawing.Size(150, 20);
            this.textBoxStep.TabIndex = 9;
            this.textBoxStep.Text = "1";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 213);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(126, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "Highlight every n-th:";
            // 
            // numericUpDownHighlight
            // 
            this.numericUpDownHighlight.Location = new System.Drawing.Point(160, 210);
            this.numericUpDownHighlight.Maximum = new decimal(new int[] { 100, 0, 0, 0 });
            this.numericUpDownHighlight.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownHighlight.Name = "numericUpDownHighlight";
            this.numericUpDownHighlight.Size = new System.Drawing.Size(150, 20);
            this.numericUpDownHighlight.TabIndex = 40;
            this.numericUpDownHighlight.Value = new decimal(new int[] { 5, 0, 0, 0 });
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 240);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(138, 13);
            this.label3.TabIndex = 11;
            this.label3.Text = "Highlight colour index:";
            // 
            // numericUpDownColor
            // 
            this.numericUpDownColor.Location = new System.Drawing.Point(160, 237);
            this.numericUpDownColor.Maximum = new decimal(new int[] { 256, 0, 0, 0 });
            this.numericUpDownColor.Name = "numericUpDownColor";
            this.numericUpDownColor.Size = new System.Drawing.Size(150, 20);
            this.numericUpDownColor.TabIndex = 41;
            this.numericUpDownColor.Value = new decimal(new int[] { 7, 0, 0, 0 });
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 267);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(126, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Highlight lineweight:";
            // 
            // comboBoxLwt
            // 
            this.comboBoxLwt.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLwt.FormattingEnabled = true;
            this.comboBoxLwt.Items.AddRange(new object[] {
            "ByLayer",
            "Default",
            "0.00 mm",
            "0.05 mm",
            "0.09 mm",
            "0.13 mm",
            "0.15 mm",
            "0.18 mm",
            "0.20 mm",
            "0.25 mm",
            "0.30 mm",
            "0.35 mm",
            "0.40 mm",
            "0.50 mm",
            "0.53 mm",
            "0.60 mm",
            "0.70 mm",
            "0.80 mm",
            "0.90 mm",
            "1.00 mm",
            "1.06 mm",
            "1.20 mm",
            "1.40 mm",
            "1.58 mm",
            "2.00 mm",
            "2.11 mm"});;
            this.comboBoxLwt.Location = new System.Drawing.Point(160, 264);
            this.comboBoxLwt.Name = "comboBoxLwt";
            this.comboBoxLwt.Size = new System.Drawing.Size(150, 21);
            this.comboBoxLwt.TabIndex = 13;
            // 
            // checkBoxLayer
            // 
            this.checkBoxLayer.AutoSize = true;
            this.checkBoxLayer.Location = new System.Drawing.Point(12, 293);
            this.checkBoxLayer.Name = "checkBoxLayer";
            this.checkBoxLayer.Size = new System.Drawing.Size(60, 17);
            this.checkBoxLayer.TabIndex = 14;
            this.checkBoxLayer.Text = "Layer:";
            this.checkBoxLayer.UseVisualStyleBackColor = true;
            this.checkBoxLayer.CheckedChanged += new System.EventHandler(this.checkBoxLayer_CheckedChanged);
            // 
            // comboBoxLayer
            // 
            this.comboBoxLayer.Enabled = false;
            this.comboBoxLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxLayer.FormattingEnabled = true;
            this.comboBoxLayer.Location = new System.Drawing.Point(160, 291);
            this.comboBoxLayer.Name = "comboBoxLayer";
            this.comboBoxLayer.Size = new System.Drawing.Size(150, 21);
            this.comboBoxLayer.TabIndex = 15;
            // 
            // checkBoxSplined
            // 
            this.checkBoxSplined.AutoSize = true;
            this.checkBoxSplined.Location = new System.Drawing.Point(12, 318);
            this.checkBoxSplined.Name = "checkBoxSplined";
            this.checkBoxSplined.Size = new System.Drawing.Size(192, 17);
            this.checkBoxSplined.TabIndex = 16;
            this.checkBoxSplined.Text = "Smooth contours (spline fit)";
            this.checkBoxSplined.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(12, 348);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 23);
            this.button1.TabIndex = 17;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(212, 348);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(100, 23);
            this.button2.TabIndex = 18;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // ContoursDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AcceptButton = this.button1;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(324, 383);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.checkBoxSplined);
            this.Controls.Add(this.comboBoxLayer);
            this.Controls.Add(this.checkBoxLayer);
            this.Controls.Add(this.comboBoxLwt);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.numericUpDownColor);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numericUpDownHighlight);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxStep);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ContoursDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Contours";
            this.Load += new System.EventHandler(this.ContoursDlg_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHighlight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownColor)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
