/*
 * Moves the vertices of a pavement model's faces so that one of its edgelines follows a picked
 * line, arc or polyline, and recomputes each moved vertex's height. The user picks an entity,
 * chooses the model by name in a list dialog, picks the new edge curve and chooses which edgeline
 * to change; for an inner edgeline they also choose between keeping elevation or grade. The
 * group's xdata gives the names used to load the horizontal alignment, the vertical profile and
 * the superelevation points. Inside one transaction the curve is flattened to Z = 0, each face's
 * chosen vertices are moved to their intersection with it, and matching feature-line vertices get
 * the same point. The curve's height is then restored and the changes are committed; the shared
 * _featureline and _vertices fields are reused as scratch for every feature-line update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Windows;
using System.Windows.Forms;
using BellaVan;
using Autodesk.AutoCAD.Colors;
using System.Windows.Media.Media3D;

namespace LorraLix
{
    public partial class CSModel
    {
        #region Extend edges of triangles to selected line
        /// <summary>
        /// Registers the EXTEDGE command; all prompts, the dialog and the model edit run in this
        /// one method, and any cancelled prompt ends it with nothing changed.
        /// </summary>
        [CommandMethod("EXTEDGE")]
        public void ExtendTriangleEdges()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            PromptEntityOptions peo = new PromptEntityOptions("\nSelect pavement-model entities group");
           
            PromptEntityResult per = doc.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;

            var objTId = per.ObjectId;
            // Groups that contain the picked entity; one entity can belong to several pavement
            // models, which is why the user then chooses one by name.
            Group[] groups = BellaVan.BellaVan.GetGroupsForObjectId(objTId);
            // Each description is split on ';', so a description such as
            // "CS__PavementModel;name=A1" becomes the array {"CS__PavementModel", "name=A1"}.
            var list = groups
            .ToList()
            .Select(x => x.Description.Split(';'));
            
            #region dlg
            ListaDlg dlg = new ListaDlg();
            dlg.ControlBox = false;
            dlg.listBox1.Items.Clear();
            foreach (string[] str in list)
            {
                if (str?[0] == "CS__PavementModel")
                {

                    // Takes the text after '=' in the second field, so the example above lists
                    // "A1".
                    dlg.listBox1.Items.Add((str[1].Split('='))[1]);
                     
                }
            }
            // With no pavement-model group the command ends before showing the dialog; otherwise
            // the first entry is preselected.
            if (dlg.listBox1.Items.Count != 0) dlg.listBox1.SelectedIndex = 0;
            else return;
            string name = "";
             // The name is only set here, by double-clicking an item, which also closes the
             // dialog; ControlBox is turned off above, so the title-bar close button is not
             // offered.
             dlg.listBox1.DoubleClick += (s, ea) =>
            {
                 name = dlg.listBox1.SelectedItem.ToString();
                 dlg.Close();
            };
            
            DialogResult res = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dlg);
            #endregion

            // Finds the group whose second description field has a value equal to the chosen name;
            // the length checks keep descriptions without ';' or '=' from throwing.
            Group group = groups.ToList().Find(x =>
            {
                string[] parts = x.Description.Split(';');
                if (parts.Length < 2) return false;
                string[] kv = parts[1].Split('=');
                return kv.Length > 1 && kv[1] == name;
            });
            if (group == null) return;
            //Define edge to modify
            PromptEntityOptions peo1 = new PromptEntityOptions("\nPick new edge to apply");
            // Only Line, Arc and Polyline (and classes derived from them) can be picked, matching
            // the three cases handled when the curve is flattened and restored below.
            peo1.SetRejectMessage("\nPick LINE, POLYLINE or ARC entity!");
            peo1.AddAllowedClass(typeof(Line), true);
            peo1.AddAllowedClass(typeof(Arc), true);
            peo1.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult per1 = doc.Editor.GetEntity(peo1);
            if (per1.Status != PromptStatus.OK) return;
            var objLId = per1.ObjectId;

            //Choose design element to keep for inner edge

            PromptKeywordOptions pko1 = new PromptKeywordOptions("\nChoose edgeline to modify");
            // Keyword global names are returned as typed here, so perk.Split('.') gives the side
            // ("Left"/"Right", compared in lower case later) and the edgeline kind
            // ("inner"/"outer").
            pko1.Keywords.Add("Left.outer");
            pko1.Keywords.Add("leFt.inner");
            pko1.Keywords.Add("riGht.inner");
            pko1.Keywords.Add("Right.outer");
           
           PromptResult pr = doc.Editor.GetKeywords(pko1);
            if (pr.Status != PromptStatus.OK) return;
            string perk = pr.StringResult;
            bool keepEl = false;
            // The elevation/grade question is asked only for inner edgelines; outer edgelines
            // always take superelevation into account.
            if (perk.Split('.')[1] == "inner")
            {
                 pko1 = new PromptKeywordOptions("\nChoose design element to keep ");
                pko1.Keywords.Add("Elevation");
                pko1.Keywords.Add("Grade");
                pko1.Keywords.Default = "Grade";
                 pr = doc.Editor.GetKeywords(pko1);
                if (pr.Status != PromptStatus.OK) return;
                // When keepEl is true the superelevation slopes are replaced by zeros further
                // down, so moved inner vertices get the profile elevation unchanged.
                keepEl = pr.StringResult == "Elevation";
            }
            doc.Editor.WriteMessage("\nUpdating pavement model!");
            //Read xdata from group
            var xdata = group.GetXDataForApplication("CECS_ModelSurface").AsArray();
            // Xdata items 1 to 3 name the alignment record, the profile and the superelevation
            // pattern that the next calls load.
            string _hclName = xdata[1].Value.ToString();
            string _fcName = xdata[2].Value.ToString();
            string _flName = xdata[3].Value.ToString();
            string _gsName = xdata[4].Value.ToString();
            // hAll is passed to every station/offset conversion and vAll to every profile lookup
            // below.
            List<string[]> hAll = RalveTro.PlanCommand.GetHclFromXrecord(_hclName);
            List<double[]> vAll = BellaVan.BellaVan.GetVclFromProfileName(_fcName);
            //Get superelevation
            TypedValue[] tvslist = NOD.getXRecord("CECS_SuperelevationPattern", _flName).AsArray();
            
            // Superelevation points are split by the sign of Z: negative Z goes to intPoints,
            // positive Z to extPoints, and points with Z equal to 0 are dropped; only X and Y are
            // kept.
            List<double[]> intPoints = new List<double[]>();
            List<double[]> extPoints = new List<double[]>();

            foreach (TypedValue value in tvslist)
            {
                if (((Point3d)value.Value).Z < 0d)
                {
                    intPoints.Add(new double[] { ((Point3d)value.Value).X, ((Point3d)value.Value).Y });
                }
            }
            foreach (TypedValue value in tvslist)
            {
                if (((Point3d)value.Value).Z > 0d)
                {
                    extPoints.Add(new double[] { ((Point3d)value.Value).X, ((Point3d)value.Value).Y });
                }
            }
            var pickstyle = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("PICKSTYLE");
            // The document is locked because the command changes the database from a call that
            // also shows a modal dialog.
            using (DocumentLock lockDoc = doc.LockDocument())
            {
                
                // Every member of the group is later opened as a Face, so the group is expected to
                // hold only faces.
                List<Entity> fList = RalveTro.CSAlignment.GetGroupEntities(group).ToList();
            
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                    double startStation = 0.0, endStation = 0.0, offset = 0.0, swap = 0.0, pz = 0.0;
                    Curve curve = (Curve)tr.GetObject(objLId, OpenMode.ForRead);
                    Point3d pt1 = curve.StartPoint;
                    // The station and offset of the curve's start point; the sign of this offset
                    // fixes the side for all later lookups, with an offset of exactly 0 counted as
                    // left (-1).
                    var old1 = BellaVan.BellaVan.GetStationOffsetHcl(hAll, pt1, out startStation, out offset);
                    int sign = offset <= 0 ? -1 : 1;
                    // pt1 and pt2 are captured before any flattening, so the line case can later
                    // be restored to its original 3D end points.
                    Point3d pt2 = curve.GetPointAtParameter(curve.EndParam);
                    // The curve is opened for write because its Z is set to 0 for the
                    // intersections and then set back before the commit.
                    curve.UpgradeOpen();
                    pz = 0.0;
                    if (curve.GetType() == typeof(Arc))
                    {
                        Arc arc = (Arc)curve;
                        pz = ((Arc)curve).Center.Z;
                        arc.Center = new Point3d(arc.Center.X, arc.Center.Y, 0.0);
                    }
                    else if (curve.GetType() == typeof(Line))
                    {
                        curve.StartPoint = new Point3d(pt1.X, pt1.Y, 0.0);
                        curve.EndPoint = new Point3d(pt2.X, pt2.Y, 0.0);
                    }
                    else
                    {
                        pz = ((Polyline)curve).Elevation;
                        ((Polyline)curve).Elevation = 0.0; //Не получается корректно интерсектировать линию с полилинией, если есть отметка Z
                    }
                    var old2 = BellaVan.BellaVan.GetStationOffsetHcl(hAll, pt2, out endStation, out offset);
                    // Orders the station range regardless of the curve's direction: a start at 250
                    // and an end at 120 become the range 120 to 250 used to select faces.
                    if (endStation < startStation)
                    {
                        swap = startStation;
                        startStation = endStation;
                        endStation = swap;
                    }
                    btr.UpgradeOpen();
                    // Feature lines are keyed by the short index stored in their xdata; the code
                    // reads ±1 for the inner and ±2 for the outer edgeline of each side.
                    Dictionary<int, Polyline3d> featlines = new Dictionary<int, Polyline3d>();
                    SelectionFilter flt = new SelectionFilter(new TypedValue[]
                        {new TypedValue(0,"POLYLINE"),new TypedValue(1001,"ELRILOR_FeatureLine")});

                    // Selects every POLYLINE entity carrying xdata of the feature-line
                    // application; each is opened for write and cast to Polyline3d.
                    PromptSelectionResult psr = doc.Editor.SelectAll(flt);
                    if (psr.Status == PromptStatus.OK && psr.Value.Count > 0)
                    {
                        foreach (ObjectId obj in psr.Value.GetObjectIds())
                        {
                            Polyline3d featLine = (Polyline3d)tr.GetObject(obj, OpenMode.ForWrite);
                            
                            var rb = featLine.GetXDataForApplication("ELRILOR_FeatureLine");
                            if (rb == null)
                            {
                                continue;
                            }
                            var tvs = rb.AsArray();
                            if (tvs.Length > 2)
                            {
                                // Only feature lines whose first xdata string equals the chosen
                                // model name are kept.
                                if (tvs[1].TypeCode == 1000 && tvs[1].Value.ToString() == name)
                                {
                                    try
                                    {
                                        // A second feature line with an index already present
                                        // makes Add throw; the message is shown and the first
                                        // entry stays in the dictionary.
                                        featlines.Add((short)tvs[2].Value, featLine);
                                    } catch (System.Exception ex)
                                    {
                                        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(ex.Message);
                                    }
                                    
                                }
                            }

                        }
                    }
                    ObjectIdCollection oIdsColl = new ObjectIdCollection();
                    foreach (Entity ent in fList)
                    {
                        // Vertex 0 is the inner point, vertex 1 the outer point and vertices 2 and
                        // 3 the third corner of each triangle, as the updates below use them.
                        Face face = (Face)tr.GetObject(ent.ObjectId, OpenMode.ForWrite);
                        Point3d pt1Cur = face.GetVertexAt(0);
                        Point3d pt2Cur = face.GetVertexAt(1);
                        Point3d pt3Cur = face.GetVertexAt(2);
                        // The side of a face is judged by vertex 1; swap is reused here to hold
                        // that vertex's station, which the vertex-2 test compares against later.
                        var oldpt = BellaVan.BellaVan.GetStationOffsetHcl(hAll, pt2Cur, out swap, out offset);
                        // Faces on the other side are skipped; a vertex 1 with offset exactly 0
                        // passes both tests.
                        if (Math.Sign(offset) < 0 && perk.Split('.')[0].ToLower() != "left") continue;
                        if (Math.Sign(offset) > 0 && perk.Split('.')[0].ToLower() != "right") continue;
                        double es = 0.0;
                        // Vertex 0's station decides whether the face lies within the curve's
                        // station range.
                        oldpt = BellaVan.BellaVan.GetStationOffsetHcl(hAll, pt1Cur, out es, out offset);

                        if (es >= startStation &&
                            es <= endStation && perk.Split('.')[1] == "inner")
                        {
                            Point3dCollection p3dcol = new Point3dCollection();
                            //Извлекаем пересечение ребра фатала и элемента полилинии
                            curve.IntersectWith(new Line(new Point3d(pt1Cur.X, pt1Cur.Y, 0.0),
                                new Point3d(pt2Cur.X, pt2Cur.Y, 0.0)), Intersect.ExtendArgument,
                                p3dcol, IntPtr.Zero, IntPtr.Zero);
                            // When the flattened curve does not meet the edge line, the loop ends
                            // and the remaining faces are left unchanged.
                            if (p3dcol.Count == 0)
                            {
                                break;
                            }
                            else
                            {
                                // The station and offset are taken from the first intersection
                                // point and then drive the new position, profile height and slope
                                // lookups.
                                BellaVan.BellaVan.GetStationOffsetHcl(hAll, p3dcol[0], out es, out offset);
                            }
                            Vector3d v = new Vector3d();
                            Point3d? pt = BellaVan.BellaVan.FindPtByStationOffset(hAll, es, offset, ref v);
                            double? ho = BellaVan.BellaVan.GetElevationForStation(vAll, es);
                            // The slope array is indexed by side: with keepEl it is {0, 0},
                            // otherwise it comes from the superelevation points at this station.
                            var arrAB = keepEl ? new double[2] : BellaVan.BellaVan.SuperelevationForStation(es, intPoints, extPoints);

                            var ptNew = new Point3d(pt.Value.X, pt.Value.Y, ho.Value);

                            int I = sign == -1 ? 0 : 1;
                            // New height is profile elevation minus 0.01 × offset × slope; for an
                            // elevation of 100, an offset of -3.5 and a slope of 2 this gives 100
                            // + 0.07 = 100.07.
                            ptNew = new Point3d(ptNew.X, ptNew.Y, ptNew.Z - 0.01 * offset * arrAB[I]);
                            face.SetVertexAt(0, ptNew);
                          
                            // Save to featureline
                            Polyline3d featLine = null;

                            // The inner feature line of the curve's side has key sign, so -1 for
                            // left and 1 for right.
                            featlines.TryGetValue(sign, out featLine);

                            if (featLine != null)
                            {
                                _featureline = featLine;
                                // _vertices is rebuilt from the non-erased vertices only, so the
                                // index found below counts those vertices.
                                _vertices.Clear();
                                foreach (ObjectId va in _featureline)
                                {
                                    PolylineVertex3d vertex = (PolylineVertex3d)tr.GetObject(va,
                                        OpenMode.ForRead);
                                    if (!vertex.IsErased) _vertices.Add(vertex.Position);
                                }
                                //Update featureline
                                int indx = _vertices.FindIndex(x => CsUtil.Distance2d(x, pt1Cur) < 0.0001);
                                if (indx != -1)
                                {

                                    CsUtil.SetPl3dVertex(featLine, indx, ptNew);
                                }
                            }
                        }
                        if (es >= startStation &&
                            es <= endStation && perk.Split('.')[1] == "outer")
                        {
                            Point3dCollection p3dcol = new Point3dCollection();
                            // Same as the inner case, but for the outer edgeline: vertex 1 is
                            // moved and the feature line with key 2 × sign is updated.
                            curve.IntersectWith(new Line(new Point3d(pt1Cur.X, pt1Cur.Y, 0.0),
                                new Point3d(pt2Cur.X, pt2Cur.Y, 0.0)), Intersect.ExtendArgument,
                                p3dcol, IntPtr.Zero, IntPtr.Zero);
                            if (p3dcol.Count == 0)
                            {
                                break;
                            }
                            else
                            {
                                BellaVan.BellaVan.GetStationOffsetHcl(hAll, p3dcol[0], out es, out offset);
                            }
                            Vector3d v = new Vector3d();
                            Point3d? pt = BellaVan.BellaVan.FindPtByStationOffset(hAll, es, offset, ref v);
                            double? ho = BellaVan.BellaVan.GetElevationForStation(vAll, es);
                            var arrAB = BellaVan.BellaVan.SuperelevationForStation(es, intPoints, extPoints);

                            var ptNew = new Point3d(pt.Value.X, pt.Value.Y, ho.Value);
                            int I = sign == -1 ? 0 : 1;
                            ptNew = new Point3d(ptNew.X, ptNew.Y, ptNew.Z - 0.01 * offset * arrAB[I]);
                            face.SetVertexAt(1, ptNew);

                            //Save to featureline
                            Polyline3d featLine = null;

                            // Outer feature lines use key ±2, the doubled side sign.
                            featlines.TryGetValue(2 * sign, out featLine);

                            if (featLine != null)
                            {
                                _featureline = featLine;
                                _vertices.Clear();
                                foreach (ObjectId va in _featureline)
                                {
                                    PolylineVertex3d vertex = (PolylineVertex3d)tr.GetObject(va,
                                        OpenMode.ForRead);
                                    if (!vertex.IsErased) _vertices.Add(vertex.Position);
                                }
                                //Update featureline
                                int indx = _vertices.FindIndex(x => CsUtil.Distance2d(x, pt2Cur) < 0.0001);
                                if (indx != -1)
                                {

                                    CsUtil.SetPl3dVertex(featLine, indx, ptNew);
                                }
                            }
                        }
                        // Vertex 2 is treated for both edgeline kinds, using its own station for
                        // the range test.
                        var pto = BellaVan.BellaVan.GetStationOffsetHcl(hAll, pt3Cur, out es, out offset);
                        if (es >= startStation && es <= endStation)
                        {
                            Point3dCollection p3dcol = new Point3dCollection();
                            Vector3d v = new Vector3d();

                            // Points 10 units each side of the alignment at vertex 2's station
                            // define a cross-section line; with Intersect.ExtendArgument it is
                            // extended, so a curve farther than 10 units out still yields an
                            // intersection.
                            Point3d o3c = BellaVan.BellaVan.FindPtByStationOffset(hAll, es, 10.0, ref v).Value;
                            Point3d o3d = BellaVan.BellaVan.FindPtByStationOffset(hAll, es, -10.0, ref v).Value;

                            curve.IntersectWith(new Line(new Point3d(o3c.X, o3c.Y, 0.0),
                                new Point3d(o3d.X, o3d.Y, 0.0)), Intersect.ExtendArgument, p3dcol, IntPtr.Zero, IntPtr.Zero);
                            if (p3dcol.Count == 0)
                            {
                                break;
                            }
                            else
                            {
                                pto = BellaVan.BellaVan.GetStationOffsetHcl(hAll, p3dcol[0], out es, out offset);
                            }
                            // An inner vertex is moved only when the intersection station is past
                            // the face's own one (swap, of vertex 1), and an outer one only when it
                            // is before it.
                            if (es > swap && perk.Split('.')[1] == "inner" ||
                                        es < swap && perk.Split('.')[1] == "outer")
                            {
                                // The new third corner takes the intersection's station and
                                // offset, so it lies on the picked curve at the cross-section
                                // through the old vertex 2.
                                Point3d? pt = BellaVan.BellaVan.FindPtByStationOffset(hAll, es, offset, ref v);
                                double? ho = BellaVan.BellaVan.GetElevationForStation(vAll, es);
                                // As for vertex 0, choosing Elevation leaves the inner case with
                                // zero slopes, while the outer case always takes superelevation
                                // into account.
                                var arrAB = keepEl? new double[2]: BellaVan.BellaVan.SuperelevationForStation(es, intPoints, extPoints);
                                
                                var ptNew = new Point3d(pt.Value.X, pt.Value.Y, ho.Value);
                                int I = sign == -1 ? 0 : 1;
                                ptNew = new Point3d(ptNew.X, ptNew.Y, ptNew.Z - 0.01 * offset * arrAB[I]);


                                // Vertices 2 and 3 get the same point, which keeps the four-vertex
                                // face a triangle.
                                face.SetVertexAt(2, ptNew);
                                face.SetVertexAt(3, ptNew);

                                // The feature-line key is ±1 for inner and ±2 for outer, matching
                                // the keys used for vertices 0 and 1.
                                int range = perk.Split('.')[1] == "inner" ? 1 : 2;
                                //Save to featureline
                                Polyline3d featLine = null;

                                featlines.TryGetValue(range * sign, out featLine);

                                if (featLine != null)
                                {
                                    _featureline = featLine;
                                    _vertices.Clear();
                                    foreach (ObjectId va in _featureline)
                                    {
                                        var vertex = (PolylineVertex3d)tr.GetObject(va,
                                            OpenMode.ForRead);
                                        if (!vertex.IsErased) _vertices.Add(vertex.Position);
                                    }
                                    //Update featureline
                                    int indx = _vertices.FindIndex(x => CsUtil.Distance2d(x, pt3Cur) < 0.0001);
                                    if (indx != -1)
                                    {

                                        CsUtil.SetPl3dVertex(featLine, indx, ptNew);
                                    }
                                }
                            }
                        }
                    }
                    //Восстановление высот полилинии или дуги
                    if (curve.GetType() == typeof(Arc))
                    {
                        // The arc's centre Z, saved in pz before flattening, is put back.
                        Arc arc = (Arc)curve;
                        arc.Center = new Point3d(arc.Center.X, arc.Center.Y, pz);
                    }
                    else if (curve.GetType() == typeof(Line))
                    {
                        // A line gets its original 3D end points back from pt1 and pt2.
                        curve.StartPoint = pt1;
                        curve.EndPoint = pt2;
                    }
                    else
                    {
                        ((Polyline)curve).Elevation = pz;
                    }
                    // The face moves, feature-line updates and the restored curve height are all
                    // saved together by this commit.
                    tr.Commit();
                }

            }
        }
        #endregion
       
    }
}
