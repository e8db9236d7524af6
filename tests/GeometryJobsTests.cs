/*
 * Integration tests for the horizontal alignment commands. Each test feeds a command and its
 * prompt answers, in prompt order, to the host through Run or RunAfter. It then reads the drawing
 * back with ExactEntities and checks the printed output for tooltips, alerts and messages. The
 * shared string arrays build the starting geometry: two tangent lines meeting at (100,0), an arc
 * about the origin, and arcs about points on the x axis below it. Spirals are found as polylines
 * carrying DUCKPLAN XData, and the helpers below read their stored parameters and end vertices.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace ELRILOR.Tests
{
    /// <summary>Horizontal alignment geometry (RalveTro): tangents, spirals, curves between lines and arcs.</summary>
    public class GeometryJobsTests : HostTest
    {
        public GeometryJobsTests(HostFixture fixture) : base(fixture) { }

        // ---------------- shared script helpers ----------------
        const string Licence = "(__ELRILORLicenseON)";
        /// <summary>
        /// 100·cos 45°, so "S45,S45" is the point at 45° on the radius-100 circle about the origin,
        /// the middle of ArcAtOrigin, used as the pick that selects that arc.
        /// </summary>
        const string S45 = "70.71067811865476";
        /// <summary>Line (0,0)-(100,0) and line (100,0)-(200,100): a 45° left turn at (100,0).</summary>
        static readonly string[] TwoTangents = { Licence, "LINE", "0,0", "100,0", "", "LINE", "100,0", "200,100", "" };
        /// <summary>Arc of radius 100 about (0,0) from (100,0) to (0,100).</summary>
        static readonly string[] ArcAtOrigin = { "ARC", "0,100", S45 + "," + S45, "100,0" };
        /// <summary>Arc of radius 100 about (x,0) from (x,-100) to (x-100,0).</summary>
        static string[] ArcBelow(double x) => new[] { "ARC", (x - 100) + ",0", (x - 100 + 29.289321881345245) + ",-" + S45, x + ",-100" };

        /// <summary>(A, R0, R) of a spiral's DUCKPLAN XData.</summary>
        static Point3d Duck(Polyline p) => (Point3d)p.GetXDataForApplication("DUCKPLAN").AsArray()[1].Value;
        /// <summary>
        /// Vertex 0 is where the spiral starts, on the tangent or source side; the last vertex is
        /// where it ends, at the radius R.
        /// </summary>
        static Point3d First(Polyline p) => p.GetPoint3dAt(0);
        static Point3d Last(Polyline p) => p.GetPoint3dAt(p.NumberOfVertices - 1);

        /// <summary>HostTest's Near, to a millimetre unless told.</summary>
        new static void Near(double expected, double actual, double tol = 1e-3) => HostTest.Near(expected, actual, tol);
        /// <summary>
        /// Declared with new so that unqualified Near calls in this class take the 1e-3 default
        /// unless a test passes its own tolerance.
        /// </summary>
        new static void Near(Point3d expected, Point3d actual, double tol = 1e-3) => HostTest.Near(expected, actual, tol);
        /// <summary>The point lies on the circle of the arc.</summary>
        static void OnCircle(Arc a, Point3d p, double tol = 1e-3) => Near(a.Radius, a.Center.DistanceTo(p), tol);
        /// <summary>The end of the arc that lies on the curve c.</summary>
        static Point3d Touch(Arc a, Curve c) =>
            new[] { a.StartPoint, a.EndPoint }.OrderBy(p => c.GetClosestPointTo(p, false).DistanceTo(p)).First();

        // ---------------- TANG ----------------
        [Fact]
        public void TangOnArcDrawsTangentLineAsLongAsTheSidePick()
        {
            // The first pick selects the arc and the second gives the tangent point, both at 45°;
            // the third is the side pick that sets the direction and length.
            RunAfter(ArcAtOrigin, Licence, "TANG", S45 + "," + S45, S45 + "," + S45, "90,50");
            var line = ExactEntities<Line>().Single();
            Near(new Point3d(50 * Math.Sqrt(2), 50 * Math.Sqrt(2), 0), line.StartPoint);
            var side = new Point3d(90, 50, 0);
            // The line runs from the tangent point out to as far as the side pick lies from it.
            Near(line.StartPoint.DistanceTo(side), line.Length);
            // A zero dot product with the (1,1) radius direction means the line is perpendicular
            // to the radius, so it is tangent to the circle at the 45° point.
            Near(0, line.StartPoint.GetVectorTo(line.EndPoint).GetNormal().DotProduct(new Vector3d(1, 1, 0).GetNormal()));
        }

        /// <summary>
        /// SCS builds the spirals first; TANG then picks near the start of the first spiral and
        /// asks for an Arc of radius 200.
        /// </summary>
        [Fact]
        public void TangOnClothoidOffersItsRadiusAndMovesToALargerRadius()
        {
            // Worked tooltip: with A = 50, A² = 2500, and 2500 / 16.54 ≈ 151.12 is the radius of
            // the spiral at the pick.
            var output = RunAfter(TwoTangents, "SCS", "50,0", "150,50", "100", "50", "50", "Yes",
                "TANG", "62.5,0.5", "62.5,0.5", "Arc", "200", "75,10");
            // A²/s at the picked point of the spiral A=50 (s ≈ 16.54 from its start)
            Assert.Contains("[tooltip] R=151.121", output);
            // The first polyline is the first spiral of the SCS; the last arc is the one TANG
            // added.
            var clo = ExactEntities<Polyline>().First();
            var arc = ExactEntities<Arc>().Last();
            Assert.Equal(200, arc.Radius);
            // the circle of the larger radius touches the spiral at the point s = A²/R = 12.5 from its start
            var touch = Touch(arc, clo);
            // The spiral's curvature is s/A², and it equals 1/R at s = A²/R = 2500/200 = 12.5, so
            // the touch point sits at that distance along the spiral.
            Near(12.5, clo.GetDistAtPoint(clo.GetClosestPointTo(touch, false)), 0.05);
            // The touch point must lie on the spiral itself, not just near its projection.
            Near(0, clo.GetClosestPointTo(touch, false).DistanceTo(touch), 0.01);
            // on a spiral turned 90°, touch point and side pick lie either side of angle zero: the arc takes the short way
            Run(Licence, "LINE", "0,0", "0,100", "", "LINE", "0,100", "-100,200", "", "SCS", "0,50", "-50,150", "100", "50", "50", "Yes",
                "TANG", "-0.5,62.5", "-0.5,62.5", "Arc", "200", "-10,40");
            // This second run adds to the same drawing, so the last arc is the one drawn by this
            // run's TANG.
            arc = ExactEntities<Arc>().Last();
            Assert.Equal(200, arc.Radius);
            // Less than half the circumference confirms the short way was taken, not the sweep
            // through the far side.
            Assert.True(arc.Length < Math.PI * arc.Radius);
        }

        // ---------------- ATTACHCLOTHOID ----------------
        [Fact]
        public void AttachClothoidToLineDrawsSpiralWithDuckplanAndItsArc()
        {
            // The arguments are the pick on the line, the answer 2, a pick just above the line and
            // a final pick that sets the spiral.
            var output = Run(Licence, "LINE", "0,0", "200,0", "", "ATTACHCLOTHOID", "100,0", "2", "100,3", "150,10");
            Assert.Contains("[tooltip] A=35.000 R=17.500", output);
            var clo = ExactEntities<Polyline>().Single();
            // A is stored negative here while the tooltip shows 35; R0 is 0 because a spiral
            // leaving a line starts straight.
            Assert.Equal(new Point3d(-35, 0, 17.5), Duck(clo));
            // XData can only be attached under a registered application name, so DUCKPLAN must be
            // in the RegAppTable.
            Assert.True(InTransaction((tr, db) => ((RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead)).Has("DUCKPLAN")));
            Near(new Point3d(100, 0, 0), First(clo));
            // L = A²/R = 1225 / 17.5 = 70.
            Near(35 * 35 / 17.5, clo.Length, 0.05);
            // picked above the line, the spiral toward its end bends up: L = 70, turned L/2R = 2, end by the Fresnel integrals
            Near(new Point3d(146.7318, 34.9168, 0), Last(clo));
            var arc = ExactEntities<Arc>().Single();
            Assert.Equal(17.5, arc.Radius);
            // the arc starts where the spiral ends and turns on through L/R
            Near(Last(clo), arc.StartPoint);
            // The arc sweeps L/R = 70 / 17.5 = 4 radians.
            Near(4, arc.EndAngle - arc.StartAngle);
        }

        [Fact]
        public void AttachClothoidPreviewShowsTheSpiralItDrawsAndPlainPolylinesGetNone()
        {
            // The first ATTACHCLOTHOID uses an arc as its source; the second picks a plain
            // polyline with no DUCKPLAN.
            var output = RunAfter(ArcAtOrigin, Licence, "ATTACHCLOTHOID", S45 + "," + S45, "0", "72,72", "60,90",
                "PLINE", "0,-10", "100,-10", "", "ATTACHCLOTHOID", "50,-10", "60,-9");
            // 1.84 off the arc: the preview and the spiral both take A = 20
            Assert.Contains("[tooltip] A=20.000 R=100.000", output);
            // The plain PLINE is also a Polyline, so the spiral is told apart by its XData.
            var clo = ExactEntities<Polyline>().Single(p => p.GetXDataForApplication("DUCKPLAN") != null);
            Assert.Equal(20, Duck(clo).X);
            // The spiral ends at the picked point on the arc and runs in toward it from the side
            // that was picked.
            Near(new Point3d(50 * Math.Sqrt(2), 50 * Math.Sqrt(2), 0), Last(clo));
            // it comes in from the side picked: L = 4 back along the arc's clockwise tangent, turned 0.02 (x 3.99984, y 0.02667)
            Near(new Point3d(67.8448, 73.5011, 0), First(clo));
            // no arc is added for an arc source, nothing for a polyline without DUCKPLAN
            Assert.Single(ExactEntities<Arc>());
            // Two polylines, the spiral and the plain one, so the second ATTACHCLOTHOID drew
            // nothing.
            Assert.Equal(2, ExactEntities<Polyline>().Length);
        }

        // ---------------- ATTACHARC ----------------
        [Fact]
        public void AttachArcToLineRoundsTheRadiusToTheStep()
        {
            // The empty answer takes the default radius step; the pick at (53,8) sets the touch
            // point x = 53 on the line.
            var output = Run(Licence, "LINE", "0,0", "200,0", "", "ATTACHARC", "50,0", "", "53,8", "60,10");
            Assert.Contains("[tooltip] R=10.000", output);
            var arc = ExactEntities<Arc>().Single();
            // Radius 10 above the touch point (53,0) puts the centre at (53,10).
            Near(new Point3d(53, 10, 0), arc.Center);
            Assert.Equal(10, arc.Radius);
            // Angle 1.5π is the bottom of the circle, the touch point on the line. Angle 0 is
            // (63,10), so the arc runs a quarter turn counterclockwise.
            Near(1.5 * Math.PI, arc.StartAngle);
            Near(0, arc.EndAngle);
        }

        [Fact]
        public void AttachArcToClothoidTouchesItAtTheRoundedRadius()
        {
            // The line and spiral are those of the ATTACHCLOTHOID test. ATTACHARC picks the spiral
            // near its start and answers 10 for the radius step.
            Run(Licence, "LINE", "0,0", "200,0", "", "ATTACHCLOTHOID", "100,0", "2", "100,3", "150,10",
                "ATTACHARC", "103.375,0.005", "10", "110,1", "120,10");
            var clo = ExactEntities<Polyline>().Single();
            var arc = ExactEntities<Arc>().Last();
            // radius 122.6 at the pick, rounded up to the step of 10
            Assert.Equal(130, arc.Radius);
            var touch = Touch(arc, clo);
            // The arc touches the spiral where its radius equals the arc's: s = A²/R = 1225 / 130
            // ≈ 9.42.
            Near(35 * 35 / 130.0, clo.GetDistAtPoint(clo.GetClosestPointTo(touch, false)), 0.05);
            Near(0, clo.GetClosestPointTo(touch, false).DistanceTo(touch), 0.01);
        }

        // ---------------- SCS, FREESCS, PCP ----------------
        [Fact]
        public void ScsDrawsSpiralsArcAndTrimsTheTangents()
        {
            // After the two tangent picks, R = 100 is given, then the spiral lengths under the
            // Length option. Yes asks for the tangents to be trimmed.
            RunAfter(TwoTangents, "SCS", "50,0", "150,50", "100", "Length", "25", "50", "Yes");
            var clo = ExactEntities<Polyline>();
            // Both spirals carry |A| = 50 and R = 100, the first with a negative A and the second
            // with a positive one.
            Assert.Equal(new Point3d(-50, 0, 100), Duck(clo[0]));
            Assert.Equal(new Point3d(50, 0, 100), Duck(clo[1]));
            var arc = ExactEntities<Arc>().Single();
            Assert.Equal(100, arc.Radius);
            Near(new Point3d(58.4708, 100.2603, 0), arc.Center, 1e-4);
            // Each spiral ends on the arc's circle, where it hands over to the arc.
            OnCircle(arc, Last(clo[0]));
            OnCircle(arc, Last(clo[1]));
            var lines = ExactEntities<Line>();
            // The tangents are trimmed back so the first line ends where the first spiral starts
            // and the second line starts where the second spiral starts.
            Near(First(clo[0]), lines[0].EndPoint);
            Near(First(clo[1]), lines[1].StartPoint);
            Near(new Point3d(45.9773, 0, 0), lines[0].EndPoint, 1e-4);
        }

        [Fact]
        public void ScsAlertsForParallelTangentsAndTooLongSpiralsAndFitsSymmetricSpiralsForNegativeA2()
        {
            // Three runs in one drawing. Spirals of 200 and 200 are too long for R = 100. The
            // lines y = 0 and y = 10 are parallel. A second spiral parameter of -1 asks for a
            // symmetric fit.
            var output = RunAfter(TwoTangents,
                "SCS", "50,0", "150,50", "100", "200", "200",
                "LINE", "0,10", "100,10", "", "SCS", "50,0", "50,10",
                "SCS", "50,0", "150,50", "100", "50", "-1", "No");
            Assert.Contains("** ALERT: No solution possible!", output);
            Assert.Contains("** ALERT: No intersection point for selected tangents!", output);
            // A² = γR² for both spirals: together they turn the whole 45°, they meet and no arc is left
            var clo = ExactEntities<Polyline>();
            Assert.Equal(2, clo.Length);
            // With γ = π/4 for the 45° turn, A = √γ·R = 0.8862 · 100 ≈ 88.62, shown by the first
            // spiral's negative stored A.
            Near(Math.Sqrt(Math.PI / 4) * 100, -Duck(clo[0]).X);
            // The two spiral ends coincide, so the spirals meet with no arc between them.
            Near(Last(clo[0]), Last(clo[1]), 1e-6);
            Assert.Empty(ExactEntities<Arc>());
        }

        [Fact]
        public void FreeScsTakesRadiusAndSpiralsFromThePickedPoint()
        {
            // The answers are a radius step of 5, the ratio 0.5 between A and R, the point (97,7)
            // that sets the radius, and No.
            var output = RunAfter(TwoTangents, "FREESCS", "50,0.2", "150,49.8", "5", "0.5", "97,7", "No");
            // 7.6 from the vertex: R = 92.4 snapped down to 90, A = 0.5·R
            Assert.Contains("[tooltip] R=90, A1=45, A2=45", output);
            var clo = ExactEntities<Polyline>();
            Assert.Equal(new Point3d(-45, 0, 90), Duck(clo[0]));
            var arc = ExactEntities<Arc>().Single();
            Assert.Equal(90, arc.Radius);
            OnCircle(arc, Last(clo[0]));
            OnCircle(arc, Last(clo[1]));
            // The first tangent still ends at the vertex (100,0); unlike the SCS run answered Yes,
            // it is not trimmed to the spiral start.
            Near(new Point3d(100, 0, 0), ExactEntities<Line>()[0].EndPoint);
        }

        [Fact]
        public void PcpDrawsCubicParabolasArcAndTrimsTheTangents()
        {
            // Same tangents and radius as the SCS test, with 20 and 20 for the two cubic
            // parabolas.
            RunAfter(TwoTangents, "PCP", "50,0", "150,50", "100", "20", "20", "Yes");
            var par = ExactEntities<Polyline>();
            Assert.Equal(2, par.Length);
            var xd = par[0].GetXDataForApplication("DUCKPLAN").AsArray();
            // The stored value is -√2000 ≈ -44.72, which is √(20·100) for a length of 20 and R =
            // 100.
            Near(-Math.Sqrt(2000), Duck(par[0]).X);
            Assert.Equal(0.1, ((Point3d)xd[2].Value).Z);
            var arc = ExactEntities<Arc>().Single();
            // The centre differs slightly from the spiral SCS (58.4708, 100.2603), so the
            // parabolas shift the arc differently.
            Near(new Point3d(58.5094, 100.1671, 0), arc.Center, 1e-4);
            OnCircle(arc, Last(par[0]));
            OnCircle(arc, Last(par[1]));
            var lines = ExactEntities<Line>();
            Near(First(par[0]), lines[0].EndPoint);
            Near(First(par[1]), lines[1].StartPoint);
            // The first tangent is trimmed to x ≈ 48.49, further out than the 45.98 of the spiral
            // case.
            Near(new Point3d(48.4928, 0, 0), lines[0].EndPoint, 1e-4);
        }

        // ---------------- REVCURVE, FREEREVCURVE, STS ----------------
        [Fact]
        public void RevCurveJoinsArcsApartWithTwoSpirals()
        {
            // The two circles have radius 100 and centres (0,0) and (250,0), so they lie 50 apart.
            // The two empty answers accept the proposed defaults.
            var output = RunAfter(ArcAtOrigin.Concat(ArcBelow(250)).ToArray(), Licence,
                "REVCURVE", S45 + "," + S45, "179.28932188134524,-" + S45, "", "");
            // The proposed default A is the same 114.4407 that CLOPARAM? reports for this pair.
            Assert.Contains("A1 [Length] <114.4407>", output);
            Assert.Contains("REVERSE curve construction!", output);
            var clo = ExactEntities<Polyline>();
            Near(-114.4407, Duck(clo[0]).X, 1e-4);
            // Both spirals start at the same point, the inflection point between the opposite
            // bends.
            Near(First(clo[0]), First(clo[1]), 1e-6);
            var arcs = ExactEntities<Arc>();
            OnCircle(arcs[0], Last(clo[0]));
            OnCircle(arcs[1], Last(clo[1]));
            // Each arc now starts where its spiral ends, so the arcs were trimmed back to the
            // spirals.
            Near(Last(clo[0]), arcs[0].StartPoint);
            Near(Last(clo[1]), arcs[1].StartPoint);
            // The second arc keeps its centre; only its extent changes.
            Near(new Point3d(250, 0, 0), arcs[1].Center);
        }

        [Fact]
        public void RevCurveJoinsNestedArcsWithOneSpiralAndRejectsCrossingArcs()
        {
            // Radius 200 about (0,0), and radius 100 about (99,0). The second circle lies inside
            // the first because 99 + 100 < 200.
            var output = Run(Licence, "ARC", "200,0", "141.4213562373095,141.4213562373095", "0,200",
                "ARC", "99,-100", "169.71067811865476,-" + S45, "199,0",
                "REVCURVE", "141.4213562373095,141.4213562373095", "169.71067811865476,-" + S45, "");
            Assert.Contains("COMPOUND curve construction!", output);
            var clo = ExactEntities<Polyline>().Single();
            // For a spiral between two arcs, R0 and R hold the two radii, 200 and 100.
            Assert.Equal(200, Duck(clo).Y);
            Assert.Equal(100, Duck(clo).Z);
            var arcs = ExactEntities<Arc>();
            // The single spiral runs from the start of the large arc to the end of the small one.
            Near(First(clo), arcs[0].StartPoint);
            Near(Last(clo), arcs[1].EndPoint);

            // Radius 100 about (400,0) and about (450,0); the circles cross, so neither
            // construction applies.
            output = Run("ARC", "300,0", "400,100", "500,0", "ARC", "350,0", "450,100", "550,0",
                "REVCURVE", "400,100", "450,100", "");
            // The proposed A drops to 0 for the crossing pair.
            Assert.Contains("A1 [Length] <0>", output);
            Assert.Contains("Selected ARCs does not meet the criteria for reverse nor compund curve!", output);
            // The drawing is not reset between runs, so the one polyline is the spiral from the
            // first part; the crossing pair added none.
            Assert.Single(ExactEntities<Polyline>());
        }

        [Fact]
        public void FreeRevCurveMovesTheFloatingArcToThePickedSpiral()
        {
            // After the two arc picks, (250,0) picks the floating arc, 10 is the step and (260,0)
            // the cursor that sets the spiral.
            var output = RunAfter(ArcAtOrigin.Concat(ArcBelow(250)).ToArray(), Licence,
                "FREEREVCURVE", S45 + "," + S45, "179.28932188134524,-" + S45, "250,0", "10", "260,0");
            Assert.Contains("[tooltip] A1 = A2 = 120.00", output);
            var clo = ExactEntities<Polyline>();
            Near(-120, Duck(clo[0]).X);
            var arcs = ExactEntities<Arc>();
            // The floating arc's centre moves along the x axis from (250,0) to about (259.05,0),
            // so that spirals of A = 120 fit the new gap.
            Near(new Point3d(259.0537, 0, 0), arcs[1].Center, 1e-4);
            OnCircle(arcs[0], Last(clo[0]));
            OnCircle(arcs[1], Last(clo[1]));
        }

        [Fact]
        public void StsDrawsSpiralsTheTangentBetweenAndTrimsBothArcs()
        {
            // The answers are the two arc picks, then 40 and 40 for the spirals.
            var output = RunAfter(ArcAtOrigin.Concat(ArcBelow(400)).ToArray(), Licence,
                "STS", S45 + "," + S45, "329.28932188134524,-" + S45, "40", "40");
            Assert.Contains("Tangent length = 330.290", output);
            var clo = ExactEntities<Polyline>();
            var line = ExactEntities<Line>().Single();
            // The tangent line runs from the start of the first spiral to the start of the second.
            Near(First(clo[0]), line.StartPoint);
            Near(First(clo[1]), line.EndPoint);
            var arcs = ExactEntities<Arc>();
            Near(Last(clo[0]), arcs[0].StartPoint);
            Near(Last(clo[1]), arcs[1].StartPoint);
            // Length, then Escape at the L1 prompt, ends STS: no spiral, the arcs untrimmed
            AcadHost.Host.NewDrawing();
            RunAfter(ArcAtOrigin.Concat(ArcBelow(400)).ToArray(), Licence, "STS", S45 + "," + S45, "329.28932188134524,-" + S45, "Length", "*Cancel*", "40");
            Assert.Empty(ExactEntities<Polyline>());
            // Start angle 0 means the arc about the origin still starts at (100,0), so no trimming
            // happened.
            Near(0, ExactEntities<Arc>()[0].StartAngle);
        }

        // ---------------- TSC, FREETSC, CLOPARAM? ----------------
        [Fact]
        public void TscJoinsLineAndArcWithTheProposedSpiral()
        {
            // The line y = 105 runs 5 above the top of the radius-100 circle. TSC picks the arc,
            // then the line, and the empty answer accepts the proposed A.
            var output = RunAfter(ArcAtOrigin, Licence, "LINE", "-200,105", "100,105", "", "TSC", S45 + "," + S45, "-150,105", "");
            Assert.Contains("A = <104.947>", output);
            var clo = ExactEntities<Polyline>().Single();
            var line = ExactEntities<Line>().Single();
            var arc = ExactEntities<Arc>().Single();
            // The line keeps its start and is trimmed so that it ends where the spiral starts.
            Near(First(clo), line.EndPoint);
            Near(new Point3d(-200, 105, 0), line.StartPoint);
            Near(Last(clo), arc.EndPoint);
            // The arc's start stays at angle 0, (100,0); only its end moves to meet the spiral.
            Near(0, arc.StartAngle % (2 * Math.PI), 1e-6);
        }

        [Fact]
        public void FreeTscMovesTheArcSoTheSteppedSpiralFits()
        {
            // FREETSC picks the line first, then the arc, then a step of 10 and the cursor
            // (0.5,104).
            var output = RunAfter(ArcAtOrigin, Licence, "LINE", "-200,105", "100,105", "",
                "FREETSC", "-150,105", S45 + "," + S45, "10", "0.5,104");
            Assert.Contains("[tooltip] A=100.00, L=100.00", output);
            var arc = ExactEntities<Arc>().Single();
            var clo = ExactEntities<Polyline>().Single();
            // A = 100 with R = 100 gives L = A²/R = 100, as the tooltip shows.
            Assert.Equal(100, Duck(clo).X);
            // the centre keeps the cursor's x and lies R + shift below the line
            Near(0.5, arc.Center.X);
            // The shift is close to the first-order estimate L²/24R = 10000 / 2400 ≈ 4.17.
            Near(105 - 100 - 4.1296, arc.Center.Y, 1e-3);
            Near(First(clo), ExactEntities<Line>().Single().EndPoint);
            Near(Last(clo), arc.EndPoint);
        }

        [Fact]
        public void CloParamPrintsTheParameterBetweenArcAndLineOrArc()
        {
            // CLOPARAM? runs here without the Licence answer. The regex captures A and L from the
            // printed line.
            var output = RunAfter(ArcAtOrigin, "LINE", "-200,105", "100,105", "", "CLOPARAM?", S45 + "," + S45, "-150,105");
            var m = Regex.Match(output, @"A=([\d.]+)   L= ([\d.]+)");
            // the spiral whose shift equals the 5 between line and circle, L = A²/R
            Near(104.9470, double.Parse(m.Groups[1].Value), 1e-4);
            // L = A²/R = 104.947² / 100 ≈ 110.14.
            Near(110.1387, double.Parse(m.Groups[2].Value), 1e-4);
            // The arc pair that is 50 apart gives the same A that REVCURVE proposes for it.
            output = Run(ArcBelow(250).Concat(new[] { "CLOPARAM?", S45 + "," + S45, "179.28932188134524,-" + S45 }).ToArray());
            Near(114.4407, double.Parse(Regex.Match(output, @"A=([\d.]+)").Groups[1].Value), 1e-4);
            // CLOPARAM? only prints, so no spiral is added.
            Assert.Empty(ExactEntities<Polyline>());
        }

        // ---------------- 3ARCCURVE ----------------
        [Fact]
        public void ThreeArcCurveDrawsArcsTwoOneThreeAndSplitsTheTangents()
        {
            // TwoTangents without its first entry, Licence. The answer 10 is the base radius,
            // giving the 2R, R and 3R arcs.
            var output = Run(TwoTangents.Skip(1).Concat(new[] { "3ARCCURVE", "50,0", "150,50", "10" }).ToArray());
            Assert.Contains("3 center curve R1:R2:R3=20.00:10.00:30.00", output);
            var arcs = ExactEntities<Arc>();
            Assert.Equal(new[] { 20.0, 10, 30 }, arcs.Select(a => a.Radius));
            Near(arcs[0].EndPoint, arcs[1].StartPoint);
            // The looser 0.01 tolerance allows for the gap where the middle and last arcs meet.
            Near(arcs[1].EndPoint, arcs[2].StartPoint, 0.01);
            var lines = ExactEntities<Line>();
            // Each tangent is split in two at the curve. The pieces next to the curve end at its
            // ends, and the others end at (100,0) and (200,100).
            Assert.Equal(4, lines.Length);
            Near(arcs[0].StartPoint, lines[0].EndPoint);
            Near(arcs[2].EndPoint, lines[1].EndPoint);
            Near(new Point3d(100, 0, 0), lines[2].EndPoint);
            Near(new Point3d(200, 100, 0), lines[3].EndPoint);
        }

        [Fact]
        public void ThreeArcCurveSplitsArcAndPolylineTangentsAndSkipsParallelOnes()
        {
            // The tangents are an arc and a polyline, with base radius 10. A pair of parallel
            // lines follows, with an empty answer.
            var output = Run("ARC", "-198.6693,-19.9334", "165,-13.7", "198.6693,-19.9334", "PLINE", "165,-15", "250,70", "",
                "3ARCCURVE", "100,-5.0126", "220,40", "10",
                "LINE", "0,100", "100,100", "", "LINE", "0,110", "100,110", "", "3ARCCURVE", "50,100", "50,110", "");
            // The parallel pair must be skipped without an unhandled exception.
            Assert.DoesNotContain("Unhandled", output);
            var arcs = ExactEntities<Arc>();
            // Five arcs: the tangent arc cut in two, plus the three new ones. The parallel lines
            // add none.
            Assert.Equal(5, arcs.Length);
            // picked 66 and 76 from the corner: the 2R arc starts on the tangent arc 9.0699 before the point where
            // its tangent there meets the polyline, the 3R arc ends 11.5900 after it (deflection 0.9434, by hand)
            Near(new Point3d(157.1918, -12.4242, 0), arcs[0].EndPoint);
            Near(new Point3d(174.3441, -5.6559, 0), arcs[3].EndPoint);
            Near(arcs[2].EndPoint, arcs[3].StartPoint, 0.01);
            // the tangent arc is cut where the 2R arc starts; the new piece keeps its far end
            Near(arcs[1].StartPoint, arcs[0].EndPoint);
            // The far piece of the tangent arc starts at the angle where the first piece ends, so
            // together they still cover the whole original arc.
            Near(arcs[0].EndAngle, arcs[4].StartAngle, 1e-9);
            var pl = ExactEntities<Polyline>();
            // The polyline tangent is split at the end of the 3R arc into two polylines, and the
            // second keeps the far end (250,70).
            Assert.Equal(2, pl.Length);
            Near(arcs[3].EndPoint, Last(pl[0]));
            Near(Last(pl[0]), First(pl[1]));
            Near(new Point3d(250, 70, 0), Last(pl[1]));
        }

        // ---------------- INTERSECTIONDESIGN, ludaclo ----------------
        [Fact]
        public void IntersectionDesignOpensItsDialogAndLeavesTheDrawing()
        {
            // A listing of the drawing before the dialog, compared afterwards to show nothing
            // changed.
            var before = Listing();
            var output = Run("INTERSECTIONDESIGN", "@OK");
            Assert.Contains("[dialog] Intersection design (IntersectionDesign) closed: OK", output);
            Assert.Equal(before, Listing());
        }

        [Fact]
        public void LudacloDragsThePolylineToThePointAndTurnsIt()
        {
            // The answers select the polyline at (5,0), answer A, confirm the dialog with OK, and
            // drop the polyline at (50,50).
            var output = Run("PLINE", "0,0", "10,0", "10,10", "", "ludaclo", "5,0", "A", "@OK", "50,50");
            Assert.Contains("[message] Change A parameter:", output);
            Assert.Contains("Jeeee2!", output);
            var pl = ExactEntities<Polyline>().Single();
            // The start vertex (0,0) is moved to the picked point (50,50).
            Near(new Point3d(50, 50, 0), First(pl));
            // The last vertex (10,10) becomes (60,60) after the move and is then turned 0.05
            // radians about the new start.
            var rot = Matrix3d.Rotation(0.05, Vector3d.ZAxis, new Point3d(50, 50, 0));
            Near(new Point3d(60, 60, 0).TransformBy(rot), Last(pl));
        }

        // ---------------- SURFMAN ----------------
        [Fact]
        public void SurfaceManagerEditorMenusWithNoSurfaceInTheListDoNothing()
        {
            // The editor menus are opened with no surface in the list and then left through Quit.
            var output = Run(Licence, "SURFMAN", "@Surface editor", "@Fit breaklines", "@Quit");
            Assert.DoesNotContain("Exception", output);
            // No surface was selected, so no message about one should appear.
            Assert.DoesNotContain("Selected surface", output);
        }
    }
}
