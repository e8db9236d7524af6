/*
 * Two AutoCAD commands fill existing paper-space layouts whose names start with a user prefix,
 * using a marker LWPOLYLINE with ELRILOR_LayoutViewports XData on each layout to define the sheet.
 * The profile command reads a profile view polyline's XData and a chosen vertical profile. On each
 * sheet it adds a band-header viewport, then walks the stations between the marker's start and
 * end, placing groups of profile, label and plan-location viewports left to right, and draws a
 * boundary rectangle. The stamp command inserts a chosen DWG as a block on each sheet and fills
 * its attributes from the marker stations or the layout name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using BellaVan;
using LorraLix;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

namespace RalveTro
{
    public partial class PlanCommand
    {
        /// <summary>
        /// Every prompt returns early on cancel or error, and all of these prompts come before any
        /// database write. The viewports and the boundary are only created inside the inner
        /// transaction Tx, which is nested in tr.
        /// </summary>
        [CommandMethod("profLAYOUTS")]
        public void ProfileLayouts()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            List<String> nameList = NOD.ListaOsovina("ELRILOR_ProfileAlignments");
            SelectDesignItem form = new SelectDesignItem("ELRILOR_ProfileAlignments", false);
            if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(form) != DialogResult.OK)
            {
                return;
            }
            // The VCL arrays are only read through GetElevationForStation. Wherever that returns
            // null, GetValueOrDefault falls back to the view's base elevation ymin.
            List<double[]> pVCL = BellaVan.BellaVan.GetVclFromProfileName(form.strResult);
            PromptEntityOptions selView = new PromptEntityOptions("\nSelect profile view:");
            selView.SetRejectMessage("Selected entity MUST be polyline! Try again!");
            // Passing true makes the filter an exact class match, so only lightweight polylines
            // are accepted and derived classes are rejected.
            selView.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline), true);
            PromptEntityResult resView = doc.Editor.GetEntity(selView);
            if (resView.Status != PromptStatus.OK)
            {
                return;
            }
            ObjectId viewID = resView.ObjectId;
            Autodesk.AutoCAD.DatabaseServices.Polyline linFromBasePoly;
            using Transaction tr = doc.Database.TransactionManager.StartTransaction();
            // The view polyline is opened read-only under tr and stays open while the sheets are
            // built, because its first vertex anchors every profile and plan view target below.
            linFromBasePoly = (Autodesk.AutoCAD.DatabaseServices.Polyline)tr.GetObject(viewID, OpenMode.ForRead);
            
            // Index 3 is subtracted from stations to get an offset from the view's first vertex.
            // Index 4 is the elevation at that vertex's level. Index 5 multiplies elevation
            // differences into drawing height.
            TypedValue[] xdarr = linFromBasePoly.GetXDataForApplication("CECS_ProfileView").AsArray();
            string profileName = xdarr[1].Value.ToString();
            double xmin = (double)xdarr[3].Value;
            double ymin = (double)xdarr[4].Value;
            double scale = (double)xdarr[5].Value;

            PromptDoubleOptions vppro = new PromptDoubleOptions("\nViewport height");
            PromptDoubleResult vpres = doc.Editor.GetDouble(vppro);
            if(vpres.Status != PromptStatus.OK) { return; }
            double ysize = vpres.Value;
            PromptIntegerOptions psopt = new PromptIntegerOptions("\nPlotting scale 1:");
            psopt.DefaultValue = 1000;
            psopt.UseDefaultValue = true;
            PromptIntegerResult psres = doc.Editor.GetInteger(psopt);
            if (psres.Status != PromptStatus.OK) { return; }
            // plotscale is the paper-per-model factor used as CustomScale. A scale of 1:1000 gives
            // 1.0 and 1:500 gives 2.0, so at 1:500 ten model units span twenty paper units.
            double plotscale = 1000d / psres.Value;

            PromptPointOptions bandheaderpoint = new PromptPointOptions("\nPick upper right point for label bands headers");
            PromptPointResult bandheaderres = doc.Editor.GetPoint(bandheaderpoint);
            if (bandheaderres.Status != PromptStatus.OK) { return; }
            Point3d lbhup = bandheaderres.Value;
            bandheaderpoint = new PromptPointOptions("\nPick lower left point for label bands headers");
            bandheaderres = doc.Editor.GetPoint(bandheaderpoint);
            if (bandheaderres.Status != PromptStatus.OK) { return; }
            Point3d lbhlow = bandheaderres.Value;
            // The two picked corners bound the band headers in model space, so these sizes are in
            // model units.
            double ysizeplan = lbhup.Y - lbhlow.Y;
            double xsizeplan = lbhup.X - lbhlow.X;
            // This is the model height left for the profile once the band rows are taken out. For
            // example, with a viewport height of 200, plotscale 2 and a header height of 30, the
            // result is 200/2 - 30 = 70.
            double ysizeprof = ysize / plotscale - ysizeplan;
            // This is the same space in paper units. With the numbers above it is 200 - 60 = 140,
            // which equals ysizeprof * plotscale.
            double availablepaperysize = ysize - ysizeplan * plotscale;
            double labelband1loc = linFromBasePoly.GetPoint3dAt(0).Y - lbhup.Y;

            PromptStringOptions lpName = new PromptStringOptions("\nEnter plan layouts prefix");
            PromptResult lpRes = doc.Editor.GetString(lpName);
            if (lpRes.Status != PromptStatus.OK) { return; }
            // The prefix is matched with StartsWith, so an empty prefix selects every layout in
            // the dictionary, Model included.
            string layprefix = lpRes.StringResult;

            doc.Editor.WriteMessage("\nLayout location for lower left corner of viewport");
            PromptDoubleOptions X = new PromptDoubleOptions("\nX");
            X.DefaultValue = 0;
            X.UseDefaultValue = true;
            PromptDoubleResult Xoffset = doc.Editor.GetDouble(X);
            if (Xoffset.Status != PromptStatus.OK) { return; }
            double Xoff = Xoffset.Value;
            PromptDoubleOptions Y = new PromptDoubleOptions("\nY");
            Y.DefaultValue = 0;
            Y.UseDefaultValue = true;
            PromptDoubleResult Yoffset = doc.Editor.GetDouble(Y);
            if (Yoffset.Status != PromptStatus.OK) { return; }
            double Yoff = Yoffset.Value;

            // The names are collected in one pass over the layout dictionary before any layout is
            // changed.
            List<string> layoutNameList = new List<string>();
            using (Transaction Tx = doc.Database.TransactionManager.StartTransaction())
            {
                DBDictionary layoutdict = Tx.GetObject(doc.Database.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry item in layoutdict)
                {
                    ObjectId layoutId = item.Value;
                    Layout curlayout = Tx.GetObject(layoutId, OpenMode.ForRead) as Layout;

                    if (curlayout.LayoutName.StartsWith(layprefix))
                        layoutNameList.Add(curlayout.LayoutName);
                }
                double printWidth = 100;
                double printHeight = 100;
                foreach (string name in layoutNameList)
                {
                    ObjectId curLayoutId = LayoutManager.Current.GetLayoutId(name);
                    Layout curLayout = (Layout)Tx.GetObject(curLayoutId, OpenMode.ForRead);

                    doc.Editor.WriteMessage("\nAdding to layout: " + name);
                    pane.Text = "\nAdding to layout: " + name;
                    LayoutManager.Current.CurrentLayout = name;
                    using (PlotSettings plSet = new PlotSettings(curLayout.ModelType))
                    {
                        plSet.CopyFrom(curLayout);
                        PlotSettingsValidator psv = PlotSettingsValidator.Current;
                        String sDeviceName = curLayout.PlotConfigurationName;
                        String sMediaName = curLayout.CanonicalMediaName;
                        PlotRotation sRot = curLayout.PlotRotation;
                        printWidth = curLayout.PlotWindowArea.MaxPoint.X - curLayout.PlotWindowArea.MinPoint.X;
                        printHeight = curLayout.PlotWindowArea.MaxPoint.Y - curLayout.PlotWindowArea.MinPoint.Y;
                        // The filter keeps only lightweight polylines that carry the marker's
                        // XData app and sit on this layout. SelectAll's Value is null when nothing
                        // matches, which the check below handles.
                        SelectionSet ss = doc.Editor.SelectAll(new SelectionFilter(new TypedValue[] {
                                                                            new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                                                                            new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_LayoutViewports"),
                                                                            new TypedValue((int)DxfCode.LayoutName, name)
                                                                            })).Value;

                        // Layouts without a marker polyline carrying ELRILOR_LayoutViewports
                        // XData are skipped. Only the first marker found is used.
                        if (ss == null || ss.Count == 0)
                        {
                            continue;
                        }
                        ObjectId polyLayoutId = ss.GetObjectIds()[0];
                        Autodesk.AutoCAD.DatabaseServices.Polyline polyLayout = Tx.GetObject(polyLayoutId, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Polyline;
                        // The marker lies in paper space, so its horizontal extent is the full
                        // sheet width in paper units. Every stop test and the boundary rectangle
                        // use this width.
                        double xsizeplot = polyLayout.GeometricExtents.MaxPoint.X - polyLayout.GeometricExtents.MinPoint.X;
                        double labelband1scale = xsizeplot / plotscale;
                        // The marker is opened even if erased or on a locked layer. The X of its
                        // XData point is used as the start station and its Y as the end station.
                        TypedValue[] pViewXdata = Tx.GetObject(polyLayoutId, OpenMode.ForRead, true, true).GetXDataForApplication("ELRILOR_LayoutViewports").AsArray();
                        double start = ((Point3d)(object)pViewXdata[2].Value).X;
                        double initialelev = BellaVan.BellaVan.GetElevationForStation(pVCL, start).GetValueOrDefault(ymin);
                        double ycoord = ((Point3d)(object)pViewXdata[2].Value).Y;

                        // The layout's own block table record is opened for write, so every
                        // viewport and the boundary land on that sheet.
                        BlockTableRecord curSpace = (BlockTableRecord)Tx.GetObject(curLayout.BlockTableRecordId, OpenMode.ForWrite);
                        Viewport plotvp = new Viewport();
                        curSpace.AppendEntity(plotvp);
                        Tx.AddNewlyCreatedDBObject(plotvp, true);
                        plotvp.On = true;
                        // The header viewport is the picked rectangle scaled to paper. It is
                        // centred so that its lower-left corner sits at (Xoff, Yoff).
                        plotvp.Width = xsizeplan * plotscale;
                        plotvp.Height = ysizeplan * plotscale;
                        plotvp.CenterPoint = Point3d.Origin.Add(new Vector3d(Xoff,Yoff,0)) + new Vector3d(0.5 * plotvp.Width, 0.5 * plotvp.Height, 0.0);
                        // With ViewCenter at the origin, the ViewTarget point, here CsUtil.mid of
                        // the two picked corners, appears at the centre of the viewport.
                        plotvp.ViewCenter = Point2d.Origin;
                        plotvp.ViewTarget = CsUtil.mid(lbhlow, lbhup);
                        plotvp.CustomScale = plotscale;
                        plotvp.Locked = true;

                        bool finished = false;

                        double curstart = start;
                        double shift = 0;
                        // shifter is the paper-space cursor, starting at the header viewport's
                        // upper-right corner. Profile viewports are stacked above its Y value and
                        // plan-location viewports below it, and it only moves right.
                        Point3d shifter = new Point3d(Xoff + xsizeplan * plotscale, 0 + Yoff + ysizeplan * plotscale, 0);

                        do
                        {
                            // Both stations are snapped to a 10-unit grid. For example, 123.4
                            // becomes 120 and an end of 987.2 becomes 990, which keeps the 10-unit
                            // scan below aligned.
                            curstart = Math.Floor(curstart / 10) * 10;
                            ycoord = Math.Ceiling(ycoord / 10) * 10;
                            double ylowguess = initialelev;
                            double yhighguess = initialelev;
                            shift = 0;
                            // The scan steps 10 stations at a time from the current start toward
                            // the end station. It grows the elevation range until either the
                            // height test or the sheet-width test fails.
                            for (double curend = curstart; curend <= ycoord; curend += 10)
                            {
                                double ytestelev = BellaVan.BellaVan.GetElevationForStation(pVCL, curend).GetValueOrDefault(ymin);
                                // Grid stations before the real start, which exist because the
                                // start was rounded down, use the start elevation so they do not
                                // widen the range.
                                if (curend < start)
                                    ytestelev = initialelev;
                                if (ytestelev < ylowguess)
                                {
                                    ylowguess = ytestelev;
                                }
                                if (ytestelev > yhighguess)
                                {
                                    yhighguess = ytestelev;
                                }
                                // This is the vertical fit test. The elevation range is multiplied
                                // by the vertical scale, with two units of scale added as margin,
                                // and compared with the model height left for the profile. For
                                // example, with scale 10 and a range of 12, the test gives 12*10 +
                                // 2*10 = 140.
                                if (((yhighguess - ylowguess) * scale + 2 * scale) > ysizeprof)
                                {
                                    // The window keeps the last step that still fit. For example,
                                    // with curstart 120 and a failure at 180, shift becomes 50.
                                    shift = curend - 10 - curstart;
                                    ylowguess = Math.Floor(ylowguess);
                                    break;
                                }
                                else if ((curend - curstart) * plotscale >= xsizeplot - plotvp.Width)
                                {
                                    shift = (xsizeplot - plotvp.Width) / plotscale;
                                    ylowguess = Math.Floor(ylowguess);
                                    break;
                                }
                                // If the scan reaches the end station without failing, shift holds
                                // the last station that passed minus curstart. For example, 990 -
                                // 900 = 90.
                                shift = curend - curstart;
                            }
                            ylowguess = Math.Floor(ylowguess);
                            // With ysizeprof 70, scale 10 and a range of 3, the test gives 50 <
                            // 70. The step inside then lowers ylowguess by
                            // Math.Floor(0.5*(70-30+20)/10) = 3.
                            if (((yhighguess - ylowguess) * scale + 2 * scale) < ysizeprof)
                            {
                                // When the range fits, the lowest elevation is lowered by about
                                // half of the spare model height, converted back to elevation
                                // units. This places the profile roughly in the middle of its
                                // viewport.
                                ylowguess -= Math.Floor(0.5 * (ysizeprof - (yhighguess - ylowguess) * scale + 2 * scale) / scale);
                            }
                            // correcting the first profile viewport to make sure it does not bleed and move in case there's no shift
                            if (shift == 0)
                            {
                                // In this branch no viewport is placed and curstart does not
                                // advance. Each pass only moves the cursor right by 0.3 of the
                                // header width, so the loop ends at the latest when the cursor
                                // passes the sheet edge.
                                initialelev = BellaVan.BellaVan.GetElevationForStation(pVCL, curstart).GetValueOrDefault(ymin);
                                shifter = shifter.Add(new Vector3d(shift + 0.3 * plotvp.Width, 0, 0));
                                // Sheet ends once the start has reached the end station, or the
                                // cursor has passed the sheet's right edge.
                                if (curstart - start >= ycoord - start) finished = true;
                                if (shifter.X >= Xoff + xsizeplot) finished = true;
                            }
                            else
                            {
                                // if it is the last profile viewport, we use flexible width
                                if (curstart + shift == ycoord)
                                {
                                    // The window becomes all the paper width left up to the
                                    // sheet's right edge, converted to model units.
                                    shift = (Xoff + xsizeplot - shifter.X) / plotscale;
                                    // The extra run is split evenly before and after the remaining
                                    // stations. For example, with curstart 900, end 990 and a new
                                    // shift of 120, curstart moves back by (120-90)/2 = 15 to 885,
                                    // so the window covers 885 to 1005.
                                    curstart -= (shift - (ycoord - curstart)) / 2;
                                }
                                Viewport vpProf = new Viewport();
                                curSpace.AppendEntity(vpProf);
                                Tx.AddNewlyCreatedDBObject(vpProf, true);
                                vpProf.On = true;
                                double tempWidth = shift * plotscale;

                                vpProf.Width = tempWidth;
                                // This height equals availablepaperysize, so the profile fills the
                                // sheet from the top of the band row to the top of the viewport
                                // height.
                                vpProf.Height = ysizeprof * plotscale;
                                vpProf.CenterPoint = shifter.Add(new Vector3d(0.5 * tempWidth, 0.5 * vpProf.Height, 0.0));
                                // The X offset is the middle station of the window, measured from
                                // the view's first vertex. The Y offset lifts the view to the
                                // lowered bottom elevation and then adds half the viewport's model
                                // height, so that elevation lands on the viewport's bottom edge.
                                Point3d profileviewtarget = linFromBasePoly.GetPoint3dAt(0).Add(new Vector3d(curstart - xmin + 0.5 * shift, scale * (ylowguess - ymin) + 0.5 * availablepaperysize / plotscale, 0.0));
                                vpProf.ViewCenter = Point2d.Origin;
                                vpProf.ViewTarget = profileviewtarget;
                                vpProf.CustomScale = plotscale;
                                vpProf.Locked = true;

                                Viewport vpProfLabel1 = new Viewport();
                                curSpace.AppendEntity(vpProfLabel1);
                                Tx.AddNewlyCreatedDBObject(vpProfLabel1, true);
                                vpProfLabel1.On = true;
                                // The label viewport is 0.3 of the header width and sits just left
                                // of the cursor. It shares the profile's height and target Y, so
                                // its labels line up with the profile.
                                vpProfLabel1.Width = 0.3 * plotvp.Width;
                                vpProfLabel1.Height = vpProf.Height;
                                vpProfLabel1.CenterPoint = shifter.Add(new Vector3d(-0.5 * vpProfLabel1.Width, 0.5 * vpProfLabel1.Height, 0.0));
                                vpProfLabel1.ViewCenter = Point2d.Origin;
                                // With a target 0.175 header widths left of the first vertex and a
                                // model width of 0.3 header widths, it shows the strip from 0.325
                                // to 0.025 header widths left of that vertex.
                                vpProfLabel1.ViewTarget = new Point3d(linFromBasePoly.GetPoint3dAt(0).X-0.175*xsizeplan,profileviewtarget.Y,0);
                                vpProfLabel1.CustomScale = plotscale;
                                vpProfLabel1.Locked = true;

                                // The plan-location viewport has the profile's width and the
                                // header's height and sits directly under the profile viewport in
                                // the band row.
                                Viewport vpLoc = new Viewport();
                                curSpace.AppendEntity(vpLoc);
                                Tx.AddNewlyCreatedDBObject(vpLoc, true);
                                vpLoc.On = true;
                                vpLoc.Width = vpProf.Width;
                                vpLoc.Height = plotvp.Height;
                                vpLoc.CenterPoint = shifter.Add(new Vector3d(plotscale * (0.5 * shift), -0.5 * plotscale * ysizeplan, 0.0));
                                vpLoc.ViewCenter = Point2d.Origin;
                                // It targets the same middle station as the profile, half a header
                                // height below the first vertex's level. This shows the band strip
                                // of model space that matches the header viewport.
                                vpLoc.ViewTarget = linFromBasePoly.GetPoint3dAt(0).Add(new Vector3d(curstart - xmin + 0.5 * shift, -0.5 * ysizeplan, 0.0));
                                vpLoc.CustomScale = plotscale;
                                vpLoc.Locked = true;

                                curstart += shift;
                                initialelev = BellaVan.BellaVan.GetElevationForStation(pVCL, curstart).GetValueOrDefault(ymin);
                                // The cursor advances by the profile width plus one label width,
                                // so the next label viewport fits between this profile and the
                                // next one.
                                shifter = shifter.Add(new Vector3d(shift * plotscale + vpProfLabel1.Width, 0, 0));
                                if (curstart - start >= ycoord - start) finished = true;
                                if (shifter.X >= Xoff + xsizeplot) finished = true;
                            }
                        } while (finished == false);

                        // add polyline to display plot boundaries. 
                        Autodesk.AutoCAD.DatabaseServices.Polyline acPoly = new Autodesk.AutoCAD.DatabaseServices.Polyline(4);

                        // The rectangle is in paper units. It starts at the viewport origin and
                        // spans the marker's width and the entered viewport height.
                        acPoly.AddVertexAt(0, new Point2d(Xoff, Yoff), 0, 0, 0);
                        acPoly.AddVertexAt(1, new Point2d(Xoff, Yoff + ysize), 0, 0, 0);
                        acPoly.AddVertexAt(2, new Point2d(Xoff + polyLayout.GeometricExtents.MaxPoint.X - polyLayout.GeometricExtents.MinPoint.X, Yoff + ysize), 0, 0, 0);
                        acPoly.AddVertexAt(3, new Point2d(Xoff + polyLayout.GeometricExtents.MaxPoint.X - polyLayout.GeometricExtents.MinPoint.X, Yoff), 0, 0, 0);
                        acPoly.Closed = true;

                        curSpace.AppendEntity(acPoly);
                        Tx.AddNewlyCreatedDBObject(acPoly, true);
                    }
                }

                // Committing Tx keeps every viewport and boundary created for all sheets. If a
                // cancel or exception happens before this point, all of them are discarded
                // together.
                Tx.Commit();
            }
            // The view polyline stays open for the sheets, read in the nested transaction whose
            // changes this Commit keeps.
            tr.Commit();
        }

        /// <summary>
        /// The command collects the prefixed layout names, loads the stamp block, asks which value
        /// feeds each attribute tag, and then inserts one block reference at the paper-space origin
        /// on each layout that has a marker.
        /// </summary>
        [CommandMethod("planLAYOUTSTAMP")]
        public void AddPlanLayoutStamp()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            PromptStringOptions lpName = new PromptStringOptions("\nEnter layouts prefix");
            PromptResult lpRes = doc.Editor.GetString(lpName);
            if (lpRes.Status != PromptStatus.OK) { return; }
            string layprefix = lpRes.StringResult;

            PromptOpenFileOptions stampName = new PromptOpenFileOptions("Select plot stamp block DWG file:");
            stampName.Filter = ("AutoCAD drawing file (*.dwg)|*.dwg");
            PromptFileNameResult stampfilesname = doc.Editor.GetFileNameForOpen(stampName);
            if (stampfilesname.Status != PromptStatus.OK) { return; }
            string filename = System.IO.Path.GetFileName(stampfilesname.StringResult);
            // The block is named after the DWG file without its extension, and the file's folder
            // is passed separately to RegisterBlockDef.
            string blkname = System.IO.Path.GetFileNameWithoutExtension(filename);
            
            List<string> layoutNameList = new List<string>();
            using (Transaction Tx = doc.Database.TransactionManager.StartTransaction())
            {
                DBDictionary layoutdict = Tx.GetObject(doc.Database.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry item in layoutdict)
                {
                    ObjectId layoutId = item.Value;
                    Layout curlayout = Tx.GetObject(layoutId, OpenMode.ForRead) as Layout;

                    if (curlayout.LayoutName.StartsWith(layprefix))
                        layoutNameList.Add(curlayout.LayoutName);
                }
                // This first transaction only reads layout names, so it commits with no changes.
                Tx.Commit();
            }
            // The returned id is used as the block definition for every insertion below.
            ObjectId blkId = BellaVan.BellaVan.RegisterBlockDef(blkname,System.IO.Path.GetDirectoryName( stampfilesname.StringResult));
            using (Transaction Tx = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord blockDef = (BlockTableRecord)Tx.GetObject(blkId, OpenMode.ForRead);
                List<string> tags = new List<string>();
                // The tags are collected in the definition's iteration order. The insertion loop
                // walks the definition in the same order, so tagnums[count] stays aligned with
                // each attribute.
                if (blockDef.HasAttributeDefinitions)
                {
                    foreach (ObjectId oid in blockDef)
                    {
                        DBObject obj = Tx.GetObject(oid, OpenMode.ForRead);
                        // This is an exact type check, so only attribute definitions are counted,
                        // both here and during insertion.
                        if (obj.GetType() == typeof(AttributeDefinition))
                        {
                            tags.Add(((AttributeDefinition)obj).Tag);
                        }
                    }
                }
                // The menu numbers are the indices into propvals built for each layout: 0 gives an
                // empty string, 1 the start station, 2 the end station and 3 the sheet number.
                doc.Editor.WriteMessage("\n0. NONE" +
                    "\n1. Starting station for layout" +
                    "\n2. Ending station for layout" +
                    "\n3. Sheet number");

                List<int> tagnums = new List<int>();
                foreach(string tag in tags)
                {
                    PromptIntegerOptions opts = new PromptIntegerOptions("");
                    opts.Message = "\nPick data to associate with attribute:" + "\"" + tag + "\"";
                    // The text screen is shown so the menu printed above stays visible while each
                    // tag is prompted.
                    Autodesk.AutoCAD.ApplicationServices.Application.DisplayTextScreen = true;
                    PromptIntegerResult tagnum = doc.Editor.GetInteger(opts);
                    if(tagnum.Status != PromptStatus.OK) { return; }
                    // The number is stored unchecked and later used directly as an index into the
                    // four-entry propvals list.
                    int x = tagnum.Value;
                    tagnums.Add(x);
                }

                foreach (string name in layoutNameList)
                {
                    ObjectId curLayoutId = LayoutManager.Current.GetLayoutId(name);
                    Layout curLayout = (Layout)Tx.GetObject(curLayoutId, OpenMode.ForRead);
                    SelectionSet ss = doc.Editor.SelectAll(new SelectionFilter(new TypedValue[] {
                                                                            new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                                                                            new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_LayoutViewports"),
                                                                            new TypedValue((int)DxfCode.LayoutName, name)
                                                                            })).Value;

                    if (ss == null || ss.Count == 0)
                    {
                        continue;
                    }
                    ObjectId polyLayoutId = ss.GetObjectIds()[0];
                    TypedValue[] pViewXdata = Tx.GetObject(polyLayoutId, OpenMode.ForRead, true, true).GetXDataForApplication("ELRILOR_LayoutViewports").AsArray();

                    List<string> propvals = new List<string>();
                    propvals.Add("");
                    // F2 formats a value to two decimals, for example 1234.5 as "1234.50", using
                    // the current culture's decimal separator.
                    propvals.Add(string.Format("{0:F2}", ((Point3d)(object)pViewXdata[2].Value).X));
                    propvals.Add(string.Format("{0:F2}", ((Point3d)(object)pViewXdata[2].Value).Y));
                    // The sheet number is the layout name without the prefix. For example, the
                    // prefix "PR-" and the layout "PR-07" give "07".
                    propvals.Add(name.Substring(layprefix.Length));

                    BlockTableRecord curSpace = (BlockTableRecord)Tx.GetObject(curLayout.BlockTableRecordId, OpenMode.ForWrite);
                    // The block is inserted at the paper-space origin with the default scale and
                    // rotation.
                    BlockReference blkRef = new BlockReference(Point3d.Origin, blkId);
                    ObjectId blkRefId = curSpace.AppendEntity(blkRef);
                    Tx.AddNewlyCreatedDBObject(blkRef, true);

                    if (blockDef.HasAttributeDefinitions)
                    {
                        int count = 0;
                        foreach (ObjectId oid in blockDef)
                        {
                            DBObject obj = Tx.GetObject(oid, OpenMode.ForRead);
                            if (obj.GetType() == typeof(AttributeDefinition))
                            {
                                AttributeReference attRef = new AttributeReference();
                                // SetAttributeFromBlock copies the definition's properties and
                                // places the attribute using the reference's BlockTransform.
                                attRef.SetAttributeFromBlock((AttributeDefinition)obj, blkRef.BlockTransform);
                                // count only advances on attribute definitions, so it indexes
                                // tagnums in the same order in which the tags were prompted.
                                string value = propvals[tagnums[count]];
                                attRef.TextString = value;

                                ObjectId blkAttRefId = blkRef.AttributeCollection.AppendAttribute(attRef);
                                Tx.AddNewlyCreatedDBObject(attRef, true);
                                count++;
                            }
                        }
                    }
                }
                // The block references and their attributes from all layouts are committed
                // together here.
                Tx.Commit();
            }
        }
    }
}
