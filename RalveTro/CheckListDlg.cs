using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RalveTro
{
    /// <summary>
    /// Ticks items of a list of {name, dictionary} rows. After an OK result _rv is true and
    /// _selLista holds the indexes of the ticked rows.
    /// </summary>
    public partial class CheckListDlg : Form
    {
        public List<int> _selLista = new List<int>();
        public bool _rv = false;

        public CheckListDlg(List<string[]> items)
        {
            InitializeComponent();
            foreach (string[] item in items)
                checkedListBox1.Items.Add(item[0] + " (" + item[1] + ")");
        }

        private void CheckListDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK) return;
            _selLista = checkedListBox1.CheckedIndices.Cast<int>().ToList();
            _rv = true;
        }
    }
}
