using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace RalveTro
{
    /// <summary>
    /// Shows the superelevation schemes SUPERELEVATION computed for an alignment, planar (one
    /// slope across) or crowned (a slope per side), as station / left / right slope in percent.
    /// Save stores the shown scheme as a superelevation pattern (points {station, slope, -1} for
    /// the left side, then {station, slope, +1} for the right); Draw draws its diagram at a
    /// picked point. Opened without data it shows an empty scheme.
    /// </summary>
    public partial class Superelevation : Form
    {
        /// <summary>
        /// Start station of the last superelevation diagram drawn.
        /// </summary>
        public static double startSta = 0;

        private readonly string _osovina = "";
        private readonly List<double[]> _planar = new List<double[]>();
        private readonly List<double[]> _crowned = new List<double[]>();
        private readonly double _thei, _wL, _wR;
        private readonly Dictionary<string, Group> _ivice = new Dictionary<string, Group>();

        public Superelevation()
        {
            InitializeComponent();
            buttonSave.Enabled = false;
            buttonDraw.Enabled = false;
        }

        /// <summary>
        /// planar rows are {station, slope, wL, wR}, crowned rows {station, left, right, wL, wR}.
        /// With the outer edge groups the diagram records the edge lines, otherwise the widths.
        /// </summary>
        public Superelevation(string osovina, List<double[]> planar, List<double[]> crowned, double thei, double wL, double wR,
            Group leftOuter, Group leftInner, Group rightInner, Group rightOuter) : this()
        {
            _osovina = osovina;
            _planar = planar;
            _crowned = crowned;
            _thei = thei;
            _wL = wL;
            _wR = wR;
            if (leftOuter != null && rightOuter != null)
            {
                _ivice["LEFTOUTER"] = leftOuter;
                _ivice["RIGHTOUTER"] = rightOuter;
                if (leftInner != null && rightInner != null)
                {
                    _ivice["LEFTINNER"] = leftInner;
                    _ivice["RIGHTINNER"] = rightInner;
                }
            }
            labelAlignment.Text = osovina;
            buttonSave.Enabled = true;
            buttonDraw.Enabled = true;
            FillList();
        }

        // {station, left slope, right slope} of the shown scheme.
        private List<double[]> Rows()
        {
            if (radioButtonCrowned.Checked)
                return _crowned.Select(x => new[] { x[0], x[1], x[2] }).ToList();
            return _planar.Select(x => new[] { x[0], x[1], x[1] }).ToList();
        }

        private void FillList()
        {
            listViewScheme.Items.Clear();
            foreach (double[] row in Rows())
                listViewScheme.Items.Add(new ListViewItem(new[] { row[0].ToString("F3"), row[1].ToString("F2"), row[2].ToString("F2") }));
        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            FillList();
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            List<double[]> rows = Rows();
            if (rows.Count == 0) return;
            List<TypedValue> tvs = new List<TypedValue>();
            tvs.AddRange(rows.Select(x => new TypedValue(1010, new Point3d(x[0], x[1], -1))));
            tvs.AddRange(rows.Select(x => new TypedValue(1010, new Point3d(x[0], x[2], 1))));
            BellaVan.NOD.DictManager("CECS_SuperelevationPattern", _osovina, tvs.ToArray());
        }

        // The diagram takes planar rows as {station, slope} and crowned rows whole.
        private void buttonDraw_Click(object sender, EventArgs e)
        {
            List<double[]> supList = radioButtonCrowned.Checked ? _crowned : _planar.Select(x => new[] { x[0], x[1] }).ToList();
            if (supList.Count == 0) return;
            Document doc = AcAp.DocumentManager.MdiActiveDocument;
            PromptPointResult ppr = doc.Editor.GetPoint(new PromptPointOptions("\nSuperelevation diagram insertion point"));
            if (ppr.Status != PromptStatus.OK) return;
            using (doc.LockDocument())
            {
                if (_ivice.Count > 0)
                    CSAlignment.DrawSuperelevationPattern(_osovina, supList, ppr.Value, _thei, _ivice);
                else
                    CSAlignment.DrawSuperelevationPattern(_osovina, supList, ppr.Value, _thei, _wL, _wR);
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
