using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;

namespace LorraLix
{
    /// <summary>
    /// Input for the 3D model (modelMANAGER): alignment, profile alignment, superelevation
    /// pattern, extra station set, the four edge-line groups of the alignment, fixed width and
    /// station step. The caller reads the public fields after an OK result.
    /// </summary>
    public partial class ModelDlg : Form
    {
        public string _osovina = "";
        public string _niveleta = "";
        /// <summary>Null when no pattern is chosen: the caller then uses a flat cross fall.</summary>
        public string _shema = null;
        public string _stacionaze = "";
        public string _LOPE = "";
        public string _LIPE = "";
        public string _RIPE = "";
        public string _ROPE = "";
        public bool _fix = false;
        public double _fixW = 0.0;
        public double _step = 0.0;

        public ModelDlg()
        {
            InitializeComponent();
        }
        private void ModelDlg_Load(object sender, EventArgs e)
        {
            comboBoxAlignment.Items.AddRange(BellaVan.SelectDesignItem.DictKeys("ELRILOR_Alignments").ToArray());
            comboBoxProfile.Items.AddRange(BellaVan.SelectDesignItem.DictKeys("ELRILOR_ProfileAlignments").ToArray());
            // The empty first entry means "none" for the optional inputs.
            comboBoxPattern.Items.Add("");
            comboBoxPattern.Items.AddRange(BellaVan.SelectDesignItem.DictKeys("CECS_SuperelevationPattern").ToArray());
            comboBoxStations.Items.Add("");
            comboBoxStations.Items.AddRange(BellaVan.SelectDesignItem.DictKeys("CECS_StationsSet").ToArray());
            comboBoxPattern.SelectedIndex = 0;
            comboBoxStations.SelectedIndex = 0;
            if (comboBoxAlignment.Items.Count > 0) comboBoxAlignment.SelectedIndex = 0;
            if (comboBoxProfile.Items.Count > 0) comboBoxProfile.SelectedIndex = 0;
        }
        private void comboBoxAlignment_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The edge lines are the offset groups of the chosen alignment.
            List<Group> grupeOff = RalveTro.PlanCommand.GetGroupsForAlignment(comboBoxAlignment.SelectedItem.ToString(), "HCL_OFFSET");
            string[] names = new string[] { "" }.Concat(grupeOff.Select(x => x.Name)).ToArray();
            foreach (ComboBox combo in new[] { comboBoxLO, comboBoxLI, comboBoxRI, comboBoxRO })
            {
                combo.Items.Clear();
                combo.Items.AddRange(names);
                combo.SelectedIndex = 0;
            }
        }
        private void checkBoxFix_CheckedChanged(object sender, EventArgs e)
        {
            textBoxFixW.Enabled = checkBoxFix.Checked;
        }
        private void button1_Click(object sender, EventArgs e)
        {
            // Alignment and profile alignment are required.
            if (comboBoxAlignment.SelectedItem == null || comboBoxProfile.SelectedItem == null) return;
            _osovina = comboBoxAlignment.SelectedItem.ToString();
            _niveleta = comboBoxProfile.SelectedItem.ToString();
            _shema = (string)comboBoxPattern.SelectedItem == "" ? null : (string)comboBoxPattern.SelectedItem;
            _stacionaze = (string)comboBoxStations.SelectedItem ?? "";
            _LOPE = (string)comboBoxLO.SelectedItem ?? "";
            _LIPE = (string)comboBoxLI.SelectedItem ?? "";
            _RIPE = (string)comboBoxRI.SelectedItem ?? "";
            _ROPE = (string)comboBoxRO.SelectedItem ?? "";
            _fix = checkBoxFix.Checked;
            _fixW = double.Parse(textBoxFixW.Text);
            _step = double.Parse(textBoxStep.Text);
            this.DialogResult = DialogResult.OK;
        }
        private void button2_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
