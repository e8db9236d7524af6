/*
 * On AutoCAD startup, Initialize loads companion assemblies from the plugin's own folder and shows
 * a splash dialog. It then adds an icon pane at the front of the status bar and registers the CECS
 * 3 install folder in AutoCAD's support and trusted paths. It also sets ATTDIA to 0 and compares a
 * downloaded build number with _productVersion to offer an update bubble. Clicking the pane runs
 * Pane_MouseDown: a right click goes to PaneRightClick, and a left click builds a menu whose lower
 * part depends on whether objects are already selected.
 */
using Autodesk.AutoCAD.ApplicationServices;
using RalveTro;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System.Xml.XPath;
using MessageBox = System.Windows.Forms.MessageBox;
using Autodesk.AutoCAD.Runtime;
using System.Drawing;
using Microsoft.Win32;
using AcadApplication = Autodesk.AutoCAD.ApplicationServices.Application;


namespace LorraLix
{
    public partial class MyPlugin : IExtensionApplication
    {
        static IMyMessageBubble _bubble;
        public TrayItem _ti;
        /// <summary>
        /// Compared as a double with the downloaded build number, so a published 25.13 is greater
        /// than 25.128 and triggers the update bubble.
        /// </summary>
        public const double _productVersion = 25.128;
        public Entity _entity;

        #region Public methods

        void IExtensionApplication.Initialize()
        {
            string myPath = Assembly.GetExecutingAssembly().Location;
            // The trailing backslash is needed because each assembly file name is appended
            // directly to this path.
            myPath = Path.GetDirectoryName(myPath) + "\\";
            // The first LoadFrom that throws skips the loads after it; the alert shows its message
            // and startup goes on.
            try
            {
                Assembly.LoadFrom(myPath + "BellaVan.dll");
                Assembly.LoadFrom(myPath + "LorraLix.dll");
                Assembly.LoadFrom(myPath + "RalveTro.dll");
                Assembly.LoadFrom(myPath + "CECSSection.dll");
                Assembly.LoadFrom(myPath + "CECSRail.dll");
                Assembly.LoadFrom(myPath + "IFC_4.dll");
            }
            catch (System.Exception e)
            {
                AcadApplication.ShowAlertDialog(string.Format("\nCannot load all DLL files needed: {0}", e.Message));
            }
            // Splash Screen
            var splash = new Splash();
            // ShowDialog is modal, so the status bar and path setup below wait until the splash
            // closes.
            splash.ShowDialog();

            // STATUS BAR PANEL
            PaneCollection ptCol = AcadApplication.StatusBar.Panes;
            _pane.Icon = Icon.FromHandle(ELRILOR.Properties.Resources.ValnoTroA2.GetHicon());
            _pane.Style = PaneStyles.Normal;
            _pane.MouseDown += new StatusBarMouseDownEventHandler(Pane_MouseDown);
            _pane.MinimumWidth = 20;
            // Inserting at index 0 makes this the first pane, which Pane_MouseDown reads back as
            // Panes[0] when converting the click to screen coordinates.
            ptCol.Insert(0, _pane);
            AcadApplication.StatusBar.Update();

            // Add CECS3 path to Support File Search Path
            RegistryKey localMachine = Microsoft.Win32.Registry.CurrentUser;
            string folderPath = "";
            try
            {
                // OpenSubKey returns null for a missing key, so a missing level makes the chain
                // throw; the empty catch then leaves folderPath as an empty string.
                folderPath =
                (string)localMachine.OpenSubKey("Software").OpenSubKey("ValnoTro").OpenSubKey("CECS 3")
                    .GetValue("InstallFolder");
            }
            catch (System.Exception)
            {
            }

            var preferences = (AutoCAD.AcadPreferences)AcadApplication.Preferences;
            string[] paths = preferences.Files.SupportPath.Split(';');
            // Entries are compared as whole strings after splitting on semicolons, so the same
            // exact folder is added only once.
            if (!paths.Contains(folderPath))
            {
                preferences.Files.SupportPath += ";" + folderPath;
                AcadApplication.DocumentManager.MdiActiveDocument.Editor.WriteMessage("{0} path added to Support File Search Path...\n", folderPath);
            }

            //Set default system variables
            string trustedPaths = AcadApplication.GetSystemVariable("TRUSTEDPATHS") as string ?? "";
            // Skips an empty folder and one already listed; when TRUSTEDPATHS is empty the folder
            // is set alone, which avoids a leading semicolon.
            if (!string.IsNullOrEmpty(folderPath) && !trustedPaths.Split(';').Contains(folderPath))
            {
                AcadApplication.SetSystemVariable("TRUSTEDPATHS",
                    string.IsNullOrEmpty(trustedPaths) ? folderPath : trustedPaths + ";" + folderPath);
            }
            // With ATTDIA at 0, block attribute values are prompted on the command line instead of
            // in a dialog.
            AcadApplication.SetSystemVariable("ATTDIA", 0);

            // Network and parse failures are swallowed, so startup finishes without any update
            // notice.
            try
            {
            var webClient = new WebClient();
            var buildVersion = webClient.DownloadString("http://www.vendor.example/cecs/CECS3_BUILDNUMBER.txt");
            // InvariantCulture makes a '.' decimal parse the same on every locale.
            if (double.Parse(buildVersion, CultureInfo.InvariantCulture) > _productVersion)
            {
                _bubble = new MyAcadStatusBarBubble();
                _bubble.ShowBubbleWndow("CECS 3",
                    "Updated version of CECS 3 available!",
                    (string.Format("Build version: " + buildVersion +
                        " is now available! Your current version is: " + _productVersion.ToString())),
                    @"Go to CECS 3 download page", "https://cecs.vendor.example/FileSection.html", "");

            }
            }
            catch (System.Exception)
            {
            }
        }
        void Database_ObjectErased(object sender, ObjectErasedEventArgs e)
        {
        }
        private void Pane_MouseDown(object sender, StatusBarMouseDownEventArgs e)
        {
            Document doc = AcadApplication.DocumentManager.MdiActiveDocument;
            System.Drawing.Point MousePosition = new System.Drawing.Point(e.X, e.Y);
            System.Drawing.Point poPoint =
                    AcadApplication.StatusBar.Panes[0].PointToScreen(new System.Drawing.Point(e.X, e.Y));

            var mousePosition = AcadApplication.ToSystemWindowsPoint(MousePosition);
            Screen screen = System.Windows.Forms.Screen.FromPoint(poPoint);
            // The horizontal position is the screen's left edge plus the click X plus half the
            // working width, e.g. 0 + 10 + 960 = 970 on a 1920-wide screen.
            this._X = screen.Bounds.Left + MousePosition.X + (int)(0.5 * screen.WorkingArea.Width);
            MousePosition.X = _X; //horizontaly
            // Flips the click Y into a point near the bottom of the working area, e.g. 1040 - 5 =
            // 1035.
            MousePosition.Y = screen.WorkingArea.Height - MousePosition.Y; //verticaly
            if (e.Button == MouseButtons.Right) PaneRightClick(MousePosition.X, MousePosition.Y);
            if (e.Button == MouseButtons.Left)
            {
                // Picks up the objects already selected in the drawing, which decides below which
                // menu tail is added.
                PromptSelectionResult psr = doc.Editor.SelectImplied();
                ContextMenuStrip combo = new ContextMenuStrip();

                ToolStripItem item = combo.Items.Add("CECS 3    (" + _productVersion.ToString() + ")", ELRILOR.Properties.Resources.ValnoTroA2);
                item.BackColor = Color.DarkGray;
                item.ForeColor = Color.White;
                item.Click += (object o, EventArgs ee) =>
                {
                    doc.Editor.WriteMessage("CECS 3.0 - product version:{0}", _productVersion);
                    System.Diagnostics.Process.Start("http://cecs.vendor.example/");
                };

                combo.Items.Add("-");
                item = combo.Items.Add("Quick filter", ELRILOR.Properties.Resources.FF);
                item.Click += (object o, EventArgs ee) =>
                {
                    // The trailing space acts as Enter so the FF command runs, and the last
                    // argument echoes it on the command line.
                    AcadApplication.DocumentManager.MdiActiveDocument.SendStringToExecute("FF ", false, false, true);
                };

                combo.Items.Add("-");

                item = combo.Items.Add("Design groups manager", ELRILOR.Properties.Resources.selectRed);
                item.Click += onELRILORGroupManager;
                item = combo.Items.Add("CECS design explorer", ELRILOR.Properties.Resources._3_LAYERS);

                item.Click += onELRILORDesignManager;
                combo.Items.Add("-");

                // A null or empty selection gets the full menu; otherwise the menu is built for
                // the selected objects.
                if (psr.Value == null || psr.Value.Count == 0)
                {
                    getFullMenu(ref combo);
                }
                else
                {
                    getContextMenu(ref combo, psr);
                }
                // AboveRight opens the menu upward from the point, since the pane sits on the
                // bottom status bar.
                combo.Show(MousePosition, ToolStripDropDownDirection.AboveRight);
            }
        }
        #endregion
    }
}
