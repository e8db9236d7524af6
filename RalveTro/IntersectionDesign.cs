using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace RalveTro
{
    /// <summary>
    /// Picks the left and right edge-line groups of the two roads of an intersection. The lists
    /// hold the groups that carry CS_PaveEdge XData; the names are in _LE1, _RE1, _LE2 and _RE2
    /// after an OK result.
    /// </summary>
    public partial class IntersectionDesign : Form
    {
        public string _LE1 = "";
        public string _RE1 = "";
        public string _LE2 = "";
        public string _RE2 = "";

        public IntersectionDesign()
        {
            InitializeComponent();
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary groups = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead);
                foreach (DBDictionaryEntry entry in groups)
                {
                    Group grp = (Group)tr.GetObject(entry.Value, OpenMode.ForRead);
                    if (grp.GetXDataForApplication("CS_PaveEdge") == null) continue;
                    foreach (ComboBox box in new[] { comboBoxLE1, comboBoxRE1, comboBoxLE2, comboBoxRE2 })
                        box.Items.Add(grp.Name);
                }
                tr.Commit();
            }
        }

        private void IntersectionDesign_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK) return;
            _LE1 = comboBoxLE1.Text;
            _RE1 = comboBoxRE1.Text;
            _LE2 = comboBoxLE2.Text;
            _RE2 = comboBoxRE2.Text;
        }
    }
}
