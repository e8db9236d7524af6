using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BellaVan
{
    /// <summary>
    /// Picks one record name of a design dictionary under the named-object dictionary (alignments,
    /// profiles, surfaces, ...). The name is in strResult after an OK result.
    /// </summary>
    public partial class SelectDesignItem : Form
    {
        public string strResult = "";

        /// <summary>
        /// With onlyOpenedDocs true the box also takes a typed name that is not in the list yet: the
        /// callers that pass true ask for the name a new record is saved under.
        /// </summary>
        public SelectDesignItem(string dict, bool onlyOpenedDocs = false)
        {
            InitializeComponent();
            label1.Text = dict;
            comboBox1.Items.AddRange(DictKeys(dict).ToArray());
            if (onlyOpenedDocs)
                comboBox1.DropDownStyle = ComboBoxStyle.DropDown;
            else if (comboBox1.Items.Count > 0)
                comboBox1.SelectedIndex = 0;
        }

        public SelectDesignItem(string dict, string title) : this(dict, false)
        {
            Text = title;
        }

        /// <summary>
        /// The record names of the dictionary dict of the active drawing's named-object dictionary,
        /// empty when it does not exist; nothing is created.
        /// </summary>
        public static List<string> DictKeys(string dict)
        {
            List<string> keys = new List<string>();
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary nod = (DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                if (nod.Contains(dict))
                {
                    DBDictionary d = tr.GetObject(nod.GetAt(dict), OpenMode.ForRead) as DBDictionary;
                    if (d != null)
                        foreach (DBDictionaryEntry entry in d)
                            keys.Add(entry.Key);
                }
                tr.Commit();
            }
            return keys;
        }

        private void SelectDesignItem_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK) return;
            strResult = comboBox1.Text.Trim();
        }
    }
}
