using System;
using System.Windows.Forms;

namespace LorraLix
{
    /// <summary>
    /// Settings for slopes from a feature line range down to a surface: slope tick marks (scale,
    /// minimum slope, colour), 3D faces, saving the slopes as a surface, and the fill and cut
    /// slope tables (files of height/slope value pairs). The title shows the feature line range
    /// key, the label the target surface.
    /// </summary>
    public partial class SlopeDlg : Form
    {
        public double minslope;
        public double razmera;
        public int colorindex;
        public bool daylight;
        public bool modify;
        public bool faces;
        public string filfajl = "";
        public string cutfajl = "";

        public SlopeDlg(string key, string surface)
        {
            InitializeComponent();
            this.Text = "Slopes " + key;
            labelSurface.Text = "Surface: " + surface;
        }
        private void buttonFill_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            if (ofd.ShowDialog() == DialogResult.OK) textBoxFill.Text = ofd.FileName;
        }
        private void buttonCut_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            if (ofd.ShowDialog() == DialogResult.OK) textBoxCut.Text = ofd.FileName;
        }
        private void button1_Click(object sender, EventArgs e)
        {
            minslope = double.Parse(textBoxMinSlope.Text);
            razmera = double.Parse(textBoxScale.Text);
            colorindex = (int)numericUpDownColor.Value;
            daylight = checkBox1.Checked;
            faces = checkBox2.Checked;
            modify = checkBox3.Checked;
            filfajl = textBoxFill.Text;
            cutfajl = textBoxCut.Text;
            this.DialogResult = DialogResult.OK;
        }
        private void button2_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
