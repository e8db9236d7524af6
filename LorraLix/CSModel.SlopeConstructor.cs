/*
 * Runs an interactive AutoCAD command that builds slope faces, tick marks and slope feature lines
 * along a path the user picks on a triangulated surface. The surface comes either from a stored
 * surface chosen in a dialog or from 3DFACE entities the user selects. The command then reads a
 * side and the slope settings, collects path points, and passes them to AddZeroSlopePoints and
 * FindSlopePoints to get one list of points per cross-section. One transaction joins adjacent
 * cross-sections with triangular faces and ticks, groups the ticks, and turns the lines at each
 * depth into tagged 3D polylines.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using BellaVan;
using RalveTro;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LorraLix
{
    public partial class CSModel
    {
        /// <summary>
        /// creates slope lines in 3D space
        /// </summary>
        [CommandMethod("SLOPER")]
        public void InteractiveSlopeConstructor()
        {

            var doc = Application.DocumentManager.MdiActiveDocument;
            //izaberi povrs   
            var fs = new List<SurfaceCmd.facecrlist>();
            var offsetSide = "";
            // The command only goes on when at least one stored surface name exists under this
            // key, even if the user then cancels the dialog and picks faces instead.
            var surfList = BellaVan.NOD.ListaOsovina("ELRILOR_Surfaces");

            if (surfList.Count == 0)
                return;

            var selectDesignItem = new SelectDesignItem("ELRILOR_Surfaces", false) {Text = "Select surface"};
            // Any result other than OK, cancel included, falls through to manual selection of
            // 3DFACE entities rather than ending the command.
            var modRezultat = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, selectDesignItem, true);
            if (modRezultat == DialogResult.OK)
            {
                fs = SurfaceCmd.GetSurfaceFromXRecord(selectDesignItem.strResult);
            }
            else
            {
                doc.Editor.WriteMessage("\nSelect triangles on drawing...");
                // DXF group code 0 filters on entity type, so only 3DFACE objects can be selected.
                var filterlist = new ResultBuffer(new TypedValue(0, "3DFACE"));
                var selectionFilter = new SelectionFilter(filterlist.AsArray());
                filterlist.Dispose();
                var psr = doc.Editor.GetSelection(selectionFilter);
                // A cancelled or empty selection leaves Value null and ends the command before any
                // prompt for orientation.
                if (psr.Value == null) return;
                var ss = psr.Value;
                fs = SurfaceCmd.Facecrlists(doc, ss, true);
            }
            var kwo = new PromptKeywordOptions("\nSlopes orientation")
            {
                Keywords =
                {
                    "Left",
                    "Right"
                }
            };
            kwo.Keywords.Default = "Right";
            var kor = doc.Editor.GetKeywords(kwo);
            if (kor.Status == PromptStatus.OK)
                offsetSide = kor.StringResult;
            else
                return;

            // The three fields are instance state, so values entered under Settings stay in effect
            // for later runs on the same object.
            doc.Editor.WriteMessage("\nSlope configuration:\nHorizontal length={0:F2}  Cut slope = 1:{1:F2}   Fill slope = 1:{2:F2}", _slopeLength, _cutSlope, _fillSlope);
            kwo = new PromptKeywordOptions("\nAccept changes")
            {
                Keywords =
                {
                    "Settings",
                    "Continue"
                }
            };
            kwo.Keywords.Default = "Continue";

            kor = doc.Editor.GetKeywords(kwo);
            if (kor.Status != PromptStatus.OK)
                return;
            var kv = kor.StringResult;
            // Choosing Continue keeps the current fields; choosing Settings asks for all three
            // values in turn, and cancelling any prompt ends the command after the earlier fields
            // have already been overwritten.
            if (kv == "Settings")
            {
                var pdo = new PromptDoubleOptions("\nEnter horizontal length for slope");
                 pdo.DefaultValue = _slopeLength;
                 pdo.UseDefaultValue = true;
                 var pdr = doc.Editor.GetDouble(pdo);
                if (pdr.Status != PromptStatus.OK) return;
                _slopeLength = pdr.Value;
                pdo = new PromptDoubleOptions("\nEnter slope for CUT: 1V:?H");
                pdo.DefaultValue = _cutSlope;
                pdo.UseDefaultValue = true;
                pdr = doc.Editor.GetDouble(pdo);
                if (pdr.Status != PromptStatus.OK) return;
                _cutSlope = pdr.Value;
                pdo = new PromptDoubleOptions("\nEnter slope for FILL: 1V:?H");
                pdo.DefaultValue = _fillSlope;
                pdo.UseDefaultValue = true;
                pdr = doc.Editor.GetDouble(pdo);
                if (pdr.Status != PromptStatus.OK) return;
                _fillSlope = pdr.Value;
            }
                    
            // Each array holds one row of horizontal length and ratio, with fill always negative
            // and cut always positive whatever sign the user typed: for length 5, fill 1.5 and cut
            // 2 this gives {{5, -1.5}} and {{5, 2}}.
            var fillSlope = new double[,] {{_slopeLength, -1.0 *  Math.Abs(_fillSlope)}};
            var cutSlope = new double[,] {{_slopeLength, Math.Abs(_cutSlope)}};






            //interaktivno sa dokumentom
            var del = new List<Point3d>();
            var ppo = new PromptPointOptions("\nStarting point");
            var ppr = doc.Editor.GetPoint(ppo);
            // The starting point is required; from then on, pressing Enter at the Next point
            // prompt is what ends input.
            if (ppr.Status != PromptStatus.OK) return;
            var finishInput = false;
            while (!finishInput)
            {
                // Enter at a prompt with AllowNone returns a non-OK status, which ends collection;
                // only OK points are added to the path, in picking order.
                if (ppr.Status != PromptStatus.OK)
                {
                    finishInput = true;
                }
                else
                {
                    del.Add(ppr.Value);
                }
                if (finishInput)
                {
                    var slopes = new List<List<Point3d>>();
                    // The path is passed by ref, so AddZeroSlopePoints may change the point list
                    // before FindSlopePoints turns it into one point list per cross-section in
                    // slopes.
                    AddZeroSlopePoints(ref del, fs);
                    FindSlopePoints(fs, del, false, true, offsetSide, fillSlope, cutSlope,ref slopes);
                    var trans = doc.Database.TransactionManager.StartOpenCloseTransaction();
                    using (trans)
                    {
                        var cs = (BlockTableRecord) trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                        // Both slope arrays have one row here, so the capacity is 1; the list
                        // grows below to one entry per depth index.
                        var slopeListList = new List<List<Line>>(Math.Max(fillSlope.GetLength(0),cutSlope.GetLength(0) ));
                        var slopeList = new List<Line>();
                        var makePoints = new List<Point3d>();
                        var allSurfacesList = new List<Face>();
                        var ticksList = new ObjectIdCollection();
                        var allTicksList = new ObjectIdCollection();
                        //create surfaces
                        while (slopes.Count >1)
                        {
                            var slopeOne = slopes[0];
                            var slopeTwo = slopes[1];
                            makePoints.Add(slopeOne.Last());

                            // Cross-sections may differ in length; the loop runs to the longer
                            // one. For 3 points against 2, i=0 gives two faces and i=1 gives one
                            // triangle fanned to the shorter list's last point, three faces in
                            // all.
                            var maxi = Math.Max(slopeOne.Count, slopeTwo.Count);
                            for (var i = 0; i+1 < maxi; i++)
                            {
                                if (i+1 < slopeOne.Count && i+1 < slopeTwo.Count)
                                {
                                   //next cross section begin
                                    var p11 = slopeOne[i];
                                    var p12 = slopeOne[i + 1];
                                    var p21 = slopeTwo[i];
                                    var p22 = slopeTwo[i + 1];
                                    // These two triangles split the quad p11, p12, p22, p21 along
                                    // p12 to p21. With three points the fourth vertex repeats the
                                    // third, so the false flags (edge 2 here, edge 4 in the next
                                    // face) both fall on that shared diagonal.
                                    Face f = new Face(p11, p12, p21, true, false, true, true);
                                    cs.AppendEntity(f);
                                    trans.AddNewlyCreatedDBObject(f, true);
                                    ticksList.Add(f.ObjectId);
                                    allSurfacesList.Add(f);
                                    f = new Face(p21, p22, p12, true, true, true, false);
                                    cs.AppendEntity(f);
                                    trans.AddNewlyCreatedDBObject(f, true);
                                    ticksList.Add(f.ObjectId);
                                    allSurfacesList.Add(f);

                                }
                                else if(i+1 < slopeOne.Count)
                                {
                                    // The second cross-section has run out, so its last point is
                                    // the common apex of the remaining triangles.
                                    var p11 = slopeOne[i];
                                    var p12 = slopeOne[i + 1];
                                    var p21 = slopeTwo.Last();
                                    var p22 = p21;
                                    Face f = new Face(p11, p12, p21, true, true, true, true);
                                    cs.AppendEntity(f);
                                    trans.AddNewlyCreatedDBObject(f, true);
                                    ticksList.Add(f.ObjectId);
                                    allSurfacesList.Add(f);

                                }
                                else
                                {
                                    // The first cross-section has run out, so its last point is
                                    // the apex instead.
                                    var p11 = slopeOne.Last();
                                    var p12 = p11;
                                    var p21 = slopeTwo[i];
                                    var p22 = slopeTwo[i + 1];
                                    Face f = new Face(p21, p22, p11, true, true, true, true);
                                    cs.AppendEntity(f);
                                    trans.AddNewlyCreatedDBObject(f, true);
                                    ticksList.Add(f.ObjectId);
                                    allSurfacesList.Add(f);
                                }
                            }
                            //for slope tick lines
                             maxi = Math.Max(slopeOne.Count, slopeTwo.Count);
                            // slopeListList[i] gathers, across every adjacent pair, the line
                            // joining the points at depth i+1, so each entry later becomes one
                            // feature line running along the path.
                            for (var i = 0; i+1 < maxi; i++ )
                            {
                                List<Line> lsl;
                                if (slopeListList.Count > i)
                                    lsl = slopeListList[i];
                                else
                                {
                                    lsl = new List<Line>();
                                    slopeListList.Add(lsl);
                                }
                                    
                                if (i == 0)
                                {
                                    // At i=0 this records the line joining the two cross-sections'
                                    // first points.
                                    slopeList.Add(new Line(slopeOne[0], slopeTwo[0]));
                                }
                                if (i + 1 < slopeOne.Count && i+1 < slopeTwo.Count)
                                {
                                    var p2 = slopeOne[i+1];
                                    var p1 = slopeTwo[i+1];
                                    var d2 = slopeOne[i];
                                    var d1 = slopeTwo[i];
                                    // Tikovi draws ticks between the two depth segments and adds
                                    // their ids to allTicksList; the points are passed by ref, so
                                    // the line below uses their values after the call.
                                    Tikovi(7,doc.Database, cs, ref p2, ref p1, ref d2, ref d1, 1000, 0.2, ref allTicksList);
                                    lsl.Add(new Line(p2, p1));
                                }
                                else if (i + 1 < slopeOne.Count)
                                {
                                    var p2 = slopeOne[i+1];
                                    var p1 = slopeTwo.Last();
                                    var d2 = slopeOne[i];
                                    var d1 = p1;
                                    // Both d1 and p1 hold the shorter list's last point, so the
                                    // argument swap here passes the same point in both slots.
                                    Tikovi(7, doc.Database, cs, ref p2, ref d1, ref d2, ref p1, 1000, 0.2, ref allTicksList);
                                    lsl.Add(new Line(p2, p1));
                                }
                                else
                                {
                                    var p2 = slopeOne.Last();
                                    var p1 = slopeTwo[i+1];
                                    var d2 = p2;
                                    var d1 = slopeTwo[i];
                                    Tikovi(7, doc.Database, cs, ref p2, ref p1, ref d2, ref d1, 1000, 0.2, ref allTicksList);
                                    lsl.Add(new Line(d2, p1));
                                }
                                slopeListList[i] = lsl;
                            }
                            slopes.RemoveAt(0);
                        }
                        // After the loop the remaining cross-section sits at index 0, so slopes
                        // must hold at least one list here.
                        makePoints.Add(slopes[0].Last());

                        //group the tick lines
                        var groupName = "CS__SlopeTicks";
                        var groupDict = (DBDictionary)trans.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                        // Create, add the group
                        var gp = new Group(groupName, /*isAnonymous=*/true);
                        groupDict.SetAt("*", gp);
                        // Only tick entities go in the group; faces and feature lines stay
                        // ungrouped.
                        gp.Append(allTicksList);
                        trans.AddNewlyCreatedDBObject(gp, true);
                        trans.Commit();

                        // The regapp must be registered before XData naming "ELRILOR_FeatureLine" is
                        // attached, otherwise setting XData fails.
                        PlanCommand.AddRegAppTableRecord("ELRILOR_FeatureLine");
                        // make 3d polylines from the slope lines
                        foreach (var sl in slopeListList)
                        {
                            cs = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        
                        // GroupPoly3D turns the loose lines of one depth into 3D polylines, each
                        // tagged below so it can be found later as a slope feature line.
                        var po = SurfaceCmd.GroupPoly3D(sl);
                        // Code 1001 names the registered application and 1000 holds the string
                        // value of the XData.
                        var tv = new[] {new TypedValue(1001, "ELRILOR_FeatureLine"), new TypedValue(1000, "SlopeLine")};
                        foreach (var p in po)
                        {
                            p.XData = new ResultBuffer(tv);
                            cs.AppendEntity(p);
                            trans.AddNewlyCreatedDBObject(p, true);
                        }
                    }
                        
                        trans.Commit();
                    }

                }
                if (!finishInput)
                {
                    // AllowNone is set only for later points, so Enter can end input here but not
                    // at the starting point.
                    ppo = new PromptPointOptions("\nNext point") {AllowNone = true};
                    ppr = doc.Editor.GetPoint(ppo);
                }

            }
        }
    }
}
