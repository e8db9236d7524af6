using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace CECSRail
{
    /// <summary>
    /// Cant calculator for an alignment: on a circular arc the cant is 11.8 V² / R mm, capped at
    /// the maximum, positive where the alignment turns left (arc run forward) and negative where it
    /// turns right; straights have none and a transition runs linearly between its neighbours.
    /// The table can be edited (rows added or removed) before OK; _tvs then holds one point
    /// {station, cant, 0} per row.
    /// </summary>
    public partial class CantDesign : Form
    {
        public List<TypedValue> _tvs = new List<TypedValue>();
        private readonly List<string[]> _hcl;

        public CantDesign(List<string[]> hcl)
        {
            InitializeComponent();
            _hcl = hcl;
            Calculate();
        }

        private void Calculate()
        {
            double v = (double)numericUpDownSpeed.Value;
            double max = (double)numericUpDownMaxCant.Value;
            List<double[]> rows = new List<double[]>();
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                for (int i = 0; i < _hcl.Count; i++)
                {
                    double s1 = double.Parse(_hcl[i][1]), s2 = double.Parse(_hcl[i][2]);
                    Entity ent = (Entity)tr.GetObject(BellaVan.BellaVan.GetIdFromHandleString(_hcl[i][0]), OpenMode.ForRead);
                    if (ent is Arc arc)
                    {
                        double cant = Math.Round(Math.Min(11.8 * v * v / arc.Radius, max));
                        if (_hcl[i][3] != "F") cant = -cant;
                        rows.Add(new[] { s1, cant });
                        rows.Add(new[] { s2, cant });
                    }
                    else if (ent is Line || i == 0 || i == _hcl.Count - 1)
                    {
                        // A transition adds a point only where it starts or ends the alignment.
                        if (ent is Line || i == 0) rows.Add(new[] { s1, 0.0 });
                        if (ent is Line || i == _hcl.Count - 1) rows.Add(new[] { s2, 0.0 });
                    }
                }
                tr.Commit();
            }
            dataGridView1.Rows.Clear();
            foreach (double[] row in rows.OrderBy(x => x[0]))
                dataGridView1.Rows.Add(row[0].ToString("F3"), row[1].ToString("F0"));
        }

        private void buttonCalculate_Click(object sender, EventArgs e)
        {
            Calculate();
        }

        // Rows whose cells are not both numbers are left out.
        private void CantDesign_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK) return;
            _tvs.Clear();
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                if (double.TryParse(Convert.ToString(row.Cells[0].Value), out double sta) &&
                    double.TryParse(Convert.ToString(row.Cells[1].Value), out double cant))
                    _tvs.Add(new TypedValue(1010, new Point3d(sta, cant, 0)));
            }
        }
    }
}
