using System;
using System.Reflection;
using System.Windows.Forms;

namespace BellaVan
{
    /// <summary>
    /// A plain list that the caller fills through listBox1 and reads back. Callers take the chosen
    /// item in a DoubleClick handler of listBox1; OK with an item selected counts as that
    /// double-click.
    /// </summary>
    public partial class ListaDlg : Form
    {
        private bool _picked = false;

        public ListaDlg()
        {
            InitializeComponent();
        }

        private void listBox1_DoubleClick(object sender, EventArgs e)
        {
            _picked = true;
        }

        private void ListaDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK || _picked || listBox1.SelectedIndex == -1) return;
            _picked = true;
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(listBox1, new object[] { EventArgs.Empty });
        }
    }
}
