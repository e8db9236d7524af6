using System;
using System.Windows.Forms;

namespace RalveTro
{
    /// <summary>
    /// Widening of an offset edge: for each of two lanes the number of lanes and the widening of
    /// the design vehicle per lane. The caller adds _lane1 * _vehicle1 + _lane2 * _vehicle2.
    /// </summary>
    public partial class WideningInput : Form
    {
        public int _lane1 = 0;
        public double _vehicle1 = 0;
        public int _lane2 = 0;
        public double _vehicle2 = 0;

        public WideningInput()
        {
            InitializeComponent();
        }

        private void WideningInput_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK) return;
            _lane1 = (int)numericUpDownLane1.Value;
            _vehicle1 = (double)numericUpDownVehicle1.Value;
            _lane2 = (int)numericUpDownLane2.Value;
            _vehicle2 = (double)numericUpDownVehicle2.Value;
        }
    }
}
