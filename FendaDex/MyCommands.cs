/*
 * Imports and exports LandXML road data in AutoCAD: triangulated surfaces, horizontal alignments
 * made of lines, arcs and clothoid spirals, vertical profile alignments, terrain profiles,
 * superelevation and COGO point groups. The LANDXML command opens a dialog. On import it walks the
 * parsed model, draws alignment geometry into the current space and stores the rest as xrecords
 * keyed by name under "ELRILOR_Surfaces", "ELRILOR_ProfileAlignments", "ELRILOR_Profiles" and
 * "CECS_SuperelevationPattern". The private export methods read those same xrecords back and
 * append LandXML nodes to a parent XmlNode, so the record layouts written on import and parsed on
 * export must stay in step. Further commands bind a chosen drawing into the current one and
 * explode it, update pavement, and start dynamic profile editing.
 */
#pragma warning disable CS0168 // Unesena varijabla

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using System.Xml;
using BellaVan;
using RalveTro;
using LorraLix;
using CECSSection;
using System.Windows.Forms;
using System.Xml.Linq;
using LandXmlElems;
using System.IO;
using Autodesk.AutoCAD.Windows;
using System.Collections;
using ELRILOR;
using Curve = Autodesk.AutoCAD.DatabaseServices.Curve;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;
using Surface = LandXmlElems.Surface;
using Superelevation = LandXmlElems.Superelevation;
using NOD = BellaVan.NOD;

namespace FendaDex
{
    public partial class MyCommands : IExtensionApplication
    {
        /// <summary>
        /// AutoCAD calls Initialize once when the assembly loads, as IExtensionApplication
        /// requires; nothing needs setting up here, so the body stays empty.
        /// </summary>
        public void Initialize()
        {

        }

        /// <summary>
        /// Called by AutoCAD at shutdown through IExtensionApplication; there is nothing to
        /// release, so the body is empty.
        /// </summary>
        public void Terminate()
        {

        }

        /// <summary>
        /// LandXML Export / Import funkcija
        /// </summary>
        [CommandMethod("LANDXML")]
        public static void LandXmlImportExport()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // An invalid licence ends the command silently, before any prompt or dialog appears.
            if (!LicenseManager.Instance.TestValid()) return;

            // The keyword prompt must end with OK; Escape or any other status returns.
            // StringResult holds the chosen keyword, so with only these two keywords any value
            // other than "Import" means Export.
            PromptKeywordOptions pko = new PromptKeywordOptions("\nChoose");

            pko.Keywords.Add("Import");
            pko.Keywords.Add("Export");
            PromptResult pkr = doc.Editor.GetKeywords(pko);
            if (pkr.Status != PromptStatus.OK) return;
            string callOption = pkr.StringResult;

            if (callOption == "Import")
            {
                // The dialog is modal. Only when it closes with OK does its _landXML model go on
                // to ImportLandXmlData, which does all the drawing and dictionary writes.
                LandXML XmlData = new LandXML(true);
                DialogResult dialogResult = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, XmlData, true);
                if (dialogResult != DialogResult.OK) return;
                ImportLandXmlData(XmlData._landXML);
            }
            else
            {
                // For export the dialog gathers a selection in _selData. The file prompt comes
                // after the dialog, so cancelling either step writes nothing.
                LandXML XmlData = new LandXML(false);
                DialogResult dialogResult = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, XmlData, true);
                if (dialogResult != DialogResult.OK) return;

                PromptSaveFileOptions psfo = new PromptSaveFileOptions("Save LandXML data");
                psfo.Filter = "LandXML data format file (*.xml)|*.xml";
                PromptFileNameResult pfnr = doc.Editor.GetFileNameForSave(psfo);
                if (pfnr.Status != PromptStatus.OK) return;
                string saveToFilePath = pfnr.StringResult;
                // The wait cursor is shown only while ExportLandXmlData runs and is set back to
                // the default right after it returns.
                Cursor.Current = Cursors.WaitCursor;
				ExportLandXmlData(XmlData._selData, saveToFilePath);
                Cursor.Current = Cursors.Default;

            }

        }

        [CommandMethod("CECSDATA")]
        public static void CECSDataImporter()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (!LicenseManager.Instance.TestValid()) return;

            // This command only shows the dialog built with the "ELRILORData" string; the returned
            // result leads to no further action here, so whatever the command does happens inside
            // the dialog.
            LandXML XmlData = new LandXML("ELRILORData");
            DialogResult dlgr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, XmlData, true);
            if (dlgr != DialogResult.OK)
            { }
        }
      
        /// <summary>
        /// Each top-level collection of the parsed model may be null; null ones are replaced with
        /// empty lists so the loops below simply run zero times. Surfaces are stored first, then
        /// each alignment is drawn and recorded, and point groups come last, each of them opening
        /// its own save-file prompt.
        /// </summary>
        public static void ImportLandXmlData(LandXmlElems.LandXML landXML)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            List<Alignment> alignments;
            if (landXML.Alignments != null)
                alignments = landXML.Alignments.Alignment; else alignments = new List<Alignment>();
            List<CgPoints> cgPointses;
            List<Surface> surfaces;
            if (landXML.Surfaces != null)
                surfaces = landXML.Surfaces.Surface; else surfaces = new List<Surface>();
            if (landXML.CgPoints != null)
                cgPointses = landXML.CgPoints; else cgPointses = new List<CgPoints>();

            foreach (Surface surface in surfaces)
            {
                ImportLandXmlSurface(surface);
            }
            foreach (Alignment alignment in alignments)
            {
                ImportLandXmlAlignment(alignment);
            }
            ImportLandXmlPoints(cgPointses);
        }
        
        /// <summary>
        /// Each CgPoints group becomes its own comma-separated .dat file. The user is asked for a
        /// path per group, with the group name offered as the initial file name. A Cancel on any
        /// prompt returns at once, so later groups are not written, while groups already saved stay
        /// on disk. The StreamWriter creates or overwrites the file and is closed by its using
        /// block even if a line throws.
        /// </summary>
        public static void ImportLandXmlPoints(List<CgPoints> ptsList)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            string sep = ",";
            foreach (CgPoints ptses in ptsList)
            {
                string s = ptses.Name;
                PromptSaveFileOptions psfo = new PromptSaveFileOptions("Save file with points coordinate data");
                psfo.Filter = "COGO Point data file (*.dat) |*.dat";    
                psfo.InitialFileName = s;
                PromptFileNameResult pfnr = doc.Editor.GetFileNameForSave(psfo);
                if (pfnr.Status == PromptStatus.Cancel) return;
                string CECSDataFile = pfnr.StringResult;
                using (StreamWriter pns = new StreamWriter(CECSDataFile))
                {
                    foreach (CgPoint p in ptses.CgPoint)
                    {
                        string name = p.Name;
                        string desc = p.Desc;
                        Point3d pt = p.Text.ToPoint();
                      
                        // Each line is name, second coordinate, first coordinate, third
                        // coordinate, description, taken from the point text split on single
                        // spaces. For text "5000.1 6000.2 12.3", name "P1" and description "TREE"
                        // it writes "P1,6000.2,5000.1,12.3,TREE". A point text with fewer than
                        // three space-separated values makes the indexing throw.
                        pns.WriteLine(name + sep  + p.Text.Split(' ')[1] + sep + p.Text.Split(' ')[0] + sep + p.Text.Split(' ')[2] + sep + desc);
                    }
                }
            }          
        }
        /// <summary>
        /// Stores a LandXML TIN as a flat xrecord of vertex triples: point ids are resolved to
        /// coordinates and every kept face adds its three corners in order. The record is written
        /// under the surface name in "ELRILOR_Surfaces", the layout the ExportSurfaceToLandXml
        /// methods read back in steps of three.
        /// </summary>
        public static void ImportLandXmlSurface(Surface surface)
        {
            // Point ids must be unique. Dictionary.Add throws on a repeated id, and that ends the
            // import of the whole surface.
            Dictionary<string, Point3d> ptDict = new Dictionary<string, Point3d>();
            foreach (P p in surface.Definition.Pnts.P)
            {
                ptDict.Add(p.Id, p.Text.ToPoint());
            }

            List<TypedValue> values = new List<TypedValue>();
            foreach (F f in surface.Definition.Faces.F)
            {
                try
                {
                    Point3d p1;
                    Point3d p2;
                    Point3d p3;
                    // TryGetValue leaves a corner at the default (0,0,0) when its id is not in the
                    // point list, so such a face is still stored with that corner at the origin.
                    // Fewer than three ids in the face text throws here, and the catch below drops
                    // only that face.
                    ptDict.TryGetValue(f.Text.Split(' ')[0], out p1);
                    ptDict.TryGetValue(f.Text.Split(' ')[1], out p2);
                    ptDict.TryGetValue(f.Text.Split(' ')[2], out p3);
                    // Faces whose i attribute is "1" are left out of the record entirely.
                    if (f.I == "1")
                    {
                        continue;
                    }

                    // The three corners are tagged with codes 10, 11 and 12. Export ignores these
                    // codes and takes the values purely by position, so only the order within each
                    // triple matters.
                    values.Add(new TypedValue((int)DxfCode.XCoordinate, p1));
                    values.Add(new TypedValue(11, p2));
                    values.Add(new TypedValue(12, p3));
                }
                catch (System.Exception e)
                {
                }
            }
            // The buffer holds three values per kept face. CheckorCreateAppDictionary runs for the
            // same dictionary name before the write, and the buffer is disposed once writeXRecord
            // returns.
            ResultBuffer xRec = new ResultBuffer(values.ToArray());
            NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
            NOD.writeXRecord("ELRILOR_Surfaces", surface.Name, xRec);
            xRec.Dispose();
        }

        /// <summary>
        /// Draws one horizontal alignment and registers it. Arcs and lines are appended to the
        /// current space, spirals are drawn through Clothoid.Draw, the start point found below
        /// picks the first element, and CSAlignment orders the pieces and writes the alignment
        /// record. Profiles, terrain lines and superelevation are then stored as xrecords keyed
        /// "alignmentName.itemName" or "alignmentName.SupPattern".
        /// </summary>
        public static void ImportLandXmlAlignment(Alignment ali)
        {
            
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Only the first line, first curve and first spiral in the file are examined for the
            // start point. A kind with no elements yields the origin, which then serves only as a
            // comparison point in the tests below.
            Point3d coordLine =
                ali.CoordGeom.Line.Count > 0 ? ali.CoordGeom.Line[0].Start.Point.ToPoint() : Point3d.Origin;
            Point3d coordCurve =
                ali.CoordGeom.Curve.Count > 0 ? ali.CoordGeom.Curve[0].Start.Point.ToPoint() : Point3d.Origin;
            Point3d coordSpiral =
                ali.CoordGeom.Spiral.Count > 0 ? ali.CoordGeom.Spiral[0].Start.Point.ToPoint() : Point3d.Origin;

            Point3d coordLine2 =
                ali.CoordGeom.Line.Count > 0 ? ali.CoordGeom.Line[0].End.Point.ToPoint() : Point3d.Origin;
            Point3d coordCurve2 =
                ali.CoordGeom.Curve.Count > 0 ? ali.CoordGeom.Curve[0].End.Point.ToPoint() : Point3d.Origin;
            Point3d coordSpiral2 =
                ali.CoordGeom.Spiral.Count > 0 ? ali.CoordGeom.Spiral[0].End.Point.ToPoint() : Point3d.Origin;
            Point3d startPt = Point3d.Origin;

            // The first line, if any, is taken as the start when its start does not coincide (within
            // 0.0001) with the end of the first curve or first spiral. If it coincides, the first
            // curve, if any, is tried the same way, and otherwise the first spiral is used.
            if (ali.CoordGeom.Line.Count > 0 && CsUtil.Distance2d(coordLine, coordCurve2) > 0.0001 &&
                CsUtil.Distance2d(coordLine, coordSpiral2) > 0.0001)
            {
                startPt = coordLine;
            }
            else if (ali.CoordGeom.Curve.Count > 0 && CsUtil.Distance2d(coordCurve, coordLine2) > 0.0001 && CsUtil.Distance2d(coordCurve, coordSpiral2) > 0.0001)
            {
                startPt = coordCurve;
            }
            else
            {
                startPt = coordSpiral;
            }
         
            ObjectIdCollection geometryIdCollection = new ObjectIdCollection();
            List<Curve> alignCurves = new List<Curve>();
            
            // AutoCAD arcs always run counterclockwise from start angle to end angle. The angles
            // of start and end seen from the centre are therefore used as they are for "ccw" and
            // swapped for any other rot value. Example: a "cw" curve from angle 90° to 0° becomes
            // an arc from 0° to 90°, covering the same quarter circle.
            foreach (LandXmlElems.Curve c in ali.CoordGeom.Curve)
            {
                Point3d center = c.Center.Point.ToPoint();
                Point3d start = c.Start.Point.ToPoint();
                Point3d end = c.End.Point.ToPoint();

                double sa = CsUtil.angle(center, start);
                double ea = CsUtil.angle(center, end);

                // The rot test ignores case, so "CCW" and "ccw" both keep the angles as computed.
                if (c.Rot.ToLower() != "ccw")
                {
                    var swap = sa;
                    sa = ea;
                    ea = swap;
                }
                // The radius is parsed with the invariant culture, so a decimal point in the file
                // is read the same way on every system.
                Arc arc = new Arc(center, double.Parse(c.Radius, System.Globalization.CultureInfo.InvariantCulture), sa, ea);

                alignCurves.Add(arc);
            }
            // Lines become plain Line entities from start to end. Like the arcs, they are only
            // collected here and are appended later inside one transaction.
            foreach (LandXmlElems.Line l in ali.CoordGeom.Line)
            {
                Point3d start = l.Start.Point.ToPoint();
                Point3d end = l.End.Point.ToPoint();
                Line line = new Line(start, end);
                alignCurves.Add(line);
            }
            // Each spiral is rebuilt as a Clothoid from its two radii, its length and its
            // rotation. "INF" stands for an infinite radius and is stored as 0. Note that r1 is
            // read from radiusEnd and r2 from radiusStart.
            foreach (Spiral s in ali.CoordGeom.Spiral)
            {
                Point3d pt1 = s.Start.Point.ToPoint();
                Point3d pt2 = s.End.Point.ToPoint();
                Point3d ptipk = s.PI.Point.ToPoint();
                double r1 = s.RadiusEnd=="INF"?0:double.Parse(s.RadiusEnd, System.Globalization.CultureInfo.InvariantCulture);
                double r2 = s.RadiusStart == "INF" ? 0 : double.Parse(s.RadiusStart, System.Globalization.CultureInfo.InvariantCulture);
                double length = double.Parse(s.Length, System.Globalization.CultureInfo.InvariantCulture);
                string spiType = s.SpiType;
                string rot = s.Rot;
                Point3d ptstart = Point3d.Origin; double rh = 0; double rl = 0; double a = 0;
                // In both branches rl ends up as the tighter radius and rh as the flatter one,
                // with 0 meaning infinite, and ptstart is the end on the flatter side. With one
                // infinite radius, rl is the finite one and ptstart is the end whose radius is
                // "INF". With two finite radii, ptstart is the end with the larger radius.
                if (r2 == 0 || r1 == 0)
                {
                    rh = 0; rl = Math.Max(r2, r1); ptstart = r1 == 0 ? pt2 : pt1; a = rl;
                }
                else
                {
                        rh = Math.Max(r2, r1); rl = Math.Min(r2, r1);
                        ptstart = r1 > r2 ? pt2 : pt1;
                    a = rh - rl;
                }
                // The clothoid parameter A satisfies A² = R·L for a spiral from infinite radius,
                // and A² = rh·rl·L/(rh−rl) when both ends are finite, since L = A²/rl − A²/rh.
                // Example: radiusStart "INF", radiusEnd "200" and length 50 give A = √10000 = 100.
                // Radii 400 and 200 with length 50 give A² = 400·200·50/200 = 20000, so A ≈
                // 141.42. The first assignment is replaced whenever rh is non-zero.
                double param = Math.Sqrt(a*length);
                if (rh != 0)
                    param = Math.Sqrt(rh * rl * length / (rh - rl));
                // The sign of A carries the turning sense. A "cw" spiral whose start radius is the
                // tighter one, or a "ccw" spiral whose end radius is the tighter one, gets a
                // negative A. Any rot value other than these two exact lowercase strings leaves
                // the sign positive.
                if (rot == "cw" && r2 == rl) param *= -1;
                if (rot == "ccw" && r1 == rl) param *= -1;
                // For a spiral between two finite radii (rh non-zero), ptstart and the PI are
                // moved using a reference Clothoid from radius 0 to rh at the origin along the X
                // axis, which supplies dx, dy and Tauangle. For positive A, ptstart moves by (−dx,
                // dy) and the PI becomes the old start offset by (0, dy), both rotated to the
                // direction from the old start to the PI plus the tau angle. For negative A, the y
                // offsets become −dy and the tau angle is subtracted.
                if (rh != 0)
                {
                    double angLoc = CsUtil.angle(ptstart, ptipk);
                    Clothoid cc = new Clothoid(param, 0, rh, Point2d.Origin, Vector2d.XAxis);
                    double dx = cc.X;
                    double dy = cc.Y;
                    double tauAngle = cc.Tauangle;
                    Point3d locStart = ptstart;
                    if (param < 0)
                    {
                        ptstart = ptstart.Add(new Vector3d(-1 * dx, -1 * dy, 0).RotateBy(angLoc + Math.Sign(param) * tauAngle, Vector3d.ZAxis));
                        ptipk = locStart.Add(new Vector3d(0, -1 * dy, 0).RotateBy(angLoc + Math.Sign(param) * tauAngle, Vector3d.ZAxis));
                    }
                    else
                    {
                        ptstart = ptstart.Add(new Vector3d(-1 * dx, dy, 0).RotateBy(angLoc + tauAngle, Vector3d.ZAxis));
                        ptipk = locStart.Add(new Vector3d(0, dy, 0).RotateBy(angLoc + tauAngle, Vector3d.ZAxis));
                    }
                }
                // The Clothoid is built from A, rh, rl, the possibly shifted ptstart and the
                // direction toward the possibly shifted PI, both flattened to 2d in the XY plane.
                // Draw returns an ObjectId, which joins the arc and line ids in
                // geometryIdCollection.
                var cspi = new Clothoid(param, rh, rl, ptstart.Convert2d(new Plane(Point3d.Origin, Vector3d.ZAxis)), ptstart.GetVectorTo(ptipk).Convert2d(new Plane(Point3d.Origin, Vector3d.ZAxis)));
                geometryIdCollection.Add(cspi.Draw(doc.Database, true));
            }

            // Arcs and lines are appended to the current space, model or paper, in one
            // transaction. Their ids are added after the spiral ids, so the collection is not yet
            // in alignment order.
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId,
                        OpenMode.ForWrite);
                foreach (Curve c in alignCurves)
                {                  
                    ObjectId entityId = btr.AppendEntity(c);                                     
                    tr.AddNewlyCreatedDBObject(c, true);                   
                    geometryIdCollection.Add(entityId);
                   
                }
                tr.Commit();
                
            }
            // startSta keeps the file's start station for WriteAlignmentToDict. tmp is a copy
            // handed by reference to OrderAlignment, which may change it.
            double startSta = double.Parse(ali.StaStart, System.Globalization.CultureInfo.InvariantCulture);
            double tmp = startSta;
            // The element with an endpoint closest to the chosen start point is used as the first
            // element. Spirals are candidates too, so an alignment may begin with one.
            ObjectId startId;
            // A read-only open/close transaction is enough to measure each element.
            // OrderBy(...).First() picks the element with the smallest such distance, and an
            // alignment with no elements at all makes First throw.
            using (Transaction tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
            {
                startId = geometryIdCollection.Cast<ObjectId>().OrderBy(
                    id =>
                    {
                        Curve x = (Curve)tr.GetObject(id, OpenMode.ForRead);
                        return Math.Min(CsUtil.Distance2d(x.StartPoint, startPt), CsUtil.Distance2d(x.EndPoint, startPt));
                    }).First();
            }
            ObjectIdCollection orderedCurves = null;
            // OrderAlignment returns per-element rows in clInfo and the ids in path order in
            // orderedCurves. Both go to WriteAlignmentToDict, whose returned name is then used for
            // the tangency check.
            List<string[]> clInfo = CSAlignment.OrderAlignment(geometryIdCollection, startId, doc.Database, startPt, out orderedCurves, ref tmp);
            string alignName = CSAlignment.WriteAlignmentToDict(doc.Database, startSta, orderedCurves, clInfo, ali.Name,
                true);

            // An empty name from WriteAlignmentToDict stops this alignment here, so no report is
            // printed and its profiles and superelevation are not stored.
            if (alignName == "") return;

            List<Point3d> pts = new List<Point3d>();
            // The boolean from TestTangency becomes "PASS!" or "FAIL!!!" in the report below.
            string tangencyTest = CSAlignment.TestTangency(alignName, out pts) ? "PASS!" : "FAIL!!!";
            // Length and start station are passed as the original strings, so the F4 format has no
            // effect on them and they print exactly as in the file. Only the ending station,
            // parsed and summed with the invariant culture, is shown with four decimals. Example:
            // length "1234.5" and staStart "0" print as 1234.5, 0 and 1234.5000.
            doc.Editor.WriteMessage("\nAlignment: " + alignName + "\nLength = {0:F4}\nStarting station: {1:F4}\nEnding station: {2:F4}\nTangency test: " + tangencyTest ,
                ali.Length, ali.StaStart, double.Parse(ali.Length, System.Globalization.CultureInfo.InvariantCulture) + double.Parse(ali.StaStart, System.Globalization.CultureInfo.InvariantCulture));

            if (ali.Profile == null) return;

            // Each ProfAlign becomes one xrecord "alignmentName.profileName" in
            // "ELRILOR_ProfileAlignments". It holds one code-1010 point per vertex: X is the
            // station, Y the elevation, and Z the vertical curve value or 0.
            if (ali.Profile.ProfAlign != null)
            {
                foreach (ProfAlign prfAlg in ali.Profile.ProfAlign)
                {
                    string vclName = prfAlg.Name;
                    List<TypedValue> param = new List<TypedValue>();
                    List<double[]> pvis = new List<double[]>();

                    // PVI text and ParaCurve text are both "station elevation", and only the first
                    // two space-separated values are read. Plain PVIs get curve length 0,
                    // ParaCurves carry their length attribute, and all vertices are then merged
                    // and sorted by station.
                    foreach (string s in prfAlg.PVI)
                    {
                        pvis.Add(new[] { double.Parse(s.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(s.Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture), 0 });
                    }
                    foreach (ParaCurve paraCurve in prfAlg.ParaCurve)
                    {
                        pvis.Add(new[] { double.Parse(paraCurve.Text.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(paraCurve.Text.Split(' ')[1], System.Globalization.CultureInfo.InvariantCulture), double.Parse(paraCurve.Length, System.Globalization.CultureInfo.InvariantCulture) });                        
                    }
                    pvis = pvis.OrderBy(x => x[0]).ToList();
                    int ind = 0; double thisSlope = 0, nextSlope = 0;
                    foreach (double[] pt in pvis)
                    {
                        double r = 0;
                        // The curve value comes from the grade change at the vertex. nextSlope is
                        // the grade to the following vertex (0 after the last), and thisSlope is
                        // the grade arriving (0 at the first vertex). Example: vertices (0,100),
                        // (200,104) with a 100-long curve and (400,100) give grades 0.02 and
                        // −0.02, so r = 100/(−0.04) = −2500, stored as 2500.
                        nextSlope = pt == pvis.Last() ? 0 : (pvis[ind + 1][1] - pt[1]) / (pvis[ind + 1][0] - pt[0]);
                        if (pt[2]!=0)
                        {
                            r = pt[2]/(nextSlope - thisSlope);                           
                        }
                        // Z keeps only the magnitude. ExportProfileAlignmentToLandXml takes the
                        // absolute product of grade change and Z, so the sign is not needed to
                        // recover the length: |−0.04 × 2500| = 100.
                        param.Add(new TypedValue(1010, new Point3d(pt[0], pt[1], Math.Abs(r))));
                        ind++; thisSlope = nextSlope;
                    }
                    NOD.writeXRecord("ELRILOR_ProfileAlignments", ali.Name + "." + vclName, new ResultBuffer(param.ToArray()));   
                }
            }
            if (ali.Profile.ProfSurf != null)
            {
                foreach (ProfSurf profSurf in ali.Profile.ProfSurf)
                {
                    string tclName = profSurf.Name;
                    // PntList2D is a run of space-separated numbers. An empty first or last token,
                    // produced by a leading or trailing space, is dropped so the parse does not
                    // meet an empty string.
                    List<string> points = profSurf.PntList2D.Split(' ').ToList();
                    if (points.First() == "") points.RemoveAt(0);
                    if (points.Last() == "") points.Remove(points.Last());
                    List<TypedValue> param = new List<TypedValue>();
                    // The body's own i++ makes the index step by two, one station/elevation pair
                    // at a time. Each record pairs the current point with the next one as a
                    // segment, code 1010 for the start and 1011 for the end. Example: "0 100 10
                    // 101 20 102" stores (0,100)-(10,101) and (10,101)-(20,102); the loop stops
                    // once fewer than four numbers remain from i.
                    for (int i = 0; i < points.Count-3; i++)
                    {
                        Point3d topPoint = new Point3d(double.Parse(points[i], System.Globalization.CultureInfo.InvariantCulture), double.Parse(points[i + 1], System.Globalization.CultureInfo.InvariantCulture),0);
                        Point3d botPoint = new Point3d(double.Parse(points[i + 2], System.Globalization.CultureInfo.InvariantCulture), double.Parse(points[i + 3], System.Globalization.CultureInfo.InvariantCulture), 0);
                        param.Add(new TypedValue(1010, topPoint));
                        param.Add(new TypedValue(1011, botPoint));
                        i++;
                    }
                    // The key is "alignmentName.profileName" in "ELRILOR_Profiles", which
                    // ExportTerrainlineToLandXml reads two values at a time.
                    NOD.writeXRecord("ELRILOR_Profiles", ali.Name + "." + tclName, new ResultBuffer(param.ToArray()));
                }
            }
            // Superelevation is imported only when the alignment has entries. The user gives one
            // normal cross slope in percent, default 2.5 and not negative, which is used for both
            // sides. Cancelling skips only the superelevation, since the profiles are already
            // stored.
            if (ali.Superelevation != null && ali.Superelevation.Count > 0)
            {
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nNormal cross slope (%) on straight sections")
                {
                    DefaultValue = 2.5,
                    UseDefaultValue = true,
                    AllowNegative = false                    
                }; 
                PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
                if (pdr.Status != PromptStatus.OK) return;
                double normalSlopeLeft = pdr.Value;
                double normalSlopeRight = normalSlopeLeft;
                double clStart = double.Parse(ali.StaStart, System.Globalization.CultureInfo.InvariantCulture);
           
                List<double[]> suppatternLt = new List<double[]>();
                List<double[]> suppatternRt = new List<double[]>();

                // The pattern is kept as two lists of rows [station, slope, side], with side −1
                // for left and 1 for right, each seeded with the normal slope at the start
                // station. Rows are added in file order and never sorted, so the superelevation
                // entries must come in station order.
                suppatternLt.Add(new double[] { clStart, normalSlopeLeft, -1 });
                suppatternRt.Add(new[] { clStart, normalSlopeRight, 1 });
                bool reverseSign = false;
                foreach (Superelevation supers in ali.Superelevation)
                {
                    // Entries without FullSuperelev are skipped. Absent optional stations parse to
                    // 0, and 0 then counts as "not given", so an event exactly at station 0 is
                    // treated the same as a missing one.
                    if (supers.FullSuperelev == null) continue;

                    double fullsuperslope = double.Parse(supers.FullSuperelev, System.Globalization.CultureInfo.InvariantCulture);
                    double sta_startOfRunoutRT = supers.BeginRunoutSta != null ? double.Parse(supers.BeginRunoutSta, System.Globalization.CultureInfo.InvariantCulture) : 0;
                    double sta_startOfRunoffRT = supers.BeginRunoffSta != null ? double.Parse(supers.BeginRunoffSta, System.Globalization.CultureInfo.InvariantCulture) : 0;
                    double sta_fullSuperRT = double.Parse(supers.FullSuperSta, System.Globalization.CultureInfo.InvariantCulture);
                    double sta_endOfRunoffRT = double.Parse(supers.RunoffSta, System.Globalization.CultureInfo.InvariantCulture);
                    double sta_startOfRunoutLT = supers.StartofRunoutSta != null ? double.Parse(supers.StartofRunoutSta, System.Globalization.CultureInfo.InvariantCulture) : 0;
                    double sta_endOfRunoutLT = supers.EndofRunoutSta != null ? double.Parse(supers.EndofRunoutSta, System.Globalization.CultureInfo.InvariantCulture) : 0;

                    // reverseSign turns true if any entry has a BeginRunoutSta or an
                    // EndofRunoutSta. It then applies to the whole left pattern after the loop.
                    if (sta_startOfRunoutRT != 0 || sta_endOfRunoutLT != 0) reverseSign = true;

                    if (sta_startOfRunoutRT != 0)
                    {
                        // The seed rows are removed only while they are the sole rows and this
                        // event lies less than 0.001 after them, or anywhere before them. An event
                        // at the start station therefore replaces the normal-slope seed instead of
                        // repeating the station. The same test guards the runoff and full-super
                        // rows below.
                        if (suppatternLt.Count == 1 && sta_startOfRunoutRT - suppatternLt.Last()[0] < 0.001)
                        {
                            suppatternLt.RemoveAt(0);
                            suppatternRt.RemoveAt(0);
                        }
                        suppatternLt.Add(new double[] { sta_startOfRunoutRT, normalSlopeLeft, -1 });
                        suppatternRt.Add(new double[] { sta_startOfRunoutRT, normalSlopeRight, 1 });
                    }
                    if (sta_startOfRunoffRT != 0)
                    {
                        if (suppatternLt.Count == 1 && sta_startOfRunoffRT - suppatternLt.Last()[0] < 0.001)
                        {
                            suppatternLt.RemoveAt(0);
                            suppatternRt.RemoveAt(0);
                        }
                        suppatternLt.Add(new double[] { sta_startOfRunoffRT, normalSlopeLeft, -1 });
                        suppatternRt.Add(new double[] { sta_startOfRunoffRT, normalSlopeRight, 1 });
                    }
                    if (suppatternLt.Count == 1 && sta_fullSuperRT - suppatternLt.Last()[0] < 0.001)
                    {
                        suppatternLt.RemoveAt(0);
                        suppatternRt.RemoveAt(0);
                    }
                    // Full superelevation is recorded with the same slope value on both sides,
                    // from FullSuperSta to RunoffSta; only the side flag tells those rows apart.
                    suppatternLt.Add(new double[] { sta_fullSuperRT, fullsuperslope, -1 });
                    suppatternRt.Add(new double[] { sta_fullSuperRT, fullsuperslope, 1 });

                    suppatternLt.Add(new double[] { sta_endOfRunoffRT, fullsuperslope, -1 });
                    suppatternRt.Add(new double[] { sta_endOfRunoffRT, fullsuperslope, 1 });

                    // The runout stations return both sides to the normal slope. Each one is added
                    // only when it is present, that is, non-zero.
                    if (sta_startOfRunoutLT != 0)
                    {
                        suppatternLt.Add(new double[] { sta_startOfRunoutLT, normalSlopeLeft, -1 });
                        suppatternRt.Add(new double[] { sta_startOfRunoutLT, normalSlopeRight, 1 });
                    }
                    if (sta_endOfRunoutLT != 0)
                    {
                        suppatternLt.Add(new double[] { sta_endOfRunoutLT, normalSlopeLeft, -1 });
                        suppatternRt.Add(new double[] { sta_endOfRunoutLT, normalSlopeRight, 1 });
                    }
                }

                // If the last row ends more than 0.01 before the alignment end (staStart +
                // length), a normal-slope row is added at the end. Example: staStart 0, length
                // 1000 and a last row at 850 add rows at 1000.
                if ((suppatternLt.Last()[0] - (double.Parse(ali.StaStart, System.Globalization.CultureInfo.InvariantCulture) + double.Parse(ali.Length, System.Globalization.CultureInfo.InvariantCulture))) < -0.01)
                {
                    suppatternLt.Add(new[] { double.Parse(ali.StaStart, System.Globalization.CultureInfo.InvariantCulture) + double.Parse(ali.Length, System.Globalization.CultureInfo.InvariantCulture), normalSlopeLeft, -1 });
                    suppatternRt.Add(new[] { double.Parse(ali.StaStart, System.Globalization.CultureInfo.InvariantCulture) + double.Parse(ali.Length, System.Globalization.CultureInfo.InvariantCulture), normalSlopeRight, 1 });
                }
                // With reverseSign, every left row whose slope equals the entered normal slope is
                // negated. With normal 2.5 and full super 6, left rows read −2.5 at normal
                // sections and stay 6 at full super. A full-super value equal to the normal slope
                // is negated as well. Right rows never change.
                if (reverseSign)
                {
                    List<double[]> newPatternLt = new List<double[]>();
                    foreach (double[] s in suppatternLt)
                    {
                        if (s[1] == normalSlopeLeft)
                        {
                            newPatternLt.Add(new double[] { s[0], -1 * s[1], s[2] });
                        }
                        else
                        {
                            newPatternLt.Add(new double[] {s[0], s[1], s[2]});
                        }
                    }
                    suppatternLt = newPatternLt;
                }
                // The record holds all left rows followed by all right rows, each as a code-1010
                // point (station, slope, side). ExportSuperelevationToLandXml relies on the side
                // in Z to tell them apart.
                List<TypedValue> suppattern = new List<TypedValue>();
                foreach (double[] li in suppatternLt)
                {
                    suppattern.Add(new TypedValue(1010, new Point3d(li[0], li[1], li[2])));
                }
                foreach (double[] re in suppatternRt)
                {
                    suppattern.Add(new TypedValue(1010, new Point3d(re[0], re[1], re[2])));
                }
                // The key is "alignmentName.SupPattern" in "CECS_SuperelevationPattern", the
                // record ExportSuperelevationToLandXml reads.
                NOD.writeXRecord("CECS_SuperelevationPattern", ali.Name + ".SupPattern", new ResultBuffer(suppattern.ToArray()));
            }
        }

        /// <summary>
        /// Writes one surface as LandXML Surface/Definition with Pnts and Faces, from the
        /// "ELRILOR_Surfaces" record srf, read three points per face. Point ids start at 1 and are
        /// given on first appearance. Later appearances reuse them through a linear search over the
        /// dictionary values, so time grows with the square of the point count. Unlike the static
        /// versions, it writes no surfType and no n attribute.
        /// </summary>
        private XmlNode ExportSurfaceToLandXmlOld(string srf, string Name, XmlNode parent, XmlDocument xmlDoc)
        {
            Pane tIdleProgress = new Pane();
            XmlNode surface = parent.AppendChild(xmlDoc.CreateElement("Surface"));
            XmlAttribute nm = xmlDoc.CreateAttribute("name");
            nm.Value = Name;

            surface.Attributes.Append(nm);
            XmlNode definition = surface.AppendChild(xmlDoc.CreateElement("Definition"));
            XmlNode points = definition.AppendChild(xmlDoc.CreateElement("Pnts"));
            XmlNode faces = definition.AppendChild(xmlDoc.CreateElement("Faces"));

            // The record length must be a multiple of three. The casts assume every value is a
            // Point3d, as ImportLandXmlSurface writes them.
            TypedValue[] rb = NOD.getXRecord("ELRILOR_Surfaces", srf).AsArray();
            Dictionary<int, Point3d> pointsDictionary = new Dictionary<int, Point3d>();
            int i = 1;
            XmlNode ptNode;
            int ctr = 0;
            for (; ctr < rb.Length; ctr += 3)
            {
                #region EXP Options

                Point3d p1 = (Point3d)rb[ctr].Value;
                Point3d p2 = (Point3d)rb[ctr + 1].Value;
                Point3d p3 = (Point3d)rb[ctr + 2].Value;
                int p1Id = 0;
                int p2Id = 0;
                int p3Id = 0;

                // ContainsValue and the First lookup compare Point3d values with the dictionary's
                // default comparer, so a vertex shared by several faces gets a single id and a
                // single P element.
                if (!pointsDictionary.ContainsValue(p1))
                {
                    pointsDictionary.Add(i, p1);
                    p1Id = i;
                    i++;
                    ptNode = points.AppendChild(xmlDoc.CreateElement("P"));
                    nm = xmlDoc.CreateAttribute("id");
                    nm.Value = p1Id.ToString();
                    ptNode.Attributes.Append(nm);
                    ptNode.InnerText = p1.ToStr3d();
                }
                else
                {
                    p1Id = pointsDictionary.First(x => x.Value == p1).Key;
                }
                if (!pointsDictionary.ContainsValue(p2))
                {
                    pointsDictionary.Add(i, p2);
                    p2Id = i;
                    i++;
                    ptNode = points.AppendChild(xmlDoc.CreateElement("P"));
                    nm = xmlDoc.CreateAttribute("id");
                    nm.Value = p2Id.ToString();
                    ptNode.Attributes.Append(nm);
                    ptNode.InnerText = p2.ToStr3d();
                }
                else
                {
                    p2Id = pointsDictionary.First(x => x.Value == p2).Key;
                }

                if (!pointsDictionary.ContainsValue(p3))
                {
                    pointsDictionary.Add(i, p3);
                    p3Id = i;
                    i++;
                    ptNode = points.AppendChild(xmlDoc.CreateElement("P"));
                    nm = xmlDoc.CreateAttribute("id");
                    nm.Value = p3Id.ToString();
                    ptNode.Attributes.Append(nm);
                    ptNode.InnerText = p3.ToStr3d();

                }
                else
                {
                    p3Id = pointsDictionary.First(x => x.Value == p3).Key;
                }

                // For each face, the Pane text is set to the face index and the total face count,
                // rb.Length / 3.
                tIdleProgress.Text = string.Format("Surface:{0} Processed {1}, out of {2} elements!", Name, (ctr / 3), rb.Length / 3);
                XmlNode face = faces.AppendChild(xmlDoc.CreateElement("F"));
                face.InnerText = p1Id + " " + p2Id + " " + p3Id;
                #endregion
            }
            return surface;           
        }

        /// <summary>
        /// Writes a TIN surface with neighbour data in three passes over the stored triples. The
        /// first pass collects the distinct vertices and numbers them from 1. The second records
        /// which faces touch each edge. The third emits every face with its vertex ids and an n
        /// attribute naming the face across each edge. Edges are identified by their midpoint as a
        /// Point3d key, and faces are numbered from 1 in record order, matching the order of the F
        /// elements written.
        /// </summary>
        private static XmlNode ExportSurfaceToLandXml0(string srf, string Name, XmlNode parent, XmlDocument xmlDoc)
        {
            Pane tIdleProgress = new Pane();
            XmlNode surface = parent.AppendChild(xmlDoc.CreateElement("Surface"));
            XmlAttribute nm = xmlDoc.CreateAttribute("name");
            nm.Value = Name;

            surface.Attributes.Append(nm);
            XmlNode definition = surface.AppendChild(xmlDoc.CreateElement("Definition"));

            XmlAttribute surface_type = xmlDoc.CreateAttribute("surfType");
            surface_type.Value = "TIN";

            definition.Attributes.Append(surface_type);

            XmlNode points = definition.AppendChild(xmlDoc.CreateElement("Pnts"));
            XmlNode faces = definition.AppendChild(xmlDoc.CreateElement("Faces"));

            TypedValue[] rb = NOD.getXRecord("ELRILOR_Surfaces", srf).AsArray();
            Dictionary<Point3d, int> pointsDictionary = new Dictionary<Point3d, int>();
            List<Point3d> pts = new List<Point3d>();
            int i = 1;
            for (int ctr = 0; ctr < rb.Length; ctr += 3)
            {
                Point3d p1 = (Point3d)rb[ctr].Value;
                Point3d p2 = (Point3d)rb[ctr + 1].Value;
                Point3d p3 = (Point3d)rb[ctr + 2].Value;
                pts.Add(p1);
                pts.Add(p2);
                pts.Add(p3);
            }
            
              // Distinct and the pointsDictionary filled below both use the default Point3d
              // comparer, so every corner kept here resolves to its id in the face pass.
              pts = pts.Distinct().ToList();
            i = 1;
            foreach (Point3d p in pts)
            {
                XmlNode point = points.AppendChild(xmlDoc.CreateElement("P"));
                nm = xmlDoc.CreateAttribute("id");
                nm.Value = i.ToString();
                point.Attributes.Append(nm);
                point.InnerText = p.ToStr3d();
                pointsDictionary.Add(p,i);
                i++;
            }
            // The first face touching an edge goes into edgeDictionary and the second into
            // sameEdgeDictionary. A third face on the same edge makes Add throw, and the empty
            // catch skips it. Example: if faces 1 and 2 share edge AB, AB maps to 1 in the first
            // dictionary and to 2 in the second.
            Dictionary<Point3d, int> edgeDictionary = new Dictionary<Point3d, int>();
            Dictionary<Point3d, int> sameEdgeDictionary = new Dictionary<Point3d, int>();
            int rb_zero = 1;
            int p2_value;
            for (int ctr = 0; ctr < rb.Length; ctr += 3)
            {
                Point3d p1 = (Point3d)rb[ctr].Value;
                Point3d p2 = (Point3d)rb[ctr + 1].Value;
                Point3d p3 = (Point3d)rb[ctr + 2].Value;
                int subSurface = (ctr / 3 + rb_zero);

                if (!edgeDictionary.TryGetValue(CsUtil.mid(p1, p2), out p2_value))
                {

                    edgeDictionary.Add(CsUtil.mid(p1, p2), subSurface);
                }
                else
                {
                    try
                    {
                        sameEdgeDictionary.Add(CsUtil.mid(p1, p2), subSurface);
                    }
                    catch (System.Exception e)
                    {

                    }
                }

                if (!edgeDictionary.TryGetValue(CsUtil.mid(p2, p3), out p2_value))
                {
                    edgeDictionary.Add(CsUtil.mid(p2, p3), subSurface);
                }
                else
                {
                    try
                    {
                        sameEdgeDictionary.Add(CsUtil.mid(p2, p3), subSurface);
                    }
                    catch (System.Exception e)
                    {

                    }
                }

                if (!edgeDictionary.TryGetValue(CsUtil.mid(p3, p1), out p2_value))
                {
                    edgeDictionary.Add(CsUtil.mid(p3, p1), subSurface);
                }
                else
                {
                    try
                    {
                        sameEdgeDictionary.Add(CsUtil.mid(p3, p1), subSurface);
                    }
                    catch (System.Exception e)
                    {

                    }
                }
            }

            for (int ctr = 0; ctr < rb.Length; ctr += 3)
            {
                Point3d p1 = (Point3d)rb[ctr].Value;
                Point3d p2 = (Point3d)rb[ctr + 1].Value;
                Point3d p3 = (Point3d)rb[ctr + 2].Value;
                int subSurface = (ctr / 3 + rb_zero);
                int subSP12_value, subSP23_value, subSP31_value;

                // For each edge of a face, the neighbour is the face stored in sameEdgeDictionary
                // or, when that is the face itself, the face in edgeDictionary. An edge seen by
                // only one face gives 0. Continuing the example, face 1 gets 2 across AB and face
                // 2 gets 1.
                if (sameEdgeDictionary.TryGetValue(CsUtil.mid(p1, p2), out subSP12_value))
                {
                    if (subSP12_value == subSurface)
                    {
                        edgeDictionary.TryGetValue(CsUtil.mid(p1, p2), out subSP12_value);
                    }
                }
                else
                {
                    subSP12_value = 0;
                }
                if (sameEdgeDictionary.TryGetValue(CsUtil.mid(p2, p3), out subSP23_value))
                {
                    if (subSP23_value == subSurface)
                    {
                        edgeDictionary.TryGetValue(CsUtil.mid(p2, p3), out subSP23_value);
                    }
                }
                else
                {
                    subSP23_value = 0;
                }
                if (sameEdgeDictionary.TryGetValue(CsUtil.mid(p3, p1), out subSP31_value))
                {
                    if (subSP31_value == subSurface)
                    {
                        edgeDictionary.TryGetValue(CsUtil.mid(p3, p1), out subSP31_value);
                    }
                }
                else
                {
                    subSP31_value = 0;
                }

                int surf_id1; int surf_id2; int surf_id3;

                pointsDictionary.TryGetValue(p1, out surf_id1);
                pointsDictionary.TryGetValue(p2, out surf_id2);
                pointsDictionary.TryGetValue(p3, out surf_id3);
                XmlNode face = faces.AppendChild(xmlDoc.CreateElement("F"));
                nm = xmlDoc.CreateAttribute("n");

                // The n value lists the neighbours for edges p1-p2, p2-p3 and p3-p1 in that order,
                // and the face text lists the three vertex ids in stored order.
                nm.Value = subSP12_value + " " + subSP23_value + " " + subSP31_value;
                face.Attributes.Append(nm);
                face.InnerText = surf_id1 + " " + surf_id2 + " " + surf_id3;

            }
            return surface;
        }

        /// <summary>
        /// Produces the same output as ExportSurfaceToLandXml0, except that the edge keys are the
        /// ToStr3d text of each midpoint instead of the Point3d value. Two edges are therefore
        /// taken as one whenever their midpoints format to the same text.
        /// </summary>
        private static XmlNode ExportSurfaceToLandXml(string srf, string Name, XmlNode parent, XmlDocument xmlDoc)
        {
            Pane tIdleProgress = new Pane();
            XmlNode surface = parent.AppendChild(xmlDoc.CreateElement("Surface"));
            XmlAttribute nm = xmlDoc.CreateAttribute("name");
            nm.Value = Name;

            surface.Attributes.Append(nm);
            XmlNode definition = surface.AppendChild(xmlDoc.CreateElement("Definition"));

            XmlAttribute surface_type = xmlDoc.CreateAttribute("surfType");
            surface_type.Value = "TIN";

            definition.Attributes.Append(surface_type);

            XmlNode points = definition.AppendChild(xmlDoc.CreateElement("Pnts"));
            XmlNode faces = definition.AppendChild(xmlDoc.CreateElement("Faces"));

            TypedValue[] rb = NOD.getXRecord("ELRILOR_Surfaces", srf).AsArray();
            Dictionary<Point3d, int> pointsDictionary = new Dictionary<Point3d, int>();
            List<Point3d> pts = new List<Point3d>();
            int i = 1;
            for (int ctr = 0; ctr < rb.Length; ctr += 3)
            {
                Point3d p1 = (Point3d)rb[ctr].Value;
                Point3d p2 = (Point3d)rb[ctr + 1].Value;
                Point3d p3 = (Point3d)rb[ctr + 2].Value;
                pts.Add(p1);
                pts.Add(p2);
                pts.Add(p3);
            }

            pts = pts.Distinct().ToList();
            i = 1;
            foreach (Point3d p in pts)
            {
                XmlNode point = points.AppendChild(xmlDoc.CreateElement("P"));
                nm = xmlDoc.CreateAttribute("id");
                nm.Value = i.ToString();
                point.Attributes.Append(nm);
                point.InnerText = p.ToStr3d();
                pointsDictionary.Add(p, i);
                i++;
            }
            // Both edge dictionaries are keyed by text here, and the three ToStr3d calls per edge
            // below must produce the same string for the lookups to meet.
            Dictionary<string, int> edgeDictionary = new Dictionary<string, int>();
            Dictionary<string, int> sameEdgeDictionary = new Dictionary<string, int>();
            int rb_zero = 1;
            int p2_value;
            for (int ctr = 0; ctr < rb.Length; ctr += 3)
            {
                Point3d p1 = ((Point3d)rb[ctr].Value);
                Point3d p2 = ((Point3d)rb[ctr + 1].Value);
                Point3d p3 = ((Point3d)rb[ctr + 2].Value);
                int subSurface = (ctr / 3 + rb_zero);

                if (!edgeDictionary.TryGetValue(CsUtil.mid(p1, p2).ToStr3d(), out p2_value))
                {

                    edgeDictionary.Add(CsUtil.mid(p1, p2).ToStr3d(), subSurface);
                }
                else
                {
                    try
                    {
                        sameEdgeDictionary.Add(CsUtil.mid(p1, p2).ToStr3d(), subSurface);
                    }
                    catch (System.Exception e)
                    {

                    }
                }

                if (!edgeDictionary.TryGetValue(CsUtil.mid(p2, p3).ToStr3d(), out p2_value))
                {
                    edgeDictionary.Add(CsUtil.mid(p2, p3).ToStr3d(), subSurface);
                }
                else
                {
                    try
                    {
                        sameEdgeDictionary.Add(CsUtil.mid(p2, p3).ToStr3d(), subSurface);
                    }
                    catch (System.Exception e)
                    {

                    }
                }

                if (!edgeDictionary.TryGetValue(CsUtil.mid(p3, p1).ToStr3d(), out p2_value))
                {
                    edgeDictionary.Add(CsUtil.mid(p3, p1).ToStr3d(), subSurface);
                }
                else
                {
                    try
                    {
                        sameEdgeDictionary.Add(CsUtil.mid(p3, p1).ToStr3d(), subSurface);
                    }
                    catch (System.Exception e)
                    {

                    }
                }
            }

            for (int ctr = 0; ctr < rb.Length; ctr += 3)
            {
                Point3d p1 = ((Point3d)rb[ctr].Value);
                Point3d p2 = ((Point3d)rb[ctr + 1].Value);
                Point3d p3 = ((Point3d)rb[ctr + 2].Value);
                int subSurface = (ctr / 3 + rb_zero);
                int subSP12_value, subSP23_value, subSP31_value;

                if (sameEdgeDictionary.TryGetValue(CsUtil.mid(p1, p2).ToStr3d(), out subSP12_value))
                {
                    if (subSP12_value == subSurface)
                    {
                        edgeDictionary.TryGetValue(CsUtil.mid(p1, p2).ToStr3d(), out subSP12_value);
                    }
                }
                else
                {
                    subSP12_value = 0;
                }
                if (sameEdgeDictionary.TryGetValue(CsUtil.mid(p2, p3).ToStr3d(), out subSP23_value))
                {
                    if (subSP23_value == subSurface)
                    {
                        edgeDictionary.TryGetValue(CsUtil.mid(p2, p3).ToStr3d(), out subSP23_value);
                    }
                }
                else
                {
                    subSP23_value = 0;
                }
                if (sameEdgeDictionary.TryGetValue(CsUtil.mid(p3, p1).ToStr3d(), out subSP31_value))
                {
                    if (subSP31_value == subSurface)
                    {
                        edgeDictionary.TryGetValue(CsUtil.mid(p3, p1).ToStr3d(), out subSP31_value);
                    }
                }
                else
                {
                    subSP31_value = 0;
                }

                int surf_id1; int surf_id2; int surf_id3;

                pointsDictionary.TryGetValue(p1, out surf_id1);
                pointsDictionary.TryGetValue(p2, out surf_id2);
                pointsDictionary.TryGetValue(p3, out surf_id3);
                XmlNode face = faces.AppendChild(xmlDoc.CreateElement("F"));
                nm = xmlDoc.CreateAttribute("n");

                nm.Value = subSP12_value + " " + subSP23_value + " " + subSP31_value;
                face.Attributes.Append(nm);
                face.InnerText = surf_id1 + " " + surf_id2 + " " + surf_id3;

            }
            return surface;
        }
        /// <summary>
        /// Rebuilds a LandXML Alignment from the element rows of the alignment record named ali.
        /// Each row gives an entity handle, a start and end station, and a direction flag, with "F"
        /// meaning forward. The entity is opened by handle and written as Line, Curve or Spiral
        /// under CoordGeom, with start and end swapped for reversed elements. Entities of other
        /// types produce no output.
        /// </summary>
        private static XmlNode ExportAlignmentToLandXml(string ali, string Name, XmlNode parent, XmlDocument xmlDoc)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            XmlNode alignment = parent.AppendChild(xmlDoc.CreateElement("Alignment"));
            XmlAttribute nm = xmlDoc.CreateAttribute("name");
            nm.Value = Name;

            alignment.Attributes.Append(nm);
            XmlNode coordgeom = alignment.AppendChild(xmlDoc.CreateElement("CoordGeom"));
            List<string[]> cInfo = RalveTro.PlanCommand.GetHclFromXrecord(ali);

            // staStart is the first row's start station text as stored. length is the last row's
            // end station minus that start; for example, rows starting at 0 and ending at 1234.5
            // give 1234.5.
            nm = xmlDoc.CreateAttribute("staStart");
            nm.Value = cInfo[0][1];
            alignment.Attributes.Append(nm);

            nm = xmlDoc.CreateAttribute("length");
            nm.Value = (double.Parse(cInfo.Last()[2]) - double.Parse(cInfo[0][1])).ToString(); ;
            alignment.Attributes.Append(nm);

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {

                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId,
                    OpenMode.ForRead);
                foreach (string[] info in cInfo)
                {
                    string handle = info[0];
                    double startSta = double.Parse(info[1]);
                    double endSta = double.Parse(info[2]);
                    bool direction = info[3] == "F";

                    // The handle text is hexadecimal. GetObjectId with createIfNotFound false
                    // looks the object up in this database, and the cast to Entity requires the
                    // handle to name a drawn entity.
                    long value = Convert.ToInt64(handle, 16);
                    Handle hand = new Handle(value);
                    ObjectId idt = doc.Database.GetObjectId(false, hand, 0);
                    Entity entity = (Entity)tr.GetObject(idt, OpenMode.ForRead);
                    string planEntType = entity.GetType().ToString();

                    // The switch matches the full runtime type name, so only exact Line, Arc and
                    // Polyline objects produce output; a derived type falls through and is
                    // skipped.
                    switch (planEntType)
                    {
                        case "Autodesk.AutoCAD.DatabaseServices.Line":
                            Line line = (Line)entity;
                            Point3d lsp = line.StartPoint;
                            Point3d lep = line.EndPoint;
                            // For a reversed element, the written start is the entity's end point,
                            // so the LandXML follows the station direction. dir is the angle from
                            // the written start to the written end, multiplied by 180/π.
                            if (!direction)
                            {
                                lep = lsp;
                                lsp = line.EndPoint;
                            }
                            XmlNode lNode = coordgeom.AppendChild(xmlDoc.CreateElement("Line"));
                            nm = xmlDoc.CreateAttribute("length");
                            nm.Value = line.Length.ToString();
                            lNode.Attributes.Append(nm);
                            nm = xmlDoc.CreateAttribute("dir");
                            nm.Value = (CsUtil.angle(lsp, lep) * 180 / Math.PI).ToString();
                            lNode.Attributes.Append(nm);
                            XmlNode start = lNode.AppendChild(xmlDoc.CreateElement("Start"));
                            start.InnerText = lsp.ToStr();
                            XmlNode end = lNode.AppendChild(xmlDoc.CreateElement("End"));
                            end.InnerText = lep.ToStr();

                            continue;
                        case "Autodesk.AutoCAD.DatabaseServices.Arc":
                            Arc arc = (Arc)entity;
                            Point3d asp = arc.StartPoint;
                            Point3d aep = arc.EndPoint;
                            if (!direction)
                            {
                                aep = asp;
                                asp = arc.EndPoint;
                            }
                            XmlNode curveNode = coordgeom.AppendChild(xmlDoc.CreateElement("Curve"));
                            nm = xmlDoc.CreateAttribute("length");
                            nm.Value = arc.Length.ToString();
                            curveNode.Attributes.Append(nm);
                            nm = xmlDoc.CreateAttribute("radius");
                            nm.Value = arc.Radius.ToString();
                            curveNode.Attributes.Append(nm);
                            nm = xmlDoc.CreateAttribute("rot");
                            // AutoCAD arcs run counterclockwise from start point to end point, so
                            // a forward arc is "ccw" and an arc traversed backwards is "cw", the
                            // inverse of the angle swap on import.
                            nm.Value = !direction ? "cw" : "ccw";
                            curveNode.Attributes.Append(nm);
                            XmlNode cstart = curveNode.AppendChild(xmlDoc.CreateElement("Start"));
                            cstart.InnerText = asp.ToStr();
                            XmlNode cc = curveNode.AppendChild(xmlDoc.CreateElement("Center"));
                            cc.InnerText = arc.Center.ToStr();
                            XmlNode cend = curveNode.AppendChild(xmlDoc.CreateElement("End"));
                            cend.InnerText = aep.ToStr();
                            continue;
                        case "Autodesk.AutoCAD.DatabaseServices.Polyline":
                            Polyline polyline = (Polyline)entity;
                            // Each spiral polyline must carry xdata for the "DUCKPLAN"
                            // application. The Clothoid is rebuilt from those values and the
                            // polyline's start point.
                            TypedValue[] xpoints = entity.GetXDataForApplication("DUCKPLAN").AsArray();
                            Clothoid cspi = new Clothoid(xpoints, polyline.StartPoint.Convert2d(new Plane(Point3d.Origin, Vector3d.ZAxis)));
                            Point3d pts = polyline.StartPoint;
                            Point3d pte = polyline.EndPoint;
                            if (!direction)
                            {
                                pte = pts;
                                pts = polyline.EndPoint;
                            }
                            XmlNode sNode = coordgeom.AppendChild(xmlDoc.CreateElement("Spiral"));
                            nm = xmlDoc.CreateAttribute("length");
                            // The length follows from L = A²/R for a spiral from infinite radius,
                            // and from L = A²/R − A²/R0 between finite radii, the inverse of the
                            // import formula. Example: A = 100, R = 200 and R0 = 0 give 50; A² =
                            // 20000, R = 200 and R0 = 400 give 100 − 50 = 50.
                            nm.Value = cspi.R0 == 0 ? (cspi.A * cspi.A / cspi.R).ToString() : (cspi.A * cspi.A / cspi.R - cspi.A * cspi.A / cspi.R0).ToString(); ;
                            sNode.Attributes.Append(nm);
                            nm = xmlDoc.CreateAttribute("rot");
                            // A positive A is written as "cw" and a negative one as "ccw", and
                            // both are flipped for reversed elements. An R0 of 0 becomes "INF".
                            // Going forward, radiusStart gets R0 and radiusEnd gets R; the two
                            // swap for reversed elements.
                            string s1 = cspi.A > 0 ? "cw" : "ccw";
                            if (!direction) s1 = s1 == "ccw" ? "cw" : "ccw";
                            nm.Value = s1;
                            sNode.Attributes.Append(nm);

                            string r0 = cspi.R0 == 0 ? "INF" : cspi.R0.ToString();
                            string r = cspi.R.ToString();
                            if (!direction)
                            {
                                r0 = cspi.R.ToString();
                                r = cspi.R0 == 0 ? "INF" : cspi.R0.ToString();
                            }

                            nm = xmlDoc.CreateAttribute("radiusStart");
                            nm.Value = r0;
                            sNode.Attributes.Append(nm);
                            nm = xmlDoc.CreateAttribute("radiusEnd");
                            nm.Value = r;
                            sNode.Attributes.Append(nm);
                            nm = xmlDoc.CreateAttribute("spiType");
                            nm.Value = "clothoid";
                            sNode.Attributes.Append(nm);
                            
                            XmlNode sstart = sNode.AppendChild(xmlDoc.CreateElement("Start"));
                            sstart.InnerText = pts.ToStr();

                            // The PI is the point CsUtil.inters2d returns for the line from Ppk
                            // along Tang and the line from Kpk toward Center rotated a quarter
                            // turn about Kpk; .Value requires an intersection to exist. Between
                            // finite radii, Tang is first turned by the reference clothoid's tau
                            // angle: positive for negative A, negative otherwise. That sign is
                            // opposite to the one the import applies for the same sign of A.
                            Point2d pPk = cspi.Ppk;
                            Point3d pIpk = CsUtil.inters2d(pPk, pPk.Add(cspi.Tang), cspi.Kpk, cspi.Center.RotateBy(Math.PI / 2, cspi.Kpk), false).Value;
                            if (cspi.R0 != 0)
                            {
                                double angLoc = CsUtil.angle(pts, pIpk);
                                var refClothoid = new Clothoid(cspi.A, 0, cspi.R0, Point2d.Origin, Vector2d.XAxis);

                                double dx = refClothoid.X;
                                double dy = refClothoid.Y;
                                double tauAngle = refClothoid.Tauangle;

                                if (cspi.A < 0)
                                {
                                    Point2d locStart = cspi.Ppk;
                                    pIpk =
                                        CsUtil.inters2d(locStart, cspi.Ppk.Add(cspi.Tang.RotateBy(tauAngle)),
                                            cspi.Kpk, cspi.Center.RotateBy(Math.PI / 2, cspi.Kpk), false)
                                            .Value;
                                }

                                else
                                {
                                    pIpk =
                                        CsUtil.inters2d(cspi.Ppk, cspi.Ppk.Add(cspi.Tang.RotateBy(-1 * tauAngle)),
                                            cspi.Kpk, cspi.Center.RotateBy(Math.PI / 2, cspi.Kpk), false)
                                            .Value;
                                }
                            }
                            XmlNode pi = sNode.AppendChild(xmlDoc.CreateElement("PI"));
                            pi.InnerText = pIpk.ToStr();
                            XmlNode spend = sNode.AppendChild(xmlDoc.CreateElement("End"));
                            spend.InnerText = pte.ToStr();
                            continue;
                    }
                }

                tr.Commit();

            }



            return alignment;
        }

        /// <summary>
        /// Appends a ProfSurf with PntList2D to the alignment node's Profile element. Profile is
        /// created only when parent has no child of that name, so several profile items share one
        /// element. The numbers come from the "ELRILOR_Profiles" record tclKey, read as pairs of
        /// start and end points.
        /// </summary>
        private static void ExportTerrainlineToLandXml(string tclKey, string tclName, XmlNode parent, XmlDocument xmlDoc)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            XmlNode prof = parent.SelectSingleNode("Profile");
            XmlNode profile = prof == null ? parent.AppendChild(xmlDoc.CreateElement("Profile")) : prof;

            XmlNode profSurf = profile.AppendChild(xmlDoc.CreateElement("ProfSurf"));
            XmlAttribute nameOfProf = xmlDoc.CreateAttribute("name");
            nameOfProf.Value = tclName;

            profSurf.Attributes.Append(nameOfProf);
            XmlNode pnt2d = profSurf.AppendChild(xmlDoc.CreateElement("PntList2D"));
            TypedValue[] rb = NOD.getXRecord("ELRILOR_Profiles", tclKey).AsArray();

            string partOfLine = "";

            List<double[]> parts = new List<double[]>();

            // The loop consumes two values per step, its own ctr++ plus the one in the body, and
            // writes X and Y of both points. A point shared by consecutive segments therefore
            // appears twice: segments (0,100)-(10,101) and (10,101)-(20,102) give "0 100 10 101 10
            // 101 20 102". An odd value count makes the read of the partner point throw.
            for (int ctr = 0; ctr < rb.Count(); ctr++)
            {
                TypedValue val = rb[ctr];
                double[] pts = { ((Point3d)val.Value).X, ((Point3d)val.Value).Y, ((Point3d)rb[ctr + 1].Value).X, ((Point3d)rb[ctr + 1].Value).Y };
                parts.Add(pts);
                ctr++;
            }
            foreach (double[] pt in parts)
            {
                if (partOfLine != "") partOfLine += " ";
                partOfLine = partOfLine + pt[0].ToString() + " " + pt[1].ToString() + " " + pt[2].ToString() + " " + pt[3].ToString();
            }
            pnt2d.InnerText = partOfLine;
        }

        /// <summary>
        /// Rebuilds a ProfAlign from the "ELRILOR_ProfileAlignments" record vclKey, whose points
        /// carry station, elevation and, in Z, the value stored by the import. For each vertex
        /// after the first, the curve length is |(outgoing grade − incoming grade) × Z|. A vertex
        /// with length 0 becomes a PVI and any other becomes a ParaCurve with that length. At least
        /// two points are required, since the first grade is computed up front.
        /// </summary>
        private static void ExportProfileAlignmentToLandXml(string vclKey, string vclName, XmlNode parent, XmlDocument xmlDoc)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            XmlNode prof = parent.SelectSingleNode("Profile");
            XmlNode profile = prof == null ? parent.AppendChild(xmlDoc.CreateElement("Profile")) : prof;

            XmlNode profAlign = profile.AppendChild(xmlDoc.CreateElement("ProfAlign"));
            XmlAttribute nameOfProf = xmlDoc.CreateAttribute("name");
            nameOfProf.Value = vclName;

            profAlign.Attributes.Append(nameOfProf);
            TypedValue[] rb = NOD.getXRecord("ELRILOR_ProfileAlignments", vclKey).AsArray();
            List<double[]> parts = new List<double[]>();
            // The first vertex always gets length 0 and is written as a PVI.
            parts.Add(new[] { ((Point3d)rb[0].Value).X, ((Point3d)rb[0].Value).Y, 0 });
            double x1 = ((Point3d)rb[0].Value).X;
            double y1 = ((Point3d)rb[0].Value).Y;
            double kA1 = 0;
            double ds1 = 0;
            double x2 = ((Point3d)rb[1].Value).X;
            double y2 = ((Point3d)rb[1].Value).Y;
            kA1 = (y2 - y1) / (x2 - x1);
            int i = 1;
            foreach (TypedValue val in rb.Skip(1).ToList())
            {
                double radius = 0;
                x2 = ((Point3d)val.Value).X;
                y2 = ((Point3d)val.Value).Y;
                // ds1 is the grade to the next vertex. At the last vertex it keeps the previous
                // value, so the grade change there is zero and the last vertex also comes out as a
                // PVI.
                if (val != rb.Last()) ds1 = (((Point3d)rb[i + 1].Value).Y - y2) / (((Point3d)rb[i + 1].Value).X - x2);
                if (((Point3d)val.Value).Z != 0)
                {
                    // Example: grades 0.02 in and −0.02 out with Z = 2500 give |−0.04 × 2500| =
                    // 100, the length the import started from.
                    radius = Math.Abs((ds1 - kA1) * ((Point3d)val.Value).Z);
                }
                parts.Add(new[] { ((Point3d)val.Value).X, ((Point3d)val.Value).Y, radius });
                i++;
                kA1 = ds1;
                x1 = x2;
                y1 = y2;
            }
            foreach (double[] pt in parts)
            {
                if (pt[2] == 0)
                {
                    XmlNode pvi = profAlign.AppendChild(xmlDoc.CreateElement("PVI"));
                    pvi.InnerText = pt[0].ToString() + " " + pt[1].ToString();
                }
                else
                {
                    XmlNode paraCurve = profAlign.AppendChild(xmlDoc.CreateElement("ParaCurve"));
                    paraCurve.InnerText = pt[0].ToString() + " " + pt[1].ToString();
                    nameOfProf = xmlDoc.CreateAttribute("length");
                    nameOfProf.Value = pt[2].ToString();

                    paraCurve.Attributes.Append(nameOfProf);
                }
            }
        }

        /// <summary>
        /// Turns the superelevation record back into LandXML Superelevation elements. It first
        /// merges the left and right rows into rows [station, left slope, right slope]. It then
        /// walks them, opening a Superelevation element when either slope departs from the normal
        /// one, writing runout, runoff and full-super stations as the slopes change, and closing
        /// the element when a transition completes.
        /// </summary>
        private static void ExportSuperelevationToLandXml(string supKey, string supName, XmlNode parent, XmlDocument xmlDoc)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // The import writes every left row before any right row, so by the time right rows
            // arrive, the pattern already holds all left stations to merge them into.
            TypedValue[] rb = NOD.getXRecord("CECS_SuperelevationPattern", supKey).AsArray();
            List<double[]> pattern = new List<double[]>();
            bool reverseSign = false;
            int i = 0;

            foreach (TypedValue val in rb)
            {
                double sta = ((Point3d)val.Value).X;

                // A row whose station lies within 0.001 of the record's preceding row is skipped,
                // so repeated stations yield one row.
                if (pattern.Count > 0 && Math.Abs(sta - ((Point3d)rb[i - 1].Value).X) < 0.001)
                {
                    i++;
                    continue;
                }

                double slope = ((Point3d)val.Value).Y;
                double side = ((Point3d)val.Value).Z;
                // A right-side row (Z = 1) is merged into the row at the same station, filling its
                // third slot. If its station falls between two rows, a new row is inserted with
                // the left slope averaged from its neighbours. Example: left rows at 100 (2.5) and
                // 200 (6) and a right row at 150 with slope 4 insert [150, 4.25, 4].
                if (side == 1)
                {
                    if (!reverseSign) reverseSign = true;
                    int addIndex = pattern.FindIndex(x => x[0] >= sta);
                    double prevSlope;
                    if (addIndex != -1)
                    {
                        if (Math.Abs(pattern[addIndex][0] - sta) < 0.001)
                        {
                            prevSlope = pattern[addIndex][1];
                            pattern[addIndex] = new double[] { sta, prevSlope, slope };
                        }
                        else
                        {
                            prevSlope = (pattern[addIndex - 1][1] + pattern[addIndex][1]) / 2;
                            pattern.Insert(addIndex, new double[] { sta, prevSlope, slope });
                        }
                    }
                    else
                    {
                        addIndex = pattern.Count;
                        prevSlope = pattern.Last()[1];
                    }
                }
                else
                {
                    // Left rows, with any Z other than 1, are appended as [station, slope, 0]; the
                    // third slot waits for the matching right row.
                    pattern.Add(new double[] { sta, slope, 0 });
                }
                i++;
            }

            // The normal slope is the right-side slope of the first row, at the alignment start: the
            // import seeds it with the value entered there (unless full superelevation begins at the
            // start) and never negates right-side slopes.
            double normSlope = pattern[0][2];
            double sta_ = pattern[0][0];
            double slope_ = pattern[0][1];
            double slopePair = pattern[0][2];
            bool inSuper = false;
            XmlNode superNode = null;

            // When the first row already differs from normal on either side, the element is opened
            // at once. It gets FullSuperSta at the first station and FullSuperelev from that row's
            // right slope.
            if (slope_ != normSlope || slopePair != normSlope)
            {
                superNode = parent.AppendChild(xmlDoc.CreateElement("Superelevation"));
                XmlNode FullSuperStaRT = superNode.AppendChild(xmlDoc.CreateElement("FullSuperSta"));
                FullSuperStaRT.InnerText = sta_.ToString();
                XmlNode FullSuperslopeRT = superNode.AppendChild(xmlDoc.CreateElement("FullSuperelev"));
                FullSuperslopeRT.InnerText = slopePair.ToString();
                inSuper = true;
            }
            i = 0;
            // sta_, slope_ and slopePair track the previous row of the current element. Outside an
            // element only sta_ follows along, so an element's first transition starts at the last
            // normal row.
            while (i < pattern.Count)
            {
                double[] pt = pattern[i];
                double sta = pt[0];
                double slope = pt[1];
                double slopeP = pt[2];
                if (slope != normSlope || slopeP != normSlope || inSuper)
                {
                    if (!inSuper)
                    {
                        superNode = parent.AppendChild(xmlDoc.CreateElement("Superelevation"));
                        inSuper = true;
                    }

                    // Inside an element, a row whose right slope equals the previous one just
                    // moves the previous-row state forward and writes nothing.
                    if (inSuper && slopeP == slopePair)
                    {
                        sta_ = sta;
                        slope_ = slope;
                        slopePair = slopeP;
                        i++;
                        continue;
                    }
                    else
                    {
                        // A zero slope on either side writes BeginRunoutSta at the previous
                        // station and BeginRunoffSta here when the element is empty, or RunoffSta
                        // and StartofRunoutSta when it is filled. In both cases the element stays
                        // open.
                        if (slope == 0 || slopeP == 0)
                        {
                            if (!superNode.HasChildNodes)
                            {
                                XmlNode El1 = superNode.AppendChild(xmlDoc.CreateElement("BeginRunoutSta"));
                                El1.InnerText = sta_.ToString();
                                El1 = superNode.AppendChild(xmlDoc.CreateElement("BeginRunoffSta"));
                                El1.InnerText = sta.ToString();
                            }
                            else
                            {
                                XmlNode El1 = superNode.AppendChild(xmlDoc.CreateElement("RunoffSta"));
                                El1.InnerText = sta_.ToString();
                                El1 = superNode.AppendChild(xmlDoc.CreateElement("StartofRunoutSta"));
                                El1.InnerText = sta.ToString();
                            }
                        }
                        else if (slopeP * slopePair < 0)
                        {
                            // This branch handles a change of sign of the right slope. An empty
                            // element gets BeginRunoutSta, a BeginRunoffSta placed where the slope
                            // passes through zero by linear interpolation, and full superelevation
                            // at this row. A filled element gets RunoffSta and StartofRunoutSta
                            // and is closed.
                            if (!superNode.HasChildNodes)
                            {
                                XmlNode El2 = superNode.AppendChild(xmlDoc.CreateElement("BeginRunoutSta"));
                                El2.InnerText = sta_.ToString();
                                El2 = superNode.AppendChild(xmlDoc.CreateElement("BeginRunoffSta"));
                                // Example: a previous station of 100 with right slope −2.5 and
                                // this station of 150 with 6 give ss = 100 + |−2.5/8.5| × 50 ≈
                                // 114.71, where the linearly varying slope reaches 0.
                                double ss = sta_ + Math.Abs(slopePair / (slopeP - slopePair)) * (sta - sta_);
                                El2.InnerText = (ss).ToString();
                                El2 = superNode.AppendChild(xmlDoc.CreateElement("FullSuperSta"));
                                El2.InnerText = sta.ToString();
                                XmlNode El4 = superNode.AppendChild(xmlDoc.CreateElement("FullSuperelev"));
                                El4.InnerText = slopeP.ToString();
                            }
                            else
                            {
                                XmlNode El2 = superNode.AppendChild(xmlDoc.CreateElement("RunoffSta"));
                                El2.InnerText = sta_.ToString();
                                El2 = superNode.AppendChild(xmlDoc.CreateElement("StartofRunoutSta"));
                                El2.InnerText = sta.ToString();
                                inSuper = false;

                            }
                        }
                        else if (slopeP * slopePair > 0)
                        {
                            // This branch handles rows where the right slope keeps its sign. An
                            // empty element starts with BeginRunoffSta at the previous station and
                            // full superelevation here. A filled one gets RunoffSta and
                            // StartofRunoutSta and is closed.
                            if (!superNode.HasChildNodes)
                            {
                                XmlNode El2 = superNode.AppendChild(xmlDoc.CreateElement("BeginRunoffSta"));

                                El2.InnerText = sta_.ToString();
                                El2 = superNode.AppendChild(xmlDoc.CreateElement("FullSuperSta"));
                                El2.InnerText = sta.ToString();
                                XmlNode El4 = superNode.AppendChild(xmlDoc.CreateElement("FullSuperelev"));
                                El4.InnerText = slopeP.ToString();

                            }
                            else
                            {
                                XmlNode El2 = superNode.AppendChild(xmlDoc.CreateElement("RunoffSta"));

                                El2.InnerText = sta_.ToString();
                                El2 = superNode.AppendChild(xmlDoc.CreateElement("StartofRunoutSta"));
                                El2.InnerText = sta.ToString();
                                inSuper = false;
                            }
                        }
                        else
                        {
                            // This branch is reached only when the previous right slope was 0 and
                            // neither current slope is. The child count decides the next part:
                            // fewer than 4 children add FullSuperSta and FullSuperelev, fewer than
                            // 6 add RunoffSta and StartofRunoutSta, and otherwise EndofRunoutSta
                            // closes the element.
                            if (superNode.ChildNodes.Count < 4)
                            {
                                XmlNode El2 = superNode.AppendChild(xmlDoc.CreateElement("FullSuperSta"));
                                El2.InnerText = sta.ToString();
                                XmlNode El4 = superNode.AppendChild(xmlDoc.CreateElement("FullSuperelev"));
                                El4.InnerText = slopeP.ToString();
                            }
                            else if (superNode.ChildNodes.Count < 6)
                            {
                                XmlNode El2 = superNode.AppendChild(xmlDoc.CreateElement("RunoffSta"));
                                El2.InnerText = sta_.ToString();
                                El2 = superNode.AppendChild(xmlDoc.CreateElement("StartofRunoutSta"));
                                El2.InnerText = sta.ToString();
                            }
                            else
                            {
                                XmlNode El2 = superNode.AppendChild(xmlDoc.CreateElement("EndofRunoutSta"));
                                El2.InnerText = sta.ToString();
                                inSuper = false;
                            }

                        }
                    }

                    sta_ = sta;
                    slope_ = slope;
                    slopePair = slopeP;
                }
                else sta_ = sta;
                i++;
            }
            // An element still open at the end without a RunoffSta gets one at the last station
            // seen.
            if (inSuper && superNode["RunoffSta"] == null) superNode.AppendChild(xmlDoc.CreateElement("RunoffSta")).InnerText = sta_.ToString();
        }

        /// <summary>
        /// Lets the user pick a drawing and removes proxy entities from its model space, saving a
        /// "_mod" copy if any were found. It then attaches the drawing as an xref at the origin of
        /// the current space, binds it, and explodes the resulting block reference so its contents
        /// become ordinary entities in the current space.
        /// </summary>
        public static void BindCecsDesignDrawing(string fileName)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            PromptOpenFileOptions psfo = new PromptOpenFileOptions("Select drawing to bind in CECS project");
            psfo.Filter = "AutoCAD drawing file (*.dwg)|*.dwg";
            PromptFileNameResult pfnr = doc.Editor.GetFileNameForOpen(psfo);
            if (pfnr.Status != PromptStatus.OK) return;
            fileName = pfnr.StringResult;

            // The side database is built without a default drawing and is disposed by its using
            // block. A file it cannot read ends the command with a message.
            Database xDb = new Database(false, true);

            using (xDb)
            {
                try
                {
                    xDb.ReadDwgFile(fileName, FileShare.Read, false, "");
                }
                catch (System.Exception ex)
                {
                    doc.Editor.WriteMessage($"\nUnable to read drawing file.");
                    return;
                }
                Transaction xTrans = xDb.TransactionManager.StartTransaction();
                using (xTrans)
                {
                    var bt = (BlockTable)xTrans.GetObject(xDb.BlockTableId, OpenMode.ForWrite);
                    var btr = (BlockTableRecord)xTrans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                    bool changesOnDrawingWasMade = false;
                    // Proxy entities are reopened for write with forceOpenOnLockedLayer true, so
                    // those on locked layers are erased as well.
                    foreach (ObjectId entId in btr)
                    {
                        Entity ent = (Entity)xTrans.GetObject(entId, OpenMode.ForRead);
                        if (ent.GetType() == typeof(ProxyEntity))
                        {
                            Entity erent = (Entity)ent.ObjectId.GetObject( OpenMode.ForWrite, false, true);
                            erent.Erase(true);
                            changesOnDrawingWasMade = true;
                        }
                    }

                    // The modified copy is saved under the picked name with "_mod" appended after
                    // the extension, and that copy is what gets attached. For example, "road.dwg"
                    // is saved as "road.dwg_mod", and its xref name becomes "road" because
                    // GetFileNameWithoutExtension drops ".dwg_mod".
                    if (changesOnDrawingWasMade)
                    {
                        fileName = fileName + "_mod";
                        xDb.SaveAs(fileName, DwgVersion.Current);
                    }
                }
            }
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // AttachXref names the block after the file name without its extension. A null id
                // means nothing was attached, and no reference is inserted.
                ObjectId xRefId = doc.Database.AttachXref(fileName, System.IO.Path.GetFileNameWithoutExtension(fileName));                
                if (!xRefId.IsNull)
                {
                    // Create an insert it into the current drawing
                    Point3d ins_pt = new Point3d(0, 0, 0);

                    using (BlockReference bref = new BlockReference(ins_pt, xRefId))
                    {
                        BlockTableRecord btr = tr.GetObject(doc.Database.CurrentSpaceId,
                            OpenMode.ForWrite) as BlockTableRecord;

                        btr.AppendEntity(bref);
                        tr.AddNewlyCreatedDBObject(bref, true);
                    }

                }
                var btr2 = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                BlockTable bt2 = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                ObjectIdCollection xrefIds = new ObjectIdCollection();
                List<string> XrefNames = new List<string>();
                XrefNames.Add(System.IO.Path.GetFileNameWithoutExtension(fileName));
                // The host drawing's xref graph is searched for the node whose database file name
                // equals the attached path. Only a resolved node is collected, and setting i to
                // NumNodes ends the loop after the first match. BindXrefs with insertBind true
                // binds in insert mode.
                using (XrefGraph xg = doc.Database.GetHostDwgXrefGraph(false))
                {
                    for (int i = 0, n = xg.NumNodes; i < n; i++)
                    {
                        XrefGraphNode xGrNode = xg.GetXrefNode(i);
                        string xPath = xGrNode.Database.Filename;
                        if (xGrNode.Database.Filename.Equals(fileName))
                        {
                            if (xGrNode.XrefStatus == XrefStatus.Resolved)
                            {
                                xrefIds.Add(xGrNode.BlockTableRecordId);
                            }
                            i = xg.NumNodes;
                        }
                    }
                }
                if (xrefIds.Count!=0)
                    doc.Database.BindXrefs(xrefIds, true);
                

                foreach (string s in XrefNames)
                {                   
                    var bTrecord = (BlockTableRecord)tr.GetObject(bt2[s],OpenMode.ForRead);
                    SelectionFilter filter = new SelectionFilter (new Autodesk.AutoCAD.DatabaseServices.TypedValue[]{
                        new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)DxfCode.Start, "INSERT"),
                        new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)DxfCode.BlockName, s)});
                    // References to the bound block are found through the editor's SelectAll with
                    // a filter on INSERT and the block name. A name with no match is skipped, and
                    // only the first match is exploded.
                    SelectionSet per = doc.Editor.SelectAll(filter).Value;
                    if (per == null || per.Count == 0) continue;
                    BlockReference bref = (BlockReference)tr.GetObject(per[0].ObjectId, OpenMode.ForWrite);
                    DBObjectCollection explodedCol = new DBObjectCollection();
                    bref.Explode(explodedCol);
                    ObjectIdCollection exIdCol = new ObjectIdCollection();
                    foreach (DBObject d in explodedCol)
                    {
                        exIdCol.Add(d.ObjectId);
                    }

                    // Exploded objects are new and not yet in the database. Each registered
                    // application named in their xdata is added to the RegApp table through
                    // AddRegAppTableRecord before the entity is appended. The reference itself is
                    // erased afterwards, leaving the loose entities in its place.
                    btr2.UpgradeOpen();
                    foreach (DBObject ex in explodedCol)
                    {
                        Entity enti = ex as Entity;
                        ResultBuffer xdata = enti.XData;
                        if (xdata != null)
                        {
                            IEnumerable<string> ss = xdata.AsArray().ToList().Where(x => x.TypeCode == (int)DxfCode.ExtendedDataRegAppName).Select(y => y.Value.ToString());
                            foreach (string s1 in ss)
                            {
                                RalveTro.PlanCommand.AddRegAppTableRecord(s1);
                            }
                        }
                        btr2.AppendEntity(enti);
                        tr.AddNewlyCreatedDBObject(ex, true);
                    }                   
                  bref.Erase(true);
                }
                tr.Commit();
            }

        }

        /// <summary>
        /// paveUPDATE forwards to the onUpdatePavement method of a new MyPlugin, passing an empty
        /// string.
        /// </summary>
        [CommandMethod("paveUPDATE")]
        public static void onUpdatePavement()
        {
            LorraLix.MyPlugin mp = new MyPlugin();
            mp.onUpdatePavement("");
        }
        
        /// <summary>
        /// Lisp function that asks for one entity and explodes it into an in-memory collection. The
        /// pieces are never appended to a block record, so the drawing is left unchanged.
        /// </summary>
        [LispFunction("inquireentity")]
        public void InquireEntity(ResultBuffer args)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            PromptEntityOptions peo = new PromptEntityOptions("\nPick entity");
            PromptEntityResult per = doc.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;
            ObjectId entId = per.ObjectId;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {

                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId,
                    OpenMode.ForRead);
                DBObject hatchPl = tr.GetObject(entId, OpenMode.ForRead);
                DBObjectCollection exploded = new DBObjectCollection();
                ((Entity)hatchPl).Explode(exploded);

                tr.Commit();

            }
        }
        /// <summary>
        /// Lisp function that shows the Splash form modally and, once it closes, prints a fixed
        /// credit text on the command line.
        /// </summary>
        [LispFunction("cecs3author")]
        public void CECSAuthor(ResultBuffer args)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Splash f = new Splash();
            f.ShowDialog();
            doc.Editor.WriteMessage("\nJane Doe\nExample Works Ltd.\n2020.");
        }

        /// <summary>
        /// Command entry point that calls the string overload with an empty string.
        /// </summary>
        [CommandMethod("DYNAMICPROFILE")]
        public static void DynamicProfileAlignment()
        {
            DynamicProfileAlignment("");
        }

        /// <summary>
        /// Edits a profile alignment through its tangent polygon. The picked LINE or LWPOLYLINE
        /// must belong to a group, which is what CSProfile.ProfAlignPolygon receives. The licence
        /// check comes before any prompt.
        /// </summary>
        public static void DynamicProfileAlignment(string niveleta = "")
        {
            if (!LicenseManager.Instance.TestValid()) return;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = doc.Database;
            PromptEntityOptions peo = new PromptEntityOptions("\nSelect profile alignment:");
            peo.SetRejectMessage("Selected entity MUST be LINE or LWPOLYLINE! Try again!");
            // AddAllowedClass with exactMatch true accepts these two classes only, not subclasses.
            // Any other pick shows the reject message and prompts again.
            peo.AddAllowedClass(typeof(Line), true);
            peo.AddAllowedClass(typeof(Polyline), true);

            PromptEntityResult per = doc.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;
            ObjectId entId = per.ObjectId;
            // An entity that belongs to no group ends the command without a message.
            Group group = RalveTro.PlanCommand.GetGroupForObjectId(entId);
            if (group == null) return;
            // AppExtension.db_ObjectModified is detached while ProfAlignPolygon runs, so the
            // changes it makes do not reach that handler, and is attached again afterwards. The
            // document lock covers the same span.
            DocumentLock docLock = doc.LockDocument();
            doc.Database.ObjectModified -= AppExtension.db_ObjectModified;
            CSProfile.ProfAlignPolygon(group, true);
            doc.Database.ObjectModified += AppExtension.db_ObjectModified;
            docLock.Dispose();
            ed.WriteMessage("\nUse tangent polygon's vertices to modify profile alignment geometry!");
        }

    }
}
#pragma warning restore CS0168 // Unesena varijabla
