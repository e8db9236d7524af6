/*
 * Builds one paper-space layout per selected frame polyline: each layout takes its plot device,
 * paper size and rotation from a template layout, plus a locked viewport that shows the frame at a
 * chosen scale. The command gathers all input first: template, name prefix, scale, paper position,
 * viewport width and the frames. Frames are sorted by an X value stored in their extended data, so
 * layout numbers follow that order. Everything is built in one transaction, and the
 * LAYOUTCREATEVIEWPORT setting is switched off for the run and then restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using cad = Autodesk.AutoCAD.ApplicationServices.Application;
using acApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

// This line is not mandatory, but improves loading performances
[assembly: CommandClass(typeof(RalveTro.PlanCommand))]

namespace RalveTro
{
    public partial class PlanCommand
    {
        /// <summary>
        /// Runs from the AutoCAD command line as planLAYOUTS.
        /// </summary>
        [CommandMethod("planLAYOUTS")]
        public void AlignmentLayouts()
        {
            // Exits before any system variable is changed, so nothing needs restoring on this
            // path.
            if (! BellaVan.LicenseManager.Instance.TestValid()) return;

            Document doc = cad.DocumentManager.MdiActiveDocument;

            Autodesk.AutoCAD.Windows.Pane pane = new Autodesk.AutoCAD.Windows.Pane();
            // Turned off so each new layout is created without a default viewport, leaving only
            // the one this command adds; the old value is put back on cancel and at the end.
            object oldLayoutCreateViewport = acApp.GetSystemVariable("LAYOUTCREATEVIEWPORT");
            acApp.SetSystemVariable("LAYOUTCREATEVIEWPORT", 0);

            string pageSize = "UserDefinedMetric (1320.00 x 594.00MM)";
            string cname = "";
            string plotter = "DWF6 ePlot.pc3";
            double plotScale = 10.0;

            PlotRotation plotRotation = PlotRotation.Degrees000;

            // Get layouts
            List<String> layoutNames = new List<string>();
            // Collects every layout name, including Model, which is filtered out before the names
            // go to the dialog.
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                DBDictionary layoutDict = tr.GetObject(doc.Database.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry entry in layoutDict)
                {
                    ObjectId layoutId = entry.Value;
                    Layout layout = tr.GetObject(layoutId, OpenMode.ForRead) as Layout;
                    layoutNames.Add(layout.LayoutName);
                }

                tr.Commit();
            }

            // Get teplate layout
            BellaVan.ComboBoxDlg dlg = new BellaVan.ComboBoxDlg("Select template layout", layoutNames.Where(n => !n.Equals("Model", StringComparison.OrdinalIgnoreCase)).ToArray());
            System.Windows.Forms.DialogResult dres = cad.ShowModalDialog(dlg);
            if (dres != System.Windows.Forms.DialogResult.OK)
            {
                acApp.SetSystemVariable("LAYOUTCREATEVIEWPORT", oldLayoutCreateViewport);
                return;
            }
            // The template is only read for its plot device, media and rotation; the new layouts
            // are created empty and are not copies of it.
            string mname = dlg._resultString;

            // Get name sequence
            PromptStringOptions pso2 = new PromptStringOptions("\nPrefix for layout names");
            PromptResult pr2 = doc.Editor.GetString(pso2);
            if (pr2.Status != PromptStatus.OK) return;
            // Layouts are named prefix_1, prefix_2 and so on, in the sorted frame order.
            string nameSequence = pr2.StringResult;

            // Get plot scale
            PromptIntegerOptions pio2 = new PromptIntegerOptions("\nPlotting scale 1:");
            pio2.DefaultValue = 1000;
            pio2.UseDefaultValue = true;
            PromptIntegerResult pir2 = doc.Editor.GetInteger(pio2);
            // Gives paper units per drawing unit: the default 1:1000 gives 1.0, and 1:500 gives
            // 2.0. If the prompt does not return OK, the initial 10.0 stays and the command goes
            // on.
            if (pir2.Status == PromptStatus.OK) plotScale = 1000.0 / pir2.Value;

            // Get location point
            doc.Editor.WriteMessage("\nLayout location for lower left corner of viewport");

            PromptDoubleOptions pdo = new PromptDoubleOptions("\nX");
            pdo.DefaultValue = 0.0;
            pdo.UseDefaultValue = true;
            PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK) return;
            double tx = pdr.Value;

            pdo = new PromptDoubleOptions("\nY");
            pdo.DefaultValue = 0.0;
            pdo.UseDefaultValue = true;
            pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK) return;
            double ty = pdr.Value;

            pdo = new PromptDoubleOptions("\nViewport width");
            pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK) return;
            // Width has no default, so a value must be typed; it is used as entered, not scaled.
            double width = pdr.Value;


            // Choose polylines on basis of XData
            SelectionFilter masterPointsFilter =
                new SelectionFilter(new TypedValue[]
                {
                new TypedValue(-4, "<AND"),
                new TypedValue(0, "LWPOLYLINE"),
                new TypedValue(1001, "ELRILOR_LayoutViewports"),
                new TypedValue(-4, "AND>"),
                }
                );

            // The filter passes only lightweight polylines that carry extended data registered
            // under ELRILOR_LayoutViewports.
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "\nSelect layout viewports";
            PromptSelectionResult psr = doc.Editor.GetSelection(pso, masterPointsFilter);
            if (psr.Status != PromptStatus.OK) return;
            ObjectId[] selIds = psr.Value.GetObjectIds();

            // Order layout viewports
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // Get model space
                BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
               
                // First order points
                List<Tuple<ObjectId, double>> selpointsl = new List<Tuple<ObjectId, double>>();
                // The cast at the next step requires the third extended data value to be a
                // Point3d; other data throws.
                foreach (var v in selIds)
                {
                    Entity ent = (Entity)tr.GetObject(v, OpenMode.ForRead);
                    ResultBuffer resultBuffer = ent.GetXDataForApplication("ELRILOR_LayoutViewports");
                    TypedValue[] tt = resultBuffer.AsArray();
                    double xval = ((Point3d)tt[2].Value).X;
                    selpointsl.Add(new Tuple<ObjectId, double>(v, xval));
                }
                // Sorts ascending by that stored X, so the smallest X becomes layout 1. OrderBy is
                // stable, so equal X values keep their selection order.
                selIds = selpointsl.OrderBy(x => (x.Item2)).Select(x => (x.Item1)).ToArray();

                // Find layout
                ObjectId masterLayoutId = LayoutManager.Current.GetLayoutId(mname);
                Layout masterLayout = (Layout)tr.GetObject(masterLayoutId, OpenMode.ForRead);
                using (PlotSettings allocatedDeviceAndMediaPlotSettings = new PlotSettings(masterLayout.ModelType))
                {
                    allocatedDeviceAndMediaPlotSettings.CopyFrom(masterLayout);
                    PlotSettingsValidator psv = PlotSettingsValidator.Current;
                    // Only these three values carry over from the template to each new layout.
                    plotter = masterLayout.PlotConfigurationName;
                    cname = masterLayout.CanonicalMediaName;
                    plotRotation = masterLayout.PlotRotation;
                }

                // Loop over list
                for (int i = 0; i < selIds.Length; i++)
                {
                    doc.Editor.WriteMessage($"\nCreating layout: {nameSequence}_{i + 1}");
                    pane.Text = $"\nCreating layout: {nameSequence}_{i + 1}";

                    // Copy layout
                    ObjectId layoutId = LayoutManager.Current.CreateLayout($"{nameSequence}_{i + 1}");
                    Layout newLayout = (Layout)tr.GetObject(layoutId, OpenMode.ForWrite);
                    // Making the new layout current means the later zoom call acts on this layout.
                    LayoutManager.Current.CurrentLayout = $"{nameSequence}_{i + 1}";

                    // Apply settings to new layout
                    using (PlotSettings allocatedDeviceAndMediaPlotSettings = new PlotSettings(newLayout.ModelType))
                    {
                        allocatedDeviceAndMediaPlotSettings.CopyFrom(newLayout);
                        PlotSettingsValidator psv = PlotSettingsValidator.Current;
                        // The device is set and its lists are refreshed before the media name is
                        // set, so the media is checked against this device's list and not the
                        // previous one.
                        psv.SetPlotConfigurationName(allocatedDeviceAndMediaPlotSettings, plotter, null);
                        psv.RefreshLists(allocatedDeviceAndMediaPlotSettings);
                        psv.SetCanonicalMediaName(allocatedDeviceAndMediaPlotSettings, cname);
                        psv.SetPlotRotation(allocatedDeviceAndMediaPlotSettings, plotRotation);
                        bool readWasReopen = false;
                        // The layout is already open for write at this point, so this guard
                        // matters only if it were opened read-only.
                        if (!newLayout.IsWriteEnabled)
                        {
                            newLayout.UpgradeOpen();
                            readWasReopen = true;
                        }
                        newLayout.CopyFrom(allocatedDeviceAndMediaPlotSettings);
                        if (readWasReopen)
                        {
                            newLayout.DowngradeOpen();
                        }
                    }

                    // Create viewport
                    Viewport viewport = new Viewport();
                    // The viewport goes into the layout's own block. It is registered with the
                    // transaction so it is saved at the single commit.
                    BlockTableRecord block = (BlockTableRecord)tr.GetObject(newLayout.BlockTableRecordId, OpenMode.ForWrite);
                    block.AppendEntity(viewport);
                    tr.AddNewlyCreatedDBObject(viewport, true);
                    viewport.On = true;
                    Autodesk.AutoCAD.Internal.Utils.ZoomAuto(5, -10.0, -10.0, 1.0, 1.0);

                    // Uses vertices 0, 1 and 2 of the frame: edge 0 to 1 gives the direction, edge
                    // 1 to 2 gives the height, and 0 and 2 are opposite corners.
                    Polyline copy = (Polyline)tr.GetObject(selIds[i], OpenMode.ForRead);

                    // Set viewport properties
                    viewport.Width = width;
                    // Viewport width comes from the prompt, but height is the outline's second
                    // edge at the plot scale, so the whole frame height shows on paper.
                    viewport.Height = plotScale * copy.GetPoint3dAt(1).DistanceTo(copy.GetPoint3dAt(2));
                    // Puts the lower left corner at (tx, ty). For example, tx=0, ty=0, width 400
                    // and height 300 give a centre of (200, 150).
                    viewport.CenterPoint = Point3d.Origin.Add(new Vector3d(tx, ty, 0.0)) + new Vector3d(0.5 * viewport.Width, 0.5 * viewport.Height, 0.0);
                    viewport.ViewCenter = Point2d.Origin;
                    // The midpoint of opposite corners is the frame centre, and a view centre of
                    // the origin puts that target in the middle of the viewport.
                    viewport.ViewTarget = BellaVan.CsUtil.mid(copy.GetPoint3dAt(0), copy.GetPoint3dAt(2));
                    // Subtracts the direction of edge 0 to 1 in the XY plane from a full turn, so
                    // that edge reads horizontal. An edge at 30 degrees gives a twist of 330
                    // degrees, and an edge at 0 gives 2π, which is the same as no twist.
                    viewport.TwistAngle = 2.0 * Math.PI - copy.GetPoint3dAt(0).GetVectorTo(copy.GetPoint3dAt(1)).AngleOnPlane(new Plane(0, 0, 1, 0));
                    // Matches the factor used for the height, so at 1:500 a 150-unit frame edge
                    // gives a 300-unit viewport that fits it exactly.
                    viewport.CustomScale = plotScale;
                    // Locking keeps pan and zoom inside the viewport from changing the set scale.
                    viewport.Locked = true;

                    // Add border polyline
                    Polyline newPolyline = new Polyline();
                    // Traces the viewport's extents as lower left, upper left, upper right and
                    // lower right, so the border matches the viewport outline.
                    newPolyline.AddVertexAt(0, viewport.GeometricExtents.MinPoint.Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);
                    newPolyline.AddVertexAt(1, viewport.GeometricExtents.MinPoint.Add(new Vector3d(0, viewport.Height, 0)).Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);
                    newPolyline.AddVertexAt(2, viewport.GeometricExtents.MaxPoint.Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);
                    newPolyline.AddVertexAt(3, viewport.GeometricExtents.MinPoint.Add(new Vector3d(viewport.Width, 0, 0)).Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);
                    newPolyline.Closed = true;

                    // The border carries the source frame's extended data, including its ordering
                    // point. This works because that application name is already registered, since
                    // the source frame uses it.
                    newPolyline.XData = copy.XData;

                    block.AppendEntity(newPolyline);
                    tr.AddNewlyCreatedDBObject(newPolyline, true);
                }
                
                // The layout settings, viewports and borders from every pass through the loop are
                // committed here together.
                tr.Commit();
            }

            // Restores the value saved before the run.
            acApp.SetSystemVariable("LAYOUTCREATEVIEWPORT", oldLayoutCreateViewport);
        }
    }
}
