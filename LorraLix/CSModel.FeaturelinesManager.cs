/*
 * Implements the FTLINES command, an interactive editing loop for 3D polylines used as
 * featurelines. It takes a target from a single pre-selected object or by prompting, reads its
 * live vertex positions into the shared _vertices list, and draws green transient arrowheads along
 * each segment to show its direction. A keyword menu then dispatches to CSFeatureLine operations
 * (offset, join, split, insert, reverse, island), each bracketed by its own undo mark, or queues
 * an UNDO. After every option the arrows are erased, a new featureline must be picked, and the
 * menu repeats until eXit or cancel. The static _featureline, _vertices and _start fields are
 * shared with Editor_PointMonitor, which is attached only while a point is being picked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AcRx = Autodesk.AutoCAD.Runtime;
using AcAs = Autodesk.AutoCAD.ApplicationServices;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AcSm = Autodesk.AutoCAD.Internal;
using AcDbg = Autodesk.AutoCAD.Geometry;
using AcDbo = Autodesk.AutoCAD.Colors;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using AcGi = Autodesk.AutoCAD.GraphicsInterface;
using AcEd = Autodesk.AutoCAD.EditorInput;
using BellaVan;

namespace LorraLix
{
    /// <summary>
    /// Lớp chức năng cho Model
    /// </summary>
    public partial class CSModel
    {
        /// <summary>
        /// Quản lý featureline trên mô hình tin học
        /// </summary>
        [AcRx.CommandMethod("FTLINES", AcRx.CommandFlags.UsePickSet)]
        public static void FeaturelinesManager()
        {
            // Returns silently when the license check fails, before any prompt or transaction.
            if (!LicenseManager.Instance.TestValid()) return;

            // The active document supplies the editor for every prompt and the database for every
            // transaction below.
            AcAs.Document doc = AcApp.DocumentManager.MdiActiveDocument;

            // One of the two selection paths below assigns this id, and every later read and edit
            // uses it.
            AcDb.ObjectId fLineIId = AcDb.ObjectId.Null;

            //Chọn featureline cần thay đổi
            if (doc.Editor.SelectImplied().Value != null && doc.Editor.SelectImplied().Value.Count == 1)
            {
                // A pick-first set of exactly one object, allowed by CommandFlags.UsePickSet, is
                // taken as the candidate; zero or several preselected objects fall through to the
                // prompt in the else branch.
                fLineIId = doc.Editor.SelectImplied().Value.GetObjectIds()[0];
                // Read-only transaction used just to check the type; it is disposed without commit
                // because nothing is modified.
                AcDb.Transaction dtrans = doc.Database.TransactionManager.StartTransaction();
                AcDb.DBObject dbObj = dtrans.GetObject(fLineIId, AcDb.OpenMode.ForRead);
                // Exact type comparison: a preselected object that is not exactly Polyline3d falls
                // back to an interactive pick, matching the exactMatch true filter the prompts
                // use.
                if (dbObj.GetType() != typeof(AcDb.Polyline3d))
                {
                    AcEd.PromptEntityOptions peo1 = new AcEd.PromptEntityOptions("\nPick featureline");
                    peo1.SetRejectMessage("Please select featureline 3d polyline entity!");
                    peo1.AddAllowedClass(typeof(AcDb.Polyline3d), true);
                    AcEd.PromptEntityResult per1 = doc.Editor.GetEntity(peo1);
                    // Cancelling the fallback pick disposes the type-check transaction before
                    // leaving.
                    if (per1.Status != AcEd.PromptStatus.OK) { dtrans.Dispose(); return; }
                    fLineIId = per1.ObjectId;
                }
                dtrans.Dispose();
            }
            else
            {
                // Nothing usable was preselected, so the user must pick; the reject message
                // repeats until a Polyline3d is chosen or the prompt is cancelled.
                AcEd.PromptEntityOptions peo2 = new AcEd.PromptEntityOptions("\nPick featureline");
                peo2.SetRejectMessage("Please select featureline 3d polyline entity!");
                peo2.AddAllowedClass(typeof(AcDb.Polyline3d), true);
                AcEd.PromptEntityResult per2 = doc.Editor.GetEntity(peo2);
                if (per2.Status != AcEd.PromptStatus.OK) return;
                fLineIId = per2.ObjectId;
            }
            
            
            // Iterating the opened polyline yields the ObjectIds of its vertex subentities in
            // order; their positions fill _vertices, which the arrow drawing and the point monitor
            // read.
            AcDb.Transaction acTrans = doc.Database.TransactionManager.StartTransaction();
            _featureline = (AcDb.Polyline3d)acTrans.GetObject(fLineIId, AcDb.OpenMode.ForRead);
            // Cleared first so vertices from an earlier run of the command do not mix in.
            _vertices.Clear();
            foreach (AcDb.ObjectId oid in _featureline)
            {
                AcDb.PolylineVertex3d v3d = (AcDb.PolylineVertex3d)acTrans.GetObject(oid, AcDb.OpenMode.ForRead);
                // Erased vertex entries can still appear in the sequence, so they are skipped to
                // keep only live geometry.
                if (v3d.IsErased) continue;
                _vertices.Add(v3d.Position);
            }
            acTrans.Dispose();

            SurfaceCmd.ClearTransientGraphics();
            // dbc keeps every arrow line so it can later be erased from the transient manager and
            // disposed; the lines are never added to the database.
            AcDb.DBObjectCollection dbc = new AcDb.DBObjectCollection();
            AcGi.TransientManager tm = AcGi.TransientManager.CurrentTransientManager;
            //Tạo arrow
            for (int i = 0; i < _vertices.Count - 1; i++)
            {
                // For each segment i to i+1, two barbs are drawn ending at end, the point
                // CsUtil.mid gives for the segment. dist is a third of the start-to-end length;
                // the start-to-end direction is rotated by 135 degrees about Z, normalized and
                // scaled by dist. Example: start (0,0,0), end (5,0,0) gives dist 1.665 and unit
                // vector (-0.707,0.707,0), so the barb runs from about (3.823,1.177,0) to (5,0,0).
                // With fewer than two vertices nothing is drawn.
                AcDbg.Point3d start = _vertices[i];
                AcDbg.Point3d end = CsUtil.mid(start, _vertices[i + 1]);
                double dist = 0.333 * start.DistanceTo(end);
                AcDbg.Vector3d v = start.GetVectorTo(end);
                v = v.RotateBy(135 * Math.PI / 180, AcDbg.Vector3d.ZAxis);
                v = v.GetNormal();
                AcDb.Line ln = new AcDb.Line(end.Add(v.MultiplyBy(dist)), end);
                ln.Color = AcDbo.Color.FromRgb(0, 255, 0);
                dbc.Add(ln);
                // Drawn as a direct short-term transient with subdrawing mode 128; the lines stay
                // in dbc for the later erase.
                tm.AddTransient(ln, AcGi.TransientDrawingMode.DirectShortTerm, 128, new AcDbg.IntegerCollection());

                // Second barb: same construction with the rotation reversed, mirroring the first
                // across the segment direction in XY, so the pair forms an arrowhead whose tip is
                // at end.
                v = start.GetVectorTo(end);
                v = v.RotateBy(-135 * Math.PI / 180, AcDbg.Vector3d.ZAxis);
                v = v.GetNormal();
                ln = new AcDb.Line(end.Add(v.MultiplyBy(dist)), end);
                ln.Color = AcDbo.Color.FromRgb(0, 255, 0);
                dbc.Add(ln);
                tm.AddTransient(ln, AcGi.TransientDrawingMode.DirectShortTerm, 128, new AcDbg.IntegerCollection());
            }

            // Keyword menu reused for every round of the loop; the capital letters in each
            // keyword, such as D in islanD and X in eXit, are the shortcuts the user can type.
            AcEd.PromptKeywordOptions pKeyOpts = new AcEd.PromptKeywordOptions("\nEnter option");
            pKeyOpts.Keywords.Add("Offset");
            pKeyOpts.Keywords.Add("Join");
            pKeyOpts.Keywords.Add("Split");
            pKeyOpts.Keywords.Add("Insert");
            pKeyOpts.Keywords.Add("Reverse");
            pKeyOpts.Keywords.Add("islanD");
            pKeyOpts.Keywords.Add("Undo");
            pKeyOpts.Keywords.Add("eXit");
            pKeyOpts.AppendKeywordsToMessage = true;

            AcEd.PromptResult pKeyRes = doc.Editor.GetKeywords(pKeyOpts);

            // Runs until eXit is chosen or the prompt returns anything other than OK, such as a
            // cancel; each pass runs one option and then asks for a new featureline.
            while (pKeyRes.Status == AcEd.PromptStatus.OK && pKeyRes.StringResult != "eXit")
            {
                switch (pKeyRes.StringResult)
                {
                    case "Offset":
                        // No, the default, offsets between the whole line's ends; Yes lets the
                        // user pick start and end points along it, which sets longOffs.
                        AcEd.PromptKeywordOptions pKeyOpts1 =
                            new AcEd.PromptKeywordOptions("\nDefine start&end point on featureline?");
                        pKeyOpts1.Keywords.Add("No");
                        pKeyOpts1.Keywords.Add("Yes");
                        pKeyOpts1.Keywords.Default = "No";
                        pKeyOpts1.AppendKeywordsToMessage = true;
                        AcEd.PromptResult pKeyRes1 = doc.Editor.GetKeywords(pKeyOpts1);
                        // Cancelling this sub-prompt ends the whole command at once.
                        if (pKeyRes1.Status != AcEd.PromptStatus.OK) return;

                        AcDbg.Point3d startPt = AcDbg.Point3d.Origin;
                        AcDbg.Point3d endPt = AcDbg.Point3d.Origin;
                        bool longOffs = false;
                        if (pKeyRes1.StringResult == "Yes")
                        {
                            // Reloads vertex positions for the point monitor, which is attached
                            // for both point picks and detached on each exit from this block.
                            AcDb.Transaction acTrans1 = doc.Database.TransactionManager.StartTransaction();
                            _featureline =
                                (AcDb.Polyline3d)acTrans1.GetObject(fLineIId, AcDb.OpenMode.ForRead);
                            foreach (AcDb.ObjectId oid in _featureline)
                            {
                                AcDb.PolylineVertex3d v3d = (AcDb.PolylineVertex3d)acTrans1.GetObject(oid, AcDb.OpenMode.ForRead);
                                if (v3d.IsErased) continue;
                                _vertices.Add(v3d.Position);
                            }
                            acTrans1.Dispose();

                            doc.Editor.PointMonitor += Editor_PointMonitor;
                            longOffs = true;

                            AcEd.PromptPointOptions ppo = new AcEd.PromptPointOptions("\nStarting point");
                            AcEd.PromptPointResult ppr = doc.Editor.GetPoint(ppo);
                            if (ppr.Status != AcEd.PromptStatus.OK)
                            {
                                doc.Editor.PointMonitor -= Editor_PointMonitor;
                                return;
                            }
                            startPt = ppr.Value;
                            // The picked point keeps its X and Y but takes Z from the vertex
                            // nearest in plan by squared XY distance; OrderBy is stable, so on a
                            // tie the earlier vertex wins. Example: vertices (0,0,10) and
                            // (10,0,12) with a pick at (8,1,0) give squared distances 65 and 5, so
                            // the start becomes (8,1,12).
                            AcDbg.Point3d zStart =
                                _vertices.OrderBy(k => Math.Pow(k.X - startPt.X, 2) + Math.Pow(k.Y - startPt.Y, 2)).First<AcDbg.Point3d>();
                            startPt = new AcDbg.Point3d(startPt.X, startPt.Y, zStart.Z);
                            // _start holds the chosen start while the end point is being picked.
                            _start = startPt;
                            ppo = new AcEd.PromptPointOptions("\nEnding point");
                            ppr = doc.Editor.GetPoint(ppo);
                            if (ppr.Status != AcEd.PromptStatus.OK)
                            {
                                doc.Editor.PointMonitor -= Editor_PointMonitor;
                                return;
                            }
                            endPt = ppr.Value;
                            // Same nearest-vertex Z rule for the end point.
                            AcDbg.Point3d zEnd =
                                _vertices.OrderBy(k => Math.Pow(k.X - endPt.X, 2) + Math.Pow(k.Y - endPt.Y, 2)).First<AcDbg.Point3d>();
                            endPt = new AcDbg.Point3d(endPt.X, endPt.Y, zEnd.Z);


                            // Detaches the monitor and resets its shared state now that both
                            // points are known.
                            doc.Editor.PointMonitor -= Editor_PointMonitor;
                            _featureline = null;
                            _vertices = new List<AcDbg.Point3d>();
                            _start = null;
                            SurfaceCmd.ClearTransientGraphics();
                        }
                        // A number here is a horizontal offset; the to Edgeline keyword instead
                        // switches to offsetting toward a picked line, arc or polyline and leaves
                        // xyOff at 0.
                        AcEd.PromptDoubleOptions pDblOpts =
                            new AcEd.PromptDoubleOptions("\nEnter offset in XY plane to right");
                        pDblOpts.Keywords.Add("to Edgeline");
                        AcEd.PromptDoubleResult pDblRes = doc.Editor.GetDouble(pDblOpts);
                        // Only a number or the keyword lets the option continue; any other status
                        // ends the command.
                        if (pDblRes.Status != AcEd.PromptStatus.OK && pDblRes.Status != AcEd.PromptStatus.Keyword)
                        {
                            doc.Editor.PointMonitor -= Editor_PointMonitor;
                            return;
                        }

                        double xyOff = 0;
                        // eid stays Null unless an edge is picked; it also decides whether
                        // useReference is offered below.
                        AcDb.ObjectId eid = AcDb.ObjectId.Null;
                        if (pDblRes.Status == AcEd.PromptStatus.Keyword)
                        {
                            //Pick edge
                            AcEd.PromptEntityOptions peoEdge =
                                new AcEd.PromptEntityOptions("\nPick line/arc/polyline edge");
                            peoEdge.SetRejectMessage("\nMust pick LINE, ARC or POLYLINE entity!!!");
                            peoEdge.AddAllowedClass(typeof(AcDb.Line), true);
                            peoEdge.AddAllowedClass(typeof(AcDb.Arc), true);
                            peoEdge.AddAllowedClass(typeof(AcDb.Polyline), true);
                            AcEd.PromptEntityResult perEdge = doc.Editor.GetEntity(peoEdge);
                            if (perEdge.Status != AcEd.PromptStatus.OK)
                            {
                                doc.Editor.PointMonitor -= Editor_PointMonitor;
                                return;
                            }
                            eid = perEdge.ObjectId;
                        }
                        else
                        {
                            xyOff = pDblRes.Value;
                        }

                        // keyReply records the last chosen elevation mode and is shown as the
                        // default; it starts as Zaxis, so a plain number is read as an elevation
                        // difference.
                        string keyReply = "Zaxis";
                        string sPrompt = "\nEnter elevation difference";
                        double off = 0;
                        // Choosing a mode keyword updates the prompt and asks again, so the user
                        // can switch modes before typing a value; a number ends the loop and is
                        // read by the last mode chosen.
                        while (true)
                        {
                            pDblOpts =
                                new AcEd.PromptDoubleOptions(sPrompt);
                            pDblOpts.Keywords.Add("Zaxis");
                            pDblOpts.Keywords.Add("Grade(%)");
                            pDblOpts.Keywords.Add("Slope(v:h)");
                            // useReference is offered only when an edge was picked.
                            if (eid != AcDb.ObjectId.Null) pDblOpts.Keywords.Add("useReference");
                            pDblOpts.Keywords.Default = keyReply;
                            pDblOpts.AppendKeywordsToMessage = true;
                            pDblRes = doc.Editor.GetDouble(pDblOpts);
                            // Any status other than a number or keyword ends the command.
                            if (pDblRes.Status != AcEd.PromptStatus.OK && pDblRes.Status != AcEd.PromptStatus.Keyword)
                                return;
                            off = 0;
                            if (pDblRes.Status == AcEd.PromptStatus.Keyword)
                            {
                                keyReply = pDblRes.StringResult;
                                switch (keyReply)
                                {
                                    case "Zaxis":
                                        sPrompt = "\nEnter elevation difference";
                                        break;
                                    case "Grade(%)":
                                        sPrompt = "\nEnter grade value in %";
                                        break;
                                    case "Slope(v:h)":
                                        sPrompt = "\nEnter slope value 1:?";
                                        break;
                                    case "useReference":
                                        sPrompt = "\nPick reference featureline";
                                        break;
                                }

                                // Reference mode needs no number: the reference featureline id
                                // goes to _refId and off becomes NaN, which none of the mode
                                // checks below change, so NaN reaches the offset call.
                                if (sPrompt == "\nPick reference featureline")
                                {
                                    AcEd.PromptEntityOptions peoRef =
                                        new AcEd.PromptEntityOptions(sPrompt);
                                    peoRef.SetRejectMessage("\nMust pick 3DPOLYLINE entity!!!");
                                    peoRef.AddAllowedClass(typeof(AcDb.Polyline3d), true);
                                    AcEd.PromptEntityResult perRef = doc.Editor.GetEntity(peoRef);
                                    if (perRef.Status != AcEd.PromptStatus.OK) return;
                                    _refId = perRef.ObjectId;
                                    off = Double.NaN;
                                    break;
                                }
                            }
                            else
                                break;
                        }
                        // lGrade tells the offset routine that off came from a grade or slope
                        // rather than a direct elevation difference.
                        bool lGrade = false;
                        if (keyReply == "Zaxis") off = pDblRes.Value;
                        // Grade: with a horizontal offset the rise is grade times |xyOff| over
                        // 100, so 2% over 5 gives 0.1; in edge mode, with xyOff 0, the bare ratio
                        // 0.02 is passed instead.
                        if (keyReply == "Grade(%)")
                        {
                            if (xyOff != 0) off = pDblRes.Value * Math.Abs(xyOff) * 0.01;
                            else off = 0.01 * pDblRes.Value;
                            lGrade = true;
                        }
                        // Slope 1:h becomes a rise of |xyOff| divided by h, so 1:4 over 8 gives 2;
                        // in edge mode the ratio 1/h, 0.25 for 1:4, is passed.
                        if (keyReply == "Slope(v:h)")
                        {
                            if (xyOff != 0) off = (1 / pDblRes.Value) * Math.Abs(xyOff);
                            else off = 1 / pDblRes.Value;
                            lGrade = true;
                        }

                        // The undo mark pair brackets the offset so one undo step reverts it.
                        AcSm.Utils.SetUndoMark(true);
                        // Without picked points, the edge offset runs between the polyline's own
                        // start and end points while a numeric offset uses the overload without
                        // points; with picked points both routes receive startPt and endPt. xyOff
                        // is 0 either from the edge keyword or from a typed 0, and in the second
                        // case eid is still Null.
                        if (!longOffs)
                        {
                            if (xyOff == 0)
                            {
                                // The using block disposes this read-only transaction right after
                                // the two end points are read.
                                using (AcDb.Transaction acTrans2 = doc.Database.TransactionManager.StartTransaction())
                                {
                                    AcDb.Polyline3d fLine = (AcDb.Polyline3d)acTrans2.GetObject(fLineIId, AcDb.OpenMode.ForRead);
                                    startPt = fLine.StartPoint;
                                    endPt = fLine.EndPoint;
                                }
                                CSFeatureLine.OffsetFeatureLineToPolyline(fLineIId, eid, off, lGrade, startPt, endPt, true);
                            }
                            else
                                CSFeatureLine.OffsetFeatureLine(fLineIId, xyOff, off, false, true);
                        }
                        else
                        {
                            if (xyOff == 0)
                            {
                                CSFeatureLine.OffsetFeatureLineToPolyline(fLineIId, eid, off, lGrade, startPt, endPt, true);
                            }
                            else
                                CSFeatureLine.OffsetFeatureLine(fLineIId, xyOff, off, startPt, endPt, true);
                        }
                        AcSm.Utils.SetUndoMark(false);
                        break;
                    case "Join":
                        // Join: the second featureline is picked, then JoinFeatureLine gets the
                        // current one first and the added one second.
                        AcEd.PromptEntityOptions peo1 = new AcEd.PromptEntityOptions("\nPick featureline to add");
                        peo1.SetRejectMessage("Please select featureline 3d polyline entity!");
                        peo1.AddAllowedClass(typeof(AcDb.Polyline3d), true);
                        AcEd.PromptEntityResult per1 = doc.Editor.GetEntity(peo1);
                        if (per1.Status != AcEd.PromptStatus.OK)
                        {
                            doc.Editor.PointMonitor -= Editor_PointMonitor;
                            return;
                        }
                        AcDb.ObjectId fLineIId1 = per1.ObjectId;
                        AcSm.Utils.SetUndoMark(true);
                        CSFeatureLine.JoinFeatureLine(fLineIId, fLineIId1);
                        AcSm.Utils.SetUndoMark(false);
                        break;
                    case "Split": //Split
                        // The point monitor is attached only while the split point is picked; its
                        // shared state is cleared before the edit runs.
                        doc.Editor.PointMonitor += Editor_PointMonitor;

                        AcEd.PromptPointOptions ppo1 =
                                new AcEd.PromptPointOptions("\nSpliting point");
                        AcEd.PromptPointResult ppr1 = doc.Editor.GetPoint(ppo1);
                        if (ppr1.Status != AcEd.PromptStatus.OK)
                        {
                            doc.Editor.PointMonitor -= Editor_PointMonitor;
                            return;
                        }
                        AcDbg.Point3d splitPoint = ppr1.Value;
                        _start = splitPoint;
                        doc.Editor.PointMonitor -= Editor_PointMonitor;
                        _featureline = null;
                        _vertices = new List<AcDbg.Point3d>();
                        _start = null;
                        SurfaceCmd.ClearTransientGraphics();

                        AcSm.Utils.SetUndoMark(true);
                        // SplitFeatureLine receives the picked point as returned by the prompt.
                        CSFeatureLine.SplitFeatureLine(fLineIId, splitPoint);
                        AcSm.Utils.SetUndoMark(false);
                        break;
                    case "Insert": //Insert
                        // Insert follows the same pick-then-clear sequence as Split, then passes
                        // the picked point to InsertPointFeatureLine.
                        doc.Editor.PointMonitor += Editor_PointMonitor;
                        AcEd.PromptPointOptions ppo2 =
                            new AcEd.PromptPointOptions("\nInsert point at");
                        AcEd.PromptPointResult ppr2 = doc.Editor.GetPoint(ppo2);
                        if (ppr2.Status != AcEd.PromptStatus.OK)
                        {
                            doc.Editor.PointMonitor -= Editor_PointMonitor;
                            return;
                        }
                        AcDbg.Point3d insertPoint = ppr2.Value;
                        _start = insertPoint;
                        doc.Editor.PointMonitor -= Editor_PointMonitor;
                        _featureline = null;
                        _vertices = new List<AcDbg.Point3d>();
                        _start = null;
                        SurfaceCmd.ClearTransientGraphics();

                        AcSm.Utils.SetUndoMark(true);
                        CSFeatureLine.InsertPointFeatureLine(fLineIId, insertPoint);
                        AcSm.Utils.SetUndoMark(false);
                        break;
                    case "Reverse": //Reverse
                        AcSm.Utils.SetUndoMark(true);
                        // Reverse and islanD need no further input and act on the current
                        // featureline inside their own undo marks.
                        CSFeatureLine.ReverseFeatureLine(fLineIId, true);
                        AcSm.Utils.SetUndoMark(false);
                        break;
                    case "islanD":
                        AcSm.Utils.SetUndoMark(true);
                        CSFeatureLine.CreateIsland(fLineIId);
                        AcSm.Utils.SetUndoMark(false);
                        break;
                    case "Undo":
                        // Undo queues the UNDO command as a string instead of calling anything
                        // directly, and sets no undo mark of its own.
                        doc.SendStringToExecute("_UNDO ", true, false, false);
                        break;
                }

                // Before the next round, each arrow line from this round is removed from the
                // transient display and disposed, and both vertex lists are emptied.
                AcDbg.IntegerCollection ic = new AcDbg.IntegerCollection();
                if (dbc != null)
                    foreach (AcDb.DBObject dbo in dbc)
                    {
                        tm.EraseTransient(dbo, ic);
                        dbo.Dispose();
                    }

                _vertices.Clear();
                _vertices2.Clear();

                //Chọn featureline cần thay đổi
                AcEd.PromptEntityOptions peo3 = new AcEd.PromptEntityOptions("\nPick featureline");
                // Every round ends by picking a featureline again instead of reusing the previous
                // one; cancelling this pick ends the command, and the chosen line is loaded and
                // marked with arrows as at the start.
                peo3.SetRejectMessage("Please select featureline 3d polyline entity!");
                peo3.AddAllowedClass(typeof(AcDb.Polyline3d), true);
                AcEd.PromptEntityResult per3 = doc.Editor.GetEntity(peo3);
                if (per3.Status != AcEd.PromptStatus.OK) return;
                fLineIId = per3.ObjectId;
                AcDb.Transaction acTrans3 = doc.Database.TransactionManager.StartTransaction();
                _featureline = (AcDb.Polyline3d)acTrans3.GetObject(fLineIId, AcDb.OpenMode.ForRead);
                _vertices.Clear();
                foreach (AcDb.ObjectId oid in _featureline)
                {
                    AcDb.PolylineVertex3d v3d = (AcDb.PolylineVertex3d)acTrans3.GetObject(oid, AcDb.OpenMode.ForRead);
                    if (v3d.IsErased) continue;
                    _vertices.Add(v3d.Position);
                }
                acTrans3.Dispose();

                SurfaceCmd.ClearTransientGraphics();
                // A fresh collection replaces the disposed one so later cleanup only touches the
                // new arrows.
                dbc = new AcDb.DBObjectCollection();
                //Tạo arrow
                for (int i = 0; i < _vertices.Count - 1; i++)
                {
                    AcDbg.Point3d start = _vertices[i];
                    AcDbg.Point3d end = CsUtil.mid(start, _vertices[i + 1]);
                    double dist = 0.333 * start.DistanceTo(end);
                    AcDbg.Vector3d v = start.GetVectorTo(end);
                    v = v.RotateBy(135 * Math.PI / 180, AcDbg.Vector3d.ZAxis);
                    v = v.GetNormal();
                    AcDb.Line ln = new AcDb.Line(end.Add(v.MultiplyBy(dist)), end);
                    ln.Color = AcDbo.Color.FromRgb(0, 255, 0);
                    dbc.Add(ln);
                    tm.AddTransient(ln, AcGi.TransientDrawingMode.DirectShortTerm, 128, new AcDbg.IntegerCollection());

                    v = start.GetVectorTo(end);
                    v = v.RotateBy(-135 * Math.PI / 180, AcDbg.Vector3d.ZAxis);
                    v = v.GetNormal();
                    ln = new AcDb.Line(end.Add(v.MultiplyBy(dist)), end);
                    ln.Color = AcDbo.Color.FromRgb(0, 255, 0);
                    dbc.Add(ln);
                    tm.AddTransient(ln, AcGi.TransientDrawingMode.DirectShortTerm, 128, new AcDbg.IntegerCollection());
                }

                // Shows the same menu for the next round.
                pKeyRes = doc.Editor.GetKeywords(pKeyOpts);
            }
            // Final cleanup after eXit or cancel at the menu: erases and disposes the arrows still
            // shown and empties both vertex lists.
            AcDbg.IntegerCollection ic1 = new AcDbg.IntegerCollection();
            if(dbc != null)
                foreach(AcDb.DBObject dbo in dbc)
                {
                    tm.EraseTransient(dbo, ic1);
                    dbo.Dispose();
                }

            _vertices.Clear();
            _vertices2.Clear();
        }
    }
}
