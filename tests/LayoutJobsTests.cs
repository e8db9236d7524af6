using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace ELRILOR.Tests
{
    /// <summary>Sheet layouts along an alignment (RalveTro) and cross-section view layouts (LorraLix).</summary>
    public class LayoutJobsTests : HostTest
    {
        public LayoutJobsTests(HostFixture fixture) : base(fixture) { }

        // ---------------- shared script helpers ----------------
        /// <summary>Line (0,0)-(100,0), the tangent arc of radius 100 to (200,100), line (200,100)-(200,200), defined
        /// as alignment A1 from station 0 (357.08 long); then frames along it (planVPORTS: height 60, length 120,
        /// corridor 40, overlap 5).</summary>
        static readonly string[] Frames = DrawAndDefine("A1").Concat(new[] { "planVPORTS", "@OK", "60", "120", "40", "5" }).ToArray();

        /// <summary>The frames, then one layout P_n each at 1:500, viewport 240 wide at (10,20).</summary>
        static readonly string[] Layouts = Frames.Concat(new[]
        {
            "planLAYOUTS", "@comboBox1=Layout1", "@OK", "P", "500", "10", "20", "240", "ALL", "",
        }).ToArray();

        /// <summary>Every entity of type T in the block of the layout named layout.</summary>
        static T[] InLayout<T>(string layout) where T : Entity => InTransaction((tr, db) =>
        {
            var ld = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
            if (!ld.Contains(layout)) return new T[0];
            var lay = (Layout)tr.GetObject(ld.GetAt(layout), OpenMode.ForRead);
            var btr = (BlockTableRecord)tr.GetObject(lay.BlockTableRecordId, OpenMode.ForRead);
            return btr.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<T>().ToArray();
        });

        static string[] LayoutNames() => InTransaction((tr, db) =>
            ((DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead)).Cast<DBDictionaryEntry>().Select(e => e.Key).ToArray());

        static Point3d P(TypedValue tv) => (Point3d)tv.Value;

        /// <summary>Gives the entity at handle h the XData values (regapp registered as the code does).</summary>
        static void SetXData(Handle h, string app, params TypedValue[] values)
        {
            RalveTro.PlanCommand.AddRegAppTableRecord(app);
            InTransaction((tr, db) =>
            {
                var e = (Entity)tr.GetObject(db.GetObjectId(false, h, 0), OpenMode.ForWrite);
                e.XData = new ResultBuffer(new[] { new TypedValue(1001, app) }.Concat(values).ToArray());
                return 0;
            });
        }

        /// <summary>Handle of the last entity drawn in model space.</summary>
        static Handle Last() => InTransaction((tr, db) =>
            ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Last().Handle);

        static Entity[] ModelSpace() => InTransaction((tr, db) => ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead))
            .Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToArray());

        /// <summary>The printed text of the object with handle h.</summary>
        static string Chunk(Handle h) => Listing().Split(new[] { "\nOBJECT " }, StringSplitOptions.None).Single(c => c.StartsWith(h + " "));

        /// <summary>Block references of layout layout with their attribute texts.</summary>
        static string[][] Stamps(string layout) => InTransaction((tr, db) => InLayout<BlockReference>(layout)
            .Select(b => b.AttributeCollection.Cast<ObjectId>().Select(id => ((AttributeReference)tr.GetObject(id, OpenMode.ForRead)).TextString).ToArray()).ToArray());

        static void AssertPoint(double x, double y, Point3d p)
        {
            Assert.Equal(x, p.X, 4);
            Assert.Equal(y, p.Y, 4);
        }

        // ---------------- plan sheets (RalveTro) ----------------
        [Fact]
        public void PlanViewportsFramesTheAlignmentWithStationXData()
        {
            Run(Frames);
            var frames = ModelSpace().OfType<Polyline>().ToArray();
            Assert.Equal(4, frames.Length);
            Assert.All(frames, f => Assert.Equal("A1", XData(f, "ELRILOR_LayoutViewports")[1].Value));
            // begin and end stations, each frame starting the overlap (5) before the end of the previous one
            Assert.Equal(new[] { 0, 100, 95, 200, 195, 300, 295, 357.08 },
                frames.Select(f => P(XData(f, "ELRILOR_LayoutViewports")[2])).SelectMany(p => new[] { p.X, p.Y }).Select(v => Math.Round(v, 2)));
            Assert.All(frames, f => Assert.Equal(60, f.GetPoint3dAt(1).DistanceTo(f.GetPoint3dAt(2)), 6));
            // the first frame around the first line: from the overlap before station 0 to station 100, 30 each side
            Assert.True(frames[0].Closed);
            AssertPoint(-5, -30, frames[0].GetPoint3dAt(0));
            AssertPoint(100, 30, frames[0].GetPoint3dAt(2));
        }

        [Fact]
        public void PlanLayoutsMakeOneSheetPerFrameInStationOrder()
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("LAYOUTCREATEVIEWPORT", 1);
            // the four frames picked last to first: the sheets are still numbered by station
            var output = RunAfter(Frames, "planLAYOUTS", "@comboBox1=Layout1", "@OK", "P", "500", "10", "20", "240",
                "230,173.71", "225.89,85.89", "157.42,-11.63", "47.5,-30", "");
            Assert.Contains("Creating layout: P_4", output);
            Assert.Equal(new[] { "P_1", "P_2", "P_3", "P_4" }, LayoutNames().Where(n => n.StartsWith("P_")));
            var first = InLayout<Viewport>("P_1").Single();
            AssertPoint(47.5, 0, first.ViewTarget);
            Assert.Equal(2 * Math.PI, first.TwistAngle, 6);
            var last = InLayout<Viewport>("P_4").Single();
            // 240 wide at 1:500 from the corner (10,20), as high as the 60 m frame at 1:500, looking at the frame's centre
            Assert.Equal(240, last.Width, 6);
            Assert.Equal(120, last.Height, 6);
            AssertPoint(130, 80, last.CenterPoint);
            Assert.Equal(2, last.CustomScale, 6);
            Assert.True(last.Locked);
            AssertPoint(200, 173.71, new Point3d(Math.Round(last.ViewTarget.X, 2), Math.Round(last.ViewTarget.Y, 2), 0));
            // the last frame's first edge points north: the view is turned by -90 degrees to read it horizontally
            Assert.Equal(1.5 * Math.PI, last.TwistAngle, 6);
            var border = InLayout<Polyline>("P_4").Single();
            AssertPoint(10, 20, border.GetPoint3dAt(0));
            AssertPoint(250, 140, border.GetPoint3dAt(2));
            Assert.Equal(new Point3d(295, 357.07963267949, 0), P(XData(border, "ELRILOR_LayoutViewports")[2]));
            Assert.Equal(1, Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("LAYOUTCREATEVIEWPORT")));
            // a cancelled template dialog ends the command: no sheets, LAYOUTCREATEVIEWPORT restored
            AcadHost.Host.NewDrawing();
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("LAYOUTCREATEVIEWPORT", 1);
            output = RunAfter(Frames, "planLAYOUTS", "@Cancel", "P", "500", "10", "20", "240", "ALL", "");
            Assert.DoesNotContain("Unhandled", output);
            Assert.DoesNotContain(LayoutNames(), n => n.StartsWith("P_"));
            Assert.Equal(1, Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("LAYOUTCREATEVIEWPORT")));
        }

        [Fact]
        public void PlanLayoutStampFillsItsAttributesFromTheSheetStations()
        {
            Support("PlotStamp");
            var output = RunAfter(Layouts, "planLAYOUTSTAMP", "P_", "PlotStamp.dwg", "1", "2", "3");
            Assert.Contains("Pick data to associate with attribute:\"SHEET\": 3", output);
            Assert.Equal(new[] { "0.00", "100.00", "1" }, Stamps("P_1").Single());
            Assert.Equal(new[] { "295.00", "357.08", "4" }, Stamps("P_4").Single());
        }

        [Fact]
        public void ProfileLayoutsAddPlanProfileBandAndStripViewports()
        {
            // A1 of Frames from LandXML with its profile alignment A1.VCL: 100 at station 0, 110 at 180 (vertical radius
            // 2000), 104 at the end; the frames and layouts; a level surface at 95.5 and the view of A1 on it by DRAWPROFILE
            // from (0,-300): base elevation 95, exaggeration 10
            File.WriteAllLines("flat.dat", new[] { "1,-10,-10,95.5,P", "2,210,-10,95.5,P", "3,210,210,95.5,P", "4,-10,210,95.5,P" });
            Run(Lines(LandXmlImport("a1.xml", A1LandXml(@"<ProfAlign name=""VCL""><PVI>0 100</PVI><ParaCurve length=""178.877233157"">180 110</ParaCurve><PVI>357.07963267949 104</PVI></ProfAlign>")), Layouts.Skip(DrawAndDefine("A1").Length).ToArray(),
                new[] { "BUILDTIN", "@radioButtonFile", "@OK", Path.GetFullPath("flat.dat"), "@comboBox1=Flat", "@OK", "No" }));
            LayoutManager.Current.CurrentLayout = "Model";  // the user goes back to the model tab
            Run("DRAWPROFILE", "@comboBox1=A1", "@OK", "@comboBox1=Flat", "@OK", "0,-300");
            // sheets 180 high at 1:500, band headers in the 50 x 40 box left of the view
            var output = Run("profLAYOUTS", "@OK", "357.0796,-296", "180", "500", "-10,-300", "-60,-340", "P", "0", "0");
            Assert.Contains("Adding to layout: P_4", output);
            var vps = InLayout<Viewport>("P_1").Skip(1).ToArray();
            Assert.Equal(7, vps.Length);
            // plan header 100 x 80; above it 100 left for the profile, 50 of model: 5 m at exaggeration 10, less the
            // margin of 2 m, so the first strip ends at station 50 (100 .. 102.78; 60 would reach 103.33), 100 wide,
            // its view from elevation 100 up; its label band and the strip below it. The next label band starts at
            // 200 where that strip ends; the last strip fills the 10 left, centred on stations 50..100, from 102 up.
            var want = new[] { (50, 40, 100, 80, -35, -320), (150, 130, 100, 100, 25, -225), (85, 130, 30, 100, -8.75, -225),
                (150, 40, 100, 80, 25, -320), (235, 130, 10, 100, 75, -205), (215, 130, 30, 100, -8.75, -205), (235, 40, 10, 80, 75, -320) };
            for (int i = 0; i < 7; i++)
            {
                AssertPoint(want[i].Item1, want[i].Item2, vps[i].CenterPoint);
                Assert.Equal(want[i].Item3, vps[i].Width, 6);
                Assert.Equal(want[i].Item4, vps[i].Height, 6);
                AssertPoint(want[i].Item5, want[i].Item6, vps[i].ViewTarget);
                Assert.Equal(2, vps[i].CustomScale, 6);
            }
            var frame = InLayout<Polyline>("P_1").Single(p => p.XData == null);
            AssertPoint(240, 180, frame.GetPoint3dAt(2));
            // again, 20 to the right: the last strip still reaches the frame's right edge, now at 260
            LayoutManager.Current.CurrentLayout = "Model";
            Run("profLAYOUTS", "@OK", "357.0796,-296", "180", "500", "-10,-300", "-60,-340", "P", "20", "0");
            vps = InLayout<Viewport>("P_1").Skip(8).ToArray();
            Assert.Equal(7, vps.Length);
            AssertPoint(255, 130, vps[4].CenterPoint);
            Assert.Equal(10, vps[4].Width, 6);
            AssertPoint(260, 180, InLayout<Polyline>("P_1").Last().GetPoint3dAt(2));
        }

        [Fact]
        public void ViewportLayerFreezeFreezesTheTickedLayersInTheTickedLayoutsOnly()
        {
            Run(Layouts);
            Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("LAYOUTCREATEVIEWPORT", 1);
            var output = Run("VPLAYFREEZE", "@?checkedListBoxLayouts", "@checkedListBoxLayouts=P_2|P_3", "@checkedListBoxLayers=0", "@OK");
            Assert.Contains("[checkedListBoxLayouts] Model | Layout1 | Layout2 | P_1 | P_2 | P_3 | P_4", output);
            var layer0 = InTransaction((tr, db) => ((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead))["0"].Handle);
            Assert.Equal(new[] { false, true, true, false },
                new[] { "P_1", "P_2", "P_3", "P_4" }.Select(n => Chunk(InLayout<Viewport>(n).Single().Handle).Contains("FrozenLayer: " + layer0)));
            // the user's LAYOUTCREATEVIEWPORT is given back, also when the dialog is cancelled
            Assert.Equal(1, Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("LAYOUTCREATEVIEWPORT")));
            Run("VPLAYFREEZE", "@Cancel");
            Assert.Equal(1, Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("LAYOUTCREATEVIEWPORT")));
        }

        // ---------------- cross-section sheets (LorraLix) ----------------
        /// <summary>Five section views 40 x 20 at x = 200 .. 1000, stations 50 .. 10 (offset 0), each with a text
        /// inside, the one at station 30 only 10 wide; the frame 100 x 60 with its top left corner at (0,-40); then xsecGROUPVIEWS of all of them.</summary>
        static string Grouped()
        {
            for (int i = 1; i <= 5; i++)
            {
                int x = 200 * i, sta = 10 * (6 - i), w = sta == 30 ? 10 : 40;
                Run("PLINE", $"{x},0", $"{x + w},0", $"{x + w},20", $"{x},20", "C");
                SetXData(Last(), "CECS_SectionView", new TypedValue(1000, ""), new TypedValue(1040, (double)sta), new TypedValue(1040, 0.0),
                    new TypedValue(1040, (double)sta), new TypedValue(1040, 0.0), new TypedValue(1040, 0.0), new TypedValue(1040, 0.0), new TypedValue(1040, 0.0));
                Run("TEXT", $"{x + 10},10", "2", "0", "S" + sta);
            }
            Run("PLINE", "0,-40", "100,-40", "100,-100", "0,-100", "C");
            return Run("xsecGROUPVIEWS", "50,-100", "ALL", "");
        }

        [Fact]
        public void GroupViewsStacksTheSectionsInFramesByStation()
        {
            Assert.Contains("5 total", Grouped());
            var ents = ModelSpace();
            Polyline View(double sta) => ents.OfType<Polyline>().Single(p => XData(p, "CECS_SectionView") is TypedValue[] v && (double)v[2].Value == sta);
            // padded by 3 left, 1.5 right, 1 above and below: two a column, two columns, the fifth in a new frame;
            // the narrow section's column starts past the wide sections of the first
            AssertPoint(3, -61, View(10).GetPoint3dAt(0));
            AssertPoint(3, -83, View(20).GetPoint3dAt(0));
            AssertPoint(51.95, -61, View(30).GetPoint3dAt(0));
            AssertPoint(51.95, -83, View(40).GetPoint3dAt(0));
            AssertPoint(123, -61, View(50).GetPoint3dAt(0));
            AssertPoint(13, -51, ents.OfType<DBText>().Single(t => t.TextString == "S10").Position);
            var frames = ents.OfType<Polyline>().Where(p => XData(p, "ELRILOR_CrossSectionsLayout") != null).ToArray();
            Assert.Equal(2, frames.Length);
            Assert.Equal(new Point3d(10, 40, 0), P(XData(frames[0], "ELRILOR_CrossSectionsLayout")[1]));
            Assert.Equal(new Point3d(50, 50, 0), P(XData(frames[1], "ELRILOR_CrossSectionsLayout")[1]));
            AssertPoint(120, -40, frames[1].GetPoint3dAt(0));
            AssertPoint(220, -100, frames[1].GetPoint3dAt(2));
            // a label below the view, inset from its left edge, lowers the bound but keeps its left side
            Run("PLINE", "0,500", "40,500", "40,520", "0,520", "C");
            var view = Last();
            Run("PLINE", "10,495", "30,495", "30,498", "10,498", "C");
            var label = Last();
            Run("PLINE", "100,600", "200,600", "200,540", "100,540", "C");
            SetXData(view, "CECS_SectionView", new TypedValue(1000, ""), new TypedValue(1040, 60.0), new TypedValue(1040, 0.0), new TypedValue(1040, 60.0),
                new TypedValue(1040, 0.0), new TypedValue(1040, 0.0), new TypedValue(1040, 0.0), new TypedValue(1040, 0.0));
            SetXData(view, "ELRILOR_SectionViewLabel", new TypedValue(1000, "60"), new TypedValue(1000, label.ToString()));
            Run("xsecGROUPVIEWS", "150,540", "W -5,490 50,530", "");
            AssertPoint(103, 579, ModelSpace().OfType<Polyline>().Single(p => p.Handle == view).GetPoint3dAt(0));
        }

        [Fact]
        public void CrossSectionLayoutsFollowTheFramesInStationOrder()
        {
            Grouped();
            // the new frame picked before the first one
            var output = Run("(__ELRILORLicenseON)", "xsecLAYOUTS", "@comboBox1=Layout1", "@OK", "X", "1", "100", "10", "10", "170,-100", "50,-100", "");
            Assert.Contains("Creating layout: X_2", output);
            var vp = InLayout<Viewport>("X_1").Single();
            // the 100 x 60 frame at 1:100 (10 paper units a metre) from the corner (10,10)
            Assert.Equal(1000, vp.Width, 6);
            Assert.Equal(600, vp.Height, 6);
            AssertPoint(510, 310, vp.CenterPoint);
            Assert.Equal(10, vp.CustomScale, 6);
            Assert.Equal(new Point2d(50, -70), vp.ViewCenter);
            Assert.True(vp.Locked);
            Assert.Equal(new Point2d(170, -70), InLayout<Viewport>("X_2").Single().ViewCenter);
            var border = InLayout<Polyline>("X_1").Single();
            Assert.Equal(new Point3d(10, 40, 0), P(XData(border, "ELRILOR_CrossSectionsLayout")[1]));
            AssertPoint(1010, 610, border.GetPoint3dAt(2));
        }

        [Fact]
        public void CrossSectionLayoutStampTakesStationsAndTheSheetNumberAfterThePrefix()
        {
            Support("PlotStamp");
            Grouped();
            var output = Run("(__ELRILORLicenseON)", "xsecLAYOUTS", "@comboBox1=Layout1", "@OK", "S1", "1", "100", "10", "10", "ALL", "",
                "xsecLAYOUTSTAMP", "S1_", "PlotStamp.dwg", "1", "3", "5");
            Assert.Contains("5. Sheet number", output);
            Assert.Equal(new[] { "10.00", "40.00", "1" }, Stamps("S1_1").Single());
            Assert.Equal(new[] { "50.00", "50.00", "2" }, Stamps("S1_2").Single());
        }
    }
}
