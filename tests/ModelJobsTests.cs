using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace ELRILOR.Tests
{
    /// <summary>Feature lines, 3D faces, pavement and rail models (LorraLix CSModel, CSFeatureLine; CECSRail CSRail) and
    /// the shared point-monitor.</summary>
    public class ModelJobsTests : HostTest
    {
        public ModelJobsTests(HostFixture fixture) : base(fixture) { }

        // ---------------- shared input ----------------
        /// <summary>Surface G by BUILDTIN from a 7×5 grid of points -20..100 × -40..40 at height z(x).</summary>
        static string[] Ground(Func<int, double> z) => new[] { "(__ELRILORLicenseON)" }
            .Concat(from x in new[] { -20, 0, 20, 40, 60, 80, 100 } from y in new[] { -40, -20, 0, 20, 40 }
                    from l in new[] { "POINT", x + "," + y + "," + z(x).ToString(System.Globalization.CultureInfo.InvariantCulture) } select l)
            .Concat(new[] { "BUILDTIN", "@OK", "ALL", "", "@comboBox1=G", "@OK", "No" }).ToArray();

        /// <summary>LANDXML import of A1 (line 0,0-100,0, then an arc of radius 300 turning left to station 160), its profile
        /// alignment A1.VCL (10 at 0, 13.2 at 160) and superelevation pattern A1.SupPattern (normal % to 80, 4 % from 100).</summary>
        static string[] ImportA1(string normal = "2.5") => LandXmlImport("a1.xml", @"<?xml version=""1.0"" encoding=""UTF-8""?>
<LandXML xmlns=""http://www.landxml.org/schema/LandXML-1.2"" version=""1.2"">
  <Project name=""Model""/>
  <Alignments><Alignment name=""A1"" length=""160"" staStart=""0"">
    <CoordGeom><Line><Start>0 0</Start><End>0 100</End></Line>
      <Curve rot=""ccw"" radius=""300""><Start>0 100</Start><Center>300 100</Center><End>5.980026 159.600799</End></Curve></CoordGeom>
    <Profile><ProfAlign name=""VCL""><PVI>0 10</PVI><PVI>160 13.2</PVI></ProfAlign></Profile>
    <Superelevation><BeginRunoffSta>80</BeginRunoffSta><FullSuperSta>100</FullSuperSta><FullSuperelev>4</FullSuperelev>
      <RunoffSta>160</RunoffSta></Superelevation>
  </Alignment></Alignments>
</LandXML>", normal);

        /// <summary>After ImportA1: the fixed-width (3.5 each side) pavement model A1.asphalt from station 0 to 60, step 10.</summary>
        static readonly string[] PavementModel =
        {
            "modelMANAGER", "@comboBoxPattern=A1.SupPattern", "@checkBoxFix=true", "@textBoxFixW=3.5", "@textBoxStep=10", "@OK",
            "0", "60", "asphalt", "@OK",
        };

        /// <summary>The 3D polylines of model space whose XData of app has text at item 1 (any when text is null).</summary>
        static Polyline3d[] Lines3d(string app = null, string text = null) => ExactEntities<Polyline3d>()
            .Where(p => app == null || p.GetXDataForApplication(app) is ResultBuffer rb && (text == null || Convert.ToString(rb.AsArray()[1].Value) == text)).ToArray();

        static object[] XDataValues(DBObject o, string app) => o.GetXDataForApplication(app)?.AsArray().Select(t => t.Value).ToArray();

        static Point3d[] Corners(Face f) => new[] { f.GetVertexAt(0), f.GetVertexAt(1), f.GetVertexAt(2), f.GetVertexAt(3) };

        static Point3d P(double x, double y, double z = 0) => new Point3d(x, y, z);

        // ---------------- faces ----------------
        [Fact]
        public void TrioverkillErasesLaterFacesWithTheSameCornersInAnyOrder()
        {
            var output = Run("3DFACE", "0,0,0", "10,0,1", "0,10,2", "", "", "3DFACE", "10,0,1", "0,10,2", "0,0,0", "", "",
                "3DFACE", "10,0,1", "10,10,3", "0,10,2", "", "", "TRIOVERKILL", "ALL", "");
            Assert.Contains("1 faces erased!", output);
            var faces = ExactEntities<Face>();
            Assert.Equal(2, faces.Length);
            Near(new[] { P(0, 0, 0), P(10, 0, 1), P(0, 10, 2), P(0, 10, 2) }, Corners(faces[0]));
        }

        [Fact]
        public void TrioffsetCopiesFacesAtAddedUpHeightsWithColoursByOffset()
        {
            Run("3DFACE", "0,0,0", "10,0,1", "0,10,2", "", "", "TRIOFFSET", "ALL", "", "1", "2", "");
            var copies = ExactEntities<Face>().Skip(1).ToArray();
            Assert.Equal(new[] { 1, 2 }, copies.Select(f => f.ColorIndex));
            Near(new[] { P(0, 0, 1), P(10, 0, 2), P(0, 10, 3), P(0, 10, 3) }, Corners(copies[0]));
            Near(new[] { P(0, 0, 3), P(10, 0, 4), P(0, 10, 5), P(0, 10, 5) }, Corners(copies[1]));
        }

        static readonly string[] TwoFaces = { "3DFACE", "0,0,0", "10,0,1", "0,10,2", "", "", "3DFACE", "10,0,1", "10,10,3", "0,10,2", "", "" };

        [Fact]
        public void Q3dpolyTracesTheFacesBorderFromTwoPicksToTheEndPick()
        {
            Run(Lines(TwoFaces, new[] { "Q3DPOLY", "0,0,0", "10,0,1", "0,10" }));
            Near(new[] { P(0, 0, 0), P(10, 0, 1), P(10, 10, 3), P(0, 10, 2) }, Vertices(ExactEntities<Polyline3d>().Single()));
        }

        [Fact]
        public void CreateboundaryDrawsTheBorderAndReportsIslandsAndArea()
        {
            var output = Run(Lines(TwoFaces, new[] { "CREATEBOUNDARY", "ALL", "" }));
            Assert.Contains("Islands: 1, Summary area = 100.00", output);
            var border = Vertices(ExactEntities<Polyline3d>().Single());
            foreach (var corner in new[] { P(0, 0, 0), P(10, 0, 1), P(10, 10, 3), P(0, 10, 2) }) Assert.Contains(corner, border);
        }

        [Fact]
        public void PenetedgeDrawsTheNearestEdgeOfEachFaceAtThePick()
        {
            Run(Lines(TwoFaces, new[] { "PENETEDGE", "5,5", "3DFACE", "20,0", "30,0", "20,10", "", "", "PENETEDGE", "25,0" }));
            var edges = ExactEntities<Line>().Select(l => new[] { l.StartPoint, l.EndPoint }).ToArray();
            Assert.Equal(3, edges.Length);
            Assert.All(edges.Take(2), e => Assert.Equal(new[] { P(0, 10, 2), P(10, 0, 1) }, e.OrderBy(p => p.X)));
            Near(new[] { P(20, 0), P(30, 0) }, edges[2]);
        }

        // ---------------- pavement model ----------------
        [Fact]
        public void ModelmanagerBuildsFacesEdgeFeaturelinesAndTheModelGroup()
        {
            Run(Lines(ImportA1(), PavementModel));
            var edges = Lines3d("ELRILOR_FeatureLine", "A1.asphalt");
            Assert.Equal(new short[] { -2, -1, 1, 2 }, edges.Select(p => (short)XDataValues(p, "ELRILOR_FeatureLine")[2]));
            // station 50: profile 11; 2.5 % over 3.5 on each side, up on the left, down on the right
            Assert.Equal(7, Vertices(edges[0]).Length);
            Near(P(50, 3.5, 11.0875), Vertices(edges[0])[5]);
            Near(P(50, 0, 11), Vertices(edges[1])[5]);
            Near(P(50, -3.5, 10.9125), Vertices(edges[3])[5]);
            var model = GroupsWithMembers("CS__PavementModel;Name=A1.asphalt").Single();
            Assert.Equal(new object[] { "CECS_ModelSurface", "A1", "A1.VCL", "A1.SupPattern", "asphalt" }, XDataValues(model.group, "CECS_ModelSurface"));
            Assert.Equal(24, model.members.Length);
            Assert.All(model.members, f => Assert.Equal("MATERIAL:asphalt", XDataValues(f, "CECS_ModelSurface")[1]));
            // an ending station below the starting one builds nothing
            var output = Run("modelMANAGER", "@comboBoxPattern=A1.SupPattern", "@checkBoxFix=true", "@textBoxFixW=3.5", "@textBoxStep=10", "@OK", "60", "0");
            Assert.DoesNotContain("Exception", output);
            Assert.Equal(24, ExactEntities<Face>().Length);
        }

        [Fact]
        public void ModelmanagerWithoutEdgesOrFixedWidthDrawsTheCentrelineOnly()
        {
            Run(Lines(ImportA1(), new[] { "modelMANAGER", "@textBoxStep=10", "@OK", "0", "60" }));
            Assert.Empty(ExactEntities<Face>());
            Near(Enumerable.Range(0, 7).Select(i => P(10 * i, 0, 10 + 0.2 * i)), Vertices(ExactEntities<Polyline3d>().Single()));
            // an ending station below the starting one draws nothing
            var output = Run("modelMANAGER", "@textBoxStep=10", "@OK", "60", "0");
            Assert.DoesNotContain("Exception", output);
            Assert.Single(ExactEntities<Polyline3d>());
        }

        [Fact]
        public void SuperelevationImportedWithAnotherNormalSlopeExportsAsTheRunItWasReadFrom()
        {
            File.Delete("out.xml");
            Run(Lines(ImportA1("3"), new[] { "LANDXML", "E", "@toolStripButton2", "out.xml" }));
            Assert.Equal(new[] { "BeginRunoffSta 80", "FullSuperSta 100", "FullSuperelev 4", "RunoffSta 160" }, System.Xml.Linq.XDocument.Load("out.xml")
                .Descendants().Single(e => e.Name.LocalName == "Superelevation").Elements().Select(e => e.Name.LocalName + " " + e.Value));
        }

        [Fact]
        public void ExtedgeSnapsTheLeftOuterEdgeToALineAndLeavesTheLineAsDrawn()
        {
            var output = Run(Lines(ImportA1(), PavementModel, new[]
            {
                "LINE", "60,4.5", "20,4.5", "", "EXTEDGE", "5,1.75", "@OK", "40,4.5", "Left.outer",
            }));
            Assert.Contains("Updating pavement model!", output);
            var left = Vertices(Lines3d("ELRILOR_FeatureLine", "A1.asphalt")[0]);
            // stations 20..60 move out to 4.5, 2.5 % lower than the axis over 4.5 (11 - 0.1125 at 50)
            Near(P(10, 3.5, 10.2875), left[1]);
            Near(P(50, 4.5, 11.1125), left[5]);
            // each moved outer corner is shared by the three faces that meet there, the second face of the next pair too
            var faces = GroupsWithMembers("CS__PavementModel").Single().members.OfType<Face>();
            Assert.Equal(3, faces.Count(f => Corners(f).Contains(left[5])));
            var line = ExactEntities<Line>().Single(l => l.StartPoint.Y == 4.5);
            Assert.Equal(P(60, 4.5), line.StartPoint);
        }

        [Fact]
        public void EdgescoordsWritesTheCentrelineAndEdgePointsOfEachSection()
        {
            Run(Lines(ImportA1(), PavementModel));
            // the section lines set is what the absent cross-section module stores: alignment, first number, prefix, stations
            BellaVan.NOD.writeXRecord("ELRILOR_SectionLinesSet", "S1", new ResultBuffer(new TypedValue(1, "A1"), new TypedValue(90, 7),
                new TypedValue(1, "P"), new TypedValue(10, P(10, 20)), new TypedValue(10, P(50, 20))));
            Run("EDGESCOORDS", "No", "30,3.5", "30,-3.5", "@OK", "@OK", "@comboBox1=A1.VCL", "@OK", "edges.csv");
            Assert.Equal(new[]
            {
                "Section,Station,CL X,CL Y,CL Z,Left X,Left Y,Left Z,Right X,Right Y,Right Z",
                "7,10.000,10.000,0.000,10.200,10.000,3.500,10.288,10.000,-3.500,10.113",
                "8,50.000,50.000,0.000,11.000,50.000,3.500,11.088,50.000,-3.500,10.913",
            }, File.ReadAllLines("edges.csv"));
        }

        // ---------------- feature lines ----------------
        /// <summary>The feature line (0,0,10)-(20,0,10)-(40,20,12), turning 45° left at its middle vertex, and the section
        /// lines 100,100-103.5,99.93 and 100,100-96.5,99.93.</summary>
        static readonly string[] BentLineAndSection =
        {
            "(__ELRILORLicenseON)", "3DPOLY", "0,0,10", "20,0,10", "40,20,12", "",
            "LINE", "100,100", "103.5,99.93", "", "LINE", "100,100", "96.5,99.93", "",
        };

        /// <summary>The right-hand section point at the bent line's middle vertex: 3.5 along the bisector, widened by
        /// 1/cos(22.5°), and 0.07 lower.</summary>
        static readonly Point3d RightAtBend = P(21.448687081197431, -3.5025554949593607, 9.93);

        [Fact]
        public void FtlineeditRebuildsTheLineWithVerticesAtTheSpacing()
        {
            // every vertex up to each spaced point is kept, in order; the end stays 0.0001 short
            Run("3DPOLY", "0,0,0", "1,0,0", "2,0,0", "12,0,0", "", "FTLINEEDIT", "5,0", "5", "Yes");
            Near(new[] { P(0, 0), P(1, 0), P(2, 0), P(5, 0), P(10, 0), P(11.9999, 0) }, Vertices(ExactEntities<Polyline3d>().Single()));
            // lengths that the added-up spacing misses by rounding still end once at the end
            Run("3DPOLY", "0,5,0", "11.1,5,0", "", "FTLINEEDIT", "5,5", "2.2", "Yes");
            Near(new[] { P(0, 5), P(2.2, 5), P(4.4, 5), P(6.6, 5), P(8.8, 5), P(11, 5), P(11.0999, 5) }, Vertices(ExactEntities<Polyline3d>().Last()));
            Run("3DPOLY", "0,9,0", "1.7,9,0", "", "FTLINEEDIT", "1,9", "0.6", "Yes");
            Near(new[] { P(0, 9), P(0.6, 9), P(1.2, 9), P(1.6999, 9) }, Vertices(ExactEntities<Polyline3d>().Last()));
            // cancelling the Yes/No prompt leaves the line as it was
            Run("3DPOLY", "0,14,0", "1,14,0", "3,14,0", "", "FTLINEEDIT", "2,14", "5", "*Cancel*");
            Near(new[] { P(0, 14), P(1, 14), P(3, 14) }, Vertices(ExactEntities<Polyline3d>().Last()));
        }

        [Fact]
        public void FtlinemodelSweepsTheSectionAlongTheLineIntoFacesGroupAndFeaturelines()
        {
            Run(Lines(BentLineAndSection, new[] { "FTLINEMODEL", "10,0", "No", "No", "W 95,98 105,101", "", "100,100", "103.5,99.93", "" }));
            var model = GroupsWithMembers("CS__FeaturelineModel;").Single();
            Assert.Equal(8, model.members.Length);
            Assert.All(model.members, f => Assert.Equal(new object[] { "ELRILOR_Featureline", "FLINE_MODEL" }, XDataValues(f, "ELRILOR_Featureline")));
            var surface = XDataValues(model.group, "ELRILOR_FeaturelineSurface");
            Assert.Equal(new object[] { P(0, 2, 1), "0.000;0.000;3.500;-0.070;0;256", "0.000;0.000;-3.500;-0.070;0;256" }, surface.Skip(2));
            var edge = Lines3d("ELRILOR_FeatureLine").Single();
            Assert.Equal(model.group.Handle.ToString(), XDataValues(edge, "ELRILOR_FeatureLine")[1]);
            Near(new[] { P(0, -3.5, 9.93), RightAtBend, P(42.474873734152915, 17.525126265847085, 11.93) }, Vertices(edge));
            // a closed square swept whole keeps the full width at its closing corner; on a picked range it does not wrap
            Run("3DPOLY", "0,50,10", "20,50,10", "20,70,10", "0,70,10", "C", "FTLINEMODEL", "10,50", "No", "No", "W 95,98 105,101", "", "100,100", "103.5,99.93", "",
                "3DPOLY", "0,100,10", "20,100,10", "20,120,10", "0,120,10", "C", "FTLINEMODEL", "10,100", "Yes", "5,100", "10,120", "No", "W 95,98 105,101", "", "100,100", "103.5,99.93", "");
            var edges = Lines3d("ELRILOR_FeatureLine");
            Near(new[] { P(-3.5, 46.5, 9.93), P(23.5, 46.5, 9.93), P(23.5, 73.5, 9.93), P(-3.5, 73.5, 9.93), P(-3.5, 46.5, 9.93) }, Vertices(edges[1]));
            Near(new[] { P(23.5, 100, 9.93), P(23.5, 120, 9.93) }, Vertices(edges[2]));
            Assert.Equal(4, GroupsWithMembers("CS__FeaturelineModel;").Last().members.Length);
        }

        [Fact]
        public void ModelerSweepsAlongPickedPointsWithOneFeaturelineVertexAtEachPick()
        {
            Run(Lines(BentLineAndSection, new[] { "MODELER", "W 95,98 105,101", "", "100,100", "103.5,99.93", "", "0,0,10", "20,0,10", "40,20,12", "" }));
            Assert.Equal(8, GroupsWithMembers("CS__FeaturelineModel;").Single().members.Length);
            // the line follows the faces' outer edge: no extra vertex square to the first leg at the second pick
            Near(new[] { P(0, -3.5, 9.93), RightAtBend, P(42.474873734152915, 17.525126265847085, 11.93) },
                Vertices(ExactEntities<Polyline3d>().Last()));
            // Enter at the first Next point ends the command, with nothing built
            Assert.DoesNotContain("Unhandled", Run("MODELER", "W 95,98 105,101", "", "100,100", "103.5,99.93", "", "0,50,10", ""));
            // Enter at the first featureline point skips them: the picks that follow are the path, swept into faces only
            Run("MODELER", "W 95,98 105,101", "", "100,100", "", "0,50,10", "20,50,10", "40,70,12", "");
            Assert.All(GroupsWithMembers("CS__FeaturelineModel;").Last().members, f => Assert.IsType<Face>(f));
            Assert.Equal(2, GroupsWithMembers("CS__FeaturelineModel;").Length);
        }

        [Fact]
        public void SloperBuildsFillSlopesToTheSurfaceWithTheirToeLine()
        {
            var output = Run(Lines(Ground(x => 5), new[] { "SLOPER", "@OK", "Right", "Settings", "10", "2", "1.5", "10,0,10", "30,0,10", "50,0,10", "" }));
            Assert.Contains("Horizontal length=100.00  Cut slope = 1:2.00   Fill slope = 1:2.00", output);
            // 5 down at 1:1.5 is 7.5 out to the right; faces are committed first, the toe line after them
            Assert.Equal(4, ExactEntities<Face>().Length);
            var toe = Lines3d("ELRILOR_FeatureLine", "SlopeLine").Single();
            Near(new[] { P(10, -7.5, 5), P(30, -7.5, 5), P(50, -7.5, 5) }, Vertices(toe));
            // ticks every 2 (scale 1000) on each 20-long strip: its start edge, a half centre tick, then 4 a side, long and half in turn
            var ticks = GroupsWithMembers("CS__SlopeTicks").Single().members.Cast<Line>().ToArray();
            Assert.Equal(20, ticks.Length);
            Near(new[] { P(10, 0, 10), P(10, -7.5, 5), P(20, 0, 10), P(20, -3.75, 7.5), P(22, 0, 10), P(22, -7.5, 5), P(18, 0, 10), P(18, -7.5, 5) },
                ticks.Take(4).SelectMany(l => new[] { l.StartPoint, l.EndPoint }));
        }

        [Fact]
        public void FtlinetwistBuildsAStripBetweenAWidthAndAnEdgeWithTwistingGrade()
        {
            Run("(__ELRILORLicenseON)", "3DPOLY", "0,0,10", "20,0,10", "20,20,10", "", "PLINE", "-5,-4", "24,-4", "24,25", "",
                "FTLINETWIST", "10,0", "No", "3", "to", "24,10", "2", "4");
            var edges = Lines3d("ELRILOR_FeatureLine");
            Assert.Equal(2, edges.Length);
            // grade 2 % at the start, 4 % at the end, 3 % at the 90° bend, where the width 3 stays square to both legs
            Near(new[] { P(0, 3, 9.94), P(17, 3, 9.91), P(17, 20, 9.88) }, Vertices(edges[0]));
            Near(new[] { P(0, -4, 10.08), P(24, -4, 10 + 0.03 * 4 * Math.Sqrt(2)), P(24, 20, 10.16) }, Vertices(edges[1]));
            Assert.Equal(4, GroupsWithMembers("CS__FeaturelineModel;").Single().members.Length);
            // an edge line that misses the section at the first station
            Run("3DPOLY", "0,50,10", "20,50,10", "40,60,10", "60,60,10", "", "LINE", "10,46", "70,46", "",
                "FTLINETWIST", "30,55", "No", "3", "to", "40,46", "2", "2");
            Assert.Equal(4, GroupsWithMembers("CS__FeaturelineModel;").Last().members.Length);
            Near(new[] { P(60, 63, 9.94), P(60, 46, 10.28) }, Lines3d("ELRILOR_FeatureLine").Skip(2).Select(e => Vertices(e).Last()));
        }

        [Fact]
        public void FtlineconnectJoinsTwoLinesByTheirNearestVertices()
        {
            Run("(__ELRILORLicenseON)", "3DPOLY", "0,0,10", "20,0,10", "", "3DPOLY", "0,5,11", "10,5,11", "20,5,12", "",
                "FTLINECONNECT", "10,0", "No", "10,5");
            var faces = GroupsWithMembers("CS__FeaturelineModel;").Single().members.Cast<Face>().ToArray();
            Near(new[] { P(0, 0, 10), P(0, 5, 11), P(20, 5, 12), P(20, 5, 12) }, Corners(faces[0]));
            Near(new[] { P(20, 0, 10), P(20, 5, 12), P(0, 0, 10), P(0, 0, 10) }, Corners(faces[1]));
            // picked points on a second line that runs the other way
            Run("3DPOLY", "0,20,10", "10,20,10", "20,20,10", "30,20,10", "", "3DPOLY", "30,25,11", "20,25,11", "10,25,11", "0,25,11", "",
                "FTLINECONNECT", "10,20", "Yes", "5,20", "25,20", "15,25");
            faces = GroupsWithMembers("CS__FeaturelineModel;").Last().members.Cast<Face>().ToArray();
            Near(new[] { P(10, 20, 10), P(10, 25, 11), P(20, 25, 11), P(20, 25, 11) }, Corners(faces[0]));
            Near(new[] { P(20, 20, 10), P(20, 25, 11), P(10, 20, 10), P(10, 20, 10) }, Corners(faces[1]));
        }

        static readonly string[] FtlinesLine = { "(__ELRILORLicenseON)", "3DPOLY", "0,0,10", "20,0,10", "40,10,12", "" };

        [Fact]
        public void FtlinesOffsetsByElevationGradeSlopeAndToAnEdgeWithAReference()
        {
            Run(Lines(FtlinesLine, new[]
            {
                "3DPOLY", "0,-5,9.5", "20,-5,9.5", "40,5,11.5", "", "LINE", "-5,6", "45,16", "",
                "FTLINES", "10,0",
                "Offset", "No", "3", "0.5", "10,0",
                "Offset", "No", "2", "Grade", "5", "10,0",
                "Offset", "Yes", "0,0", "40,10", "4", "Slope", "2", "10,0",
                "Offset", "No", "to", "44,15.8", "useReference", "10,-5", "10,0",
                "Offset", "No", "to", "44,15.8", "Grade", "-2", "10,0",
                "eXit",
            }));
            var offsets = Lines3d("ELRILOR_Featureline", "Offset");
            Assert.Equal(5, offsets.Length);
            Assert.Equal(new object[] { 3.0, 0.5 }, XDataValues(offsets[0], "ELRILOR_Featureline").Skip(3));
            Near(new[] { P(0, -3, 10.5), P(20.708203932499369, -3, 10.5), P(41.341640786499873, 7.3167184270002519, 12.5) }, Vertices(offsets[0]));
            // 5 % of 2
            Assert.Equal(new object[] { 2.0, 0.1 }, XDataValues(offsets[1], "ELRILOR_Featureline").Skip(3));
            Near(P(0, -2, 10.1), Vertices(offsets[1])[0]);
            // 1:2 over 4 to the right, outside the bend, between the picked points (the first and last included)
            Assert.Equal(P(4, 0, 2), XDataValues(offsets[2], "ELRILOR_Featureline")[3]);
            Near(new[] { P(0, -4, 12), P(20 + 4 * (Math.Sqrt(5) - 2), -4, 12), P(40 + 4 / Math.Sqrt(5), 10 - 8 / Math.Sqrt(5), 14) }, Vertices(offsets[2]));
            // the slope from the reference 5 to the right (0.1 per unit) carried out to the edge line 7 to the left
            Near(new[] { P(0, 7, 10.7), P(17.525306236459933, 10.505061247291987, 10.926771436552196) }, Vertices(offsets[3]));
            // -2 % over the plan distance out to the edge line
            Assert.Equal(P(0, -0.02, 0), XDataValues(offsets[4], "ELRILOR_Featureline")[3]);
            Near(P(0, 7, 9.86), Vertices(offsets[4])[0]);
        }

        [Fact]
        public void FtlinesInsertsReversesSplitsJoinsAndFills()
        {
            Run(Lines(FtlinesLine, new[]
            {
                "3DPOLY", "50,0,10", "70,0,11", "", "3DPOLY", "0,50,1", "10,50,2", "10,60,3", "0,60,4", "C",
                "FTLINES", "10,0", "Insert", "30,5", "10,0", "Reverse", "10,0", "Split", "25,2.5",
                "10,0", "Join", "60,0", "5,50", "islanD", "10,0", "eXit",
            }));
            var lines = ExactEntities<Polyline3d>().Select(Vertices).ToArray();
            Assert.Equal(3, lines.Length);
            // inserted and split on the sloping segment at the plan picks, the split point ending one part and starting the other
            Near(new[] { P(40, 10, 12), P(30, 5, 11), P(25, 2.5, 10.5) }, lines[1]);
            Near(new[] { P(25, 2.5, 10.5), P(20, 0, 10), P(0, 0, 10), P(50, 0, 10), P(70, 0, 11) }, lines[2]);
            var island = ExactEntities<Face>();
            Assert.Equal(2, island.Length);
            Near(new[] { P(10, 60, 3), P(10, 50, 2), P(0, 50, 1), P(0, 50, 1) }, Corners(island[0]));
        }

        [Fact]
        public void Ftline2surfaceAddsVerticesAtTriangleEdgesOnTheSurfaceHeight()
        {
            Run(Lines(Ground(x => 5 + 0.1 * x), new[] { "3DPOLY", "0,0,30", "50,10,30", "", "FTLINE2SURFACE", "25,5", "@OK" }));
            // new vertices where the line crosses triangle edges (x = 16.67, 20, 25, 40), every vertex at the surface height
            Near(new[] { 0, 50 / 3.0, 20, 25, 40, 50 }.Select(x => P(x, x / 5, 5 + 0.1 * x)), Vertices(ExactEntities<Polyline3d>().Single()));
        }

        [Fact]
        public void FtlinefilletBlendsPickedPointsBetweenTwoLines()
        {
            var output = Run("3DPOLY", "0,0,10", "20,0,11", "", "3DPOLY", "30,5,12", "30,35,15", "",
                "FTLINEFILLET", "10,0", "20,0", "30,20", "30,5", "25,5", "");
            // at the end pick the monitor follows the second line (10 % up to its next vertex)
            Assert.Contains("Ending point: 30,5\n[tooltip] Elevation=12.000 i=10.000%", output);
            var fillet = Vertices(ExactEntities<Polyline3d>().Last());
            // from the end of line 1 to the start of line 2
            var end = P(30, 5, 12);
            // (25,5) takes line 1 running on and line 2 running back, weighted by the other's distance^1.5
            double s1 = Math.Sqrt(50), s2 = 5;
            double z1 = 11 + s1 / Math.Sqrt(401), z2 = end.Z - s2 * 3 / Math.Sqrt(909);
            Near(new[] { P(20, 0, 11), P(25, 5, (z1 * Math.Pow(s2, 1.5) + z2 * Math.Pow(s1, 1.5)) / (Math.Pow(s1, 1.5) + Math.Pow(s2, 1.5))), end }, fillet);
        }

        [Fact]
        public void FtlineelevRegradesFollowingVerticesAndRetargetsHandlesToTheRebuiltLine()
        {
            Run("(__ELRILORLicenseON)", "3DPOLY", "0,0,10", "10,0,10", "20,0,10", "30,0,10", "",
                "FTLINES", "15,0", "Offset", "No", "3", "0", "15,0", "eXit",
                "FTLINEELEV", "15,0", "5,0", "2", "Following",
                "FTLINEELEV", "15,0", "15,0", "Elevation", "12", "Adjust",
                "FTLINEELEV", "15,0", "5,0", "2", "*Cancel*");
            var line = ExactEntities<Polyline3d>().Last();
            // 2 % from 10 onwards, then 12 at the vertex after 15 and the same lift (+1.6) adjusted onto the next
            Near(new[] { P(0, 0, 10), P(10, 0, 10.2), P(20, 0, 12), P(30, 0, 12.2) }, Vertices(line));
            var offset = Lines3d("ELRILOR_Featureline", "Offset").Single();
            Assert.Equal(line.Handle.ToString(), XDataValues(offset, "ELRILOR_Featureline")[2]);
        }

        static readonly string[] TopAndToe = { "3DPOLY", "0,0,10", "10,0,10", "20,0,10", "30,0,10", "", "3DPOLY", "0,-5,8", "10,-5,8", "20,-5,8", "30,-5,8", "" };

        [Fact]
        public void GradeslopedftlineSlidesVerticesAlongTheSlopeToTheGrade()
        {
            Run(Lines(TopAndToe, new[] { "3DPOLY", "0,5,8", "10,5,8", "20,5,8", "30,5,8", "",
                "GRADESLOPEDFTLINE", "15,-5", "15,0", "No", "No", "1", "GRADESLOPEDFTLINE", "15,5", "15,0", "No", "Yes", "1" }));
            var toes = Lines3d("ELRILOR_Featureline", "GradedSlope");
            Assert.Equal(new object[] { ExactEntities<Polyline3d>()[0].Handle.ToString(), 1.0 }, XDataValues(toes[0], "ELRILOR_Featureline").Skip(2));
            var v = Vertices(toes[0]);
            Assert.Equal(new[] { 0.0, 10, 20, 30 }, v.Select(p => p.X));
            // each vertex stays on the slope plane z = 10 + 0.4·y and climbs 1 % over the plan distance from the previous
            Assert.All(v, p => Assert.Equal(10 + 0.4 * p.Y, p.Z, 9));
            for (int i = 1; i < v.Length; i++)
                Assert.Equal(0.01, (v[i].Z - v[i - 1].Z) / P(v[i].X, v[i].Y).DistanceTo(P(v[i - 1].X, v[i - 1].Y)), 4);
            // reversed, on the mirror side: the end stays and each vertex climbs 1 % from the next, the mirror image of the first
            Near(Enumerable.Reverse(v).Select(p => P(30 - p.X, -p.Y, p.Z)), Vertices(toes[1]));
            // a level line graded from a level reference: the vertices stay where they are
            Run("3DPOLY", "0,40,10", "10,40,10", "20,40,10", "30,40,10", "", "3DPOLY", "0,35,10", "10,35,10", "20,35,10", "30,35,10", "",
                "GRADESLOPEDFTLINE", "15,35", "15,40", "No", "No", "1");
            Near(new[] { 0, 10, 20, 30 }.Select(x => P(x, 35, 10)), Vertices(Lines3d("ELRILOR_Featureline", "GradedSlope").Last()));
        }

        [Fact]
        public void GradeftlineSetsEachVertexAtTheGradeFromItsNearestReferenceVertex()
        {
            Run(Lines(TopAndToe, new[] { "GRADEFTLINE", "15,-5", "15,0", "No", "-2" }));
            var target = Lines3d("ELRILOR_Featureline", "Grade").Single();
            Assert.Equal(-2.0, XDataValues(target, "ELRILOR_Featureline")[3]);
            Near(new[] { 0, 10, 20, 30 }.Select(x => P(x, -5, 9.9)), Vertices(target));
        }

        [Fact]
        public void Ftline2profileDrawsASelfProfileWithElevationLabels()
        {
            Run("(__ELRILORLicenseON)", "3DPOLY", "0,0,10", "20,0,12", "40,0,11", "", "FTLINE2PROFILE", "10,0", "", "100,100");
            var frame = ExactEntities<Polyline>()[0];
            Assert.Equal(new object[] { "ELRILOR_SimpleProfile", ExactEntities<Polyline3d>()[0].Handle.ToString(), 10.0 }, XDataValues(frame, "ELRILOR_SimpleProfile").Take(3));
            Assert.Equal(new[] { P(100, 100), P(100 + Math.Sqrt(404) + Math.Sqrt(401), 130) }, new[] { frame.GetPoint3dAt(0), frame.GetPoint3dAt(2) });
            var profile = ExactEntities<Polyline>()[1];
            Assert.Equal(new[] { P(100, 100), P(120, 120), P(140, 110) }, Enumerable.Range(0, 3).Select(profile.GetPoint3dAt));
            // one label a metre, right-aligned just left of its tick
            var labels = ExactEntities<DBText>();
            Assert.Equal(new[] { "10.00", "11.00", "12.00", "13.00" }, labels.Select(t => t.TextString));
            Assert.Equal(P(98.8, 120), labels[2].AlignmentPoint);
        }

        [Fact]
        public void Ftline2profileDrawsTheLineIntoAProfileView()
        {
            // the profile view of A1 on G (5 at station 0 to 15 at 100) by DRAWPROFILE: from station 0, base elevation 5, scale 10
            Run(Lines(Ground(x => 5 + x / 10.0), StraightAlignment, new[] { "DRAWPROFILE", "@comboBox1=A1", "@OK", "@comboBox1=G", "@OK", "0,200",
                "3DPOLY", "10,2,10", "30,-3,12", "" }));
            Run("FTLINE2PROFILE", "20,-0.5", "60,200");
            var profile = ExactEntities<Polyline>().Single(p => p.GetXDataForApplication("ELRILOR_Featureline") != null);
            Assert.Equal(new object[] { "ELRILOR_Featureline", "Profile", ExactEntities<Polyline3d>().Single().Handle.ToString() }, XDataValues(profile, "ELRILOR_Featureline"));
            Assert.Equal(new[] { P(10, 250), P(30, 270) }, Enumerable.Range(0, profile.NumberOfVertices).Select(profile.GetPoint3dAt));
        }

        [Fact]
        public void FtlineticksDrawsAlternatingTicksTowardsTheSecondLineInAGroup()
        {
            Run("3DPOLY", "0,0,10", "20,0,10", "", "3DPOLY", "0,-5,8", "20,-5,8", "", "FTLINETICKS", "10,0", "No", "10,-5");
            var ticks = GroupsWithMembers("CS__SlopeTicks").Single().members.Cast<Line>().ToArray();
            Assert.Equal(10, ticks.Length);
            // the centre tick and every even one reach half way down the slope, the others to the toe
            Assert.Equal(new[] { P(10, 0, 10), P(10, -2.5, 9) }, new[] { ticks[0].StartPoint, ticks[0].EndPoint });
            Assert.Equal(new[] { 2.5, 5, 5, 5, 2.5, 2.5, 5, 5, 2.5, 2.5 }, ticks.Select(t => Math.Round(-t.EndPoint.Y, 6)));
        }

        [Fact]
        public void CodeftlinePlacesNumberedCodeBlocksOnTheVerticesAndGoesOnFromTheLastNumber()
        {
            Support("CODEPTS1");
            var output = Run("(__ELRILORLicenseON)", "3DPOLY", "0,0,10", "20,0,12", "40,0,11", "",
                "CODEFTLINE", "10,0", "2", "EP", "", "CODEFTLINE", "10,0", "2", "EP", "");
            Assert.Contains("Starting code number <4>:", output);
            var blocks = ExactEntities<BlockReference>();
            Assert.Equal(6, blocks.Length);
            Assert.Equal(P(20, 0, 12), blocks[4].Position);
            Assert.Equal(new Scale3d(2), blocks[4].ScaleFactors);
            Assert.Equal(new object[] { "DUCKCODES", "codepts1", ExactEntities<Polyline3d>()[0].Handle.ToString() }, XDataValues(blocks[4], "DUCKCODES"));
            Assert.Equal(new[] { "NAME=EP", "NUM=5" }, InTransaction((tr, db) => blocks[4].AttributeCollection.Cast<ObjectId>()
                .Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForRead)).Select(a => a.Tag + "=" + a.TextString).ToArray()));
        }

        [Fact]
        public void CoordsftlineWritesStationOffsetElevationOfTheVertices()
        {
            Run(Lines(StraightAlignment, new[] { "3DPOLY", "10,2,10", "30,-3,12", "",
                "COORDSFTLINE", "20,-0.5", "@OK", "@radioButtonStation=true", "@comboBoxDelimiter=;", "@OK", "coords.csv" }));
            Assert.Equal(new[] { "Station\tOffset\tElevation", "10.000;-2.000;10.000", "30.000;3.000;12.000" }, File.ReadAllLines("coords.csv"));
        }

        [Fact]
        public void StatofsftlineLabelsEachVertexWithStationAndOffset()
        {
            var output = Run(Lines(StraightAlignment, new[] { "3DPOLY", "10,2,10", "30,-3,12", "",
                "STATOFSFTLINE", "@OK", "20,-0.5", "Settings", "1.5", "2", "" }));
            Assert.Contains("Station: 30   Offset: 3", output);
            var labels = ExactEntities<MLeader>();
            Assert.Equal(new[] { "0+010.00/-2.00", "0+030.00/3.00" }, labels.Select(l => l.MText.Contents));
            Assert.All(labels, l => Assert.Equal(1.5, l.MText.TextHeight));
            Assert.Equal(new object[] { "CECS_StationOffset", "A1" }, XDataValues(labels[0], "CECS_StationOffset"));
            // Escape at the label prompt or Cancel in the alignment dialog labels nothing
            output = Run("STATOFSFTLINE", "@OK", "20,-0.5", "*Cancel*", "STATOFSFTLINE", "@Cancel");
            Assert.DoesNotContain("Unhandled", output);
            Assert.Equal(2, ExactEntities<MLeader>().Length);
        }

        [Fact]
        public void PointMonitorShowsElevationAndGradeUpToTheNextVertex()
        {
            var output = Run("(__ELRILORLicenseON)", "3DPOLY", "0,0,10", "10,0,11", "30,0,11", "",
                "FTLINETWIST", "15,0", "Yes", "5,0", "20,0", "*Cancel*");
            // the cursor takes the height of the vertex nearest in plan (10) before it is brought onto the line
            Assert.Contains("Starting point: 5,0\n[tooltip] Elevation=10.495 i=10.000%", output);
            // the grade is of the segment under the cursor, the flat one from 10 to 30
            Assert.Contains("Ending point: 20,0\n[tooltip] Elevation=11.000 i=0.000%", output);
        }

        // ---------------- slopes ----------------
        static readonly string[] FillLine = { "3DPOLY", "10,0,10", "30,0,10", "50,0,10", "" };

        [Fact]
        public void Slopes2surfaceBuildsSlopesFromTheTablesAndSavesThemAsASurface()
        {
            File.WriteAllLines("fill.txt", new[] { "10", "-1.5" });
            File.WriteAllLines("cut.txt", new[] { "10", "2" });
            Run(Lines(Ground(x => 5), FillLine, new[]
            {
                "SLOPES2SURFACE", "30,0", "No", "@OK", "Right", "0", "@textBoxFill=" + Path.GetFullPath("fill.txt"),
                "@textBoxCut=" + Path.GetFullPath("cut.txt"), "@checkBox4=true", "@OK",
            }));
            var line = ExactEntities<Polyline3d>()[0].Handle.ToString();
            var slopes = GroupsWithMembers("CS__SlopeSurface;Surface=G;Side=Right").Single();
            Assert.Equal(4, slopes.members.Length);
            Assert.Equal(new object[] { line, P(0, 2, 1), "F:10.000:-1.500", "C:10.000:2.000", "G" }, XDataValues(slopes.group, "ELRILOR_FeaturelineSurface").Skip(1));
            // the toe line is tagged once its regapp is registered; the slope is 1:1.5 down 5
            var toe = Lines3d("ELRILOR_FeatureLine", line).Single(p => (string)XDataValues(p, "ELRILOR_FeatureLine")[2] == "SlopeToeLine");
            Assert.Equal(slopes.group.Handle.ToString(), XDataValues(toe, "ELRILOR_FeatureLine")[3]);
            Near(new[] { P(10, -7.5, 5), P(30, -7.5, 5), P(50, -7.5, 5) }, Vertices(toe));
            Assert.Equal(12, Record("ELRILOR_Surfaces", "SlopeToGR").Length);
            Assert.Equal(slopes.group.Handle.ToString(), XDataValues(GroupsWithMembers("CS__SlopeTicks").Single().group, "ELRILOR_SlopeTickLines")[1]);
            // a line at elevation 0, its range picked from end to start: cut 1:2 up to the ground 10 to the left
            Run("3DPOLY", "10,-30,0", "30,-30,0", "50,-30,0", "", "SLOPES2SURFACE", "30,-30", "Yes", "50,-30", "10,-30", "@OK", "Left", "0",
                "@textBoxFill=" + Path.GetFullPath("fill.txt"), "@textBoxCut=" + Path.GetFullPath("cut.txt"), "@checkBox4=true", "@OK");
            var line0 = ExactEntities<Polyline3d>().Single(p => p.StartPoint == P(10, -30, 0)).Handle.ToString();
            var toe0 = Lines3d("ELRILOR_FeatureLine", line0).Single(p => (string)XDataValues(p, "ELRILOR_FeatureLine")[2] == "SlopeToeLine");
            Near(new[] { P(10, -20, 5), P(30, -20, 5), P(50, -20, 5) }, Vertices(toe0));
        }

        [Fact]
        public void Coneslopes2surfaceFansFacesFromTheApexDownToTheSurface()
        {
            Run(Lines(Ground(x => 5), new[] { "CONESLOPES2SURFACE", "@OK", "50,0,10", "60,0,8", "50,10,8", "3dFaces" }));
            // grade 0.2 down from the apex meets the ground 25 away, every 15° from 0° to 90°
            Assert.Equal(6, ExactEntities<Face>().Length);
            Near(Enumerable.Range(0, 7).Select(i => P(50 + 25 * Math.Cos(i * Math.PI / 12), 25 * Math.Sin(i * Math.PI / 12), 5)),
                Vertices(Lines3d("ELRILOR_FeatureLine", "SlopeLine").Single()));
            var cone = Lines3d("ELRILOR_FeatureLine", "SlopeLine").Single();
            Assert.Equal(cone.Handle.ToString(), XDataValues(cone, "ELRILOR_FeatureLine")[2]);
            // a sweep under 15 degrees (12.7) still gives one face between its two rays
            Run("CONESLOPES2SURFACE", "@OK", "50,0,10", "60,0,8", "90,9,1.8", "3dFaces");
            Assert.Equal(7, ExactEntities<Face>().Length);
            Near(new[] { P(75, 0, 5), P(50 + 25 * 40 / 41.0, 25 * 9 / 41.0, 5) }, Vertices(Lines3d("ELRILOR_FeatureLine", "SlopeLine").Last()));
        }

        [Fact]
        public void Twistslopes2surfaceTwistsTheSlopeBetweenTheStartAndEndGrades()
        {
            Run(Lines(Ground(x => 5), FillLine, new[]
            {
                "TWISTSLOPES2SURFACE", "30,0", "No", "@OK", "10,0,10", "10,-5,6", "50,0,10", "50,-5,7", "@checkBox4=true", "@OK",
            }));
            // 1:0.8 down at the start, 1:0.6 at the end, 1:0.7 half way
            Near(new[] { P(10, -6.25, 5), P(30, -5 / 0.7, 5), P(50, -5 / 0.6, 5) }, Vertices(Lines3d("ELRILOR_FeatureLine", "SlopeLine").Single()));
            var faces = GroupsWithMembers("CS__FeaturelineModel").Single().members;
            Assert.Equal(4, faces.Length);
            Assert.Equal(faces.Select(f => f.Handle), GroupsWithMembers("CS__Surface;Name=SlopeToGRtw").Single().members.Select(f => f.Handle));
            Assert.Equal(12, Record("ELRILOR_Surfaces", "SlopeToGRtw").Length);
            Assert.NotEmpty(GroupsWithMembers("CS__SlopeTicks").Single().members);
            // a range inside one segment holds no two vertices: the command says so and stops
            var output = Run("TWISTSLOPES2SURFACE", "(handent \"" + ExactEntities<Polyline3d>()[0].Handle + "\")", "Yes", "12,0", "18,0", "@OK", "10,0,10", "10,-5,6", "50,0,10", "50,-5,7", "@OK");
            Assert.Contains("At least two featureline points are needed in the chosen range.", output);
        }

        // ---------------- rail ----------------
        /// <summary>After ImportA1: the cant design of A1 at 60 km/h, stored as A1 (142 mm on the arc of radius 300).</summary>
        static readonly string[] CantDesign = { "CANTDESIGN", "@OK", "@numericUpDownSpeed=60", "@buttonCalculate", "@OK", "@textBox1=A1", "@OK" };

        [Fact]
        public void CantdesignStoresTheCantOfEachElement()
        {
            Run(Lines(ImportA1(), CantDesign));
            Assert.Equal(new[] { P(0, 0), P(100, 0), P(100, 142), P(160, 142) }, Record("CECS_RailwayCantDesign", "A1").Select(t => (Point3d)t.Value));
        }

        /// <summary>A section view frame 1000,1000-1030,1020 at station 120, as the absent cross-section module draws it:
        /// axis 15 from the left, track level 12.6 over the base level 10, scale 1.</summary>
        static ObjectId SectionView() => InTransaction((tr, db) =>
        {
            RalveTro.PlanCommand.AddRegAppTableRecord("CECS_SectionView");
            var frame = new Polyline();
            foreach (var p in new[] { new Point2d(1000, 1000), new Point2d(1030, 1000), new Point2d(1030, 1020), new Point2d(1000, 1020) })
                frame.AddVertexAt(frame.NumberOfVertices, p, 0, 0, 0);
            frame.Closed = true;
            var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
            var id = ms.AppendEntity(frame);
            tr.AddNewlyCreatedDBObject(frame, true);
            frame.XData = new ResultBuffer(new[] { new TypedValue(1001, "CECS_SectionView"), new TypedValue(1000, "A1") }
                .Concat(new[] { 120, 12.6, 12.6, 15, 15, 10, 1 }.Select(v => new TypedValue(1040, v))).ToArray());
            return id;
        });

        [Fact]
        public void XsecpermwayAndXsecballastPutTheCantedTrackAndBallastIntoTheSection()
        {
            Support("Rail60");
            Run(Lines(ImportA1(), CantDesign));
            var section = SectionView();
            Run("xsecPERMWAY", "@OK", Path.GetFullPath("Rail60.dwg"), "W 999,999 1031,1021", "", "xsecBALLAST", "W 999,999 1031,1021", "", "0.5");
            var track = ExactEntities<BlockReference>().Single();
            Assert.Equal(section.Handle.ToString(), XDataValues(track, "CECS_PermanentWay")[1]);
            // 142 mm over the gauge 1.435; the insertion point is lifted by half of it
            Near(P(1015, 1002.6 + 0.071), track.Position);
            Assert.Equal(Math.Atan(0.142 / 1.435), track.Rotation, 9);
            Assert.Equal(new[] { "GAUGE", "H", "SLEEPER" }, InTransaction((tr, db) => track.AttributeCollection.Cast<ObjectId>()
                .Select(id => ((AttributeReference)tr.GetObject(id, OpenMode.ForRead)).Tag).ToArray()));
            // the ballast runs 0.5 on from both sleeper ends (2.6 long, 0.1802 below the rails), turned with the track
            var ballast = ExactEntities<Line>().Where(l => l.StartPoint.X > 999).ToArray();
            Assert.Equal(2, ballast.Length);
            Near(track.Position.Add(new Vector3d(-1.3, -0.1802, 0).RotateBy(track.Rotation, Vector3d.ZAxis)), ballast[0].StartPoint);
            Near(track.Position.Add(new Vector3d(1.8, -0.1802, 0).RotateBy(track.Rotation, Vector3d.ZAxis)), ballast[1].EndPoint);
        }

        [Fact]
        public void RailmodelSweepsTheRailSectionWithCantAlongTheAlignment()
        {
            Run(Lines(ImportA1(), CantDesign, new[]
            {
                "LINE", "498,500", "502,500", "", "railMODEL", "@numericUpDownStep=25", "@OK", "1.435", "0", "160",
                "W 495,499 505,501", "", "500,500", "499.2825,500", "500.7175,500", "", "@OK",
            }));
            var rails = ExactEntities<Polyline3d>().Select(Vertices).ToArray();
            Assert.Equal(2, rails.Length);
            // stations 0, 25, .., 150 and the end 160
            Assert.Equal(8, rails[0].Length);
            Near(P(0, 0.7175, 10), rails[0][0]);
            Near(P(0, -0.7175, 10), rails[1][0]);
            // on the arc the right rail is raised by the cant, the left one stays at the profile (12.5 at 125)
            Assert.Equal(12.5, rails[0][5].Z, 9);
            Assert.Equal(12.5 + 1.435 * Math.Sin(Math.Atan(0.142 / 1.435)), rails[1][5].Z, 9);
            Assert.Equal(2 * 7, ExactEntities<Face>().Length);
        }
    }
}
