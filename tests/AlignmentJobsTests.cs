using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace ELRILOR.Tests
{
    /// <summary>Alignments as design data (RalveTro): define, stations, offsets, labels, superelevation.</summary>
    public class AlignmentJobsTests : HostTest
    {
        public AlignmentJobsTests(HostFixture fixture) : base(fixture)
        {
            // the block drawings the jobs load from the drawing's folder (DWGPREFIX, the current directory)
            Support("CODEPTS1", "CODEPTS2", "h-stac", "s-stac", "km-stac", "eleptcode", "CLElementUL", "CLElementUR", "CLElementLL", "CLElementLR", "vpihcl", "InL1", "InL2", "LayoutLabel");
        }

        // ---------------- shared script helpers ----------------
        static double D(TypedValue tv) => Convert.ToDouble(tv.Value);

        /// <summary>Script lines that draw line (0,0)-(300,0) and line (300,0)-(500,200), join them by SCS with
        /// R 200 and A1 = A2 = 100 (the tangents trimmed) and define the five elements as alignment name from 0:
        /// TS 191.955, SC 241.955, CS 349.034, ST 399.034, end 573.832; the PI of the tangents is (300,0).</summary>
        static string[] DrawAndDefineWithSpirals(string name) => new[]
        {
            "(__ELRILORLicenseON)",
            "LINE", "0,0", "300,0", "", "LINE", "300,0", "500,200", "",
            "SCS", "150,0", "400,100", "200", "100", "100", "",
            "DEFINEALIGNMENT", "1,0", "0", "ALL", "", "@textBox1=" + name, "@OK",
        };

        /// <summary>Script lines that import A1 of DrawAndDefine from LandXML with its profile alignment A1.VCL (PVIs at 0,
        /// 150 with a 40 m curve, 350: grades +4 % and -2 %) and the surface profiles A1.CL (level at 100) and A1.EDGE
        /// (3.5 m out: -2.5 % to station 100, -7 % from 150).</summary>
        static string[] ImportWithProfiles() => LandXmlImport("a1.xml", A1LandXml(@"<ProfAlign name=""VCL""><PVI>0 100</PVI><ParaCurve length=""40"">150 106</ParaCurve><PVI>350 102</PVI></ProfAlign>
      <ProfSurf name=""CL""><PntList2D>0 100 350 100</PntList2D></ProfSurf>
      <ProfSurf name=""EDGE""><PntList2D>0 99.9125 100 99.9125 150 99.755 350 99.755</PntList2D></ProfSurf>"));

        // picks on the elements of DrawAndDefineWithSpirals: a vertex of the first spiral, the middle of the
        // arc, a vertex of the second spiral
        const string Spiral1 = "214.0784,0.1805", ArcMiddle = "293.4784,15.7446", Spiral2 = "360.6281,60.8834";

        /// <summary>Text of every attribute of the block references of model space, in drawing order.</summary>
        static string[] AttributeTexts(string blockName = null) => InTransaction((tr, db) =>
            Entities<BlockReference>().Where(b => blockName == null || b.Name == blockName)
                .SelectMany(b => b.AttributeCollection.Cast<ObjectId>())
                .Select(id => ((AttributeReference)tr.GetObject(id, OpenMode.ForRead)).TextString).ToArray());

        // ---------------- define, restation, tangency, dynamic alignment ----------------
        [Fact]
        public void DefineAlignmentStoresRecordGroupAndLandXml()
        {
            var output = Run(DrawAndDefine("A1", "1000"));
            Assert.Contains("Length = 357.0796", output);
            Assert.Contains("Tangency test: PASS!", output);
            var rec = Record("ELRILOR_Alignments", "A1");
            // name, start, then handle/from/to/direction per element
            Assert.Equal(14, rec.Length);
            Assert.Equal(1000, D(rec[1]));
            Assert.Equal(new[] { 1000, 1100, 1100, 1257.0796, 1257.0796, 1357.0796 },
                new[] { rec[3], rec[4], rec[7], rec[8], rec[11], rec[12] }.Select(t => Math.Round(D(t), 4)));
            var g = Groups("CS__Alignment;Name=A1").Single();
            Assert.Equal(3, g.GetAllEntityIds().Length);
            Assert.Equal("A1", g.GetXDataForApplication("CS_Alignment").AsArray()[2].Value);
            var xml = File.ReadAllText("Alignment_A1.xml");
            Assert.Contains("<Curve length=\"157.07963267949\" radius=\"100\" rot=\"ccw\">", xml);
            Assert.Contains("staStart=\"1000\"", xml);
        }

        [Fact]
        public void DefineAlignmentFallsBackToThePickedElementAndSkipsAPlainPolylineSeed()
        {
            // the selection cancelled: the picked line alone; a seed polyline without spiral data, or the name dialog
            // cancelled: nothing stored
            var output = Run("(__ELRILORLicenseON)", "LINE", "0,0", "100,0", "", "PLINE", "0,10", "50,10", "",
                "DEFINEALIGNMENT", "1,0", "20", "*Cancel*", "@textBox1=L", "@OK", "DEFINEALIGNMENT", "1,10", "0", "ALL", "",
                "DEFINEALIGNMENT", "1,0", "0", "ALL", "", "@Cancel");
            Assert.Contains("Length = 100", output);
            Assert.Equal(new[] { 20.0, 20, 120 }, new[] { 1, 3, 4 }.Select(k => D(Record("ELRILOR_Alignments", "L")[k])));
            Assert.Equal(6, Record("ELRILOR_Alignments", "L").Length);
            Assert.Single(Groups("CS__Alignment"));
            Assert.Equal(2, output.Split(new[] { "Design data explorer (DictManager) closed" }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void RedefineStationShiftsEveryElementByTheDelta()
        {
            var output = RunAfter(DrawAndDefine("A1"), "REDEFINESTATION", "@OK", "50,0", "1000", "@OK");
            Assert.Contains("Existing station: 0+050.00000", output);
            var rec = Record("ELRILOR_Alignments", "A1");
            Assert.Equal(new[] { 950, 950, 1050, 1050, 1207.0796, 1207.0796, 1307.0796 },
                new[] { rec[1], rec[3], rec[4], rec[7], rec[8], rec[11], rec[12] }.Select(t => Math.Round(D(t), 4)));
        }

        [Fact]
        public void TestTangencyReportsTheKink()
        {
            // a line, then an arc whose centre (150,0) lies on the line: the joint at (100,0) kinks
            var output = Run("(__ELRILORLicenseON)", "LINE", "0,0", "100,0", "", "ARC", "100,0", "150,50", "200,0",
                "DEFINEALIGNMENT", "1,0", "0", "ALL", "", "@textBox1=K", "@OK", "TESTTANGENCY", "@OK");
            Assert.Contains("Tangency test: FAIL!!!", output);
            Assert.Contains("Found 1 discrepancies!", output);
            Assert.Contains("1: 100,", output);
            Assert.Contains("Tangency test SUCCEDED!", RunAfter(DrawAndDefine("A1"), "TESTTANGENCY", "@comboBox1=A1", "@OK"));
        }

        [Fact]
        public void ScsEndsWhenItsRadiusPromptIsCancelled()
        {
            var output = Run("(__ELRILORLicenseON)", "LINE", "0,0", "300,0", "", "LINE", "300,0", "500,200", "", "SCS", "150,0", "400,100", "*Cancel*");
            Assert.DoesNotContain("Clothoid parameter A1", output);
            Assert.Empty(ExactEntities<Polyline>());
            Assert.Equal(300, ExactEntities<Line>()[0].Length, 6);
        }

        [Fact]
        public void DynamicAlignmentIsRecalculatedWhenItsTangentPolygonIsEdited()
        {
            // with an edge, a -5 edge line in two pieces, station text marks and point labels
            RunAfter(DrawAndDefine("A1"), "HCLOFFSET", "@OK", "@OK", "3.5", "", "LINE", "0,-5", "40,-5", "", "LINE", "60,-5", "100,-5", "",
                "DEFEDGELINE", "20,-5", "", "-5", "@OK", "DEFEDGELINE", "80,-5", "", "-5", "@OK", "STATIONHCL", "@OK", "100", "50",
                "LBLALIPTS", "@OK", "Label", "Yes", "TS", "ST", "SC", "CS", "MC", "DYNAMICALIGNMENT", "@OK");
            var pol = Entities<Polyline>().Single(p => p.GetXDataForApplication("CECS_DynamicHcl") != null);
            Assert.Equal(new[] { new Point2d(0, 0), new Point2d(200, 0), new Point2d(200, 200) },
                Enumerable.Range(0, 3).Select(pol.GetPoint2dAt));
            Assert.Equal(new Point3d(0, 100, 0), pol.GetXDataForApplication("CECS_DynamicHcl").AsArray()[2].Value);
            // Escape at ludaclo's drag prompt leaves the polygon where it was
            Run("ludaclo", "200,50", "*Cancel*");
            Assert.Equal(new[] { new Point2d(0, 0), new Point2d(200, 0), new Point2d(200, 200) },
                Enumerable.Range(0, 3).Select(Entities<Polyline>().Single(p => p.GetXDataForApplication("CECS_DynamicHcl") != null).GetPoint2dAt));
            // ludaclo moves the polygon's start to (10,0) and turns it by 0.05 there; at the command's end the alignment is rebuilt
            var output = Run("ludaclo", "200,50", "A", "@OK", "10,0");
            Assert.Contains("Alignment geometry modified...", output);
            var move = Matrix3d.Rotation(0.05, Vector3d.ZAxis, new Point3d(10, 0, 0)) * Matrix3d.Displacement(new Vector3d(10, 0, 0));
            var arcs = Entities<Arc>();
            var arc = arcs.Single(a => Math.Abs(a.Radius - 100) < 1e-9);
            Near(new Point3d(100, 100, 0).TransformBy(move), arc.Center);
            var rec = Record("ELRILOR_Alignments", "A1");
            Assert.Equal(14, rec.Length);
            Assert.Equal(arc.Handle.ToString(), rec[6].Value.ToString());
            // every edge is rebuilt on the new arc, the -5 edge line of two pieces as two
            Assert.Equal(new[] { 95, 95, 100, 103.5 }, arcs.Select(a => Math.Round(a.Radius, 9)).OrderBy(r => r));
            Assert.All(arcs, a => Near(arc.Center, a.Center));
            // the station marks come back as texts 2.5 high, the first tick across the new start
            var texts = Entities<DBText>();
            Assert.Equal(new[] { "KM 0", "50", "0+100.00", "150", "0+200.00", "250", "0+300.00", "350", "0+100.00", "0+257.08", "0+357.08" },
                texts.Select(t => t.TextString));
            Assert.All(texts, t => Assert.Equal(2.5, t.Height));
            var tick = Entities<Line>().First(l => Math.Abs(l.Length - 5) < 1e-9);
            Near(new Point3d(10, 0, 0), tick.StartPoint + (tick.EndPoint - tick.StartPoint) * 0.5);
            // the point labels come back as point labels: the arc's start, end and middle on the new arc
            Assert.Equal(new[] { "SC", "CS", "MC" }, AttributeTexts("eleptcode"));
            Near(new Point3d(100, 0, 0).TransformBy(move), Entities<BlockReference>()[0].Position);
            // a first vertex without a curve (two lines at a kink): the lines are rebuilt from the moved polygon
            AcadHost.Host.NewDrawing();
            Run("(__ELRILORLicenseON)", "LINE", "0,0", "100,0", "", "LINE", "100,0", "200,100", "", "DEFINEALIGNMENT", "1,0", "0", "ALL", "",
                "@textBox1=K", "@OK", "DYNAMICALIGNMENT", "@OK", "ludaclo", "L", "A", "@OK", "10,0");
            Assert.Equal(new Point3d(10, 0, 0), Entities<Line>().First().StartPoint);
            Assert.Equal(2, Entities<Line>().Length);
            // station blocks come back with the attribute of their own block: 0+100.00 an s-stac after the KM 0 mark
            AcadHost.Host.NewDrawing();
            RunAfter(DrawAndDefine("A1"), "STATIONS", "@OK", "@buttonAlignment", "@button4", "Label", "@closeToolStripMenuItem1",
                "DYNAMICALIGNMENT", "@OK", "ludaclo", "L", "A", "@OK", "10,0");
            var mark = Entities<BlockReference>()[1];
            Near(new Point3d(1.5, -0.5, 0).TransformBy(mark.BlockTransform),
                InTransaction((tr, db) => ((AttributeReference)tr.GetObject(mark.AttributeCollection.Cast<ObjectId>().Single(), OpenMode.ForRead)).Position));
        }

        // ---------------- offsets and edge lines ----------------
        [Fact]
        public void HclOffsetWidensTheInnerArcOnly()
        {
            // widening 2 lanes x 15 = 30, over R 100 the taper rounds to 0.3
            RunAfter(DrawAndDefine("A1"), "HCLOFFSET", "@OK", "@numericUpDownLane1=2", "@numericUpDownVehicle1=15", "@OK", "3.5", "-3.5", "");
            var right = Groups("CS__AlignmentOffset=A1;Offset=3.5;WidFactor=30").Single();
            var left = Groups("CS__AlignmentOffset=A1;Offset=-3.5;WidFactor=30").Single();
            Assert.Equal(new object[] { "HCL_OFFSET", "A1", -3.5, 30.0 }, left.GetXDataForApplication("CS_PaveEdge").AsArray().Skip(1).Select(t => t.Value));
            var arcs = Entities<Arc>().ToDictionary(a => a.ObjectId);
            Assert.Equal(103.5, arcs[right.GetAllEntityIds()[1]].Radius, 9);
            Assert.Equal(96.2, arcs[left.GetAllEntityIds()[1]].Radius, 9);
            var lines = Entities<Line>().ToDictionary(l => l.ObjectId);
            Assert.Equal(new Point3d(203.5, 200, 0), lines[right.GetAllEntityIds()[2]].EndPoint);
            Assert.Equal(3.5, lines[left.GetAllEntityIds()[0]].StartPoint.Y, 9);
        }

        [Fact]
        public void DefEdgeLineGroupsTheSelectionAndNumbersARepeatedDescription()
        {
            RunAfter(DrawAndDefine("A1"), "LINE", "0,-5", "100,-5", "",
                "DEFEDGELINE", "50,-5", "", "-5", "@OK", "DEFEDGELINE", "50,-5", "", "-5", "@OK");
            var g = Groups("CS__AlignmentOffset=A1;Offset=-5.00;WidFactor=0").OrderBy(x => x.Description).ToArray();
            Assert.Equal(new[] { "CS__AlignmentOffset=A1;Offset=-5.00;WidFactor=0", "CS__AlignmentOffset=A1;Offset=-5.00;WidFactor=0_1" },
                g.Select(x => x.Description));
            Assert.Equal("A1", g[0].GetXDataForApplication("CS_PaveEdge").AsArray()[2].Value);
            Assert.Equal(g[0].GetAllEntityIds(), g[1].GetAllEntityIds());
        }

        [Fact]
        public void EdgeLineOffsetDrawsTheOuterLineBetweenPickedAndTypedStations()
        {
            var output = RunAfter(DrawAndDefine("A1"), "HCLOFFSET", "@OK", "@OK", "3.5", "",
                "EDGELINEOFFSET", "@OK", "50,-3.5", "20,0", "Station", "80", "2");
            Assert.Contains("0+020.00", output);
            var g = Groups("CS__EdgeOffset=A1;Edge=CS__AlignmentOffset=A1;Offset=3.5;WidFactor=0").Single();
            var line = Entities<Line>().Single(l => l.ObjectId == g.GetAllEntityIds().Single());
            Assert.Equal(20, line.StartPoint.X, 9);
            Assert.Equal(80, line.EndPoint.X, 9);
            Assert.Equal(-5.5, line.StartPoint.Y, 9);
            Assert.Equal(-5.5, line.EndPoint.Y, 9);
        }

        [Fact]
        public void ClothoidOffsetMeetsThePickedOffsetArc()
        {
            // the arc offset by 3.5; the spiral offset by 3 widens to meet it
            RunAfter(DrawAndDefineWithSpirals("S1"), "HCLOFFSET", "@OK", "@OK", "3.5", "",
                "CLOOFFSET", Spiral1, "3", "Pick", "242.313,-1.3917");
            var offsetArc = Entities<Arc>().Single(a => Math.Abs(a.Radius - 203.5) < 1e-9);
            var offsetSpiral = Entities<Polyline>().Last();
            Assert.Equal(3, offsetSpiral.StartPoint.DistanceTo(new Point3d(191.9547, 0, 0)), 3);
            // the offset turns each vertex by the tangent angle at its length along the 18 chords, not along the curve: ~3e-6 off
            Assert.Equal(0, offsetSpiral.EndPoint.DistanceTo(offsetArc.StartPoint), 4);
        }

        [Fact]
        public void EdgeLineCodesNumberTheBreakPointsOnFromTheLastCode()
        {
            var output = RunAfter(DrawAndDefine("A1"), "HCLOFFSET", "@OK", "@OK", "3.5", "", "LINE", "0,-20", "100,-20", "",
                "EDGELINECODES", "50,-20", "EDGELINECODES", "50,-3.5", "1", "E", "EDGELINECODES", "50,-3.5", "1", "E");
            Assert.Contains("No edgeline group found for selected entity! Exiting", output);
            // the right edge (positive offsets) gets CODEPTS1 at its four break points, NAME then NUM
            Assert.Equal(new[] { "E", "1", "E", "2", "E", "3", "E", "4", "E", "5", "E", "6", "E", "7", "E", "8" }, AttributeTexts("CODEPTS1"));
            var marks = Entities<BlockReference>().Take(4).Select(b => b.Position).ToArray();
            Assert.Equal(new Point3d(203.5, 100, 0), marks[2]);
            Assert.NotNull(Entities<BlockReference>()[0].GetXDataForApplication("DUCKCODES"));
        }

        [Fact]
        public void RedefineStationShiftsTheTickedStationSet()
        {
            RunAfter(DrawAndDefine("A1"), "STATIONS", "@OK", "@buttonStep", "100", "@buttonSave", "@textBox1=SET1", "@OK", "@closeToolStripMenuItem1",
                "REDEFINESTATION", "@OK", "50,0", "1000", "@checkedListBox1=SET1 (CECS_StationsSet)", "@OK");
            var set = Record("CECS_StationsSet", "SET1");
            Assert.Equal("A1", set[0].Value);
            Assert.Equal(new double[] { 1050, 1150, 1250 }, set.Skip(1).Select(D));
        }

        // ---------------- stations ----------------
        [Fact]
        public void StationHclMarksTheStepsAndElementEnds()
        {
            RunAfter(DrawAndDefine("A1"), "STATIONHCL", "@OK", "100", "50");
            var texts = Entities<DBText>().Select(t => t.TextString).ToArray();
            Assert.Equal(new[] { "KM 0", "50", "0+100.00", "150", "0+200.00", "250", "0+300.00", "350", "0+100.00", "0+257.08", "0+357.08" }, texts);
            var ticks = Entities<Line>().Skip(2).ToArray();
            Assert.Equal(11, ticks.Length);
            var g = Groups("CS__AlignmentStations;Major=100;Minor=50").Single();
            Assert.Equal(22, g.GetAllEntityIds().Length);
            Assert.Equal("A1", g.GetXDataForApplication("CS_Stations").AsArray()[1].Value);
            // the tick at 150 is square to the arc: along the radius through (100,100)
            var centre = new Point3d(100, 100, 0);
            Assert.Equal(new[] { 97.5, 102.5 }, new[] { ticks[3].StartPoint, ticks[3].EndPoint }.Select(p => Math.Round(centre.DistanceTo(p), 9)).OrderBy(d => d));
        }

        [Fact]
        public void StationsFormCollectsKeyPointsAndStepsSavesAndAppliesThem()
        {
            var output = RunAfter(ImportWithProfiles(), "LAYOUTLABEL", "@OK", "50,-2", "Culvert", "",
                "STATIONS", "@OK", "@buttonAlignment", "@buttonProfile", "@OK", "@button5", "ALL", "", "@?listViewStations", "@buttonStep", "50",
                "@removeDuplicatesToolStripMenuItem", "@sortByStationsToolStripMenuItem", "@button1", "30",
                "@buttonSave", "@textBox1=SET1", "@OK", "@button4", "Label", "@closeToolStripMenuItem1");
            // the alignment's element ends, the profile's VPIs and vertical curve ends (150 -/+ 20), the layout label
            Assert.Contains("[listViewStations] 0+000.00 | 0+000.00 | 0+050.00 | 0+100.00 | 0+130.00 | 0+150.00 | 0+170.00 | 0+257.08 | 0+350.00 | 0+357.08", output);
            Assert.Contains("Removed 5 entries!", output);
            // a station closer than 30 to a kept multiple of 5 takes its place
            Assert.Contains("Removed stations at: 0+130.00; 0+150.00; 0+250.00; 0+350.00;", output);
            Assert.Equal(new[] { 0, 50, 100, 170, 200, 257.08, 300, 357.08 }, Record("CECS_StationsSet", "SET1").Skip(1).Select(D));
            // applied as station blocks; 357.08 (rounded up) takes the end
            Assert.Equal(new[] { "Culvert", "0+050.00", "KM 0", "0+050.00", "0+100.00", "0+170.00", "0+200.00", "0+257.08", "0+300.00", "0+357.08" }, AttributeTexts());
            Near(new Point3d(200, 200, 0), Entities<BlockReference>().Last().Position);
            Assert.Equal("CS__AlignmentStations;Major=0;Minor=0", Groups("CS__AlignmentStations").Single().Description);
            // Settings "on Alignment": a label picked 5 left of the alignment sits on it, its leader 5 long
            AcadHost.Host.NewDrawing();
            RunAfter(StraightAlignment, "LAYOUTLABEL", "@OK", "Settings", "A", "2", "2", "50,5", "Culvert", "");
            var br = Entities<BlockReference>().Single();
            Assert.Equal(new Point3d(50, 0, 0), br.Position);
            var pc = br.DynamicBlockReferencePropertyCollection;
            Assert.Equal((short)1, pc[0].Value);
            Assert.Equal(5, (double)pc[1].Value, 6);
        }

        [Fact]
        public void MTextToLayoutLabelsPutsTheTextAboveTheLastLineOnTop()
        {
            // a drawing with A1, a leader line from station 50 and, opened with it, two MTexts at the leader's end
            Run(StraightAlignment.Concat(new[] { "LINE", "50,-2", "60,-10", "", "SAVEAS mt.dwg" }).ToArray());
            var ms = InTransaction((tr, db) => SymbolUtilityServices.GetBlockModelSpaceId(db).Handle);
            File.WriteAllText("mt.dwg", File.ReadAllText("mt.dwg").Replace("  Name: *Model_Space\n", "  Name: *Model_Space\n  Entity: 7FFE\n  Entity: 7FFF\n") + $@"
OBJECT 7FFE MText owner={ms}
  Contents: Culvert
  Location: 61,-10,0
OBJECT 7FFF MText owner={ms}
  Contents: Bridge\\P0+050.00
  Location: 61,-12,0
");
            Run("(__ELRILORLicenseON)", "OPEN mt.dwg", "MTEXT2LAYOUTLABELS", "@OK", "", "ALL", "");
            // a single line stays whole; of two lines the first
            Assert.Equal(new[] { "Culvert", "0+050.00", "Bridge", "0+050.00" }, AttributeTexts());
        }

        [Fact]
        public void StationsFormReadsFilesPatternsPicksAndLeadersAndEditsItsList()
        {
            File.WriteAllLines("special.sta", new[] { "120", "35.5" });
            var output = RunAfter(DrawAndDefineWithSpirals("S1"),
                "SUPERELEVATION", "@OK", "@Cancel", "3.5", "3.5", "@OK", "@buttonSave", "@textBox1=P1", "@OK", "@button2",
                "STATIONOFFSET", "@OK", "300,10", "310,30", "",
                "STATIONS", "@OK", "@buttonSTA", "special.sta", "@button2", "@OK", "@buttonInteractiveFree", "100,5", "*Cancel*",
                "@button3", "ALL", "", "@?listViewStations",
                "@listViewStations=0+035.50", "@removeEntryToolStripMenuItem",
                "@listViewStations=0+100.0000", "@editEntryToolStripMenuItem", "150",
                "@sortByStationsToolStripMenuItem", "@buttonSave", "@textBox1=SET1", "@OK", "@closeToolStripMenuItem1",
                "STATIONS", "@OK", "@openToolStripMenuItem", "@OK", "@?listViewStations", "@closeToolStripMenuItem1");
            // the file, the pattern's stations, the picked point and the leader's station, kept sorted by the list
            Assert.Contains("[listViewStations] 0+000.00 | 0+035.50 | 0+100.0000 | 0+120.00 | 0+191.95 | 0+241.95 | 0+299.18 | 0+349.03 | 0+399.03 | 0+573.83", output);
            Assert.Contains("[listViewStations] 0+000.00 | 0+120.00 | 0+150.00 | 0+191.95 | 0+241.95 | 0+299.18 | 0+349.03 | 0+399.03 | 0+573.83", output);
        }

        // ---------------- labels ----------------
        [Fact]
        public void LabelAlignmentPointsMarksKeyPointsAndGroupsTheMarks()
        {
            var output = RunAfter(DrawAndDefineWithSpirals("S1"), "LBLALIPTS", "@OK", "Label", "Yes", "TS", "ST", "SC", "CS", "MC");
            Assert.Contains("Change prefixes? [Yes/No] <No>: Yes", output);
            // the spiral starts at the tangents, the arc's ends and middle
            Assert.Equal(new[] { "TS", "SC", "CS", "MC", "ST" }, AttributeTexts("eleptcode"));
            var marks = Entities<BlockReference>();
            Assert.Equal(new Point3d(376.3996, 76.3996, 0), new Point3d(Math.Round(marks[4].Position.X, 4), Math.Round(marks[4].Position.Y, 4), 0));
            var g = Groups("CS__AlignmentLabels;Name=S1").Single();
            Assert.Equal(marks.Select(m => m.ObjectId), g.GetAllEntityIds());
        }

        [Fact]
        public void LabelCurveWritesRadiusAndSpiralParameterAtBothEnds()
        {
            var output = RunAfter(DrawAndDefineWithSpirals("S1"), "LABELCURVE", "Settings", "2", "1", "R=", "A=", ArcMiddle, Spiral1, "");
            Assert.Contains("Radius prefix:\"R=\"\t A parameter prefix \"A=\"", output);
            // Enter at the next pick ends the command
            Assert.DoesNotContain("Unhandled", output);
            Assert.Equal(new[] { "R=200.0", "R=200.0", "A=100.0", "A=100.0" }, AttributeTexts());
            var labels = Entities<BlockReference>();
            Assert.Equal(new[] { "CLElementUR", "CLElementLR", "CLElementUL", "CLElementLL" }, labels.Select(b => b.Name));
            // block scale is half the text height; the spiral's labels sit at its two ends
            Assert.Equal(1, labels[0].ScaleFactors.X);
            Assert.Equal(191.9547, labels[2].Position.X, 4);
            Assert.Equal(241.8766, labels[3].Position.X, 4);
        }

        [Fact]
        public void LabelCurveDataTabulatesTheCurveAtItsPI()
        {
            RunAfter(DrawAndDefineWithSpirals("S1"), "LABELCURVEDATA", "@OK", Spiral1, ArcMiddle, Spiral2, "");
            var table = Entities<Table>().Single();
            var listing = Listing();
            Assert.Contains("CellValue: 1 t A1=100.00", listing);
            Assert.Contains("CellValue: 1 t R=200.00", listing);
            Assert.Contains("CellValue: 1 t γ=45°0'0\"", listing);
            // both tangents run from the spiral ends to the PI (300,0)
            Assert.Contains("CellValue: 1 t Tg1=108.05", listing);
            Assert.Contains("CellValue: 1 t Tg2=108.05", listing);
            Assert.Equal(0, table.Position.Y, 6);
            // a half circle has parallel tangents: no PI, no table, no crash
            AcadHost.Host.NewDrawing();
            var output = Run("(__ELRILORLicenseON)", "ARC", "-100,0", "0,100", "100,0", "LABELCURVEDATA", "@OK", "0,100", "");
            Assert.Contains("Tangent lines do not intersect!", output);
            Assert.DoesNotContain("Unhandled", output);
            Assert.Empty(Entities<Table>());
        }

        [Fact]
        public void LabelAlignmentFormLabelsEveryCurvedElement()
        {
            RunAfter(DrawAndDefineWithSpirals("S1"), "LBLALI", "@textBoxHeight=2", "@numericUpDownPrecision=1", "@buttonLabel", "@buttonClose");
            Assert.Equal(new[] { "A=100.0", "A=100.0", "R=200.0", "R=200.0", "A=100.0", "A=100.0" }, AttributeTexts());
            Assert.Equal(6, Groups("CS__AlignmentLabels").Single().GetAllEntityIds().Length);
        }

        // ---------------- superelevation ----------------
        [Fact]
        public void SuperelevationFromWidthsSavesThePlanarPatternAndDrawsItsDiagram()
        {
            var output = RunAfter(DrawAndDefineWithSpirals("S1"), "SUPERELEVATION", "@OK", "@Cancel", "3.5", "3.5", "@OK",
                "@buttonSave", "@textBox1=P1", "@OK", "@buttonDraw", "0,-100", "@button2",
                "PLINE", "100,-300", "150,-288", "200,-288", "", "DEFSUPERELEVATIONEDGELINE", "120,-295.2", "300,-250", "Right");
            // -2.5 % on the tangents, -7 % (the maximum for R 200 < Rmin 250) over the arc, the spirals between
            var left = Record("CECS_SuperelevationPattern", "P1").Select(t => (Point3d)t.Value).Where(p => p.Z == -1).ToArray();
            Assert.Equal(new[] { 0, 191.9547, 241.9547, 349.0343, 399.0343, 573.8317 }, left.Select(p => Math.Round(p.X, 4)));
            Assert.Equal(new[] { -2.5, -2.5, -7, -7, -2.5, -2.5 }, left.Select(p => p.Y));
            // the diagram's 0 % base line carries the alignment, its stations and scale; the edge line picked on it
            var baseLine = Entities<Line>().Single(l => l.GetXDataForApplication("ELRILOR_SuperelevationDiagram") != null);
            Assert.Equal(new Point3d(0, -250, 0), baseLine.StartPoint);
            var edge = Entities<Polyline>().Last();
            Assert.Equal(new object[] { "RightPaveEdge", "S1", baseLine.Handle.ToString() },
                edge.GetXDataForApplication("ELRILOR_SuperelevationDiagram").AsArray().Skip(1).Select(t => t.Value.ToString()));
            Assert.Equal(new[] { "-8.3%", "-6.3%", "-6.3%" }, Entities<DBText>().Skip(Entities<DBText>().Length - 3).Select(t => t.TextString));
        }

        [Fact]
        public void SuperelevationAfterACurveWithoutSpiralsEndsAtTheAlignmentEnd()
        {
            // A1: line, arc R 100 from 100 to 257.08 (-7 %), line to 357.08; fixed widths, then the edge groups
            RunAfter(DrawAndDefine("A1"), "SUPERELEVATION", "@OK", "@Cancel", "3.5", "3.5", "@OK", "@buttonSave", "@textBox1=P1", "@OK",
                "@buttonDraw", "0,-100", "@radioButtonCrowned", "@buttonSave", "@textBox1=P2", "@OK", "@button2",
                "HCLOFFSET", "@OK", "@OK", "-3.5", "3.5", "", "SUPERELEVATION", "@OK", "@button1", "@OK", "@buttonSave", "@textBox1=P3", "@OK",
                "@radioButtonCrowned", "@buttonSave", "@textBox1=P4", "@OK", "@button2");
            Func<string, Point3d[]> right = name =>
                Record("CECS_SuperelevationPattern", name).Select(t => (Point3d)t.Value).Where(p => p.Z == 1).ToArray();
            // run out to -2.5 % over 2 * 3.5 * 4.5 = 31.5 after the arc, the crown back over 2 * 3.5 * 5 = 35, the end at 357.08
            foreach (var name in new[] { "P1", "P3" })
            {
                Assert.Equal(new[] { 0, 92.125, 100, 257.0796, 288.5796, 357.0796 }, right(name).Select(p => Math.Round(p.X, 4)));
                Assert.Equal(new[] { -2.5, -2.5, -7, -7, -2.5, -2.5 }, right(name).Select(p => p.Y));
            }
            foreach (var name in new[] { "P2", "P4" })
            {
                Assert.Equal(new[] { 0, 0, 100, 257.0796, 288.5796, 323.5796, 357.0796 }, right(name).Select(p => Math.Round(p.X, 4)));
                Assert.Equal(new[] { 2.5, 2.5, -7, -7, -2.5, 2.5, 2.5 }, right(name).Select(p => p.Y));
            }
            // the diagram's edges end with its 0 % line
            var baseLine = Entities<Line>().Single(l => l.GetXDataForApplication("ELRILOR_SuperelevationDiagram") != null);
            var edges = Entities<Polyline>().Where(p => XData(p, "ELRILOR_SuperelevationDiagram")?.Length == 4).ToArray();
            Assert.Equal(new[] { 357.0796, 357.0796, 357.0796 },
                new[] { baseLine.EndPoint.X }.Concat(edges.Select(p => p.GetPoint2dAt(p.NumberOfVertices - 1).X)).Select(x => Math.Round(x, 4)));
            // the arc, 20 of line, then a spiral turning the same way: the edge groups' rows come in station order
            AcadHost.Host.NewDrawing();
            Run("(__ELRILORLicenseON)", "LINE", "0,0", "100,0", "", "ARC", "100,0", "170.71067811865476,29.28932188134524", "200,100",
                "LINE", "200,100", "200,228", "0,428", "", "SCS", "200,180", "100,328", "200", "100", "100", "", "DEFINEALIGNMENT", "1,0", "0", "ALL", "",
                "@textBox1=A1", "@OK", "HCLOFFSET", "@OK", "@OK", "-3.5", "3.5", "", "SUPERELEVATION", "@OK", "@button1", "@OK", "@buttonSave", "@textBox1=P5", "@OK", "@button2");
            Assert.Equal(new[] { 257.0796, 277.0343, 308.5343 }, right("P5").Skip(3).Take(3).Select(p => Math.Round(p.X, 4)));
        }

        [Fact]
        public void SuperelevationFromEdgeGroupsRotatesTheCrownedOuterSide()
        {
            var output = RunAfter(DrawAndDefineWithSpirals("S1"), "HCLOFFSET", "@OK", "@OK", "-3.5", "3.5", "",
                "SUPERELEVATION", "@OK", "@button1", "@OK", "@radioButtonCrowned", "@buttonSave", "@textBox1=P2", "@OK", "@button2",
                // the edge-line dialog cancelled: the proposed groups taken at the picks (Enter)
                "SUPERELEVATION", "@OK", "@Cancel", "", "", "", "", "@OK", "@buttonSave", "@textBox1=P3", "@OK", "@button2");
            Assert.Contains("Crowned scheme ready...", output);
            Assert.Contains("Pick ROPE offset line <*A3:CS__AlignmentOffset=S1;Offset=3.5;WidFactor=0>: ", output);
            Assert.Equal(new[] { -2.5, -2.5, -7, -7, -2.5, -2.5 },
                Record("CECS_SuperelevationPattern", "P3").Select(t => (Point3d)t.Value).Where(p => p.Z == -1).Select(p => p.Y));
            var rows = Record("CECS_SuperelevationPattern", "P2").Select(t => (Point3d)t.Value).ToArray();
            var right = rows.Where(p => p.Z == 1).ToArray();
            // crown +2.5 % on the right (outer) side, rotated to -2.5 % at the spiral start and to -7 % on the arc
            Assert.Equal(2.5, right.First().Y);
            Assert.Equal(-2.5, right.Single(p => Math.Abs(p.X - 191.9547) < 1e-4).Y);
            Assert.Equal(-7, right.Single(p => Math.Abs(p.X - 241.9547) < 1e-4).Y);
            Assert.All(rows.Where(p => p.Z == -1), p => Assert.True(p.Y <= -2.5));
        }

        [Fact]
        public void AddSuperelevationLineDrawsTheEdgeSlopeFromTwoProfilesOnTheDiagram()
        {
            RunAfter(ImportWithProfiles(), "SUPERELEVATION", "@OK", "@Cancel", "3.5", "3.5", "@OK", "@buttonDraw", "0,-100", "@button2",
                "ADDSUPELEVLINE", "@comboBox1=A1.EDGE", "@OK", "@comboBox1=A1.CL", "@OK", "3.5", "300,-250");
            // every 5 m from 0 to 345: 6 units a percent below the 0 % line at y -250
            var line = Entities<Polyline>().Last();
            Assert.Equal(70, line.NumberOfVertices);
            Assert.Equal(new Point2d(0, -265), Round(line.GetPoint2dAt(0)));
            Assert.Equal(new Point2d(125, -278.5), Round(line.GetPoint2dAt(25)));
            Assert.Equal(new Point2d(345, -292), Round(line.GetPoint2dAt(69)));
            Assert.Equal(new[] { "-2.50%", "-4.75%", "-7.00%" }, new[] { 0, 25, 69 }.Select(k => Entities<DBText>().Skip(Entities<DBText>().Length - 70).ElementAt(k).TextString));
        }

        static Point2d Round(Point2d p) => new Point2d(Math.Round(p.X, 6), Math.Round(p.Y, 6));

        // ---------------- profile data on the plan ----------------
        [Fact]
        public void VpiAlignmentMarksEachVpiWithItsGradesAndNoGradeAfterTheLast()
        {
            RunAfter(ImportWithProfiles(), "VPIALIGNMENT", "@OK", "@OK", "Settings", "2", "1", "Label", "10");
            Assert.Equal(new[] { "Rv=0.0", "0+000.0", "In=4.0%", "L=150.0", "Rv=666.7", "0+150.0", "In=4.0%", "L=150.0", "In=-2.0%", "L=200.0",
                "Rv=0.0", "0+350.0", "In=-2.0%", "L=200.0" }, AttributeTexts());
            var marks = Entities<BlockReference>().Where(b => b.Name == "vpihcl").Select(b => b.Position).ToArray();
            // 10 to the left of the alignment: above the first line, inside the arc, left of the last line
            Assert.Equal(new Point3d(0, 10, 0), new Point3d(Math.Round(marks[0].X, 9), marks[0].Y, 0));
            Assert.Equal(90, marks[1].DistanceTo(new Point3d(100, 100, 0)), 9);
            Assert.Equal(190, marks[2].X, 9);
            // a break point before the alignment's start gets no mark; the grades and lengths after it are still its own
            AcadHost.Host.NewDrawing();
            RunAfter(LandXmlImport("b1.xml", A1LandXml(@"<ProfAlign name=""VCL""><PVI>-50 98</PVI><PVI>150 106</PVI><PVI>350 102</PVI></ProfAlign>")),
                "VPIALIGNMENT", "@OK", "@OK", "Settings", "2", "1", "Label", "10");
            Assert.Equal(new[] { "Rv=0.0", "0+150.0", "In=4.0%", "L=200.0", "In=-2.0%", "L=200.0", "Rv=0.0", "0+350.0", "In=-2.0%", "L=200.0" }, AttributeTexts());
        }
    }
}
