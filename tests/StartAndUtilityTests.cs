/*
 * Drives the plugin from scripts through the HostTest helpers and checks what each run prints and
 * leaves in the drawing: the start-up, the status-bar pane menus, the pavement update, LandXML
 * import and export, copying records between drawings, the small utility commands and the licence
 * gate. Most tests first run ImportDemo, often followed by PavementModel, and then read back
 * groups, XData records and entities. The start-up tests instead launch a separate process through
 * RunProgram, because Initialize only runs when the plugin loads. One of them changes the static
 * HostFixture.BuildNumber and a registry value, and restores both in a finally block so later
 * tests see the fixture's own state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using AcadHost;
using Autodesk.AutoCAD.DatabaseServices;
using Microsoft.Win32;
using Xunit;

namespace ELRILOR.Tests
{
    /// <summary>The start (MyPlugin.Initialize), the status-bar pane menus, the pavement update, LandXML and data
    /// exchange, the BellaVan utilities and the licence check.</summary>
    public class StartAndUtilityTests : HostTest
    {
        /// <summary>
        /// The shared HostFixture is handed to the base class, so every test here runs against the
        /// one loaded host and its current drawing.
        /// </summary>
        public StartAndUtilityTests(HostFixture fixture) : base(fixture) { }

        // ---------------- shared input ----------------
        /// <summary>A LandXML file of project P1 (a name shorter than 3 characters): two COGO points, surface EG (two
        /// faces and an invisible one), alignment A1 (line 0,0-100,0, clothoid A=100 to R=200 turning left, arc of 0.3
        /// rad: 210 long) with a profile alignment, a surface profile and one superelevation run.</summary>
        const string DemoXml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<LandXML xmlns=""http://www.landxml.org/schema/LandXML-1.2"" version=""1.2"">
  <Project name=""P1""/>
  <CgPoints name=""PTS"">
    <CgPoint name=""1"" desc=""TREE"">4960000.5 7456000.25 101.5</CgPoint>
    <CgPoint name=""2"" desc=""POLE"">4960010 7456020 102</CgPoint>
  </CgPoints>
  <Surfaces><Surface name=""EG""><Definition surfType=""TIN"">
    <Pnts><P id=""1"">0 0 100</P><P id=""2"">0 50 101</P><P id=""3"">50 50 102</P><P id=""4"">50 0 103</P></Pnts>
    <Faces><F>1 2 3</F><F>1 3 4</F><F i=""1"">2 3 4</F></Faces>
  </Definition></Surface></Surfaces>
  <Alignments><Alignment name=""A1"" length=""210"" staStart=""0"">
    <CoordGeom>
      <Line><Start>0 0</Start><End>0 100</End></Line>
      <Spiral length=""50"" radiusStart=""INF"" radiusEnd=""200"" rot=""ccw"" spiType=""clothoid"">
        <Start>0 100</Start><PI>0 133.360656</PI><End>2.081009 149.921931</End></Spiral>
      <Curve rot=""ccw"" radius=""200""><Start>2.081009 149.921931</Start><Center>200.520543 124.986985</Center>
        <End>18.312796 207.451141</End></Curve>
    </CoordGeom>
    <Profile>
      <ProfAlign name=""VCL""><PVI>0 100</PVI><ParaCurve length=""40"">100 110</ParaCurve><PVI>210 104</PVI></ProfAlign>
      <ProfSurf name=""TERRAIN""><PntList2D>0 99 100 101 210 103</PntList2D></ProfSurf>
    </Profile>
    <Superelevation><BeginRunoffSta>100</BeginRunoffSta><FullSuperSta>150</FullSuperSta><FullSuperelev>4</FullSuperelev>
      <RunoffSta>210</RunoffSta></Superelevation>
  </Alignment></Alignments>
</LandXML>";

        /// <summary>Script lines that import demo.xml with LANDXML (all of it), the points going to pts.dat.</summary>
        static string[] ImportDemo() => LandXmlImport("demo.xml", DemoXml, "2.5", "pts.dat");

        /// <summary>After ImportDemo: edge lines of A1 at -7 and +7 and a pavement model "A1.ASPHALT" on them from
        /// station 0 to 60 in steps of 10, then a featureline model swept along the right edge (the section line
        /// 300,300-303,298 taken relative to 300,300).</summary>
        static readonly string[] PavementModel =
        {
            "HCLOFFSET", "@OK", "@Cancel", "-7", "7", "",
            "MODELMANAGER", "@comboBoxPattern=A1.SupPattern", "@comboBoxLO=#1", "@comboBoxRO=#2", "@textBoxStep=10", "@OK",
            "0", "60", "ASPHALT", "@OK",
            "LINE", "300,300", "303,298", "",
            "FTLINEMODEL", "5,-7", "N", "N", "W 299,297 304,301", "", "300,300", "303,298", "",
        };

        /// <summary>
        /// Gives a group's members without its erased ones. Tests that rebuild a model compare
        /// these lists before and after, so an erased entity must not count as a member.
        /// </summary>
        static ObjectId[] Members(Group g) => InTransaction((tr, db) => g.GetAllEntityIds().Where(id => !id.IsErased).ToArray());

        /// <summary>The feature lines of pavement model model, by their class (-2 left edge ... 2 right edge).</summary>
        static Polyline3d FeatureLine(string model, short cls) => Entities<Polyline3d>().Single(p =>
            XData(p, "ELRILOR_FeatureLine") is TypedValue[] x && x.Length > 2 && Equals(x[1].Value, model) && Equals(x[2].Value, cls));

        /// <summary>
        /// The folder of the built test assembly. The child process finds acad.exe and ELRILOR.dll
        /// there.
        /// </summary>
        static string OutDir => Path.GetDirectoryName(typeof(HostFixture).Assembly.Location);

        /// <summary>Runs acad.exe as a program of its own on a script, with http_proxy set, and returns what it printed.</summary>
        static string RunProgram(string script, string proxy)
        {
            // The script goes into the current directory, which is also the child's working
            // directory, so the bare name "start.scr" on the command line resolves to this file.
            File.WriteAllText("start.scr", script);
            // mono runs acad.exe with two arguments, the plugin assembly and the script. Paths are
            // quoted because the output folder may contain spaces.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(OutDir, "acad.exe") + "\" \"" + Path.Combine(OutDir, "ELRILOR.dll") + "\" start.scr")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Environment.CurrentDirectory };
            // The child's proxy comes from the caller. Tests hand on this process's default proxy
            // to reach the same update server, or a dead address to force the update check to
            // fail.
            psi.EnvironmentVariables["http_proxy"] = proxy;
            using (var p = Process.Start(psi))
            {
                // stderr is drained asynchronously while stdout is read to the end. Reading both
                // pipes one after the other could deadlock once the child fills the pipe that is
                // not being read.
                var error = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                // Waiting for exit before error.Result ensures the process has ended and both
                // streams are complete.
                p.WaitForExit();
                // stdout comes first and stderr after it, so assertions can search one string for
                // either kind of message.
                return output + error.Result;
            }
        }

        // ---------------- the start ----------------
        [Fact]
        public void StartAddsInstallFolderSetsAttdiaAndShowsTheBubbleOnlyForANewerBuild()
        {
            // the fixture's start was served the current build number: no bubble
            Assert.DoesNotContain("[bubble]", Fixture.LoadOutput);
            // ATTDIA reads 0 after the fixture's start, so block insertions ask for attributes on
            // the command line rather than in a dialog.
            Assert.Equal(0, Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("ATTDIA")));

            // The fake install folder sits under the working directory, and its full path later
            // shows up in the start's message.
            var folder = Path.Combine(Environment.CurrentDirectory, "CECS 3");
            // CreateSubKey opens the key or creates it if it is missing, under the current user,
            // so no elevated rights are needed.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\ValnoTro\CECS 3")) key.SetValue("InstallFolder", folder);
            // The child's update check is served 25.130, which is newer than the plugin's 25.128,
            // so the bubble must appear.
            HostFixture.BuildNumber = "25.130";
            string output;
            // The cast to WebProxy assumes the fixture has installed a WebProxy as the default.
            // Its address is handed to the child as http_proxy.
            try { output = RunProgram("", ((WebProxy)WebRequest.DefaultWebProxy).Address.ToString()); }
            finally
            {
                // Both changes are undone even if the child fails. Otherwise later tests would see
                // a newer build and an extra support path.
                HostFixture.BuildNumber = "25.128";
                // Passing false to DeleteValue keeps it from throwing when the value is already
                // gone.
                using (var key = Registry.CurrentUser.CreateSubKey(@"Software\ValnoTro\CECS 3")) key.DeleteValue("InstallFolder", false);
            }
            // The start adds the registry's install folder to the support search path and reports
            // it.
            Assert.Contains(folder + " path added to Support File Search Path...", output);
            // The bubble names both build numbers, the one served and the one running.
            Assert.Contains("[bubble] CECS 3: Updated version of CECS 3 available! / Build version: 25.130 is now available! "
                + "Your current version is: 25.128 [Go to CECS 3 download page -> https://cecs.vendor.example/FileSection.html]", output);
        }

        [Fact]
        public void StartOfflineSkipsTheFailedUpdateCheckAndTheCommandsStillRun()
        {
            // Port 1 on the loopback address is used as the proxy, so the update request fails.
            // The script then runs LATLONG to show that the plugin's commands still work after
            // that failure.
            var output = RunProgram("LATLONG\n7456000,4960000\n", "http://127.0.0.1:1");
            // A failure inside Initialize would be reported with this prefix, so its absence shows
            // the failed check was caught.
            Assert.DoesNotContain("** Unhandled exception in Initialize of LorraLix.MyPlugin:", output);
            Assert.DoesNotContain("[bubble]", output);
            // The same conversion result as the in-process LATLONG tests, which proves the command
            // itself ran.
            Assert.Contains("Latitude,Longitude: 44.78318978,20.43853673", output);
        }

        /// <summary>
        /// Runs in a child process so the tool-tip is the one attached during the start.
        /// </summary>
        [Fact]
        public void CecsToolTipInTheStartDrawingSwitchesTheAttachedDesignDataToolTipOffAndOn()
        {
            // the tool-tip attached at the start shows once at a pick; off: none; on again: once
            var output = RunProgram("LINE\n0,0\n100,0\n\nSELECT\n50,0\n\n(CecsToolTip)\nSELECT\n50,0\n\n(CecsToolTip)\nSELECT\n50,0\n\n",
                ((WebProxy)WebRequest.DefaultWebProxy).Address.ToString());
            // After the first toggle the function returns 0 and the pick prints no tool-tip lines
            // before "1 found".
            Assert.Contains("Command: (CecsToolTip)\n0\nCommand: SELECT\nSelect objects: 50,0\n1 found", output);
            // After the second toggle it returns 1 and the pick on the 100-long line shows its
            // length and a 0% grade.
            Assert.Contains("Command: (CecsToolTip)\n1\nCommand: SELECT\nSelect objects: 50,0\n[tooltip] CECS design data\n[tooltip] L=100.000\n"
                + "[tooltip] i=0.000%\n1 found", output);
            // Splitting on the header and subtracting one counts its occurrences. Two occurrences
            // are the first pick and the third; the second pick, with the tool-tip off, adds none.
            Assert.Equal(2, output.Split(new[] { "[tooltip] CECS design data" }, StringSplitOptions.None).Length - 1);
        }

        // ---------------- the status-bar pane ----------------
        [Fact]
        public void PaneRightClickUtilityMenuSendsItsCommandString()
        {
            // A right click on pane 0 opens the short utility menu, and "@Summary length" picks an
            // entry of it.
            var output = Run("PANE 0 RIGHT", "@Summary length");
            Assert.Contains("[menu] UTILITY | Quick filter | Length? | Length perpendicular? | Summary length |", output);
            // That entry sends the command SUMLEN rather than calling a method.
            Assert.Contains("Command: SUMLEN", output);
        }

        [Fact]
        public void PaneLeftClickFullMenuCallsItsMethodsAndSendsItsCommands()
        {
            // Each "PANE 0 LEFT" opens the full menu again, followed by the entry to pick and the
            // answers that entry asks for. "(__ELRILORLicenseON)" comes before the licensed
            // entries so they run without the activation dialog.
            var output = Run("PANE 0 LEFT", "@XY label", "S", "2.5", "2", "10,20", "30,40", "",
                "PANE 0 LEFT", "@Latitude Longitude", "7456000,4960000",
                "PANE 0 LEFT", "@Tabulate CODE points coords", "@Cancel",
                "(__ELRILORLicenseON)", "PANE 0 LEFT", "@Define alignment", "*Cancel*", "PANE 0 LEFT", "@Draw section lines",
                "PANE 0 LEFT", "@Design groups manager", "@?listBox1", "@buttonClose",
                "PANE 0 LEFT", "@CECS design explorer", "@?listBox1", "@button2");
            // With nothing selected, the full menu shows the running build number in its title.
            Assert.Contains("[menu] CECS 3 (25.128) | Quick filter | Design groups manager | CECS design explorer | Google Maps Viewer |", output);
            Assert.Contains("| ALIGNMENTS - Plan | PROFILE | CROSS SECTIONS | SURFACES | 3D MODEL FEATURELINES |", output);
            // "XY label" calls XYCoordinates itself, "Latitude Longitude" sends LATLONG
            Assert.Equal("X:10.00\nY:20.00", Entities<MLeader>().Single().MText.Contents);
            // The "Latitude Longitude" entry reaches the command line as LATLONG, while the XY
            // label checked just above was placed without any command echo.
            Assert.Contains("Command: LATLONG", output);
            Assert.Contains("Latitude,Longitude: 44.78318978,20.43853673", output);
            Assert.Contains("[dialog] Tabulate CODE points (TabulateCodesInput)", output);
            // "Define alignment" echoes its command right after the pick, which shows it sends
            // DEFINEALIGNMENT.
            Assert.Contains("@Define alignment\nCommand: DEFINEALIGNMENT", output);
            Assert.Contains("@Draw section lines\nThe cross-section module is not part of this code.", output);
            // the managers open modeless: the groups (none yet) and the named-object dictionaries
            Assert.Contains("[dialog] Group manager (GroupManager)", output);
            // With no groups yet, the explorer lists the drawing's named-object dictionaries.
            Assert.Contains("[listBox1] ACAD_GROUP | ACAD_LAYOUT |", output);
        }

        [Fact]
        public void PaneLeftClickOnAlignmentSurfaceAndContoursGivesTheirMenus()
        {
            // Each "SELECT" picks one object before the pane click, so the menu that opens belongs
            // to that object. 75,0 lies on the alignment's first line, 50,25 inside surface EG,
            // and 12.5,20.8333 on one of the contours made just before.
            var output = Run(Lines(ImportDemo(), new[]
            {
                "PANE 0 LEFT", "@Design groups manager", "@listBox1=#0", "@?labelDescription", "@?labelCount", "@buttonClose",
                "SELECT", "75,0", "", "PANE 0 LEFT", "@Alignment offset", "@Cancel", "-5", "",
                "SURFMAN", "@listBox1=EG", "@showTriangleFacesToolStripMenuItem", "@Cancel",
                "SELECT", "50,25", "", "PANE 0 LEFT", "@Create contours", "@OK",
                "SELECT", "12.5,20.8333", "", "PANE 0 LEFT", "@Label contours", "*Cancel*",
            }));
            // The first group is A1's alignment, whose three members are the line, the clothoid
            // polyline and the arc.
            Assert.Contains("[labelDescription] CS__Alignment;Name=A1\n@?labelCount\n[labelCount] Entities: 3", output);
            Assert.Contains("| ALIGNMENT: A1 | Redefine alignment stations | Label alignment | Alignment offset | Superelevation |", output);
            // "Alignment offset" with -5 leaves one offset group that records both the alignment
            // and the offset in its name.
            Assert.Single(Groups("CS__AlignmentOffset=A1;Offset=-5;"));
            Assert.Contains("| SURFACE: EG | Surfaces manager | Create contours | Place point on surface |", output);
            // contours at 101 and 102 (103 is only a corner) through the two faces of EG
            var contours = Groups("CS__Isolines;").Single();
            // EG's corner heights run from 100 to 103 at a step of 1. Level 100 and level 103 each
            // touch only one corner, so only 101 and 102 cross the faces as lines.
            Assert.Equal(new[] { 101.0, 102.0 }, InTransaction((tr, db) => Members(contours)
                .Select(id => ((Polyline)tr.GetObject(id, OpenMode.ForRead)).Elevation).OrderBy(z => z).ToArray()));
            // The contour menu shows the range and step of the contour group it was picked on.
            Assert.Contains("| CONTOURS: 101.000-103.000/1.000 | Label contours", output);
            Assert.Contains("Pick contour: *Cancel*", output);
        }

        [Fact]
        public void PaneLeftClickOnFeaturelinePavementModelAndFeaturelineSurface()
        {
            // The drawn 3D polyline is selected, turned into a profile with FTLINE2PROFILE, and
            // then the profile frame picked at 45,120 updates it back. After that come picks on
            // the featureline surface at 5,-8.5 and on the pavement at 5,3.
            var output = Run(Lines(ImportDemo(), PavementModel, new[]
            {
                "3DPOLY", "0,-40,1", "30,-40,2", "60,-45,1.5", "", "SELECT", "15,-40", "", "PANE 0 LEFT",
                "FTLINE2PROFILE", "15,-40", "", "0,100", "SELECT", "45,120", "", "PANE 0 LEFT", "@Update featureline from profile",
                "SELECT", "5,-8.5", "", "PANE 0 LEFT",
                "SELECT", "5,3", "", "PANE 0 LEFT", "@Update pavement (road) model", "@OK",
            }));
            Assert.Contains("| FEATURELINE | Manage | Featureline model | Create profile | Edit elevations | Code featureline |", output);
            // the self-profile's frame: its featureline is set back from the profile it shows
            Assert.Contains("| SIMPLE PROFILE | Update featureline from profile", output);
            // The drawn featureline is the only Polyline3d that starts at Y -40, so it stands
            // apart from the model's edges.
            var drawn = Entities<Polyline3d>().Single(p => p.StartPoint.Y == -40);
            Assert.Contains("Featureline " + drawn.Handle + " updated!", output);
            // Updating from an unchanged profile keeps the vertex heights 1, 2 and 1.5. Rounding
            // to 6 places absorbs floating-point noise.
            Assert.Equal(new[] { 1, 2, 1.5 }, drawn.Cast<ObjectId>()
                .Select(id => Math.Round(InTransaction((tr, db) => ((PolylineVertex3d)tr.GetObject(id, OpenMode.ForRead)).Position.Z), 6)));
            Assert.Contains("| FeatureLine Surface: CS__FeaturelineModel;", output);
            Assert.Contains("| Pavement model: A1.ASPHALT | Update pavement (road) model", output);
            Assert.Contains("Updating pavement model!", output);
            // rebuilt over the whole alignment (the model was built up to 60): the right edge ends 7 outside the
            // end of the arc, 4% below the end of the profile alignment (104)
            var end = FeatureLine("A1.ASPHALT", 2).EndPoint;
            // The rebuilt right edge ends 7 to the right of the arc's end, at X 210.3374 and Y
            // 11.9355. Its height is 104 less 4% of 7, that is 104 - 0.28 = 103.72.
            Assert.Equal(new[] { 210.3374, 11.9355, 103.72 }, new[] { end.X, end.Y, end.Z }.Select(v => Math.Round(v, 4)));
        }

        [Fact]
        public void PaneLeftClickOnACrossSectionViewGivesItsMenu()
        {
            // a section view as the absent cross-section module draws it: a frame with CECS_SectionView XData
            Run("PLINE", "200,0", "240,0", "240,20", "200,20", "C");
            // XData can only be attached under a registered application name, so the name is added
            // to the RegApp table before the write.
            RalveTro.PlanCommand.AddRegAppTableRecord("CECS_SectionView");
            InTransaction((tr, db) =>
            {
                // The frame is the only Polyline in the drawing, so it is reopened for writing by
                // that lookup.
                var view = (Polyline)tr.GetObject(Entities<Polyline>().Single().ObjectId, OpenMode.ForWrite);
                // A 1001 application name, then an empty 1000 string, then seven 1040 reals, which
                // is the layout the pane reads as a section view.
                view.XData = new ResultBuffer(new TypedValue(1001, "CECS_SectionView"), new TypedValue(1000, ""), new TypedValue(1040, 30.0),
                    new TypedValue(1040, 0.0), new TypedValue(1040, 30.0), new TypedValue(1040, 0.0), new TypedValue(1040, 0.0), new TypedValue(1040, 0.0), new TypedValue(1040, 0.0));
                return 0;
            });
            // 240,10 lies on the frame's right side, so each SELECT picks the view before the pane
            // opens its menu.
            var output = Run("SELECT", "240,10", "", "PANE 0 LEFT", "@Label sections",
                "SELECT", "240,10", "", "PANE 0 LEFT", "@Group sections", "*Cancel*");
            Assert.Contains("| CROSS SECTIONS | Label sections | Group sections", output);
            Assert.Contains("@Label sections\nThe cross-section module is not part of this code.", output);
            // "Group sections" goes on to ask for a polyline, and cancelling that prompt ends it
            // without a group.
            Assert.Contains("@Group sections\nPick polyline to group cross sections: *Cancel*", output);
        }

        // ---------------- pavement update ----------------
        [Fact]
        public void PaveUpdateRebuildsFacesFeatureLinesAndTheFeaturelineModelAndSlopesOnTheNewEdges()
        {
            // Two-line fill and cut files, named later in the SLOPES2SURFACE dialog.
            File.WriteAllLines("fill.txt", new[] { "100", "1.5" });
            File.WriteAllLines("cut.txt", new[] { "100", "2" });
            // The slope surface on the left edge (picked at 5,7) goes to EG. This gives the update
            // an existing slope group and two slope lines to replace.
            Run(Lines(ImportDemo(), PavementModel, new[]
            {
                "SLOPES2SURFACE", "5,7", "N", "@OK", "L", "0", "@textBoxFill=fill.txt", "@textBoxCut=cut.txt", "@OK",
            }));
            // Handles are taken before the update so the test can prove afterwards that the old
            // objects were erased and new ones created.
            var oldSlope = Groups("CS__SlopeSurface;Surface=EG;Side=Left").Single();
            var oldSlopeLines = SlopeLines().Select(p => p.ObjectId).ToArray();
            Assert.Equal(2, oldSlopeLines.Length);
            var model = Groups("CS__PavementModel;Name=A1.ASPHALT").Single();
            var oldFaces = Members(model);
            var oldEdge = FeatureLine("A1.ASPHALT", 2).Handle;

            // paveUPDATE is picked on the pavement at 5,3, the model is confirmed, and both edge
            // choices are printed before OK.
            var output = Run("paveUPDATE", "5,3", "@?listBox1", "@OK", "@?comboBoxLO", "@?comboBoxRO", "@OK");
            Assert.Contains("[listBox1] <A1.ASPHALT>", output);
            Assert.Contains("[comboBoxLO] <*A2> | *A3 | Pick in drawing...", output);
            // The update first erases every old face of the model group, so none of the earlier
            // ids survive.
            Assert.All(oldFaces, id => Assert.True(id.IsErased));
            var faces = InTransaction((tr, db) => Members(model).Select(id => (Face)tr.GetObject(id, OpenMode.ForRead)).ToArray());
            // the rebuilt edges follow the edge lines at -7 (left, +Y) and +7 (right, -Y); four faces between stations
            var right = FeatureLine("A1.ASPHALT", 2);
            // Each pair of consecutive right-edge vertices bounds one station interval, and each
            // interval holds four faces. For example, 9 vertices give (9 - 1) * 4 = 32 faces.
            Assert.Equal((right.Cast<ObjectId>().Count() - 1) * 4, faces.Length);
            // A new handle shows that the edge was recreated rather than edited in place.
            Assert.NotEqual(oldEdge, right.Handle);
            Assert.Equal(-7, right.StartPoint.Y, 6);
            Assert.Equal(7, FeatureLine("A1.ASPHALT", -2).StartPoint.Y, 6);
            // UpdateFtlineModelGroups: the featureline model now stands on the new right edge
            var ftModel = Groups("CS__FeaturelineModel;").Single();
            // Item 1 of the surface group's XData holds the handle of the featureline it stands
            // on.
            Assert.Equal(right.Handle.ToString(), XData(ftModel, "ELRILOR_FeaturelineSurface")[1].Value);
            Assert.NotEmpty(Members(ftModel));
            // UpdateSlopeGroups: the old slope, its toe and slope lines go; the new ones stand on the new left edge
            Assert.True(oldSlope.IsErased);
            // On failure, the message carries the run's output and a listing of the drawing.
            Assert.True(oldSlopeLines.All(id => id.IsErased), output + Listing());
            var left = FeatureLine("A1.ASPHALT", -2).Handle.ToString();
            Assert.Equal(left, XData(Groups("CS__SlopeSurface;Surface=EG;Side=Left").Single(), "ELRILOR_FeaturelineSurface")[1].Value);
            // Both new slope lines name the new left edge in item 1 of their featureline XData.
            Assert.Equal(new[] { left, left }, SlopeLines().Select(p => XData(p, "ELRILOR_FeatureLine")[1].Value));
        }

        [Fact]
        public void PaveUpdateWithoutChosenEdgesTakesTheEdgesFromTheOldFaces()
        {
            // Cancelling the edge choice makes the update take its edges from the old faces.
            Run(Lines(ImportDemo(), PavementModel, new[] { "paveUPDATE", "5,3", "@OK", "@Cancel" }));
            // the old faces reach station 60: the rebuilt right edge follows them at +7 there, and beyond them it has
            // no width left (it ends on the end of the alignment)
            var right = FeatureLine("A1.ASPHALT", 2);
            var pts = InTransaction((tr, db) => right.Cast<ObjectId>().Select(id => ((PolylineVertex3d)tr.GetObject(id, OpenMode.ForRead)).Position).ToArray());
            // At station 30 the old faces give the right edge its -7 offset. The 1e-9 window finds
            // that one vertex exactly.
            Assert.Equal(-7, pts.Single(p => Math.Abs(p.X - 30) < 1e-9).Y, 9);
            // Past station 60 there is no width left, so the edge ends on the alignment's end
            // point, the arc's end at 207.4511, 18.3128.
            Assert.Equal(207.4511, Math.Round(right.EndPoint.X, 4));
            Assert.Equal(18.3128, Math.Round(right.EndPoint.Y, 4));
        }

        [Fact]
        public void PaveUpdateCancelledAtTheModelChoiceLeavesTheModel()
        {
            Run(Lines(ImportDemo(), PavementModel));
            var model = Groups("CS__PavementModel;Name=A1.ASPHALT").Single();
            var faces = Members(model);
            // Cancelling at the model choice must stop before any faces are erased.
            var output = Run("paveUPDATE", "5,3", "@Cancel");
            Assert.DoesNotContain("Unhandled exception", output);
            Assert.DoesNotContain("Updating pavement model", output);
            // The same member ids in the same order show that the model was left untouched.
            Assert.Equal(faces, Members(model));
        }

        /// <summary>
        /// Slope lines are featurelines whose class item begins with "Slope", unlike the numeric
        /// class of the pavement edges.
        /// </summary>
        static Polyline3d[] SlopeLines() => Entities<Polyline3d>().Where(p =>
            XData(p, "ELRILOR_FeatureLine") is TypedValue[] x && x.Length > 2 && x[2].Value.ToString().StartsWith("Slope")).ToArray();

        // ---------------- LandXML and data exchange ----------------
        [Fact]
        public void LandXmlImportStoresSurfaceAlignmentProfilesSuperelevationAndPointFiles()
        {
            // The second LANDXML run only reopens the file to print its tree, then cancels without
            // importing again.
            var output = Run(Lines(ImportDemo(), new[] { "LANDXML", "I", "@toolStripButton1", "demo.xml", "@?treeView1", "@Cancel" }));
            // The import reports A1's 210 length: a line of 100, a clothoid of 50 and an arc of
            // 200 * 0.3 = 60, with the tangency check passing.
            Assert.Contains("Alignment: A1\nLength = 210\nStarting station: 0\nEnding station: 210.0000\nTangency test: PASS!", output);
            Assert.Contains("[x] P1\n    [x] CgPoints\n      [x] PTS\n    [x] Surfaces\n      [x] EG", output);
            // two visible faces of EG, as point triples (text is northing easting)
            Assert.Equal(6, Record("ELRILOR_Surfaces", "EG").Length);
            // line, clothoid (a polyline) and arc in the record, 210 long
            var ali = Record("ELRILOR_Alignments", "A1");
            // In this record each curve takes four items, with its handle at 2, 6 and 10, and the
            // length follows the last curve at index 12.
            Assert.Equal(210, Math.Round(Convert.ToDouble(ali[12].Value), 4));
            Assert.Single(Entities<Line>());
            // The spiral's end is given as "2.081009 149.921931", northing first, so it becomes X
            // 149.9219 in the drawing.
            Assert.Equal(149.9219, Math.Round(Entities<Polyline>().Single().EndPoint.X, 4));
            Assert.Equal(200, Entities<Arc>().Single().Radius);
            Assert.Single(Groups("CS__Alignment;Name=A1"));
            // the parabolic curve of 40 between grades +10% and -5.45% is stored as K = 40 / 0.1545
            var vcl = Record("ELRILOR_ProfileAlignments", "A1.VCL").Select(t => (Autodesk.AutoCAD.Geometry.Point3d)t.Value).ToArray();
            // The grades are (110 - 100)/100 = +10% and (104 - 110)/110 = -5.4545%. Their
            // difference is 0.154545, and 40 / 0.154545 = 258.8235.
            Assert.Equal(258.8235, Math.Round(vcl[1].Z, 4));
            // The TERRAIN profile keeps its four numbers of text as four items.
            Assert.Equal(4, Record("ELRILOR_Profiles", "A1.TERRAIN").Length);
            var pattern = Record("CECS_SuperelevationPattern", "A1.SupPattern").Select(t => (Autodesk.AutoCAD.Geometry.Point3d)t.Value).ToArray();
            // The Z < 0 points are one side's cross-fall. It holds the 2.5 passed to the import
            // until station 100, then rises to 4 at 150 and keeps it to 210.
            Assert.Equal(new[] { 2.5, 2.5, 4, 4 }, pattern.Where(p => p.Z < 0).Select(p => p.Y));
            // The point file holds number, easting, northing, height and description, so the XML's
            // northing-easting text is written swapped.
            Assert.Equal(new[] { "1,7456000.25,4960000.5,101.5,TREE", "2,7456020,4960010,102,POLE" }, File.ReadAllLines("pts.dat"));
        }

        [Fact]
        public void LandXmlImportChainsAnAlignmentWithoutLinesFromItsFirstSpiral()
        {
            // the demo's clothoid and arc alone, moved by (-250,-30) so that the arc's end lies nearest to the origin
            Run(LandXmlImport("noline.xml", @"<?xml version=""1.0"" encoding=""UTF-8""?>
<LandXML xmlns=""http://www.landxml.org/schema/LandXML-1.2"" version=""1.2""><Project name=""P1""/>
  <Alignments><Alignment name=""A2"" length=""110"" staStart=""0""><CoordGeom>
    <Spiral length=""50"" radiusStart=""INF"" radiusEnd=""200"" rot=""ccw"" spiType=""clothoid"">
      <Start>-30 -150</Start><PI>-30 -116.639344</PI><End>-27.918991 -100.078069</End></Spiral>
    <Curve rot=""ccw"" radius=""200""><Start>-27.918991 -100.078069</Start><Center>170.520543 -125.013015</Center>
      <End>-11.687204 -42.548859</End></Curve>
  </CoordGeom></Alignment></Alignments></LandXML>"));
            // With no line in A2, its record starts straight from the spiral.
            var ali = Record("ELRILOR_Alignments", "A2");
            // Two curves at four items each, plus the length, give 10 items.
            Assert.Equal(10, ali.Length);                                                   // spiral and arc both kept
            Assert.Equal(Entities<Polyline>().Single().Handle.ToString(), ali[2].Value.ToString()); // chained from the spiral
            // The length follows the second curve at index 8: a spiral of 50 plus an arc of 60
            // gives 110.
            Assert.Equal(110, Math.Round(Convert.ToDouble(ali[8].Value), 4));
        }

        [Fact]
        public void LandXmlExportWritesTheChosenRecordsBackToLandXml()
        {
            // The old file is deleted first so the load below can only read what this export
            // wrote.
            File.Delete("out.xml");
            var output = Run(Lines(ImportDemo(), new[] { "LANDXML", "E", "@?treeView1", "@toolStripButton2", "out.xml" }));
            Assert.Contains("    [x] Alignments\n      [x] A1\n    [x] ProfileAlignments\n      [x] A1.VCL", output);
            // The export is read in the LandXML-1.1 namespace, although the imported file used
            // 1.2.
            XNamespace ns = "http://www.landxml.org/schema/LandXML-1.1";
            var xml = XDocument.Load("out.xml");
            // Only EG's two visible faces are written; the face marked i="1" is not.
            Assert.Equal(2, xml.Descendants(ns + "F").Count());
            var geom = xml.Descendants(ns + "CoordGeom").Single().Elements().Select(e => e.Name.LocalName);
            Assert.Equal(new[] { "Line", "Spiral", "Curve" }, geom);
            Assert.Equal("INF", xml.Descendants(ns + "Spiral").Single().Attribute("radiusStart").Value);
            Assert.Equal(new[] { "0 100", "210 104" }, xml.Descendants(ns + "PVI").Select(e => e.Value));
            Assert.Equal("40", xml.Descendants(ns + "ParaCurve").Single().Attribute("length").Value);
            Assert.Equal("TERRAIN", xml.Descendants(ns + "ProfSurf").Single().Attribute("name").Value);
            // the import's pattern (CECS_) is offered and written as the run it was read from, and reads back the same
            Assert.Contains("    [x] SuperelevationPattern\n      [x] A1.SupPattern", output);
            // The four-point pattern is written back as the single run of four elements that the
            // import read.
            Assert.Equal(new[] { "BeginRunoffSta 100", "FullSuperSta 150", "FullSuperelev 4", "RunoffSta 210" },
                xml.Descendants(ns + "Superelevation").Single().Elements().Select(e => e.Name.LocalName + " " + e.Value));
            // A fresh drawing ensures the pattern checked below came from re-importing out.xml.
            Host.NewDrawing();
            Run(LandXmlImport("out.xml", File.ReadAllText("out.xml"), "2.5"));
            // Each station has a point on both sides, with Z -1 and Z 1. Reading the exported run
            // back gives the same 2.5 to 4 rise as the original import.
            Assert.Equal(new[] { "0,2.5,-1", "100,2.5,-1", "150,4,-1", "210,4,-1", "0,2.5,1", "100,2.5,1", "150,4,1", "210,4,1" },
                Record("CECS_SuperelevationPattern", "A1.SupPattern").Select(t => (Autodesk.AutoCAD.Geometry.Point3d)t.Value).Select(p => p.X + "," + p.Y + "," + p.Z));
        }

        [Fact]
        public void CecsDataCopiesRecordsAndAlignmentCurvesFromAnotherDrawing()
        {
            // The demo is saved as src.dwg and a new drawing is opened, so the records can only
            // arrive by copying.
            Run(Lines(ImportDemo(), new[] { "SAVEAS src.dwg" }));
            Host.NewDrawing();
            var output = Run("(__ELRILORLicenseON)", "CECSDATA", "@toolStripButton1", "src.dwg", "@?treeView1", "@toolStripButton2");
            Assert.Contains("    [x] ELRILOR_Alignments\n      [x] A1", output);
            Assert.Contains("    [x] CECS_SuperelevationPattern\n      [x] A1.SupPattern", output);
            // The copied pattern keeps the one side's station and cross-fall pairs of the source.
            Assert.Equal(new[] { "0,2.5", "100,2.5", "150,4", "210,4" }, Record("CECS_SuperelevationPattern", "A1.SupPattern")
                .Select(t => (Autodesk.AutoCAD.Geometry.Point3d)t.Value).Where(p => p.Z < 0).Select(p => p.X + "," + p.Y));
            Assert.Equal(6, Record("ELRILOR_Surfaces", "EG").Length);
            Assert.Equal(3, Record("ELRILOR_ProfileAlignments", "A1.VCL").Length);
            // the curves are copied and the record points at the copies
            var group = Groups("CS__Alignment;Name=A1").Single();
            // Item 2 of the group's CS_Alignment XData names the alignment.
            Assert.Equal("A1", XData(group, "CS_Alignment")[2].Value);
            var copies = Members(group);
            Assert.Equal(3, copies.Length);
            var ali = Record("ELRILOR_Alignments", "A1");
            // The handles at 2, 6 and 10 in the copied record must equal the copied curves, not
            // the source drawing's.
            Assert.Equal(copies.Select(id => id.Handle.ToString()), new[] { ali[2], ali[6], ali[10] }.Select(t => t.Value.ToString()));
        }

        [Fact]
        public void CecsDataCopiesTheAlignmentOfADrawingWhoseArcWasErased()
        {
            Run(ImportDemo());
            // The arc is erased in its own transaction, so the saved alignment refers to one curve
            // that no longer exists.
            InTransaction((tr, db) => { ((Entity)tr.GetObject(Entities<Arc>().Single().ObjectId, OpenMode.ForWrite)).Erase(); return 0; });
            Run("SAVEAS src.dwg");
            Host.NewDrawing();
            var output = Run("(__ELRILORLicenseON)", "CECSDATA", "@toolStripButton1", "src.dwg", "@?treeView1", "@toolStripButton2");
            Assert.DoesNotContain("Unhandled exception", output);
            var copies = Members(Groups("CS__Alignment;Name=A1").Single());
            // Only the line and the spiral are copied.
            Assert.Equal(2, copies.Length);
            var ali = Record("ELRILOR_Alignments", "A1");
            // The record shrinks to two curves, so it has 10 items with the handles at 2 and 6.
            Assert.Equal(10, ali.Length);
            Assert.Equal(copies.Select(id => id.Handle.ToString()), new[] { ali[2], ali[6] }.Select(t => t.Value.ToString()));
        }

        [Fact]
        public void InquireEntityAndAuthorLispFunctions()
        {
            // A plain polyline is picked with (inquireentity), which returns nil for it.
            var output = Run("PLINE", "0,0", "10,0", "10,10", "", "(inquireentity)", "5,0", "(cecs3author)");
            Assert.Contains("Pick entity: 5,0\nnil", output);
            Assert.Contains("[dialog] ELRILOR (Splash)", output);
            Assert.Contains("Jane Doe\nExample Works Ltd.\n2020.", output);
            // Neither function adds or removes an entity.
            Assert.Single(Entities<Polyline>());
        }

        // ---------------- BellaVan utilities ----------------
        [Fact]
        public void CodesNumbersMarkersUndoesTheLastAndTableCodesTabulatesThem()
        {
            // The two marker blocks are made available before CODES inserts them.
            Support("CODEPTS1", "CODEPTS2");
            // CODES starts at 1 for code P. "U" takes back the fourth pick, so the mark at 20,11
            // is numbered 2 again. The second CODES run picks up at 3, and TABLECODES tabulates
            // the marks at precision 2 with Z.
            var output = Run("CODES", "1", "P", "", "10,10", "12,10", "20,10", "18,11", "U", "20,11", "18,11", "*Cancel*",
                "CODES", "1", "P", "", "30,10", "31,10", "*Cancel*",
                "TABLECODES", "@numericUpDownPrec=2", "@checkBoxZ", "@OK", "0,50");
            // After the undo the prompt counts down to #2, and the next pick reuses that number.
            Assert.Contains("Pick point (#3) [Undo]: U\nPick point (#2) [Undo]: 20,11", output);
            // the second run goes on from the highest number of code P
            Assert.Contains("Starting code number <3>:", output);
            // Table derives from BlockReference, so tables are left out to keep only the marks.
            var refs = Entities<BlockReference>().Where(r => !(r is Table)).ToArray();
            Assert.Equal(3, refs.Length);
            var marks = InTransaction((tr, db) => refs.Select(r => ((BlockTableRecord)tr.GetObject(r.BlockTableRecord, OpenMode.ForRead)).Name
                + " " + r.Position.X + "," + r.Position.Y + " " + string.Join(" ", r.AttributeCollection.Cast<ObjectId>()
                .Select(a => ((AttributeReference)tr.GetObject(a, OpenMode.ForRead)).TextString))).ToArray());
            // orientation point to the right: CODEPTS1, to the left: CODEPTS2; NAME then NUM
            Assert.Equal(new[] { "CODEPTS1 10,10 P 1", "CODEPTS2 20,11 P 2", "CODEPTS1 30,10 P 3" }, marks);
            // Every mark records both block names in its DUCKCODES XData.
            Assert.All(refs, r => Assert.Equal("CODEPTS1/2", XData(r, "DUCKCODES")[1].Value));
            var table = Entities<Table>().Single();
            // For three marks there are five rows, which leaves two rows above the data.
            Assert.Equal(5, table.Rows.Count);
            // Row 3 holds mark 2 with two decimals: 20.00, 11.00 and height 0.00.
            Assert.Equal(new[] { "2", "20.00", "11.00", "0.00" }, Enumerable.Range(0, 4).Select(c => table.Cells[3, c].Value.ToString()));
        }

        [Fact]
        public void EditXDataReplacesTheEntitysExtendedData()
        {
            // The label's precision 2 is item 1 of its ELRILOR_Coordinates XData, which is set to
            // 4 here. The plain line checked afterwards carries no XData at all.
            var output = Run("XY", "S", "2.5", "2", "5,5", "9,9", "", "EDITXDATA", "5,5", "@?listBox1", "@listBox1=#1", "@textBox1=4", "@buttonSet", "@OK",
                "LINE", "0,0", "1,0", "", "EDITXDATA", "0.5,0");
            Assert.Contains("[listBox1] 1001: ELRILOR_Coordinates | 1000: 2", output);
            Assert.Equal("4", XData(Entities<MLeader>().Single(), "ELRILOR_Coordinates")[1].Value);
            Assert.Contains("No extended entity data found! Exiting...", output);
        }

        [Fact]
        public void XyAndXyzLabelWithTheSettingsChosenAndRecordThatPrecision()
        {
            // Settings set text height 2 and precision 3. The XYZ label then reuses those settings
            // without asking again.
            Run("XY", "S", "2", "3", "100.5,200.25,7", "110,210", "", "XYZ", "100.5,200.25,7", "90,190", "");
            var labels = Entities<MLeader>();
            // The label entities come back in the order they were created, XY first.
            Assert.Equal("X:100.500\nY:200.250", labels[0].MText.Contents);
            Assert.Equal("X:100.500\nY:200.250\nZ:7.000", labels[1].MText.Contents);
            Assert.Equal(2, labels[1].MText.TextHeight);
            // Every label records the precision it was made with, 3, in item 1 of its XData.
            Assert.All(labels, l => Assert.Equal(3, Convert.ToInt32(XData(l, "ELRILOR_Coordinates")[1].Value)));
            // Settings is offered only before the first point: a later "S" is no point and places no label
            Run("XY", "10,20", "30,40", "S", "5,5", "*Cancel*", "*Cancel*");
            // The later "S" is taken as no point, so the only label added is the one at 10,20.
            Assert.Equal(new[] { "X:100.500\nY:200.250", "X:100.500\nY:200.250\nZ:7.000", "X:10.000\nY:20.000" },
                Entities<MLeader>().Select(l => l.MText.Contents));
        }

        [Fact]
        public void LatLongConvertsBothWaysThroughTheNationalGrid()
        {
            // The first result is fed back into LATLONG2DKS to make a round trip.
            var output = Run("LATLONG", "7456000,4960000", "LATLONG2DKS", "44.78318978,20.43853673");
            Assert.Contains("Latitude,Longitude: 44.78318978,20.43853673", output);
            // The round trip comes back within 0.001 of the starting point.
            Assert.Contains("X,Y: 7456000.000,4960000.001", output);
            Assert.Contains("** ALERT: \nX,Y: 7,456,000.000, 4,960,000.001", output);
        }

        [Fact]
        public void LicenceInfoAndHardwareIdShowTheStandInLicence()
        {
            // Shows the licence details, then the machine's hardware id.
            var output = Run("LICENSEINFO", "ELRILOR_HARDWAREID");
            Assert.Contains("** ALERT: ELRILOR License information:\n\nS/N:\n\nUser: \nE-mail: \nCompany: ", output);
            // the licence client's id of this machine, in the alert and on the command line
            var id = LicenseSpot.Framework.ExtendedLicenseManager.GetLicense("").HardwareID;
            // ELRILOR_HARDWAREID shows the id in an alert and also prints it on the command line.
            Assert.Contains("Command: ELRILOR_HARDWAREID\n** ALERT: " + id + "\n" + id + "\n", output);
        }

        [Fact]
        public void CecsExplorerListsDictionariesRecordsAndValues()
        {
            var output = Run(Lines(ImportDemo(), new[] { "CECSEXPLORER", "@listBox1=ELRILOR_ProfileAlignments", "@?listBox2", "@listBox2=A1.VCL", "@?textBox2", "@OK" }));
            Assert.Contains("[listBox2] A1.VCL", output);
            // The middle PVI carries the K of 258.8235 in Z, while the end PVIs carry 0.
            Assert.Contains("[textBox2] 1010: (0,100,0)\n  1010: (100,110,258.823529411765)\n  1010: (210,104,0)", output);
        }

        [Fact]
        public void GoogleMapsViewOpensWithTheAlignmentsAndReachesTheEdgeLinesOfTheChosenOne()
        {
            // "Show on Map" opens the edge-line dialog for the alignment chosen in the combo box.
            var output = Run(Lines(ImportDemo(), new[] { "GOOGLEMAPSVIEW", "@?toolStripComboBox1", "@Show on Map", "@?comboBoxLO", "@Cancel", "@Cancel" }));
            Assert.Contains("[toolStripComboBox1] <A1>", output);
            // the WebView2 control has no browser runtime and no native window procedure here
            Assert.Contains("** Unhandled exception in the user interface:\nSystem.EntryPointNotFoundException: BeginPaint", output);
            Assert.Contains("[dialog] Edge lines select (EdgeLines)", output);
            Assert.Contains("[comboBoxLO] Pick in drawing...", output);
            // The failing control leaves A1's record in place.
            Assert.NotNull(Record("ELRILOR_Alignments", "A1"));
            // two edge lines at the same offset: changing a box still shows its offset; a cancelled pick shows the dialog again
            output = Run("HCLOFFSET", "@OK", "@Cancel", "-7", "7", "7", "", "GOOGLEMAPSVIEW", "@Show on Map", "@comboBoxLO=#1", "@?labelLO",
                "@comboBoxRO=#2", "*Cancel*", "@?comboBoxRO", "@Cancel", "@Cancel");
            Assert.DoesNotContain("Unhandled exception in dialog", output);
            // The label shows the offset of the line chosen in the box.
            Assert.Contains("@?labelLO\n[labelLO] 7.00", output);
            // After the cancelled pick the dialog comes back and its box can be read again.
            Assert.Contains("Select edgeline: *Cancel*\n@?comboBoxRO\n[comboBoxRO] <", output);
        }

        [Fact]
        public void StationsFormFiltersAnEmptyListWithoutError()
        {
            // The station list is filtered with 30 and the alignment is then chosen in the form.
            var output = RunAfter(StraightAlignment, "STATIONS", "@OK", "@button1", "30", "@buttonAlignment", "@?listViewStations", "@closeToolStripMenuItem1");
            Assert.DoesNotContain("Unhandled exception", output);
            // The straight alignment lists its stations at 0 and 100.
            Assert.Contains("[listViewStations] 0+000.00 | 0+100.00", output);
        }

        // ---------------- the licence check ----------------
        [Fact]
        public void LicensedCommandAsksTheSerialNumberIsRefusedAndStops()
        {
            // Turning the override off makes the licensed commands go through the real check.
            BellaVan.LicenseManager._superLicense = false;
            // The serial SN-1 is entered and refused. (_testLicense) then asks again and is
            // cancelled; after (__ELRILORLicenseON) the test passes and LANDXML reaches its own
            // prompt.
            var output = Run("LANDXML", "@textBox1=SN-1", "@OK", "(_testLicense)", "@Cancel", "(__ELRILORLicenseON)", "(_testLicense)", "LANDXML", "*Cancel*");
            // The refused part is everything up to the first (_testLicense), that is, only the
            // first LANDXML run.
            var refused = output.Substring(0, output.IndexOf("Command: (_testLicense)"));
            Assert.Contains("[dialog] Licence activation (LicenseSN)", refused);
            Assert.Contains("** ALERT: The licence server refused this licence: it is not activated.\n** ALERT: License S/N: ", refused);
            // After the refusal LANDXML stops before its Import/Export prompt.
            Assert.DoesNotContain("Choose", refused);
            Assert.Contains("Command: (_testLicense)\n[dialog] Licence activation (LicenseSN)\n@Cancel\nnil", output);
            // (__ELRILORLicenseON) returns -1, after which (_testLicense) returns T.
            Assert.Contains("Command: (__ELRILORLicenseON)\n-1\nCommand: (_testLicense)\nT", output);
            Assert.Contains("Choose [Import/Export]: *Cancel*", output);
        }
    }
}
