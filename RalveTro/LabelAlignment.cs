using System;
using System.Windows.Forms;

namespace RalveTro
{
    /// <summary>
    /// Modeless dialog that labels the elements of an alignment (radii, spiral parameters or
    /// lengths) with the "CLElement" label blocks, as LBLHCL does from the command line. Opened
    /// with a name it starts on that alignment.
    /// </summary>
    public partial class LabelAlignment : Form
    {
        private string _osovina = "";

        public LabelAlignment()
        {
            InitializeComponent();
        }
        public LabelAlignment(string osovina)
        {
            InitializeComponent();
            _osovina = osovina;
        }
        private void LabelAlignment_Load(object sender, EventArgs e)
        {
            comboBoxAlignment.Items.AddRange(BellaVan.SelectDesignItem.DictKeys("ELRILOR_Alignments").ToArray());
            if (_osovina != "" && comboBoxAlignment.Items.Contains(_osovina))
                comboBoxAlignment.SelectedItem = _osovina;
            else if (comboBoxAlignment.Items.Count > 0)
                comboBoxAlignment.SelectedIndex = 0;
        }
        private void buttonLabel_Click(object sender, EventArgs e)
        {
            if (comboBoxAlignment.SelectedItem == null) return;
            string osovina = comboBoxAlignment.SelectedItem.ToString();
            double height = double.Parse(textBoxHeight.Text);
            int prec = (int)numericUpDownPrecision.Value;
            // The spiral prefix goes with the chosen spiral label, parameter A or length.
            CSAlignment.LabelAlignmentElements(osovina, "CLElement", height, prec, textBoxRadius.Text,
                textBoxSpiral.Text, radioButtonParameter.Checked, "R=", "", -1);
        }
        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
