namespace RalveTro
{
    partial class LabelAlignment
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox comboBoxAlignment;
        private System.Windows.Forms.TextBox textBoxHeight;
        private System.Windows.Forms.NumericUpDown numericUpDownPrecision;
        private System.Windows.Forms.TextBox textBoxRadius;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioButtonParameter;
        private System.Windows.Forms.RadioButton radioButtonLength;
        private System.Windows.Forms.TextBox textBoxSpiral;
        private System.Windows.Forms.Button buttonLabel;
        private System.Windows.Forms.Button buttonClose;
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
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.comboBoxAlignment = new System.Windows.Forms.ComboBox();
            this.textBoxHeight = new System.Windows.Forms.TextBox();
            this.numericUpDownPrecision = new System.Windows.Forms.NumericUpDown();
            this.textBoxRadius = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioButtonParameter = new System.Windows.Forms.RadioButton();
            this.radioButtonLength = new System.Windows.Forms.RadioButton();
            this.textBoxSpiral = new System.Windows.Forms.TextBox();
            this.buttonLabel = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPrecision)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(56, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Alignment:";
            // 
            // comboBoxAlignment
            // 
            this.comboBoxAlignment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAlignment.FormattingEnabled = true;
            this.comboBoxAlignment.Location = new System.Drawing.Point(110, 12);
            this.comboBoxAlignment.Name = "comboBoxAlignment";
            this.comboBoxAlignment.Size = new System.Drawing.Size(150, 21);
            this.comboBoxAlignment.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(62, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Text height:";
            // 
            // textBoxHeight
            // 
            this.textBoxHeight.Location = new System.Drawing.Point(110, 39);
            this.textBoxHeight.Name = "textBoxHeight";
            this.textBoxHeight.Size = new System.Drawing.Size(150, 20);
            this.textBoxHeight.TabIndex = 3;
            this.textBoxHeight.Text = "2.5";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 68);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(92, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Decimal precision:";
            // 
            // numericUpDownPrecision
            // 
            this.numericUpDownPrecision.Location = new System.Drawing.Point(110, 65);
            this.numericUpDownPrecision.Maximum = new decimal(new int[] { 8, 0, 0, 0 });
            this.numericUpDownPrecision.Name = "numericUpDownPrecision";
            this.numericUpDownPrecision.Size = new System.Drawing.Size(150, 20);
            this.numericUpDownPrecision.TabIndex = 5;
            this.numericUpDownPrecision.Value = new decimal(new int[] { 2, 0, 0, 0 });
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 94);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(71, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Radius prefix:";
            // 
            // textBoxRadius
            // 
            this.textBoxRadius.Location = new System.Drawing.Point(110, 91);
            this.textBoxRadius.Name = "textBoxRadius";
            this.textBoxRadius.Size = new System.Drawing.Size(150, 20);
            this.textBoxRadius.TabIndex = 7;
            this.textBoxRadius.Text = "R=";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioButtonParameter);
            this.groupBox1.Controls.Add(this.radioButtonLength);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.textBoxSpiral);
            this.groupBox1.Location = new System.Drawing.Point(12, 117);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(248, 72);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Spiral label";
            // 
            // radioButtonParameter
            // 
            this.radioButtonParameter.AutoSize = true;
            this.radioButtonParameter.Checked = true;
            this.radioButtonParameter.Location = new System.Drawing.Point(9, 19);
            this.radioButtonParameter.Name = "radioButtonParameter";
            this.radioButtonParameter.Size = new System.Drawing.Size(85, 17);
            this.radioButtonParameter.TabIndex = 0;
            this.radioButtonParameter.TabStop = true;
            this.radioButtonParameter.Text = "A parameter";
            this.radioButtonParameter.UseVisualStyleBackColor = true;
            // 
            // radioButtonLength
            // 
            this.radioButtonLength.AutoSize = true;
            this.radioButtonLength.Location = new System.Drawing.Point(130, 19);
            this.radioButtonLength.Name = "radioButtonLength";
            this.radioButtonLength.Size = new System.Drawing.Size(58, 17);
            this.radioButtonLength.TabIndex = 1;
            this.radioButtonLength.Text = "Length";
            this.radioButtonLength.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 45);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(36, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Prefix:";
            // 
            // textBoxSpiral
            // 
            this.textBoxSpiral.Location = new System.Drawing.Point(98, 42);
            this.textBoxSpiral.Name = "textBoxSpiral";
            this.textBoxSpiral.Size = new System.Drawing.Size(144, 20);
            this.textBoxSpiral.TabIndex = 3;
            this.textBoxSpiral.Text = "A=";
            // 
            // buttonLabel
            // 
            this.buttonLabel.Location = new System.Drawing.Point(12, 198);
            this.buttonLabel.Name = "buttonLabel";
            this.buttonLabel.Size = new System.Drawing.Size(100, 23);
            this.buttonLabel.TabIndex = 9;
            this.buttonLabel.Text = "Label";
            this.buttonLabel.UseVisualStyleBackColor = true;
            this.buttonLabel.Click += new System.EventHandler(this.buttonLabel_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(160, 198);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(100, 23);
            this.buttonClose.TabIndex = 10;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // LabelAlignment
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(272, 233);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonLabel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.textBoxRadius);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.numericUpDownPrecision);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxHeight);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBoxAlignment);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "LabelAlignment";
            this.Text = "Label alignment";
            this.Load += new System.EventHandler(this.LabelAlignment_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPrecision)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
