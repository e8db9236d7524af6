/*
 * Hosts a map web page in a WebView2 control inside a Windows Forms window and moves geometry both
 * ways between that page and the active AutoCAD drawing. The constructor fills the alignment list,
 * then an async chain creates the browser, navigates to MapPageUrl and registers this window to
 * page script as "prozor" only while navigation targets the map page's origin. Drawing geometry is
 * sampled into the static _alignment list and sent point by point to page script functions by
 * ShowPath. Page clicks come back as web messages: "FillPoly" points accumulate in _alignment and
 * "DrawPoly" turns them into a drawing polyline, but only while _koord is set. Because _alignment
 * is a single shared buffer, each operation clears or replaces it before filling it.
 */
namespace BellaVan
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.EditorInput;
    using System.Runtime.Serialization.Json;
    using System.Xml.Linq;
    using Microsoft.Web.WebView2.Core;
    using Autodesk.AutoCAD.Geometry;
    using Point2d = Autodesk.AutoCAD.Geometry.Point2d;
    using Application = Autodesk.AutoCAD.ApplicationServices.Application;
    using System.Runtime.InteropServices;
    using System.Globalization;
    using System.Net;
    using System.IO;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// ComVisible is needed because AddHostObjectToScript hands this form to page script as a COM
    /// object.
    /// </summary>
    [ComVisible(true)]
    public class GoogleMapView : Form
    {
        /// <summary>
        /// Created once in InitializeAsync with the temp folder as user-data folder, then reused by
        /// InitGMapWindow.
        /// </summary>
        private CoreWebView2Environment _webView2Environment = null;
        /// <summary>
        /// Serves both as the navigation target and as the origin reference for IsMapPageOrigin,
        /// which compares only scheme, host and port.
        /// </summary>
        private const string MapPageUrl = "https://maps.example/GM/GM_CECS_app.html";
        /// <summary>
        /// Records whether "prozor" is registered, so removal is attempted only after an add.
        /// </summary>
        private bool _hostObjectAdded;

        /// <summary>
        /// Holds the last map point after AGROS.Konvert, set by CallMe.
        /// </summary>
        public static double[] _pointOnMap;
        public static Autodesk.AutoCAD.Geometry.Point3d _pt;
        /// <summary>
        /// Chooses what CallMe does with a point; only "StationOffset" produces output.
        /// </summary>
        public static string _TIP;
        /// <summary>
        /// Static buffer shared by every sampling, display and drawing path; callers clear or
        /// replace it before use.
        /// </summary>
        public static List<double[]> _alignment = new List<double[]>();
        /// <summary>
        /// Raw JSON of the last message from the map origin, stored even when _koord is false.
        /// </summary>
        private string _parameter;
        /// <summary>
        /// Gate for acting on page messages: set by the Draw Polyline command, cleared by DrawPoly.
        /// </summary>
        private bool _koord;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem alignmentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBox1;
        private System.Windows.Forms.ToolStripMenuItem showOnMapToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem drawToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem polylineToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem importToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem polylinesToolStripMenuItem;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView21;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonRoadEdges;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
       
        /// <summary>
        /// InitializeComponent must run first because InitializeAsync uses webView21; being async
        /// void, InitializeAsync returns at its first await, so the combo box fills while the
        /// browser is still starting.
        /// </summary>
        public GoogleMapView()
        {
            
            InitializeComponent();
            InitializeAsync();

            // lista osovina
            NOD.CheckorCreateAppDictionary("ELRILOR_Alignments");
            // The dictionary is checked or created just before, so this read finds an existing
            // entry; an empty list leaves no selection, and ShowOnMap then does nothing.
            List<string> OSOVINE = NOD.ListaOsovina("ELRILOR_Alignments");
            toolStripComboBox1.Items.Clear();
            toolStripComboBox1.Items.AddRange(OSOVINE.ToArray());
            if (toolStripComboBox1.Items.Count > 0)
                toolStripComboBox1.SelectedItem = toolStripComboBox1.Items[0];

        }
        /// <summary>
        /// ConfigureAwait(true) keeps each continuation on the UI thread, which WebView2 calls
        /// need. The first startup script posts each new document's URL to the host; the second
        /// shows an alert for every message the host posts. The message handler is attached before
        /// navigation begins.
        /// </summary>
        private async void InitializeAsync()
        {
            string tempDir = System.IO.Path.GetTempPath();
            _webView2Environment = await CoreWebView2Environment.CreateAsync(null, tempDir, null).ConfigureAwait(true);
            await webView21.EnsureCoreWebView2Async(_webView2Environment).ConfigureAwait(true);
            await webView21.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("window.chrome.webview.postMessage(window.document.URL);").ConfigureAwait(true);
            await webView21.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("window.chrome.webview.addEventListener('message', event => alert(event.data));").ConfigureAwait(true);
            webView21.WebMessageReceived += WebView21_WebMessageReceived;
            InitGMapWindow();
        }
        /// <summary>
        /// NavigationStarting is subscribed before Navigate, so even the first navigation registers
        /// the host object.
        /// </summary>
        private async void InitGMapWindow()
        {
            await webView21.EnsureCoreWebView2Async(_webView2Environment).ConfigureAwait(true);
            // make an object visible to the page’s script as window.chrome.webview.hostObjects.prozor
            webView21.CoreWebView2.NavigationStarting += WebView21_NavigationStarting;
            webView21.CoreWebView2.Navigate(MapPageUrl);

        }

        /// <summary>
        /// Any absolute URI with the same scheme, host and port matches, whatever its path, with
        /// case ignored; a relative or unparsable string fails TryCreate and returns false.
        /// </summary>
        private static bool IsMapPageOrigin(string uri)
        {
            Uri u;
            return Uri.TryCreate(uri, UriKind.Absolute, out u)
                && Uri.Compare(u, new Uri(MapPageUrl), UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Registers the form on a map-origin navigation and removes it on navigation elsewhere,
        /// but only if it was registered.
        /// </summary>
        private void UpdateHostObject(string uri)
        {
            if (IsMapPageOrigin(uri))
            {
                webView21.CoreWebView2.AddHostObjectToScript("prozor", this);
                _hostObjectAdded = true;
            }
            else if (_hostObjectAdded)
            {
                webView21.CoreWebView2.RemoveHostObjectFromScript("prozor");
                _hostObjectAdded = false;
            }
        }

        private void WebView21_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            UpdateHostObject(e.Uri);
        }
        
        /// <summary>
        /// Messages from other origins are dropped. A message such as ["Coords",12.5,45.25] splits
        /// on brackets and commas into "", "\"Coords\"", "12.5", "45.25", "", so index 1 is the
        /// quoted tag and indexes 2 and 3 the two numbers.
        /// </summary>
        private void WebView21_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            if (!IsMapPageOrigin(e.Source)) return;
            _parameter = e.WebMessageAsJson;
            if (_koord == false) return;
            string[] result = _parameter.Split(new Char[] { '[', ',', ']' });
            if (result.Length < 2) return;
            if (result[1] == "\"Coords\"")
            {
                CallMe(result[2] + ":" + result[3]);
                
            }
            if (result[1] == "\"FillPoly\"")
            {
                FillPoly(result[2]+ ":" + result[3]);
            }
            if (result[1] == "\"DrawPoly\"")
            {
                DrawPoly();
            }
        }
        /// <summary>
        /// Parses the "E:N" text with invariant culture, so a dot is the decimal separator, passes
        /// it through AGROS.Konvert with a zero third value and keeps the first two results;
        /// nothing is drawn until DrawPoly.
        /// </summary>
        public void FillPoly(string arg)
        {
            string[] destinacija = arg.Split(":".ToCharArray());
            double E = Convert.ToDouble(destinacija[0], CultureInfo.InvariantCulture);
            double N = Convert.ToDouble(destinacija[1], CultureInfo.InvariantCulture);
            double[] ET_NTpt = AGROS.Konvert(new double[] { E, N, 0 });

            _alignment.Add(new double[] { ET_NTpt[0], ET_NTpt[1] });
            
            
        }
        /// <summary>
        /// The document is locked because this runs from a form event outside any command. _koord
        /// is cleared first so later page messages are ignored. Vertices follow _alignment order
        /// with zero bulge and width; the current space is read-opened and upgraded only for the
        /// append, and the buffer is cleared after commit.
        /// </summary>
        public void DrawPoly()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            DocumentLock docLock = doc.LockDocument();
            _koord = false;
            using (Transaction ta = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)ta.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                Polyline pline = new Polyline();
                int indx = 0;
                foreach(double[] c in _alignment)
                {
                    pline.AddVertexAt(indx, new Point2d(c[0], c[1]), 0, 0, 0);
                    indx++;
                }
                btr.UpgradeOpen();
                btr.AppendEntity(pline);
                ta.AddNewlyCreatedDBObject(pline, true);
                ta.Commit();
            }
            docLock.Dispose();
            _alignment.Clear();
        }
        /// <summary>
        /// Converts the point as FillPoly does and keeps it in _pointOnMap. The text has three
        /// decimals, e.g. 4567.8912 and 123.4 become "X:4567.891  Y:123.400", and is written to the
        /// command line only for "StationOffset". ShowMarker receives the unconverted E and N with
        /// that text.
        /// </summary>
        public void CallMe(string arg)
        {
            string[] destinacija = arg.Split(":".ToCharArray());
            double E = Convert.ToDouble(destinacija[0], CultureInfo.InvariantCulture);
            double N = Convert.ToDouble(destinacija[1], CultureInfo.InvariantCulture);
            double[] ET_NTpt = AGROS.Konvert(new double[] { E, N, 0 });

            _pointOnMap = ET_NTpt;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            DocumentLock docLock = doc.LockDocument();
            string coords = String.Format("X:{0:F3}  Y:{1:F3}", _pointOnMap[0], _pointOnMap[1]);
            switch (_TIP)
            {
                
                case "StationOffset":
                    doc.Editor.WriteMessage("\n" + coords);
                    break;

                default:
                    break;
            }
            
            docLock.Dispose();
            webView21.ExecuteScriptFunctionAsync("ShowMarker", E, N, coords);
        }
       
        /// <summary>
        /// With on true, each buffered point goes through AGROS.Invert and is sent to both
        /// CreatePutanja and SvePutanje, then tip 0 calls ShowPath and tip 1 ShowAlignment with the
        /// colour and width; any other tip sends the points with no display call. With on false,
        /// only ClearPutanja runs and the other arguments are ignored. None of the script calls are
        /// awaited.
        /// </summary>
        public void ShowPath(bool on, int tip, string color, int w)
        {
            if(on == true)
            {
                foreach (double[] c in _alignment)
                {
                    double[] E_NT = AGROS.Invert(new double[] {c[0], c[1], 0 });
                    webView21.ExecuteScriptFunctionAsync("CreatePutanja", E_NT[0], E_NT[1]);
                    webView21.ExecuteScriptFunctionAsync("SvePutanje", E_NT[0], E_NT[1]);
                }
                if(tip == 0)
                {
                    webView21.ExecuteScriptFunctionAsync("ShowPath", color, w);
                    
                }
                if(tip == 1)
                {
                    webView21.ExecuteScriptFunctionAsync("ShowAlignment", color, w);
                }
            }
            else
            {
                webView21.ExecuteScriptFunctionAsync("ClearPutanja");
            }

        }
        /// <summary>
        /// Refreshes the host object for the current page, then starts the page's GetCoords script
        /// without waiting for its result.
        /// </summary>
        public Task GetPointFromMaps()
        {
            // need to expose pointOnMap.
            UpdateHostObject(webView21.CoreWebView2.Source);
            Task<string> pointOnMap = webView21.ExecuteScriptFunctionAsync("GetCoords");
            return null;

        }
        #region Show on Map
        /// <summary>
        /// Samples the selected alignment every 2 units, calls ClearPutanja, and shows the
        /// alignment in red at width 3. An EdgeLines dialog then returns four group names; on
        /// Cancel the lock is released and the centreline stays shown. Each name resolves to group
        /// entities through RalveTro, and a missing group is skipped. Outer edges are drawn dark at
        /// width 3, inner edges teal at width 2.
        /// </summary>
        private void ShowOnMapToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (toolStripComboBox1.SelectedItem == null) return;
            string osovina = toolStripComboBox1.SelectedItem.ToString();
            double korak = 2;
            _alignment = GetCoordlistForHcl(osovina, korak);
            ShowPath(false, 0, "", 0);
            ShowPath(true, 1,"#FF0000", 3);
            _alignment.Clear();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            DocumentLock docLock = doc.LockDocument();
            string _LOPE="";
            string _LIPE="";
            string _RIPE="";
            string _ROPE = "";
            EdgeLines edgesForm = new EdgeLines(osovina);
            
            DialogResult result = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, edgesForm, true);

            if (result == System.Windows.Forms.DialogResult.Cancel)
            {
                docLock.Dispose();
                return;
            }
            
            _LOPE = edgesForm._LOPE;
            _LIPE = edgesForm._LIPE;
            _RIPE = edgesForm._RIPE;
            _ROPE = edgesForm._ROPE;
            Entity[] LOPE = RalveTro.PlanCommand.GetGroupForName(_LOPE) != null ? RalveTro.CSAlignment.GetGroupEntities(RalveTro.PlanCommand.GetGroupForName(_LOPE)) : null;
            Entity[] ROPE = RalveTro.PlanCommand.GetGroupForName(_ROPE) != null ? RalveTro.CSAlignment.GetGroupEntities(RalveTro.PlanCommand.GetGroupForName(_ROPE)) : null;
            Entity[] LIPE = RalveTro.PlanCommand.GetGroupForName(_LIPE) != null ? RalveTro.CSAlignment.GetGroupEntities(RalveTro.PlanCommand.GetGroupForName(_LIPE)) : null;
            Entity[] RIPE = RalveTro.PlanCommand.GetGroupForName(_RIPE) != null ? RalveTro.CSAlignment.GetGroupEntities(RalveTro.PlanCommand.GetGroupForName(_RIPE)) : null;
            
            if (LOPE != null)
                DrawEdges(LOPE, "#212F3D", 3);
            if (LIPE != null)
                DrawEdges(LIPE, "#008B8B", 2);
            if (RIPE != null)
                DrawEdges(RIPE, "#008B8B", 2);
            if (ROPE != null)
                DrawEdges(ROPE, "#212F3D", 3);
            
            _alignment.Clear();
            docLock.Dispose();
        }
        /// <summary>
        /// Only entities whose exact type is Line, Arc or Polyline pass, so derived types are
        /// skipped. Points are taken at whole-number distances below the curve length: length 3.5
        /// gives 0, 1, 2, 3, while length 3 gives 0, 1, 2. Each entity is sent separately, with
        /// ClearPutanja before it.
        /// </summary>
        private void DrawEdges(Entity[] ents, string color, int width)
        {
            foreach (Entity e in ents)
            {
                _alignment.Clear();
                if (e.GetType() != typeof(Line) && e.GetType() != typeof(Arc) && e.GetType() != typeof(Polyline))
                    continue;
                Curve crv = (Curve)e;
                for(int i = 0; i < crv.GetDistAtPoint(crv.EndPoint); i++)
                {
                    Point3d _p = crv.GetPointAtDist(i);
                    _alignment.Add(new double[] {_p.X, _p.Y, 0});
                }
                ShowPath(false, 0, "", 0);
                ShowPath(true, 0, color, width);
            }
        }

        /// <summary>
        /// Stations run from the first row's column 1 to the last row's column 2, parsed with the
        /// current culture. The first station is the next step multiple strictly above start: 103.7
        /// with step 2 gives 104, and 104 gives 106. Stations stay strictly below end, and any
        /// station where FindPtByStationOffset returns null is skipped.
        /// </summary>
        public static List<double[]> GetCoordlistForHcl(string osovina, double step)
        {
            List<double[]> lista = new List<double[]>();
            List<string[]> hcl =  RalveTro.PlanCommand.GetHclFromXrecord(osovina);
            List<double> keypoints = BellaVan.AlignmentKeyPoints(osovina);
            
            double start = double.Parse(hcl[0][1]);
            double end = double.Parse(hcl.Last()[2]);
            double crStation = Math.Floor(start/step) * step + step;
            List<double> misslist = new List<double>();
            while(crStation < end)
            {
                Vector3d tangentVektor = new Vector3d();
                Point3d? pt = BellaVan.FindPtByStationOffset(hcl, crStation, 0, ref tangentVektor);
                if (pt == null)
                {
                    crStation += step;
                    continue;
                }
                lista.Add(new double[] { pt.Value.X, pt.Value.Y, 0 });
                crStation += step;
            }
             return lista;
        }
        /// <summary>
        /// A nonzero step samples from distance 0 by step while below the length, giving
        /// three-value points. Step 0 instead reads each vertex through a read-only transaction
        /// that is disposed without commit, giving two-value points. A closed polyline gets its
        /// start point appended.
        /// </summary>
        public static List<double[]> GetCoordlistForPolyline(Polyline3d pline, double step)
        {
            List<double[]> lista = new List<double[]>();
            double dist = 0;
            if (step != 0)
            {
                while (dist < pline.Length)
                {
                    Point3d pt = (pline as Curve).GetPointAtDist(dist);
                    lista.Add(new double[] { pt.X, pt.Y, 0 });
                    dist += step;
                }
            }
            else
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Transaction tr = doc.Database.TransactionManager.StartTransaction();
                foreach (ObjectId oid in pline)
                {
                    Point3d p = ((PolylineVertex3d)tr.GetObject(oid, OpenMode.ForRead)).Position;
                    lista.Add(new double[] { p.X, p.Y });
                }
                tr.Dispose();
            }
            //closed line - add last point;
            if (pline.Closed == true) lista.Add(new double[] { pline.StartPoint.X, pline.StartPoint.Y });
            return lista;
        }
        /// <summary>
        /// The step argument is not used. A straight segment adds only its start vertex; a bulged
        /// segment adds its start vertex and then points every 5 units strictly before the next
        /// vertex, so an arc 12 long adds points at 5 and 10. The last vertex counts as unbulged,
        /// so a closed polyline's closing segment is represented only by the appended start point.
        /// </summary>
        public static List<double[]> GetCoordlistForPolyline(Polyline pline, double step)
        {
            List<double[]> lista = new List<double[]>();
            double dist = 0;
            for (int i = 0; i < pline.NumberOfVertices; i++)
            {
                double bulge = (i < pline.NumberOfVertices - 1) ? pline.GetBulgeAt(i) : 0;
                if (bulge != 0)
                {
                    Point3d p = pline.GetPoint3dAt(i);
                    lista.Add(new double[] { p.X, p.Y, 0 });
                    for (int j = 5; j < (pline as Curve).GetDistAtPoint(pline.GetPoint3dAt(i + 1))  - (pline as Curve).GetDistAtPoint(pline.GetPoint3dAt(i)); j += 5)
                    {
                        Point3d pt = (pline as Curve).GetPointAtDist((pline as Curve).GetDistAtPoint(pline.GetPoint3dAt(i)) + j);
                        lista.Add(new double[] { pt.X, pt.Y, 0 });
                    }
                }
                else
                {
                    Point3d p = pline.GetPoint3dAt(i);
                    lista.Add(new double[] { p.X, p.Y, 0 });
                }
                    
            }
            //closed line - add last point;
            if (pline.Closed == true) lista.Add(new double[] {pline.StartPoint.X, pline.StartPoint.Y});
            return lista;
        }
        public static List<double[]> GetCoordlistForLine(Line line)
        {
            List<double[]> lista = new List<double[]>();
            
            Point3d pt = line.StartPoint;
            lista.Add(new double[] { pt.X, pt.Y, 0 });
            pt = line.EndPoint;
            lista.Add(new double[] { pt.X, pt.Y, 0 });


            return lista;
        }

        /// <summary>
        /// A step of 0 becomes 1 so the loop moves forward. Distances stay strictly below the
        /// length, so length 2.5 with step 1 gives points at 0, 1 and 2.
        /// </summary>
        public static List<double[]> GetCoordlistForArc(Arc arc, double step = 1)
        {
            List<double[]> lista = new List<double[]>();
            double dist = 0;
            if (step == 0) step = 1;
            while (dist < arc.Length)
            {
                Point3d pt = (arc as Curve).GetPointAtDist(dist);
                lista.Add(new double[] { pt.X, pt.Y, 0 });
                dist += step;
            }

            return lista;
        }
        #endregion
        #region Context Menu Functions
        /// <summary>
        /// Sets the mode first, because CallMe reads _TIP when the point comes back.
        /// </summary>
        private void StationOffsetMarkerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _TIP = "StationOffset";
            GetPointFromMaps();
        }
        private void GetElevationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
        }
        #endregion
        #region Draw
        /// <summary>
        /// Opens the gate for page messages until DrawPoly closes it, makes sure the host object
        /// exists for the current page, then starts the page's drawing script.
        /// </summary>
        private void PolylineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
            _koord = true;
            UpdateHostObject(webView21.CoreWebView2.Source);
            webView21.ExecuteScriptFunctionAsync("DrawPolyline");
        }
        #endregion
        #region Import
        /// <summary>
        /// Uses the implied selection, meaning objects selected before the command; with none,
        /// Value is null and the import returns at once. Step 0 selects vertex mode for 3D
        /// polylines.
        /// </summary>
        private void polylinesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            double korak = 2; //2 metara
            Document doc = Application.DocumentManager.MdiActiveDocument;
            DocumentLock docLock = doc.LockDocument();
            SelectionSet ss= doc.Editor.SelectImplied().Value;
            GetPolyLinesVerticeCoords(ss,0);
            docLock.Dispose(); return;
        }
        #endregion
        /// <summary>
        /// Only the exact types Polyline, Polyline3d, Line and Arc pass. The dynamic cast makes the
        /// runtime choose the Polyline or Polyline3d overload. The colour name is treated as
        /// eight-digit ARGB hex, so "ffFF0000" becomes "#FF0000"; when that gives white, the layer
        /// colour is used instead. Each entity is shown separately at width 1 after a ClearPutanja
        /// call.
        /// </summary>
        public void GetPolyLinesVerticeCoords(SelectionSet ss, double korak = 0)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (ss == null) return;
            List<ObjectId> ids = ss.GetObjectIds().ToList();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                foreach (ObjectId id in ids)
                {
                    _alignment.Clear();
                    Entity e = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    if (e.GetType() != typeof(Polyline) && e.GetType() != typeof(Polyline3d) &&
                        e.GetType() != typeof(Line) && e.GetType() != typeof(Arc))
                        continue;

                    if (e.GetType() != typeof(Line) && e.GetType() != typeof(Arc))
                        _alignment = GetCoordlistForPolyline((dynamic)e, korak);
                    else
                    if (e.GetType() == typeof(Line))
                        _alignment = GetCoordlistForLine((Line)e);
                    else
                        _alignment = GetCoordlistForArc((Arc)e);
                    string boja = "#" + e.Color.ColorValue.Name.Substring(2);
                    if (boja.ToUpper() == "#FFFFFF")
                    {
                        LayerTable lt = (LayerTable)tr.GetObject(doc.Database.LayerTableId, OpenMode.ForRead);
                        ObjectId ltId = lt[e.Layer];
                        LayerTableRecord ltr = (LayerTableRecord)tr.GetObject(ltId, OpenMode.ForRead);
                        boja = "#" + ltr.Color.ColorValue.Name.Substring(2);
                    }
                    ShowPath(false, 0, "", 0);
                    ShowPath(true, 0, boja, 1);
                }
                tr.Commit();
            }
        }
        #region Toolstrip Events
        /// <summary>
        /// Toolbar buttons reuse the menu handlers with null arguments, which those handlers never
        /// read.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            PolylineToolStripMenuItem_Click(null, null);
        }

        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            polylinesToolStripMenuItem_Click(null, null);
        }

        private void toolStripButtonRoadEdges_Click(object sender, EventArgs e)
        {
            ShowOnMapToolStripMenuItem_Click(null, null);
        }

        private void toolStripButtonRoadEdges_MouseHover(object sender, EventArgs e)
        {
            // The null-conditional leaves just the prefix when no alignment is selected.
            toolStripButtonRoadEdges.ToolTipText  = "Currently selected alignment: " + toolStripComboBox1.SelectedItem?.ToString();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Lays out the menu strip at the top, a 48-high toolbar at y 24, and the browser from y
        /// 75, anchored on all sides so it resizes with the window.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GoogleMapView));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.alignmentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripComboBox1 = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.showOnMapToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.drawToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.polylineToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.polylinesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.webView21 = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonRoadEdges = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webView21)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.alignmentsToolStripMenuItem,
            this.drawToolStripMenuItem,
            this.importToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(800, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // alignmentsToolStripMenuItem
            // 
            this.alignmentsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripComboBox1,
            this.toolStripSeparator2,
            this.showOnMapToolStripMenuItem});
            this.alignmentsToolStripMenuItem.Name = "alignmentsToolStripMenuItem";
            this.alignmentsToolStripMenuItem.Size = new System.Drawing.Size(80, 20);
            this.alignmentsToolStripMenuItem.Text = "Alignments";
            // 
            // toolStripComboBox1
            // 
            this.toolStripComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBox1.Name = "toolStripComboBox1";
            this.toolStripComboBox1.Size = new System.Drawing.Size(121, 23);
            this.toolStripComboBox1.ToolTipText = "Pick alignment from list:";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(178, 6);
            // 
            // showOnMapToolStripMenuItem
            // 
            this.showOnMapToolStripMenuItem.Name = "showOnMapToolStripMenuItem";
            this.showOnMapToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
            this.showOnMapToolStripMenuItem.Text = "Show on Map";
            this.showOnMapToolStripMenuItem.Click += new System.EventHandler(this.ShowOnMapToolStripMenuItem_Click);
            // 
            // drawToolStripMenuItem
            // 
            this.drawToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.polylineToolStripMenuItem});
            this.drawToolStripMenuItem.Name = "drawToolStripMenuItem";
            this.drawToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
            this.drawToolStripMenuItem.Text = "Draw";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(113, 6);
            // 
            // polylineToolStripMenuItem
            // 
            this.polylineToolStripMenuItem.Name = "polylineToolStripMenuItem";
            this.polylineToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.polylineToolStripMenuItem.Text = "Polyline";
            this.polylineToolStripMenuItem.Click += new System.EventHandler(this.PolylineToolStripMenuItem_Click);
            // 
            // importToolStripMenuItem
            // 
            this.importToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.polylinesToolStripMenuItem});
            this.importToolStripMenuItem.Name = "importToolStripMenuItem";
            this.importToolStripMenuItem.Size = new System.Drawing.Size(55, 20);
            this.importToolStripMenuItem.Text = "Import";
            // 
            // polylinesToolStripMenuItem
            // 
            this.polylinesToolStripMenuItem.Name = "polylinesToolStripMenuItem";
            this.polylinesToolStripMenuItem.Size = new System.Drawing.Size(250, 22);
            this.polylinesToolStripMenuItem.Text = "Lines, Arcs, Polylines, 3DPolylines";
            this.polylinesToolStripMenuItem.Click += new System.EventHandler(this.polylinesToolStripMenuItem_Click);
            // 
            // webView21
            // 
            this.webView21.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webView21.CreationProperties = null;
            this.webView21.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webView21.Location = new System.Drawing.Point(0, 75);
            this.webView21.Name = "webView21";
            this.webView21.Size = new System.Drawing.Size(800, 376);
            this.webView21.TabIndex = 2;
            this.webView21.ZoomFactor = 1D;
            // 
            // toolStrip1
            // 
            this.toolStrip1.AutoSize = false;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(45, 45);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonRoadEdges,
            this.toolStripSeparator3,
            this.toolStripButton1,
            this.toolStripSeparator4,
            this.toolStripButton2});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(800, 48);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonRoadEdges
            // 
            this.toolStripButtonRoadEdges.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonRoadEdges.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonRoadEdges.Image")));
            this.toolStripButtonRoadEdges.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRoadEdges.Name = "toolStripButtonRoadEdges";
            this.toolStripButtonRoadEdges.Size = new System.Drawing.Size(49, 45);
            this.toolStripButtonRoadEdges.Text = "Import CL";
            this.toolStripButtonRoadEdges.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonRoadEdges.ToolTipText = "Import alignment with road edges";
            this.toolStripButtonRoadEdges.Click += new System.EventHandler(this.toolStripButtonRoadEdges_Click);
            this.toolStripButtonRoadEdges.MouseHover += new System.EventHandler(this.toolStripButtonRoadEdges_MouseHover);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 48);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton1.Image")));
            this.toolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(49, 45);
            this.toolStripButton1.Text = "Draw on GMap";
            this.toolStripButton1.ToolTipText = "Draw on GMap to export to AutoCAD";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 48);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton2.Image")));
            this.toolStripButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Size = new System.Drawing.Size(49, 45);
            this.toolStripButton2.Text = "Import from ACAD";
            this.toolStripButton2.ToolTipText = "Import lines, polylines, arcs from ACAD";
            this.toolStripButton2.Click += new System.EventHandler(this.toolStripButton2_Click);
            // 
            // GoogleMapView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.webView21);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "GoogleMapView";
            this.Text = "CECS - Google Maps View";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webView21)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
