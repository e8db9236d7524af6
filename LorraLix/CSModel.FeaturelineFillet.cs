/*
 * Provides two editor commands that work on 3D polylines used as featurelines. Both read the
 * chosen polyline's non-erased vertex positions into the class's static _vertices list. Both also
 * draw green transient chevrons at each segment's midpoint to show the line's direction.
 * FTLINE2SURFACE then lets the user choose a stored surface and hands the polyline's id to
 * CSFeatureLine.ProjectFeatureLineToSurface. FTLINEFILLET repeats the read for a second polyline
 * and asks for a start point on the first and an end point on the second while Editor_PointMonitor
 * is attached. It snaps both points onto their lines and passes everything to
 * CSFeatureLine.FilletFeatureLines.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Internal;
using BellaVan;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace LorraLix
{
    public partial class CSModel
    {
        /// <summary>
        /// UsePickSet lets a single object selected before the command is started be used without a
        /// prompt.
        /// </summary>
        [CommandMethod("FTLINE2SURFACE", CommandFlags.UsePickSet)]
        public static void Featureline2Surface()
        {
            // Returns before any prompt or drawing when the license test fails.
            if (!LicenseManager.Instance.TestValid()) return;
            var doc = AcAp.DocumentManager.MdiActiveDocument;
            PromptEntityOptions peo;
            PromptEntityResult per;
            ObjectId objId = ObjectId.Null;
            // The pickfirst set is used only when it holds exactly one object; no selection or a
            // larger selection falls through to the prompt in the else branch.
            if (doc.Editor.SelectImplied().Value != null && doc.Editor.SelectImplied().Value.Count == 1)
            {
                objId = doc.Editor.SelectImplied().Value.GetObjectIds()[0];
                // The object is only opened for reading, so ending this transaction without Commit
                // changes nothing.
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    var ent = tr.GetObject(objId, OpenMode.ForRead);
                    // The exact type comparison accepts a preselected object only when it is a
                    // Polyline3d itself; anything else leads to the same prompt as below, which
                    // also allows only Polyline3d.
                    if (ent.GetType() != typeof(Polyline3d))
                    {
                        peo = new PromptEntityOptions("\nPick featureline");
                        peo.SetRejectMessage("Please select featureline 3d polyline entity!");
                        peo.AddAllowedClass(typeof(Polyline3d), true);

                        per = doc.Editor.GetEntity(peo);

                        if (per.Status != PromptStatus.OK)
                            return;

                        objId = per.ObjectId;
                    }
                }
            }
            else
            {
                peo = new PromptEntityOptions("\nPick featureline");
                peo.SetRejectMessage("Please select featureline 3d polyline entity!");
                peo.AddAllowedClass(typeof(Polyline3d), true);

                per = doc.Editor.GetEntity(peo);

                if (per.Status != PromptStatus.OK)
                    return;

                objId = per.ObjectId;
            }

            // The lock is released in the finally block on every exit path, including the early
            // returns after the surface list and the dialog.
            DocumentLock m_DocLock = doc.LockDocument();
            try
            {
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                _featureline = (Polyline3d)tr.GetObject(objId, OpenMode.ForRead);
                // _vertices is static and shared with the other command and the point monitor, so
                // it is emptied before refilling.
                _vertices.Clear();
                foreach (ObjectId item in _featureline)
                {
                    PolylineVertex3d vertice = (PolylineVertex3d)tr.GetObject(item, OpenMode.ForRead);
                    // Erased vertex entries are skipped, so only live positions are kept, in
                    // polyline order.
                    if (vertice.IsErased)
                    {
                        continue;
                    }
                    _vertices.Add(vertice.Position);
                }
            }


            SurfaceCmd.ClearTransientGraphics();

            DBObjectCollection collection = new DBObjectCollection();
            var tm = TransientManager.CurrentTransientManager;
            // Each segment gets two green short-term transient lines ending at its midpoint,
            // forming a chevron that points toward the next vertex. The loop stops one short of
            // the last vertex, so a polyline with fewer than two vertices gets none.
            for (int i = 0; i < _vertices.Count - 1; i++)
            {
                Point3d p = _vertices[i];
                Point3d mid = CsUtil.mid(p, _vertices[i + 1]);
                // For a segment from (0,0,0) to (6,0,0), mid is (3,0,0), the half-length is 3 and
                // h is 0.999.
                double h = 0.333 * p.DistanceTo(mid);
                Line line;
                Vector3d v = p.GetVectorTo(mid);
                // Rotating the forward direction by 135 degrees about Z gives a vector pointing
                // back and to the left. For the example it is about (-0.707,0.707,0), so the line
                // runs from about (2.29,0.71,0) to the midpoint.
                v = v.RotateBy(Math.PI * 0.75, Vector3d.ZAxis);
                v = v.GetNormal();
                line = new Line(mid.Add(v.MultiplyBy(h)), mid);
                line.Color = Color.FromRgb(0, 255, 0);
                // Each line is kept in collection so it can be erased from the display and
                // disposed later.
                collection.Add(line);
                tm.AddTransient(line, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
                v = p.GetVectorTo(mid);
                // The mirrored rotation of -135 degrees gives the chevron's other arm on the right
                // side.
                v = v.RotateBy(Math.PI * -0.75, Vector3d.ZAxis);
                v = v.GetNormal();
                line = new Line(mid.Add(v.MultiplyBy(h)), mid);
                line.Color = Color.FromRgb(0, 255, 0);
                collection.Add(line);
                tm.AddTransient(line, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
            }

            // With no entries stored under this name there is no surface to choose, and the
            // command ends.
            var file_list = NOD.ListaOsovina("ELRILOR_Surfaces");
            if (file_list.Count == 0)
                return;
            SelectDesignItem dlg = new SelectDesignItem("ELRILOR_Surfaces", false);
            dlg.Text = "Select surface";
            var result = AcAp.ShowModalDialog(null, dlg, true);
            if (result != System.Windows.Forms.DialogResult.OK)
                return;
            // The dialog's chosen entry is resolved to a surface by GetSurfaceFromXRecord.
            var path_surface = dlg.strResult;
            var surface = SurfaceCmd.GetSurfaceFromXRecord(path_surface);

            var gtvi = new IntegerCollection();
            if (collection != null)
            {
                // The direction markers are removed and disposed before the projection runs.
                foreach (DBObject item in collection)
                {
                    tm.EraseTransient(item, gtvi);
                    item.Dispose();
                }
            }

            CSFeatureLine.ProjectFeatureLineToSurface(objId, surface, false, true);
            }
            finally
            {
                m_DocLock.Dispose();
            }
        }

        /// <summary>
        /// Unlike FTLINE2SURFACE, this command has no UsePickSet flag and no license test, and it
        /// always prompts for both lines.
        /// </summary>
        [CommandMethod("FTLINEFILLET")]
        public static void FeaturelineFillet()
        {
            var doc = AcAp.DocumentManager.MdiActiveDocument;
            PromptEntityOptions peo = new PromptEntityOptions("\nPick first featureline");
            peo.SetRejectMessage("Please select featureline 3d polyline entity!");
            peo.AddAllowedClass(typeof(Polyline3d), true);

            PromptEntityResult per = doc.Editor.GetEntity(peo);

            if (per.Status != PromptStatus.OK)
                return;

            ObjectId objId = per.ObjectId;
            // Disposed below without Commit, which is enough because the polyline is only read.
            Transaction tr = doc.Database.TransactionManager.StartTransaction();
            {
                _featureline = (Polyline3d)tr.GetObject(objId, OpenMode.ForRead);
                _vertices.Clear();
                foreach (ObjectId item in _featureline)
                {
                    PolylineVertex3d vertice = (PolylineVertex3d)tr.GetObject(item, OpenMode.ForRead);
                    if (vertice.IsErased)
                    {
                        continue;
                    }
                    _vertices.Add(vertice.Position);
                }
            }
            tr.Dispose();
            SurfaceCmd.ClearTransientGraphics();
            DBObjectCollection collection = new DBObjectCollection();
            var tm = TransientManager.CurrentTransientManager;
            // Same chevron markers as in FTLINE2SURFACE, one pair per segment of the first line.
            for (int i = 0; i < _vertices.Count - 1; i++)
            {
                Point3d p = _vertices[i];
                Point3d mid = CsUtil.mid(p, _vertices[i + 1]);
                double h = 0.333 * p.DistanceTo(mid);
                Line line;
                Vector3d v = p.GetVectorTo(mid);
                v = v.RotateBy(Math.PI * 0.75, Vector3d.ZAxis);
                v = v.GetNormal();
                line = new Line(mid.Add(v.MultiplyBy(h)), mid);
                line.Color = Color.FromRgb(0, 255, 0);
                collection.Add(line);
                tm.AddTransient(line, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
                v = p.GetVectorTo(mid);
                v = v.RotateBy(Math.PI * -0.75, Vector3d.ZAxis);
                v = v.GetNormal();
                line = new Line(mid.Add(v.MultiplyBy(h)), mid);
                line.Color = Color.FromRgb(0, 255, 0);
                collection.Add(line);
                tm.AddTransient(line, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
            }

            // Editor_PointMonitor is attached only while a point is being picked and is detached
            // on each way out of the pick, cancellation included.
            doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_PointMonitor);

            PromptPointOptions ppo = new PromptPointOptions("\nStarting point");
            PromptPointResult ppr = doc.Editor.GetPoint(ppo);
            // On cancel, the markers drawn so far are erased and disposed before returning.
            if (ppr.Status != PromptStatus.OK)
            {
                doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                foreach (DBObject item in collection)
                {
                    tm.EraseTransient(item, new IntegerCollection());
                    item.Dispose();
                }
                return;
            }
            Point3d startPt = ppr.Value;
            // Picks the vertex nearest to the input in plan by comparing squared XY distances, so
            // elevation plays no part in the choice.
            var vertex = _vertices.OrderBy(x => Math.Pow(x.X - startPt.X, 2) + Math.Pow(x.Y - startPt.Y, 2)).First();
            // The pick keeps its X and Y but takes that vertex's elevation, so the 3D
            // closest-point search is led by plan distance near that vertex rather than by the
            // height gap between the pick and the line.
            startPt = new Point3d(startPt.X, startPt.Y, vertex.Z);
            using (var trs = doc.Database.TransactionManager.StartTransaction())
                startPt = ((Polyline3d)trs.GetObject(objId, OpenMode.ForRead)).GetClosestPointTo(startPt, false);
            doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);

            peo = new PromptEntityOptions("\nPick second featureline");
            peo.SetRejectMessage("Please select featureline 3d polyline entity!");
            peo.AddAllowedClass(typeof(Polyline3d), true);

            per = doc.Editor.GetEntity(peo);

            if (per.Status != PromptStatus.OK)
                return;

            // objId now refers to the second line and is used again when snapping the ending
            // point.
            objId = per.ObjectId;
            tr = doc.Database.TransactionManager.StartTransaction();
            {
                _featureline2 = (Polyline3d)tr.GetObject(objId, OpenMode.ForRead);
                _vertices2.Clear();
                foreach (ObjectId item in _featureline2)
                {
                    PolylineVertex3d vertice = (PolylineVertex3d)tr.GetObject(item, OpenMode.ForRead);
                    if (vertice.IsErased)
                    {
                        continue;
                    }
                    _vertices2.Add(vertice.Position);
                }
            }
            tr.Dispose();
            // The second line's chevrons go into the same collection, so one cleanup removes both
            // sets.
            for (int i = 0; i < _vertices2.Count - 1; i++)
            {
                Point3d p = _vertices2[i];
                Point3d mid = CsUtil.mid(p, _vertices2[i + 1]);
                double h = 0.333 * p.DistanceTo(mid);
                Vector3d v = p.GetVectorTo(mid);
                v = v.RotateBy(Math.PI * 0.75, Vector3d.ZAxis);
                v = v.GetNormal();
                Line line = new Line(mid.Add(v.MultiplyBy(h)), mid);
                line.Color = Color.FromRgb(0, 255, 0);
                collection.Add(line);
                tm.AddTransient(line, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
                v = p.GetVectorTo(mid);
                v = v.RotateBy(Math.PI * -0.75, Vector3d.ZAxis);
                v = v.GetNormal();
                line = new Line(mid.Add(v.MultiplyBy(h)), mid);
                line.Color = Color.FromRgb(0, 255, 0);
                collection.Add(line);
                tm.AddTransient(line, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection());
            }

            doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_PointMonitor);
            // While the ending point is picked, the static _featureline and _vertices the monitor
            // reads refer to the second line. The first is kept here and restored right after the
            // pick, because FilletFeatureLines takes _featureline as the first line.
            Polyline3d firstFeatureline = _featureline;
            System.Collections.Generic.List<Point3d> firstVertices = _vertices;
            _featureline = _featureline2;
            // A copy is made, so the list the monitor reads is a separate object from _vertices2.
            _vertices = new System.Collections.Generic.List<Point3d>(_vertices2);

            ppo = new PromptPointOptions("\nEnding point");
            ppr = doc.Editor.GetPoint(ppo);
            // On cancel, the first line is put back into the static fields before the markers are
            // cleaned up.
            if (ppr.Status != PromptStatus.OK)
            {
                doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                _featureline = firstFeatureline;
                _vertices = firstVertices;
                foreach (DBObject item in collection)
                {
                    tm.EraseTransient(item, new IntegerCollection());
                    item.Dispose();
                }
                return;
            }
            Point3d endPt = ppr.Value;
            // The ending point is snapped the same way, against the second line's vertices and
            // object.
            vertex = _vertices2.OrderBy(x => Math.Pow(x.X - endPt.X, 2) + Math.Pow(x.Y - endPt.Y, 2)).First();
            endPt = new Point3d(endPt.X, endPt.Y, vertex.Z);
            using (var trs = doc.Database.TransactionManager.StartTransaction())
                endPt = ((Polyline3d)trs.GetObject(objId, OpenMode.ForRead)).GetClosestPointTo(endPt, false);
            doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
            _featureline = firstFeatureline;
            _vertices = firstVertices;

            SurfaceCmd.ClearTransientGraphics();

            var gtvi = new IntegerCollection();
            if (collection != null)
            {
                foreach (DBObject item in collection)
                {
                    tm.EraseTransient(item, gtvi);
                    item.Dispose();
                }
            }

            // At this point _featureline again holds the first line; the start point lies on it
            // and the end point lies on _featureline2.
            CSFeatureLine.FilletFeatureLines(_featureline, startPt, _featureline2, endPt);
            // The static state is reset so a later command starts empty. Clearing _vertices
            // empties the first line's original list, which was restored above.
            _featureline = null;
            _featureline2 = null;
            _vertices.Clear();
            _vertices2.Clear();
        }
    }
}
