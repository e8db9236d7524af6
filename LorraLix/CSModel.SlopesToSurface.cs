using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices.Core;
using BellaVan;
using Autodesk.AutoCAD.GraphicsInterface;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LorraLix
{
    public partial class CSModel
    {
        [CommandMethod("SLOPES2SURFACE", CommandFlags.UsePickSet)]
        public static void Slopes2Terrain()
        {
            // Aborts silently when the license check fails, before anything is prompted or locked.
            if(!LicenseManager.Instance.TestValid())
                return;

            Database db = HostApplicationServices.WorkingDatabase;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            ObjectId idd;
            DocumentLock acLckDoc;
            Transaction t;

            bool closed = false;
            bool selrange = true;
            string side = "";
            int colorindex = 7;

            List<Point3d> points = new List<Point3d>();
            List<SurfaceCmd.facecrlist> facecrlistpoints = new List<SurfaceCmd.facecrlist>();
            List<List<Point3d>> newpoints = new List<List<Point3d>>();

            PromptEntityOptions opt;
            // The pick set is used only when it holds exactly one object; with none or several,
            // the else branch prompts instead.
            if (Application.DocumentManager.MdiActiveDocument.Editor.SelectImplied().Value != null && (Application.DocumentManager.MdiActiveDocument.Editor.SelectImplied().Value.Count == 1))
            {
                idd = Application.DocumentManager.MdiActiveDocument.Editor.SelectImplied().Value.GetObjectIds()[0];
                // This transaction only reads the picked object to check its type, and it is
                // disposed without a commit on every path through this block.
                Transaction tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction();
                DBObject obj = tr.GetObject(idd, OpenMode.ForRead);
                // Exact type comparison, matching the exactMatch flag passed to AddAllowedClass in
                // the prompt below.
                if (obj.GetType() != typeof(Polyline3d))
                {
                    opt = new PromptEntityOptions("\nPick featureline");
                    opt.SetRejectMessage("Please select featureline 3d polyline entity!");
                    opt.AddAllowedClass(typeof(Polyline3d), true);
                    PromptEntityResult promreslt = Application.DocumentManager.MdiActiveDocument.Editor.GetEntity(opt);
                    if (promreslt.Status != PromptStatus.OK)
                    {
                        tr.Dispose();
                        return;
                    }
                    idd = promreslt.ObjectId;
                }
                tr.Dispose();
            }
            else
            {
                opt = new PromptEntityOptions("\nPick featureline");
                opt.SetRejectMessage("Please select featureline 3d polyline entity!");
                opt.AddAllowedClass(typeof(Polyline3d), true);
                PromptEntityResult promreslt = Application.DocumentManager.MdiActiveDocument.Editor.GetEntity(opt);
                if (promreslt.Status != PromptStatus.OK) return;
                idd = promreslt.ObjectId;
            }

            // The lock is taken only once the selection is settled; every return after this point
            // passes through the finally block, which releases it.
            acLckDoc = doc.LockDocument();
            try
            {
            // _vertices is cleared and then refilled from the polyline's vertex positions in
            // drawing order, skipping erased vertices.
            _vertices.Clear();
            t = doc.Database.TransactionManager.StartTransaction();
            _featureline = (Polyline3d)t.GetObject(idd, OpenMode.ForRead);
            foreach (ObjectId id in _featureline)
            {
                PolylineVertex3d v = (PolylineVertex3d)t.GetObject(id, OpenMode.ForRead);
                if (v.IsErased) continue;
                _vertices.Add(v.Position);
            }
            t.Dispose();

            //direction arrows along the featureline
            SurfaceCmd.ClearTransientGraphics();
            DBObjectCollection markers = new DBObjectCollection();
            TransientManager tm = TransientManager.CurrentTransientManager;
            // One arrowhead is drawn per segment at the segment's midpoint, pointing from its
            // start vertex toward its end; a polyline with fewer than two vertices gets none.
            for (int k = 0; k < _vertices.Count - 1; k++)
            {
                Point3d vstart = _vertices[k];
                Point3d vmid = CsUtil.mid(vstart, _vertices[k + 1]);
                // Each arrow leg is a third of the half-segment: for a segment 6 units long, vmid
                // lies 3 from vstart and each leg is 0.999 long.
                double arrowlength = 0.333 * vstart.DistanceTo(vmid);
                foreach (double angle in new double[] { Math.PI * 0.75, -Math.PI * 0.75 })
                {
                    Vector3d dir = vstart.GetVectorTo(vmid);
                    // Rotating the forward direction by plus and minus 135 degrees about Z gives
                    // two legs that splay backward from the midpoint tip, forming a V that points
                    // along the polyline.
                    dir = dir.RotateBy(angle, Vector3d.ZAxis);
                    dir = dir.GetNormal();
                    Line arrow = new Line(vmid.Add(dir.MultiplyBy(arrowlength)), vmid);
                    arrow.Color = Color.FromRgb(0, 255, 0);
                    markers.Add(arrow);
                    // The arrows are also kept in markers so the same objects can be erased and
                    // disposed once all slope settings have been collected.
                    tm.AddTransient(arrow, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
                }
            }

            PromptKeywordOptions pko;

            //start and end point
            pko = new PromptKeywordOptions("\nDefine start&end point on featureline?");
            pko.Keywords.Add("No");
            pko.Keywords.Add("Yes");
            pko.Keywords.Default = "No";
            pko.AppendKeywordsToMessage = true;
            PromptResult pkr = doc.Editor.GetKeywords(pko);
            Point3d[] endpt = new Point3d[2];
            // A cancelled keyword prompt clears the shared vertex list; the document lock taken
            // above is released in the finally block.
            if (pkr.Status != PromptStatus.OK)
            {
                _vertices.Clear();
                return;
            }
            else
            {
                endpt[0] = new Point3d();
                endpt[1] = new Point3d();
                bool autofeatpoints = false;
                // Any answer other than Yes leaves endpt at the origin and autofeatpoints false,
                // so the whole polyline is used below.
                if (pkr.StringResult == "Yes")
                {
                    // Loads the polyline's vertex positions into the shared _vertices list before
                    // the point monitor is attached.
                    Transaction tr4 = doc.Database.TransactionManager.StartTransaction();
                    _featureline = (Polyline3d)tr4.GetObject(idd, OpenMode.ForRead);
                    foreach (ObjectId id in _featureline)
                    {
                        PolylineVertex3d v = (PolylineVertex3d)tr4.GetObject(id, OpenMode.ForRead);
                        if (v.IsErased) continue;
                        _vertices.Add(v.Position);
                    }
                    tr4.Dispose();
                    // The monitor stays attached for both picks and is detached on each exit path
                    // below, including a cancelled pick.
                    doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_PointMonitor);
                    autofeatpoints = true;
                    PromptPointOptions ppo = new PromptPointOptions("\nStarting point");
                    PromptPointResult ppr = doc.Editor.GetPoint(ppo);
                    if (ppr.Status != PromptStatus.OK)//Exit
                    {
                        doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                        return;
                    }
                    else
                        endpt[0] = ppr.Value;
                    // Only XY distance is used to choose the nearest vertex, and that vertex's Z
                    // replaces the picked Z; for example, a pick at (10,5,0) nearest a vertex at
                    // (11,5,42) becomes (10,5,42).
                    Point3d closest = _vertices.OrderBy(x => Math.Pow((x.X - endpt[0].X), 2) + Math.Pow((x.Y - endpt[0].Y), 2)).First();
                    endpt[0] = new Point3d(endpt[0].X, endpt[0].Y, closest.Z);
                    // _start is set after the first pick only, so it is available while the second
                    // point is being picked.
                    _start = endpt[0];
                    ppo = new PromptPointOptions("\nEnding point");
                    ppr = doc.Editor.GetPoint(ppo);
                    if (ppr.Status != PromptStatus.OK)//Exit
                    {
                        doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                        return;
                    }
                    else
                        endpt[1] = ppr.Value;
                    closest = _vertices.OrderBy(x => Math.Pow((x.X - endpt[1].X), 2) + Math.Pow((x.Y - endpt[1].Y), 2)).First();
                    endpt[1] = new Point3d(endpt[1].X, endpt[1].Y, closest.Z);
                    doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                    // Resets the shared picking state and clears the transient graphics; the
                    // markers collection still holds the arrow objects for the later erase.
                    _featureline = null;
                    _vertices = new List<Point3d>();
                    _start = null;
                    SurfaceCmd.ClearTransientGraphics();
                }
                string preppend = "";
                // startindex and endindex count only non-erased vertices and record the first and
                // last vertex that fall inside the range.
                int startindex = 0, endindex = 1;
                Handle hf;
                using (Transaction t2 = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord btr = (BlockTableRecord)t2.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    Polyline3d pl3d = (Polyline3d)t2.GetObject(idd, OpenMode.ForRead);
                    hf = pl3d.ObjectId.Handle;
                    closed = pl3d.Closed;
                    int i = 0;
                    // Without picks, the range runs from 0 to the distance of the polyline's end
                    // point; with picks, each point is projected onto the polyline and converted
                    // to a distance along it.
                    double startdist = autofeatpoints ? pl3d.GetDistAtPoint(pl3d.GetClosestPointTo(endpt[0], false)) : 0;
                    double enddist = autofeatpoints ? pl3d.GetDistAtPoint(pl3d.GetClosestPointTo(endpt[1], false)) : pl3d.GetDistAtPoint(pl3d.EndPoint);
                    // The swap lets the end be picked before the start; the kept vertices still
                    // come out in the polyline's own order.
                    if (startdist > enddist)
                    {
                        double tmpdist = startdist;
                        startdist = enddist;
                        enddist = tmpdist;
                    }
                    // A zero end distance, for example when both picks project onto the start,
                    // widens the range to the whole length.
                    if (enddist == 0)
                        enddist = pl3d.Length;
                    foreach (ObjectId id in pl3d)
                    {
                        PolylineVertex3d v = (PolylineVertex3d)t2.GetObject(id, OpenMode.ForRead);
                        if (v.IsErased) continue;
                        double vertdist = pl3d.GetDistAtPoint(v.Position);
                        // The bounds are inclusive, so a vertex lying exactly at a picked distance
                        // is kept.
                        if (vertdist >= startdist && vertdist <= enddist)
                        {
                            points.Add(v.Position);
                            if (points.Count == 1)
                                startindex = i;
                            endindex = i;
                        }
                        i++;
                        v.Close();
                    }
                    // Distinct drops repeated positions, such as a coincident first and last
                    // vertex.
                    points = points.Distinct().ToList();
                    if (preppend == "Yes")
                        points.Reverse();
                    t2.Commit();
                }
                doc.Editor.UpdateScreen();
                // The command ends here when no named surfaces are stored, before the 3DFACE
                // selection alternative is offered.
                List<string> surfacelist = BellaVan.NOD.ListaOsovina("ELRILOR_Surfaces");
                if (surfacelist.Count == 0) return;
                SelectDesignItem selectForm = new SelectDesignItem("ELRILOR_Surfaces", false)
                {
                    Text = "Select surface",
                };
                // OK loads the named surface's triangles; any other dialog result falls back to
                // selecting 3DFACE entities in the drawing.
                DialogResult result = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, selectForm, true);
                if (result == DialogResult.OK)
                {
                    facecrlistpoints = SurfaceCmd.GetSurfaceFromXRecord(selectForm.strResult);
                }
                else
                {
                    doc.Editor.WriteMessage("\nSelect triangles on drawing...");
                    ResultBuffer rb = new ResultBuffer();
                    rb.Add(new TypedValue((int)DxfCode.Start, "3DFACE"));
                    SelectionFilter sf = new SelectionFilter(rb.AsArray());
                    rb.Dispose();
                    PromptSelectionResult psr = doc.Editor.GetSelection(sf);
                    SelectionSet ss = psr.Value;
                    // A cancelled or empty selection leaves ss null and ends the command.
                    if (ss == null) return;
                    facecrlistpoints = SurfaceCmd.Facecrlists(doc, ss, true);
                }
                pko = new PromptKeywordOptions("\nSlopes orientation");
                pko.Keywords.Add("Left");
                pko.Keywords.Add("Right");
                pko.Keywords.Default = "Right";
                pkr = ed.GetKeywords(pko);
                // Only Left or Right can come back, and its first letter later goes into the
                // record name, so Right contributes R.
                if (pkr.Status == PromptStatus.OK) side = pkr.StringResult;
                else return;
                DialogResult dialog;
                double offset, minslope, razmera;
                bool forcetick;
                double[,] fil, cut;
                string which;
                // The same offset is passed to both AddZeroSlopePoints and FindSlopePoints.
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nVirtual vertical surface offset");
                pdo.DefaultValue = 0.0;
                PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
                if (pdr.Status != PromptStatus.OK) return;
                offset = pdr.Value;
                // The first argument identifies the source range as handle:start-end; for example,
                // handle 2A3 with indices 2 to 7 gives 2A3:2-7.
                SlopeDlg mydialog = new SlopeDlg(String.Format("{0}:{1}-{2}", hf.ToString(), startindex, endindex), selectForm.strResult);
                dialog = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, mydialog, true);
                if (dialog != DialogResult.OK) return;
                minslope = mydialog.minslope;
                razmera = mydialog.razmera;
                colorindex = mydialog.colorindex;
                selrange = mydialog.daylight;
                // checkBox4 decides whether the finished faces are also written as a named surface
                // record.
                forcetick = mydialog.checkBox4.Checked;
                // Name of that record: the surface name plus the side's first letter, so Terrain
                // and Right give SlopeToTerrainR.
                which = String.Format("SlopeTo{0}{1}", selectForm.strResult, side.First());
                // points is passed by reference, so AddZeroSlopePoints may change the vertex list
                // before FindSlopePoints reads it.
                AddZeroSlopePoints(ref points, facecrlistpoints, offset);
                IntegerCollection vps = new IntegerCollection();
                // Each arrow is removed from the transient manager and disposed only after all
                // prompts and dialogs are done.
                if (markers != null)
                {
                    foreach (DBObject marker in markers)
                    {
                        tm.EraseTransient(marker, vps);
                        marker.Dispose();
                    }
                }
                _vertices.Clear();
                _vertices2.Clear();
                // Both tables are read as two-column rows from the files chosen in the dialog.
                fil = SurfaceCmd.ReadFilCutFile(mydialog.filfajl);
                cut = SurfaceCmd.ReadFilCutFile(mydialog.cutfajl);
                string s1 = "", s2 = "";
                // Each row becomes a:b; with three decimals; rows (1, 1.5) and (3, 2) give
                // 1.000:1.500;3.000:2.000 once the trailing semicolon is removed, so each table
                // needs at least one row for that removal to work.
                for (int i = 0; i < fil.GetLength(0); i++)
                {
                    s1 += string.Format("{0:F3}:{1:F3};", fil[i, 0], fil[i, 1]);
                }
                s1 = s1.Remove(s1.Length - 1, 1);
                for (int i = 0; i < cut.GetLength(0); i++)
                {
                    s2 += string.Format("{0:F3}:{1:F3};", cut[i, 0], cut[i, 1]);
                }
                s2 = s2.Remove(s2.Length - 1, 1);

                // newpoints receives point chains; the code below treats consecutive chains as
                // neighbours and the last point of each chain as the slope's far end.
                FindSlopePoints(facecrlistpoints, points, closed, mydialog.modify, side, fil, cut, ref newpoints, offset);
                // Open-close transaction through which every object created from here on is added.
                Transaction t4 = db.TransactionManager.StartOpenCloseTransaction();
                using (ProgressMeter prog = new ProgressMeter())
                {
                    prog.Start("Contructing slopes...");
                    // The meter advances once per consumed chain, and the loop runs one time fewer
                    // than the chain count.
                    prog.SetLimit(newpoints.Count);
                    using (t4)
                    {
                        BlockTableRecord btr = (BlockTableRecord)t4.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                        // allline[h] collects, across all chain pairs, the cross line at position
                        // h+1, so each inner list gathers lines from the same depth of every
                        // chain.
                        List<List<Line>> allline = new List<List<Line>>(Math.Max(fil.GetLength(0), cut.GetLength(0)));
                        List<Line> starterline = new List<Line>();
                        List<Point3d> poly = new List<Point3d>();
                        List<Face> equalslopes = new List<Face>();
                        ObjectIdCollection faces = new ObjectIdCollection();
                        ObjectIdCollection ticks = new ObjectIdCollection();
                        Point3dCollection ptc = new Point3dCollection();
                        int cz = 0;
                        // The toe polyline joins the last point of every chain in order and is
                        // left open even when the source polyline is closed.
                        foreach (List<Point3d> list in newpoints)
                        {
                            Point3d point1 = list.Last();
                            ptc.Add(point1);
                            cz++;
                        }
                        Polyline3d plex = new Polyline3d(Poly3dType.SimplePoly, ptc, false);
                        ObjectId rt = btr.AppendEntity(plex);
                        t4.AddNewlyCreatedDBObject(plex, true);
                        // Chains are consumed in pairs: each pass joins newpoints[0] with
                        // newpoints[1] and then removes the first, so one chain is left when the
                        // loop ends.
                        while (newpoints.Count > 1)
                        {
                            List<Point3d> lista1 = newpoints[0];
                            List<Point3d> lista2 = newpoints[1];
                            poly.Add(lista1.Last());
                            // c is the longer chain's length; positions past the end of the
                            // shorter chain are closed off against that chain's last point.
                            int c = Math.Max(lista1.Count, lista2.Count);
                            int h = 0;
                            if (mydialog.faces)
                            {
                                while (h + 1 < c)
                                {
                                    // Where both chains continue, the quad between positions h and
                                    // h+1 is split into two triangles along the diagonal from
                                    // lista1[h+1] to lista2[h].
                                    if (h + 1 < lista1.Count && h + 1 < lista2.Count)
                                    {
                                        Point3d t1 = lista1[h], t2 = lista1[h + 1], t3 = lista2[h], t4i = lista2[h + 1];
                                        // The four flags set edge visibility: edge 2 of this face
                                        // and edge 4 of the next face both lie on the shared
                                        // diagonal t2 to t3, so the diagonal is hidden.
                                        Face fc = new Face(t1, t2, t3, true, false, true, true);
                                        // Colour index 32 marks a face whose second point is
                                        // higher than its first; equal or lower heights get 74.
                                        fc.ColorIndex = t2.Z > t1.Z ? 32 : 74;
                                        btr.AppendEntity(fc);
                                        t4.AddNewlyCreatedDBObject(fc, true);
                                        faces.Add(fc.ObjectId);
                                        equalslopes.Add(fc);
                                        fc = new Face(t3, t4i, t2, true, true, true, false);
                                        fc.ColorIndex = t4i.Z > t3.Z ? 32 : 74;
                                        btr.AppendEntity(fc);
                                        t4.AddNewlyCreatedDBObject(fc, true);
                                        faces.Add(fc.ObjectId);
                                        equalslopes.Add(fc);
                                    }
                                    else if (h + 1 < lista1.Count)
                                    {
                                        // When only lista1 continues, a fan triangle joins its
                                        // segment to lista2's last point; l2 is not used.
                                        Point3d t1 = lista1[h], t2 = lista1[h + 1], l1 = lista2.Last(), l2 = l1;
                                        Face fc = new Face(t1, t2, l1, true, true, true, true);
                                        fc.ColorIndex = t2.Z > t1.Z ? 32 : 74;
                                        btr.AppendEntity(fc);
                                        t4.AddNewlyCreatedDBObject(fc, true);
                                        faces.Add(fc.ObjectId);
                                        equalslopes.Add(fc);
                                    }
                                    else
                                    {
                                        // Mirror case: lista2's segment is joined to lista1's last
                                        // point, and the colour follows the rise along lista2.
                                        Point3d l1 = lista1.Last(), l2 = l1, t1 = lista2[h], t2 = lista2[h + 1];
                                        Face fc = new Face(t1, t2, l1, true, true, true, true);
                                        fc.ColorIndex = t2.Z > t1.Z ? 32 : 74;
                                        btr.AppendEntity(fc);
                                        t4.AddNewlyCreatedDBObject(fc, true);
                                        faces.Add(fc.ObjectId);
                                        equalslopes.Add(fc);
                                    }
                                    h++;
                                }
                            }
                            h = 0;
                            // This second pass builds cross lines and ticks whether or not faces
                            // were drawn.
                            while (h + 1 < c)
                            {
                                List<Line> ls;
                                // allline grows as needed, one list per depth, the first time any
                                // pair reaches that depth.
                                if (allline.Count > h)
                                    ls = allline[h];
                                else
                                {
                                    ls = new List<Line>();
                                    allline.Add(ls);
                                }
                                if (h == 0)
                                {
                                    // starterline records the line between the first points of the
                                    // two chains.
                                    starterline.Add(new Line(lista1[0], lista2[0]));
                                }
                                if (h + 1 < lista1.Count && h + 1 < lista2.Count)
                                {
                                    Point3d p2 = lista1[h + 1], p4 = lista2[h + 1];
                                    if (selrange)
                                    {
                                        Point3d p1 = lista1[h], p3 = lista2[h];
                                        // Tikovi runs only when the dialog's daylight option is
                                        // set; the points go by reference, so the cross line added
                                        // next uses whatever p2 and p4 hold afterward.
                                        Tikovi(colorindex, db, btr, ref p2, ref p4, ref p1, ref p3, (int)razmera, minslope, ref ticks);
                                    }
                                    ls.Add(new Line(p2, p4));
                                }
                                else if (h + 1 < lista1.Count)
                                {
                                    // lista2 has ended, so its last point stands in for both of
                                    // its positions, with p3 as a copy.
                                    Point3d p2 = lista1[h + 1], p4 = lista2.Last();
                                    if (selrange)
                                    {
                                        Point3d p1 = lista1[h], p3 = p4;
                                        Tikovi(colorindex, db, btr, ref p2, ref p3, ref p1, ref p4, (int)razmera, minslope, ref ticks);
                                    }
                                    ls.Add(new Line(p2, p4));
                                }
                                else
                                {
                                    // lista1 has ended, so its last point serves as p2 and,
                                    // through p1, as Tikovi's other lista1 point.
                                    Point3d p2 = lista1.Last(), p4 = lista2[h + 1];
                                    if (selrange)
                                    {
                                        Point3d p1 = p2, p3 = lista2[h];
                                        Tikovi(colorindex, db, btr, ref p1, ref p4, ref p2, ref p3, (int)razmera, minslope, ref ticks);
                                    }
                                    ls.Add(new Line(p2, p4));
                                }
                                allline[h] = ls;
                                h++;
                            }
                            // Removing the first chain makes the former second chain the next
                            // lista1.
                            newpoints.RemoveAt(0);
                            prog.MeterProgress();
                        }
                        t4.Commit();
                        Handle savedsurface = new Handle(0);
                        // Right is stored as +1 and Left as -1 in the group XData.
                        int slopezscale = side == "Right" ? 1 : -1;
                        if (preppend == "Yes") slopezscale *= -1;
                        // The surface group is created only when faces exist; otherwise
                        // savedsurface keeps the zero handle, and the toe and tick XData below
                        // carry that handle.
                        if (faces.Count > 0)
                        {
                            // The application name is registered before any XData that uses it is
                            // assigned.
                            RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_FeaturelineSurface");
                            string regapsym = "ELRILOR_FeaturelineSurface";
                            List<TypedValue> lt = new List<TypedValue>();
                            lt.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, regapsym));
                            lt.Add(new TypedValue((int)DxfCode.ExtendedDataHandle, hf));
                            // The point slot packs the range and side; indices 2 to 7 on the Left
                            // side store (2, 7, -1).
                            lt.Add(new TypedValue((int)DxfCode.ExtendedDataXCoordinate, new Point3d(startindex, endindex, slopezscale)));
                            // The fill and cut tables follow as F: and C: strings in the format
                            // built above, followed by the surface name.
                            lt.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, "F:" + s1));
                            lt.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, "C:" + s2));
                            lt.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, selectForm.strResult));
                            string modelname = String.Format("CS__SlopeSurface;Surface={0};Side={1}", selectForm.strResult, side);
                            DBDictionary post = t4.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
                            Group posted = new Group(modelname, true);
                            // The key * makes the group dictionary generate an anonymous group
                            // name; modelname is passed as the group's description.
                            ObjectId nare = post.SetAt("*", posted);
                            posted.Append(faces);
                            posted.XData = new ResultBuffer(lt.ToArray());
                            t4.AddNewlyCreatedDBObject(posted, true);
                            t4.Commit();
                            savedsurface = posted.Handle;
                        }
                        //model of lines for slopes
                        if (forcetick && faces.Count > 0)
                        {
                            // Triangles are read back from the Face objects and written with codes
                            // 10, 11 and 12 per triangle, under the same dictionary the surface
                            // picker lists, so the new slope can be chosen as a surface later.
                            List<SurfaceCmd.facecrlist> face = SurfaceCmd.Facecrlists(equalslopes);
                            List<TypedValue> fvert = new List<TypedValue>();
                            foreach (SurfaceCmd.facecrlist item in face)
                            {
                                fvert.Add(new TypedValue((int)DxfCode.XCoordinate, item.t1));
                                fvert.Add(new TypedValue((int)DxfCode.XCoordinate + 1, item.t2));
                                fvert.Add(new TypedValue((int)DxfCode.XCoordinate + 2, item.t3));
                            }
                            ResultBuffer rbuf = new ResultBuffer(fvert.ToArray());
                            NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
                            NOD.writeXRecord("ELRILOR_Surfaces", which, rbuf);
                            rbuf.Dispose();
                            t4.Commit();
                        }
                        // The chain left after the loop adds its last point to poly, so newpoints
                        // must still hold at least one chain here.
                        poly.Add(newpoints[0].Last());
                        RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_FeatureLine");
                        // The toe polyline is reopened by its id to attach XData linking it to the
                        // source handle and to the surface group's handle.
                        Polyline3d editpline = t4.GetObject(rt, OpenMode.ForWrite) as Polyline3d;
                        TypedValue[] tyd = new TypedValue[] {
                        new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
                        new TypedValue((int)DxfCode.ExtendedDataHandle, hf),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, "SlopeToeLine"),
                        new TypedValue((int)DxfCode.ExtendedDataHandle, savedsurface)
                        };
                        editpline.XData = new ResultBuffer(tyd);
                        RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_SlopeTickLines");
                        TypedValue[] da = new TypedValue[]
                        {
                        new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_SlopeTickLines"),
                        new TypedValue((int)DxfCode.ExtendedDataHandle, savedsurface)
                        };
                        string modlname = "CS__SlopeTicks";
                        DBDictionary tickdict = t4.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
                        // Ticks from Tikovi go into a second anonymous group, created even when
                        // ticks is empty, whose XData points to the surface group handle.
                        Group tickgroup = new Group(modlname, true);
                        tickdict.SetAt("*", tickgroup);
                        tickgroup.Append(ticks);
                        tickgroup.XData = new ResultBuffer(da);
                        t4.AddNewlyCreatedDBObject(tickgroup, true);
                        t4.Commit();
                        // Each depth list of cross lines is chained into 3D polylines by
                        // GroupPoly3D, and every resulting polyline is tagged with the source
                        // handle and SlopeLine.
                        foreach (List<Line> aline in allline)
                        {
                            // The current space is reopened for write on each pass before new
                            // polylines are appended.
                            btr = t4.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                            //make 3dpolylines
                            var polys = SurfaceCmd.GroupPoly3D(aline);
                            TypedValue[] helpfultypedvalue = new TypedValue[] {
                            new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
                            new TypedValue((int)DxfCode.ExtendedDataHandle, hf),
                            new TypedValue((int)DxfCode.ExtendedDataAsciiString, "SlopeLine")
                            };
                            foreach (Polyline3d po in polys)
                            {
                                po.XData = new ResultBuffer(helpfultypedvalue);
                                btr.AppendEntity(po);
                                t4.AddNewlyCreatedDBObject(po, true);
                            }
                        }
                        t4.Commit();
                    }
                    prog.Stop();
                    prog.Dispose();
                }
            }
            }
            finally
            {
                // Releases the lock on every exit after it was taken, including the early returns
                // inside the try block.
                acLckDoc.Dispose();
            }
        }
    }
}
