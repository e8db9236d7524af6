namespace RalveTro
{
    partial class LayoutsLayers
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckedListBox checkedListBoxLayouts;
        private System.Windows.Forms.CheckedListBox checkedListBoxLayers;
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
            this.label2 = new System.Windows.Forms.Label();
            this.checkedListBoxLayouts = new System.Windows.Forms.CheckedListBox();
            this.checkedListBoxLayers = new System.Windows.Forms.CheckedListBox();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Layouts";
            // 
            // checkedListBoxLayouts
            // 
            this.checkedListBoxLayouts.CheckOnClick = true;
            this.checkedListBoxLayouts.FormattingEnabled = true;
            this.checkedListBoxLayouts.Location = new System.Drawing.Point(12, 25);
            this.checkedListBoxLayouts.Name = "checkedListBoxLayouts";
            this.checkedListBoxLayouts.Size = new System.Drawing.Size(200, 214);
            this.checkedListBoxLayouts.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(218, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(90, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Layers to freeze";
            // 
            // checkedListBoxLayers
            // 
            this.checkedListBoxLayers.CheckOnClick = true;
            this.checkedListBoxLayers.FormattingEnabled = true;
            this.checkedListBoxLayers.Location = new System.Drawing.Point(218, 25);
            this.checkedListBoxLayers.Name = "checkedListBoxLayers";
            this.checkedListBoxLayers.Size = new System.Drawing.Size(200, 214);
            this.checkedListBoxLayers.TabIndex = 3;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(262, 248);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 4;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button2.Location = new System.Drawing.Point(343, 248);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 5;
            this.button2.Text = "Cancel";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // LayoutsLayers
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button2;
            this.ClientSize = new System.Drawing.Size(430, 283);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.checkedListBoxLayers);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.checkedListBoxLayouts);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LayoutsLayers";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Freeze layers in layout viewports";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LayoutsLayers_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
