/*
 * Lets a user pick an entity, choose one of its pavement-model groups from a list, then select
 * section-view polylines and reshape the section lines inside each view to match that group's Face
 * geometry at the view's station. onPavementUpdateXSections reads the group's description and
 * xdata and collects its entities. For each selected view it finds LINE entities whose
 * section-data handle points into that list, and LineProfile cuts the matching Face along a 2D
 * segment to get new endpoints. The _name field carries the list choice from the double-click
 * handler to the group lookup after the modal dialog returns. The remaining handlers open manager
 * dialogs modelessly, and Terminate calls the license manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using BellaVan;
using LorraLix;

namespace LorraLix
{
    public partial class MyPlugin : IExtensionApplication
    {
        public Pane _pane = new Pane();
        /// <summary>
        /// Only the list's double-click handler assigns this, and the value persists between runs
        /// of the command.
        /// </summary>
        public string _name = "";
        public int _X = -1000;


        /// <summary>
        /// Runs in this order: pick an entity, choose a group, pick views, then rewrite lines
        /// inside one transaction; every early return happens before any database change.
        /// </summary>
        private void onPavementUpdateXSections(object sender, EventArgs e)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var per = new PromptEntityOptions("\nSelect pavement-model entity");
            var res = doc.Editor.GetEntity(per);
            if (res.Status != PromptStatus.OK) return;
            var entId = res.ObjectId;
            // Groups that contain the picked entity; their descriptions carry the model name.
            var acGroups = entId.GetGroupsForObjectId();

            // Splits each description into fields on ';', e.g. "CS__PavementModel;K=Road1" becomes
            // ["CS__PavementModel", "K=Road1"].
            var fl = acGroups.ToList().Select(x => x.Description.Split(new char[] { ';' })).ToList();

            var dlg = new ListaDlg();
            dlg.ControlBox = false;

            dlg.listBox1.Items.Clear();
            foreach (var item in fl)
            {
                // Only descriptions whose first field is exactly the marker are listed; the second
                // field must contain '=', because the text after the first '=' is shown, so the
                // example above lists "Road1".
                if (item?[0] == "CS__PavementModel")
                {
                    dlg.listBox1.Items.Add(item[1].Split(new char[] { '=' })[1]);
                }
            }
            // With no matching group the command ends without showing the dialog; otherwise the
            // first name is preselected.
            if (dlg.listBox1.Items.Count != 0) dlg.listBox1.SelectedIndex = 0;
            else
                return;
            // ControlBox is off, so this handler is the dialog's own way to record a choice and
            // close.
            dlg.listBox1.DoubleClick += (s, ea) => {
                _name = dlg.listBox1.SelectedItem.ToString();
                dlg.Close();
            };
            // The dialog result is not checked; the lookup below uses whatever _name holds when
            // the dialog returns.
            var res1 = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dlg);

            doc.Editor.WriteMessage("\nUpdating cross section pavement data!");

            

            // Finds the pavement-model group again by the chosen name, comparing the value after
            // '=' in the second description field.
            var group = acGroups.ToList().Find(x => x.Description.Split(new char[] { ';' })[0] == "CS__PavementModel" && x.Description.Split(new char[] { ';' })[1].Split(new char[] { '=' })[1] == _name);
            // Requires that a group matched _name and that its CECS_ModelSurface xdata has at
            // least five entries; entries 1 to 4 are read as text.
            var xd = group.GetXDataForApplication("CECS_ModelSurface").AsArray();
            var surfName = xd[1].Value.ToString();
            var profName = xd[2].Value.ToString();
            var profFile = xd[3].Value.ToString();
            var hcl = xd[4].Value.ToString();


            // Surface data found by name; it is passed to every station-offset lookup below.
            var surfd = RalveTro.PlanCommand.GetHclFromXrecord(surfName);
            var vcl = BellaVan.BellaVan.GetVclFromProfileName(profName);

            // PICKSTYLE 0 turns off group selection so a pick selects only the polyline; the saved
            // value is restored on both the cancel path and the success path.
            var pickstyle = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("PICKSTYLE");
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("PICKSTYLE", 0);
            // Only lightweight polylines that carry CECS_SectionView xdata can be selected.
            var filter = new SelectionFilter(new[] {
                            new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)DxfCode.Operator, "<AND"),
                            new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                            new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)DxfCode.ExtendedDataRegAppName, "CECS_SectionView"),
                            new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)DxfCode.Operator, "AND>")
            });
            var pso = new PromptSelectionOptions()
            {
                MessageForAdding = "\nSelect cross sections to update"
            };
            var res2 = doc.Editor.GetSelection(pso, filter);
            if (res2.Status != PromptStatus.OK)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("PICKSTYLE", pickstyle);
                return;
            }
            var ss = res2.Value;

            var objIds = ss.GetObjectIds();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("PICKSTYLE", pickstyle);
            // Locks the document for the edits below; it is released after the progress meter
            // stops.
            var objectLock = doc.LockDocument();
            // Group members in a fixed order; each section line is matched to an index in this
            // list.
            var entityL = RalveTro.CSAlignment.GetGroupEntities(group).ToList();
            // Shared by reference across every FindPtByStationOffset call in the loop.
            Vector3d direction = default(Vector3d);

            using (ProgressMeter pm = new ProgressMeter())
            {
                pm.Start("Updating cross sections pavement geometry...");
                pm.SetLimit(objIds.Length);

                // One transaction covers all views, so changes are committed together only after
                // the last view is processed.
                using (Transaction t = doc.Database.TransactionManager.StartTransaction())
                {

                    foreach (ObjectId objId in objIds)
                    {
                        var viewLine= (Entity)t.GetObject(objId, OpenMode.ForWrite);
                        var xv = viewLine.GetXDataForApplication("CECS_SectionView");
                        if (xv == null)
                        {                           
                            continue;
                        }
                        // The view's bounding box sets the search window, and its minimum corner
                        // serves as the view origin.
                        var max = viewLine.GeometricExtents.MaxPoint;
                        var min = viewLine.GeometricExtents.MinPoint;

                        // Selects LINE entities with ELRILOR_SectionData xdata that cross the
                        // view's box; if none are found, the view is skipped.
                        var res3 = doc.Editor.SelectCrossingWindow(max, min, new Autodesk.AutoCAD.EditorInput.SelectionFilter(

                        new[] {
                            new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)DxfCode.Start, "LINE"),
                            new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_SectionData") }));
                        if (res3.Status != PromptStatus.OK)
                        {
                            continue;
                        }
                        var eSet3 = res3.Value; var eIds3 = eSet3.GetObjectIds();
                        var linesForUpdate = new List<Tuple<Line, int>>();
                        foreach (ObjectId objId2 in eIds3)
                        {
                            var lineData = (Line)t.GetObject(objId2, OpenMode.ForWrite);
                            var lineXd = lineData.GetXDataForApplication("ELRILOR_SectionData");
                            var xa =lineXd.AsArray();
                            // Xdata entry 1 holds a handle string; lines whose handle is not a
                            // member of the chosen group are ignored.
                            var hand = xa[1].Value.ToString();
                            
                            var index = entityL.FindIndex(x => x.Handle.ToString() == hand);
                            if (index == -1) continue;
                            linesForUpdate.Add(new Tuple<Line, int>(lineData, index));

                        }
                        var xarr = xv.AsArray();
                        // View xdata entries 2 to 8 are parsed as doubles with the current
                        // culture: station, offset range, z range, and the values vs and hs used
                        // in the mapping below.
                        var st = double.Parse(xarr[2].Value.ToString());
                        var offmin = double.Parse(xarr[3].Value.ToString());
                        var offmax = double.Parse(xarr[4].Value.ToString());
                        var zmin = double.Parse(xarr[5].Value.ToString());
                        var zmax = double.Parse(xarr[6].Value.ToString());
                        var vs = double.Parse(xarr[7].Value.ToString());
                        var hs = double.Parse(xarr[8].Value.ToString());

                        var bottomPt = min;

                        foreach (var lineTuple in linesForUpdate)
                            {
                            var l = lineTuple.Item1;
                            var lxd = l.GetXDataForApplication("ELRILOR_SectionData");
                            var surfObj = (Entity)t.GetObject(entityL[lineTuple.Item2].ObjectId, OpenMode.ForRead);


                            // The exact type must be Face, so any other entity type, including a
                            // subclass, leaves its line unchanged.
                            if (surfObj.GetType() != typeof(Autodesk.AutoCAD.DatabaseServices.Face)) continue;

                            var surf = (Face)surfObj;
                            // Builds the cut segment at station st from offset -zmin to offset
                            // zmax; with zmin 10 and zmax 12 the offsets are -10 and 12.
                            var l1 = BellaVan.BellaVan.FindPtByStationOffset(surfd, st, -1 * zmin, ref direction);
                            var l2 = BellaVan.BellaVan.FindPtByStationOffset(surfd, st, zmax, ref direction);

                            var faces = new List<Autodesk.AutoCAD.DatabaseServices.Face> { surf };
                            // Both ends are flattened onto the z = 0 plane, given by the
                            // coefficients (0, 0, 1, 0), before cutting the single face.
                            var lines = LineProfile(faces, l1.Value.Convert2d(new Plane(0, 0, 1, 0)), l2.Value.Convert2d(new Plane(0, 0, 1, 0)));
                            if (lines.Count != 0)
                            {
                                 
                                // Maps a profile row to drawing space: x = distance + origin X, y
                                // = hs * (Z - vs) + origin Y; with distance 3.2, Z 105, vs 100, hs
                                // 10 and origin (50, 20), the point is (53.2, 70). With one face
                                // there is at most one row.
                                l.StartPoint = new Point3d(double.Parse(lines[0][0]) + bottomPt.X, hs * (double.Parse(lines[0][1]) - vs) + bottomPt.Y, 0);
                                l.EndPoint = new Point3d(double.Parse(lines[0][2]) + bottomPt.X, hs * (double.Parse(lines[0][3]) - vs) + bottomPt.Y, 0);
                                
                            }


                        }
                        // Views skipped by either continue above do not advance the meter.
                        pm.MeterProgress();
                    }
                 t.Commit();  }
                pm.Stop();
            }
            objectLock.Dispose();
        }

        /// <summary>
        /// Cuts each face's first three vertices with the segment leftPt-rightPt and returns one
        /// row per face that yields two distinct points: [near distance, Z, far distance, Z, layer,
        /// color index, handle]. Distances are measured in 2D from leftPt, and numbers are stored
        /// as strings.
        /// </summary>
        public List<string[]> LineProfile(List<Face> fl, Point2d leftPt, Point2d rightPt)
            {
            List<string[]> lines = new List<string[]>();
            Plane plane = new Plane(0, 0, 1, 0);
            
            foreach (var face in fl)
            {
                // Both slots start at (0, 0); count tracks how many slots hold a real point.
                double[] left = new double[2];
                double[] right = new double[2];
                int count = 0;


                var p1= face.GetVertexAt(0);
                var p2 = face.GetVertexAt(1);
                var p3 = face.GetVertexAt(2);

                var Layer = face.Layer;
                var Color = face.ColorIndex;

                var Handle = face.Handle;


                // Tests the left end against a face rebuilt from the three vertices; when Pontri
                // returns a point, its distance and Z fill the left slot.
                var InterPt0 = SurfaceCmd.Pontri(new Point3d(leftPt.X, leftPt.Y, 0), new Face(p1, p2, p3, true, true, true, true), true);
                if (InterPt0 != null)
                {
                    left = new double[] { (InterPt0.Value.Point2D()).GetDistanceTo(leftPt), InterPt0.Value.Z };
                    count++;
                }

                var InterPt1 = SurfaceCmd.Pontri(new Point3d(rightPt.X, rightPt.Y, 0), new Face(p1, p2, p3, true, true, true, true), true);
                if (InterPt1 != null)
                {
                    // If the left end gave nothing, the right end's point goes into the left slot,
                    // so left is always filled first.
                    if (count == 0) left = new double[] { (InterPt1.Value.Point2D()).GetDistanceTo(leftPt), InterPt1.Value.Z };
                    else right = new double[] { (InterPt1.Value.Point2D()).GetDistanceTo(leftPt), InterPt1.Value.Z };
                    count++;
                }

                // Edges are tried only while fewer than two points are known; each edge hit is
                // passed through prof with the same edge before it is stored.
                if (count < 2)
                {
                    var InterPt2 = (new Point3d(leftPt.X, leftPt.Y, 0)).inters2d(new Point3d(rightPt.X, rightPt.Y, 0), p1, p2, true);
                        if (InterPt2 != null)
                    {
                        
                            InterPt2 = InterPt2.Value.prof(p1, p2, false);
                            if (count == 0) left = new double[] { (InterPt2.Value.Point2D()).GetDistanceTo(leftPt), InterPt2.Value.Z };
                        else right = new double[] { (InterPt2.Value.Point2D()).GetDistanceTo(leftPt), InterPt2.Value.Z };

                        // A hit counts only if it differs from the other slot by more than 0.0001
                        // in distance or Z. If the segment passes through vertex p2, edges p1-p2
                        // and p2-p3 give the same point, so count stays 1 and edge p1-p3 is tried
                        // next.
                        if (Math.Abs(left[0] - right[0]) > 0.0001 || Math.Abs(left[1] - right[1]) > 0.0001) count++;
                    }
                }



                if (count < 2)
                {
                    var InterPt2 = (new Point3d(leftPt.X, leftPt.Y, 0)).inters2d(new Point3d(rightPt.X, rightPt.Y, 0), p2, p3, true);
                    if (InterPt2 != null)
                    {
                        
                            InterPt2 = InterPt2.Value.prof(p2, p3, false);    
                            if (count == 0) left = new double[] { (InterPt2.Value.Point2D()).GetDistanceTo(leftPt), InterPt2.Value.Z };
                            else right = new double[] { (InterPt2.Value.Point2D()).GetDistanceTo(leftPt), InterPt2.Value.Z };
                       
                        // Same duplicate test as for the first edge.
                        if (Math.Abs(left[0] - right[0]) > 0.0001 || Math.Abs(left[1] - right[1]) > 0.0001) count++;
                    }
                }

                if (count < 2)
                {
                    var InterPt2 = (new Point3d(leftPt.X, leftPt.Y, 0)).inters2d(new Point3d(rightPt.X, rightPt.Y, 0), p1, p3, true);
                    if (InterPt2 != null)
                    {
                           
                            InterPt2 = InterPt2.Value.prof(p1, p3, false);
                            
                                if (count == 0) left = new double[] { (InterPt2.Value.Point2D()).GetDistanceTo(leftPt), InterPt2.Value.Z };
                                else right = new double[] { (InterPt2.Value.Point2D()).GetDistanceTo(leftPt), InterPt2.Value.Z };
                            
                        
                        // After this third edge, a face that still has fewer than two distinct
                        // points yields no row.
                        if (Math.Abs(left[0] - right[0]) > 0.0001 || Math.Abs(left[1] - right[1]) > 0.0001) count++;
                    }
                }


                if (count > 1)
                {
                    // Orders each row so its start is the point nearer leftPt.
                    if (left[0] < right[0]) lines.Add(new string[] {left[0].ToString(),left[1].ToString(),right[0].ToString(), right[1].ToString(), Layer, Color.ToString(), Handle.ToString()});
                    else lines.Add(new string[] { right[0].ToString(), right[1].ToString(), left[0].ToString(), left[1].ToString(), Layer, Color.ToString(), Handle.ToString() });
                }
            }
            return lines;
        }

        /// <summary>
        /// Called when the extension unloads; it hands off to the license manager.
        /// </summary>
        void IExtensionApplication.Terminate()
        {
            LicenseManager.Instance.CheckMeOut();
        }

        private void onELRILORGroupManager(object sender, EventArgs e)
        {
            var dlg = new GroupManager();
            
            // Opens without an owner window; the final argument keeps the dialog's size and
            // position between showings.
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(null, dlg, true);

        }


        private void onELRILORDesignManager(object sender, EventArgs e)
        {
            var dlg = new DictManager();

            // Same modeless pattern as the group manager.
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(null, dlg, true);
                        
        }


    }
}
