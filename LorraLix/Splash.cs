using System;
using System.Windows.Forms;

namespace LorraLix
{
    /// <summary>
    /// Start-up screen with the product logo. It closes itself about two seconds after it is
    /// shown, or at once when it is clicked.
    /// </summary>
    public partial class Splash : Form
    {
        public Splash()
        {
            InitializeComponent();
            pictureBox1.Image = ELRILOR.Properties.Resources.ELRILOR_logo;
        }
        private void Splash_Load(object sender, EventArgs e)
        {
            // Counted from the moment the form is shown.
            timer1.Start();
        }
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Stop();
            this.Close();
        }
        private void Splash_Click(object sender, EventArgs e)
        {
            timer1.Stop();
            this.Close();
        }
    }
}
