/*
 * Drags a section line along an alignment held as rows of strings, keeping the line perpendicular
 * to the alignment at the chosen station. The constructor takes the starting station, direction
 * and left and right widths from a template line. Sampler reads cursor points or keywords and
 * updates the shared fields _position, _rotation, _lsw, _rsw and _Sta. Update then rebuilds the
 * line's endpoints from those fields. Once a station has been typed, moving the cursor no longer
 * moves the line.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using BellaVan;
using System.Collections.Generic;
using System.Linq;

namespace LorraLix
{
    class SecLineJig : EntityJig
    {
        Autodesk.AutoCAD.ApplicationServices.Document _doc;
        Transaction _tr;
        Point3d _position;
        List<string[]> _hcl;
        /// <summary>
        /// Holds the alignment direction at _position and is filled through the ref argument of
        /// FindPtByStationOffset; Update uses only its direction, not its length.
        /// </summary>
        Vector3d _rotation;
        /// <summary>
        /// These are the widths to the left and right of the alignment point, in drawing units.
        /// </summary>
        double _lsw, _rsw;
        string _aliName;
        /// <summary>
        /// This is set once a station is typed; after that, cursor points return NoChange so the
        /// typed station stays fixed.
        /// </summary>
        bool _Sta = false;
        public SecLineJig(Transaction tr, Autodesk.AutoCAD.ApplicationServices.Document doc, Entity ent, List<string[]> osovina)
            : base(ent)
        {
            _doc = doc;
            _tr = tr;
            _hcl = osovina;
            Line templn = (Line)ent;
            double sta, os;
            // Gets the template start point's station and offset; the returned point serves as the
            // middle from which both widths are measured.
            Point3d? middle = BellaVan.BellaVan.GetStationOffsetHcl(_hcl, templn.StartPoint, out sta, out os);
            if (!middle.HasValue) throw new System.Exception("Station not found on alignment!");
            // Evaluating at offset 0 fills _rotation with the alignment direction at that station.
            var startPt = BellaVan.BellaVan.FindPtByStationOffset(_hcl, sta, 0, ref _rotation);
            _position = startPt.HasValue ? startPt.Value : middle.Value;
            // Each width is the 2D distance from the middle point to one end of the template line.
            _lsw = middle.Value.Distance2d(templn.StartPoint);
            _rsw = middle.Value.Distance2d(templn.EndPoint);
        }
        protected override SamplerStatus Sampler(JigPrompts jp)
        {

            JigPromptPointOptions promptOpts = new JigPromptPointOptions("\nPosition of section line");
            // A null response is neither OK nor a keyword, so it reaches the Cancel branch below
            // and ends the jig.
            promptOpts.UserInputControls = (UserInputControls.Accept3dCoordinates | UserInputControls.NoNegativeResponseAccepted | UserInputControls.NullResponseAccepted);
            promptOpts.SetMessageAndKeywords("\nSpecify position for section line or [Station/Leftwidth/Rightwidth]: ", "Station Leftwidth Rightwidth");
            PromptPointResult pr = jp.AcquirePoint(promptOpts);
            if (pr.Status == PromptStatus.Keyword)
            {
                switch (pr.StringResult)
                {
                    case "Station":
                        PromptDoubleOptions pdo = new PromptDoubleOptions("\nEnter station");
                        var pdr = _doc.Editor.GetDouble(pdo);
                        if (pdr.Status != PromptStatus.OK)
                            return SamplerStatus.NoChange;
                        double tempS = pdr.Value;
                        // A station is valid from column 1 of the first row to column 2 of the
                        // last row; with 0 and 850 there, 0 to 850 are accepted and 851 is
                        // rejected.
                        if (tempS > double.Parse(_hcl.Last()[2]) || tempS < double.Parse(_hcl.First()[1]))
                        {
                            _doc.Editor.WriteMessage("\nStation out of range!");
                            return SamplerStatus.NoChange;
                        }
                        var point = BellaVan.BellaVan.FindPtByStationOffset(_hcl, tempS, 0, ref _rotation);
                        _position = point.HasValue ? point.Value : Point3d.Origin;
                        _Sta = true;
                        break;
                    case "Leftwidth":
                        PromptDoubleOptions pdolw = new PromptDoubleOptions("\nLeft swath width");
                        pdolw.AllowNegative = false;
                        var pdrlw = _doc.Editor.GetDouble(pdolw);
                        if (pdrlw.Status != PromptStatus.OK)
                            return SamplerStatus.NoChange;
                        _lsw = pdrlw.Value;
                        break;
                    case "Rightwidth":
                        PromptDoubleOptions pdorw = new PromptDoubleOptions("\nRight swath width");
                        pdorw.AllowNegative = false;
                        var pdrrw = _doc.Editor.GetDouble(pdorw);
                        if (pdrrw.Status != PromptStatus.OK)
                            return SamplerStatus.NoChange;
                        _rsw = pdrrw.Value;
                        break;


                }
                // Returning OK after any keyword makes Update redraw with the new station or
                // widths.
                return SamplerStatus.OK;
            }
            else
            {
                if (pr.Status == PromptStatus.OK)
                {
                    // Check if it has changed or not
                    if (_position.DistanceTo(pr.Value) < Tolerance.Global.EqualPoint || _Sta)
                        return SamplerStatus.NoChange;
                    // If changed update the member and return update status
                    _position = pr.Value;
                    // Snaps the cursor onto the alignment: it takes the cursor's station and then
                    // rebuilds the point at offset 0, which also refreshes _rotation.
                    double sta, os;
                    Point3d? middle = BellaVan.BellaVan.GetStationOffsetHcl(_hcl, _position, out sta, out os);
                    var point = BellaVan.BellaVan.FindPtByStationOffset(_hcl, sta, 0, ref _rotation);
                    _position = point.HasValue ? point.Value : Point3d.Origin;
                    return SamplerStatus.OK;
                }
                // Any status other than OK or a keyword ends the drag.
                return SamplerStatus.Cancel;
            }

        }
        protected override bool Update()
        {
            Line tempLine = (Line)Entity;
            // The start point lies to the left; with direction (1,0,0) and _lsw 5, the vector
            // (5,0,0) rotated +90° about Z becomes (0,5,0), which is added to _position.
            tempLine.StartPoint = _position + (_rotation.GetNormal().MultiplyBy(_lsw).RotateBy(System.Math.PI / 2, Vector3d.ZAxis));
            // The end point lies to the right through a −90° rotation; with _rsw 3 the same
            // direction gives (0,−3,0).
            tempLine.EndPoint = _position + (_rotation.GetNormal().MultiplyBy(_rsw).RotateBy(-System.Math.PI / 2, Vector3d.ZAxis));
            return true;
        }
    }
}
