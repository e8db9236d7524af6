/*
 * A WPF panel for an AutoCAD plugin that lists the names stored under one key in the drawing and
 * launches plan-geometry commands. The constructor builds the XAML controls, fills the list and
 * attaches right-click menus to two buttons. Each button handler takes the active document and
 * locks it while it calls a command method or queues command text. The add and remove handlers
 * change the stored names, then clear and refill the list from the same source and select the
 * first entry.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace LorraLix
{
    /// <summary>
    /// Interaction logic for AlignmentsTab.xaml
    /// </summary>
    public partial class AlignmentsTab : UserControl
    {
        public AlignmentsTab()
        {
            // Must run before LoadUserControlData, which uses AliList, ARAbutton and REVCOMbutton;
            // those are created from the XAML here.
            this.InitializeComponent();
            this.LoadUserControlData();
        }

        private void LoadUserControlData()
        {
            // Fills the list with the names returned for the "ELRILOR_Alignments" key; the same
            // key is used by the add and remove handlers, so all three must change together.
            List<string> hcls = BellaVan.NOD.ListaOsovina("ELRILOR_Alignments");
            foreach (string s in hcls)
            {
                AliList.Items.Add(s);
            }
            // Selecting the first name gives RemoveHcl_Click and Button_Click an item to act on
            // without a click from the user.
            AliList.SelectedIndex = 0;


            //CONTEXT
            System.Windows.Controls.ContextMenu firstC = new ContextMenu();
            System.Windows.Controls.MenuItem firstCposl1 = new MenuItem();
            firstCposl1.Header = "'Sliding' A-R-A curve";
            firstCposl1.Click += FREEPKPbutton_Click;
            firstC.Items.Add(firstCposl1);
            this.ARAbutton.ContextMenu = firstC;

            // The variables are reused to build a second, separate menu; the first menu stays
            // attached to ARAbutton.
            firstC = new ContextMenu();
            firstCposl1 = new MenuItem();
            firstCposl1.Header = "'Sliding' reverse / compound curve";
            firstCposl1.Click += (e, o) => {
                // The active document is read when the item is clicked, not when the menu is
                // built, so it follows the drawing the user switched to.
                var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // Code run from a modeless panel is outside AutoCAD's command context and must
                // lock the document before changing it; disposing the lock releases it.
                using (var docLock = doc.LockDocument())
                {
                    RalveTro.PlanCommand.FreeSiOkrivina();
                }
            };
            firstC.Items.Add(firstCposl1);
            this.REVCOMbutton.ContextMenu = firstC;
        }

        private void ARAbutton_Click(object sender, RoutedEventArgs e)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (var docLock = doc.LockDocument())
            {
                RalveTro.PlanCommand.ProstaPutnaKrivina();
            }

            doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;



        }

        /// <summary>
        /// Runs the same plan command as ARAbutton_Click.
        /// </summary>
        private void LRLbutton_Click(object sender, RoutedEventArgs e)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (var docLock = doc.LockDocument())
            {
                RalveTro.PlanCommand.ProstaPutnaKrivina();
            }

            doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;


        }

        private void _3Rbutton_Click(object sender, RoutedEventArgs e)
        {


            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (var docLock = doc.LockDocument())
            {
                // SendStringToExecute only queues the text, and the trailing space acts as Enter.
                // The command runs after this handler returns, so the lock covers the queuing and
                // not the command itself.
                doc.SendStringToExecute("3ARCCURVE ", true, false, true);
            }
            doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;



        }

        private void SObutton_Click(object sender, RoutedEventArgs e)
        {

            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (var docLock = doc.LockDocument())
            {
                RalveTro.PlanCommand.SiOkrivina();
            }
            doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;



        }

        private void BUILDALIbutton_Click(object sender, RoutedEventArgs e)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (var docLock = doc.LockDocument())
            {
                // Queued the same way as the three-arc command, so it also runs after the lock is
                // released.
                doc.SendStringToExecute("BUILDALI ", true, false, true);
            }
            doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        }



        private void FREEPKPbutton_Click(object sender, RoutedEventArgs e)
        {

            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (var docLock = doc.LockDocument())
            {
                RalveTro.PlanCommand.ProstaPutnaKrivinaFree();
            }
            doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;



        }

        private void ARAbutton_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            Point p = e.GetPosition((IInputElement)e.MouseDevice.Captured);

        }
        private void AddHcl_Click(object sender, RoutedEventArgs e)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (var docLock = doc.LockDocument())
            {
                // The list is refilled after this block, once the lock has been released, so it
                // shows the names as stored after DefHcl.
                RalveTro.PlanCommand.DefHcl();
            }
            // Clearing first keeps names already shown from being added a second time.
            AliList.Items.Clear();
            List<string> hcls = BellaVan.NOD.ListaOsovina("ELRILOR_Alignments");
            foreach (string s in hcls)
            {
                AliList.Items.Add(s);
            }
            AliList.SelectedIndex = 0;
        }
        private void RemoveHcl_Click(object sender, RoutedEventArgs e)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // An empty list has no SelectedItem, so without this return the ToString call below
            // would fail.
            if (AliList.Items.Count == 0) return;
            using (var docLock = doc.LockDocument())
            {
                // Deletes the stored record whose name matches the selected entry under the same
                // key the list is read from.
                BellaVan.NOD.removeXRecord("ELRILOR_Alignments", AliList.SelectedItem.ToString());
            }
            AliList.Items.Clear();
            List<string> hcls = BellaVan.NOD.ListaOsovina("ELRILOR_Alignments");
            foreach (string s in hcls)
            {
                AliList.Items.Add(s);
            }
            AliList.SelectedIndex = 0;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // An index of -1 means nothing is selected, so SelectedItem would be null.
            if (AliList.SelectedIndex == -1) return;
            string imeOsovine = AliList.SelectedItem.ToString();

        }

    }
}
