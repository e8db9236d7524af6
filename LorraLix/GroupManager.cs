/*
 * Lists the active drawing's groups and shows details of the one picked. FillList reads every
 * group once into _groups, keyed by group name, and fills the list box. The selection handler then
 * reads only that cached copy, so the details reflect the last load or Refresh and not later edits
 * to the drawing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace LorraLix
{
    /// <summary>
    /// Modeless list of the drawing's groups. Picking a name shows the group's description and
    /// how many entities it holds.
    /// </summary>
    public partial class GroupManager : Form
    {
        /// <summary>
        /// Maps a group name to {description, entity count as text}; the selection handler reads
        /// index 0 and index 1.
        /// </summary>
        private Dictionary<string, string[]> _groups = new Dictionary<string, string[]>();

        public GroupManager()
        {
            InitializeComponent();
        }
        private void GroupManager_Load(object sender, EventArgs e)
        {
            FillList();
        }
        private void FillList()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The cache is cleared together with the list so that no stale names survive a
            // Refresh.
            _groups.Clear();
            listBox1.Items.Clear();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                DBDictionary gd = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForRead);
                foreach (DBDictionaryEntry entry in gd)
                {
                    Group grp = (Group)tr.GetObject(entry.Value, OpenMode.ForRead);
                    // The indexer overwrites an existing key instead of throwing as Add would.
                    _groups[entry.Key] = new string[] { grp.Description, grp.NumEntities.ToString() };
                    listBox1.Items.Add(entry.Key);
                }
                tr.Commit();
            }
            // Clearing the list drops the selection, so the labels are reset here to match.
            labelDescription.Text = "";
            labelCount.Text = "";
        }
        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when the list is cleared or nothing is picked.
            if (listBox1.SelectedItem == null) return;
            string[] data = _groups[(string)listBox1.SelectedItem];
            labelDescription.Text = data[0];
            labelCount.Text = "Entities: " + data[1];
        }
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            FillList();
        }
        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            // Setting DialogResult closes only a form shown with ShowDialog, so Close is also
            // called for this modeless use.
            this.Close();
        }
    }
}
