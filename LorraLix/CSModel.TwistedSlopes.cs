/*
 * Builds a 3D slope that runs from a picked 3D polyline featureline to a stored surface, with a
 * grade that changes linearly from a starting slope to an ending slope. The command reads the
 * featureline vertices and can narrow them to a range between two picked points. It loads the face
 * records of a surface chosen from the ELRILOR_Surfaces dictionary. For each kept vertex it sends
 * a sloped line sideways along the corner bisector to Vector2Face, and the result becomes that
 * station's cut/fill point. Consecutive stations then become triangular faces, tick marks and
 * daylight lines, which are grouped; the daylight lines become 3D polylines tagged with the
 * featureline handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using BellaVan;
using RalveTro;

namespace LorraLix
{
    public partial class CSModel
    {
        // KREIRACE 3D MODEL PUTA
        [CommandMethod("TWISTSLOPES2SURFACE")]
        public void TwistedSlopes2Terrain()
        {
            // A failed licence check ends the command before any prompt is shown.
            if (!LicenseManager.Instance.TestValid())
                return;
            //Sve sto mi treba
            // Database
            Database _db = HostApplicationServices.WorkingDatabase;
            // Current document
            Autodesk.AutoCAD.ApplicationServices.Document _doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Editor
            Editor _ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            // ProjectedPoints
            List<Point3d> _ppoints = new System.Collections.Generic.List<Point3d>();
            // Surface outer edge
            List<SurfaceCmd.facecrlist> _SurfaceCoordsCollection = new System.Collections.Generic.List<SurfaceCmd.facecrlist>();
            // 2 cut-fill lines as base for slopes
            List<List<Point3d>> _CutFillPoints = new System.Collections.Generic.List<List<Point3d>>();

            bool CondDistDwtm = false;
            // These defaults are overwritten by the slope dialog; _slopeText is built once the
            // side is known and later names both the stored surface and its group.
            bool _toedaylight = true;
            string _slopeText = "";
            string _endSlopeText = "";
            int _ticks_index = 7;
            bool _cuttoexist = false;

            // FEATURELINE
            PromptEntityOptions _featurelineSelOptions = new PromptEntityOptions("\nPick featureline");
            // The true flag of AddAllowedClass also admits classes derived from Polyline3d;
            // anything else shows the reject message and prompts again.
            _featurelineSelOptions.SetRejectMessage("Please select featureline 3d polyline entity!");
            _featurelineSelOptions.AddAllowedClass(typeof(Polyline3d), true);
            PromptEntityResult _featurelineSelResult = _doc.Editor.GetEntity(_featurelineSelOptions);
            if (_featurelineSelResult.Status != PromptStatus.OK)
                return;
            ObjectId _featureLineObjId = _featurelineSelResult.ObjectId;
            Transaction trans = _doc.Database.TransactionManager.StartTransaction();
            // The positions go into the class field _vertices and are appended to whatever it
            // already holds; erased vertices are skipped. The transaction only reads, so it is
            // disposed without a commit.
            _featureline = trans.GetObject(_featureLineObjId, OpenMode.ForRead) as Polyline3d;
            foreach (ObjectId _vx in _featureline)
            {
                PolylineVertex3d _vx3d = trans.GetObject(_vx, OpenMode.ForRead) as PolylineVertex3d;
                if (_vx3d.IsErased)
                    continue;
                _vertices.Add(_vx3d.Position);
            }
            trans.Dispose();
            // Prikaz Slope Line
            SurfaceCmd.ClearTransientGraphics();
            DBObjectCollection _transient = new DBObjectCollection();
            TransientManager _tsm = TransientManager.CurrentTransientManager;
            // Draws a green chevron at the midpoint of each segment to show the featureline's
            // direction. Each arm is the segment direction turned by ±135° about Z, so both arms
            // trail back from the midpoint. Example: a 12-unit segment has its midpoint 6 units
            // from p1, so each arm is 0.333·6 ≈ 2 units long.
            for (int i = 0; i < _vertices.Count - 1; i++)
            {
                Point3d _p1 = _vertices[i];
                Point3d _p2 = CsUtil.mid(_p1, _vertices[i + 1]);
                double _length = 0.333 * _p1.DistanceTo(_p2);
                Vector3d _vec = _p1.GetVectorTo(_p2);
                _vec = _vec.RotateBy(135 * Math.PI / 180, Vector3d.ZAxis);
                _vec = _vec.GetNormal();
                Line ln = new Line(_p2.Add(_vec.MultiplyBy(_length)), _p2);
                ln.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(0, 255, 0);
                _transient.Add(ln);
                // Each line is also kept in _transient so it can be erased and disposed once the
                // cut/fill points are computed.
                _tsm.AddTransient(ln, TransientDrawingMode.Main, 128, new IntegerCollection());
                _vec = _p1.GetVectorTo(_p2);
                _vec = _vec.RotateBy(-135 * Math.PI / 180, Vector3d.ZAxis);
                _vec = _vec.GetNormal();
                ln = new Line(_p2.Add(_vec.MultiplyBy(_length)), _p2);
                ln.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(0, 255, 0);
                _transient.Add(ln);
                _tsm.AddTransient(ln, TransientDrawingMode.Main, 128, new IntegerCollection());
            }

            //Define start/end points on featureline
            PromptKeywordOptions _pko = new PromptKeywordOptions("\nDefine start&end point on featureline?");
            // Default "No" keeps the whole featureline; cancelling this prompt ends the command.
            _pko.Keywords.Add("No");
            _pko.Keywords.Add("Yes");
            _pko.Keywords.Default = "No";
            _pko.AppendKeywordsToMessage = true;
            PromptResult _pr = _doc.Editor.GetKeywords(_pko);
            if (_pr.Status != PromptStatus.OK)
                return;

            Point3d startPt = Point3d.Origin;
            Point3d endPt = Point3d.Origin;

            bool _extpatominja = false;
            if (_pr.StringResult == "Yes")
            {
                // The vertices are read into _vertices again, and _featureline is set, before the
                // point monitor is attached, so both are filled while the user picks.
                trans = _doc.Database.TransactionManager.StartTransaction();
                _featureline = trans.GetObject(_featureLineObjId, OpenMode.ForRead) as Polyline3d;
                foreach (ObjectId _vx in _featureline)
                {
                    PolylineVertex3d _vx3d = trans.GetObject(_vx, OpenMode.ForRead) as PolylineVertex3d;
                    if (_vx3d.IsErased)
                        continue;
                    _vertices.Add(_vx3d.Position);
                }
                trans.Dispose();

                _doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_PointMonitor);
                // Marks that the stations are limited to the picked range rather than the full
                // length.
                _extpatominja = true;

                PromptPointOptions ppo = new PromptPointOptions("\nStarting point");
                PromptPointResult ppr = _doc.Editor.GetPoint(ppo);
                if (ppr.Status != PromptStatus.OK)
                {
                    // The handler is detached on every exit from this branch, including a
                    // cancelled pick.
                    _doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                    return;
                }
                //Uskladjujemo Z koordinatu
                Point3d _nearP = _vertices.OrderBy(x => Math.Pow(x.X - ppr.Value.X, 2) + Math.Pow(x.Y - ppr.Value.Y, 2)).First();
                startPt = new Point3d(ppr.Value.X, ppr.Value.Y, _nearP.Z);
                // The start point is stored in the _start field while the ending point is being
                // picked.
                _start = startPt;

                ppo = new PromptPointOptions("\nEnding point");
                ppr = _doc.Editor.GetPoint(ppo);
                if (ppr.Status != PromptStatus.OK)
                {
                    _doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                    return;
                }
                _nearP = _vertices.OrderBy(x => Math.Pow(x.X - ppr.Value.X, 2) + Math.Pow(x.Y - ppr.Value.Y, 2)).First();
                endPt = new Point3d(ppr.Value.X, ppr.Value.Y, _nearP.Z);
                _doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);

                // Resets the monitor's fields so a later run starts from an empty state.
                _featureline = null;
                _vertices = new List<Point3d>();
                _start = null;
                SurfaceCmd.ClearTransientGraphics();
            }
            // These indices are 0 and 1 unless a vertex falls in the range; they appear only in
            // the slope dialog's label.
            int _startfeaturelineindx = 0;
            int _endfeaturelineindx = 1;
            Handle _flhandle;
            //Collect points from featureline
            using (Transaction tr = _doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(_doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                Polyline3d _fl = tr.GetObject(_featureLineObjId, OpenMode.ForRead) as Polyline3d;
                _flhandle = _fl.ObjectId.Handle;
                // The range is measured as distance along the polyline. Without picks it runs from
                // 0 to the full length. With picks it runs between the distances of the closest
                // points on the polyline (no extension) to startPt and endPt. If the end is picked
                // before the start, no vertex qualifies.
                double _startdist = (_extpatominja) ? _fl.GetDistAtPoint(_fl.GetClosestPointTo(startPt, false)) : 0.0;
                double _enddist = (_extpatominja) ? _fl.GetDistAtPoint(_fl.GetClosestPointTo(endPt, false)) : _fl.GetDistAtPoint(_fl.EndPoint);
                int i = 0;
                foreach (ObjectId _vx in _fl)
                {
                    PolylineVertex3d _vx3d = tr.GetObject(_vx, OpenMode.ForRead) as PolylineVertex3d;
                    if (_vx3d.IsErased)
                        continue;

                    // Example: vertex distances 0, 15, 30, 50, 80 with a range of 20–65 keep the
                    // vertices at 30 and 50. The start index becomes 2 and the end index 3, where
                    // i counts only non-erased vertices.
                    double _currentdist = _fl.GetDistAtPoint(_vx3d.Position);
                    if (_currentdist >= _startdist && _currentdist <= _enddist)
                    {
                        _ppoints.Add(_vx3d.Position);
                        if (_ppoints.Count == 1)
                            _startfeaturelineindx = i;
                        _endfeaturelineindx = i;
                    }
                    i++;

                    _vx3d.Close();
                }
                // Exact duplicate positions are removed after the indices are recorded, so the
                // indices still refer to the vertex order before this step.
                _ppoints = _ppoints.Distinct().ToList();

                tr.Commit();
            }
            _ed.UpdateScreen();
            //Odabir trasnog povrsa za missing link
            List<string> _SurfaceList = BellaVan.NOD.ListaOsovina("ELRILOR_Surfaces");
            if (_SurfaceList.Count == 0)
            {
                return;
            }
            SelectDesignItem SelMissingLinkForm = new SelectDesignItem("ELRILOR_Surfaces", false);
            SelMissingLinkForm.Text = "Select surface";
            DialogResult _dlgresult = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, SelMissingLinkForm, true);
            if (_dlgresult != DialogResult.OK)
                return;
            // The selected surface name is used both for the face records and for the slope name.
            string _selsurface = SelMissingLinkForm.strResult;
            //Treba nam teren za racunanje slopa
            _SurfaceCoordsCollection = SurfaceCmd.GetSurfaceFromXRecord(_selsurface);
            // The four picks define two slope samples: pt0→pt1 at the start and pt2→pt3 at the
            // end.
            PromptPointOptions ppo1 = new PromptPointOptions("\nSlope start point for starting slope");
            PromptPointResult ppr1 = _ed.GetPoint(ppo1);
            if (ppr1.Status != PromptStatus.OK)
                return;
            Point3d pt0 = ppr1.Value;
            PromptPointOptions ppo2 = new PromptPointOptions("\nSlope end point for starting slope");
            PromptPointResult ppr2 = _ed.GetPoint(ppo2);
            if (ppr2.Status != PromptStatus.OK)
                return;
            Point3d pt1 = ppr2.Value;
            PromptPointOptions ppo3 = new PromptPointOptions("\nSlope start point for ending slope");
            PromptPointResult ppr3 = _ed.GetPoint(ppo3);
            if (ppr3.Status != PromptStatus.OK)
                return;
            Point3d pt2 = ppr3.Value;
            PromptPointOptions ppo4 = new PromptPointOptions("\nSlope end point for ending slope");
            PromptPointResult ppr4 = _ed.GetPoint(ppo4);
            if (ppr4.Status != PromptStatus.OK)
                return;
            Point3d pt3 = ppr4.Value;

            // _hb1 + _hb2 is the sideways reach of every sloped line, and _hl1 normalises each
            // station's distance from pt0 for the grade interpolation.
            double _hb1 = CsUtil.distance(pt0, pt1, false);//distance b/n start slope points
            double _hb2 = CsUtil.distance(pt2, pt3, false);//distance b/n end slope points
            double _hl1 = CsUtil.distance(pt0, pt2, true);
            double _grade0 = CsUtil.grade3d(pt0, pt1);
            double _grade1 = CsUtil.grade3d(pt2, pt3);

            //Podesavanje nagiba i razmera i izbora iskop na nasip
            SlopeDlg _slopedlg = new SlopeDlg(string.Format("{0}:{1}-{2}", _flhandle.ToString(), _startfeaturelineindx, _endfeaturelineindx), SelMissingLinkForm.strResult);
            _slopedlg.groupBox3.Hide();
            _dlgresult = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, _slopedlg, true);
            if (_dlgresult != DialogResult.OK)
                return;
            double minslope = _slopedlg.minslope;
            double razmera = _slopedlg.razmera;
            _ticks_index = _slopedlg.colorindex;
            _toedaylight = _slopedlg.daylight;
            // checkBox4 decides whether the built faces are also stored as a new surface record.
            bool _createface = _slopedlg.checkBox4.Checked;

            // The side is taken from pt0 against the second sampled point, so at least two
            // featureline points must fall inside the chosen range.
            if (_ppoints.Count < 2)
            {
                _ed.WriteMessage("\nAt least two featureline points are needed in the chosen range.");
                return;
            }
            // LevoDesno is given pt0, the second station and pt1; a return of -1 is taken as Left
            // and any other value as Right.
            short _leftRightIndx = CsUtil.LevoDesno(pt0, _ppoints[1], pt1);
            string _directionSlope = (_leftRightIndx == -1) ? "Left" : "Right";

            // Example: surface "Terrain" on the right side gives "SlopeToTerrainRtw".
            _slopeText = "SlopeTo" + SelMissingLinkForm.strResult + _directionSlope.First().ToString() + "tw";

            //Godade se promenjivi nagib slopa
            int i1 = 0;
            // The plane z = 0 makes every AngleOnPlane call below a plan angle in XY.
            Plane _pl0 = new Plane(0, 0, 1, 0);
            double _ann = 0;
            foreach (Point3d _pp in _ppoints)
            {
                // The grade is interpolated linearly by distance from pt0. Example: _grade0 =
                // -0.5, _grade1 = -0.25, _hl1 = 100 and a station 40 away give -0.5 + 0.4·0.25 =
                // -0.4. Stations farther than _hl1 extrapolate, and coincident pt0 and pt2 make
                // _hl1 zero and the grade non-finite.
                double _g1 = _grade0 + (CsUtil.distance(pt0, _pp, true) / _hl1) * (_grade1 - _grade0);
                Point3d _tempp2, _tempp1;
                // An end station has only one real neighbour, so a virtual neighbour is placed 10
                // units along the same segment direction. The incoming and outgoing directions
                // then match and the sideways direction is square to that single segment.
                if (i1 == 0)
                {
                    _tempp2 = _ppoints.ElementAt(i1 + 1);
                    _tempp1 = new Point3d(_pl0, CsUtil.polar(_pp, _tempp2.GetVectorTo(_pp).AngleOnPlane(_pl0), 10));
                }
                else if (i1 == _ppoints.Count - 1)
                {
                    _tempp1 = _ppoints.ElementAt(i1 - 1);
                    _tempp2 = new Point3d(_pl0, CsUtil.polar(_pp, _tempp1.GetVectorTo(_pp).AngleOnPlane(_pl0), 10));
                }
                else
                {
                    _tempp2 = _ppoints.ElementAt(i1 + 1);
                    _tempp1 = _ppoints.ElementAt(i1 - 1);
                }
                // a1 is the outgoing plan direction and a2 the turn from the incoming direction to
                // it.
                double a1 = _pp.GetVectorTo(_tempp2).AngleOnPlane(_pl0);
                double a2 = a1 - _tempp1.GetVectorTo(_pp).AngleOnPlane(_pl0);
                if (_directionSlope == "Right")
                {
                    // A difference of π or more is wrapped into a signed turn. Example: incoming
                    // 350°, outgoing 10° gives a2 = -340°, which becomes 20°; _ax is negative, so
                    // it stays +20°. Incoming 10°, outgoing 350° gives 340°, which becomes 20°,
                    // and the positive _ax flips it to -20°.
                    if (Math.Abs(a2) >= Math.PI)
                    {
                        a2 = 2 * Math.PI - Math.Abs(a2);
                        double _ax = _pp.GetVectorTo(_tempp2).AngleOnPlane(_pl0) - _tempp1.GetVectorTo(_pp).AngleOnPlane(_pl0);
                        if (_ax > 0)
                        {
                            a2 = a2 * (-1);
                        }
                    }
                    // On the right, the direction is square to the average of the incoming and
                    // outgoing directions. Example: incoming 0° with a2 = 40° gives 0 - (90 - 20)
                    // = -70°, i.e. 20° - 90°; a straight run gives -90°.
                    _ann = _tempp1.GetVectorTo(_pp).AngleOnPlane(_pl0) - (Math.PI / 2 - 0.5 * a2);
                }
                else
                {
                    if (Math.Abs(a2) >= Math.PI)
                    {
                        a2 = 2 * Math.PI - Math.Abs(a2);
                        double _ax = _pp.GetVectorTo(_tempp2).AngleOnPlane(_pl0) - _tempp1.GetVectorTo(_pp).AngleOnPlane(_pl0);
                        if (_ax > 0)
                            a2 = a2 * (-1);
                    }
                    // The mirror of the right-hand case. Example: incoming 0° with a2 = 40° gives
                    // 0 + 90 + 20 = 110°; a straight run gives +90°.
                    _ann = _tempp1.GetVectorTo(_pp).AngleOnPlane(_pl0) + (Math.PI / 2 + 0.5 * a2);
                }
                // The plan end of the sloped line lies _hb1 + _hb2 from the station along the
                // chosen direction.
                Point2d _p22 = CsUtil.polar(_pp, _ann, _hb1 + _hb2);
                // The end Z drops or rises by grade times reach. Example: a reach of 20 at grade
                // -0.4 puts the end 8 units below the station. A non-null result from Vector2Face
                // becomes the cut/fill point.
                Nullable<Point3d> _cutfillpoint = Vector2Face(_pp, new Point3d(_p22.X, _p22.Y, _pp.Z + _g1 * (_hb1 + _hb2)), _SurfaceCoordsCollection);
                if (_cutfillpoint != null)
                {
                    List<Point3d> _linije = new List<Point3d>();
                    _linije.Add(_pp);
                    _linije.Add((Point3d)_cutfillpoint);
                    _CutFillPoints.Add(_linije);
                }
                else
                {
                    // Without a result the pair collapses to the station itself, so _CutFillPoints
                    // still has exactly one entry per station and stays aligned with _ppoints.
                    List<Point3d> _linije = new List<Point3d>();
                    _linije.Add(_pp);
                    _linije.Add(_pp);
                    _CutFillPoints.Add(_linije);
                }
                i1++;
            }

            //Prikaz za 3d model
            //Obrisati Privremeni prvo
            IntegerCollection _intcol1 = new IntegerCollection();
            // Removes the direction chevrons drawn earlier and disposes their lines, which were
            // never added to the database.
            if (_transient != null)
            {
                foreach (DBObject _trans in _transient)
                {
                    _tsm.EraseTransient(_trans, _intcol1);
                    _trans.Dispose();
                }
            }
            _vertices.Clear();
            _vertices2.Clear();

            Autodesk.AutoCAD.DatabaseServices.OpenCloseTransaction myOpenCloseTrans = _db.TransactionManager.StartOpenCloseTransaction();

            // Add a multiple faces to model space
            using (Autodesk.AutoCAD.Runtime.ProgressMeter pm = new Autodesk.AutoCAD.Runtime.ProgressMeter())
            {
                pm.Start("Contructing slopes...");
                // One meter step is taken per consumed station, so n stations advance n-1 steps.
                pm.SetLimit(_CutFillPoints.Count);

                using (myOpenCloseTrans)
                {
                    BlockTableRecord myBlockTableRecord = (BlockTableRecord)myOpenCloseTrans.GetObject(_db.CurrentSpaceId, OpenMode.ForWrite, false);

                    List<List<Line>> lines = new System.Collections.Generic.List<System.Collections.Generic.List<Autodesk.AutoCAD.DatabaseServices.Line>>();
                    List<Line> templine = new System.Collections.Generic.List<Autodesk.AutoCAD.DatabaseServices.Line>();

                    List<Point3d> gotazemlja = new System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d>();
                    List<Face> lface = new List<Face>();
                    ObjectIdCollection idcol = new ObjectIdCollection();
                    ObjectIdCollection idcol2 = new ObjectIdCollection();

                    string groupName;
                    DBDictionary groupDict;
                    Group grp;

                    // Each pass uses the first two stations as one strip and then drops the first,
                    // so n stations give n-1 strips and the last station is still in the list
                    // after the loop.
                    while (_CutFillPoints.Count > 1)
                    {
                        List<Point3d> _cut1 = _CutFillPoints.ElementAt(0);
                        List<Point3d> _cut2 = _CutFillPoints.ElementAt(1);
                        gotazemlja.Add(_cut1.Last());

                        // When the two lists differ in length, the branches below fan the longer
                        // list's extra points to the shorter list's last point.
                        int _maximum = Math.Max(_cut1.Count, _cut2.Count);

                        int k = 0;
                        if (_slopedlg.faces) {
                            while (k + 1 < _maximum)
                            {
                                if (k + 1 < _cut1.Count && k + 1 < _cut2.Count)
                                {
                                    Point3d _p3 = _cut1.ElementAt(k);
                                    Point3d _p4 = _cut1.ElementAt(k + 1);
                                    Point3d _p5 = _cut2.ElementAt(k + 1);
                                    Point3d _p6 = _cut2.ElementAt(k);

                                    // The quad (station1, cut1, cut2, station2) is split along the
                                    // cut1–station2 diagonal into two triangles.
                                    Face _face1 = new Face(_p3, _p4, _p6, true, false, true, true);
                                    myBlockTableRecord.AppendEntity(_face1);
                                    myOpenCloseTrans.AddNewlyCreatedDBObject(_face1, true);
                                    // idcol gathers the face ids for the model group, and lface
                                    // keeps the faces for the optional surface record.
                                    idcol.Add(_face1.ObjectId);
                                    lface.Add(_face1);

                                    Face _face2 = new Face(_p6, _p5, _p4, true, true, true, false);
                                    myBlockTableRecord.AppendEntity(_face2);
                                    myOpenCloseTrans.AddNewlyCreatedDBObject(_face2, true);
                                    idcol.Add(_face2.ObjectId);
                                    lface.Add(_face2);
                                }
                                else if (k + 1 < _cut1.Count)
                                {
                                    Point3d _p3 = _cut1.ElementAt(k);
                                    Point3d _p4 = _cut1.ElementAt(k + 1);
                                    Point3d _p5 = _cut2.Last();
                                    Point3d _p6 = _p5;

                                    Face _face1 = new Face(_p3, _p4, _p5, true, true, true, true);
                                    myBlockTableRecord.AppendEntity(_face1);
                                    myOpenCloseTrans.AddNewlyCreatedDBObject(_face1, true);
                                    idcol.Add(_face1.ObjectId);
                                    lface.Add(_face1);
                                }
                                else
                                {
                                    Point3d _p3 = _cut1.Last();
                                    Point3d _p4 = _p3;
                                    Point3d _p5 = _cut2.ElementAt(k);
                                    Point3d _p6 = _cut2.ElementAt(k + 1);

                                    Face _face2 = new Face(_p5, _p6, _p3, true, true, true, true);
                                    myBlockTableRecord.AppendEntity(_face2);
                                    myOpenCloseTrans.AddNewlyCreatedDBObject(_face2, true);
                                    idcol.Add(_face2.ObjectId);
                                    lface.Add(_face2);
                                }

                                k++;
                            }
                        }
                        k = 0;
                        //Linije
                        while (k + 1 < _maximum)
                        {
                            List<Line> templine1;
                            // lines[k] collects, across all strips, the daylight edge at depth k,
                            // so the k = 0 chain follows the cut/fill points from the first
                            // station to the last.
                            if (lines.Count > k)
                                templine1 = lines.ElementAt(k);
                            else
                            {
                                templine1 = new System.Collections.Generic.List<Autodesk.AutoCAD.DatabaseServices.Line>();
                                lines.Add(templine1);
                            }
                            if (k == 0)
                            {
                                templine.Add(new Line(_cut1.ElementAt(0), _cut2.ElementAt(0)));
                            }
                            if (k + 1 < _cut1.Count && k + 1 < _cut2.Count)
                            {
                                Point3d _point1 = _cut1.ElementAt(k + 1);
                                Point3d _point2 = _cut2.ElementAt(k + 1);
                                if (_toedaylight)
                                {
                                    Point3d a = _cut1.ElementAt(k);
                                    Point3d b = _cut2.ElementAt(k);
                                    //TIKOVI
                                    Tikovi(_ticks_index, _db, myBlockTableRecord, ref _point1, ref _point2, ref a, ref b, (int)razmera, minslope, ref idcol2);
                                }
                                templine1.Add(new Line(_point1, _point2));
                            }
                            else if (k + 1 < _cut1.Count)
                            {
                                Point3d _point1 = _cut1.ElementAt(k + 1);
                                Point3d _point2 = _cut2.Last();
                                if (_toedaylight)
                                {
                                    Point3d a = _cut1.ElementAt(k);
                                    Point3d b = _point2;
                                    //TIKOVI
                                    Tikovi(_ticks_index, _db, myBlockTableRecord, ref _point1, ref b, ref a, ref _point2, (int)razmera, minslope, ref idcol2);
                                }
                                templine1.Add(new Line(_point1, _point2));
                            }
                            else
                            {
                                Point3d _point1 = _cut1.Last();
                                Point3d _point2 = _cut2.ElementAt(k + 1);
                                if (_toedaylight)
                                {
                                    Point3d a = _point1;
                                    Point3d b = _cut2.ElementAt(k);
                                    //TIKOVI
                                    Tikovi(_ticks_index, _db, myBlockTableRecord, ref a, ref _point2, ref _point1, ref b, (int)razmera, minslope, ref idcol2);
                                }
                                templine1.Add(new Line(_point1, _point2));
                            }
                            lines[k] = templine1;
                            k++;
                        }
                        _CutFillPoints.RemoveAt(0);

                        pm.MeterProgress();
                    }

                    myOpenCloseTrans.Commit();

                    groupName = "CS__FeaturelineModel";
                    groupDict = (DBDictionary)myOpenCloseTrans.GetObject(_db.GroupDictionaryId, OpenMode.ForWrite);
                    grp = new Group(groupName, true);
                    // Setting the key "*" makes the dictionary assign an anonymous group name, so
                    // each run adds a new group and the given string serves only as its
                    // description.
                    groupDict.SetAt("*", grp);
                    grp.Append(idcol);
                    myOpenCloseTrans.AddNewlyCreatedDBObject(grp, true);

                    myOpenCloseTrans.Commit();

                    if (_createface)
                    {
                        // Each face is stored as three points under codes 10, 11 and 12. The
                        // record is written under _slopeText in ELRILOR_Surfaces, so the slope can
                        // later be chosen as a surface in the selection dialog.
                        List<SurfaceCmd.facecrlist> _collpoints = SurfaceCmd.Facecrlists(lface);
                        //Surface coordinates reuse na surface dialogu
                        List<TypedValue> _srfcoords = new System.Collections.Generic.List<Autodesk.AutoCAD.DatabaseServices.TypedValue>();
                        foreach (SurfaceCmd.facecrlist _fltedpnts in _collpoints)
                        {
                            _srfcoords.Add(new TypedValue((int)DxfCode.XCoordinate, _fltedpnts.t1));
                            _srfcoords.Add(new TypedValue((int)DxfCode.XCoordinate + 1, _fltedpnts.t2));
                            _srfcoords.Add(new TypedValue((int)DxfCode.XCoordinate + 2, _fltedpnts.t3));
                        }

                        ResultBuffer _surfcoordsRB = new ResultBuffer(_srfcoords.ToArray());
                        //XRecord reuse
                        BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
                        // Create a name/value pair recording and add to SurfaceXREC
                        BellaVan.NOD.writeXRecord("ELRILOR_Surfaces", _slopeText, _surfcoordsRB);
                        _surfcoordsRB.Dispose();

                        myOpenCloseTrans.Commit();

                        // A second anonymous group over the same face ids carries the stored
                        // surface's name in its description.
                        groupName = "CS__Surface;Name="+_slopeText;
                        groupDict = (DBDictionary)myOpenCloseTrans.GetObject(_db.GroupDictionaryId, OpenMode.ForWrite);
                        grp = new Group(groupName, true);
                        groupDict.SetAt("*", grp);
                        grp.Append(idcol);
                        myOpenCloseTrans.AddNewlyCreatedDBObject(grp, true);

                        myOpenCloseTrans.Commit();
                    }
                    
                    // Adds the daylight point of the one station still left after the strip loop.
                    gotazemlja.Add(_CutFillPoints.ElementAt(0).Last());
                    groupName = "CS__SlopeTicks";
                    groupDict = (DBDictionary)myOpenCloseTrans.GetObject(_db.GroupDictionaryId, OpenMode.ForWrite);
                    grp = new Group(groupName, true);
                    groupDict.SetAt("*", grp);
                    grp.Append(idcol2);
                    myOpenCloseTrans.AddNewlyCreatedDBObject(grp, true);

                    myOpenCloseTrans.Commit();
                    
                    //ELRILOR_FeatureLine registracija appname
                    PlanCommand.AddRegAppTableRecord("ELRILOR_FeatureLine");
                    //Podela slope linija
                    foreach (List<Line> _temptemp in lines)
                    {
                        myBlockTableRecord = (BlockTableRecord)myOpenCloseTrans.GetObject(_db.CurrentSpaceId, OpenMode.ForWrite, false);
                        //Prvo grupisanje
                        List<Polyline3d> _tmppoly3d = SurfaceCmd.GroupPoly3D(_temptemp);
                        // The XData marks each polyline as a "SlopeLine" and stores the source
                        // featureline's handle, linking the slope back to its featureline.
                        TypedValue[] _xdata1 = new TypedValue[]
                        {
                            new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
                            new TypedValue((int)DxfCode.ExtendedDataAsciiString, "SlopeLine"),
                            new TypedValue((int)DxfCode.ExtendedDataHandle, _flhandle)
                        };
                        foreach (Polyline3d _temppoly3d in _tmppoly3d)
                        {
                            _temppoly3d.XData = new ResultBuffer(_xdata1);

                            myBlockTableRecord.AppendEntity(_temppoly3d);
                            myOpenCloseTrans.AddNewlyCreatedDBObject(_temppoly3d, true);
                        }
                    }
                    myOpenCloseTrans.Commit();

                }
                pm.Stop();
            }
        }
    }
}
