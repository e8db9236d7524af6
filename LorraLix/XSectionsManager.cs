/*
 * Three AutoCAD commands arrange cross-section drawings on sheet frames and then turn those frames
 * into paper-space layouts. The first command takes a picked polyline as the sheet frame. It sorts
 * section polylines tagged with "CECS_SectionView" xdata by station and moves each section, with
 * everything inside its window, into columns inside the frame. When a frame is full it draws a new
 * frame to the right. Each frame gets "ELRILOR_CrossSectionsLayout" xdata holding two points:
 * first and last station, then first and last offset. The second command sorts those frames by
 * first station and creates one layout per frame, with a locked viewport on it, and copies the
 * xdata onto a border there. The third command finds those borders by layout name, inserts a stamp
 * block and fills its attributes from that xdata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

using ap = Autodesk.AutoCAD.ApplicationServices.Application;
using acg = Autodesk.AutoCAD.Geometry;
using acdb = Autodesk.AutoCAD.DatabaseServices;
using acap = Autodesk.AutoCAD.ApplicationServices;

using BellaVan;

namespace LorraLix
{
    public class XSectionsManager
    {
        /// <summary>
        /// Prompts for the frame, then for the sections, and places the sections in station order.
        /// Each section goes down the current column if its height fits, into a new column to the
        /// right if its width fits, and otherwise onto a new frame. The frame's extents set the
        /// sheet size for every frame created later.
        /// </summary>
        [CommandMethod("xsecGROUPVIEWS")]
        static public void GroupXSections()
        {
            acap.Document activeDocument = acap.Core.Application.DocumentManager.MdiActiveDocument;

            PromptEntityOptions proPlOpt = new PromptEntityOptions("\nPick polyline to group cross sections");
            // The reject message is set before the class restriction, as the editor requires when
            // allowed classes are added.
            proPlOpt.SetRejectMessage("\nPOLYLINE must be selected!");
            // The true argument matches the Polyline class exactly, so only lightweight polylines
            // can be picked.
            proPlOpt.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult proPlRes = activeDocument.Editor.GetEntity(proPlOpt);
            if (proPlRes.Status != PromptStatus.OK) return;
            ObjectId plId = proPlRes.ObjectId;

            // These values are read from the frame in the first transaction and used after it is
            // committed; only the frame's ObjectId remains valid across transactions.
            double layoutWidth=0, layoutHeight = 0;
            Point3d nextSheetLocation = Point3d.Origin;
            Polyline currentLayout;

            using (Transaction acTr = activeDocument.Database.TransactionManager.StartTransaction())
            {
                Polyline pl = (Polyline)acTr.GetObject(plId, OpenMode.ForRead);
                layoutWidth = pl.GeometricExtents.MaxPoint.X - pl.GeometricExtents.MinPoint.X;
                layoutHeight = pl.GeometricExtents.MaxPoint.Y - pl.GeometricExtents.MinPoint.Y;
                // The anchor is the frame's top-left corner. For example, a frame spanning (0,0)
                // to (420,297) gives width 420, height 297 and anchor (0,297).
                nextSheetLocation = new Point3d(pl.GeometricExtents.MinPoint.X, pl.GeometricExtents.MaxPoint.Y, 0);
                currentLayout = pl;
                acTr.Commit();
            }

            // The 1001 entry in a selection filter matches entities carrying xdata for that
            // application name, so only tagged section polylines are offered.
            SelectionFilter fSelectSec = new SelectionFilter(new TypedValue[]{
                        new TypedValue(-4, "<AND"),
                        new TypedValue(0, "LWPOLYLINE"),
                        new TypedValue(1001, "CECS_SectionView"),
                        new TypedValue(-4, "AND>")});
            PromptSelectionOptions proSelOpt = new PromptSelectionOptions();
            proSelOpt.MessageForAdding = "\nSelect cross sections";
            PromptSelectionResult proSelRes = activeDocument.Editor.GetSelection(proSelOpt, fSelectSec);
            if (proSelRes.Status != PromptStatus.OK) return;

            ObjectId[] xSecIds = proSelRes.Value.GetObjectIds();

            // Packing state for the current frame: the width still free to the right, the height
            // left in the current column, and the widest section placed in that column so far.
            double widthRemaining = layoutWidth, heightRemaining = layoutHeight, columnWidth = 0;
            // Target point for the next section's top-left corner; it starts at the frame's
            // top-left corner and moves down as sections are stacked.
            Point3d nextSectionGroupLoc = nextSheetLocation;

            using (Transaction acTr = activeDocument.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord currSpace = (BlockTableRecord)acTr.GetObject(
                    activeDocument.Database.CurrentSpaceId, OpenMode.ForWrite);

                List<Tuple<ObjectId, double /* Station */>> stationSortScratch = new List<Tuple<ObjectId, double>>();

                foreach (ObjectId id in xSecIds)
                {
                    Entity ent = ent = (Entity)acTr.GetObject(id, OpenMode.ForRead);
                    ResultBuffer rbSection = ent.GetXDataForApplication("CECS_SectionView");

                    TypedValue[] values = rbSection.AsArray();
                    // Index 0 of the xdata is the application name, so the numeric fields start at
                    // 1; index 2 is the same start station that the placement loop reads later.
                    double station = double.Parse(values[2].Value.ToString());
                    stationSortScratch.Add(new Tuple<ObjectId, double>(id, station));
                }
                // sort cross sections by station
                xSecIds = stationSortScratch.OrderBy(x => x.Item2).Select(x => x.Item1).ToArray();

                // add views to scratch layout
                ViewTableRecord scratchView = activeDocument.Editor.GetCurrentView();
                // -999999 is a marker meaning no section has been placed on the current frame yet.
                // The next* values hold the first section placed on a frame. The exact* values
                // hold the most recent one. Both pairs end up in the frame's xdata.
                double nextStationStart = -999999, exactStation = -999999;
                double nextOffsetStart = 0, exactOffset = 0;
                // The frame object came from a committed transaction, so it is opened again
                // through this one by id before its xdata is written.
                currentLayout = (Polyline)acTr.GetObject(currentLayout.ObjectId, OpenMode.ForWrite);

                // Sections are visited in ascending station order, so the first and last stations
                // recorded per frame bound the stations on that sheet.
                for (int i = 0; i < xSecIds.Length; i++)
                {
                    // register the regapp
                    RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_CrossSectionsLayout");

                    // The section is opened for write because it is among the objects moved below.
                    Entity ent = (Entity)acTr.GetObject(xSecIds[i], OpenMode.ForWrite);
                    ResultBuffer rbSection = ent.GetXDataForApplication("CECS_SectionView");
                    ResultBuffer rbLabel = ent.GetXDataForApplication("ELRILOR_SectionViewLabel");

                    // Sections without section xdata are skipped without touching any packing
                    // state.
                    if (rbSection == null)
                    { 
                        continue;
                    }

                    Point3d secMax = ent.GeometricExtents.MaxPoint;
                    Point3d secMin = ent.GeometricExtents.MinPoint;

                    TypedValue[] values = rbSection.AsArray();
                    // Fields 2 to 8 are parsed as doubles from their string form. Only the start
                    // station and start offset feed the frame xdata.
                    double startStation = double.Parse(values[2].Value.ToString());
                    double startOffset = double.Parse(values[3].Value.ToString());

                    double endStation = double.Parse(values[4].Value.ToString());
                    double endOffset = double.Parse(values[5].Value.ToString());

                    double bottomElevation = double.Parse(values[6].Value.ToString());
                    double bottomOffset = double.Parse(values[7].Value.ToString());
                    double groundOffset = double.Parse(values[8].Value.ToString());


                    // On the first placed section the group start is still the marker value, so
                    // this section becomes the start of the first frame.
                    if (nextStationStart == -999999)
                    {
                        nextStationStart = startStation;
                        nextOffsetStart = startOffset;
                    }
                    // Label xdata holds (text, handle) pairs after the application name at index
                    // 0, so the loop steps by two from index 1. With no label xdata the array is
                    // empty and the loop does not run.
                    TypedValue[] labels = rbLabel != null ? rbLabel.AsArray() : new TypedValue[] { };
                    for (int labelPointer = 1; labelPointer < labels.Length; labelPointer += 2)
                    {
                        string labelText = labels[labelPointer].Value.ToString();
                        ObjectId labelId = BellaVan.BellaVan.GetIdFromHandleString(labels[labelPointer + 1].Value.ToString());
                        acdb.Polyline labelPoly = (acdb.Polyline)acTr.GetObject(labelId, OpenMode.ForRead);
                        // Only the Y of the lowest label is taken over into the lower bound;
                        // secMin.X stays the section's left edge.
                        if (secMin.Y > labelPoly.GeometricExtents.MinPoint.Y)
                            secMin = new Point3d(secMin.X, labelPoly.GeometricExtents.MinPoint.Y, secMin.Z);
                    }
                    // A margin widens the window: 3 left, 1 below, 1.5 right, 1 above. For
                    // example, extents (0,92)-(50,120) become (-3,91)-(51.5,121), a window 54.5
                    // wide and 30 tall. That height and width then decide the placement.
                    secMin = secMin.Add(new Vector3d(-3.0, -1.0, 0));
                    secMax = secMax.Add(new Vector3d(1.5, 1.0, 0));

                    // Change to scratch view:
                    object oldPickStyleSetting = ap.GetSystemVariable("PICKSTYLE");
                    // PICKSTYLE 0 turns off group selection, so the crossing window picks only the
                    // individual objects it touches. The user's value is restored right after the
                    // selection.
                    ap.SetSystemVariable("PICKSTYLE", 0);
                    // select objects in Cross Section View:
                    ViewTableRecord vtrAllObjects = new ViewTableRecord();
                    // The view is centred on the window and sized to it because editor window
                    // selection only finds what is on screen. The original view is restored after
                    // all sections are done.
                    vtrAllObjects.CenterPoint = CsUtil.mid(secMin, secMax).
                            Convert2d(new Plane(0, 0, 1, 0));
                    vtrAllObjects.Height = secMax.Y - secMin.Y;
                    vtrAllObjects.Width = secMax.X - secMin.X;
                    activeDocument.Editor.SetCurrentView(vtrAllObjects);
                    // The crossing window catches the section polyline, its labels and any listed
                    // object type touching the enlarged box. All of them move together with the
                    // same displacement.
                    PromptSelectionResult selectResult = activeDocument.Editor.SelectCrossingWindow(secMax, secMin,
                        new SelectionFilter(new TypedValue[]{
                            new TypedValue(-4, "<OR"),
                            new TypedValue(0, "LINE"),
                            new TypedValue(0, "LWPOLYLINE"),
                            new TypedValue(0,"MTEXT"),
                            new TypedValue(0,"TEXT"),
                            new TypedValue(0, "INSERT"),
                            new TypedValue(0, "ARC"),
                            new TypedValue(0, "CIRCLE"),
                            new TypedValue(0, "HATCH"),
                            new TypedValue(0,"MLEADER"),
                            new TypedValue(-4, "OR>")
                        }));
                    ap.SetSystemVariable("PICKSTYLE", oldPickStyleSetting);

                    // If nothing is found, the section is not placed and the last-placed station
                    // is not updated for it.
                    if (selectResult.Status != PromptStatus.OK)
                    {
                        continue;
                    }

                    ObjectId[] selectedObjects = selectResult.Value.GetObjectIds();

                    Vector3d moveVector;

                    // The section fits under the previous one in the current column. For example,
                    // with anchor (0,297), height 297 and a 30-tall section, its top-left goes to
                    // (0,297). The next target becomes (0,267) and 267 height remains.
                    if (secMax.Y - secMin.Y <= heightRemaining)
                    {
                        // The displacement takes the section window's top-left corner onto the
                        // target point.
                        moveVector = new Point3d(secMin.X, secMax.Y, 0).GetVectorTo(nextSectionGroupLoc);

                        foreach (ObjectId objId in selectedObjects)
                        {
                            Entity currEnt = (Entity)acTr.GetObject(objId, OpenMode.ForWrite);
                            currEnt.TransformBy(Matrix3d.Displacement(moveVector));
                        }
                        nextSectionGroupLoc = nextSectionGroupLoc.Add(new Vector3d(0, -1 * (secMax.Y - secMin.Y), 0));
                        heightRemaining -= secMax.Y - secMin.Y;
                        // Column width grows to the widest section stacked in this column; the
                        // next column is spaced from it.
                        columnWidth = Math.Max(columnWidth, secMax.X - secMin.X);
                    }
                    else if (secMax.X - secMin.X <= widthRemaining - 1.1 * columnWidth)
                    {
                        // This moves right by 110% of the widest section in the previous column and
                        // back up to the frame's top edge.
                        nextSectionGroupLoc = nextSectionGroupLoc.Add(new Vector3d(1.1 * columnWidth, nextSheetLocation.Y - nextSectionGroupLoc.Y, 0));

                        // The target has already been moved to the top of the new column, so this
                        // displacement puts the section's top-left there.
                        moveVector = new Point3d(secMin.X, secMax.Y, 0).GetVectorTo(nextSectionGroupLoc);

                        foreach (ObjectId objId in selectedObjects)
                        {
                            Entity currEnt = (Entity)acTr.GetObject(objId, OpenMode.ForWrite);
                            currEnt.TransformBy(Matrix3d.Displacement(moveVector));
                        }
                        nextSectionGroupLoc = nextSectionGroupLoc.Add(new Vector3d(0, -1 * (secMax.Y - secMin.Y), 0));

                        // A new column starts with full height minus this section. The free width
                        // shrinks by the spacing of the closed column. For example, width 420 and
                        // column width 100 move the target right by 110 and leave 310 free. This
                        // section's width then becomes the new column width.
                        heightRemaining = layoutHeight;
                        heightRemaining -= secMax.Y - secMin.Y;
                        widthRemaining -= 1.1 * columnWidth;
                        columnWidth = secMax.X - secMin.X;
                    }
                    else
                    {
                        // The full frame gets xdata for the sections placed on it. The last-placed
                        // values are updated only after this branch, so they still refer to the
                        // previous section. The application name is registered earlier in the
                        // loop, as xdata needs it.
                        currentLayout.XData = new ResultBuffer(
                            new TypedValue(1001, "ELRILOR_CrossSectionsLayout"),
                            new TypedValue(1010, new Point3d(nextStationStart, exactStation, 0)),
                            new TypedValue(1010, new Point3d(nextOffsetStart, exactOffset, 0))
                            );

                        Polyline newPoly = new Polyline(4);
                        // The new frame has the same size as the picked one and starts 1.2 widths
                        // to the right of the previous frame's left edge. For example, width 420
                        // and old left edge 0 give a frame from x 504 to 924, leaving a 0.2-width
                        // gap.
                        newPoly.AddVertexAt(0, new Point2d(nextSheetLocation.X + 1.2 * layoutWidth, nextSheetLocation.Y), 0.0, 0.0, 0.0);
                        newPoly.AddVertexAt(1, new Point2d(nextSheetLocation.X + 2.2 * layoutWidth, nextSheetLocation.Y), 0.0, 0.0, 0.0);
                        newPoly.AddVertexAt(2, new Point2d(nextSheetLocation.X + 2.2 * layoutWidth, nextSheetLocation.Y - layoutHeight), 0.0, 0.0, 0.0);
                        newPoly.AddVertexAt(3, new Point2d(nextSheetLocation.X + 1.2 * layoutWidth, nextSheetLocation.Y - layoutHeight), 0.0, 0.0, 0.0);
                        newPoly.Closed = true;

                        currSpace.AppendEntity(newPoly);
                        acTr.AddNewlyCreatedDBObject(newPoly, true);

                        // The new frame becomes the current one; being newly created in this
                        // transaction, it is already open for write when its xdata is set later.
                        currentLayout = newPoly;
                        nextSheetLocation = new Point3d(nextSheetLocation.X + 1.2 * layoutWidth, nextSheetLocation.Y, 0);

                        nextSectionGroupLoc = nextSheetLocation;

                        moveVector = new Point3d(secMin.X, secMax.Y, 0).GetVectorTo(nextSectionGroupLoc);

                        foreach (ObjectId objId in selectedObjects)
                        {
                            Entity currEnt = (Entity)acTr.GetObject(objId, OpenMode.ForWrite);
                            currEnt.TransformBy(Matrix3d.Displacement(moveVector));
                        }

                        nextSectionGroupLoc = nextSectionGroupLoc.Add(new Vector3d(0, -1 * (secMax.Y - secMin.Y), 0));

                        heightRemaining = layoutHeight;
                        heightRemaining -= secMax.Y - secMin.Y;
                        widthRemaining = layoutWidth;
                        columnWidth = secMax.X - secMin.X;

                        // The section that opened the new frame is its first section.
                        nextStationStart = startStation;
                        nextOffsetStart = startOffset;
                    }
                    // All three placement branches reach this point, so after the loop these
                    // values hold the last section placed.
                    exactStation = startStation;
                    exactOffset = startOffset;
                }
                // The last frame gets its xdata here, because the loop only writes it when a frame
                // overflows. If no section was placed at all, the marker values are what gets
                // written.
                currentLayout.XData =
                        new ResultBuffer(
                            new TypedValue(1001, "ELRILOR_CrossSectionsLayout"),
                            new TypedValue(1010, new Point3d(nextStationStart, exactStation, 0)),
                            new TypedValue(1010, new Point3d(nextOffsetStart, exactOffset, 0))
                        );
                // The view captured before the loop is put back after the per-section zooms.
                activeDocument.Editor.SetCurrentView(scratchView);

                acTr.Commit();
            }
            // Redraws the screen so the moved objects and new frames show at once.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.UpdateScreen();
        }

        /// <summary>
        /// Asks for a template layout, name prefix, starting number, scale and viewport corner,
        /// then for frames. It creates one layout per frame in station order. Each layout copies
        /// the template's plot device, media and rotation and gets a locked viewport on the frame,
        /// plus a border carrying the frame's xdata.
        /// </summary>
        [CommandMethod("xsecLAYOUTS")]
        static public void CreateLayoutsForCrossSections()
        {
            // An invalid license ends the command before anything is asked or changed.
            if (LicenseManager.Instance.TestValid()==false) return;

            acap.Document activeDocument = acap.Core.Application.DocumentManager.MdiActiveDocument;

            Autodesk.AutoCAD.Windows.Pane pn = new Autodesk.AutoCAD.Windows.Pane();

            object userSetLayoutCreation = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("LAYOUTCREATEVIEWPORT");
            // With LAYOUTCREATEVIEWPORT at 0, new layouts get no default viewport, so the one
            // created here is the only one; the user's value is put back at the end.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("LAYOUTCREATEVIEWPORT", 0);

            // Defaults, all overwritten from the template layout once it is read, except the
            // scale, which the prompt can change.
            string mediaName = "UserDefinedMetric (1320.00 x 594.00MM)", pageSetupName = "";
            string plotDeviceName = "DWF6 ePlot.pc3";
            double viewportTargetScale = 10.0;
            PlotRotation plotOrientation = PlotRotation.Degrees000;

            List<string> layoutNames = new List<string>();
            // get list of layout names for template selection
            using (Transaction starterTransaction = activeDocument.Database.TransactionManager.StartTransaction())
            {
                // Every layout name in the drawing is collected, in dictionary order, for the
                // template choice.
                DBDictionary layoutsD = starterTransaction.GetObject(activeDocument.Database.LayoutDictionaryId, OpenMode.ForRead, false) as DBDictionary;
                foreach (DBDictionaryEntry item in layoutsD)
                {
                    ObjectId layoutId = item.Value;
                    Layout proLayout = starterTransaction.GetObject(layoutId, OpenMode.ForRead) as Layout;
                    layoutNames.Add(proLayout.LayoutName);
                }

                starterTransaction.Commit();
            }

            // 1. ask for template layout name
            ComboBoxDlg pickTemplateDialog = new ComboBoxDlg("Select template layout", layoutNames.Skip(1).ToArray());

            // The dialog lists every collected name except the first one in dictionary order.
            System.Windows.Forms.DialogResult userClickedOk = ap.ShowModalDialog(
                null, pickTemplateDialog, true);
            // The chosen name is read from the dialog whatever button closed it.
            string templateLayoutName = pickTemplateDialog._resultString;


            // 2. ask for prefix
            PromptStringOptions pso = new PromptStringOptions("\nPrefix for layout names");
            PromptResult pr = activeDocument.Editor.GetString(pso);
            if (pr.Status != PromptStatus.OK) return;
            string layoutPrefix = pr.StringResult;

            // 3. ask for starting number
            PromptIntegerOptions pIo = new PromptIntegerOptions("\nLayout starting number ");
            pIo.DefaultValue = 1;
            pIo.UseDefaultValue = true;
            PromptIntegerResult pIr = activeDocument.Editor.GetInteger(pIo);
            if (pIr.Status != PromptStatus.OK) return;
            int startingNumber = pIr.Value;

            // 4. ask scaling
            pIo = new PromptIntegerOptions("\nPlotting scale 1:X? ");
            // Entering X for 1:X gives a factor of 1000 / X. For example, 1:100 gives 10, the same
            // as the default, and 1:50 gives 20. A cancelled prompt keeps the default.
            pIo.DefaultValue = 100;
            pIo.UseDefaultValue = true;
            pIr = activeDocument.Editor.GetInteger(pIo);
            if (pIr.Status == PromptStatus.OK) viewportTargetScale = 1000.0 / pIr.Value;

            // 5. ask location - this is where we'll put the lower left corner of the viewport
            activeDocument.Editor.WriteMessage("\nLayout location for lower left corner of viewport");
            PromptDoubleOptions pDo = new PromptDoubleOptions("\nX");
            PromptDoubleResult pDr = activeDocument.Editor.GetDouble(pDo);
            if (pDr.Status != PromptStatus.OK) return;
            double layoutX = pDr.Value;

            pDo = new PromptDoubleOptions("\nY");
            pDr = activeDocument.Editor.GetDouble(pDo);
            if (pDr.Status != PromptStatus.OK) return;
            double layoutY = pDr.Value;

            // Only lightweight polylines carrying the layout xdata written by the grouping command
            // can be selected.
            SelectionFilter fSelectPolys = new SelectionFilter(new TypedValue[]{
                        new TypedValue(-4, "<AND"),
                        new TypedValue(0, "LWPOLYLINE"),
                        new TypedValue(1001, "ELRILOR_CrossSectionsLayout"),
                        new TypedValue(-4, "AND>")});
            PromptSelectionOptions proSelOpt = new PromptSelectionOptions();
            proSelOpt.MessageForAdding = "\nSelect cross section groups";
            PromptSelectionResult proSelRes = activeDocument.Editor.GetSelection(proSelOpt, fSelectPolys);
            if (proSelRes.Status != PromptStatus.OK) return;

            ObjectId[] polyIds = proSelRes.Value.GetObjectIds();

            // sort polyIds using layout station comparison

            using (Transaction acTr = activeDocument.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord currSpace = (BlockTableRecord)acTr.GetObject(activeDocument.
                    Database.CurrentSpaceId, OpenMode.ForRead);

                List<Tuple<ObjectId, double /* Station */>> stationSortScratch = new List<Tuple<ObjectId, double>>();

                foreach (ObjectId id in polyIds)
                {
                    Entity ent = (Entity)acTr.GetObject(id, OpenMode.ForRead);
                    ResultBuffer rbLayoutXData = ent.GetXDataForApplication("ELRILOR_CrossSectionsLayout");
                    // The first entry is the application name, so the points start at index 1.
                    TypedValue[] rbValues = rbLayoutXData.AsArray();
                    // rbValues[1] is the first 1010 point. Its X is the group's starting station,
                    // which is used for the sort.
                    Point3d startPt = (Point3d)rbValues[1].Value;
                    double station = startPt.X;
                    stationSortScratch.Add(new Tuple<ObjectId, double>(id, station));
                }
                // Ascending first station gives the layout order, so the numbering follows the
                // road stations.
                polyIds = stationSortScratch.OrderBy(x => x.Item2).Select(x => x.Item1).ToArray();

                // create layout
                ObjectId newLayoutId = LayoutManager.Current.GetLayoutId(templateLayoutName);
                // The template's plot device, media name and rotation are the only settings
                // reused.
                Layout templateLayout = (Layout)acTr.GetObject(newLayoutId, OpenMode.ForRead);

                #region get template layout properties
                using (PlotSettings templateSettings = new PlotSettings(templateLayout.ModelType))
                {
                    templateSettings.CopyFrom(templateLayout);
                    PlotSettingsValidator valid = PlotSettingsValidator.Current;
                    plotDeviceName = templateLayout.PlotConfigurationName;
                    mediaName = templateLayout.CanonicalMediaName;
                    plotOrientation = templateLayout.PlotRotation;
                }
                #endregion

                // Layouts are named prefix_N with N = i + starting number. For example, prefix
                // "XS" and start 5 give XS_5, XS_6, and so on.
                for (int i = 0; i < polyIds.Length; i++)
                {
                    activeDocument.Editor.WriteMessage(string.Format("\nCreating layout: " + layoutPrefix + "_{0}", i + startingNumber));

                    pn.Text = string.Format("\nCreating layout: " + layoutPrefix + "_{0}", i + startingNumber);
                    newLayoutId = LayoutManager.Current.CreateLayout(string.Format(layoutPrefix + "_{0}", i + startingNumber));
                    Layout layout = (Layout)acTr.GetObject(newLayoutId, OpenMode.ForWrite);
                    // The new layout is made current before its viewport is created.
                    LayoutManager.Current.CurrentLayout = string.Format(layoutPrefix + "_{0}", i + startingNumber);

                    #region change layout settings
                    using (PlotSettings ps = new PlotSettings(layout.ModelType))
                    {
                        ps.CopyFrom(layout);
                        PlotSettingsValidator val = PlotSettingsValidator.Current;

                        val.SetPlotConfigurationName(ps, plotDeviceName, null);
                        // The media and rotation lists are refreshed for the new device before the
                        // media name is set, so the template's media is looked up on that device.
                        val.RefreshLists(ps);
                        val.SetCanonicalMediaName(ps, mediaName);
                        val.SetPlotRotation(ps, plotOrientation);

                        // Write access is raised only if needed, and lowered again only when it
                        // was raised here. The layout is normally already write-enabled, so this
                        // usually does nothing.
                        bool update = false;
                        if (!layout.IsWriteEnabled)
                        {
                            layout.UpgradeOpen();
                            update = true;
                        }

                        // The validated settings are copied back onto the layout itself.
                        layout.CopyFrom(ps);

                        if (update)
                        {
                            layout.DowngradeOpen();
                        }
                    }

                    #endregion

                    #region create viewport and configure to center, lock, etc.
                    Viewport newVp = new Viewport();
                    BlockTableRecord ltr = acTr.GetObject(layout.BlockTableRecordId, OpenMode.ForWrite) as BlockTableRecord;
                    ltr.AppendEntity(newVp);
                    // The viewport is added to the database before it is switched on, as a
                    // viewport's On flag can only be set once it is database-resident.
                    acTr.AddNewlyCreatedDBObject(newVp, true);
                    newVp.On = true;

                    Autodesk.AutoCAD.Internal.Utils.ZoomAuto(5, -10.0, -10, 1.0, 1.0);
                    Polyline currPoly = (Polyline)acTr.GetObject(polyIds[i], OpenMode.ForRead);
                    Extents3d rec = currPoly.GeometricExtents;
                    // The viewport is the frame's size times the scale factor. Its centre is
                    // offset by half that size so its lower-left corner lands at the entered
                    // point. For example, a 42 x 29.7 frame at factor 10 with corner (10,20) gives
                    // a 420 x 297 viewport centred at (220,168.5).
                    newVp.Width = viewportTargetScale * (rec.MaxPoint.X - rec.MinPoint.X);
                    newVp.Height = viewportTargetScale * (rec.MaxPoint.Y - rec.MinPoint.Y);
                    newVp.CenterPoint = Point3d.Origin.Add(new Vector3d(layoutX, layoutY, 0)) +
                        ((rec.MaxPoint - rec.MinPoint) * viewportTargetScale * 0.5);
                    newVp.CustomScale = viewportTargetScale;
                    // The model-space view centre is the frame's centre, so at the custom scale
                    // the frame exactly fills the viewport.
                    newVp.ViewCenter = (rec.MinPoint + (rec.MaxPoint - rec.MinPoint) * 0.5).Convert2d(new Plane(0, 0, 1, 0));
                    // Locking keeps the scale and view from changing when the user zooms inside
                    // the viewport.
                    newVp.Locked = true;
                    #endregion

                    #region create layout-named border
                    Polyline border = new Polyline(4);
                    // The vertices go lower-left, upper-left, upper-right, lower-right around the
                    // viewport's extents.
                    border.AddVertexAt(0, newVp.GeometricExtents.MinPoint.Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);
                    border.AddVertexAt(1, newVp.GeometricExtents.MinPoint.Add(new Vector3d(0, newVp.Height, 0)).Convert2d(
                        new Plane(0, 0, 1, 0)), 0, 0, 0);
                    border.AddVertexAt(2, newVp.GeometricExtents.MaxPoint.Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);
                    border.AddVertexAt(3, newVp.GeometricExtents.MinPoint.Add(new Vector3d(newVp.Width, 0, 0)).Convert2d(
                        new Plane(0, 0, 1, 0)), 0, 0, 0);
                    border.Closed = true;
                    // The border takes the frame's xdata, so the stamp command can later find it
                    // in this layout by application name and read the stations from it.
                    border.XData = currPoly.XData;
                    ltr.AppendEntity(border);
                    acTr.AddNewlyCreatedDBObject(border, true);
                    #endregion
                }

                acTr.Commit();
            }
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("LAYOUTCREATEVIEWPORT", userSetLayoutCreation);
        }

        /// <summary>
        /// Collects layouts whose names start with a prefix and gets a block definition for the
        /// chosen stamp file. It asks which value fills each attribute. Each matching layout that
        /// holds a bordered polyline then gets a block reference at its origin, with attributes
        /// filled from that polyline's xdata.
        /// </summary>
        [CommandMethod("xsecLAYOUTSTAMP")]
        static public void AddStampToCrossSectionsLayouts()
        {
            acap.Document activeDocument = acap.Core.Application.DocumentManager.MdiActiveDocument;

            PromptStringOptions pso = new PromptStringOptions("\nEnter layouts prefix");
            PromptResult pr = activeDocument.Editor.GetString(pso);
            if (pr.Status != PromptStatus.OK) return;
            // Matching is by leading text only, so a prefix also matches longer names that start
            // with it.
            var layoutPrefix = pr.StringResult;

            // 2. ask for file, check if file is ok
            PromptOpenFileOptions pfo = new PromptOpenFileOptions("Select plot stamp block DWG file:");
            pfo.Filter = "AutoCAD drawing file (*.dwg)|*.dwg";
            PromptFileNameResult prResult = activeDocument.Editor.GetFileNameForOpen(pfo);
            if (prResult.Status != PromptStatus.OK) return;

            // Only the file name without folder and ".dwg" extension is kept, for example
            // "Stamp.dwg" becomes "Stamp".
            string stemName = System.IO.Path.GetFileName(prResult.StringResult);
            if (stemName.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase))
                stemName = stemName.Substring(0, stemName.Length - 4);

            List<string> layoutNames = new List<string>();

            using (Transaction acTr = activeDocument.Database.TransactionManager.StartTransaction())
            {
                DBDictionary layoutsD = acTr.GetObject(activeDocument.Database.LayoutDictionaryId, OpenMode.ForRead, false) as DBDictionary;
                foreach (DBDictionaryEntry item in layoutsD)
                {
                    ObjectId layoutId = item.Value;
                    Layout proLayout = acTr.GetObject(layoutId, OpenMode.ForRead) as Layout;
                    // Names are kept in dictionary order, which is the order the layouts are
                    // stamped in.
                    if (proLayout.LayoutName.StartsWith(layoutPrefix)) layoutNames.Add(proLayout.LayoutName);
                }
                acTr.Commit();
            }

            // 4. import the file
            ObjectId blockId = BellaVan.BellaVan.RegisterBlockDef(
                stemName, ap.GetSystemVariable("DWGPREFIX").ToString());

            using (Transaction acTr = activeDocument.Database.TransactionManager.StartTransaction())
            {
                // The block is passed to the definition lookup by its stem name together with the
                // folder of the current drawing from DWGPREFIX.
                BlockTableRecord btr = (BlockTableRecord)acTr.GetObject(blockId, OpenMode.ForRead);

                List<string> attribNames = new List<string>();

                #region Get list of all properties
                if (btr.HasAttributeDefinitions)
                {
                    foreach (ObjectId id in btr)
                    {
                        var entity = acTr.GetObject(id, OpenMode.ForRead);
                        // The exact type test picks attribute definitions in the definition's own
                        // order; the fill loop below walks the same order, so tags and choices
                        // line up by position.
                        if (entity.GetType() == typeof(AttributeDefinition))
                        {
                            attribNames.Add(((AttributeDefinition)entity).Tag);
                        }
                    }
                }
                #endregion

                #region ask users which property should be filled with what
                // The numbers index the six values built per layout below, so valid choices are 0
                // to 5.
                activeDocument.Editor.WriteMessage("\n0. NONE\n1. Starting station for section group\n2. Starting number for section group\n3. Ending station for section group\n4. Ending number of section goup\n5. Sheet number");
                List<int> userChoicesForExtractionList = new List<int>();
                foreach (string ss in attribNames)
                {
                    PromptIntegerOptions pio = new PromptIntegerOptions("");
                    pio.Message = "\nPick data to associate with attribute:\"" + ss + "\"";
                    // switch to text window
                    ap.DisplayTextScreen = true;
                    PromptIntegerResult pir = activeDocument.Editor.GetInteger(pio);
                    // Cancelling any choice ends the command before commit, so the transaction is
                    // discarded and nothing is inserted.
                    if (pir.Status != PromptStatus.OK) return;
                    int userChoiceNumber = pir.Value;
                    // One choice per tag, in tag order.
                    userChoicesForExtractionList.Add(userChoiceNumber);
                }
                #endregion

                // extract layout names as needed

                for (int currentLayoutNumberPointer = 0; currentLayoutNumberPointer < layoutNames.Count; currentLayoutNumberPointer++)
                {

                    ObjectId lId = LayoutManager.Current.GetLayoutId(layoutNames[currentLayoutNumberPointer]);
                    Layout proLayout = (Layout)acTr.GetObject(lId, OpenMode.ForRead);
                    // Group code 410 limits the search to entities in that layout, so this finds
                    // the border copied there by the layout command.
                    SelectionSet ss = activeDocument.Editor.SelectAll(new SelectionFilter(new TypedValue[]{
                        new TypedValue(0,"LWPOLYLINE"),
                        new TypedValue(1001,"ELRILOR_CrossSectionsLayout"),
                        new TypedValue(410,layoutNames[currentLayoutNumberPointer])})).Value;

                    // Layouts with a matching name but no bordered polyline are left without a
                    // stamp.
                    if (ss == null || ss.Count == 0)
                    {
                        continue;
                    }

                    // select poly which corresponds with this layout, ss.Count should always be one
                    ObjectId polyId = ss.GetObjectIds()[0];

                    // The polyline is opened even if erased or on a locked layer, so its xdata can
                    // always be read.
                    TypedValue[] tv = acTr.GetObject(polyId, OpenMode.ForRead, true, true).
                        GetXDataForApplication("ELRILOR_CrossSectionsLayout").AsArray();
                    List<string> attribTextValues = new List<string>();
                    attribTextValues.Add("");
                    // Index 0 is the empty value for choice 0. Station values use two decimals and
                    // the second point's values use none. For example, first point
                    // (1250.456,1480.5) gives "1250.46" and "1480.50", and second point (12,27)
                    // gives "12" and "27".
                    attribTextValues.Add(string.Format("{0:F2}", ((Point3d)tv[1].Value).X));
                    attribTextValues.Add(string.Format("{0:F0}", ((Point3d)tv[2].Value).X));
                    attribTextValues.Add(string.Format("{0:F2}", ((Point3d)tv[1].Value).Y));
                    attribTextValues.Add(string.Format("{0:F0}", ((Point3d)tv[2].Value).Y));
                    // The sheet number is whatever follows the prefix in the layout name.
                    attribTextValues.Add(layoutNames[currentLayoutNumberPointer].Substring(layoutPrefix.Length));

                    // open layout
                    BlockTableRecord ltr = (BlockTableRecord)acTr.GetObject(proLayout.BlockTableRecordId, OpenMode.ForWrite);

                    // insert block reference
                    BlockReference blRef = new BlockReference(Point3d.Origin, blockId);
                    // The stamp is inserted at the layout's origin with default scale and
                    // rotation.
                    ObjectId blRefId = ltr.AppendEntity(blRef);
                    acTr.AddNewlyCreatedDBObject(blRef, true);

                    // add attribute textvalues based on attribvalues
                    if (btr.HasAttributeDefinitions)
                    {
                        // Counts attribute definitions as they are met, so the k-th definition
                        // takes the k-th user choice.
                        int currentAttribTagPointer = 0;
                        foreach (ObjectId id in btr)
                        {
                            DBObject entity = acTr.GetObject(id, OpenMode.ForRead);
                            if (entity.GetType() == typeof(AttributeDefinition))
                            {
                                AttributeReference atrRef = new AttributeReference();
                                // Passing the block transform places and orients each attribute as
                                // its definition sits in the inserted block.
                                atrRef.SetAttributeFromBlock((AttributeDefinition)entity, blRef.BlockTransform);
                                string tagValue = attribTextValues[userChoicesForExtractionList[currentAttribTagPointer]];
                                atrRef.TextString = tagValue;
                                // The attribute is appended to the reference before it is added to
                                // the transaction as a new object.
                                ObjectId refId = blRef.AttributeCollection.AppendAttribute(atrRef);
                                acTr.AddNewlyCreatedDBObject(atrRef, true);
                                currentAttribTagPointer++;
                            }
                        }
                    }
                }
                // One commit covers every stamp and attribute created across all the matched
                // layouts.
                acTr.Commit();
            }
        }
    }
}
