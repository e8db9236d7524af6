using System;
using System.Linq;
using System.Windows.Forms;
using LorraLix;

namespace ELRILOR
{
    /// <summary>
    /// Column order and delimiter of a point data file (*.dat, *.txt, *.csv, *.xyz). The fields
    /// hold usable defaults even when the dialog is cancelled, since some callers read them
    /// whatever the result.
    /// </summary>
    public partial class COGOPointData : Form
    {
        public SurfaceCmd.DatFileFormat[] _format = new SurfaceCmd.DatFileFormat[]
        {
            SurfaceCmd.DatFileFormat.PointNo, SurfaceCmd.DatFileFormat.X, SurfaceCmd.DatFileFormat.Y,
            SurfaceCmd.DatFileFormat.Z, SurfaceCmd.DatFileFormat.Description
        };
        public string _delimiter = ",";

        public COGOPointData()
        {
            InitializeComponent();
        }
        private void button1_Click(object sender, EventArgs e)
        {
            // One column name per field, in file order, e.g. "PointNo,X,Y,Z,Description".
            _format = comboBoxFormat.Text.Split(',').Select(x => (SurfaceCmd.DatFileFormat)Enum.Parse(typeof(SurfaceCmd.DatFileFormat), x.Trim(), true)).ToArray();
            _delimiter = CoordsDlg.DelimiterOf(comboBoxDelimiter.Text);
            this.DialogResult = DialogResult.OK;
        }
        private void button2_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
