/*
 * Builds the right-click menus that the plugin shows in the drawing and on a pane, and holds the
 * handlers behind their items. getContextMenu inspects the first selected object: it first checks
 * the object's group for known xdata application names and adds one menu section for each name
 * found, then adds sections by the object's exact type for profile views, simple profiles, section
 * views and 3D featurelines. Most items call a command class with a name captured when the menu
 * was built, while the profile items reopen the entity through RunWithEntity. getContextMenu must
 * run before UpdateProfileLine_Click, which reads the _entityId it stores. PaneRightClick builds a
 * separate utility menu whose items only send command strings to the command line.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ELRILOR;
using ELRILOR.Properties;
using BellaVan;
using RalveTro;
using RalveTro;
using acApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace LorraLix
{
    public partial class MyPlugin : IExtensionApplication
    {
        #region mapping
        // Id of the object the context menu was last built for.
        private ObjectId _entityId;
        //Misc mapping: polylines, lines, texts etc
        private void getContextMenu(ref ContextMenuStrip cms, Autodesk.AutoCAD.EditorInput.PromptSelectionResult ss)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // This transaction is only disposed, never committed, so nothing opened here is
            // changed. _entity keeps a reference to an object opened in it; the click handlers
            // reopen the object by its id after it has ended.
            Transaction tr = doc.Database.TransactionManager.StartTransaction();
            // Only the first id of the selection is used, so ss.Value must be non-null and hold at
            // least one id; the cast to Entity fails for any object that is not an entity.
            Entity ent = (Entity)tr.GetObject(ss.Value.GetObjectIds()[0], OpenMode.ForRead);
            // The id is stored for UpdateProfileLine_Click, which reads the profile view xdata
            // later, outside this method.
            _entity = ent;
            ObjectId entId = ent.ObjectId;
            // Overwritten each time a menu is built, so UpdateProfileLine_Click always works on
            // the object of the most recently built menu, not necessarily the one whose menu item
            // was clicked.
            _entityId = entId;
            //test if group
            if (BellaVan.BellaVan.GetGroupsForObjectId(_entity.ObjectId).Length != 0)
            {
                // Only the single group returned here is inspected, even when the object belongs
                // to several groups. Each xdata check below is an independent if, so a group
                // carrying several of these application names gets several sections appended in
                // this order.
                Group gr = RalveTro.PlanCommand.GetGroupForObjectId(_entity.ObjectId);
                //alignment
                if (gr.GetXDataForApplication("CS_Alignment") != null)
                {
                    Color color = Color.Red;
                    // The xdata array must have at least three entries or this indexing throws;
                    // the value read here is replaced on the next statement.
                    string name = gr.GetXDataForApplication("CS_Alignment").AsArray()[2].Value.ToString();

                    // The name shown and passed to every handler comes from the group description:
                    // the text after the first '=' in the second ';'-separated field. For
                    // "A;NAME=HCL1;B" this gives "HCL1". A description with no ';' or no '=' in
                    // that field throws IndexOutOfRangeException while the menu is being built.
                    name = name = gr.Description.Split(';')[1].Split('=')[1];

                    ToolStripItem tsi;

                    // A disabled item used as the coloured section title; it has no Click handler.
                    tsi = cms.Items.Add("ALIGNMENT: " + name);
                    tsi.BackColor = Color.MistyRose;
                    tsi.Enabled = false;

                    cms.Items.Add("-");
                    //Station redefinition
                    tsi = cms.Items.Add("Redefine alignment stations");
                    tsi.ForeColor = color;
                    // Each lambda captures this block's own name local, so the command acts on the
                    // alignment the menu was built for when it is clicked later.
                    tsi.Click += (o, ea) =>
                    {
                        PlanCommand.RedefineStation(name);
                    };
                    //Label non-ortogonal alignment
                    tsi = cms.Items.Add("Label alignment", ELRILOR.Properties.Resources.LBLALI);
                    tsi.ForeColor = color;
                    tsi.Click += (o, ea) =>
                    {
                        LabelAlignment labelalignment = new LabelAlignment(name);
                        // Shown modeless with no owner, so the dialog stays open while the user
                        // goes on working in the drawing.
                        Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(null, labelalignment);
                    };
                    //offset horizontal alignment - hcl offset
                    tsi = cms.Items.Add("Alignment offset");
                    tsi.ForeColor = color;
                    tsi.Click += (o, ea) =>
                    {
                        PlanCommand.HclOffset(name);
                    };
                    //Superelevation diagram
                    tsi = cms.Items.Add("Superelevation", ELRILOR.Properties.Resources.SuperElevation);
                    tsi.ForeColor = Color.Purple;
                    tsi.Click += (o, ea) =>
                    {
                        PlanCommand.HclSuperelevationPattern(name);
                    };

                    cms.Items.Add("-");
                    //extraordinary stations
                    tsi = cms.Items.Add("Special stations manager");
                    tsi.ForeColor = color;
                    tsi.Click += (o, ea) =>
                    {
                        PlanCommand.SpecialStations(name);
                    };
                    //station-offset insertion
                    tsi = cms.Items.Add("Station/Offset");
                    tsi.ForeColor = color;
                    tsi.Click += (o, ea) =>
                    {
                        PlanCommand.StationOffset(name);
                    };

                    cms.Items.Add("-");
                    //cutting lines
                    tsi = cms.Items.Add("Dynamic alignment");
                    tsi.ForeColor = color;
                    tsi.Click += (o, ea) =>
                    {
                        PlanCommand.DynamicHcl(name);
                    };
                    cms.Items.Add("-");
                    //open sections browser
                    tsi = cms.Items.Add("Alignment sections browser");
                    tsi.ForeColor = color;
                    tsi.Click += (o, ea) =>
                    {
                        XsecCommands.CrossSectionsStepView(name);
                    };
                }

                //check on surface:
                //get Surface
                if (gr.GetXDataForApplication("ELRILOR__Surface") != null)
                {
                    Color color = Color.DarkGreen;
                    // The surface name is the second xdata value, so the array needs at least two
                    // entries; every surface item below captures it.
                    string name = gr.GetXDataForApplication("ELRILOR__Surface").AsArray()[1].Value.ToString();
                    cms.Items.Add("-");
                    ToolStripItem tsitem = cms.Items.Add("SURFACE: " + name);
                    tsitem.BackColor = Color.Chartreuse;
                    tsitem.Enabled = false;
                    cms.Items.Add("-");
                    //surfaces manager
                    tsitem = cms.Items.Add("Surfaces manager", Resources.Surfman);
                    tsitem.ForeColor = color;
                    tsitem.Click += (o, ee) => SurfaceCmd.SurfaceManager(name);
                    cms.Items.Add("-");
                    //isolines
                    ToolStripItem iso = cms.Items.Add("Create contours", Resources.ISO_small);
                    iso.ForeColor = color;
                    iso.Click += (o, ea) =>
                    {
                        SurfaceCmd.Isolines(name);
                    };
                    cms.Items.Add("-");
                    //Point on surface
                    iso = cms.Items.Add("Place point on surface");
                    iso.ForeColor = color;
                    iso.Click += (o, ea) =>
                    {
                        SurfaceCmd.PointOnSurface(name);
                    };
                    //elevations on grid
                    iso = cms.Items.Add("Label elevations on input grid");
                    iso.ForeColor = color;
                    iso.Click += (o, ea) =>
                    {
                        SurfaceCmd.SurfaceElevationsOnGrid(name);
                    };
                }
                //get contour collection
                if (gr.GetXDataForApplication("CECS__Isolines") != null)
                {
                    // When the xdata holds only the application name, the name is empty and the
                    // title reads "CONTOURS: " with nothing after it.
                    string name = gr.GetXDataForApplication("CECS__Isolines").AsArray().Length>1 ? gr.GetXDataForApplication("CECS__Isolines").AsArray()[1].Value.ToString() : "";
                    cms.Items.Add("-");
                    ToolStripItem tsi = cms.Items.Add("CONTOURS: " + name);
                    tsi.Enabled = false;
                    cms.Items.Add("-");
                    //label heights
                    tsi = cms.Items.Add("Label contours", Resources.LBLISO);
                    tsi.Click += (o, ea) =>
                    {
                        // Unlike the other sections, this command receives no name, so it does not
                        // depend on the contour collection shown in the title.
                        SurfaceCmd.LabelContours();
                    };
                }

                //get pavement model
                if (gr.GetXDataForApplication("CECS_ModelSurface") != null)
                {
                    // Same description parsing as the alignment name: the second ';' field, then
                    // the text after '='.
                    string name = gr.Description.Split(';')[1].Split('=')[1];
                    cms.Items.Add("-");
                    ToolStripItem tsi = cms.Items.Add("Pavement model: " + name);
                    tsi.Enabled = false;
                    cms.Items.Add("-");
                    tsi = cms.Items.Add("Update pavement (road) model");
                    tsi.Click += (o, ea) =>
                    {
                        // The captured name is passed to onUpdatePavement when the item is
                        // clicked, not when the menu is built.
                        onUpdatePavement(name);
                    };
                }

                //get FeatureLineSurface
                if (gr.GetXDataForApplication("ELRILOR_FeaturelineSurface") != null)
                {
                    // A description starting with the slope-surface marker is shown as "Slope to
                    // surface: " plus the text after '=' in its second field; any other
                    // description is shown whole.
                    string name = gr.Description.StartsWith("CS__SlopeSurface") ? "Slope to surface: " + gr.Description.Split(';')[1].Split('=')[1] : gr.Description;
                    string source = gr.GetXDataForApplication("ELRILOR_FeaturelineSurface").AsArray()[1].Value.ToString();
                    cms.Items.Add("-");
                    // This section adds only a disabled title between separators; no command items
                    // follow it.
                    ToolStripItem tsi = cms.Items.Add("FeatureLine Surface: " + name);
                    tsi.Enabled = false;
                    cms.Items.Add("-");

                }
            }

            //3d features
            //polylines
            if (ent.GetType() == typeof(Polyline))
            {
                //profile
                if (ent.GetXDataForApplication("CECS_ProfileView") != null)
                {
                    Color color = Color.SlateBlue;

                    // A disabled title with a fixed text; unlike the group sections it names no
                    // object.
                    ToolStripItem tsi = cms.Items.Add("PROFILE");
                    tsi.BackColor = Color.PaleTurquoise;
                    tsi.Enabled = false;
                    cms.Items.Add("-");
                    //update profile display lines

                    tsi = cms.Items.Add("Update profile lines in view");
                    tsi.ForeColor = Color.ForestGreen;
                    // A named handler rather than a lambda. It reads the profile from _entityId, not
                    // from a captured variable.
                    tsi.Click += UpdateProfileLine_Click;
                    cms.Items.Add("-");
                    //style 1
                    tsi = cms.Items.Add("Vertical curve");
                    tsi.ForeColor = color;
                    // The lambdas capture the id and reopen the entity, since the transaction
                    // above is disposed at the end of this method.
                    tsi.Click += (o, ee) => RunWithEntity(entId, en => CSProfile.DrawVerticalCurve(en));
                    //style 2
                    tsi = cms.Items.Add("Free vertical curve");
                    tsi.ForeColor = color;
                    tsi.Click += (o, ee) => RunWithEntity(entId, en => CSProfile.FreeVerticalCurve(en));
                    //style 3
                    tsi = cms.Items.Add("Fit vertical curve");
                    tsi.ForeColor = color;
                    tsi.Click += (o, ee) => RunWithEntity(entId, en => CSProfile.FitVerticalCurve(en));
                    cms.Items.Add("-");
                    //horizontal bands
                    tsi = cms.Items.Add("Define profile bands");
                    tsi.ForeColor = color;
                    tsi.Click += (o, ee) => RunWithEntity(entId, en => ProfileCmd.AddProfileBands(en));

                    //station - elevation markers

                    tsi = cms.Items.Add("Station / Elevation marker");
                    tsi.ForeColor = color;
                    tsi.Click += (o, ee) => RunWithEntity(entId, en => CSProfile.StationElevation(en));

                }
                //simple profile
                if (ent.GetXDataForApplication("ELRILOR_SimpleProfile") != null)
                {
                    Color ocol = Color.PaleTurquoise;
                    cms.Items.Add("-");
                    ToolStripItem tsi = cms.Items.Add("SIMPLE PROFILE");
                    tsi.BackColor = Color.LightSkyBlue;
                    tsi.Enabled = false;
                    cms.Items.Add("-");

                    // The update runs with true as its only argument; the selected polyline is not
                    // passed to it.
                    ToolStripItem tsiAsurface = cms.Items.Add("Update featureline from profile", Resources.Update);
                    tsiAsurface.ForeColor = ocol;
                    tsiAsurface.Click += (o, ee) =>
                    {
                        CSProfile.Profile2FeatureLine(true);
                    };
                }

                //section view
                if (ent.GetXDataForApplication("CECS_SectionView") != null)
                {
                    Color ocol = Color.DarkRed;
                    // This title stays enabled, unlike the others, and has no Click handler.
                    ToolStripItem tsi = cms.Items.Add("CROSS SECTIONS");
                    tsi.BackColor = Color.OrangeRed;
                    cms.Items.Add("-");
                    //label sections

                    ToolStripItem tsitsi = cms.Items.Add("Label sections");
                    tsitsi.ForeColor = ocol;
                    tsitsi.Click += (o, ee) =>
                    {
                        XsecCommands.LabelXSectionDetails();
                    };
                    cms.Items.Add("-");
                    //Manage sections
                    tsitsi = cms.Items.Add("Group sections");
                    tsitsi.ForeColor = ocol;
                    tsitsi.Click += (o, ee) =>
                    {
                        XSectionsManager.GroupXSections();
                    };
                }

            }
            //3d polyline:featureline
            if (ent.GetType() == typeof(Polyline3d))
            {
                Color ocol = Color.Firebrick;
                ToolStripItem tsi = cms.Items.Add("FEATURELINE");
                tsi.BackColor = Color.PeachPuff;
                tsi.Enabled = false;
                tsi = cms.Items.Add("-");
                tsi.ForeColor = ocol;
                tsi = cms.Items.Add("Manage");
                tsi.ForeColor = ocol;
                tsi.Click += (o, ee) =>
                {
                    // None of the featureline commands receives the selected entity or its id;
                    // they run on their own input.
                    CSModel.FeaturelinesManager();
                };
                //model
                tsi = cms.Items.Add("Featureline model");
                tsi.ForeColor = ocol;
                tsi.Click += (o, ee) =>
                {
                    CSModel.FeaturelineModel();
                };
                //create profile
                cms.Items.Add("-").ForeColor = ocol;
                tsi = cms.Items.Add("Create profile");
                tsi.ForeColor = ocol;
                tsi.Click += (o, ee) =>
                {
                    CSModel.Featureline2Profile();
                };
                //manual edit
                tsi = cms.Items.Add("Edit elevations");
                tsi.ForeColor = ocol;
                tsi.Click += (o, ee) =>
                {
                    CSModel.FeaturelineElevationEdit();
                };
                //codes
                cms.Items.Add("-").ForeColor = Color.PapayaWhip;
                tsi = cms.Items.Add("Code featureline");
                tsi.ForeColor = ocol;
                tsi.Click += (o, ee) =>
                {
                    CSModel.FeaturelineCodes();
                };
                //Station offset
                tsi = cms.Items.Add("Stations-Offset featureline");
                tsi.ForeColor = ocol;
                tsi.Click += (o, ee) =>
                {
                    CSModel.FeaturelineStationOffset();
                };
                //3d ops

                cms.Items.Add("-").ForeColor = Color.PapayaWhip;
                tsi = cms.Items.Add("Slopes to surface");
                tsi.ForeColor = ocol;
                tsi.Click += (o, ee) =>
                {
                    CSModel.Slopes2Terrain();
                };
                //featureline on surface
                tsi = cms.Items.Add("Project on surface");
                tsi.ForeColor = ocol;
                tsi.Click += (o, ee) =>
                {
                    CSModel.Featureline2Surface();
                };
            }

            // Disposing without Commit aborts the transaction; nothing read here was modified, and
            // the menu items keep only names and ids, not open objects, except the _entity
            // reference set above.
            tr.Dispose();
        }
        // Opens the entity by id in a new transaction and passes it to the action.
        private void RunWithEntity(ObjectId id, Action<Entity> action)
        {
            // Menu clicks run outside an AutoCAD command, so the document is locked before the
            // transaction is started. The usings release the transaction first and then the lock.
            Document doc = acApp.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The entity is opened for read; an action that needs to change it must upgrade it
                // itself, inside this same transaction.
                action((Entity)tr.GetObject(id, OpenMode.ForRead));
                // Commit runs only after the action returns, so anything the action changed
                // through this transaction is kept. If the action throws, the transaction is
                // disposed without commit and its changes are aborted.
                tr.Commit();
            }
        }
        /// <summary>
        /// Builds a new utility menu on every call and shows it at (X, Y); ContextMenuStrip.Show
        /// with a Point treats it as a screen position.
        /// </summary>
        private void PaneRightClick(int X, int Y)
        {
            System.Drawing.Point pos = new Point(X, Y);
            ContextMenuStrip cms = new ContextMenuStrip();
            // Title item with white text on light blue; it stays enabled but has no Click handler.
            ToolStripItem tsit = cms.Items.Add("UTILITY");

            tsit.BackColor = Color.LightBlue;
            tsit.ForeColor = Color.White;
            //quick filter
            tsit = cms.Items.Add("Quick filter", Resources.FF);
            tsit.Click += (o, ee) =>
            {
                // Each item sends a command name followed by a space, which acts as Enter. The
                // command runs asynchronously after this handler returns, without activating the
                // document and with echo to the command line.
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("FF ", false, false, true);
            };
            cms.Items.Add("-");
            //lup
            tsit = cms.Items.Add("Length?", Resources.LUPIT);
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("L? ", false, false, true);
            };
            //crossing length
            tsit = cms.Items.Add("Length perpendicular?");
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("LN? ", false, false, true);
            };
            //sum len
            tsit = cms.Items.Add("Summary length", Resources.SUMLEN);
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("SUMLEN ", false, false, true);
            };
            //summed area
            tsit = cms.Items.Add("Summay area", Resources.SUMAREA);
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("SUMAREA ", false, false, true);
            };
            cms.Items.Add("-");

            //grupit
            tsit = cms.Items.Add("Grade?", Resources.GUPIT);
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("G? ", false, false, true);
            };
            //chgrade
            tsit = cms.Items.Add("Change line grade", Resources.CHGRADE);
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("CHGRADE ", false, false, true);
            };

            //apply grade from sample line
            tsit = cms.Items.Add("Apply grade from sample line");
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("COPYGRADE ", false, false, true);
            };
            //label grade at point
            tsit = cms.Items.Add("Label grade value", Resources.LBLGRADE);
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("LBLGRADE ", false, false, true);
            };
            cms.Items.Add("-");

            //coordinate grid north icon
            tsit = cms.Items.Add("Coord grid-North icon", Resources.CGRID);
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("CGRID ", false, false, true);
            };
            //grid auto label
            tsit = cms.Items.Add("Label coords to coord-grid blocks");
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("EDGRID ", false, false, true);
            };
            cms.Items.Add("-");

            //triangle
            tsit = cms.Items.Add("Triangle", Resources.TRI);
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("TRI ", false, false, true);
            };

            //mark elevation
            tsit = cms.Items.Add("Elevation mark", Resources.BUBA);
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("BUBA ", false, false, true);
            };

            //alignment layouts
            tsit = cms.Items.Add("Prepare alignment layouts");
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("PREPARE ", false, false, true);
            };


            //polyline conversion
            tsit = cms.Items.Add("Convert 3d polylines");
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("PLCONVERT ", false, false, true);
            };
            //Layer copy
            tsit = cms.Items.Add("Set layer/color from sample");
            tsit.Click += (o, ee) =>
            {
                acApp.DocumentManager.MdiActiveDocument.SendStringToExecute("LAYCOL ", false, false, true);
            };
            // AboveRight opens the menu upward and to the right of the given point.
            cms.Show(pos, ToolStripDropDownDirection.AboveRight);
        }
        /// <summary>
        /// Redraws every surface profile line that belongs to the profile view whose base polyline
        /// is _entityId. It erases the old line entities and cuts the surface again.
        /// </summary>
        private void UpdateProfileLine_Click(object sender, EventArgs e)
        {
            // Runs as a menu Click handler outside any command, so the document is locked for the
            // erasures and the new entities below.
            Document doc = acApp.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                // Reopens the object whose id getContextMenu stored last; the profile-view menu is
                // only built for a Polyline with this xdata, which the cast below relies on.
                Entity pvEnt = (Entity)tr.GetObject(_entityId, OpenMode.ForRead);
                // The xdata must hold at least six values; index 1 is read as the profile name
                // used to match surface-line groups and to cut the surface.
                TypedValue[] tv = pvEnt.GetXDataForApplication("CECS_ProfileView").AsArray();
                string pwname = tv[1].Value.ToString();
                // Direct unboxing casts, so these xdata values must be stored as doubles or an
                // InvalidCastException is thrown.
                double rl = (double)tv[3].Value;
                double rr = (double)tv[4].Value;
                double VES = (double)tv[5].Value;
                Polyline ent = (Polyline)pvEnt;    //base line
                Point3d Pt = ent.StartPoint;
                // The window spans the base polyline's geometric extents, and only entities lying
                // fully inside it are selected, so a surface line reaching outside the extents is
                // not found and not updated.
                var SS = doc.Editor.SelectWindow(ent.GeometricExtents.MinPoint, ent.GeometricExtents.MaxPoint);
                // Returning here disposes the transaction without commit; nothing has been changed
                // yet at this point.
                if (SS.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return;
                List<ObjectId> oids = SS.Value.GetObjectIds().ToList();//get polylines
                List<Group> groups = new List<Group>();
                    foreach (ObjectId oid in oids)
                    {
                        // Selected entities that belong to no group are skipped.
                        Group group = RalveTro.PlanCommand.GetGroupForObjectId(oid);
                        if (group == null) continue;

                        if (group.Description.StartsWith(("CS__ProfileViewSurfaceLine")))
                        {
                            string[] st = group.Description.Split(';');
                            string pw = st[1].Substring(5).Split('@')[0];   //read name of profile

                            if (pw == pwname) groups.Add(group);

                        }
                    }

                    //to new profile lines
                    groups = groups.Distinct().ToList();
                    foreach (var gr in groups)
                    {
                        Entity[] gents = RalveTro.CSAlignment.GetGroupEntities(gr);
                        foreach (var gent in gents)
                        {
                            // Erase needs write access, so each member entity is upgraded to write
                            // before it is erased.
                            gent.UpgradeOpen();
                            gent.Erase();
                        }

                        //add styled units
                        string[] sst = gr.Description.Split(';');
                        // From the same example field, the text after '@' is split on '_': "TER"
                        // is the surface name and "2.5" the text height. Double.Parse uses the
                        // current culture, so the decimal separator in the description must match
                        // it.
                        string surfename = sst[1].Substring(5).Split('@')[1].Split('_')[0];
                        double txtH = Double.Parse(sst[1].Substring(5).Split('@')[1].Split('_')[1]);

                        // The surface record is looked up only to check that it exists, and the
                        // buffer is disposed straight away.
                        ResultBuffer getsurf = BellaVan.NOD.getXRecord("ELRILOR_Surfaces", surfename);
                        // Returning here disposes the uncommitted transaction, which aborts it, so
                        // the erasures of this group and of every group handled earlier in this
                        // loop are undone as well.
                        if (getsurf == null) return;
                        getsurf.Dispose();
                        // The surface is cut again along the named profile with the text height
                        // taken from the description. The new line is drawn against the base
                        // polyline id and receives the old group description, so the next update
                        // can match it the same way.
                        List<double[]> profile = ProfileCmd.CutSurface(pwname, surfename, txtH);
                        ProfileCmd.DrawProfile(profile, _entityId, gr.Description, true);
                        doc.Editor.WriteMessage("\n" + gr.Description + " profile line modified!");

                    }
                    // Only this commit makes the erasures and the newly drawn profile lines of all
                    // groups permanent.
                    tr.Commit();
                }
            }
        }
        #endregion

    }
}
