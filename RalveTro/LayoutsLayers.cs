using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RalveTro
{
    /// <summary>
    /// Ticks the layouts and the layers to freeze in their viewports. After an OK result _layouts
    /// and _layers hold the ticked names.
    /// </summary>
    public partial class LayoutsLayers : Form
    {
        public List<string> _layouts = new List<string>();
        public List<string> _layers = new List<string>();

        public LayoutsLayers(List<string> layouts, List<string> layers)
        {
            InitializeComponent();
            checkedListBoxLayouts.Items.AddRange(layouts.ToArray());
            checkedListBoxLayers.Items.AddRange(layers.ToArray());
        }

        private void LayoutsLayers_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK) return;
            _layouts = checkedListBoxLayouts.CheckedItems.Cast<string>().ToList();
            _layers = checkedListBoxLayers.CheckedItems.Cast<string>().ToList();
        }
    }
}
