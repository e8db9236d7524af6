using System;
using System.Windows.Forms;
using BellaVan;

namespace CECSRail
{
    /// <summary>
    /// Inputs of railMODEL: the alignment, profile alignment and cant design it is built from, an
    /// optional stations set (empty for none) and the station step. Read from the fields after an
    /// OK result.
    /// </summary>
    public partial class RailModel : Form
    {
        public double _step = 10;
        public string _osovina = "";
        public string _niveleta = "";
        public string _shema = "";
        public string _stacionaze = "";

        public RailModel()
        {
            InitializeComponent();
            Fill(comboBoxAlignment, "ELRILOR_Alignments");
            Fill(comboBoxProfile, "ELRILOR_ProfileAlignments");
            Fill(comboBoxCant, "CECS_RailwayCantDesign");
            comboBoxStations.Items.Add("");
            Fill(comboBoxStations, "CECS_StationsSet");
        }

        private static void Fill(ComboBox box, string dict)
        {
            box.Items.AddRange(SelectDesignItem.DictKeys(dict).ToArray());
            if (box.Items.Count > 0) box.SelectedIndex = 0;
        }

        private void RailModel_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK) return;
            _osovina = comboBoxAlignment.Text;
            _niveleta = comboBoxProfile.Text;
            _shema = comboBoxCant.Text;
            _stacionaze = comboBoxStations.Text;
            _step = (double)numericUpDownStep.Value;
        }
    }
}
