/*
 * Builds the plugin's full right-click menu by appending items, separators and nested drop-downs
 * to a ContextMenuStrip supplied by the caller. Every clickable item is wired in one of two ways.
 * Some call a static method of a command class, such as PlanCommand, XsecCommands, CSModel or
 * CmdUtility. Others queue a command string on the active drawing through SendStringToExecute.
 * Items show in the order they are added, so the sequence of Add calls is the menu layout. The
 * method keeps no state of its own; the only shared object is the strip it fills.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using CadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using AcEditor = Autodesk.AutoCAD.EditorInput.Editor;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System.Windows.Forms;
using System.Collections.Generic;

using AcRx = Autodesk.AutoCAD.Runtime;
using WinApp = System.Windows.Forms.Application;
using BellaVan;
using RalveTro;



namespace LorraLix
{
    public partial class MyPlugin : IExtensionApplication
    {
        /// <summary>
        /// Appends the whole menu tree to cms. The parameter is never reassigned, so passing it by
        /// ref has the same effect as passing the reference: the caller's own strip ends up holding
        /// every item. Nothing is cleared first, so calling this twice on one strip adds every item
        /// twice. Building the menu runs no command; each handler does its work only when its item
        /// is clicked.
        /// </summary>
        private void getFullMenu(ref ContextMenuStrip cms)
        {
            // Items.Add(text, image) lets the owning strip create the item, and a ContextMenuStrip
            // creates a ToolStripMenuItem. That is why later code can cast the returned
            // ToolStripItem to ToolStripMenuItem to reach DropDownItems. The local is typed as the
            // base ToolStripItem because that is what Add returns, and it is reused for every
            // top-level entry that follows.
            ToolStripItem menuItem = cms.Items.Add("Google Maps Viewer", ELRILOR.Properties.Resources.GMaps);
            // Tooltips in this menu pair a description with a command name after a tab character.
            // They are display text only and play no part in what the click does.
            menuItem.ToolTipText = "Google Maps based on Serbian coordinate system (SRB_ETRS89)\tGOOGLEMAPSVIEW";
            // The handlers ignore the sender and event arguments and capture no locals.
            // Reassigning menuItem, subMenu or subsubMenu later therefore cannot change what an
            // earlier handler does. A direct call like this one runs synchronously inside the
            // Windows Forms click event and has finished before the event returns.
            menuItem.Click += (o, ee) => CmdUtility.GoogleMapsView();
            // On a menu's item collection, the text "-" produces a ToolStripSeparator rather than
            // a menu item. These separators split the top level into groups. A separator has no
            // Click wiring and nothing casts it.
            cms.Items.Add("-");
            // Surfaces manager appears here and again as the first entry of the SURFACES
            // drop-down, with the same image and the same SurfaceCmd.SurfaceManager("") call.
            menuItem = cms.Items.Add("Surfaces manager", ELRILOR.Properties.Resources.Surfman);
            // SurfaceManager receives an empty string from both menu entries that reach it.
            menuItem.Click += (o, ee) => SurfaceCmd.SurfaceManager("");
            cms.Items.Add("-");
            menuItem = cms.Items.Add("Length?", ELRILOR.Properties.Resources.LUPIT);
            // The active document is read when the item is clicked, not when the menu is built, so
            // the command goes to whichever drawing is active then. SendStringToExecute queues the
            // text to run through the command line once AutoCAD is idle, after the click event has
            // returned. The trailing space acts as Enter. The three flags ask for no activation of
            // the document, no wrap-up of an inactive document, and an echo of the command.
            menuItem.Click += (o, ee) =>
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("L? ", false, false, true);
            // Uses the text-only Add overload, so the item has no image. It is still created as a
            // ToolStripMenuItem and behaves like its neighbours.
            menuItem = cms.Items.Add("Latitude Longitude");
            menuItem.ToolTipText = "Get latitude longitude data for selected point based on Serbian coordinate system (SRB_ETRS89)\tLATLONG";
            // Like Length? above, this entry goes through the queued command line rather than a
            // direct call. These are the only two queued items in the top-level groups before the
            // ALIGNMENTS drop-down.
            menuItem.Click += (o, ee) =>
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("LATLONG ", false, false, true);

            cms.Items.Add("-");
            // Quick section and Long section appear here and again inside CROSS SECTIONS, and both
            // copies call the same XsecCommands methods. Only the copies under CROSS SECTIONS
            // carry tooltips. A change to one handler has to be repeated in the other copy to keep
            // the two entry points in step.
            menuItem = cms.Items.Add("Quick section", ELRILOR.Properties.Resources.QSEC);
            menuItem.Click += (o, ee) => XsecCommands.QuickSection();
            menuItem = cms.Items.Add("Long section");
            menuItem.Click += (o, ee) => XsecCommands.PolylineSection();
            cms.Items.Add("-");
            // The two CODE items form their own separator-bounded group. Both call CmdUtility
            // directly and both carry images from the same resource class as the other icons.
            menuItem = cms.Items.Add("CODE points", ELRILOR.Properties.Resources.CODE);
            menuItem.Click += (o, ee) => CmdUtility.PointCodes();
            menuItem = cms.Items.Add("Tabulate CODE points coords", ELRILOR.Properties.Resources.TABLE);
            menuItem.Click += (o, ee) => CmdUtility.TabulateCodes();

            cms.Items.Add("-");
            // XY label and XYZ label form one group. Each maps to its own CmdUtility method and
            // takes no arguments.
            menuItem = cms.Items.Add("XY label", ELRILOR.Properties.Resources.XY);
            menuItem.Click += (o, ee) => CmdUtility.XYCoordinates();
            menuItem = cms.Items.Add("XYZ label", ELRILOR.Properties.Resources.XYZ);
            menuItem.Click += (o, ee) => CmdUtility.XYZCoordinates();

            cms.Items.Add("-");
            menuItem = cms.Items.Add("LandXML export/import tool", ELRILOR.Properties.Resources.LandXML);
            // These two handlers reach FendaDex.MyCommands by its qualified name, because no using
            // directive in this file imports that namespace.
            menuItem.Click += (o, ee) => FendaDex.MyCommands.LandXmlImportExport();
            menuItem = cms.Items.Add("CECS design data import tool", ELRILOR.Properties.Resources.ELRILOR_logo);
            // This item reuses the ELRILOR_logo image resource as its icon. It closes the last
            // flat group before the nested drop-downs begin.
            menuItem.Click += (o, ee) => FendaDex.MyCommands.CECSDataImporter();


            cms.Items.Add("-");
            menuItem = cms.Items.Add("ALIGNMENTS - Plan");
            // DropDownItems exists only on drop-down item types, so each top-level group needs
            // this cast to get its own submenu. Items added to a drop-down are again created as
            // ToolStripMenuItem, which lets the same cast repeat one level deeper for subsubMenu.
            // An item created as anything else would make the cast throw InvalidCastException.
            ToolStripItem subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Alignment geometry");
            // Third level: the curve-construction entries sit in the drop-down of Alignment
            // geometry, which is itself inside ALIGNMENTS - Plan. The first two entries share the
            // A_R_A image, and the remaining third-level entries have none.
            ToolStripItem subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Simple A-R-A (L-R-L) curve", ELRILOR.Properties.Resources.A_R_A);
            // Every third-level entry under Alignment geometry calls a PlanCommand method directly
            // with no arguments; none of them queues a command string.
            subsubMenu.Click += (o, ee) => PlanCommand.ProstaPutnaKrivina();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Interactive A-R-A (L-R-L) curve", ELRILOR.Properties.Resources.A_R_A);
            subsubMenu.Click += (o, ee) => PlanCommand.ProstaPutnaKrivinaFree();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Parabolic-Arc-Paabolic rail curve ");
            subsubMenu.Click += (o, ee) => PlanCommand.ProstaPutnaKrivinaKubnaParabola();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("'S'/'O' reverse/compound curve");
            subsubMenu.Click += (o, ee) => PlanCommand.SiOkrivina();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Interactive reverse/compound curve");
            subsubMenu.Click += (o, ee) => PlanCommand.FreeSiOkrivina();
            // subsubMenu.Owner is the drop-down that holds subsubMenu, so Owner.Items.Add("-")
            // puts the separator into the Alignment geometry submenu after the last entry added.
            // This has the same effect as calling DropDownItems.Add("-") on subMenu. Owner is only
            // set once the item has been added, which is why each separator follows an Add.
            subsubMenu.Owner.Items.Add("-");
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Tangent to element");
            subsubMenu.Click += (o, ee) => PlanCommand.TangentOnElement();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Attach clothoid");
            subsubMenu.Click += (o, ee) => PlanCommand.AttachElement();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Attach arc");
            subsubMenu.Click += (o, ee) => PlanCommand.AttachArc();
            subsubMenu.Owner.Items.Add("-");
            // A third separator-bounded block inside Alignment geometry. The separators at 78, 85
            // and 94 split this submenu into four runs of entries.
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Clothoid parameter inquiry");
            subsubMenu.Click += (o, ee) => PlanCommand.ClothoidParameterInquery();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Straight/spiral section between two arcs");
            subsubMenu.Click += (o, ee) => PlanCommand.PrelazniceMedjupravac();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Tangent-Arc connecting with spiral");
            subsubMenu.Click += (o, ee) => PlanCommand.PrelazniceLukPravac();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Interactive Tangent-Arc connecting with spiral");
            subsubMenu.Click += (o, ee) => PlanCommand.FreePrelazniceLukPravac();
            subsubMenu.Owner.Items.Add("-");
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("3-Arc curve ");
            subsubMenu.Click += (o, ee) => PlanCommand.TrocentricnaKrivina();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Intersection design");
            subsubMenu.Click += (o, ee) => PlanCommand.IntersectionDesign();
            // A disabled item is drawn greyed out and does not raise Click. The handler wired just
            // above stays attached but cannot run until Enabled is set back to true.
            subsubMenu.Enabled = false;
            // subMenu still points at Alignment geometry, and its Owner is the ALIGNMENTS - Plan
            // drop-down. This separator therefore lands one level up from those above, between
            // Alignment geometry and Define alignment.
            subMenu.Owner.Items.Add("-");
            // From here subMenu is reused for the second-level entries of ALIGNMENTS - Plan.
            // subsubMenu keeps pointing at Intersection design until the vertical-curve submenu
            // reassigns it.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Define alignment");
            // Only Define alignment and Redefine stations in this drop-down queue command strings;
            // the other second-level entries call PlanCommand directly. The two styles differ in
            // timing and visibility. Queued strings run later through the command line and are
            // echoed. Direct calls complete inside the click event.
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("DEFINEALIGNMENT ", false, false, true);
            subMenu.ToolTipText = "Define horizontal alignment base on elements defining gemetry\tDEFINEALIGNMENT";
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Redefine stations");
            // Redefine stations sets no tooltip. A ToolStripItem shows a tooltip only when
            // ToolTipText has been given a value.
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("REDEFINESTATION ", false, false, true);
            subMenu.Owner.Items.Add("-");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create edgelines (Alignment offsets)");
            subMenu.ToolTipText = "Create edgelines for selected alignment based on typical offset value including widening for design vehicles\tHCLOFFSET";
            // HclOffset, like StationOffset, SpecialStations, HclTangTest,
            // HclSuperelevationPattern and DynamicHcl below, receives an empty string from this
            // menu.
            subMenu.Click += (o, ee) => PlanCommand.HclOffset("");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create spiral edgelines (Spiral offsets)");
            subMenu.ToolTipText = "Create part of edgeline geometry for clothoid transitional curve\tCLOOFFSET";
            subMenu.Click += (o, ee) => PlanCommand.ClothoidOffset();
            // Of the three edgeline entries that close this separator-bounded group, this is the
            // only one whose handler takes no empty-string argument besides ClothoidOffset.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Define edgeline geometry for alignment");
            subMenu.ToolTipText = "Define edgeline for alignemnt based on selected objects in drawing\tDEFEDGELINE";
            subMenu.Click += (o, ee) => PlanCommand.DefineEdgelinesAsOffset();
            subMenu.Owner.Items.Add("-");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Station/Offset marker");
            subMenu.ToolTipText = "Create station/offset marker for point in relation to alignment\tSTATIONOFFSET";
            subMenu.Click += (o, ee) => PlanCommand.StationOffset("");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Find station with offset");
            // Unlike most tooltips here, this one holds only a command name with no description or
            // tab. The click still calls PlanCommand directly rather than sending that name.
            subMenu.ToolTipText = "FINDSTATIONOFFSET";
            subMenu.Click += (o, ee) => PlanCommand.FindStationOffset();
            subMenu.Owner.Items.Add("-");
            // Label curve elements and Tabulate curve elements data each call their own
            // PlanCommand method. They sit together between two separators.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Label curve elements");
            subMenu.Click += (o, ee) => PlanCommand.LabelCurve();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Tabulate curve elements data");
            subMenu.Click += (o, ee) => PlanCommand.LabelCurveData();
            subMenu.Owner.Items.Add("-");
            // The manager and labeling entries that follow all call PlanCommand directly. Only
            // Stations manager passes an argument, the empty string.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Stations manager");
            subMenu.Click += (o, ee) => PlanCommand.SpecialStations("");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Alignment labeling manager");
            subMenu.Click += (o, ee) => PlanCommand.LabelAlignments();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Label alignment key points");
            subMenu.Click += (o, ee) => PlanCommand.LabelElementPoints();
            subMenu.Owner.Items.Add("-");
            // The next three entries each carry a tooltip ending in a command name, yet their
            // clicks call PlanCommand methods directly instead of sending those names.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Plot plan - layout labels");
            subMenu.ToolTipText = "Label plan alignment with text data\tLAYOUTLABEL";
            subMenu.Click += (o, ee) => PlanCommand.LayoutLabel();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Label VPIs on alignment");
            subMenu.ToolTipText = "Label profile VPIs on alignment\tVPIALIGNMENT";
            subMenu.Click += (o, ee) => PlanCommand.VpiOnAlignment();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Test alignment for geometry/tangency");
            subMenu.ToolTipText = "Test alignment for connecting elements and tangency\tTESTTANGENCY";
            subMenu.Click += (o, ee) => PlanCommand.HclTangTest("");
            subMenu.Owner.Items.Add("-");
            // The superelevation pair forms its own group. The editor passes an empty string and
            // the edgeline definition takes no argument.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Superelevation editor");
            subMenu.ToolTipText = "Superelevation scheme creation, editing\tSUPERELEVATION";
            subMenu.Click += (o, ee) => PlanCommand.HclSuperelevationPattern("");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Define superelevation edgelines");
            subMenu.ToolTipText = "Define edgelines in superelevation diagram\tDEFSUPERELEVATIONEDGELINE";
            subMenu.Click += (o, ee) => PlanCommand.DefineSuperelevationEdge();
            subMenu.Owner.Items.Add("-");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Prepare dynamic alignment");
            // Prepare dynamic alignment is the last entry of ALIGNMENTS - Plan. The next Add
            // targets cms again, so PROFILE becomes the next top-level item with no separator
            // before it.
            subMenu.Click += (o, ee) => PlanCommand.DynamicHcl("");

            // Every clickable entry in the PROFILE drop-down queues a command string; none calls a
            // method directly. Each string is a command name followed by the space that submits
            // it. PROFILE is also the only top-level group header that sets a tooltip.
            menuItem = cms.Items.Add("PROFILE");
            menuItem.ToolTipText = "Group of commands and functions for profile";
            // subMenu is reassigned from the new menuItem, so this and the following second-level
            // entries go into the PROFILE drop-down rather than ALIGNMENTS - Plan.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Extract profile for alignment");
            subMenu.ToolTipText = "Extract profile for alignment through surface\tCUTSURFACE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("CUTSURFACE ", false, false, true);
            subMenu.Owner.Items.Add("-");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create profile view");
            subMenu.ToolTipText = "Create profile view for alignment\tDRAWPROFILE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("DRAWPROFILE ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Add profile line to profile view");
            subMenu.ToolTipText = "Add profile line to existing profile view\tADDPROFILE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ADDPROFILE ", false, false, true);
            subMenu.Owner.Items.Add("-");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Vertical curves construction");
            // Vertical curves construction is the only third-level submenu under PROFILE.
            // subsubMenu is reassigned here from that submenu, and its three entries all queue
            // commands.
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Vertical curve by Rv");
            subsubMenu.ToolTipText = "Typical vertical curve construction by Rv value\tVERTCURVE";
            subsubMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("VERTCURVE ", false, false, true);
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Interactive vertical curve construction");
            subsubMenu.ToolTipText = "Use pointing device to define vertical curve geometry\tFREEVERTCURVE";
            subsubMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("FREEVERTCURVE ", false, false, true);
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Fit vertical curve");
            subsubMenu.ToolTipText = "Fitting vertical curve geometry to pass through point\tFITVERTCURVE";
            subsubMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("FITVERTCURVE ", false, false, true);
            // subMenu is taken from menuItem again, so Define profile alignment returns to the
            // PROFILE drop-down. It follows the vertical-curve submenu with no separator between
            // them.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Define profile alignment");
            subMenu.ToolTipText = "Define profile alignment\tDEFPROFALI";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("DEFPROFALI ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Add profile alignment");
            subMenu.ToolTipText = "Add profile alignment to view\tADDPROFALI";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ADDPROFALI ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // The Station/Elevation marker entry stands alone between two separators.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Station/Elevation marker");
            subMenu.ToolTipText = "Add station / elevation marker to profile view\tSTATIONELEV";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("STATIONELEV ", false, false, true);
            subMenu.Owner.Items.Add("-");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Profile view bands manager");
            subMenu.ToolTipText = "Create, load, save profile view bands for labeling\tPROFILEBANDS";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("PROFILEBANDS ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Label profile view");
            subMenu.ToolTipText = "Label profile data manager\tLABELPROFILE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("LABELPROFILE ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // The $ prefix with no placeholders yields exactly the same text as a plain literal.
            // The same holds for the two labels that follow.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add($"Label profile delta elevations");
            subMenu.ToolTipText = "Label profile lines delta elevations\tLBLPROFDELTA";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("LBLPROFDELTA ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add($"Label polyline in profile view");
            subMenu.ToolTipText = "Label polyline with elevations and grades in profile view\tLBLPROFPOLY";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("LBLPROFPOLY ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add($"Text labels in profile");
            subMenu.ToolTipText = "Label profile view with text data\tPROFILELABELS";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("PROFILELABELS ", false, false, true);


            // CROSS SECTIONS follows PROFILE at the top level, again without a separator. Its
            // drop-down is the largest in the menu and mixes direct XsecCommands calls with queued
            // commands.
            menuItem = cms.Items.Add("CROSS SECTIONS");
            // Reuses the QSEC image and the same handler as the top-level Quick section entry.
            // Unlike that copy, this one carries a tooltip.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Quick section", ELRILOR.Properties.Resources.QSEC);
            subMenu.ToolTipText = "Quick line section through 3dfaces visible on drawing\tQSECTION";
            subMenu.Click += (o, ee) => XsecCommands.QuickSection();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Long section");
            subMenu.ToolTipText = "Long polyline section through 3dfaces visible on drawing\tLONGSECTION";
            subMenu.Click += (o, ee) => XsecCommands.PolylineSection();
            ((ToolStripMenuItem)menuItem).DropDownItems.Add("-");

            // The tooltips lay out a sequence across the next four entries. A section lines set is
            // defined, its sampling lines are drawn, data is collected into a *.ssd file, and the
            // sections are drawn from that data. All four call XsecCommands directly.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Section lines set manager");
            subMenu.ToolTipText = "Create / edit set of sections along alignment\tXSECSETLINES";
            subMenu.Click += (o, ee) => XsecCommands.SetSectionLines();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Draw section lines");
            subMenu.ToolTipText = "Draw sampling lines (knives) defined in section lines set\tXSECDRAWLINES";
            subMenu.Click += (o, ee) => XsecCommands.DrawSectionLines();
            subMenu.Owner.Items.Add("-");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Get data for cross sections set lines");
            subMenu.ToolTipText = "Collect sections lines set data based on 3d faces visible on drawing\tXSECGETDATA";
            subMenu.Click += (o, ee) => XsecCommands.CalculateSectionSet();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Draw cross sections set");
            subMenu.ToolTipText = "Sections set construction based on data collected in *.ssd file\tXSECDRAW";
            subMenu.Click += (o, ee) => XsecCommands.DrawSectionSet();
            subMenu.Owner.Items.Add("-");
            // Elevation markers and pavement lines are added by separate XsecCommands methods. The
            // Update entries below have matching methods of their own.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Add CL elevation data to cross sections");
            subMenu.ToolTipText = "Add elevation data for CL based on profile alignment into sections\tXSECADDELEVS";
            subMenu.Click += (o, ee) => XsecCommands.AddElevationMarkersToSections();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Add pavement lines to cross sections");
            subMenu.ToolTipText = "Add pavement lines into cross sections based on geometry defined\tXSECADDPAVE";
            subMenu.Click += (o, ee) => XsecCommands.AddPaveModelToSections();
            subMenu.Owner.Items.Add("-");
            // The two Update entries mirror the Add and Draw entries above with separate
            // XsecCommands methods, so changing one path does not change its counterpart.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Update cross sections");
            subMenu.ToolTipText = "Add additional data from *.ssd file to cross sections\tXSECUPDATE";
            subMenu.Click += (o, ee) => XsecCommands.UpdateSectionSet();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Update pavement in cross sections");
            subMenu.ToolTipText = "Update pavement based on geometry defined\tXSECUPDATEPAVE";
            subMenu.Click += (o, ee) => XsecCommands.UpdatePaveModelToSections();
            subMenu.Owner.Items.Add("-");
            // The bands manager and the two labeling entries end this block of direct calls before
            // the templates submenu.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Cross sections bands manager");
            subMenu.ToolTipText = "Create, load, save section view bands for labeling\tXSECBANDS";
            subMenu.Click += (o, ee) => XsecCommands.AddXSectionsBands();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Label cross sections");
            subMenu.ToolTipText = "Label dross sections with multiple choices\tXSECLABEL";
            subMenu.Click += (o, ee) => XsecCommands.LabelXSections();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Label cross section details");
            subMenu.ToolTipText = "Label dross sections detail pointss\tLABELSECDETAILS";
            subMenu.Click += (o, ee) => XsecCommands.LabelXSectionDetails();
            subMenu.Owner.Items.Add("-");

            // Cross sections templates opens a third level. The subsubMenu.Owner separators below
            // therefore fall inside this templates submenu.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Cross sections templates");
            // Template construction, Add FIX elements and Add POLYLINEs queue commands. The other
            // six template entries call XsecCommands directly.
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Create template ANCHOR points");
            subsubMenu.ToolTipText = "Create anchor points for template, which use as base for design\tTEMPANCHORS";
            subsubMenu.Click += (o, ee) => XsecCommands.TemplateAnchors();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Create template with pavement structure");
            subsubMenu.ToolTipText = "Create, load, save section view bands for labeling\tTEMPPAVE";
            subsubMenu.Click += (o, ee) => XsecCommands.PavementTemplate();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Template construction");
            subsubMenu.ToolTipText = "Create and edit section template\tTEMPCONSTRUCT";
            subsubMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("TEMPCONSTRUCT ", false, false, true);
            // This separator and the one at 276 sit inside the templates submenu. They split it
            // into creation, element-adding and saving/configuration runs.
            subsubMenu.Owner.Items.Add("-");
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Add FIX elements to template");
            subsubMenu.ToolTipText = "Add FIX elemets to template definition\tTEMPFIXELEMENTS";
            subsubMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("TEMPFIXELEMENTS ", false, false, true);
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Add STRINGs to template");
            subsubMenu.ToolTipText = "Add STRINGs to template definition\tTEMPSTRINGS";
            subsubMenu.Click += (o, ee) => XsecCommands.TemplateStrings();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Add POLYLINEs to template");
            subsubMenu.ToolTipText = "Add POLYLINEs for quantities calculation to template definition\tTEMPPOLY";
            subsubMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("TEMPPOLY ", false, false, true);
            subsubMenu.Owner.Items.Add("-");
            // The last three template entries, save, library editing and configuration, all call
            // XsecCommands directly with no arguments.
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Save template");
            subsubMenu.ToolTipText = "Save template to templates library\tTEMPSAVE";
            subsubMenu.Click += (o, ee) => XsecCommands.CreateTemplate();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Edit template library");
            subsubMenu.ToolTipText = "Edit template library files\tTEMPEDITBASE";
            subsubMenu.Click += (o, ee) => XsecCommands.AddTemplatesDBase();
            subsubMenu = ((ToolStripMenuItem)subMenu).DropDownItems.Add("Create templates configuration");
            subsubMenu.ToolTipText = "Prepare template usage configurtion, for applying in cross sections\tTEMPCONFIG";
            subsubMenu.Click += (o, ee) => XsecCommands.CreateTemplateConfiguration();
            // subMenu still points at Cross sections templates. This separator lands in the CROSS
            // SECTIONS drop-down after the templates submenu, not inside it.
            subMenu.Owner.Items.Add("-");

            // Back on the second level of CROSS SECTIONS, every entry from here to the end of the
            // group queues a command string.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Apply templates configuration");
            subMenu.ToolTipText = "Apply templates configuratin to cross sections top-pave lines\tXSECAPPLYTEMP";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECAPPLYTEMP ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // Section editing, string creation and string data collection form one
            // separator-bounded run of queued commands.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Edit sections");
            subMenu.ToolTipText = "Editing elements in cross sections based on options and strings\tXSECEDITOR";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECEDITOR ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create STRINGs in cross sections");
            subMenu.ToolTipText = "Create STRINGs in cross sections based on selected criteria\tXSECSTRINGS";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECSTRINGS ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Collect strings data");
            subMenu.ToolTipText = "Collect and save STRINGs data to *.stf file\tXSECSTRINGSDATA";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECSTRINGSDATA ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // Six queued commands sit between the separators at 301 and 317, covering topsoil,
            // code polylines, elevations, model export and featureline strings.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Apply topsoil in cross sections");
            subMenu.ToolTipText = "Apply topsoil apply or removal in cross sections\tXSECTOPSOIL";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECTOPSOIL ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create polylines based on codes");
            subMenu.ToolTipText = "Create polylines based on defined code order in cross sections\tXSECPOLYSET";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECSPOLYSET ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Apply elevations to strings");
            subMenu.ToolTipText = "Apply elevations to strings in cross sections\tXSECAPPLYELEVS";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECAPPLYELEVS ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Export to model from cross sections");
            subMenu.ToolTipText = "Export data and model from constructed geometry in cross sections\tXSECMODEL";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECMODEL ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create strings from featurelines");
            subMenu.ToolTipText = "Create strings in cross sections from model featurelines\tXSECFTLINE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("FTLINE2XSEC ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // The three quantities entries run as queued commands in the order the tooltips
            // describe: prepare, update, then tabulate.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Prepare cross sections quantities");
            subMenu.ToolTipText = "Prepare cross section quantities based on selected configuration\tXSECQUANTITIES";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECQUANTITIES ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Update cross sections quantities");
            subMenu.ToolTipText = "Update existing quantities for cross sections\tXSECQTTUPDATE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECQTTUPDATE ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Prepare tabulated quantities");
            subMenu.ToolTipText = "Prepare BoQ with tabulated quantities from cross sections\tXSECBOQ";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECBOQ ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // Grouping into rectangles, creating layouts and adding a stamp are three consecutive
            // queued commands in the same separator-bounded run.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Reorganize cross sections in rectangles");
            subMenu.ToolTipText = "Prepare cross sections by grouping them into prepared rectangle format\tXSECGROUPVIEWS";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECGROUPVIEWS ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create cross sections plot layouts");
            subMenu.ToolTipText = "Create cross sections plot layouts based on prepared rectangles grouping\tXSECLAYOUTS";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECLAYOUTS ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Add plot layout stamp");
            subMenu.ToolTipText = "Add plot sheet drawing stamp from prepared block\tXSECLAYUTSTAMP";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECLAYOUTSTAMP ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // The CECS2 entry stands alone after the last separator and ends the CROSS SECTIONS
            // drop-down. The next Add goes back to the top level.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Prepare CECS2 style cross sections");
            subMenu.ToolTipText = "Cover existing CECS2 style cross sections with CECS 3 style frames\tXSECCECS2";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("XSECCECS2 ", false, false, true);

            // SURFACES is another top-level group added straight after the previous one with no
            // separator. Its first three entries call methods directly and the rest queue
            // commands.
            menuItem = cms.Items.Add("SURFACES");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Surface manager", ELRILOR.Properties.Resources.Surfman);
            subMenu.ToolTipText = "Surfaces manager for creating, editing, manipulating surfaces\tSURFMAN";
            subMenu.Click += (o, ee) => SurfaceCmd.SurfaceManager("");
            subMenu.Owner.Items.Add("-");
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create boundary");
            subMenu.ToolTipText = "Create boundary 3d polyline for selected 3d faces\tCREATEBOUNDARY";
            // Create boundary and Quick boundary 3d polyline call CSModel methods rather than
            // SurfaceCmd, even though they sit in the SURFACES drop-down.
            subMenu.Click += (o, ee) => CSModel.CreateBoundaryAroundFaces();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Quick boundary 3d polyline");
            subMenu.ToolTipText = "Create quick 3d polyline on edges of 3d faces\tQ3DPOLY";
            subMenu.Click += (o, ee) => CSModel.Quick3DPoly();
            subMenu.Owner.Items.Add("-");
            // The contour creation and labeling entries queue two different command strings, ISO
            // and LBLISO.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create surface contours (isolines)");
            subMenu.ToolTipText = "Create contours (isolines) for surface, depicting elevation levels\tISO";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("ISO ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Label surface contours (isolines)");
            subMenu.ToolTipText = "Label contours (isolines) for surface, depicting elevation levels\tISO";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("LBLISO ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // The four point-placement entries all queue commands. They sit between the separators
            // at 360 and 373.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Insert points");
            subMenu.ToolTipText = "Insert points from external COGO data file\tINSERTPOINTS";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("INSERTPOINTS ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Place point on selected surface");
            subMenu.ToolTipText = "Place point with elevation applied based on selected surface\tPTONSURFACE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("PTONSURFACE ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Place point on plane");
            subMenu.ToolTipText = "Place point with elevation applied based on selected plane defined by 3DFACE\tPTONPLANE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("PTONPLANE ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Place point on 3d spline");
            subMenu.ToolTipText = "Place point with elevation based on 3d splined geometry, defined by meeting 2 planes\tSPLINEPTS";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("SPLINEPTS ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // The grid volume display and grid elevation labeling pair form their own run before
            // the final surface entry.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Grid based volume calculation display");
            subMenu.ToolTipText = "Display grid with FILL/CUT quantities displayed based on prepared volume surface\tGRIDVOLCALC";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("GRIDVOLCALC ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Label surface elevations in grid");
            subMenu.ToolTipText = "Label surface elevations in grid with defined dimensions\tGRIDELEVS";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("GRIDELEVS ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // Surface elevation difference is the last SURFACES entry, after which the next Add
            // starts a new top-level group.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Interactivly display elevation difference");
            subMenu.ToolTipText = "Interactivly display elevation difference between two selected surfaces\tSRFDIFF";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("SRFDIFF ", false, false, true);

            menuItem = cms.Items.Add("3D MODEL & FEATURELINES");
            // Model3dManager is a direct CSModel call, while the step-by-step modeler next to it
            // is queued as MODELER.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("3D model for road");
            subMenu.ToolTipText = "3D model manager for roads&highways\tMODELMANAGER";
            subMenu.Click += (o, ee) => CSModel.Model3dManager();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Step-by-step 3D model");
            subMenu.ToolTipText = "3D model step-by-step through picked points\tMODELER";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("MODELER ", false, false, true);
            subMenu.Owner.Items.Add("-");

            // Create featureline is the only entry in this group with an image. Separators isolate
            // it from the model entries above and the editing entries below.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create featureline", ELRILOR.Properties.Resources.NewFtline);
            subMenu.ToolTipText = "Create featureline\tFTLINECREATE";
            subMenu.Click += (o, ee) => CSModel.CreateFeatureLine();
            subMenu.Owner.Items.Add("-");
            // Edit, model and twist call CSModel directly. From Connect featurelines onward, every
            // entry in this group queues a command string.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Edit featureline");
            subMenu.ToolTipText = "Edit featureline\tFTLINEEDIT";
            subMenu.Click += (o, ee) => CSModel.FeaturelineEdit();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Model through featureline");
            subMenu.ToolTipText = "Create 3d model of selected lines that are sweepeed through featureline\tFTLINEMODEL";
            subMenu.Click += (o, ee) => CSModel.FeaturelineModel();
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Twisted surface through featureline");
            subMenu.ToolTipText = "Create twisted surface by assigning starting and ending cross gardes, through featureline\tFTLINETWIST";
            subMenu.Click += (o, ee) => CSModel.FeaturelineTwist();
            subMenu.Owner.Items.Add("-");
            // Connect, options, fillet, project and elevation editing form one run of five queued
            // featureline commands.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Connect featurelines");
            subMenu.ToolTipText = "Connect two featurelines with 3d faces model\tFTLINECONNECT";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("FTLINECONNECT ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Featurelines options");
            subMenu.ToolTipText = "Various options for handling featurelines\tFTLINES";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("FTLINES ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Fillet featurelines");
            subMenu.ToolTipText = "3D fillet between two featurelines\tFTLINEFILLET";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("FTLINEFILLET ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Project featurelines to surface");
            subMenu.ToolTipText = "Project featureline to surface to match elevations\tFTLINE2SURFACE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("FTLINE2SURFACE ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Edit featureline elevations");
            subMenu.ToolTipText = "Edit elevations with vertical grades on featureline\tFTLINEELEV";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("FTLINEELEV ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // The five slope-related entries between the separators at 423 and 439 all queue
            // commands.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create slopes");
            subMenu.ToolTipText = "Construct slopes 3d model through featurelines to surface\tSLOPES2SURFACE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("SLOPES2SURFACE ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create conical slopes");
            subMenu.ToolTipText = "Construct conical slope 3d model to surface\tCONESLOPES2SURFACE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("CONESLOPES2SURFACE ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create twisted slopes");
            subMenu.ToolTipText = "Construct twisted grade slopes 3d model through featurelines to surface\tTWISTSLOPES2SURFACE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("TWISTSLOPES2SURFACE ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Step-by-step slope construction");
            subMenu.ToolTipText = "Step-by-step construction of slope through picked points\tSLOPER";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("SLOPER ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create slope daylight ticks");
            subMenu.ToolTipText = "Create slope daylight (ticks) between two featurelines\tFTLINETICKS";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("FTLINETICKS ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // The two grading entries form their own run, each queuing a separate command.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Grade featureline");
            subMenu.ToolTipText = "Set featureline elevations in certain grade ratio to reference featureline\tGRADEFTLINE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("GRADEFTLINE ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Grade featureline along slope");
            subMenu.ToolTipText = "Create featureline on slope extension form reference featureline, with certain grade\tGRADESLOPEDFTLINE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("GRADESLOPEDFTLINE ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // The profile-related featureline entries each queue a different command string. The
            // Update entry queues PROFILE2FTLINE.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Create featureline profile");
            subMenu.ToolTipText = "Create featureline profile, along associated alignment or self dependent\tFTLINE2PROFILE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("FTLINE2PROFILE ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Update featureline from profile");
            subMenu.ToolTipText = "Update featureline elevations based on profile for selected featureline\tFTLINE2PROFILE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("PROFILE2FTLINE ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Apply elevations to featureline in profile");
            subMenu.ToolTipText = "Apply elevations based on picked profile entities to featureline projection in profile\tAPPLYELEVS2FTLINE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("APPLYELEVS2FTLINE ", false, false, true);
            subMenu.Owner.Items.Add("-");
            // The last featureline run covers coordinates, codes and station/offset markers,
            // ending the 3D MODEL & FEATURELINES drop-down.
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Edges coordinates");
            subMenu.ToolTipText = "List coordinates for road edge featureline\tEDGESCOORDS";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("EDGESCOORDS ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("CODE featureline");
            subMenu.ToolTipText = "Place coordinates codes through featureline vertices\tCODEFTLINE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("CODEFTLINE ", false, false, true);
            subMenu = ((ToolStripMenuItem)menuItem).DropDownItems.Add("Stations/offset featureline");
            subMenu.ToolTipText = "Place station/offset markers through featureline vertices\tSTATOFSFTLINE";
            subMenu.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("STATOFSFTLINE ", false, false, true);

            // After the last drop-down the code adds to cms.Items again, so this separator and the
            // items below belong to the top level.
            cms.Items.Add("-");
            // EditXData is the only direct call in the final groups; every other entry from here
            // to the end queues a command.
            menuItem = cms.Items.Add("Edit extended entity data (XDATA)");
            menuItem.ToolTipText= "Edit extended entity data (XDATA)\tEDITXDATA";
            menuItem.Click += (o, ee) => CmdUtility.EditXData();

            menuItem = cms.Items.Add("Find group for selected entity");
            menuItem.ToolTipText = "Find group that selected entity belongs to\tFINDGROUP?";
            // The question mark is part of the queued text and is sent verbatim ahead of the space
            // that submits it. The same holds for LISTGROUPS? below.
            menuItem.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("FINDGROUP? ", false, false, true);
            menuItem = cms.Items.Add("List groups for selected alignment");
            menuItem.ToolTipText = "List groups that are associated with selected alignment\tLISTGROUPS?";
            menuItem.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("LISTGROUPS? ", false, false, true);

            cms.Items.Add("-");
            // The two license entries close the menu, each sending its own command with a tooltip
            // that holds just that command name.
            menuItem = cms.Items.Add("License information");
            menuItem.ToolTipText = "LICENSEINFO";
            menuItem.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("LICENSEINFO ", false, false, true);
            menuItem = cms.Items.Add("Update license");
            menuItem.ToolTipText = "LICENSEUPDATE";
            menuItem.Click += (o, ee) => Application.DocumentManager.MdiActiveDocument.SendStringToExecute("LICENSEUPDATE ", false, false, true);

        }
    }
}
