using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RalveTro
{
    /// <summary>
    /// Picks the curve data shown in the curve label tables. After an OK result _dataList holds
    /// the ticked {description, symbol} pairs; a symbol "X;Y" names the two coordinates.
    /// </summary>
    public partial class CurveDataLabelsDlg : Form
    {
        public List<Tuple<string, string>> _dataList = new List<Tuple<string, string>>();

        // The descriptions the labelling writes, with their symbols.
        private static readonly Tuple<string, string>[] Items =
        {
            Tuple.Create("Radius", "R"),
            Tuple.Create("A parameter", "A"),
            Tuple.Create("Tau", "τ"),
            Tuple.Create("Length of transitional curve", "L"),
            Tuple.Create("Theta", "θ"),
            Tuple.Create("Length of circular curve", "Lc"),
            Tuple.Create("Turning angle", "γ"),
            Tuple.Create("Tangent", "Tg"),
            Tuple.Create("Radial distance", "b"),
            Tuple.Create("Center point coordinates", "Xc;Yc"),
            Tuple.Create("Tangent PI coordinates", "X;Y"),
        };

        public CurveDataLabelsDlg()
        {
            InitializeComponent();
            foreach (var item in Items)
                checkedListBox1.Items.Add(item.Item1, item.Item1 == "Radius" || item.Item1 == "A parameter" || item.Item1 == "Turning angle" || item.Item1 == "Tangent");
        }

        private void CurveDataLabelsDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK) return;
            _dataList = checkedListBox1.CheckedIndices.Cast<int>().Select(i => Items[i]).ToList();
        }
    }
}
