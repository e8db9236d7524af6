using System;
using System.Windows.Forms;

namespace LorraLix
{
    /// <summary>
    /// Output settings for exporting feature line vertices: world X/Y/Z or station/offset/
    /// elevation, and the column delimiter.
    /// </summary>
    public partial class CoordsDlg : Form
    {
        public bool _wcs = true;
        public string _delimiter = ",";

        public CoordsDlg()
        {
            InitializeComponent();
        }
        private void button1_Click(object sender, EventArgs e)
        {
            _wcs = radioButtonWcs.Checked;
            _delimiter = DelimiterOf(comboBoxDelimiter.Text);
            this.DialogResult = DialogResult.OK;
        }
        /// <summary>The delimiter a delimiter box names: named entries stand for the characters that cannot be typed plainly.</summary>
        internal static string DelimiterOf(string entry) => entry == "Tab" ? "\t" : entry == "Space" ? " " : entry;

        private void button2_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
