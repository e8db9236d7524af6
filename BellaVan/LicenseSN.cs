using System;
using System.Windows.Forms;

namespace BellaVan
{
    /// <summary>
    /// Asks for the licence serial number. The caller activates the licence with _SN after an OK
    /// result.
    /// </summary>
    public partial class LicenseSN : Form
    {
        public string _SN = "";

        public LicenseSN()
        {
            InitializeComponent();
        }

        // The number is taken whenever the dialog closes with OK, whichever way it was closed.
        private void LicenseSN_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK) return;
            _SN = textBox1.Text.Trim();
        }
    }
}
