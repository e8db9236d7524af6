using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LorraLix
{
    /// <summary>
    /// Input for BUILDTIN: points from a data file (with its column order) or from selected
    /// entities (points, blocks, 3D polylines) within an elevation range.
    /// </summary>
    public partial class BtinDlg : Form
    {
        public double min = -10000.0;
        public double max = 10000.0;
        public bool datfile = false;
        public SurfaceCmd.DatFileFormat[] _format;
        /// <summary>DXF type names for the selection filter, e.g. "POINT,INSERT".</summary>
        public string filter = "POINT";

        public BtinDlg()
        {
            InitializeComponent();
        }
        private void button1_Click(object sender, EventArgs e)
        {
            datfile = radioButtonFile.Checked;
            // One column name per field, in file order, e.g. "PointNo,X,Y,Z,Description".
            _format = comboBoxFormat.Text.Split(',').Select(x => (SurfaceCmd.DatFileFormat)Enum.Parse(typeof(SurfaceCmd.DatFileFormat), x.Trim(), true)).ToArray();
            List<string> types = new List<string>();
            if (checkBoxPoints.Checked) types.Add("POINT");
            if (checkBoxBlocks.Checked) types.Add("INSERT");
            if (checkBoxPolylines.Checked) types.Add("POLYLINE");
            filter = string.Join(",", types);
            min = double.Parse(textBoxMin.Text);
            max = double.Parse(textBoxMax.Text);
            this.DialogResult = DialogResult.OK;
        }
        private void button2_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
