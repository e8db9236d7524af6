/*
 * Three editor commands work on 3D polylines used as featurelines. Two of them collect a graded
 * line, a reference line, an optional start and end point and a grade in percent, then pass them
 * to CSFeatureLine grading methods. The third draws direction arrows on a featureline, then
 * projects it into a picked profile frame or builds a self-profile. All three fill the partial
 * class's static _vertices list with the positions of the line's non-erased vertices, and the
 * grading commands also use _featureline and _start while Editor_PointMonitor is attached during
 * point picking. Each picked point keeps its X and Y but takes Z from the vertex nearest to it in
 * plan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using TransientManager = Autodesk.AutoCAD.GraphicsInterface.TransientManager;
using TransientDrawingMode = Autodesk.AutoCAD.GraphicsInterface.TransientDrawingMode;
using CsUtil = BellaVan.CsUtil;


namespace LorraLix
{
    public partial class CSModel
    {
        /// <summary>
        /// The first picked line goes into refFeatLineId and supplies the vertices for the start
        /// and end points. The second, prompted as the reference, goes into tvFeatLineId. Both are
        /// passed on with the points, the grade and the reverse flag.
        /// </summary>
        [CommandMethod("GRADESLOPEDFTLINE")]
        public static void FeaturelineGraded()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            PromptEntityOptions opt = new PromptEntityOptions("\nPick featureline");
            opt.SetRejectMessage("Please select featureline 3d polyline entity!");
            opt.AddAllowedClass(typeof(Polyline3d), true);
            PromptEntityResult res = doc.Editor.GetEntity(opt);
            if (res.Status != PromptStatus.OK) return;
            ObjectId refFeatLineId = res.ObjectId;
            opt = new PromptEntityOptions("\nPick reference featureline");
            opt.SetRejectMessage("Please select featureline 3d polyline entity!");
            opt.AddAllowedClass(typeof(Polyline3d), true);
            res = doc.Editor.GetEntity(opt);
            if (res.Status != PromptStatus.OK) return;
            ObjectId tvFeatLineId = res.ObjectId;
            // With No, startPt and endPt stay at Point3d.Origin and are passed on unchanged.
            PromptKeywordOptions optKey = new PromptKeywordOptions("\nDefine start&end point on featureline?");
            optKey.Keywords.Add("No");
            optKey.Keywords.Add("Yes");
            optKey.Keywords.Default = "No";
            optKey.AppendKeywordsToMessage = true;
            PromptResult resKey = doc.Editor.GetKeywords(optKey);
            if (resKey.Status != PromptStatus.OK) return;
            Point3d startPt = Point3d.Origin;
            Point3d endPt = Point3d.Origin;

            bool isMonitor = false;
            if (resKey.StringResult == "Yes")
            {
                Transaction tr = doc.Database.TransactionManager.StartTransaction();
                _featureline = tr.GetObject(refFeatLineId, OpenMode.ForRead) as Polyline3d;
                _vertices.Clear();
                // Enumerating a Polyline3d yields vertex ObjectIds. Erased vertices are skipped,
                // and positions are copied as Point3d values, so they stay usable after the
                // transaction is disposed.
                foreach (ObjectId item in _featureline)
                {
  
                    PolylineVertex3d vertex = tr.GetObject(item, OpenMode.ForRead) as PolylineVertex3d;
                    if (vertex.IsErased) continue;
                    _vertices.Add(vertex.Position);
                }
                tr.Dispose();
                // The handler is attached before GetPoint so that it runs while both points are
                // picked.
                doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_PointMonitor);
                isMonitor = true;
                PromptPointOptions pkPoint = new PromptPointOptions("\nStarting point");
                PromptPointResult pkPointRes = doc.Editor.GetPoint(pkPoint);
                if (pkPointRes.Status != PromptStatus.OK)
                {
                    // A new delegate for the same static method compares equal, so -= removes the
                    // handler attached above before returning on cancel.
                    doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                    return;
                }
                
                startPt = pkPointRes.Value;

                // Nearest vertex by squared plan distance, not nearest point on a segment. For
                // example, with vertices (0,0,5) and (10,0,8) and a pick at (3,1), the squared
                // distances are 10 and 50, so startPt becomes (3,1,5).
                Point3d refPoint = _vertices.OrderBy(x => Math.Pow(x.X - startPt.X, 2) + Math.Pow(x.Y - startPt.Y, 2)).First();
                startPt = new Point3d(startPt.X, startPt.Y, refPoint.Z);
                // Kept in the shared _start field while the ending point is picked; it is reset to
                // null after both picks succeed.
                _start = startPt;

                pkPoint = new PromptPointOptions("\nEnding point");                
                pkPointRes = doc.Editor.GetPoint(pkPoint);
                if (pkPointRes.Status != PromptStatus.OK)
                {
                    doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                    return;
                }

                endPt = pkPointRes.Value;
                refPoint = _vertices.OrderBy(x => Math.Pow(x.X - endPt.X, 2) + Math.Pow(x.Y - endPt.Y, 2)).First();
                endPt = new Point3d(endPt.X, endPt.Y, refPoint.Z);
                
                // After both picks the monitor is detached, the shared fields are reset and the
                // transient graphics are cleared.
                doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                _featureline = null;
                _vertices = new List<Point3d> ();
                _start = null;
                
                SurfaceCmd.ClearTransientGraphics();
            }
            optKey = new PromptKeywordOptions("\nReverse direction?");

            optKey.Keywords.Add("No");
            optKey.Keywords.Add("Yes");
            optKey.AppendKeywordsToMessage = true;
            resKey = doc.Editor.GetKeywords(optKey);
            if (resKey.Status != PromptStatus.OK) return;
            // Only the exact keyword Yes sets the flag; No leaves it false.
            bool gradingDirection = (resKey.StringResult == "Yes");
            // The grade is taken in percent and passed on unchanged.
            PromptDoubleOptions pk = new PromptDoubleOptions("\nEnter grade value [%]");
            PromptDoubleResult pkRes = doc.Editor.GetDouble(pk);
            if (pkRes.Status != PromptStatus.OK) return;
            double grade = pkRes.Value;

            CSFeatureLine.GradedFeatureLineOnSlope(refFeatLineId, startPt, endPt, grade, tvFeatLineId, gradingDirection);
        }
        /// <summary>
        /// Here the target is picked first and the reference second. There is no reverse-direction
        /// prompt, and the start and end points snap to the target's vertices.
        /// </summary>
        [CommandMethod("GRADEFTLINE")]
        public static void GradeFeatureline()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            PromptEntityOptions opt = new PromptEntityOptions("\nPick target featureline");
            opt.SetRejectMessage("Please select featureline 3d polyline entity!");
            opt.AddAllowedClass(typeof(Polyline3d), true);
            PromptEntityResult res = doc.Editor.GetEntity(opt);
            if (res.Status != PromptStatus.OK) return;
            ObjectId tvFeatLineId = res.ObjectId;
            opt = new PromptEntityOptions("\nPick reference featureline");
            opt.SetRejectMessage("Please select featureline 3d polyline entity!");
            opt.AddAllowedClass(typeof(Polyline3d), true);
            res = doc.Editor.GetEntity(opt);
            if (res.Status != PromptStatus.OK) return;
            ObjectId refFeatLineId = res.ObjectId;

            PromptKeywordOptions optKey = new PromptKeywordOptions("\nDefine start&end point on featureline?");
            optKey.Keywords.Add("No");
            optKey.Keywords.Add("Yes");
            optKey.Keywords.Default = "No";
            optKey.AppendKeywordsToMessage = true;
            PromptResult resKey = doc.Editor.GetKeywords(optKey);
            if (resKey.Status != PromptStatus.OK) return;
            Point3d startPt = Point3d.Origin;
            Point3d endPt = Point3d.Origin;
            bool isMonitor = false;
            if (resKey.StringResult == "Yes")
            {
                Transaction tr = doc.Database.TransactionManager.StartTransaction();

                // Unlike GRADESLOPEDFTLINE, the vertices come from the target line tvFeatLineId.
                _featureline = tr.GetObject(tvFeatLineId, OpenMode.ForRead) as Polyline3d;
                _vertices.Clear();
                foreach (ObjectId item in _featureline)
                {

                    PolylineVertex3d vertex = tr.GetObject(item, OpenMode.ForRead) as PolylineVertex3d;
                    if (vertex.IsErased) continue;
                    _vertices.Add(vertex.Position);
                }
                tr.Dispose();
                doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_PointMonitor);
                isMonitor = true;



                PromptPointOptions pkPoint = new PromptPointOptions("\nStarting point");
                PromptPointResult pkPointRes = doc.Editor.GetPoint(pkPoint);
                if (pkPointRes.Status != PromptStatus.OK)
                {
                    doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                    return;
                }
                startPt = pkPointRes.Value;
                // Same snapping as in the other command: plan position from the pick, Z from the
                // nearest vertex in XY.
                Point3d refPoint = _vertices.OrderBy(x => Math.Pow(x.X - startPt.X, 2) + Math.Pow(x.Y - startPt.Y, 2)).First();
                startPt = new Point3d(startPt.X, startPt.Y, refPoint.Z);
                _start = startPt;
                pkPoint = new PromptPointOptions("\nEnding point");
                pkPointRes = doc.Editor.GetPoint(pkPoint);
                if (pkPointRes.Status != PromptStatus.OK)
                {
                    doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                    return;
                }
                endPt = pkPointRes.Value;
                refPoint = _vertices.OrderBy(x => Math.Pow(x.X - endPt.X, 2) + Math.Pow(x.Y - endPt.Y, 2)).First();
                endPt = new Point3d(endPt.X, endPt.Y, refPoint.Z);
                // Detach the monitor and reset the shared fields only after both points are
                // picked.
                doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                _featureline = null;
                _vertices = new List<Point3d>();
                _start = null;
                SurfaceCmd.ClearTransientGraphics();
            }
            // The prompt states the grade runs from the reference toward the target; the value is
            // passed on as typed.
            PromptDoubleOptions pk = new PromptDoubleOptions("\nEnter reference->target grade value (%)");
            PromptDoubleResult pkRes = doc.Editor.GetDouble(pk);
            if (pkRes.Status != PromptStatus.OK) return;
            double grade = pkRes.Value;

            CSFeatureLine.GradeFeatureLine(tvFeatLineId, startPt, endPt, grade, refFeatLineId);
        }
        
        /// <summary>
        /// UsePickSet lets a single pre-selected object stand in for the featureline prompt.
        /// </summary>
        [CommandMethod("FTLINE2PROFILE", CommandFlags.UsePickSet)]
        public static void Featureline2Profile()
        {
            // Ends the command with no message when the license check fails.
            if (!BellaVan.LicenseManager.Instance.TestValid()) return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            ObjectId refFeatLineId;
            PromptEntityOptions optF;
            
            //try get pickset
            if (doc.Editor.SelectImplied().Value != null
                && doc.Editor.SelectImplied().Value.Count == 1)
            {
                // Reached only when the pickfirst set holds exactly one object.
                refFeatLineId = doc.Editor.SelectImplied().Value.GetObjectIds()[0];
                Transaction tr = doc.Database.TransactionManager.StartTransaction();
                var ent = tr.GetObject(refFeatLineId, OpenMode.ForRead);
                // This is an exact type comparison, so any other type, including a class derived
                // from Polyline3d, leads to the prompt instead.
                if (ent.GetType() != typeof(Polyline3d))
                {
                    optF = new PromptEntityOptions("\nPick featureline");
                    optF.SetRejectMessage("Please select featureline 3d polyline entity!");
                    optF.AddAllowedClass(typeof(Polyline3d), true);
                    PromptEntityResult res = doc.Editor.GetEntity(optF);
                    if (res.Status != PromptStatus.OK) return;
                    refFeatLineId = res.ObjectId;
                }
                tr.Dispose();
            }
            else
            {
                optF = new PromptEntityOptions("\nPick featureline");
                optF.SetRejectMessage("Please select featureline 3d polyline entity!");
                optF.AddAllowedClass(typeof(Polyline3d), true);
                PromptEntityResult res = doc.Editor.GetEntity(optF);
                if (res.Status != PromptStatus.OK) return;
                refFeatLineId = res.ObjectId;
            }

            // The document lock is disposed on each path out of the rest of this method.
            DocumentLock docLock = doc.LockDocument();
            Transaction trans = doc.Database.TransactionManager.StartTransaction();
            // _featureline keeps the object reference so that it can be handed to
            // CreateSelfProfile below.
            _featureline = trans.GetObject(refFeatLineId, OpenMode.ForRead) as Polyline3d;
            _vertices.Clear();
            foreach (ObjectId item in _featureline)
            {
               
                PolylineVertex3d vertex = trans.GetObject(item, OpenMode.ForRead) as PolylineVertex3d;
                if (vertex.IsErased) continue;
                _vertices.Add(vertex.Position);
            }
            trans.Dispose();
            SurfaceCmd.ClearTransientGraphics();
            int displayTime = 128;
            // objs keeps every arrow line so that the lines can be erased and disposed after a
            // profile frame is picked.
            DBObjectCollection objs = new DBObjectCollection();
            TransientManager tm = TransientManager.CurrentTransientManager;
            double lenghtModify = 0.333;
            // Each segment gets a green chevron at its midpoint that points along the vertex
            // order. A line with n vertices gets n-1 chevrons.
            for (int i = 0; i < _vertices.Count - 1; i++)
            {
                Point3d refBegin = _vertices[i];
                Point3d refEnd = CsUtil.mid(refBegin, _vertices[i + 1]);
                // The arm length is a third of half the segment. For example, a segment from (0,0)
                // to (12,0) has its midpoint at (6,0), a half-length of 6 and an arm of about 2.0.
                double length = lenghtModify * refBegin.DistanceTo(refEnd);
                //left
                Line line;
                Vector3d normal = refBegin.GetVectorTo(refEnd);
                // Rotating the forward vector by 135 degrees about Z makes the arm point back and
                // to the left. In the example it runs from about (4.59,1.41) to (6,0), and the
                // -135 degree arm mirrors it below.
                normal = normal.RotateBy(3.0 * Math.PI / 4.0, Vector3d.ZAxis);
                normal = normal.GetNormal();
                line = new Line(refEnd.Add(normal.MultiplyBy(length)), refEnd);
                line.Color = Color.FromRgb(0, 255, 0);
                objs.Add(line);
                // displayTime is passed as AddTransient's sub-drawing mode. The empty
                // IntegerCollection is the viewport list.
                tm.AddTransient(line, TransientDrawingMode.Main, displayTime, new IntegerCollection());
                //right
                normal = refBegin.GetVectorTo(refEnd);
                normal = normal.RotateBy(-3.0 * Math.PI / 4.0, Vector3d.ZAxis);
                normal = normal.GetNormal();
                line = new Line(refEnd.Add(normal.MultiplyBy(length)), refEnd);
                line.Color = Color.FromRgb(0, 255, 0);
                objs.Add(line);
                tm.AddTransient(line, TransientDrawingMode.Main, displayTime, new IntegerCollection());
            }
            optF = new PromptEntityOptions("\nSelect profile view frame (or press ENTER for self-profile)");
            optF.SetRejectMessage("\nSelected entity must be Polyline!!!\tTry again!");
            optF.AddAllowedClass(typeof(Polyline), true);
            // AllowNone makes Enter return PromptStatus.None, which selects the self-profile
            // branch instead of cancelling.
            optF.AllowNone = true;

            var resPROFILEFRAME = doc.Editor.GetEntity(optF);
            if (resPROFILEFRAME.Status != PromptStatus.OK)
            {
                // Only None builds a self-profile; a cancel or any other status unlocks the
                // document and returns.
                if (resPROFILEFRAME.Status == PromptStatus.None)
                {
                    doc.Editor.WriteMessage("\nSelf-profile construction:");
                    PromptPointOptions opt = new PromptPointOptions("\nPick insertion point:");
                    PromptPointResult res = doc.Editor.GetPoint(opt);
                    if (res.Status != PromptStatus.OK) { docLock.Dispose(); return; }
                    Point3d pointToInsertProfile = res.Value;
                    // Builds the profile from the featureline object at the picked insertion
                    // point.
                    CSFeatureLine.CreateSelfProfile(pointToInsertProfile, _featureline, 10);
                    docLock.Dispose();
                }
                else
                {
                    docLock.Dispose();
                    return;
                }
            }
            else
            {
                ObjectId idPFLine = resPROFILEFRAME.ObjectId;
                IntegerCollection icol = new IntegerCollection();
                if (objs != null)
                {
                    // The lines were never added to the database, so each one is removed from the
                    // display and then disposed directly.
                    foreach (DBObject item in objs)
                    {
                        tm.EraseTransient(item, icol);
                        item.Dispose();
                    }
                }
                // Projects the featureline into the picked profile frame polyline.
                CSFeatureLine.ProjectFeatureLineToProfile(refFeatLineId, idPFLine);
                docLock.Dispose();
            }
         
        }
    }
}
