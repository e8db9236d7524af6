using System;
using System.Windows.Forms;

namespace LorraLix
{
    /// <summary>
    /// Empty test window opened by the Grafika command; it only closes.
    /// </summary>
    public partial class Grafika : Form
    {
        public Grafika()
        {
            InitializeComponent();
        }
        private void button1_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }
    }
}
