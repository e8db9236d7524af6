using System;
using System.Windows.Forms;

namespace RalveTro
{
    /// <summary>
    /// Design values of SUPERELEVATION: minimum cross slope and maximum superelevation in percent,
    /// design speed and the minimum radius for that speed. Read from the properties after an OK
    /// result.
    /// </summary>
    public partial class InputSuperelevation : Form
    {
        public double Ipmin { get; set; } = 2.5;
        public double Ipmax { get; set; } = 7;
        public double Vrac { get; set; } = 80;
        public double Rmin { get; set; } = 250;

        public InputSuperelevation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Offers the values of an earlier run.
        /// </summary>
        public InputSuperelevation(double ipmin, double ipmax, double vrac, double rmin) : this()
        {
            numericUpDownIpmin.Value = (decimal)ipmin;
            numericUpDownIpmax.Value = (decimal)ipmax;
            numericUpDownVrac.Value = (decimal)vrac;
            numericUpDownRmin.Value = (decimal)rmin;
        }

        private void InputSuperelevation_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK) return;
            Ipmin = (double)numericUpDownIpmin.Value;
            Ipmax = (double)numericUpDownIpmax.Value;
            Vrac = (double)numericUpDownVrac.Value;
            Rmin = (double)numericUpDownRmin.Value;
        }
    }
}
