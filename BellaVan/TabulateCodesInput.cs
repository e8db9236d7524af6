using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BellaVan
{
    /// <summary>
    /// Options of TABLECODES: the code name whose markers (CODES inserts with DUCKCODES XData and
    /// NAME / NUM attributes) are tabulated, the table style, X/Y or station/offset columns, a Z
    /// column and the precision. After an OK result _coordData holds the markers of that code,
    /// number and insertion point, in number order.
    /// </summary>
    public partial class TabulateCodesInput : Form
    {
        public string _tableStyle = "";
        public int _ucs = 0;
        public string _Name = "";
        public int _z = 0;
        public List<Tuple<string, double[]>> _coordData = new List<Tuple<string, double[]>>();
        public int _prec = 3;

        // Per marker: code name, number, insertion point.
        private readonly List<Tuple<string, string, double[]>> _markers = new List<Tuple<string, string, double[]>>();

        public TabulateCodesInput()
        {
            InitializeComponent();
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary styles = (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead);
                foreach (DBDictionaryEntry entry in styles)
                    comboBoxStyle.Items.Add(entry.Key);

                // Only the current space is scanned, so markers in other layouts are not listed.
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                foreach (ObjectId id in space)
                {
                    BlockReference br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                    if (br == null || br.GetXDataForApplication("DUCKCODES") == null) continue;
                    // A marker with no NAME or NUM attribute keeps "" for it, so "" can appear as
                    // a code name.
                    string name = "", num = "";
                    foreach (ObjectId attId in br.AttributeCollection)
                    {
                        AttributeReference att = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                        // Tags are matched case-sensitively; if a tag repeats, the last one wins.
                        if (att.Tag == "NAME") name = att.TextString;
                        if (att.Tag == "NUM") num = att.TextString;
                    }
                    _markers.Add(Tuple.Create(name, num, new double[] { br.Position.X, br.Position.Y, br.Position.Z }));
                }
                tr.Commit();
            }
            comboBoxCode.Items.AddRange(_markers.Select(x => x.Item1).Distinct().ToArray());
            if (comboBoxCode.Items.Count > 0) comboBoxCode.SelectedIndex = 0;
            int standard = comboBoxStyle.Items.IndexOf("Standard");
            // "Standard" is preferred, else the first style.
            if (comboBoxStyle.Items.Count > 0) comboBoxStyle.SelectedIndex = standard != -1 ? standard : 0;
        }

        private void TabulateCodesInput_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Results are copied only on OK; after Cancel _coordData stays empty and the other
            // fields keep their defaults.
            if (DialogResult != DialogResult.OK) return;
            _Name = comboBoxCode.Text;
            _tableStyle = comboBoxStyle.Text;
            _ucs = radioButtonStation.Checked ? 1 : 0;
            _z = checkBoxZ.Checked ? 1 : 0;
            _prec = (int)numericUpDownPrec.Value;
            // Numbers are compared as integers, so "2", "10", "A" sort as 2, 10, A rather than as
            // text ("10" before "2"). A NUM that does not parse sorts last via int.MaxValue, and
            // OrderBy is stable, so ties keep drawing order.
            _coordData = _markers.Where(x => x.Item1 == _Name)
                .OrderBy(x => int.TryParse(x.Item2, out int n) ? n : int.MaxValue)
                .Select(x => Tuple.Create(x.Item2, x.Item3)).ToList();
        }
    }
}
