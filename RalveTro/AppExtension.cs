/*
 * Connects an AutoCAD extension to the events of the active document and keeps drawing objects
 * that carry CECS/ELRILOR XData in step with the geometry they depend on. Initialize and
 * DocumentManager_DocumentActivated attach the handlers. When a modified object carries one of the
 * watched XData applications, db_ObjectModified adds its id to the shared static queue
 * objIds4Change and subscribes doc_CommandEnded. After the command, doc_CommandEnded walks that
 * queue in one transaction and rewrites leader texts, label blocks, alignments, profiles, faces
 * and section blocks. Doc_ImpliedSelectionChanged draws transient grids over selected section or
 * profile views and prints grade data, and ed_PointMonitorCDD builds the hover tooltip from the
 * same view XData. UpdateQSection and LineProfile rebuild a cross-section drawing by cutting 3D
 * faces with a section line.
 */
using System.Collections.Generic;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using AcadApp = Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.GraphicsInterface;
using BellaVan;
using LorraLix;
using Autodesk.AutoCAD.Windows;
using System.Windows.Forms;
using System.Diagnostics;
using System;
using System.Linq;
using CsUtil = BellaVan.CsUtil;

using Exception = System.Exception;

namespace RalveTro
{
    /// <summary>
    /// Holds only static state and static or instance event handlers. AutoCAD creates the instance
    /// and calls Initialize on load and Terminate on unload, so every per-document subscription
    /// starts from those two methods or from the activation handler.
    /// </summary>
    public class AppExtension : IExtensionApplication
    {


        #region Dynamic variables
        /// <summary>
        /// Consumes exactly one ObjectModified notification. doc_CommandEnded sets it after it
        /// writes a leader, a label block or a polyline. The next db_ObjectModified call clears it
        /// and returns before any filtering, so the object it happens to receive is not queued,
        /// whatever that object is.
        /// </summary>
        static public bool _skipEvent = false;
        /// <summary>
        /// Master switch for the dynamic update. While it is false, db_ObjectModified and
        /// doc_CommandEnded both return at once, so nothing is queued and nothing is rebuilt.
        /// </summary>
        static public bool _Dynamic = true;
        #endregion
        #region listed modifications
        /// <summary>
        /// Queue of object ids waiting to be rebuilt when the current command ends.
        /// db_ObjectModified fills it without duplicates and puts alignment polylines first, and
        /// doc_CommandEnded drains and clears it. The activation handler replaces it, which drops
        /// anything queued for the document that was active before.
        /// </summary>
        static public ObjectIdCollection objIds4Change;
        #endregion


        /// <summary>
        /// Subscribes only the document that is active at load time. Documents that become active
        /// later get the same database, selection and command handlers from
        /// DocumentManager_DocumentActivated.
        /// </summary>
        void IExtensionApplication.Initialize()
        {
            Document doc = AcadApp.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // Here the tooltip monitor is attached unconditionally. The activation handler
            // attaches it only when BellaVan._ToolTip is set.
            ed.PointMonitor += new PointMonitorEventHandler(ed_PointMonitorCDD);
            AcadApp.Application.DocumentManager.DocumentActivated += DocumentManager_DocumentActivated;
            AcadApp.Application.DocumentManager.DocumentToBeDestroyed += DocumentManager_DocumentToBeDestroyed;

            // The queue must exist before db_ObjectModified is attached, because that handler
            // calls Contains and Add on it.
            objIds4Change = new ObjectIdCollection();
            db.ObjectModified += db_ObjectModified;

            doc.ImpliedSelectionChanged += Doc_ImpliedSelectionChanged;
            doc.CommandWillStart += Doc_CommandWillStart;

            // USERI4 is written here at load and again on every document activation. The partial
            // menu is loaded once, by its group name.
            AcadApp.Application.SetSystemVariable("USERI4", 2);
            AcadApp.Application.LoadPartialMenu("CECS3");

        }

        /// <summary>
        /// Returns when the event carries no added set. Otherwise it passes the ids array to
        /// SetImpliedSelection, which makes those objects the pickfirst selection.
        /// </summary>
        private void Editor_SelectionAdded(object sender, SelectionAddedEventArgs e)
        {
            Document doc = AcadApp.Application.DocumentManager.MdiActiveDocument;
            SelectionSet ss = e.AddedObjects;
            if (ss == null)
                return;
            ObjectId[] ids = ss.GetObjectIds();
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i].ObjectClass.DxfName.ToString() == "LINE")
                {
                    ids[i] = ids[i++];
                    i--;
                }
            }
            doc.Editor.SetImpliedSelection(ids);
        }


        /// <summary>
        /// Diagnostic only. It writes the global command name to the debug output and changes no
        /// state.
        /// </summary>
        private void Doc_CommandWillStart(object sender, CommandEventArgs e)
        {
            Debug.WriteLine("Command " + e.GlobalCommandName + " is about to start!");
        }

        /// <summary>
        /// Audits the active document's database. Only AutoCAD runtime exceptions are caught and
        /// written to debug output, so any other exception leaves the handler.
        /// </summary>
        private void Db_BeginSave(object sender, DatabaseIOEventArgs e)
        {
            try
            {
                Document doc = AcadApp.Application.DocumentManager.MdiActiveDocument;
                AcadApp.DatabaseExtension.Audit(doc.Database, false, false);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Debug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Removes empty groups. It locks the document because it opens the group dictionary and
        /// the groups for write from inside an event.
        /// </summary>
        private void Db_ObjectErased(object sender, ObjectErasedEventArgs e)
        {
            Document doc = AcadApp.Application.DocumentManager.MdiActiveDocument;
            using (AcadApp.DocumentLock l = doc.LockDocument())
            {
                using (Transaction t = doc.Database.TransactionManager.StartTransaction())
                {
                    DBDictionary dict = t.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
                    foreach (DBDictionaryEntry entry in dict)
                    {
                        ObjectId id = entry.Value;
                        Group gr = (Group)t.GetObject(id, OpenMode.ForWrite);
                        string desc = gr.Description;
                        // Only groups whose description contains "CS__" and that are not already
                        // erased are candidates. A group that still lists any entity id is skipped
                        // by the next line, so only empty ones get erased.
                        if (desc.Contains("CS__") && !gr.IsErased)
                        {
                            if (gr.GetAllEntityIds().Length > 0) continue;
                            // An erase failure is swallowed, so one group that can't be erased
                            // does not stop the scan of the rest of the dictionary.
                            try
                            {
                                gr.Erase();
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    // Committing makes the erasures permanent. Without it the transaction would be
                    // aborted on dispose and every erased group would come back.
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Echoes to the command line the handle of each object opened for write. The null check
        /// covers notifications that carry no object.
        /// </summary>
        private void Db_ObjectOpenedForModify(object sender, ObjectEventArgs e)
        {
            if (e.DBObject != null)
            {
                AcadApp.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                    "\n{0} object to be modified!", e.DBObject.Handle.ToString());
            }
        }



        /// <summary>
        /// Reacts to every change of the pickfirst set. A non-empty selection gives section views a
        /// full grid, gives profile views horizontal lines, and prints grades for grouped profile
        /// geometry. An empty or cancelled selection resets the shared smart-data state and removes
        /// the station/offset monitor. Several branches return early, which ends the whole handler
        /// and not just the current object.
        /// </summary>
        private void Doc_ImpliedSelectionChanged(object sender, EventArgs e)
        {
            PlanCommand.ClearTransientGraphics(); PlanCommand._transientgraphics = new List<Drawable>(); // not to overlap
            // Old grids are removed before the quiescence check. So even a selection change during
            // a command clears the previous transients, while new ones are only drawn when the
            // editor is idle.
            if (!(sender as Document).Editor.IsQuiescent) return;
            // These counters cap the views that get drawn. After 10 section views, or 4 profile
            // views, the handler returns, and the remaining selected objects get no grid, no group
            // check and no screen update.
            int maxsnapshow = 10; int snapshowval = 0;
            int maxprofshow = 4; int profshowval = 0;

            Document doc = AcadApp.Application.DocumentManager.MdiActiveDocument;

            PromptSelectionResult r = (sender as Document).Editor.SelectImplied();



            if (r.Status == PromptStatus.OK) // display it
            {
                // plot4val grows only for objects that reach the end of the loop body. Because the
                // test is "greater than 25", 26 such objects are handled and the handler returns
                // at the start of the 27th.
                int maxplot = 25;
                int plot4val = 0;
                foreach (SelectedObject so in r.Value)
                {
                    if (plot4val > maxplot) return; // too much elements selected
                    Entity ent;
                    using (Transaction t = doc.Database.TransactionManager.StartTransaction())

                    {
                        BlockTableRecord btr = (BlockTableRecord)t.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                        ent = (Entity)t.GetObject(so.ObjectId, OpenMode.ForRead);

                        t.Commit();
                    }
                    // Only objects whose runtime type is exactly Polyline are read as views. A
                    // subclass would not match this type comparison.
                    if (ent.GetType() == typeof(Polyline))
                    {
                        // Section view XData layout, by index after the application name: 1 hcl
                        // name, 2 station, 3 reference, 4 section width, 5 left width, 6 right
                        // width, 7 reference elevation, 8 step. UpdateQSection writes the same
                        // layout and stores its vertical scale in slot 8, so the grid spacing here
                        // equals that scale.
                        ResultBuffer rb = ent.GetXDataForApplication("CECS_SectionView");
                        if (rb != null)
                        {
                            TypedValue[] tva = rb.AsArray();
                            rb.Dispose();
                            // The flag and the id list are read by ed_PointMonitorCDD, which then
                            // shows station and elevation while the cursor is over a view. They
                            // are reset in the else branch when the selection is cleared.
                            BellaVan.BellaVan._CECSSmartData = true;
                            // _selProfilIds is an array, so the new id is appended by copying
                            // through a list and writing a new array back.
                            List<ObjectId> tmp = BellaVan.BellaVan._selProfilIds.ToList();
                            tmp.Add(so.ObjectId);
                            BellaVan.BellaVan._selProfilIds = tmp.ToArray();
                            Entity ent2 = ent as Entity;
                            Point3d maxP = ent2.GeometricExtents.MaxPoint;
                            Point3d minP = ent2.GeometricExtents.MinPoint;
                            string hclname = tva[1].Value.ToString();
                            double Station = Double.Parse(tva[2].Value.ToString());
                            double refP = Double.Parse(tva[3].Value.ToString());
                            double secwi = Double.Parse(tva[4].Value.ToString());
                            double leftwi = Double.Parse(tva[5].Value.ToString());
                            double rightwi = Double.Parse(tva[6].Value.ToString());
                            double refEl = Double.Parse(tva[7].Value.ToString());
                            double step = Double.Parse(tva[8].Value.ToString());
                            var hclRec = PlanCommand.GetHclFromXrecord(hclname);
                            PlanCommand._activehcl = hclRec;
                            TransientManager tsm = TransientManager.CurrentTransientManager;

                            // Draws horizontal lines at every whole multiple of step above the
                            // bottom edge, leaving out the bottom itself. For example, a height of
                            // 12 with step 5 gives a = 1 and 2, which puts lines at minP.Y + 5 and
                            // minP.Y + 10.
                            for (int a = 1; a <= ((maxP.Y - minP.Y) / step); a++)
                            {
                                Autodesk.AutoCAD.DatabaseServices.Line ln = new Autodesk.AutoCAD.DatabaseServices.Line
                                    (new Point3d(minP.X, minP.Y + a * step, 0), new Point3d(maxP.X, minP.Y + a * step, 0));
                                ln.ColorIndex = 250;
                                PlanCommand._transientgraphics.Add(ln);
                                // Every line is also kept in PlanCommand._transientgraphics,
                                // because PlanCommand.ClearTransientGraphics can only remove
                                // transients from that list.
                                tsm.AddTransient(ln, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection()); //show curve in transient


                            }
                            // Vertical lines are spaced one drawing unit apart on both sides of
                            // the x position minP.X + rightwi, and that position itself gets no
                            // line. With rightwi 3, this loop draws x = minP.X + 2, + 1 and + 0.
                            for (int i = 1; i <= rightwi; i++)
                            {
                                Autodesk.AutoCAD.DatabaseServices.Line ln = new Autodesk.AutoCAD.DatabaseServices.Line
                                    (new Point3d(minP.X + rightwi - i, minP.Y, 0), new Point3d(minP.X + rightwi - i, maxP.Y, 0));
                                ln.ColorIndex = 250;
                                PlanCommand._transientgraphics.Add(ln);
                                tsm.AddTransient(ln, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection()); //show curve in transient


                            }
                            // Lines continue to the right of the same x position. With rightwi 3
                            // and leftwi 2, they fall at minP.X + 4 and + 5.
                            for (int i = 1; i <= leftwi; i++)
                            {
                                Autodesk.AutoCAD.DatabaseServices.Line ln = new Autodesk.AutoCAD.DatabaseServices.Line
                                    (new Point3d(minP.X + rightwi + i, minP.Y, 0), new Point3d(minP.X + rightwi + i, maxP.Y, 0));
                                ln.ColorIndex = 250;
                                PlanCommand._transientgraphics.Add(ln);
                                tsm.AddTransient(ln, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection()); //show curve in transient


                            }

                            snapshowval++;
                            if (snapshowval == maxsnapshow) return;
                        }
                        else if (ent.GetXDataForApplication("CECS_ProfileView") != null)
                        {
                            // Profile view XData layout: 1 hcl name, 2 vcl name, 3 start station,
                            // 4 reference elevation, 5 step. Slot 5 is used both as the horizontal
                            // grid spacing here and as the vertical scale in the grade and tooltip
                            // code.
                            rb = ent.GetXDataForApplication("CECS_ProfileView");
                            if (rb != null)
                            {
                                TypedValue[] tva = rb.AsArray();
                                rb.Dispose();
                                BellaVan.BellaVan._CECSSmartData = true;
                                List<ObjectId> tmp = BellaVan.BellaVan._selProfilIds.ToList();
                                tmp.Add(so.ObjectId);
                                BellaVan.BellaVan._selProfilIds = tmp.ToArray();
                                Entity ent2 = ent as Entity;
                                Point3d maxP = ent2.GeometricExtents.MaxPoint;
                                Point3d minP = ent2.GeometricExtents.MinPoint;
                                string hclname = tva[1].Value.ToString();

                                string vclname = tva[2].Value.ToString();
                                double Station = Double.Parse(tva[3].Value.ToString());
                                double refP = Double.Parse(tva[4].Value.ToString());
                                double step = Double.Parse(tva[5].Value.ToString());
                                var hclRec = PlanCommand.GetHclFromXrecord(hclname);
                                PlanCommand._activehcl = hclRec;

                                TransientManager tsm = TransientManager.CurrentTransientManager;

                                // Only horizontal lines are drawn for a profile view, with the
                                // same spacing rule as for sections.
                                for (int a = 1; a <= ((maxP.Y - minP.Y) / step); a++)
                                {
                                    Autodesk.AutoCAD.DatabaseServices.Line ln = new Autodesk.AutoCAD.DatabaseServices.Line
                                        (new Point3d(minP.X, minP.Y + a * step, 0), new Point3d(maxP.X, minP.Y + a * step, 0));
                                    ln.ColorIndex = 250;
                                    PlanCommand._transientgraphics.Add(ln);
                                    tsm.AddTransient(ln, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection()); //show curve in transient


                                }


                            }
                            // The counter grows for every polyline that has profile view XData but
                            // no section view XData.
                            profshowval++;
                            if (profshowval == maxprofshow) return;
                        }



                    }
                    // detect alignment assigned to polyline
                    if (BellaVan.BellaVan.GetGroupsForObjectId(ent.ObjectId).Length > 0)
                    {
                        // Group-based branches. The first group that carries CS_Alignment XData,
                        // has a description starting with CS__ProfileViewAlignment, or carries
                        // ELRILOR__Surface XData decides the action, and each of these ends the
                        // handler.
                        Group gr = PlanCommand.GetGroupForObjectId(ent.ObjectId);

                        if (gr.GetXDataForApplication("CS_Alignment") != null)
                        {
                            string al_ref = gr.GetXDataForApplication("CS_Alignment").AsArray()[2].Value.ToString();
                            // The alignment name is taken from the group description: the second
                            // field between semicolons, after its equals sign. For example,
                            // "a;name=A1" gives "A1". A description without those separators
                            // throws here.
                            al_ref = gr.Description.Split(';')[1].Split('=')[1];
                            PlanCommand._activehcl = PlanCommand.GetHclFromXrecord(al_ref);
                            // When BellaVan finds a profile for the alignment, it is kept in
                            // PlanCommand._profOkvir. Otherwise the previous value stays.
                            var _ent = BellaVan.BellaVan.GetProfileForAlignment(al_ref);
                            bool isfound = _ent != null;
                            if (isfound) PlanCommand._profOkvir = _ent as Polyline;
                            if (PlanCommand._activehcl != null)
                            {
                                // The flag stops the station/offset monitor from being attached
                                // more than once. It is cleared together with the removal in the
                                // empty-selection branch.
                                if (!PlanCommand._StatOffsetMonitorActive)
                                {
                                    doc.Editor.PointMonitor += new PointMonitorEventHandler(PlanCommand.ed_PointMonitorStationOffset);
                                    PlanCommand._StatOffsetMonitorActive = true;
                                }
                            }
                            return;
                        }
                        else if ((gr.Description.Length > ("CS__ProfileViewAlignment").Length) && (gr.Description.Substring(0, ("CS__ProfileViewAlignment").Length) == "CS__ProfileViewAlignment"))
                        {
                            // Finds the profile view under the start point of the selected curve.
                            // Without a view, or without profile view XData, nothing is printed.
                            var _ent = BellaVan.BellaVan.GetProfileForPoint(((ent as Curve).StartPoint), false);
                            if (_ent == null)
                                return;
                            if (_ent.GetXDataForApplication("CECS_ProfileView") == null) return;
                            var tva = _ent.GetXDataForApplication("CECS_ProfileView").AsArray();
                            // Slot 5 is the vertical scale of the view. Dividing by it turns the
                            // grade measured on the drawing into a real grade: for a drawing grade
                            // of 0.2 and a step of 10, the message shows 2.000%.
                            double step = Double.Parse(tva[5].Value.ToString());
                            double refel = Double.Parse(tva[4].Value.ToString());
                            double staref = Double.Parse(tva[3].Value.ToString());

                            string al_ref = gr.Description.Split(';')[1].Split('=')[1];
                            if (ent.GetType() == typeof(Polyline))
                            {
                                Polyline pl = (Polyline)ent;
                                // DUCKPROF holds strings: 1 Rv, 2 tangent printed as Tg, 3 A
                                // printed as a percentage, 4 Ymax. Slot 5 holds the point where
                                // the two grades meet, and the grades on each side of it are
                                // measured from the polyline's start and end points to that point.
                                ResultBuffer prf = ent.GetXDataForApplication("DUCKPROF");
                                if (prf == null) return;
                                tva = prf.AsArray();
                                double A = 0, Rv = 0, x = 0, y = 0;
                                string tmpstr = (string)tva[1].Value;
                                Rv = Convert.ToDouble(tmpstr);
                                tmpstr = (string)tva[2].Value;
                                x = Convert.ToDouble(tmpstr);

                                tmpstr = (string)tva[3].Value;
                                A = Convert.ToDouble(tmpstr);
                                tmpstr = (string)tva[4].Value;
                                y = Convert.ToDouble(tmpstr);

                                var tol = (Point3d)tva[5].Value;
                                var r1 = BellaVan.CsUtil.grade(pl.StartPoint, tol, false) / step;
                                var r2 = BellaVan.CsUtil.grade(tol, pl.EndPoint, false) / step;
                                doc.Editor.WriteMessage("\nRv={0:N2}  Tg={1:F2}  Ymax={2:F2}  Δi={3:F3}%  I1={4:F3}%  I2={5:F3}%\n", Rv, x, y, A * 100, r1 * 100, r2 * 100);
                            }
                            else
                            {

                                Autodesk.AutoCAD.DatabaseServices.Line pl = (Autodesk.AutoCAD.DatabaseServices.Line)ent;
                                var p1 = pl.StartPoint;
                                var p2 = pl.EndPoint;
                                // Orders the points so p1 is the left one, which makes the printed
                                // length p2.X - p1.X non-negative and measures the grade left to
                                // right. For example, a start of (10,5) and an end of (4,2) become
                                // p1 (4,2) and p2 (10,5), with L = 6.
                                if (p1.X > p2.X)
                                {
                                    p1 = (ent as Curve).EndPoint;
                                    p2 = (ent as Curve).StartPoint;
                                }
                                var r1 = BellaVan.CsUtil.grade(p1, p2, false) / step;

                                doc.Editor.WriteMessage("\nL={0:F2}  i={1:F3}%\n", p2.X - p1.X, r1 * 100);
                            }

                            return;
                        }
                        else if (gr.GetXDataForApplication("ELRILOR__Surface") != null)
                        {
                            // A surface group also ends the handler, so no screen update follows
                            // for it.
                            string styname = gr.GetXDataForApplication("ELRILOR__Surface").AsArray()[1].Value.ToString();

                            return;
                        }
                    }

                    // Counts toward the cap of 25 and refreshes the screen after each object, so
                    // grids appear as they are added.
                    plot4val++;
                    doc.Editor.UpdateScreen();
                }
            }
            else
            {
                // A non-OK result, such as a cleared selection, undoes everything the OK branch
                // set up: the smart-data flag, the id list, the station/offset monitor and both
                // transient lists.
                BellaVan.BellaVan._CECSSmartData = false;
                BellaVan.BellaVan._selProfilIds = new ObjectId[0];
                // Removing with a newly built delegate works, because delegates for the same
                // static method compare equal. When nothing was attached, the removal has no
                // effect.
                doc.Editor.PointMonitor -= new PointMonitorEventHandler(PlanCommand.ed_PointMonitorStationOffset);
                PlanCommand._StatOffsetMonitorActive = false;
                PlanCommand.ClearTransientGraphics(); PlanCommand._transientgraphics = new List<Drawable>(); // not to overlap
                SurfaceCmd.ClearTransientGraphics(); SurfaceCmd._transientgraphics = new DBObjectCollection(); // not to overlap
                doc.Editor.UpdateScreen();
            }
        }


        private void Ed_Rollover(object sender, RolloverEventArgs e)
        {
            Document doc = AcadApp.Application.DocumentManager.MdiActiveDocument;

            ObjectId id = e.Highlighted.GetObjectIds()[0];

        }

        /// <summary>
        /// On a double-click with the editor idle and exactly one object in the pickfirst set,
        /// shows a Windows Forms context menu at the clicked point. The menu holds an about entry,
        /// a separator and, for a Polyline, an extra entry.
        /// </summary>
        private void AcadApp_BeginDoubleClick(object sender, BeginDoubleClickEventArgs e)
        {
            Editor ed = (Editor)sender;

            Document doc = ed.Document;

            if (!ed.IsQuiescent)
                return;
            Autodesk.AutoCAD.Geometry.Point3d pw = e.Location;
            // Converts the world point of the click to viewport 0 screen coordinates and then to a
            // System.Drawing point, because the menu is placed in screen pixels.
            System.Drawing.Point pc = Autodesk.AutoCAD.ApplicationServices.Application.ToSystemDrawingPoint(ed.PointToScreen(pw, 0));
            PromptSelectionResult r = ed.SelectImplied();
            if (r.Value.Count == 1)
            {
                ContextMenu cm = new ContextMenu();
                System.Windows.Forms.MenuItem item = new System.Windows.Forms.MenuItem("CECS 3");
                cm.MenuItems.Add(item);
                item.Click += (o, ee) => { AcadApp.Application.ShowAlertDialog("CECS.NET\nby\nExample Works, 2020."); };
                // A MenuItem whose caption is "-" is drawn by Windows Forms as a separator line.
                item = new System.Windows.Forms.MenuItem("-");
                cm.MenuItems.Add(item);
                // The transaction only reads the object type. Disposing it without a commit aborts
                // it, and since nothing was written nothing is lost.
                Transaction trans = doc.Database.TransactionManager.StartTransaction();
                var ent = (Entity)trans.GetObject(r.Value.GetObjectIds()[0], OpenMode.ForRead);
                if (ent.GetType() == typeof(Polyline))
                {
                    item = new System.Windows.Forms.MenuItem("Polyline");
                    cm.MenuItems.Add(item);
                    item.Click += (o, ee) => { AcadApp.Application.ShowAlertDialog("Polyline selected..."); };
                }
                trans.Dispose();
                Pane myPane = new Pane();

                 myPane.DisplayContextMenu(cm, pc);


            }
        }

        /// <summary>
        /// Detaches the tooltip monitor from the active document's editor before a document is
        /// closed.
        /// </summary>
        private void DocumentManager_DocumentToBeDestroyed(object sender, DocumentCollectionEventArgs e)
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            ed.PointMonitor -=
                           new PointMonitorEventHandler(ed_PointMonitorCDD);

        }

        /// <summary>
        /// Gives the newly active document the same handlers that Initialize attached for the first
        /// one. The tooltip monitor is attached only when BellaVan._ToolTip is set. A fresh queue
        /// is created first, so ids queued while another document was active are dropped.
        /// </summary>
        private void DocumentManager_DocumentActivated(object sender, DocumentCollectionEventArgs e)
        {
            Document doc = AcadApp.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            if (BellaVan.BellaVan._ToolTip)
                ed.PointMonitor +=
                            new PointMonitorEventHandler(ed_PointMonitorCDD);
            doc.ImpliedSelectionChanged += Doc_ImpliedSelectionChanged;
            objIds4Change = new ObjectIdCollection();
            db.ObjectModified += db_ObjectModified;
            doc.CommandWillStart += Doc_CommandWillStart;

            AcadApp.Application.SetSystemVariable("USERI4", 2);
        }

        /// <summary>
        /// Detaches the tooltip, modification and selection handlers from the document that is
        /// active at unload. TurnForcedPickOn switches the editor's forced pick mode back on.
        /// </summary>
        void IExtensionApplication.Terminate()
        {

            Editor ed = AcadApp.Application.DocumentManager.MdiActiveDocument.Editor;
            ed.TurnForcedPickOn();
            ed.PointMonitor -=
                               new PointMonitorEventHandler(ed_PointMonitorCDD);

            AcadApp.Application.DocumentManager.MdiActiveDocument.Database.ObjectModified -= db_ObjectModified;
            AcadApp.Application.DocumentManager.MdiActiveDocument.ImpliedSelectionChanged -= Doc_ImpliedSelectionChanged;

        }


        /// <summary>
        /// Runs for every modified object in the subscribed database, and runs in this order: the
        /// master switch, the one-shot skip, the XData filter and the queue. The handler only
        /// records ids. The real work runs in doc_CommandEnded, once the command that caused the
        /// change is over.
        /// </summary>
        public static void db_ObjectModified(object sender, ObjectEventArgs e)
        {
            if (!_Dynamic) return;// turned off
            Document doc = AcadApp.Application.DocumentManager.MdiActiveDocument;

            // The skip flag is consumed before the XData filter, so whichever modification comes
            // next clears it, even one on an object this code would ignore.
            if (_skipEvent)
            {
                _skipEvent = false;
                return;
            }


            // Queues the object only when it carries XData for at least one of these nine
            // applications. Without the XData an application asks for, the call returns null.
            if ((e.DBObject.GetXDataForApplication("CECS_StationOffset") == null)
                && (e.DBObject.GetXDataForApplication("CECS_StationElevation") == null)
                && (e.DBObject.GetXDataForApplication("ELRILOR_LayoutLabel") == null)
                && (e.DBObject.GetXDataForApplication("CECS_ProfileLabel") == null)
                && (e.DBObject.GetXDataForApplication("ELRILOR_Coordinates") == null)
                && (e.DBObject.GetXDataForApplication("CECS_DynamicHcl") == null)
                && (e.DBObject.GetXDataForApplication("CECS_DynamicVcl") == null)
                && (e.DBObject.GetXDataForApplication("CECS_LayerWorks") == null)
                && (e.DBObject.GetXDataForApplication("CECS_QSection") == null)) return;



            // to ignore multiple events
            if (!objIds4Change.Contains(e.DBObject.ObjectId))
            {

                // Alignment polylines go to the front of the queue and everything else to the
                // back. For example, a queue of [label1, label2] becomes [hcl, label1, label2], so
                // the alignment is recalculated before labels in the same pass are rebuilt.
                if (e.DBObject.GetXDataForApplication("CECS_DynamicHcl") == null)
                {
                    objIds4Change.Add(e.DBObject.ObjectId);
                }
                else
                {
                    objIds4Change.Insert(0, e.DBObject.ObjectId); // insert to start
                }
            }

            // The subscription is made for every qualifying modification, even when the id was
            // already queued. doc_CommandEnded removes one subscription each time it runs its
            // pass.
            doc.CommandEnded += doc_CommandEnded;


        }

        /// <summary>
        /// Processes the queued ids after a command ends. It locks the document, opens a single
        /// transaction, chooses a rebuild by the exact runtime type of each object, commits, and
        /// clears the queue.
        /// </summary>
        public static void doc_CommandEnded(object sender, CommandEventArgs e)
        {
            if (!_Dynamic) return;// turned off
            // These commands discard the queue without rebuilding anything. The return comes
            // before the handler unsubscribes itself, so it stays attached and runs again after
            // the next command.
            if ((e.GlobalCommandName == "QUIT") || (e.GlobalCommandName == "CECSEXPLORER") || (e.GlobalCommandName == "SAVEAS") || (e.GlobalCommandName == "QSAVE")
                || (e.GlobalCommandName == "MLEADERSTYLE") || (e.GlobalCommandName == "LABELPROFILE") || (e.GlobalCommandName == "PASTECLIP") || (e.GlobalCommandName == "PASTEORIG"))
            {
                objIds4Change.Clear();
                return;
            }



            PlanCommand.ClearTransientGraphics(); PlanCommand._transientgraphics = new List<Drawable>(); // not to overlap
            SurfaceCmd.ClearTransientGraphics(); SurfaceCmd._transientgraphics = new DBObjectCollection(); // not to overlap



            Document doc = AcadApp.Application.DocumentManager.MdiActiveDocument;
            // Unsubscribes before the pass, so writes made during the pass do not run a new pass
            // when the next command ends unless db_ObjectModified subscribes again.
            doc.CommandEnded -= doc_CommandEnded;
            // The pass writes to the database after the command is over, so it takes an explicit
            // document lock.
            using (DocumentLock l = doc.LockDocument())
            {
                using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
                {

                    foreach (ObjectId id in objIds4Change)
                    {
                        if (id.IsErased) continue; // an erased label has nothing to update
                        // The object is opened for write here. The branches below open the same id
                        // again in the same transaction, which returns this same object.
                        var ent = (Entity)trans.GetObject(id, OpenMode.ForWrite);
                        var ent_type = ent.GetType();
                        if (ent_type == typeof(MLeader))
                        {
                            // Leader labels: the anchor is the first vertex of leader 0. The
                            // station/offset, station/elevation and coordinate texts are each
                            // rebuilt from that point when the matching XData is present.
                            MLeader ml = (MLeader)trans.GetObject(id, OpenMode.ForRead);
                            try
                            {
                                ml.UpgradeOpen();
                                Point3d ptLeader = ml.GetFirstVertex(0);
                                ResultBuffer rb = ml.GetXDataForApplication("CECS_StationOffset");
                                if (rb != null)
                                {
                                    TypedValue[] tva = rb.AsArray();
                                    rb.Dispose();
                                    var hcl = PlanCommand.GetHclFromXrecord(tva[1].Value.ToString());
                                    double thestation = 0;
                                    double theoffset = 0;
                                    // BellaVan.GetStationOffsetHcl fills the station and offset
                                    // for the anchor point against the hcl found by name in slot
                                    // 1.
                                    Point3d? ptOnAligmhemt = BellaVan.BellaVan.GetStationOffsetHcl(hcl, ptLeader, out thestation, out theoffset);
                                    MText mt = ml.MText;
                                    string sm = mt.Text.Split('/')[0];
                                    string sm_ = mt.Text.Split('/')[0];
                                    // Decimals are taken from the existing text before the slash.
                                    // For example, "123.456/7.89" gives 3, so the new station and
                                    // offset both use 3 places. A text with no decimal point gets
                                    // 2.
                                    int staindex = sm.Split('.').Length > 1 ? sm.Split('.')[1].Length : 2;

                                    mt.Contents = CsUtil.realtostat(thestation, staindex) + "/" + string.Format("{0:F" + staindex.ToString() + "}", theoffset);
                                    ml.MText = mt;
                                    // Marks the next ObjectModified notification to be skipped, so
                                    // one notification caused by writing the leader text is not
                                    // queued again.
                                    _skipEvent = true;
                                    mt.Dispose();
                                }
                                rb = ml.GetXDataForApplication("CECS_StationElevation");
                                if (rb != null)
                                {
                                    TypedValue[] tva = rb.AsArray();
                                    rb.Dispose();
                                    // Slot 1 holds the profile view handle as a hex string. For
                                    // example, "1A3" becomes handle 419. When the handle is not in
                                    // the database, the loop moves on to the next queued id, and
                                    // this leader's coordinate text is skipped too.
                                    Handle outHandle = new Handle(Convert.ToInt64((string)tva[1].Value, 16));
                                    ObjectId plId1 = new ObjectId();
                                    bool isfound = doc.Database.TryGetObjectId(outHandle, out plId1);
                                    if (!isfound) continue;
                                    double thestation = 0;
                                    double theelev = 2;
                                    double theoffset = 10;
                                    double refElev = 0;
                                    double refpath = 0;
                                    double refel = 0;
                                    double width = 10;
                                    double step = 0;
                                    Point3d stPt = Point3d.Origin;
                                    string al_ref = string.Empty;
                                    string sty_ref = "";
                                    string hclname = "";
                                    string vclname = "";
                                    using (Transaction trans2 = doc.Database.TransactionManager.StartTransaction())
                                    {

                                        var ent2 = (Entity)trans2.GetObject(plId1, OpenMode.ForRead);
                                        // continue inside the using block disposes trans2 and goes
                                        // on to the next queued id.
                                        if (ent2.GetXDataForApplication("CECS_ProfileView") == null)
                                            continue;
                                        var tva2 = ent2.GetXDataForApplication("CECS_ProfileView").AsArray();
                                        vclname = tva2[1].Value.ToString();
                                        hclname = tva2[2].Value.ToString();
                                        refpath = (double)tva2[3].Value;
                                        refel = (double)tva2[4].Value;
                                        width = (double)tva2[5].Value;
                                        stPt = ent2.GeometricExtents.MinPoint;
                                    }
                                    // Inverts the profile view mapping. For example, a view
                                    // minimum of (100,50), a leader at (130,70), a start station
                                    // of 1000, a reference elevation of 200 and a scale of 10 give
                                    // station 1030 and elevation 202.
                                    thestation = ptLeader.X - stPt.X + refpath;
                                    theelev = refel + (ptLeader.Y - stPt.Y) / width;
                                    MText mt = ml.MText;
                                    string sm = mt.Text.Split('/')[0];
                                    string sm_ = mt.Text.Split('/')[0];
                                    int staindex = sm.Split('.').Length > 1 ? sm.Split('.')[1].Length : 2;
                                    mt.Contents = CsUtil.realtostat(thestation, staindex) + "/" + string.Format("{0:F" + staindex.ToString() + "}", theelev);
                                    ml.MText = mt;
                                    _skipEvent = true;
                                    mt.Dispose();
                                }
                                rb = ml.GetXDataForApplication("ELRILOR_Coordinates");
                                if (rb != null)
                                {
                                    TypedValue[] tva = rb.AsArray();
                                    rb.Dispose();
                                    MText mt = ml.MText;
                                    // Coordinate labels: decimals come from the first paragraph,
                                    // which relies on '.' as the decimal separator. Three or more
                                    // paragraphs keep a Z line. With two or fewer, only X and Y
                                    // are written. N formatting adds group separators.
                                    string sm = mt.Text.Split('\r')[0];
                                    int staindex = sm.Split('.').Length > 1 ? sm.Split('.')[1].Length : 2;
                                    if (mt.Text.Split('\r').Length <= 2) mt.Contents = string.Format("X:{0:N" + staindex.ToString() + "}", ptLeader.X) + "\n" + string.Format("Y:{0:N" + staindex.ToString() + "}", ptLeader.Y);
                                    else mt.Contents = string.Format("X:{0:N" + staindex.ToString() + "}", ptLeader.X) + "\n" + string.Format("Y:{0:N" + staindex.ToString() + "}", ptLeader.Y) + "\n" + string.Format("Z:{0:N" + staindex.ToString() + "}", ptLeader.Z);
                                    ml.MText = mt;
                                    _skipEvent = true;
                                    mt.Dispose();
                                }
                            }
                            catch (Exception)
                            {


                            }
                        }
                        else if (ent_type == typeof(BlockReference))
                        {
                            // Layout label blocks: the block is snapped to the alignment direction
                            // at its own station, the LABEL_DOWN text is renewed, and, when the
                            // station text changed, every profile label linked to this block is
                            // moved along its profile view.
                            try //migration layout labels
                            {
                                BlockReference br = (BlockReference)trans.GetObject(id, OpenMode.ForWrite);
                                Point3d ptRefernece = br.Position;
                                ResultBuffer rb = br.GetXDataForApplication("ELRILOR_LayoutLabel");
                                if (rb != null)
                                {
                                    TypedValue[] tva = rb.AsArray();
                                    var hcl = PlanCommand.GetHclFromXrecord(tva[1].Value.ToString());
                                    double thestation = 0;
                                    double theoffset = 0;
                                    Vector3d direction = new Vector3d();
                                    // Station and offset are computed for the block position. The
                                    // point and direction at that station and offset are then
                                    // looked up again, and only the direction is used below.
                                    Point3d? ptOnAlignment = BellaVan.BellaVan.GetStationOffsetHcl(hcl, ptRefernece, out thestation, out theoffset);

                                    ptOnAlignment = BellaVan.BellaVan.FindPtByStationOffset(hcl, thestation, theoffset, ref direction);
                                    // The angle change is computed before Rotation is overwritten.
                                    // For example, an old rotation of 0.1 and a direction angle of
                                    // π/2 + 0.3 give a new rotation of 0.3 and a change of 0.2.
                                    double ang = direction.AngleOnPlane(new Plane()) - Math.PI / 2 - br.Rotation;
                                    br.Rotation = direction.AngleOnPlane(new Plane()) - Math.PI / 2;
                                    string valold = "";
                                    string valnew = "";
                                    foreach (ObjectId ao in br.AttributeCollection)
                                    {
                                        AttributeReference ar = (AttributeReference)trans.GetObject(ao, OpenMode.ForRead);
                                        ar.UpgradeOpen();
                                        // Setting Rotation on a block reference leaves its
                                        // attribute references in place, so each one is turned by
                                        // the same angle change around the block position.
                                        ar.TransformBy(Matrix3d.Rotation(ang, Vector3d.ZAxis, br.Position));
                                        if (ar.Tag == "LABEL_DOWN")
                                        {
                                            int staindex = ar.TextString.Split('.').Length > 1 ? ar.TextString.Split('.')[1].Length : 2;
                                            valold = ar.TextString;
                                            ar.TextString = CsUtil.realtostat(thestation, staindex);
                                            valnew = ar.TextString;
                                        }
                                    }
                                    // Linked profile labels move only when the station text really
                                    // changed. For example, "12.35" becoming "12.40" moves them,
                                    // but the same text does not.
                                    if (valold != valnew)
                                    {
                                        SelectionFilter sf = new SelectionFilter(new TypedValue[]{
                                            new TypedValue((int)DxfCode.ExtendedDataRegAppName, "CECS_ProfileLabel")
                                        });
                                        PromptSelectionResult psr = doc.Editor.SelectAll(sf);
                                        if (psr.Value != null)
                                            foreach (ObjectId id2 in psr.Value.GetObjectIds())
                                            {
                                                Entity ent22 = (Entity)trans.GetObject(id2, OpenMode.ForRead);
                                                // A profile label belongs to this layout label when
                                                // its CECS_ProfileLabel slot 2 equals this block's
                                                // handle as a hex string.
                                                if ((ent22.GetXDataForApplication("CECS_ProfileLabel").AsArray().Length > 2) &&

                                                ent22.GetXDataForApplication("CECS_ProfileLabel").AsArray()[2].Value.ToString() == br.Handle.ToString())
                                                {
                                                    BlockReference br2 = (BlockReference)ent22;
                                                    rb = br2.GetXDataForApplication("CECS_ProfileLabel");
                                                    tva = rb.AsArray();

                                                    Handle outHandle = new Handle(Convert.ToInt64((string)tva[1].Value, 16));
                                                    ObjectId plId1 = doc.Database.GetObjectId(false, outHandle, 0);
                                                    double theelev = 2;
                                                    double theoffset2 = 10;
                                                    double refElev = 0;
                                                    double refpath = 0;
                                                    double refel = 0;
                                                    double width = 10;
                                                    double step = 0;
                                                    Point3d stPt = Point3d.Origin;
                                                    string al_ref = string.Empty;
                                                    string sty_ref = "";
                                                    string hclname = "";
                                                    string vclname = "";
                                                    using (Transaction trans2 = doc.Database.TransactionManager.StartTransaction())
                                                    {

                                                        var ent2 = (Entity)trans2.GetObject(plId1, OpenMode.ForRead);
                                                        if (ent2.GetXDataForApplication("CECS_ProfileView") == null)
                                                            continue;
                                                        var tva2 = ent2.GetXDataForApplication("CECS_ProfileView").AsArray();
                                                        hclname = tva2[1].Value.ToString();
                                                        vclname = tva2[2].Value.ToString();
                                                        refpath = (double)tva2[3].Value;
                                                        refel = (double)tva2[4].Value;
                                                        width = (double)tva2[5].Value;
                                                        stPt = ent2.GeometricExtents.MinPoint;
                                                    }
                                                    br2.UpgradeOpen();
                                                    // This is the inverse of the station formula at the
                                                    // profile view: X = view minimum X + station - start
                                                    // station. For example, 100 + 1030 - 1000 puts the
                                                    // label at X 130. Y stays unchanged.
                                                    double valuest = stPt.X + thestation - refpath;
                                                    Point3d bldpt = br2.Position;
                                                    Vector3d vektor = (new Point3d(valuest, bldpt.Y, 0)) - br2.Position;
                                                    br2.Position = new Point3d(stPt.X + thestation - refpath, bldpt.Y, 0);

                                                    foreach (ObjectId ao in br2.AttributeCollection)
                                                    {
                                                        AttributeReference ar = (AttributeReference)trans.GetObject(ao, OpenMode.ForRead);
                                                        ar.UpgradeOpen();

                                                        // Attributes follow a change of Position only when
                                                        // they are moved, so each one gets the same
                                                        // displacement as the block.
                                                        ar.TransformBy(Matrix3d.Displacement(vektor));
                                                        if (ar.Tag == "STAC")
                                                        {
                                                            int staindex = ar.TextString.Split('.').Length > 1 ? ar.TextString.Split('.')[1].Length : 2;
                                                            ar.TextString = CsUtil.realtostat(thestation, staindex);

                                                        }

                                                    }
                                                }
                                            }
                                    }
                                }

                                // Profile label blocks: STAC and ELEV are recomputed from the
                                // block position in its profile view, with the same formulas as
                                // for station/elevation leaders, and each keeps the decimal count
                                // of its current text.
                                rb = br.GetXDataForApplication("CECS_ProfileLabel");
                                if (rb != null)
                                {
                                    TypedValue[] tva = rb.AsArray();
                                    Handle outHandle = new Handle(Convert.ToInt64((string)tva[1].Value, 16));
                                    ObjectId plId1 = doc.Database.GetObjectId(false, outHandle, 0);
                                    double thestation = 0;
                                    double theelev = 2;
                                    double theoffset = 10;
                                    double refElev = 0;
                                    double refpath = 0;
                                    double refel = 0;
                                    double width = 10;
                                    double step = 0;
                                    Point3d stPt = Point3d.Origin;
                                    string al_ref = string.Empty;
                                    string sty_ref = "";
                                    string hclname = "";
                                    string vclname = "";
                                    using (Transaction trans2 = doc.Database.TransactionManager.StartTransaction())
                                    {

                                        var ent2 = (Entity)trans2.GetObject(plId1, OpenMode.ForRead);
                                        if (ent2.GetXDataForApplication("CECS_ProfileView") == null)
                                            continue;
                                        var tva2 = ent2.GetXDataForApplication("CECS_ProfileView").AsArray();
                                        hclname = tva2[1].Value.ToString();
                                        vclname = tva2[2].Value.ToString();
                                        refpath = (double)tva2[3].Value;
                                        refel = (double)tva2[4].Value;
                                        width = (double)tva2[5].Value;
                                        stPt = ent2.GeometricExtents.MinPoint;
                                    }

                                    thestation = ptRefernece.X - stPt.X + refpath;
                                    theelev = refel + (ptRefernece.Y - stPt.Y) / width;

                                    foreach (ObjectId ao in br.AttributeCollection)
                                    {
                                        AttributeReference ar = (AttributeReference)trans.GetObject(ao, OpenMode.ForRead);
                                        if (ar.Tag == "STAC")
                                        {
                                            int staindex = ar.TextString.Split('.').Length > 1 ? ar.TextString.Split('.')[1].Length : 2;
                                            ar.UpgradeOpen();
                                            ar.TextString = CsUtil.realtostat(thestation, staindex);

                                        }
                                        if (ar.Tag == "ELEV")
                                        {
                                            int staindex = ar.TextString.Split('.').Length > 1 ? ar.TextString.Split('.')[1].Length : 2;
                                            ar.UpgradeOpen();
                                            ar.TextString = string.Format("{0:F" + staindex.ToString() + "}", theelev);
                                        }

                                    }

                                }
                                br.Dispose();
                                // Marks the next modification notification to be skipped. Any
                                // exception in this branch is swallowed, and the block is left as
                                // far as it got.
                                _skipEvent = true;


                            }
                            catch (Exception ex)
                            {
                            }


                        }
                        else if (ent_type == typeof(Polyline))
                        {
                            // Dynamic alignment and profile polylines. After an alignment
                            // recalculation, PlanCommand._activehcl is reloaded by name, so later
                            // tooltips and selections use the rebuilt data.
                            try // dynamicHCL
                            {
                                var pl = (Polyline)trans.GetObject(id, OpenMode.ForRead);
                                ResultBuffer rb = pl.GetXDataForApplication("CECS_DynamicHcl");
                                if (rb != null)
                                {
                                    TypedValue[] tva = rb.AsArray();
                                    rb.Dispose();
                                    // Slot 1 holds the alignment name. The station/offset labels
                                    // of that alignment are updated right after the recalculation,
                                    // from the same name.
                                    CSAlignment.RecalculateAlignment(tva[1].Value.ToString(), pl);

                                    CSAlignment.UpdateStatOffsets(tva[1].Value.ToString());
                                    doc.Editor.UpdateScreen();
                                    Autodesk.AutoCAD.Internal.Utils.FlushGraphics();
                                    PlanCommand._activehcl = PlanCommand.GetHclFromXrecord(tva[1].Value.ToString());
                                    
                                }
                                else
                                {
                                    rb = pl.GetXDataForApplication("CECS_DynamicVcl");
                                    if (rb != null) //dynamic profile
                                    {
                                        TypedValue[] tva = rb.AsArray();
                                        rb.Dispose();

                                        // ObjectModified is detached while the profile is
                                        // recalculated. Otherwise the geometry the recalculation
                                        // writes would be queued again. It is attached again even
                                        // when the recalculation throws.
                                        doc.Database.ObjectModified -= db_ObjectModified;
                                        try
                                        {
                                            var profs = ELRILOR.CSProfile.RecalculateProfileAlignment(tva[1].Value.ToString(), pl, false);
                                        }
                                        finally
                                        {
                                            doc.Database.ObjectModified += db_ObjectModified;
                                        }
                                        doc.Editor.UpdateScreen();
                                        Autodesk.AutoCAD.Internal.Utils.FlushGraphics(); 



                                    }
                                }
                                // Set whether or not either XData was found. An exception in this
                                // branch clears the whole queue, so the objects after this one are
                                // not rebuilt in this pass.
                                _skipEvent = true;
                                pl.Dispose();
                            }
                            catch (Exception ex)
                            {
                                objIds4Change.Clear();
                            }
                        }
                        else if (ent_type == typeof(Face))
                        {
                            // Layer-works faces: after the application name, the XData holds
                            // triples of a dependent face handle, a second value and a point. Each
                            // dependent face gets this face's four vertices raised by that point's
                            // Z. For example, a Z of -0.5 puts the dependent face 0.5 below.
                            try //3D stena
                            {
                                var face = (Face)trans.GetObject(id, OpenMode.ForWrite);

                                ResultBuffer rb = face.GetXDataForApplication("CECS_LayerWorks");
                                if (rb != null)
                                {
                                    TypedValue[] tva = rb.AsArray();
                                    // The index jumps three places per triple. For 7 values the
                                    // loop handles indexes 1-3 and 4-6 and stops at 7, and any
                                    // trailing values that don't make a full triple are not read.
                                    for (int j = 1; j < tva.Length - 1; j++)
                                    {

                                        var id_face = BellaVan.BellaVan.GetIdFromHandleString(tva[j].Value.ToString());
                                        j++;
                                        var str_pt = tva[j];
                                        j++;
                                        var f = (Face)trans.GetObject(id_face, OpenMode.ForWrite);
                                        f.SetVertexAt(0, face.GetVertexAt(0).Add(new Vector3d(0, 0, ((Point3d)tva[j].Value).Z)));
                                        f.SetVertexAt(1, face.GetVertexAt(1).Add(new Vector3d(0, 0, ((Point3d)tva[j].Value).Z)));
                                        f.SetVertexAt(2, face.GetVertexAt(2).Add(new Vector3d(0, 0, ((Point3d)tva[j].Value).Z)));
                                        f.SetVertexAt(3, face.GetVertexAt(3).Add(new Vector3d(0, 0, ((Point3d)tva[j].Value).Z)));

                                    }

                                }




                                face.Dispose();
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        else if (ent_type == typeof(Autodesk.AutoCAD.DatabaseServices.Line))
                        {
                            // Section lines: slot 1 holds the section view handle, slot 2 is "1"
                            // for forward, slot 3 is the text height, and slot 4 is the section
                            // number. The view is rebuilt, and, when a number is set, the
                            // section-mark blocks that refer to this line are moved to its end and
                            // turned to its direction.
                            try
                            {
                                var ln = (Autodesk.AutoCAD.DatabaseServices.Line)trans.GetObject(id, OpenMode.ForWrite);

                                string handle_sec = ln.Handle.ToString();

                                ResultBuffer rb = ln.GetXDataForApplication("CECS_QSection");
                                if (rb != null)

                                {
                                    TypedValue[] tva = rb.AsArray();
                                    ObjectId id1 = BellaVan.BellaVan.GetIdFromHandleString(tva[1].Value.ToString());
                                    bool forward = tva[2].Value.ToString() == "1";
                                    double thei = double.Parse(tva[3].Value.ToString());
                                    string secNo = tva[4].Value.ToString();

                                    var ent1 = (Entity)trans.GetObject(id1, OpenMode.ForRead);
                                    if (ent1.GetType() == typeof(Polyline))
                                    {
                                        UpdateQSection(ln, id1, forward, thei, secNo);
                                    };
                                    if (secNo != String.Empty)
                                    {
                                        PromptSelectionResult psr = doc.Editor.SelectAll(new SelectionFilter(new TypedValue[]{
                                            new TypedValue((int)DxfCode.Start, "INSERT"),
                                            new TypedValue((int)DxfCode.ExtendedDataRegAppName,
                                        "CECS_QSection")
                                        }));
                                        // When no section-mark blocks exist, the loop moves on to
                                        // the next queued id.
                                        if (psr.Status != PromptStatus.OK || psr.Value == null) continue;
                                        foreach (ObjectId id2 in psr.Value.GetObjectIds())
                                        {
                                            BlockReference br = (BlockReference)trans.GetObject(id2, OpenMode.ForWrite);
                                            TypedValue[] tv = br.GetXDataForApplication("CECS_QSection").AsArray();
                                            // A block belongs to this line when the first
                                            // handle-typed value in its CECS_QSection XData equals
                                            // the line's handle.
                                            if (handle_sec == tv.FirstOrDefault(tv2 => tv2.TypeCode == (int)DxfCode.ExtendedDataHandle).Value.ToString())
                                            {
                                                // reposition
                                                Vector3d vektor;
                                                vektor = new Vector3d(0, 0, 0);
                                                double angl_change = 0.0;
                                                // Worked case: a line from (0,0) to (10,0) that is
                                                // forward, with an X scale of at least 1, puts the
                                                // block at (10,0) at angle 0. Backward puts it at
                                                // (0,0) at angle π. An X scale below 1 swaps the end
                                                // used.
                                                double angl_tot = forward ? ln.Angle : ln.Angle + Math.PI;

                                                // position of right side
                                                Point3d ptBaseright = br.Position;

                                                if (br.ScaleFactors.X < 1)
                                                {
                                                    ptBaseright = forward ? ln.StartPoint : ln.EndPoint;
                                                }
                                                else
                                                {
                                                    ptBaseright = !forward ? ln.StartPoint : ln.EndPoint;
                                                }
                                                vektor = br.Position.GetVectorTo(ptBaseright);
                                                Matrix3d mat1 = Matrix3d.Displacement(vektor);

                                                //  reposition and rotate

                                                angl_change = angl_tot - br.Rotation;
                                                // The rotation is built around the target point and
                                                // applied after the displacement, so the block ends
                                                // up at that point and at the line angle.
                                                Matrix3d mat2 = Matrix3d.Rotation(angl_change, Vector3d.ZAxis, ptBaseright);

                                                br.TransformBy(mat1);

                                                br.TransformBy(mat2);
                                            }
                                        }






                                    }
                                }

                                ln.Dispose();
                            }
                            catch (Exception tt)
                            {
                                Debug.WriteLine(tt.Message);
                            }


                        }


                    }
                    // Clearing before the commit also drops ids that db_ObjectModified added
                    // during this pass because of its own writes.
                    objIds4Change.Clear();
                    trans.Commit();
                }
            }
            objIds4Change.Clear();
        }


        /// <summary>
        /// Rebuilds a cross-section drawing. 3DFACEs crossed by the section line are cut into
        /// segments, the old lines and texts inside the view are erased, and the new segments are
        /// drawn scaled by the view's vertical scale with integer elevation labels and a title. The
        /// polyline frame and its XData are reset to match.
        /// </summary>
        public static void UpdateQSection(Autodesk.AutoCAD.DatabaseServices.Line secline, ObjectId id, bool forward, double thei, string secNo)
        {
            Document doc = AcadApp.Application.DocumentManager.MdiActiveDocument;
            // Forward measures from the line's start, and backward from its end. All segment
            // distances are taken from ptBase.
            Point3d ptBase = forward ? secline.StartPoint : secline.EndPoint;
            Point3d ptLast = !forward ? secline.StartPoint : secline.EndPoint;
            var idel_qsec = new List<Entity>();
            using (Transaction t = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)t.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                BlockTable bt = (BlockTable)t.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                object tmpvar = AcadApp.Application.GetSystemVariable("PICKSTYLE");
                // PICKSTYLE 0 turns off group selection, so the fence returns single faces rather
                // than whole groups. The previous value is restored right after.
                AcadApp.Application.SetSystemVariable("PICKSTYLE", 0);
                PromptSelectionResult psr = doc.Editor.SelectFence(
                    new Point3dCollection(new Point3d[] { ptBase, ptLast }),
                    new SelectionFilter(new TypedValue[] {
                    new TypedValue((int)DxfCode.Start, "3DFACE")
                    }
                    ));

                AcadApp.Application.SetSystemVariable("PICKSTYLE", tmpvar);
                List<Face> fL = new List<Face>();
                if (psr.Value != null)
                    foreach (ObjectId idVoObj in psr.Value.GetObjectIds())
                    {
                        Entity voObj = (Entity)t.GetObject(idVoObj, OpenMode.ForRead);
                        fL.Add(voObj as Face);
                    }
                List<string[]> lb = LineProfile(fL, CsUtil.Point2D(ptBase), CsUtil.Point2D(ptLast));


                // Returning inside the using block disposes the transaction uncommitted. At these
                // two points nothing has been written yet, so nothing changes.
                if (lb.Count == 0) return;
                double L = CsUtil.Distance2d(ptBase, ptLast);
                Polyline poa = (Polyline)t.GetObject(id, OpenMode.ForWrite);
                var rbsec = poa.GetXDataForApplication("CECS_SectionView");
                if (rbsec == null) return;
                Point3d maxP = poa.GeometricExtents.MaxPoint;
                Point3d minP = poa.GeometricExtents.MinPoint;
                var tva = rbsec.AsArray();
                double Station = double.Parse(tva[2].Value.ToString());
                double refP = double.Parse(tva[3].Value.ToString());
                double secwi = double.Parse(tva[4].Value.ToString());
                double leftwi = double.Parse(tva[5].Value.ToString());
                double rightwi = double.Parse(tva[6].Value.ToString());
                double refel = double.Parse(tva[7].Value.ToString());
                double scale = double.Parse(tva[8].Value.ToString());
                var vt = doc.Editor.GetCurrentView();
                var wd = new ViewTableRecord();
                // Zooms to the view box, widened 5 units left and upward by twice the text height,
                // because window selections only find objects shown in the current view. The
                // previous view is restored once the old content is erased.
                wd.CenterPoint = CsUtil.mid(minP.Add(new Vector3d(-5, -1, 0)), maxP.Add(new Vector3d(1, 2 * thei, 0))).Convert2d(new Plane());
                wd.Height = maxP.Y - minP.Y + 4 * thei;
                wd.Width = maxP.X - minP.X;
                doc.Editor.SetCurrentView(wd);

                AcadApp.Application.SetSystemVariable("PICKSTYLE", 0);
                // Erases every LINE and TEXT in a window slightly larger than the frame. The
                // window reaches 2 units left to take in the right-justified elevation labels.
                psr = doc.Editor.SelectCrossingWindow(
                    maxP.Add(new Vector3d(0.2, 0.2, 0)), minP.Add(new Vector3d(-2, -0.2, 0)), new SelectionFilter(new TypedValue[]{
                        new TypedValue((int)DxfCode.Operator, "<OR"),
                        new TypedValue((int)DxfCode.Start, "LINE"),
                        new TypedValue((int)DxfCode.Start, "TEXT"),
                        new TypedValue((int)DxfCode.Operator, "OR>")
                    }));
                if (psr.Value != null)
                    foreach (ObjectId id2 in psr.Value.GetObjectIds())
                    {
                        Entity ent22 = (Entity)t.GetObject(id2, OpenMode.ForWrite);
                        ent22.Erase(true);
                    }
                // The title band lies between 30% and 70% of the width and from one to four text
                // heights above the top. That matches where the title is drawn, so only a previous
                // title with the same text is found.
                psr = doc.Editor.SelectCrossingWindow(
                    new Point3d(minP.X + 0.3 * (maxP.X - minP.X), maxP.Y + thei, 0), new Point3d(minP.X + 0.7 * (maxP.X - minP.X), maxP.Y + 4 * thei, 0), new SelectionFilter(new TypedValue[]{
                        new TypedValue((int)DxfCode.Start, "TEXT"),
                        new TypedValue((int)DxfCode.Text, secNo+" - "+secNo)
                    }));
                if (psr.Value != null)
                {
                    DBText dbn = (DBText)t.GetObject(psr.Value.GetObjectIds()[0], OpenMode.ForWrite);
                    dbn.Erase(true);
                }
                AcadApp.Application.SetSystemVariable("PICKSTYLE", tmpvar);
                doc.Editor.SetCurrentView(vt);
                double startx = minP.X;
                double starty = minP.Y;
                Matrix3d mat = Matrix3d.Displacement(new Vector3d(startx, starty, 0));
                // Sentinels for the running minimum and maximum. minY and maxY track distances
                // (fields 0 and 2), and minynew and maxynew track elevations (fields 1 and 3).
                double minY = 999999;
                double minynew = 999999;
                double maxynew = -999999;
                double maxY = -999999;
                if (lb != null)
                {
                    List<Autodesk.AutoCAD.DatabaseServices.Line> ll = new List<Autodesk.AutoCAD.DatabaseServices.Line>();
                    foreach (string[] x in lb)
                    {
                        minY = Math.Min(minY, double.Parse(x[0]));
                        minY = Math.Min(minY, double.Parse(x[2]));
                        maxY = Math.Max(maxY, double.Parse(x[0]));
                        maxY = Math.Max(maxY, double.Parse(x[2]));
                        minynew = Math.Min(minynew, double.Parse(x[1]));
                        minynew = Math.Min(minynew, double.Parse(x[3]));
                        maxynew = Math.Max(maxynew, double.Parse(x[1]));
                        maxynew = Math.Max(maxynew, double.Parse(x[3]));


                        // Each segment becomes a line at distance x and elevation times scale, on
                        // the face's layer and color. It is appended before being shifted into
                        // place.
                        Autodesk.AutoCAD.DatabaseServices.Line ln = new Autodesk.AutoCAD.DatabaseServices.Line(
                            new Point3d(double.Parse(x[0]), double.Parse(x[1]) * scale, 0), new Point3d(double.Parse(x[2]), double.Parse(x[3]) * scale, 0));
                        ln.Layer = x[4];
                        ln.ColorIndex = int.Parse(x[5]);
                        ll.Add(ln);
                        btr.AppendEntity(ln);
                        t.AddNewlyCreatedDBObject(ln, true);
                    }
                    // Moves the floored lowest elevation to the bottom of the view. For example, a
                    // lowest elevation of 201.7 with scale 10 and a view minimum of (500,300)
                    // floors to 201 and shifts y by 300 - 2010. A point at 201.7 then lands at
                    // 307.
                    minynew = Math.Floor(minynew);
                    mat = Matrix3d.Displacement(new Vector3d(startx, starty - minynew * scale, 0));



                    foreach (var x in ll)
                    {
                        x.TransformBy(mat);
                        idel_qsec.Add(x);
                    }
                    // The top is the floored highest elevation plus one. For example, 205.2 gives
                    // 206, and labels then run from 201 to 206.
                    maxynew = Math.Floor(maxynew) + 1;

                    // With a section line of non-zero length, the frame spans the whole line from
                    // 0 to L rather than just the cut faces.
                    double minx = minY;
                    double maxx = maxY;
                    if (!(L == 0))
                    {
                        minx = 0;
                        maxx = L;
                    }
                    // One label for each whole elevation, inclusive at both ends, placed 0.7 text
                    // heights left of the frame and right-justified at mid height.
                    for (int i = (int)minynew; i <= maxynew; i++)
                    {
                        DBText dbnew = new DBText();

                        dbnew.Position = new Point3d(minx - thei * 0.7, i * scale, 0);
                        dbnew.Justify = AttachmentPoint.MiddleRight;
                        dbnew.Rotation = 0;
                        // For justifications other than left, DBText is placed by AlignmentPoint,
                        // so it is set to the same point as Position.
                        dbnew.AlignmentPoint = dbnew.Position;
                        dbnew.TextString = string.Format("{0:F2}", i);
                        dbnew.Height = thei;
                        dbnew.TransformBy(mat);
                        btr.AppendEntity(dbnew);
                        t.AddNewlyCreatedDBObject(dbnew, true);
                        idel_qsec.Add(dbnew);
                    }
                    if (secNo != "")
                    {


                        DBText dbnew = new DBText();

                        // The title is centered one text height above the top edge at three text
                        // heights, inside the band that the erase window on the next rebuild
                        // searches.
                        dbnew.Position = new Point3d(0.5 * (minx + maxx), scale * maxynew + thei, 0);
                        dbnew.Justify = AttachmentPoint.BottomCenter;
                        dbnew.Rotation = 0;
                        dbnew.AlignmentPoint = dbnew.Position;
                        dbnew.TextString = secNo + " - " + secNo;
                        dbnew.Height = 3 * thei;
                        dbnew.TransformBy(mat);
                        btr.AppendEntity(dbnew);
                        t.AddNewlyCreatedDBObject(dbnew, true);
                    }

                    // The frame polyline is reshaped through vertices 0 to 3, so it needs at least
                    // four vertices. It is then closed and shifted with the same matrix as the
                    // lines.
                    poa.SetPointAt(0, new Point2d(minx, minynew * scale));
                    poa.SetPointAt(1, new Point2d(maxx, minynew * scale));
                    poa.SetPointAt(2, new Point2d(maxx, maxynew * scale));
                    poa.SetPointAt(3, new Point2d(minx, maxynew * scale));
                    poa.Closed = true;
                    poa.TransformBy(mat);


                    // Registers both application names, since XData can only be attached for a
                    // registered application.
                    PlanCommand.AddRegAppTableRecord("CECS_SectionView");
                    PlanCommand.AddRegAppTableRecord("CECS_SectionInfo");
                    // New section view XData: empty hcl, zero station and reference, the floored
                    // lowest elevation in slots 4 and 7, half the frame width in both width slots
                    // and the scale in slot 8. For L = 20 both width slots hold 10, so the tooltip
                    // measures offsets from the middle.
                    TypedValue[] tva2 = new TypedValue[]{
                            new TypedValue((int)DxfCode.ExtendedDataRegAppName, "CECS_SectionView"),
                            new TypedValue(1000, ""), // reference hcl
                            new TypedValue(1040, 0.0), // reference station
                            new TypedValue(1040, 0.0),
                            new TypedValue(1040, minynew),
                            new TypedValue(1040, 0.5*Math.Abs(minx-maxx)),
                            new TypedValue(1040, 0.5*Math.Abs(minx-maxx)),
                            new TypedValue(1040, minynew),
                            new TypedValue(1040, scale),
                        };
                    ResultBuffer rb2 = new ResultBuffer(tva2);
                    poa.XData = rb2;
                    idel_qsec.Add(poa);
                }




                t.Commit();
            }




        }

        /// <summary>
        /// Cuts each face's first three vertices, taken as a triangle, with the segment from leftPt
        /// to rightPt. Each triangle that gives two distinct points becomes one string row:
        /// [distance1, z1, distance2, z2, layer, color, handle], ordered by distance. Faces with
        /// fewer than two distinct points add nothing.
        /// </summary>
        public static List<string[]> LineProfile(List<Face> fl, Point2d leftPt, Point2d rightPt, double odmak = 0) // try cut 3D
        {
            List<string[]> strs = new List<string[]>();
            Autodesk.AutoCAD.Geometry.Plane p = new Autodesk.AutoCAD.Geometry.Plane(0, 0, 1, 0);
            foreach (Face f in fl)
            {

                double[] left_ptnew = new double[] { 0, 0 };
                double[] right_ptnew = new double[] { 0, 0 };
                int found_ = 0;
                Point3d pt1 = f.GetVertexAt(0);
                Point3d pt2 = f.GetVertexAt(1);
                Point3d pt3 = f.GetVertexAt(2);
                string layerface = f.Layer;
                int linecolindex = f.ColorIndex;
                Handle handle2d = f.Handle;
                // A segment end counts as a cut point when SurfaceCmd.Pontri returns a point for
                // it on the triangle. Its distance is measured in 2D from leftPt plus odmak, and
                // its height is the returned Z.
                Point3d? pp1 = LorraLix.SurfaceCmd.Pontri(new Point3d(leftPt.X, leftPt.Y, 0), new Face(pt1, pt2, pt3, true, true, true, true), true);
                if (pp1.HasValue)
                {
                    left_ptnew = new double[] { CsUtil.Point2D(pp1.Value).GetDistanceTo(leftPt) + odmak, pp1.Value.Z };
                    found_++;
                }

                Point3d? pp2 = LorraLix.SurfaceCmd.Pontri(new Point3d(rightPt.X, rightPt.Y, 0), new Face(pt1, pt2, pt3, true, true, true, true), true);
                if (pp2.HasValue)
                {
                    if (found_ == 0) left_ptnew = new double[] { CsUtil.Point2D(pp2.Value).GetDistanceTo(leftPt) + odmak, pp2.Value.Z };
                    else right_ptnew = new double[] { CsUtil.Point2D(pp2.Value).GetDistanceTo(leftPt) + odmak, pp2.Value.Z };
                    found_++;
                }
                if (found_ < 2)
                {
                    // Edge crossings are tried in the order 1-2, 2-3, 1-3 until two points exist.
                    // SurfaceCmd.prof gives the height at the crossing along that edge.
                    Point3d? pp3 = CsUtil.inters2d(new Point3d(leftPt.X, leftPt.Y, 0), new Point3d(rightPt.X, rightPt.Y, 0), pt1, pt2, true);
                    if (pp3.HasValue)
                    {
                        pp3 = SurfaceCmd.prof(pp3.Value, pt1, pt2, false);
                        if (found_ == 0) left_ptnew = new double[] { CsUtil.Point2D(pp3.Value).GetDistanceTo(leftPt) + odmak, pp3.Value.Z };
                        else right_ptnew = new double[] { CsUtil.Point2D(pp3.Value).GetDistanceTo(leftPt) + odmak, pp3.Value.Z };
                        // A crossing adds to the count only when it differs from the stored point
                        // by more than 0.0001 in distance or height, so a cut through a shared
                        // vertex is not counted twice.
                        if (Math.Abs(left_ptnew[0] - right_ptnew[0]) > 0.0001 || Math.Abs(left_ptnew[1] - right_ptnew[1]) > 0.0001) found_++; // kdyz se najde dvakrat - useckou vubec neovlivni


                    }
                }
                if (found_ < 2)
                {
                    Point3d? pp3 = CsUtil.inters2d(new Point3d(leftPt.X, leftPt.Y, 0), new Point3d(rightPt.X, rightPt.Y, 0), pt2, pt3, true);
                    if (pp3.HasValue)
                    {
                        pp3 = SurfaceCmd.prof(pp3.Value, pt2, pt3, false);
                        if (found_ == 0) left_ptnew = new double[] { CsUtil.Point2D(pp3.Value).GetDistanceTo(leftPt) + odmak, pp3.Value.Z };
                        else right_ptnew = new double[] { CsUtil.Point2D(pp3.Value).GetDistanceTo(leftPt) + odmak, pp3.Value.Z };
                        if (Math.Abs(left_ptnew[0] - right_ptnew[0]) > 0.0001 || Math.Abs(left_ptnew[1] - right_ptnew[1]) > 0.0001) found_++; // kdyz se najde dvakrat - useckou vubec neovlivni
                    }
                }
                if (found_ < 2)
                {
                    Point3d? pp3 = CsUtil.inters2d(new Point3d(leftPt.X, leftPt.Y, 0), new Point3d(rightPt.X, rightPt.Y, 0), pt1, pt3, true);
                    if (pp3.HasValue)
                    {
                        pp3 = SurfaceCmd.prof(pp3.Value, pt1, pt3, false);
                        if (found_ == 0) left_ptnew = new double[] { CsUtil.Point2D(pp3.Value).GetDistanceTo(leftPt) + odmak, pp3.Value.Z };
                        else right_ptnew = new double[] { CsUtil.Point2D(pp3.Value).GetDistanceTo(leftPt) + odmak, pp3.Value.Z };
                        if (Math.Abs(left_ptnew[0] - right_ptnew[0]) > 0.0001 || Math.Abs(left_ptnew[1] - right_ptnew[1]) > 0.0001) found_++; // kdyz se najde dvakrat - useckou vubec neovlivni
                    }
                }
                if (found_ > 1)
                {
                    // The smaller distance goes first. The values are written with the current
                    // culture and parsed back with the same culture in UpdateQSection.
                    if (left_ptnew[0] < right_ptnew[0])
                        strs.Add(new string[] { left_ptnew[0].ToString(), left_ptnew[1].ToString(), right_ptnew[0].ToString(), right_ptnew[1].ToString(), layerface, linecolindex.ToString(), handle2d.ToString() });
                    else strs.Add(new string[] { right_ptnew[0].ToString(), right_ptnew[1].ToString(), left_ptnew[0].ToString(), left_ptnew[1].ToString(), layerface, linecolindex.ToString(), handle2d.ToString() });
                }
            }
            return strs;
        }




        /// <summary>
        /// Builds the hover tooltip. Over a section or profile view it shows station and elevation,
        /// and over a profile view it also marks that station on the plan with a red transient
        /// line. For the first picked entity it adds group description, curve data and raw CECS
        /// XData. Any exception is swallowed so the monitor never throws into the editor.
        /// </summary>
        public static void ed_PointMonitorCDD(object sender, PointMonitorEventArgs e)
        {
            Editor ed = (Editor)sender;

            Document doc = ed.Document;

            if (!ed.IsQuiescent)
                return;
            // Removes the previous red station marker on every call, so only the marker for the
            // current cursor position is shown.
            PlanCommand.ClearTransientGraphics(PlanCommand._slideLineList); PlanCommand._slideLineList = new List<Drawable>();



            string text = "";
            text += "CECS design data\n";

            double gm = 1;
            try
            {

                Point3d pt = e.Context.ComputedPoint;
                // View readouts run only while a view is selected and the cursor has moved more
                // than 0.0001 from the last point.
                if (BellaVan.BellaVan._CECSSmartData && (CsUtil.Distance2d(e.Context.LastPoint, pt) > 0.0001))
                {
                    var ent = BellaVan.BellaVan.GetSectionForPoint(pt, true);
                    if (ent != null)
                    {
                        Point3d maxP = ent.GeometricExtents.MaxPoint;
                        Point3d minP = ent.GeometricExtents.MinPoint;
                        var tva = ent.GetXDataForApplication("CECS_SectionView").AsArray();
                        string hclname = tva[1].Value.ToString();
                        double Station = double.Parse(tva[2].Value.ToString());
                        double refP = double.Parse(tva[3].Value.ToString());
                        double secwi = double.Parse(tva[4].Value.ToString());
                        double leftwi = double.Parse(tva[5].Value.ToString());
                        double rightwi = double.Parse(tva[6].Value.ToString());
                        double refEl = double.Parse(tva[7].Value.ToString());
                        gm = double.Parse(tva[8].Value.ToString());
                        double point_st = leftwi + minP.X;
                        int sdir = (pt.X >= point_st) ? 1 : -1;
                        // The offset is measured from minP.X + leftwi. For example, with a minimum
                        // of (500,300), leftwi 10, a reference elevation of 201, a scale of 10 and
                        // the cursor at (505,320), the offset is -5 and the elevation is 203.
                        double off = (pt.X - (minP.X + leftwi));
                        double elev = refEl + (pt.Y - minP.Y) / gm;
                        text += string.Format(hclname + "\nSection @Station: {0:F2}\nElev:{1:F2} Offset:{2:F2}", CsUtil.realtostat(Station, 2), elev, off);


                    }
                    else
                    {
                        var entPr = BellaVan.BellaVan.GetProfileForPoint(pt, true);
                        if (entPr != null)
                        {
                            Point3d minP = entPr.GeometricExtents.MinPoint;


                            var tva = entPr.GetXDataForApplication("CECS_ProfileView").AsArray();
                            string hclname = tva[1].Value.ToString();
                            string vclname = tva[2].Value.ToString();
                            double Station = double.Parse(tva[3].Value.ToString());
                            double refP = double.Parse(tva[4].Value.ToString());
                            gm = double.Parse(tva[5].Value.ToString());
                            // For example, a view minimum X of 500, a start station of 1000 and
                            // the cursor at X 530 give station 1030. The elevation uses the view's
                            // reference elevation and vertical scale.
                            double pathabs = pt.X - minP.X + Station;
                            double eleabs = refP + (pt.Y - minP.Y) / gm;

                            text += string.Format(hclname + "\nStation: {0:F2} Elev:{1:F2}",
                                CsUtil.realtostat(pathabs, 2), eleabs);

                            TransientManager tsm = TransientManager.CurrentTransientManager;
                            Vector3d vektor = new Vector3d();
                            // Looks up the plan point at this station with offset -25 on the
                            // active hcl. The marker runs 50 units from it along the alignment
                            // direction turned by -90 degrees. With no point found, the monitor
                            // returns without a tooltip.
                            Point3d? c_pt = BellaVan.BellaVan.FindPtByStationOffset(PlanCommand._activehcl, pathabs, -25, ref vektor);
                            if (c_pt == null) return;

                            Point3d ptjed = (Point3d)c_pt;
                            Vector3d vektorkolmy = vektor.GetNormal();

                            vektorkolmy = vektorkolmy.MultiplyBy(50);
                            Point3d pt10 = ptjed.Add(vektorkolmy.RotateBy(-Math.PI / 2, Vector3d.ZAxis));

                            Autodesk.AutoCAD.DatabaseServices.Line ln1 = new Autodesk.AutoCAD.DatabaseServices.Line(
                                (Point3d)c_pt, pt10);

                            ln1.ColorIndex = 1;

                            PlanCommand._slideLineList.Add(ln1);
                            tsm.AddTransient(ln1, TransientDrawingMode.DirectShortTerm, 128, new IntegerCollection()); //show curve in transient

                        }
                    }

                }
                // Only the first picked path, and the first object id in it, are inspected.
                Autodesk.AutoCAD.DatabaseServices.FullSubentityPath[] faS = e.Context.GetPickedEntities();
                if (faS.Length > 0)
                {
                    Transaction tr = doc.Database.TransactionManager.StartTransaction();
                    using (tr)
                    {

                        FullSubentityPath path = faS[0];
                        ObjectId[] ents = path.GetObjectIds();

                        if (ents.Length > 0)
                        {
                            // Ensures the entity details start on a new line.
                            if (text.Last() != '\n') text += "\n";
                            ObjectId id = ents[0];
                            if (PlanCommand.GetGroupForObjectId(id) != null)
                            {
                                Group gr = PlanCommand.GetGroupForObjectId(id);
                                text += gr.Description + "\n";
                                gr.Dispose();
                            }
                            DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                            if (obj != null)
                            {

                                Curve cu = obj as Curve;
                                if (cu != null)
                                {
                                    // The length comes from the distances at the end and start
                                    // parameters, so it works for any curve type.
                                    double leng = cu.GetDistanceAtParameter(cu.EndParam) - cu.GetDistanceAtParameter(cu.StartParam);
                                    if (obj.GetType() == typeof(Arc))
                                    {
                                        // The angle is reported in radians as the end angle minus
                                        // the start angle.
                                        double ang = ((Arc)cu).EndAngle - ((Arc)cu).StartAngle;
                                        text += "R=" + string.Format("{0:F3}", ((Arc)obj).Radius) + "\n" +
                                            "L=" + string.Format("{0:F3}", leng) + "\n" + "Angle=" + string.Format("{0:F3}", ang);
                                        e.AppendToolTipText(text);
                                        cu.Dispose();
                                        obj.Dispose();
                                        return;
                                    }
                                    if (obj.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line))
                                    {
                                        text += "L=" + string.Format("{0:F3}", leng);
                                        double deltaY = ((Autodesk.AutoCAD.DatabaseServices.Line)obj).EndPoint.Y - ((Autodesk.AutoCAD.DatabaseServices.Line)obj).StartPoint.Y;
                                        double deltaX = ((Autodesk.AutoCAD.DatabaseServices.Line)obj).EndPoint.X - ((Autodesk.AutoCAD.DatabaseServices.Line)obj).StartPoint.X;
                                        // A grade reported while a view was read is divided by the
                                        // vertical scale and shown in brackets. For example, a
                                        // rise of 2 over 10 gives 20.000%, and with a scale of 10
                                        // it shows [2.000%].
                                        double sklon = deltaY / deltaX;
                                        if (gm == 1)
                                        {
                                            text += "\ni=" + string.Format("{0:F3}%", sklon * 100);
                                        }
                                        else
                                        {
                                            text += "\ni=" + string.Format("[{0:F3}%]", sklon * 100 / gm);
                                        }
                                        e.AppendToolTipText(text);
                                        cu.Dispose();
                                        obj.Dispose();
                                        return;
                                    }
                                    if (obj.GetType() == typeof(Polyline2d))
                                    {
                                        text += "Elevation=" + string.Format("{0:F3}", ((Polyline2d)cu).Elevation);
                                        e.AppendToolTipText(text);
                                        cu.Dispose();
                                        obj.Dispose();
                                        return;
                                    }
                                    ResultBuffer rb = cu.XData;
                                    TypedValue[] tva = new TypedValue[0];
                                    if (rb != null)
                                    {
                                        tva = rb.AsArray();
                                        // DUCKPLAN stores points: slot 1 X is A, Y is R0 and Z is
                                        // R. A zero Z in slot 2 means a clothoid, and anything
                                        // else a cubic parabola.
                                        if ((string)tva[0].Value == "DUCKPLAN")
                                        {
                                            Point3d val;
                                            double A = 0.0, R_ = 0.0, R = 0.0, LS = 0.0;
                                            string TYPE = "";

                                            val = (Point3d)tva[1].Value;
                                            A = val.X;
                                            LS = val.Y;
                                            R = val.Z;
                                            val = (Point3d)tva[2].Value;
                                            if (val.Z == 0) TYPE = "Clothoid";
                                            else TYPE = "Cubic parabola";
                                            text += "Transitional curve: " + TYPE + string.Format("\n\nL = {0:F3}", leng) + string.Format("\nA = {0:F3}", A) +
                                                string.Format("\nR = {0:F3}", R) + string.Format("\nR0 = {0:F3}", LS);
                                        }
                                        else if ((string)tva[0].Value == "DUCKPROF")
                                        {
                                            string tmpstr;
                                            double A = 0.0, Rv = 0.0, x = 0.0, y = 0.0;
                                            tmpstr = (string)tva[1].Value;
                                            Rv = Convert.ToDouble(tmpstr);
                                            tmpstr = (string)tva[2].Value;
                                            x = Convert.ToDouble(tmpstr);
                                            tmpstr = (string)tva[3].Value;
                                            A = Convert.ToDouble(tmpstr);
                                            tmpstr = (string)tva[4].Value;
                                            y = Convert.ToDouble(tmpstr);
                                            // Δi is printed with its sign reversed, as -100 × A.
                                            // The profile-group message in the selection handler
                                            // prints +100 × A.
                                            text += "Vertical curve data:\n" + string.Format("Rv = {0:F3}\nTangent = {1:F3}\nΔi = {2:F3}%\nYmax = {3:F3}", Rv, x, -100 * A, y);

                                        }
                                    }
                                    if (rb != null) rb.Dispose();
                                    cu.Dispose();
                                }

                                // Lists the raw XData only when the first XData value starts with
                                // "CECS". Arcs, lines and 2D polylines have already returned above
                                // and never reach this dump.
                                if ((obj.XData != null) && ((string)obj.XData.AsArray()[0].Value).ToString().StartsWith("CECS"))
                                {
                                    string mystr = "<raw data>\n";
                                    foreach (TypedValue xTypedValue in obj.XData.AsArray())
                                    {
                                        mystr += xTypedValue.TypeCode + " : " + xTypedValue.Value + "\n";
                                    }

                                    text += mystr;
                                }

                                obj.Dispose();
                            }
                        }
                    }

                }

            }
            catch
            {

            }


            if (text != "")
                e.AppendToolTipText(text);

        }
    }
}
