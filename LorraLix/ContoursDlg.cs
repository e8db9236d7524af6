/*
 * Collects contour settings into public fields that the caller reads once the dialog returns OK.
 * On load it lists the layer names of the active drawing. The OK handler then copies every control
 * into the fields, so the fields change only when OK is pressed and keep their initial values
 * after Cancel.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace LorraLix
{
    /// <summary>
    /// Contour settings: how the 3D faces are chosen (selecttype 0-5, the radio buttons in
    /// groupBox1 from top to bottom), the step, every n-th contour highlighted in the chosen
    /// colour and lineweight, spline smoothing and an optional layer.
    /// </summary>
    public partial class ContoursDlg : Form
    {
        /// <summary>
        /// These are the initial values, and they are what a caller reads if OK is never pressed.
        /// </summary>
        public int selecttype = 5;
        public short colorindex = 7;
        public int highlight = 5;
        public double step = 1.0;
        public bool splined = false;
        public bool defLayer = false;
        public string layer = "";
        public string lwt = "ByLayer";

        public ContoursDlg()
        {
            InitializeComponent();
            comboBoxLwt.SelectedIndex = 0;
        }
        private void ContoursDlg_Load(object sender, EventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The layer table is only opened for read, so committing this transaction leaves the
            // drawing unchanged.
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)tr.GetObject(doc.Database.LayerTableId, OpenMode.ForRead);
                foreach (ObjectId id in lt)
                {
                    comboBoxLayer.Items.Add(((LayerTableRecord)tr.GetObject(id, OpenMode.ForRead)).Name);
                }
                tr.Commit();
            }
            // The guard leaves no selection when the list is empty, instead of failing on index 0.
            if (comboBoxLayer.Items.Count > 0) comboBoxLayer.SelectedIndex = 0;
        }
        private void checkBoxLayer_CheckedChanged(object sender, EventArgs e)
        {
            comboBoxLayer.Enabled = checkBoxLayer.Checked;
        }
        private void button1_Click(object sender, EventArgs e)
        {
            RadioButton[] types = { radioButton1, radioButton2, radioButton3, radioButton4, radioButton5, radioButton6 };
            // FindIndex returns -1 when no button is checked; otherwise it returns 0-5 in the
            // order of the array.
            selecttype = Array.FindIndex(types, x => x.Checked);
            // double.Parse follows the current culture and throws on text such as "" or "abc".
            // That happens before DialogResult is set, with selecttype already overwritten.
            step = double.Parse(textBoxStep.Text);
            highlight = (int)numericUpDownHighlight.Value;
            colorindex = (short)numericUpDownColor.Value;
            splined = checkBoxSplined.Checked;
            defLayer = checkBoxLayer.Checked;
            layer = comboBoxLayer.Text;
            lwt = comboBoxLwt.Text;
            // Setting DialogResult closes a modal dialog and returns OK from ShowDialog.
            this.DialogResult = DialogResult.OK;
        }
        private void button2_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
    }
}
