using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BellaVan
{
    /// <summary>
    /// The design-data explorer. Without arguments it browses the dictionaries of the
    /// named-object dictionary (listBox1), their records (listBox2) and the values of the chosen
    /// record (textBox2). With a dictionary and values it names a new record: OK saves the values
    /// under the name in textBox1, which is also left in NAME.
    /// </summary>
    public partial class DictManager : Form
    {
        public string NAME = "";
        // Null when browsing.
        private readonly string _dict;
        private readonly TypedValue[] _tvs;

        public DictManager()
        {
            InitializeComponent();
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                foreach (DBDictionaryEntry entry in nod)
                    if (tr.GetObject(entry.Value, OpenMode.ForRead) is DBDictionary)
                        listBox1.Items.Add(entry.Key);
                tr.Commit();
            }
        }

        public DictManager(string dict, TypedValue[] tvs)
        {
            InitializeComponent();
            _dict = dict;
            _tvs = tvs;
            listBox1.Items.Add(dict);
            listBox1.SelectedIndex = 0;
            listBox1.Enabled = false;
            textBox2.Text = Describe(tvs);
        }

        private static string Describe(TypedValue[] tvs)
        {
            return string.Join(Environment.NewLine, tvs.Select(x => x.TypeCode + ": " + x.Value));
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            listBox2.Items.Clear();
            if (listBox1.SelectedItem != null)
                listBox2.Items.AddRange(SelectDesignItem.DictKeys(listBox1.SelectedItem.ToString()).ToArray());
        }

        // Picking a record puts its name in textBox1; when browsing, its values are shown as well.
        private void listBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox2.SelectedItem == null) return;
            textBox1.Text = listBox2.SelectedItem.ToString();
            if (_dict != null) return;
            ResultBuffer rb = NOD.getXRecord(listBox1.SelectedItem.ToString(), textBox1.Text);
            textBox2.Text = rb == null ? "" : Describe(rb.AsArray());
        }

        // A modeless explorer has no modal result to end it, so its buttons close it.
        private void button_Click(object sender, EventArgs e)
        {
            if (!Modal) Close();
        }

        private void DictManager_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK || _dict == null) return;
            NAME = textBox1.Text.Trim();
            if (NAME != "")
                NOD.writeXRecord(_dict, NAME, new ResultBuffer(_tvs));
        }
    }
}
