namespace RalveTro
{
    partial class InputSuperelevation
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numericUpDownIpmin;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numericUpDownIpmax;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown numericUpDownVrac;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown numericUpDownRmin;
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
            this.label1 = new System.Windows.Forms.Label();
            this.numericUpDownIpmin = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.numericUpDownIpmax = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.numericUpDownVrac = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.numericUpDownRmin = new System.Windows.Forms.NumericUpDown();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownIpmin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownIpmax)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownVrac)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRmin)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(140, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Min. cross slope [%]:";
            // 
            // numericUpDownIpmin
            // 
            this.numericUpDownIpmin.DecimalPlaces = 2;
            this.numericUpDownIpmin.Increment = new decimal(new int[] { 5, 0, 0, 65536 });
            this.numericUpDownIpmin.Maximum = new decimal(new int[] { 20, 0, 0, 0 });
            this.numericUpDownIpmin.Value = new decimal(new int[] { 25, 0, 0, 65536 });
            this.numericUpDownIpmin.Location = new System.Drawing.Point(162, 12);
            this.numericUpDownIpmin.Name = "numericUpDownIpmin";
            this.numericUpDownIpmin.Size = new System.Drawing.Size(100, 20);
            this.numericUpDownIpmin.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(140, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Max. superelevation [%]:";
            // 
            // numericUpDownIpmax
            // 
            this.numericUpDownIpmax.DecimalPlaces = 2;
            this.numericUpDownIpmax.Increment = new decimal(new int[] { 5, 0, 0, 65536 });
            this.numericUpDownIpmax.Maximum = new decimal(new int[] { 20, 0, 0, 0 });
            this.numericUpDownIpmax.Value = new decimal(new int[] { 7, 0, 0, 0 });
            this.numericUpDownIpmax.Location = new System.Drawing.Point(162, 39);
            this.numericUpDownIpmax.Name = "numericUpDownIpmax";
            this.numericUpDownIpmax.Size = new System.Drawing.Size(100, 20);
            this.numericUpDownIpmax.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 69);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(140, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Design speed [km/h]:";
            // 
            // numericUpDownVrac
            // 
            this.numericUpDownVrac.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            this.numericUpDownVrac.Maximum = new decimal(new int[] { 300, 0, 0, 0 });
            this.numericUpDownVrac.Value = new decimal(new int[] { 80, 0, 0, 0 });
            this.numericUpDownVrac.Location = new System.Drawing.Point(162, 66);
            this.numericUpDownVrac.Name = "numericUpDownVrac";
            this.numericUpDownVrac.Size = new System.Drawing.Size(100, 20);
            this.numericUpDownVrac.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 96);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(140, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Min. radius [m]:";
            // 
            // numericUpDownRmin
            // 
            this.numericUpDownRmin.DecimalPlaces = 2;
            this.numericUpDownRmin.Increment = new decimal(new int[] { 10, 0, 0, 0 });
            this.numericUpDownRmin.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.numericUpDownRmin.Value = new decimal(new int[] { 250, 0, 0, 0 });
            this.numericUpDownRmin.Location = new System.Drawing.Point(162, 93);
            this.numericUpDownRmin.Name = "numericUpDownRmin";
            this.numericUpDownRmin.Size = new System.Drawing.Size(100, 20);
            this.numericUpDownRmin.TabIndex = 7;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(100, 126);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 8;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(181, 126);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 9;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // InputSuperelevation
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(274, 161);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.numericUpDownRmin);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.numericUpDownVrac);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numericUpDownIpmax);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.numericUpDownIpmin);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputSuperelevation";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Superelevation design values";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.InputSuperelevation_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownIpmin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownIpmax)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownVrac)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRmin)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
