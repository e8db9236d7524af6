using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace BellaVan
{
    /// <summary>
    /// Edits a copy of an entity's extended data: listBox1 lists every value as "code: value",
    /// Set puts the text of textBox1 into the chosen value (read as the type of its group code),
    /// Delete drops it. After an OK result _xList holds the data per application name (1001), in
    /// order.
    /// </summary>
    public partial class XDataEditor : Form
    {
        public List<KeyValuePair<string, List<TypedValue>>> _xList = new List<KeyValuePair<string, List<TypedValue>>>();
        private readonly List<TypedValue> _values;

        public XDataEditor(TypedValue[] tv)
        {
            InitializeComponent();
            _values = tv.ToList();
            FillList();
        }

        private void FillList()
        {
            listBox1.Items.Clear();
            foreach (TypedValue v in _values)
                listBox1.Items.Add(v.TypeCode + ": " + v.Value);
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex != -1)
                textBox1.Text = Convert.ToString(_values[listBox1.SelectedIndex].Value);
        }

        private void buttonSet_Click(object sender, EventArgs e)
        {
            int i = listBox1.SelectedIndex;
            if (i == -1) return;
            short code = _values[i].TypeCode;
            try
            {
                _values[i] = new TypedValue(code, Parse(code, textBox1.Text));
            }
            catch (Exception)
            {
                MessageBox.Show("\"" + textBox1.Text + "\" is not a value for group code " + code);
                return;
            }
            FillList();
            listBox1.SelectedIndex = i;
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedIndex == -1) return;
            _values.RemoveAt(listBox1.SelectedIndex);
            FillList();
        }

        // Points are typed as x,y,z (brackets allowed), handles in hex; 1004 stays a string.
        private static object Parse(short code, string text)
        {
            IFormatProvider inv = CultureInfo.InvariantCulture;
            if (code >= 1010 && code <= 1013)
            {
                double[] c = text.Trim('(', ')', ' ').Split(',').Select(x => double.Parse(x, inv)).ToArray();
                return new Point3d(c[0], c[1], c.Length > 2 ? c[2] : 0);
            }
            if (code >= 1040 && code <= 1042) return double.Parse(text, inv);
            if (code == 1070) return short.Parse(text, inv);
            if (code == 1071) return int.Parse(text, inv);
            if (code == 1005) return new Handle(Convert.ToInt64(text, 16));
            return text;
        }

        // Values before the first application name have no owner and are dropped.
        private void XDataEditor_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK) return;
            _xList.Clear();
            foreach (TypedValue v in _values)
            {
                if (v.TypeCode == 1001)
                    _xList.Add(new KeyValuePair<string, List<TypedValue>>(v.Value.ToString(), new List<TypedValue>()));
                else if (_xList.Count > 0)
                    _xList.Last().Value.Add(v);
            }
        }
    }
}
