using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using BellaVan;
using LorraLix;

namespace ELRILOR
{
    /// <summary>
    /// Interaction logic for SurfacesTab.xaml
    /// </summary>
    public partial class SurfacesTab : UserControl
    {
        

        public SurfacesTab()
        {
            InitializeComponent();
            PopulateSurfacesList();
        }
        /// <summary>
        /// The names come from the "ELRILOR_Surfaces" store. The combo box is cleared before
        /// filling, then the first name is selected.
        /// </summary>
        private void PopulateSurfacesList()
        {
            comboBoxSurfaces.Items.Clear();
            List<string> nams = NOD.ListaOsovina("ELRILOR_Surfaces");
            foreach (string s in nams)
            {
                comboBoxSurfaces.Items.Add(s);
            }
            comboBoxSurfaces.SelectedIndex = 0;
        }

        

        private void buttonAddSrf_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
