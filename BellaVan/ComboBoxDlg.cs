using System;
using System.Windows.Forms;

namespace BellaVan
{
    /// <summary>
    /// Picks one of the given strings; the pick is in _resultString after an OK result.
    /// </summary>
    public partial class ComboBoxDlg : Form
    {
        public string _resultString = "";

        public ComboBoxDlg(string title, string[] items)
        {
            InitializeComponent();
            Text = title;
            comboBox1.Items.AddRange(items);
            if (items.Length > 0) comboBox1.SelectedIndex = 0;
        }

        private void ComboBoxDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK) return;
            _resultString = comboBox1.Text;
        }
    }
}
