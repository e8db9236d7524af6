using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace ELRILOR.Tests
{
    /// <summary>Longitudinal profiles (ELRILOR CSProfile, LorraLix ProfileCmd): vertical curves, markers, bands, the
    /// terrain line update, featurelines from profiles, dynamic profile alignments and the profile tool-tips.</summary>
    public class ProfileJobsTests : HostTest
    {
        public ProfileJobsTests(HostFixture fixture) : base(fixture) { }

        // ---------------- shared setup ----------------
        /// <summary>The stored surface name (from a point file), a ridge along x = 50: z = 100 + (x + 10) / 60 * (ridge - 100)
        /// west of it, mirrored east of it.</summary>
        static string[] Terrain(double ridge = 110, bool overwrite = false, string name = "Terrain")
        {
            File.WriteAllLines("Terrain.dat", new[] { "-10,-20,100", "50,-20," + ridge, "110,-20,100", "-10,20,100", "50,20," + ridge, "110,20,100" }
                .Select((r, i) => (i + 1) + "," + r + ",P"));
            return new[] { "BUILDTIN", "@radioButtonFile", "@OK", Path.GetFullPath("Terrain.dat"), "@comboBox1=" + name, "@OK" }.Concat(overwrite ? new[] { "@OK", "No" } : new[] { "No" }).ToArray();
        }

        /// <summary>Alignment A1 along (0,0)-(100,0) and the surface Terrain.</summary>
        static string[] AlignmentAndTerrain() => Lines(StraightAlignment, Terrain());

        static double TerrainZ(double sta) => sta <= 50 ? 100 + (sta + 10) / 6 : 110 - (sta - 50) / 6;

        /// <summary>DRAWPROFILE of A1 on Terrain from (0,200).</summary>
        static readonly string[] DrawProfile = { "DRAWPROFILE", "@comboBox1=A1", "@OK", "@comboBox1=Terrain", "@OK", "0,200" };

        /// <summary>The profile view of A1 by DRAWPROFILE: frame from (0,200), stations 0-100, the cut's elevations
        /// 101.67-110 widened to 101-111, ten times exaggerated (frame up to y 300), with the terrain line of Terrain.</summary>
        static Polyline View()
        {
            Run(Lines(AlignmentAndTerrain(), DrawProfile));
            return ExactEntities<Polyline>().Single(p => p.GetXDataForApplication("CECS_ProfileView") != null);
        }

        /// <summary>Picks the view frame (its right edge) as the pick-first selection and clicks item in the status-bar
        /// context menu.</summary>
        static string[] Menu(string item) => new[] { "SELECT", "100,250", "", "PANE 0 LEFT", "@" + item };

        /// <summary>Three tangents in the view: (10,255)-(30,265) +5 %, (30,265)-(60,250) -5 %, (60,250)-(100,270) +5 %.</summary>
        static readonly string[] Tangents = { "LINE", "10,255", "30,265", "", "LINE", "30,265", "60,250", "", "LINE", "60,250", "100,270", "" };

        /// <summary>VERTCURVE in the view (its right edge picked) between the first two tangents, then the answers.</summary>
        static string[] VertCurve(params string[] answers) => new[] { "VERTCURVE", "100,250", "15,257.5", "45,257.5" }.Concat(answers).ToArray();

        /// <summary>Vertical curves Rv 200 at (30,265) and Rv 300 at (60,250).</summary>
        static readonly string[] TwoCurves = VertCurve("200", "42,259", "90,265", "300", "");

        /// <summary>DEFPROFALI of the view: the first tangent, then the rest of the alignment in a window, saved as P1.</summary>
        static readonly string[] DefProfAli = { "DEFPROFALI", "100,250", "15,257.5", "W 9,250 101,275", "", "@textBox1=P1", "@OK" };

        static Polyline[] VerticalCurves() => ExactEntities<Polyline>().Where(p => p.GetXDataForApplication("DUCKPROF") != null).OrderBy(p => p.StartPoint.X).ToArray();

        static string[] Duckprof(Polyline p) => p.GetXDataForApplication("DUCKPROF").AsArray().Skip(1).Take(4).Select(t => t.Value.ToString()).ToArray();

        /// <summary>Elevation of a drawn profile line at station sta (lines of the terrain line group).</summary>
        static double LineZ(IEnumerable<Entity> lines, double sta)
        {
            var l = lines.OfType<Line>().First(x => Math.Min(x.StartPoint.X, x.EndPoint.X) <= sta && sta <= Math.Max(x.StartPoint.X, x.EndPoint.X));
            double y = l.StartPoint.Y + (l.EndPoint.Y - l.StartPoint.Y) * (sta - l.StartPoint.X) / (l.EndPoint.X - l.StartPoint.X);
            return (y - 200) / 10 + 101;
        }

        static Point3d P(double x, double y, double z = 0) => new Point3d(x, y, z);

        static Point3d[] ProfileAlignment(string name) => Record("ELRILOR_ProfileAlignments", name).Select(t => (Point3d)t.Value).Select(p => P(p.X, Math.Round(p.Y, 9), p.Z)).ToArray();

        // ---------------- profile view, terrain lines, bands ----------------
        [Fact]
        public void DrawProfileMakesTheViewWithTheCutTerrainLine()
        {
            var view = View();
            Assert.Equal(new[] { new Point2d(0, 200), new Point2d(100, 200), new Point2d(100, 300), new Point2d(0, 300) },
                Enumerable.Range(0, 4).Select(view.GetPoint2dAt));
            Assert.Equal(new object[] { "A1", "Terrain", 0.0, 101.0, 10.0 }, view.GetXDataForApplication("CECS_ProfileView").AsArray().Skip(1).Select(t => t.Value));
            var line = GroupsWithMembers("CS__ProfileViewSurfaceLine;Name=A1@Terrain_2.5").Single().members;
            Assert.Equal(4, line.Length);
            Assert.All(new[] { 0, 20, 35, 50, 80, 100.0 }, sta => Near(TerrainZ(sta), LineZ(line, sta)));
        }

        [Fact]
        public void AddProfileAddsASecondSurfacesLineAndLblprofdeltaLabelsTheirDifferences()
        {
            Support("ProfileLabel");
            View();
            Run(Terrain(105, false, "Low"));
            Run("ADDPROFILE", "100,250", "@comboBox1=Low", "@OK");
            var low = GroupsWithMembers("CS__ProfileViewSurfaceLine;Name=A1@Low_2.5").Single().members;
            // 100 + 5 * 30 / 60 at station 20, the ridge 105 at 50
            Near(102.5, LineZ(low, 20));
            Near(105, LineZ(low, 50));
            // the section lines set is what the absent cross-section module stores: alignment, first number, prefix, stations
            BellaVan.NOD.writeXRecord("ELRILOR_SectionLinesSet", "S1", new ResultBuffer(new TypedValue(1, "A1"), new TypedValue(90, 1),
                new TypedValue(1, "P"), new TypedValue(10, P(20, 0)), new TypedValue(10, P(50, 0))));
            Run("LBLPROFDELTA", "100,250", "35,265", "35,227.5", "@comboBox1=S1", "@OK");
            var texts = ExactEntities<DBText>().Where(t => t.GetXDataForApplication("CECS_ProfileLabel") != null).ToArray();
            Assert.Equal(new[] { "2.50", "5.00" }, texts.Select(t => t.TextString));
            Assert.Equal(new[] { P(20, 215), P(50, 240) }, texts.Select(t => t.AlignmentPoint));
            // a steep surface (90 at the sides, 150 on the ridge): its rows 100 -> 120 at stations 0-20 and back at 80-100
            // cross the whole view height 101-111 and are drawn clipped to it
            File.WriteAllLines("Steep.dat", new[] { "-10,-20,90", "50,-20,150", "110,-20,90", "-10,20,90", "50,20,150", "110,20,90" }.Select((r, i) => (i + 1) + "," + r + ",P"));
            Run("BUILDTIN", "@radioButtonFile", "@OK", Path.GetFullPath("Steep.dat"), "@comboBox1=Steep", "@OK", "No", "ADDPROFILE", "100,250", "@comboBox1=Steep", "@OK");
            var steep = GroupsWithMembers("CS__ProfileViewSurfaceLine;Name=A1@Steep_2.5").Single().members.Cast<Line>().ToArray();
            Near(new[] { P(1, 200), P(11, 300), P(89, 300), P(99, 200) }, steep.SelectMany(l => new[] { l.StartPoint, l.EndPoint }));
        }

        [Fact]
        public void UpdateProfileLinesRecutsTheTerrainLineFromTheSurface()
        {
            View();
            var before = GroupsWithMembers("CS__ProfileViewSurfaceLine").Single().members;
            // the surface is rebuilt with the ridge 2 m lower; the view's terrain line follows it
            Run(Terrain(108, true));
            var output = Run(Menu("Update profile lines in view"));
            Assert.Contains("CS__ProfileViewSurfaceLine;Name=A1@Terrain_2.5 profile line modified!", output);
            Assert.All(before, e => Assert.True(e.IsErased));
            var after = GroupsWithMembers("CS__ProfileViewSurfaceLine").Select(g => g.members).Where(m => m.Length > 0).Single();
            Near(100 + 8 * 30 / 60.0, LineZ(after, 20));
            Near(108, LineZ(after, 50));
        }

        [Fact]
        public void UpdateProfileLinesRollsAllBackWhenASurfaceIsGone()
        {
            // the second line's surface Low is erased in the surface manager: the first line is recut, then the
            // missing surface ends the update without a commit, so the recut and all erasures are rolled back
            View();
            Run(Terrain(105, false, "Low"));
            Run("ADDPROFILE", "100,250", "@comboBox1=Low", "@OK", "SURFMAN", "@listBox1=Low", "@eraseToolStripMenuItem", "@OK", "@Quit");
            var before = GroupsWithMembers("CS__ProfileViewSurfaceLine").Select(g => g.members).ToArray();
            var output = Run(Menu("Update profile lines in view"));
            Assert.Contains("Name=A1@Terrain_2.5 profile line modified!", output);
            Assert.Equal(before.Select(m => m.Select(e => e.Handle)), GroupsWithMembers("CS__ProfileViewSurfaceLine").Select(g => g.members.Select(e => e.Handle)));
            Assert.All(before.SelectMany(m => m), e => Assert.False(e.IsErased));
        }

        [Fact]
        public void ProfileBandsAreStackedUnderTheViewWithTheirLabelData()
        {
            var view = View();
            var output = Run("PROFILEBANDS", "100,250", "2", "12", "3");
            Assert.Contains("2 profile bands added.", output);
            var bands = GroupsWithMembers("CS__ProfileViewBand");
            Assert.Equal(2, bands.Length);
            var second = (Polyline)bands[1].members.Single();
            Assert.Equal(new[] { new Point2d(0, 188), new Point2d(100, 188), new Point2d(100, 176), new Point2d(0, 176) },
                Enumerable.Range(0, 4).Select(second.GetPoint2dAt));
            var xd = bands[1].group.GetXDataForApplication("ELRILOR_ProfileViewLabel").AsArray();
            Assert.Equal(new object[] { view.Handle.ToString(), "Band 2", 3.0, 12.0, "Standard" }, xd.Skip(1).Select(t => t.Value));
        }

        // ---------------- vertical curves ----------------
        [Fact]
        public void VerticalCurvesTrimTheTangentsAndCarryTheirData()
        {
            View();
            Run(Tangents);
            Run(TwoCurves);
            var curves = VerticalCurves();
            Assert.Equal(2, curves.Length);
            // Rv 200 on a 10 % crest: tangent length 10, middle ordinate 0.25 m (2.5 in the view)
            Assert.Equal(51, curves[0].NumberOfVertices);
            Near(new Point3d(20, 260, 0), curves[0].StartPoint);
            Near(new Point3d(40, 260, 0), curves[0].EndPoint);
            Near(265 - 2.5, curves[0].GetPoint3dAt(25).Y, 1e-3);
            Assert.Equal(new[] { "200", "10", "-0.1", "-0.25" }, Duckprof(curves[0]).Select(s => Math.Round(double.Parse(s), 9).ToString()));
            Near(new Point3d(45, 257.5, 0), curves[1].StartPoint);
            Near(new Point3d(75, 257.5, 0), curves[1].EndPoint);
            var lines = ExactEntities<Line>().Skip(1).Where(l => l.StartPoint.Y != l.EndPoint.Y && l.StartPoint.X != l.EndPoint.X).Select(l => (l.StartPoint, l.EndPoint)).ToArray();
            Assert.Contains((new Point3d(10, 255, 0), new Point3d(20, 260, 0)), lines);
            Assert.Contains((new Point3d(40, 260, 0), new Point3d(45, 257.5, 0)), lines);
            Assert.Contains((new Point3d(75, 257.5, 0), new Point3d(100, 270, 0)), lines);
        }

        [Fact]
        public void FitVerticalCurveOffersTheRadiusThroughThePickedPoint()
        {
            View();
            Run(Tangents);
            // 0.25 m under the crest of a 10 % grade change: Rv = 8 e / Δi² = 200
            var output = Run("FITVERTCURVE", "100,250", "15,257.5", "45,257.5", "30,262.5", "");
            var rv = double.Parse(System.Text.RegularExpressions.Regex.Match(output, @"Rv=([0-9.]+)").Groups[1].Value);
            Near(200, rv, 0.1);
            var curve = VerticalCurves().Single();
            Near(rv, double.Parse(Duckprof(curve)[0]), 1e-9);
            Near(262.5, curve.GetPoint3dAt(25).Y, 0.01);
        }

        [Fact]
        public void FreeVerticalCurveTakesTheRadiusUnderTheCursorInSteps()
        {
            View();
            Run(Tangents);
            // the cursor 0.26 m under the crest gives Rv 208, taken down to the 50 step: 200
            var output = Run("FREEVERTCURVE", "100,250", "15,257.5", "45,257.5", "", "30,262.4");
            // the curve's figures, in one tool-tip after the design-data text while that is on (as from the start)
            Assert.Contains("Rv=200.00\n[tooltip] Tg=10.00", output);
            Assert.Contains("[status] Rv=200.00", output);
            var curve = VerticalCurves().Single();
            Assert.Equal("200", Duckprof(curve)[0]);
            Near(new Point3d(20, 260, 0), curve.StartPoint);
        }

        // ---------------- markers and labels ----------------
        [Fact]
        public void StationElevationMarkerIsRewrittenWhenItIsMoved()
        {
            var view = View();
            Run("STATIONELEV", "100,250", "40,250", "60,270", "");
            var marker = ExactEntities<MLeader>().Single();
            Assert.Equal("0+040.00/106.00", marker.MText.Contents);
            Assert.Equal(new Point3d(40, 250, 0), marker.GetFirstVertex(0));
            Assert.Equal(new object[] { "CECS_StationElevation", view.Handle.ToString() }, marker.GetXDataForApplication("CECS_StationElevation").AsArray().Select(t => t.Value));
            // the designer moves the marker 10 right and 10 up; at the end of the next command it reads its new place
            InTransaction((tr, db) => { ((Entity)tr.GetObject(marker.ObjectId, OpenMode.ForWrite)).TransformBy(Matrix3d.Displacement(new Vector3d(10, 10, 0))); return 0; });
            Run("LINE", "500,500", "510,500", "");
            Assert.Equal("0+050.00/107.00", ExactEntities<MLeader>().Single().MText.Contents);
        }

        [Fact]
        public void ProfileLabelsLabelThePickedPoint()
        {
            Support("ProfileLabel");
            var view = View();
            // the settings (text height 4, three decimals) are kept in USERR1 / USERI4 and used for the label
            var output = Run("PROFILELABELS", "100,250", "SEttings", "4", "3", "Manual", "50,240", "TOP", "60,260", "");
            Assert.Contains("Text height: 4.00\tDecimal precision: 3", output);
            Assert.Equal(4.0, Convert.ToDouble(Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("USERR1")));
            var br = ExactEntities<BlockReference>().Single();
            Assert.Equal(new Point3d(50, 240, 0), br.Position);
            Assert.Equal(4, br.ScaleFactors.X);
            var atts = InTransaction((tr, db) => br.AttributeCollection.Cast<ObjectId>().Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForRead)).Select(a => a.Tag + "=" + a.TextString).ToArray());
            Assert.Equal(new[] { "ELEV=105.000", "STAC=0+050.000", "DESC=TOP" }, atts);
            var props = InTransaction((tr, db) => ((BlockReference)tr.GetObject(br.ObjectId, OpenMode.ForRead)).DynamicBlockReferencePropertyCollection.Cast<DynamicBlockReferenceProperty>().Select(p => Convert.ToDouble(p.Value)).ToArray());
            Assert.Equal(new[] { 10.0, 20.0 }, props);
            Assert.Equal(view.Handle.ToString(), br.GetXDataForApplication("CECS_ProfileLabel").AsArray()[1].Value.ToString());
        }

        [Fact]
        public void LabelProfilePolylineMarksTheVertexElevationsAndSegmentGrades()
        {
            Support("Kota");
            View();
            Run("PLINE", "10,250", "40,280", "90,260", "", "LBLPROFPOLY", "100,250", "25,265", "");
            var marks = ExactEntities<BlockReference>();
            Assert.Equal(new[] { P(10, 250), P(40, 280), P(90, 260) }, marks.Select(b => b.Position));
            Assert.Equal(new[] { "106.00", "109.00", "107.00" }, InTransaction((tr, db) => marks.Select(b => ((AttributeReference)tr.GetObject(b.AttributeCollection[0], OpenMode.ForRead)).TextString).ToArray()));
            // +30 and -20 over 30 and 50 in the view, ten times exaggerated; a tenth of the text height 2.5 over the line
            var grades = ExactEntities<DBText>().Where(t => t.GetXDataForApplication("CECS_ProfileLabel") != null).ToArray();
            Assert.Equal(new[] { "10.00%", "-4.00%" }, grades.Select(t => t.TextString));
            Assert.Equal(P(25, 265.25), grades[0].AlignmentPoint);
        }

        // ---------------- featureline from a profile ----------------
        [Fact]
        public void FeaturelineTakesTheHeightsOfItsEditedSelfProfile()
        {
            Run("(__ELRILORLicenseON)", "3DPOLY", "0,50,100.2", "30,50,102.7", "60,50,101.5", "",
                "FTLINE2PROFILE", "10,50", "", "0,100");
            var profile = ExactEntities<Polyline>().Single(p => !p.Closed);
            // the designer lifts the middle vertex of the self-profile by 5 (0.5 m at the 10 times exaggeration)
            InTransaction((tr, db) => { var p = (Polyline)tr.GetObject(profile.ObjectId, OpenMode.ForWrite); p.SetPointAt(1, p.GetPoint2dAt(1) + new Vector2d(0, 5)); return 0; });
            // the full menu's item sends PROFILE2FTLINE; the self-profile line (not its frame) is picked
            var output = Run("PANE 0 LEFT", "@Update featureline from profile", "15,117");
            Assert.Contains("Command: PROFILE2FTLINE", output);
            var fline = ExactEntities<Polyline3d>().Single();
            Assert.Contains("Featureline " + fline.Handle + " updated!", output);
            var z = InTransaction((tr, db) => fline.Cast<ObjectId>().Select(id => ((PolylineVertex3d)tr.GetObject(id, OpenMode.ForRead)).Position.Z).ToArray());
            Assert.Equal(new[] { 100.2, 103.2, 101.5 }, z.Select(v => Math.Round(v, 9)));
        }

        [Fact]
        public void GradedFeaturelineTakesTheHeightsOfItsSelfProfileWithAnAddedVertex()
        {
            // a graded featureline (four vertices) whose self-profile line gets a fifth vertex at its end
            Run("(__ELRILORLicenseON)", "3DPOLY", "0,0,10", "10,0,10", "20,0,10", "30,0,10", "", "3DPOLY", "0,-5,8", "10,-5,8", "20,-5,8", "30,-5,8", "",
                "GRADEFTLINE", "15,-5", "15,0", "No", "-2", "FTLINE2PROFILE", "15,-5", "", "0,100");
            var profile = ExactEntities<Polyline>().Single(p => !p.Closed);
            InTransaction((tr, db) => { var p = (Polyline)tr.GetObject(profile.ObjectId, OpenMode.ForWrite); p.AddVertexAt(p.NumberOfVertices, p.GetPoint2dAt(p.NumberOfVertices - 1) + new Vector2d(10, 0), 0, 0, 0); return 0; });
            var output = Run("PROFILE2FTLINE", "5," + profile.GetPoint2dAt(0).Y);
            var fline = ExactEntities<Polyline3d>()[1];
            Assert.Contains("Featureline " + fline.Handle + " updated!", output);
            var pts = InTransaction((tr, db) => fline.Cast<ObjectId>().Select(id => ((PolylineVertex3d)tr.GetObject(id, OpenMode.ForRead)).Position).ToArray());
            Assert.All(new[] { 0, 1, 2, 3 }, i => Near(P(10 * i, -5, 9.9), pts[i]));
        }

        [Fact]
        public void ApplyElevationsMovesThePolylineVerticesOntoThePickedLines()
        {
            Run(Tangents);
            Run("PLINE", "10,230", "40,230", "90,230", "120,230", "", "APPLYELEVS2FTLINE", "25,230", "15,257.5", "45,257.5", "80,260", "");
            var pl = ExactEntities<Polyline>().Single();
            Assert.Equal(new[] { new Point2d(10, 255), new Point2d(40, 260), new Point2d(90, 265), new Point2d(120, 230) }, Enumerable.Range(0, 4).Select(pl.GetPoint2dAt));
        }

        // ---------------- profile alignments ----------------
        [Fact]
        public void DynamicProfileAlignmentIsRebuiltFromItsEditedTangentPolygon()
        {
            View();
            Run(Tangents);
            Run(VertCurve("200", ""));
            Run(DefProfAli);
            // the break at (60,250) has no curve: Rv 0
            Assert.Equal(new[] { P(10, 106.5), P(30, 107.5, 200), P(60, 106), P(100, 108) }, ProfileAlignment("P1"));
            var output = Run("DYNAMICPROFILE", "15,257.5");
            Assert.Contains("Use tangent polygon's vertices to modify profile alignment geometry!", output);
            var polygon = ExactEntities<Polyline>().Single(p => p.GetXDataForApplication("CECS_DynamicVcl") != null);
            Assert.Equal("P1", polygon.GetXDataForApplication("CECS_DynamicVcl").AsArray()[1].Value);
            Assert.Equal(new[] { new Point2d(10, 255), new Point2d(30, 265), new Point2d(60, 250), new Point2d(100, 270) },
                Enumerable.Range(0, polygon.NumberOfVertices).Select(polygon.GetPoint2dAt));
            var old = GroupsWithMembers("CS__ProfileViewAlignment;Name=P1").Single().members;
            // the designer lowers the break without a curve by 0.5 m; at the end of the next command the profile is redrawn
            InTransaction((tr, db) => { ((Polyline)tr.GetObject(polygon.ObjectId, OpenMode.ForWrite)).SetPointAt(2, new Point2d(60, 245)); return 0; });
            output = Run("LINE", "500,500", "510,500", "");
            Assert.Contains("Profile alignment geometry modified...", output);
            Assert.Equal(new[] { P(10, 106.5), P(30, 107.5, 200), P(60, 105.5), P(100, 108) }, ProfileAlignment("P1"));
            Assert.All(old, e => Assert.True(e.IsErased));
            var members = GroupsWithMembers("CS__ProfileViewAlignment;Name=P1").Single().members;
            Assert.Equal(4, members.Length);
            // the crest: +5 % then -6.67 %, Rv 200: tangent length 11.67 from (30,265)
            var curve = members.OfType<Polyline>().Single();
            Assert.Equal("200", Duckprof(curve)[0]);
            Near(P(30 - 35 / 3.0, 265 - 35 / 6.0), curve.StartPoint);
            Near(P(30 + 35 / 3.0, 265 - 70 / 9.0), curve.EndPoint);
        }

        [Fact]
        public void DynamicProfileStillFollowsItsPolygonAfterAnEditItCannotRebuild()
        {
            View();
            Run(Lines(Tangents, VertCurve("200", ""), DefProfAli, new[] { "DYNAMICPROFILE", "15,257.5" }));
            var polygon = ExactEntities<Polyline>().Single(p => p.GetXDataForApplication("CECS_DynamicVcl") != null);
            // the break with Rv 200 dragged onto the straight through its neighbours: no curve fits there
            InTransaction((tr, db) => { ((Polyline)tr.GetObject(polygon.ObjectId, OpenMode.ForWrite)).SetPointAt(1, new Point2d(30, 253)); return 0; });
            Assert.DoesNotContain("Profile alignment geometry modified...", Run("LINE", "500,500", "510,500", ""));
            InTransaction((tr, db) => { ((Polyline)tr.GetObject(polygon.ObjectId, OpenMode.ForWrite)).SetPointAt(1, new Point2d(30, 260)); return 0; });
            Assert.Contains("Profile alignment geometry modified...", Run("LINE", "500,510", "510,510", ""));
            Assert.Equal(new[] { P(10, 106.5), P(30, 107, 200), P(60, 106), P(100, 108) }, ProfileAlignment("P1"));
        }

        [Fact]
        public void AddProfileAlignmentDrawsAnImportedOneThatDynamicProfileTakes()
        {
            // A1 (0,0)-(100,0) with profile alignment VCL: 105 at 0, a 20 m curve at 108 at 50, 104 at 100 (+6 %, -8 %)
            Run(Lines(LandXmlImport("a1.xml", @"<?xml version=""1.0"" encoding=""UTF-8""?>
<LandXML xmlns=""http://www.landxml.org/schema/LandXML-1.2"" version=""1.2"">
  <Project name=""Profile""/>
  <Alignments><Alignment name=""A1"" length=""100"" staStart=""0"">
    <CoordGeom><Line><Start>0 0</Start><End>0 100</End></Line></CoordGeom>
    <Profile><ProfAlign name=""VCL""><PVI>0 105</PVI><ParaCurve length=""20"">50 108</ParaCurve><PVI>100 104</PVI></ProfAlign></Profile>
  </Alignment></Alignments>
</LandXML>"), Terrain(), DrawProfile, new[] { "ADDPROFALI", "100,250", "@comboBox1=A1.VCL", "@OK" }));
            var members = GroupsWithMembers("CS__ProfileViewAlignment;Name=A1.VCL").Single().members;
            Assert.Equal(3, members.Length);
            // Rv = 20 / 0.14: the curve runs 10 either side of (50,270)
            var lines = members.OfType<Line>().ToArray();
            Near(new[] { P(0, 240), P(40, 264), P(60, 262), P(100, 230) }, new[] { lines[0].StartPoint, lines[0].EndPoint, lines[1].StartPoint, lines[1].EndPoint });
            Near(P(40, 264), members.OfType<Polyline>().Single().StartPoint);
            Run("DYNAMICPROFILE", "20,252");
            var polygon = ExactEntities<Polyline>().Single(p => p.GetXDataForApplication("CECS_DynamicVcl") != null);
            Assert.Equal(new[] { new Point2d(0, 240), new Point2d(50, 270), new Point2d(100, 230) }, Enumerable.Range(0, polygon.NumberOfVertices).Select(polygon.GetPoint2dAt));
        }

        [Fact]
        public void CutSurfaceKeepsTheCutAsARecordThatLandXmlExports()
        {
            File.Delete("cut.xml");
            Run(Lines(AlignmentAndTerrain(), new[] { "CUTSURFACE", "@comboBox1=A1", "@OK", "@comboBox1=Terrain", "@OK", "LANDXML", "E", "@toolStripButton2", "cut.xml" }));
            // the cut's rows as the LandXML import keeps them: start (1010) and end (1011) station and elevation
            var rows = new[] { 0, TerrainZ(0), 20, 105, 20, 105, 50, 110, 50, 110, 80, 105, 80, 105, 100, TerrainZ(100) };
            var rec = Record("ELRILOR_Profiles", "A1.Terrain");
            Assert.Equal(Enumerable.Range(0, 8).Select(i => (short)(1010 + i % 2)), rec.Select(t => t.TypeCode));
            Near(Enumerable.Range(0, 8).Select(i => P(rows[2 * i], rows[2 * i + 1])), rec.Select(t => (Point3d)t.Value));
            var surf = System.Xml.Linq.XDocument.Load("cut.xml").Descendants().Single(e => e.Name.LocalName == "ProfSurf");
            Assert.Equal("Terrain", surf.Attribute("name").Value);
            Assert.All(surf.Value.Split(' ').Select(double.Parse).Zip(rows, (a, b) => a - b), d => Near(0, d));
        }

        [Fact]
        public void DynamicProfileRefusesAnElementOfAnotherGroup()
        {
            View();
            // the terrain line at station 10 belongs to the view's surface-line group
            var output = Run("DYNAMICPROFILE", "10,223.3333333");
            Assert.Contains("No valid profile alignment group selected!", output);
            Assert.DoesNotContain(ExactEntities<Polyline>(), p => p.GetXDataForApplication("CECS_DynamicVcl") != null);
        }

        // ---------------- tool-tips ----------------
        [Fact]
        public void ProfileToolTipsShowStationElevationAndVerticalCurveData()
        {
            View();
            Run(Tangents);
            Run(TwoCurves);
            Run(DefProfAli);
            var onCurve = VerticalCurves()[0].GetPoint3dAt(25);
            // the design-data tool-tip is switched on in this drawing, then off again at the end
            BellaVan.BellaVan._ToolTip = false;
            var output = Run("(CecsToolTip)", "SELECT", "100,250", "", "SELECT", "50,300", "",
                "SELECT", FormattableString.Invariant($"{onCurve.X},{onCurve.Y}"), "", "(CecsToolTip)");
            Assert.Contains("[tooltip] A1\n[tooltip] Station: 0+050.00 Elev:111.00", output);
            Assert.Contains("[tooltip] Vertical curve data:\n[tooltip] Rv = 200.000\n[tooltip] Tangent = 10.000\n[tooltip] Δi = 10.000%\n[tooltip] Ymax = -0.250", output);
            Assert.Contains("Rv=200.00  Tg=10.00  Ymax=-0.25  Δi=-10.000%  I1=5.000%  I2=-5.000%", output);
        }
    }
}
