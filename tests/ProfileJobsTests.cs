using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using LorraLix;
using Xunit;

namespace ELRILOR.Tests
{
    /// <summary>Longitudinal profiles (ELRILOR CSProfile, LorraLix ProfileCmd): vertical curves, markers, bands, the
    /// terrain line update, featurelines from profiles, dynamic profile alignments and the profile tool-tips.</summary>
    public class ProfileJobsTests : HostTest
    {
        public ProfileJobsTests(HostFixture fixture) : base(fixture) { }

        // ---------------- shared setup ----------------
        /// <summary>Alignment A1 along (0,0)-(100,0) and the stored surface Terrain (from a point file), a ridge along
        /// x = 50: z = 100 + (x + 10) / 6 west of it, 110 - (x - 50) / 6 east of it (ridge: the ridge's height).</summary>
        static string[] Terrain(double ridge = 110, bool overwrite = false)
        {
            File.WriteAllLines("Terrain.dat", new[] { "-10,-20,100", "50,-20," + ridge, "110,-20,100", "-10,20,100", "50,20," + ridge, "110,20,100" }
                .Select((r, i) => (i + 1) + "," + r + ",P"));
            return new[] { "BUILDTIN", "@radioButtonFile", "@OK", Path.GetFullPath("Terrain.dat"), "@comboBox1=Terrain", "@OK" }.Concat(overwrite ? new[] { "@OK", "No" } : new[] { "No" }).ToArray();
        }

        static string[] AlignmentAndTerrain() => Lines(StraightAlignment, Terrain());

        static double TerrainZ(double sta) => sta <= 50 ? 100 + (sta + 10) / 6 : 110 - (sta - 50) / 6;

        /// <summary>The profile view of A1, drawn by the plug-in's own DrawProfile (no command draws one): frame from
        /// (0,200), stations 0-100, elevations 95-115 ten times exaggerated, with the terrain line cut from Terrain.</summary>
        static Polyline View(string surface = "Terrain")
        {
            Run(AlignmentAndTerrain());
            var prof = ProfileCmd.CutSurface("A1", "Terrain", 2.5);
            return CSProfile.DrawProfile("A1@" + surface + "_2.5", new Point3d(0, 200, 0), "A1", "P1", prof, 0, 100, 95, 115, 10, 20, 5);
        }

        /// <summary>Picks the view frame (its right edge) as the pick-first selection and clicks item in the status-bar
        /// context menu.</summary>
        static string[] Menu(string item) => new[] { "SELECT", "100,300", "", "PANE 0 LEFT", "@" + item };

        /// <summary>Three tangents in the view: (10,255)-(30,265) +5 %, (30,265)-(60,250) -5 %, (60,250)-(100,270) +5 %.</summary>
        static readonly string[] Tangents = { "LINE", "10,255", "30,265", "", "LINE", "30,265", "60,250", "", "LINE", "60,250", "100,270", "" };

        /// <summary>Vertical curves Rv 200 at (30,265) and Rv 300 at (60,250), from the view's context menu.</summary>
        static readonly string[] TwoCurves = Menu("Vertical curve").Concat(new[] { "15,257.5", "50,255", "200", "42,259", "90,265", "300", "" }).ToArray();

        static Polyline[] VerticalCurves() => ExactEntities<Polyline>().Where(p => p.GetXDataForApplication("DUCKPROF") != null).OrderBy(p => p.StartPoint.X).ToArray();

        static string[] Duckprof(Polyline p) => p.GetXDataForApplication("DUCKPROF").AsArray().Skip(1).Take(4).Select(t => t.Value.ToString()).ToArray();

        /// <summary>Elevation of a drawn profile line at station sta (lines of the terrain line group).</summary>
        static double LineZ(IEnumerable<Entity> lines, double sta)
        {
            var l = lines.OfType<Line>().First(x => Math.Min(x.StartPoint.X, x.EndPoint.X) <= sta && sta <= Math.Max(x.StartPoint.X, x.EndPoint.X));
            double y = l.StartPoint.Y + (l.EndPoint.Y - l.StartPoint.Y) * (sta - l.StartPoint.X) / (l.EndPoint.X - l.StartPoint.X);
            return (y - 200) / 10 + 95;
        }

        // ---------------- terrain line, bands ----------------
        [Fact]
        public void UpdateProfileLinesRecutsTheTerrainLineFromTheSurface()
        {
            View();
            var before = GroupsWithMembers("CS__ProfileViewSurfaceLine").Single().members;
            Near(TerrainZ(20), LineZ(before, 20));
            // the surface is rebuilt with the ridge 2 m higher; the view's terrain line follows it
            Run(Terrain(112, true));
            var output = Run(Menu("Update profile lines in view"));
            Assert.Contains("CS__ProfileViewSurfaceLine;Name=A1@Terrain_2.5 profile line modified!", output);
            Assert.All(before, e => Assert.True(e.IsErased));
            var after = GroupsWithMembers("CS__ProfileViewSurfaceLine").Select(g => g.members).Where(m => m.Length > 0).Single();
            Near(100 + 12 * 30 / 60.0, LineZ(after, 20));
            Near(112, LineZ(after, 50));
        }

        [Fact]
        public void UpdateProfileLinesKeepsTheLineWhenItsSurfaceIsGone()
        {
            // the terrain line names surface Gone, which is not stored: the erasures are rolled back
            View("Gone");
            var before = GroupsWithMembers("CS__ProfileViewSurfaceLine").Single().members;
            var output = Run(Menu("Update profile lines in view"));
            Assert.DoesNotContain("profile line modified", output);
            Assert.Equal(4, before.Length);
            Assert.All(before, e => Assert.False(e.IsErased));
            Assert.Single(GroupsWithMembers("CS__ProfileViewSurfaceLine"));
        }

        [Fact]
        public void ProfileBandsAreStackedUnderTheViewWithTheirLabelData()
        {
            var view = View();
            var output = Run(Menu("Define profile bands").Concat(new[] { "2", "12", "3" }).ToArray());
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
        public void VerticalCurvesFromTheContextMenuTrimTheTangentsAndCarryTheirData()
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
            var output = Run(Menu("Fit vertical curve").Concat(new[] { "15,257.5", "50,255", "30,262.5", "" }).ToArray());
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
            var output = Run(Menu("Free vertical curve").Concat(new[] { "15,257.5", "50,255", "", "30,262.4" }).ToArray());
            // the curve's figures, in one tool-tip after the design-data text while that is on (as from the start)
            Assert.Contains("Rv=200.00\n[tooltip] Tg=10.00", output);
            Assert.Contains("[status] Rv=200.00", output);
            var curve = VerticalCurves().Single();
            Assert.Equal("200", Duckprof(curve)[0]);
            Near(new Point3d(20, 260, 0), curve.StartPoint);
        }

        // ---------------- markers ----------------
        [Fact]
        public void StationElevationMarkerLabelsThePickedPoint()
        {
            Support("ProfileLabel");
            var view = View();
            // the settings (text height 4, three decimals) are kept in USERR1 / USERI4 and used for the label
            var output = Run(Menu("Station / Elevation marker").Concat(new[] { "SEttings", "4", "3", "Manual", "50,300", "TOP", "60,320", "" }).ToArray());
            Assert.Contains("Text height: 4.00\tDecimal precision: 3", output);
            Assert.Equal(4.0, Convert.ToDouble(Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("USERR1")));
            var br = ExactEntities<BlockReference>().Single();
            Assert.Equal(new Point3d(50, 300, 0), br.Position);
            Assert.Equal(4, br.ScaleFactors.X);
            var atts = InTransaction((tr, db) => br.AttributeCollection.Cast<ObjectId>().Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForRead)).Select(a => a.Tag + "=" + a.TextString).ToArray());
            Assert.Equal(new[] { "ELEV=105.000", "STAC=0+050.000", "DESC=TOP" }, atts);
            var props = InTransaction((tr, db) => ((BlockReference)tr.GetObject(br.ObjectId, OpenMode.ForRead)).DynamicBlockReferencePropertyCollection.Cast<DynamicBlockReferenceProperty>().Select(p => Convert.ToDouble(p.Value)).ToArray());
            Assert.Equal(new[] { 10.0, 20.0 }, props);
            Assert.Equal(view.Handle.ToString(), br.GetXDataForApplication("CECS_ProfileLabel").AsArray()[1].Value.ToString());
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
            var output = Run("SELECT", "5,100", "", "PANE 0 LEFT", "@Update featureline from profile");
            var fline = ExactEntities<Polyline3d>().Single();
            Assert.Contains("Featureline " + fline.Handle + " updated!", output);
            var z = InTransaction((tr, db) => fline.Cast<ObjectId>().Select(id => ((PolylineVertex3d)tr.GetObject(id, OpenMode.ForRead)).Position.Z).ToArray());
            Assert.Equal(new[] { 100.2, 103.2, 101.5 }, z.Select(v => Math.Round(v, 9)));
        }

        // ---------------- dynamic profile alignment ----------------
        /// <summary>The tangents and vertical curves of the view as profile alignment name, as the plug-in's
        /// DefineProfileAlignment stores them (its prompting part is reached by no command): record and group.</summary>
        static void DefineProfileAlignment(string name, Polyline view)
        {
            var curves = InTransaction((tr, db) =>
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                return ms.Cast<ObjectId>().Where(id => BellaVan.BellaVan.GetGroupsForObjectId(id).Length == 0)
                    .Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Curve>().Where(c => c.StartPoint.Y >= 200).ToList();
            });
            var first = curves.OfType<Line>().First();
            var rows = CSProfile.DefineProfileAlignment(first, curves.Where(c => c != first).ToList(), view, out Group grp);
            BellaVan.NOD.writeXRecord("ELRILOR_ProfileAlignments", name,
                new ResultBuffer(rows.Select(r => new TypedValue((int)DxfCode.XCoordinate, new Point3d(r[0], r[1], r[2]))).ToArray()));
            InTransaction((tr, db) => ((Group)tr.GetObject(grp.ObjectId, OpenMode.ForWrite)).Description += name);
        }

        [Fact]
        public void DynamicProfileAlignmentIsRebuiltFromItsEditedTangentPolygon()
        {
            var view = View();
            Run(Tangents);
            Run(TwoCurves);
            DefineProfileAlignment("P1", view);
            var output = Run("DYNAMICPROFILE", "15,257.5");
            Assert.Contains("Use tangent polygon's vertices to modify profile alignment geometry!", output);
            var polygon = ExactEntities<Polyline>().Single(p => p.GetXDataForApplication("CECS_DynamicVcl") != null);
            Assert.Equal("P1", polygon.GetXDataForApplication("CECS_DynamicVcl").AsArray()[1].Value);
            Assert.Equal(new[] { new Point2d(10, 255), new Point2d(30, 265), new Point2d(60, 250), new Point2d(100, 270) },
                Enumerable.Range(0, polygon.NumberOfVertices).Select(polygon.GetPoint2dAt));
            var old = GroupsWithMembers("CS__ProfileViewAlignment;Name=P1").Single().members;
            // the designer lifts the first grade break by 1 m; at the end of the next command the profile is redrawn
            InTransaction((tr, db) => { ((Polyline)tr.GetObject(polygon.ObjectId, OpenMode.ForWrite)).SetPointAt(1, new Point2d(30, 275)); return 0; });
            output = Run("LINE", "500,500", "510,500", "");
            Assert.Contains("Profile alignment geometry modified...", output);
            Assert.Equal(new[] { new Point3d(10, 100.5, 0), new Point3d(30, 102.5, 200), new Point3d(60, 100, 300), new Point3d(100, 102, 0) },
                Record("ELRILOR_ProfileAlignments", "P1").Select(t => (Point3d)t.Value).Select(p => new Point3d(p.X, Math.Round(p.Y, 9), p.Z)));
            Assert.All(old, e => Assert.True(e.IsErased));
            var members = GroupsWithMembers("CS__ProfileViewAlignment;Name=P1").Single().members;
            Assert.Equal(5, members.Length);
            var curves = members.OfType<Polyline>().OrderBy(p => p.StartPoint.X).ToArray();
            Assert.Equal(new[] { "200", "300" }, curves.Select(c => Duckprof(c)[0]));
            // the new crest: +10 % then -8.33 %, Rv 200: tangent length 18.33 from (30,275); the sag: Rv 300, 20 long
            Near(new Point3d(30 - 55 / 3.0, 256 + 2 / 3.0, 0), curves[0].StartPoint);
            Near(new Point3d(80, 260, 0), curves[1].EndPoint);
        }

        [Fact]
        public void DynamicProfileRefusesAnElementOfAnotherGroup()
        {
            View();
            // the terrain line at station 20 belongs to the view's surface-line group
            var output = Run("DYNAMICPROFILE", "10,283.3333333");
            Assert.Contains("No valid profile alignment group selected!", output);
            Assert.DoesNotContain(ExactEntities<Polyline>(), p => p.GetXDataForApplication("CECS_DynamicVcl") != null);
        }

        // ---------------- tool-tips ----------------
        [Fact]
        public void ProfileToolTipsShowStationElevationAndVerticalCurveData()
        {
            var view = View();
            Run(Tangents);
            Run(TwoCurves);
            DefineProfileAlignment("P1", view);
            var onCurve = VerticalCurves()[0].GetPoint3dAt(25);
            // the design-data tool-tip is switched on in this drawing, then off again at the end
            BellaVan.BellaVan._ToolTip = false;
            var output = Run("(CecsToolTip)", "SELECT", "100,300", "", "SELECT", "50,300", "",
                "SELECT", FormattableString.Invariant($"{onCurve.X},{onCurve.Y}"), "", "(CecsToolTip)");
            Assert.Contains("[tooltip] A1\n[tooltip] Station: 0+050.00 Elev:105.00", output);
            Assert.Contains("[tooltip] Vertical curve data:\n[tooltip] Rv = 200.000\n[tooltip] Tangent = 10.000\n[tooltip] Δi = 10.000%\n[tooltip] Ymax = -0.250", output);
            Assert.Contains("Rv=200.00  Tg=10.00  Ymax=-0.25  Δi=-10.000%  I1=5.000%  I2=-5.000%", output);
        }
    }
}
