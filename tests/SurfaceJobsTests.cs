/*
 * Drives the host through scripted command lines and checks the terrain-surface commands by
 * reading back the drawing, the ELRILOR_Surfaces record and the printed output. Each test
 * assembles a script from shared arrays and helpers such as Terrain, TwoFaces, TinFromFile, Bowl
 * and Pit, then passes it to Run or RunAll. Entries beginning with @ address dialog controls and
 * menu items by name or caption, and the other entries are typed at the prompt. Several tests
 * continue one session across Run calls, so a manager dialog left open by one script takes the @
 * entries of the next. TerrainZ and Area2d give independent expected heights and plan areas, which
 * the tests compare with what the commands produced.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AcadHost;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using LorraLix;
using Xunit;

namespace ELRILOR.Tests
{
    /// <summary>Terrain surfaces (LorraLix SurfaceCmd, SurfaceManager): TIN, points on surfaces, contours, grids, the
    /// surface manager's menus and buttons, the diagnostic commands and the point-monitor tool-tips.</summary>
    public class SurfaceJobsTests : HostTest
    {
        /// <summary>
        /// Passes the xUnit fixture on to the HostTest base, which supplies Run, Record, Entities
        /// and the other helpers used below.
        /// </summary>
        public SurfaceJobsTests(HostFixture fixture) : base(fixture) { }

        // ---------------- shared script helpers ----------------
        /// <summary>Five points, BUILDTIN from the selection, stored as Terrain and drawn: four triangles around the peak
        /// (5,5,20): T1 (0,0,10)(10,0,12)(5,5,20) below, T2 (0,0,10)(5,5,20)(0,10,11) left, and two more.</summary>
        static readonly string[] Terrain =
        {
            "(__ELRILORLicenseON)",
            "POINT", "0,0,10", "POINT", "10,0,12", "POINT", "10,10,14", "POINT", "0,10,11", "POINT", "5,5,20",
            "BUILDTIN", "@OK", "W -1,-1 11,11", "", "@comboBox1=Terrain", "@OK", "Yes",
        };

        /// <summary>The height of Terrain: T1 below (y&lt;x, x+y&lt;10), T2 left, the right face, the top face.</summary>
        static double TerrainZ(double x, double y) => y < x ? (x + y < 10 ? 10 + 0.2 * x + 1.8 * y : 26 - 1.4 * x + 0.2 * y)
            : (x + y < 10 ? 10 + 1.9 * x + 0.1 * y : 26 + 0.3 * x - 1.5 * y);

        /// <summary>T1 and T2 of Terrain as plain 3D faces.</summary>
        static readonly string[] TwoFaces = { "3DFACE", "0,0,10", "10,0,12", "5,5,20", "", "3DFACE", "0,0,10", "5,5,20", "0,10,11", "" };

        /// <summary>Script lines that build the surface name from a point file written now (PointNo,X,Y,Z,Description).</summary>
        static string[] TinFromFile(string name, params string[] rows) => TinFromFile(name, false, rows);

        /// <summary>
        /// Writes the point file first, because the returned script only names its full path and
        /// BUILDTIN reads it when the script runs. The draw flag picks the final answer: Yes draws
        /// the new surface, No only stores it.
        /// </summary>
        static string[] TinFromFile(string name, bool draw, params string[] rows)
        {
            // Rows are numbered from 1 and given the description P, so the first row "0,0,10" is
            // written as "1,0,0,10,P".
            File.WriteAllLines(name + ".dat", rows.Select((r, i) => (i + 1) + "," + r + ",P"));
            // The order matters: choose the file source, confirm, give the path, name the surface
            // after the file, confirm, then answer the draw question.
            return new[] { "BUILDTIN", "@radioButtonFile", "@OK", Path.GetFullPath(name + ".dat"), "@comboBox1=" + name, "@OK", draw ? "Yes" : "No" };
        }

        /// <summary>A 4×4 grid at 10 spacing on a bowl whose lowest vertex is (10,10,10.4), and one point east at
        /// (45,15,25): 21 triangles, two of them with an edge longer than 20.</summary>
        static string[] Bowl(bool draw = false)
        {
            // Heights follow 10 + ((x-12)² + (y-14)²)/50, written with two decimals in the
            // invariant culture. At (10,10) this gives 10 + (4+16)/50 = 10.40, and at (20,10) it
            // gives 11.60, so the grid vertex nearest (12,14) is the lowest.
            var rows = (from y in new[] { 0, 10, 20, 30 } from x in new[] { 0, 10, 20, 30 }
                        select x + "," + y + "," + (10 + ((x - 12) * (x - 12) + (y - 14) * (y - 14)) / 50.0).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)).ToList();
            // The 16 grid points give 18 triangles. The east point (45,15,25) joins the four x=30
            // vertices in 3 more, for 21. Its edges to (30,0) and (30,30) are about 21.2 long,
            // which makes the two edges longer than 20.
            rows.Add("45,15,25");
            return TinFromFile("Bowl", draw, rows.ToArray());
        }

        /// <summary>A stored 10×10 square at 3 sinking to -7.3 at its centre: contours at step 2 are rings from -6 to 2.</summary>
        static string[] Pit() => TinFromFile("Pit", "0,0,3", "10,0,3", "10,10,3", "0,10,3", "5,5,-7.3");

        /// <summary>
        /// Joins the script pieces through Lines and runs them as one script, so a surface built by
        /// one piece is already stored when the next piece runs.
        /// </summary>
        static string RunAll(params string[][] parts) => Run(Lines(parts));

        /// <summary>The triangles of stored surface name (three points each), null when there is no such record.</summary>
        static Point3d[][] Surface(string name)
        {
            // The null-conditional yields null when Record finds no entry, and that null is passed
            // on instead of an empty array.
            var v = Record("ELRILOR_Surfaces", name)?.Select(t => (Point3d)t.Value).ToArray();
            // Groups the flat point list in consecutive threes, one triangle each. Integer
            // division drops any trailing one or two points.
            return v == null ? null : Enumerable.Range(0, v.Length / 3).Select(i => new[] { v[3 * i], v[3 * i + 1], v[3 * i + 2] }).ToArray();
        }

        /// <summary>
        /// Opens each attribute reference read-only inside a transaction and formats it as
        /// Tag=TextString in collection order, which the tests compare as an ordered array.
        /// </summary>
        static string[] Attributes(BlockReference br) => InTransaction((tr, db) =>
            br.AttributeCollection.Cast<ObjectId>().Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForRead))
              .Select(a => a.Tag + "=" + a.TextString).ToArray());

        /// <summary>
        /// Half the absolute cross product of two edges in plan, with Z ignored. For
        /// (0,0)(100,0)(50,1) it gives |100·1 − 50·0|/2 = 50.
        /// </summary>
        static double Area2d(Point3d[] t) => Math.Abs((t[1].X - t[0].X) * (t[2].Y - t[0].Y) - (t[2].X - t[0].X) * (t[1].Y - t[0].Y)) / 2;

        // ---------------- BUILDTIN, INSERTPOINTS ----------------
        [Fact]
        public void BuildTinFromSelectedPointsStoresTrianglesAndDrawsThemAsGroup()
        {
            // Terrain covers the 10×10 square from (0,0) to (10,10), so its four triangles must
            // add up to a plan area of exactly 100.
            Run(Terrain);
            var tin = Surface("Terrain");
            Assert.Equal(4, tin.Length);
            Assert.All(tin, t => Assert.Contains(new Point3d(5, 5, 20), t));
            Assert.Equal(100, tin.Sum(Area2d), 6);
            var g = GroupsWithMembers("CS__Surface;Name=Terrain").Single();
            // Item 1 of the group's ELRILOR__Surface xdata holds the surface name.
            Assert.Equal("Terrain", g.group.GetXDataForApplication("ELRILOR__Surface").AsArray()[1].Value);
            Assert.Equal(4, g.members.OfType<Face>().Count());

            // a long thin strip keeps its thin hull triangle (0,0)(100,0)(50,1) of area 50
            Run(TinFromFile("Strip", "0,0,0", "100,0,0", "100,20,0", "0,20,0", "50,1,0"));
            // The strip's hull is 100 by 20. Its plan area reaches 2000 only if the thin bottom
            // triangle is kept alongside the others.
            Assert.Equal(2000, Surface("Strip").Sum(Area2d), 6);
        }

        [Fact]
        public void BuildTinFromBlocksAndPolylineKeepsElevationRangeAndDrawsFacesWhenUnnamed()
        {
            Support("ptsblk");
            // The fifth row sits at Z 99, above the maximum of 50 set in the dialog below, so it
            // must not become a vertex.
            File.WriteAllLines("blk.csv", new[] { "1,0,0,10,A", "2,10,0,12,B", "3,10,10,14,C", "4,0,10,11,D", "5,5,5,99,X" });
            // INSERTPOINTS places the file points as blocks, and 3DPOLY adds a two-vertex polyline
            // across the square. BUILDTIN then reads only blocks and polylines. The naming dialog
            // is cancelled, but the following Yes still draws the faces.
            Run("(__ELRILORLicenseON)", "INSERTPOINTS", "@OK", Path.GetFullPath("blk.csv"), "2",
                "3DPOLY", "0,5,8", "10,5,13", "",
                "BUILDTIN", "@checkBoxPoints=false", "@checkBoxBlocks=true", "@checkBoxPolylines=true", "@textBoxMax=50", "@OK",
                "W -1,-1 11,11", "", "@Cancel", "Yes");
            var faces = Entities<Face>();
            Assert.Equal(4, faces.Length);
            var vertices = faces.SelectMany(f => new[] { f.GetVertexAt(0), f.GetVertexAt(1), f.GetVertexAt(2) }).Distinct().ToList();
            // The six distinct vertices are the four blocks up to Z 14 plus the two polyline ends
            // (0,5,8) and (10,5,13).
            Assert.Equal(6, vertices.Count);
            Assert.Contains(new Point3d(0, 5, 8), vertices);
            Assert.DoesNotContain(vertices, p => p.Z > 50);
            Assert.Null(Surface("Terrain"));
            // The unnamed faces are drawn loose: the one surface group with an empty name has no
            // members.
            Assert.Empty(GroupsWithMembers("CS__Surface;Name=").Single().members);
        }

        [Fact]
        public void InsertPointsPlacesPointBlocksWithAttributesAndXData()
        {
            Support("ptsblk");
            File.WriteAllLines("pts.csv", new[] { "1,100,200,10.5,TREE", "2,110,200,11.257,POLE" });
            // The final 2 answers a prompt after the file path. The assertions below only check
            // the result, two blocks placed from the two rows.
            var output = Run("INSERTPOINTS", "@OK", Path.GetFullPath("pts.csv"), "2");
            Assert.Contains("2 points found in selected file!", output);
            var blocks = Entities<BlockReference>();
            Assert.Equal(2, blocks.Length);
            // blocks[1] is the second row of the file, with its full three-decimal height kept in
            // the insertion point.
            Assert.Equal(new Point3d(110, 200, 11.257), blocks[1].Position);
            Assert.Equal(0.1, blocks[1].ScaleFactors.X);
            // ELEV shows the height rounded to two decimals (11.257 becomes 11.26), while NUM and
            // DESC copy the file's first and last columns.
            Assert.Equal(new[] { "ELEV=11.26", "NUM=2", "DESC=POLE" }, Attributes(blocks[1]));
            var xd = blocks[1].GetXDataForApplication("ELRILOR_COGOPoints").AsArray();
            Assert.Equal("2", xd[1].Value);
            // Item 1 of the ELRILOR_COGOPoints xdata is the point number as text, and item 2 the
            // unrounded position.
            Assert.Equal(new Point3d(110, 200, 11.257), xd[2].Value);
        }

        // ---------------- points on surfaces and planes ----------------
        [Fact]
        public void PointOnSurfaceTakesStoredSurfaceOrSelectedFacesAndStopsOffSurface()
        {
            // The first PTONSURFACE uses the stored surface and picks 5,2, then 5,5, then 20,20,
            // which lies off the surface. The second cancels the surface dialog, selects the drawn
            // faces by window instead and picks 2,5.
            var output = RunAll(Terrain, new[] { "PTONSURFACE", "@OK", "5,2", "5,5", "20,20", "PTONSURFACE", "*Cancel*", "W -1,-1 11,11", "", "2,5", "" });
            // T1 holds for (5,2) since y<x and x+y<10: 10 + 0.2·5 + 1.8·2 = 14.6.
            Assert.Contains("X:5.000, Y:2.000, Z:14.600", output);
            // a point on a vertex lies on the circle of each triangle around it
            Assert.Contains("X:5.000, Y:5.000, Z:20.000", output);
            Assert.Contains("No projection!", output);
            Assert.Contains("X:2.000, Y:5.000, Z:14.300", output);
            // The first five points are the ones the Terrain script drew, so Skip(5) leaves only
            // the projected points. Rounding Z to 9 places absorbs floating-point error.
            var added = Entities<DBPoint>().Skip(5).Select(p => p.Position).ToArray();
            Assert.Equal(new[] { new Point3d(5, 2, 14.6), new Point3d(5, 5, 20), new Point3d(2, 5, 14.3) }, added.Select(p => new Point3d(p.X, p.Y, Math.Round(p.Z, 9))));
        }

        [Fact]
        public void PointOnPlaneProjectsOntoThePickedFacePlaneEvenOutsideIt()
        {
            var output = RunAll(Terrain, new[] { "PTONPLANE", "5,0.1", "3,1", "20,1", "" });
            // The face picked at 5,0.1 is T1, and (3,1) on its plane gives 10 + 0.6 + 1.8 = 12.4.
            Assert.Contains("Point: (3,1,12.4)", output);
            var added = Entities<DBPoint>().Skip(5).Select(p => p.Position).ToArray();
            Assert.Equal(2, added.Length);
            // The second point, (20,1), lies outside T1 but still gets T1's plane height: 10 + 4 +
            // 1.8 = 15.8.
            Assert.Equal(10 + 0.2 * 20 + 1.8 * 1, added[1].Z, 9);
        }

        [Fact]
        public void SplinePointsWeighsTheTwoPlanesByDistanceToThePickedEdges()
        {
            // first plane T1 picked near its edge y=0, second the right face picked near its edge x=10
            var output = RunAll(Terrain, new[] { "SPLINEPTS", "5,0.1", "9.9,5", "6,2", "" });
            // At (6,2), T1 gives 14.8 and the right face gives 26 − 8.4 + 0.4 = 18. The point is 2
            // from y=0 and 4 from x=10, so T1's height is weighted by 4^1.55 ≈ 8.57 and the far
            // plane's by 2^1.55 ≈ 2.93. The nearer plane dominates, and z comes out at about
            // 15.61.
            double w1 = Math.Pow(2, 1.55), w2 = Math.Pow(4, 1.55), z = (14.8 * w2 + 18 * w1) / (w1 + w2);
            Assert.Contains(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Point: 6.000, 2.000, {0:F3}", z), output);
            Assert.Equal(z, Entities<DBPoint>().Last().Position.Z, 9);
        }

        // ---------------- ISO, LBLISO ----------------
        [Fact]
        public void ContoursOfSelectedFacesAreGroupedWithRangeAndEveryNthHighlighted()
        {
            var output = Run(TwoFaces.Concat(new[] { "(__ELRILORLicenseON)", "ISO", "@textBoxStep=2", "@numericUpDownHighlight=2",
                "@numericUpDownColor=1", "@comboBoxLwt=0.50 mm", "@OK", "W -1,-1 11,11", "" }).ToArray());
            // T1 and T2 span 10 to 20, so at step 2 the first contour is 12 and the last is 20.
            Assert.Contains("First contour elevation = 12.000\tLast contour elevation = 20.000", output);
            var g = GroupsWithMembers("CS__Isolines;Step=2;Highlight=2").Single();
            Assert.Equal("12.000-20.000/2.000", g.group.GetXDataForApplication("CECS__Isolines").AsArray()[1].Value);
            var contours = g.members.Cast<Polyline>().OrderBy(p => p.Elevation).ToArray();
            // Only four polylines exist: the level 20 meets the two faces only at the peak vertex,
            // so no contour is drawn there.
            Assert.Equal(new double[] { 12, 14, 16, 18 }, contours.Select(p => p.Elevation));
            // 12 crosses T1 at its vertex (10,0) and edge (1,1), and T2's edge to (0,10,11) at 8/9
            Assert.Equal(new[] { "(0.555555556,9.444444444)", "(1,1)", "(10,0)" },
                Enumerable.Range(0, 3).Select(i => contours[0].GetPoint2dAt(i)).Select(p => new Point2d(Math.Round(p.X, 9), Math.Round(p.Y, 9)).ToString()).OrderBy(t => t));
            // With every 2nd highlighted, the first and third contours (12 and 16) get colour 1,
            // and the others stay at 256, ByLayer.
            Assert.Equal(new[] { 1, 256, 1, 256 }, contours.Select(p => p.ColorIndex));
            Assert.Equal(new[] { LineWeight.LineWeight050, LineWeight.LineWeight050 }, new[] { contours[0].LineWeight, contours[2].LineWeight });

            // below zero the first contour is the next multiple of the step above the lowest point
            output = Run("3DFACE", "20,0,-7.3", "30,0,3", "25,5,3", "", "ISO", "@textBoxStep=2", "@OK", "W 19,-1 31,6", "");
            Assert.Contains("First contour elevation = -6.000\tLast contour elevation = 2.000", output);
            // Skip passes over the four contours from the first run, leaving the five drawn for
            // the lone face from −7.3 to 3.
            Assert.Equal(new double[] { -6, -4, -2, 0, 2 }, Entities<Polyline>().Skip(contours.Length).Select(p => p.Elevation).OrderBy(e => e));

            // with every 20th highlighted at step 1 none of the contours 11 to 19 is, not even 19
            Run("ISO", "@textBoxStep=1", "@numericUpDownHighlight=20", "@numericUpDownColor=1", "@OK", "W -1,-1 11,11", "");
            var plain = GroupsWithMembers("CS__Isolines;Step=1;Highlight=20").Single().members.Cast<Polyline>().ToArray();
            // Step 1 over 10 to 20 gives the nine levels 11 to 19, and none of them is coloured.
            Assert.Equal(Enumerable.Range(11, 9).Select(e => (double)e), plain.Select(p => p.Elevation).OrderBy(e => e));
            Assert.All(plain, p => Assert.Equal(256, p.ColorIndex));
        }

        [Fact]
        public void ContoursEndWhenTheFacePickIsCancelled()
        {
            // PICKSTYLE is read before the run so the test can check it is restored both after
            // cancelled face picks and after a cancelled window selection.
            var pickstyle = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("PICKSTYLE");
            // the line is no face: a cancelled pick must not leave the selection open to it
            var output = Run(TwoFaces.Concat(new[] { "LINE", "20,20", "30,30", "", "(__ELRILORLicenseON)", "ISO", "@radioButton1", "@OK", "*Cancel*",
                "ISO", "@radioButton2", "@OK", "*Cancel*", "ISO", "@radioButton3", "@OK", "*Cancel*", "ISO", "@radioButton4", "@OK", "*Cancel*" }).ToArray());
            // Each of the four radio-button modes is cancelled at its first prompt. None may
            // throw, fall through to an object selection or draw a contour.
            Assert.DoesNotContain("Exception", output);
            Assert.DoesNotContain("Select objects", output);
            Assert.Empty(Entities<Polyline>());
            Assert.Equal(pickstyle, Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("PICKSTYLE"));
            // nor does a cancelled selection of faces
            Run("(__ELRILORLicenseON)", "ISO", "@OK", "*Cancel*");
            Assert.Equal(pickstyle, Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("PICKSTYLE"));
        }

        [Fact]
        public void ContoursOfStoredSurfaceCanBeSplineFit()
        {
            // radioButton5 takes the stored Pit surface, and the second @OK confirms the surface
            // choice. With the spline box ticked, the contours come out as 2D polylines.
            RunAll(new[] { "(__ELRILORLicenseON)" }, Pit(), new[] { "ISO", "@radioButton5", "@textBoxStep=2", "@checkBoxSplined", "@OK", "@OK" });
            var g = GroupsWithMembers("CS__Isolines;Step=2").Single();
            var c = g.members.Cast<Polyline2d>().ToArray();
            Assert.Equal(new double[] { -6, -4, -2, 0, 2 }, c.Select(p => p.Elevation).OrderBy(e => e));
            // A fitted contour carries more vertices than the few crossing points of a plain one.
            Assert.True(c[0].Cast<ObjectId>().Count() > 3, "spline-fit vertices");
            // The range text is first-last/step, with the first value negative here: −6.000 to
            // 2.000 at 2.000.
            Assert.Equal("-6.000-2.000/2.000", g.group.GetXDataForApplication("CECS__Isolines").AsArray()[1].Value);
        }

        [Fact]
        public void LabelContoursPlacesTextOverWipeoutAtThePickedContour()
        {
            // plain (not spline-fit) contours picked by layer; L is the last one drawn, a member of the group
            var output = Run(TwoFaces.Concat(new[] { "(__ELRILORLicenseON)", "ISO", "@radioButton1", "@textBoxStep=2", "@OK", "5,0",
                "LBLISO", "L", "S", "0.5", "1", "3,3", "" }).ToArray());
            // The 0.5 and 1 answers set the text height and the decimal precision, and the command
            // echoes both.
            Assert.Contains("Text height: 0.50\tDecimal precision: 1", output);
            Assert.DoesNotContain("Exception", output);
            var t = Entities<DBText>().Single();
            // The label shows the elevation of the contour selected by L with one decimal, and a
            // single wipeout is placed under it.
            Assert.Equal("16.0", t.TextString);
            Assert.Equal(0.5, t.Height);
            Assert.Single(Entities<Wipeout>());
            // The text height is also kept in the USERR1 system variable.
            Assert.Equal(0.5, Convert.ToDouble(Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("USERR1")));
        }

        [Fact]
        public void LabelOfALooseCurveTurnsToThePickedUpwardSide()
        {
            // A bare polyline is labelled twice: first with the side pick 5,5 above it, then with
            // 5,−5 below it.
            Run("PLINE", "0,0", "10,0", "", "LBLISO", "5,0", "5,0", "5,5", "5,0", "5,-5", "");
            var texts = Entities<DBText>();
            Assert.Equal(2, texts.Length);
            // The two labels face opposite ways, so their rotations differ by π modulo a full
            // turn.
            Assert.Equal(Math.PI, Math.Abs(texts[0].Rotation - texts[1].Rotation) % (2 * Math.PI), 6);
        }

        // ---------------- GRIDELEVS, GRIDVOLCALC, SRFDIFF ----------------
        [Fact]
        public void GridElevationsLabelEachNodeWithTheSurfaceHeight()
        {
            // Inserts the block used for the grid labels.
            Support("buba");
            // the node (5,5) is the peak vertex
            RunAll(Terrain, new[] { "GRIDELEVS", "2,2", "9,2", "3", "9,9", "0.5", "@OK" });
            // The corners 2,2 and 9,2 with spacing 3 give columns at x 2, 5 and 8. Up to 9,9 the
            // rows fall at the same values, giving 9 nodes.
            var blocks = Entities<BlockReference>();
            Assert.Equal(9, blocks.Length);
            Assert.Equal(new[] { 2.0, 5, 8 }, blocks.Select(b => Math.Round(b.Position.X, 9)).Distinct().OrderBy(x => x));
            Assert.All(blocks, b =>
            {
                // Each node sits at the surface height. The node (5,5) uses the top-face branch of
                // TerrainZ, 26 + 1.5 − 7.5 = 20.
                Assert.Equal(TerrainZ(b.Position.X, b.Position.Y), b.Position.Z, 9);
                // ToString("F2") here uses the current culture, matching the label text as the
                // command writes it.
                Assert.Equal(new[] { "ELEV=" + TerrainZ(b.Position.X, b.Position.Y).ToString("F2") }, Attributes(b));
                Assert.Equal(0.5, b.ScaleFactors.X);
            });
        }

        [Fact]
        public void GridVolumesLabelEachCellWithItsVolumeToTheSurface()
        {
            Support("GridVolCell");
            // With spacing 5 from 0,0 to 10,0 and up to 10,10, the grid is 3×3 cells of side 5,
            // reaching out to 15 in x and y.
            RunAll(Terrain, new[] { "GRIDVOLCALC", "0,0", "10,0", "5", "10,10", "@OK" });
            var cells = Entities<BlockReference>();
            // The mean corner heights give the volume to Z 0: the T1 half (0,0)(5,0)(5,5) has mean
            // (10+11+20)/3 = 13.667, and the T2 half (0,0)(5,5)(0,5) has mean (10+20+10.5)/3 =
            // 13.5. The sum, 170.83 + 168.75, prints as 339.6.
            Assert.Equal(9, cells.Length);
            // the cell (0,0)-(5,5) lies under T1 and T2: 12.5 × 13.667 + 12.5 × 13.5
            Assert.Equal(new[] { "SURFACE=Terrain", "CUT=339.6", "FILL=0.0", "TOTAL=339.6" }, Attributes(cells[0]));
            // A cell that meets the surface gets colour 92 and is scaled to the cell size of 5.
            Assert.Equal(92, cells[0].ColorIndex);
            Assert.Equal(5, cells[0].ScaleFactors.X);
            // the cells past x=10 or y=10 do not meet the surface
            Assert.Equal(5, cells.Count(c => c.ColorIndex == 8));
        }

        [Fact]
        public void SurfaceDifferenceShowsDeltaHWhereBothSurfacesLie()
        {
            // Ground is flat at 10, and Design rises as 4 + 0.2x. The first pick (10,10) lies on
            // both, and the second (30,30) lies on neither, before the command is cancelled.
            var output = RunAll(new[] { "(__ELRILORLicenseON)" },
                TinFromFile("Ground", "0,0,10", "10,0,10", "10,10,10", "0,10,10"),
                TinFromFile("Design", "0,0,4", "10,0,6", "10,10,6", "0,10,4"),
                new[] { "SRFDIFF", "@comboBox1=Ground", "@OK", "@comboBox1=Design", "@OK", "10,10", "30,30", "*Cancel*" });
            // (10,10) is a vertex of both
            Assert.Contains("[status] 10.000-6.000:ΔH=4.000", output);
            // The difference appears three ways: on the status bar, as a tool-tip and in the
            // printed text.
            Assert.Contains("[tooltip] ΔH=4.000", output);
            Assert.Contains("10.000 - 6.000\nΔH=4.000", output);
            // Only the first pick reports a ΔH line, because (30,30) meets no surface.
            Assert.Equal(1, output.Split('\n').Count(l => l.StartsWith("ΔH=")));
            // After the cancel, the status-bar pane is gone and nothing has been added to the
            // drawing.
            Assert.DoesNotContain(SurfaceCmd.pane, Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Panes.Cast<object>());
            Assert.Empty(Entities<Entity>());
        }

        // ---------------- SURFMAN ----------------
        /// <summary>Terrain's T1 and T2 drawn, the manager opened and a new surface Hill made of them.</summary>
        static readonly string[] ManagerWithHill = TwoFaces.Concat(new[]
            { "(__ELRILORLicenseON)", "SURFMAN", "@New", "Free", "W -1,-1 11,11", "", "@comboBox1=Hill", "@OK" }).ToArray();

        [Fact]
        public void ManagerNewSurfaceAreaReportVolumeRenameAndErase()
        {
            // The script reports the plan and sloped areas, prints the surface report and the
            // volume to Z 0, then renames Hill to Mound.
            var output = Run(ManagerWithHill.Concat(new[] { "@Area", "@Surface report", "@surfaceVolumeToolStripMenuItem",
                "@Rename", "Mound" }).ToArray());
            // The record moves to the new name and keeps its two triangles.
            Assert.Equal(2, Surface("Mound").Length);
            Assert.Null(Surface("Hill"));
            // Each triangle's sloped area is 25·√(1+g²): 25·√4.28 + 25·√4.62 = 51.72 + 53.74 =
            // 105.456. The plan area is 50.
            Assert.Contains("** ALERT: Surface area (slanted) = 105.456\nSurface area (horizontal) = 50.000", output);
            Assert.Contains("Surface: Hill\n", output);
            // slopes of T1 (z = 10 + 0.2x + 1.8y) and T2 (z = 10 + 1.9x + 0.1y): √3.28 and √3.62
            Assert.Contains("Number of triangles: 2\nArea (slanted) = 105.46   Area (horizontal) = 50.00\nMin elevation = 10.000   Max elevation = 20.000\n"
                + "Min slope = 181.108%   Max slope = 190.263%", output);
            // 25 × 14 + 25 × 13.667
            Assert.Contains("** ALERT: Fill volume (to Z=0 plane ) = 691.667", output);
            // The rename leaves the drawn group under its first name.
            var g = GroupsWithMembers("CS__Surface;Name=Hill").Single();
            Assert.Equal(2, g.members.Length);

            // The first Erase is declined, so the surface survives it, and the second is
            // confirmed.
            output = Run("@Erase", "@Cancel", "@Erase", "@OK", "@Quit");
            Assert.Contains("[message] Warning: Remove selected surface?", output);
            Assert.Null(Surface("Mound"));
            // the group keeps the name it was made with, so erasing Mound finds no group to erase
            Assert.Single(GroupsWithMembers("CS__Surface;Name=Hill"));
        }

        [Fact]
        public void ManagerDrawsPointsTinPreviewBandBorderAndOffsetCopy()
        {
            // The script generates points, shows the TIN, opens a preview closed by the empty
            // entry, then lists the surface data. After that it offsets by −2.5, builds a band
            // between 15 and 11, draws the border and quits.
            var output = Run(ManagerWithHill.Concat(new[] { "@Generate points", "@Show TIN (3D faces)", "@Show surface (preview)", "",
                "@Surface data", "@Create offset surface", "-2.5", "@Band faces (elevation range)", "15", "11", "@Border", "@Quit" }).ToArray());
            // The four generated points are Hill's distinct vertices, compared after sorting by X
            // then Y.
            Assert.Equal(new[] { new Point3d(0, 0, 10), new Point3d(10, 0, 12), new Point3d(5, 5, 20), new Point3d(0, 10, 11) }
                .OrderBy(p => p.X).ThenBy(p => p.Y), Entities<DBPoint>().Select(p => p.Position).OrderBy(p => p.X).ThenBy(p => p.Y));
            Assert.Contains("Press ENTER to exit selection preview!", output);
            // The preview leaves two transient graphics, one per triangle of Hill.
            Assert.Equal(2, SurfaceCmd._transientgraphics.Count);
            var groups = GroupsWithMembers("CS__Surface;Name=Hill");
            // Three groups carry Hill's name: the faces drawn first, the copy from Show TIN and
            // the band faces.
            Assert.Equal(3, groups.Length);
            Assert.Equal(2, groups[1].members.Length);
            var band = groups[2].members.Cast<Face>().ToArray();
            Assert.NotEmpty(band);
            // Every band vertex lies between 11 and 15, with 1e-9 allowed for the clipping
            // arithmetic.
            Assert.All(band, f => Assert.All(new short[] { 0, 1, 2 }, i => Assert.InRange(f.GetVertexAt(i).Z, 11 - 1e-9, 15 + 1e-9)));
            // The offset copy is stored under a name built from the source name and the distance.
            // Its triangles pair with Hill's in order, each first vertex 2.5 lower.
            Assert.All(Surface("Offset[Hill_by_-2.50]").Zip(Surface("Hill"), (a, b) => a[0].Z - b[0].Z), d => Assert.Equal(-2.5, d, 9));
            Assert.Contains("Islands: 1, Summary area = 50.00", output);
            // The border of the two-triangle square is one closed 3D polyline: the first vertex is
            // repeated at the end, giving five vertices and four corners.
            var border = Vertices(Entities<Polyline3d>().Single());
            Assert.Equal(5, border.Length);
            Assert.Equal(border[0], border[4]);
            Assert.Equal(4, border.Distinct().Count());
        }

        [Fact]
        public void ManagerBuildsTinAndRunsItsWaterTools()
        {
            // the TIN menu item runs BUILDTIN and lists the new surface
            var output = RunAll(new[] { "(__ELRILORLicenseON)", "SURFMAN", "@Create TIN through triangulation" }, Bowl().Skip(1).ToArray(),
                new[] { "@Watersheds", "@Waterdrop path", "25,25", "*Cancel*" });
            // Skip(1) drops BUILDTIN from Bowl's script, because the menu item has already started
            // that command.
            Assert.Equal(21, Surface("Bowl").Length);
            // The pond is reported at the lowest grid vertex, (10,10,10.4).
            Assert.Contains("Pond locations: X:10 Y:10 Z:10.4", output);
            var pond = Entities<Circle>().Single();
            Assert.Equal(new Point3d(10, 10, 10.4), pond.Center);
            Assert.Equal(144, pond.ColorIndex);
            // The drop from (25,25) is drawn as one 3D polyline that starts at the picked plan
            // position, and its heights never rise along it.
            var drop = Vertices(Entities<Polyline3d>().Single());
            Assert.Equal(new Point3d(25, 25, 0), new Point3d(drop[0].X, drop[0].Y, 0));
            Assert.True(drop.Zip(drop.Skip(1), (a, b) => b.Z <= a.Z + 1e-9).All(x => x), "the drop runs downhill");

            // Rainfall on Bowl starts 1+2+3+4 = 10 drops per triangle, one polyline each, added to
            // the single waterdrop path.
            Run("@Rainfall", "@Quit");
            // 21 triangles, 1+2+3+4 drops each
            Assert.Equal(1 + 21 * 10, Entities<Polyline3d>().Length);
            // a flat surface: 18 triangles whose 180 drops all lie at its height, also after the hundredth
            RunAll(TinFromFile("Flat", (from y in new[] { 0, 10, 20, 30 } from x in new[] { 0, 10, 20, 30 } select x + "," + y + ",10").ToArray()),
                new[] { "SURFMAN", "@listBox1=Flat", "@Rainfall", "@Quit" });
            // On the flat surface, the 16 grid points give 18 triangles and therefore 180 more
            // drops, even though nothing runs downhill there.
            Assert.Equal(1 + 21 * 10 + 18 * 10, Entities<Polyline3d>().Length);
        }

        [Fact]
        public void ManagerSurfaceEditorFindsRidgesTracesDropsAndFilters()
        {
            // The first editor run finds the ridges of Terrain. The second traces one drop from
            // (6,2) until it is cancelled.
            Run(Terrain.Concat(new[] { "SURFMAN", "@Surface editor", "waterShed", "@Surface editor", "Waterdrop", "6,2", "*Cancel*" }).ToArray());
            // the four edges from the peak fall away on both sides
            var ridges = Entities<Line>();
            // Each ridge line ends at the peak (5,5,20), one for each edge leaving it.
            Assert.Equal(4, ridges.Length);
            Assert.All(ridges, l => Assert.Contains(new Point3d(5, 5, 20), new[] { l.StartPoint, l.EndPoint }));
            Assert.Single(Entities<Polyline3d>());

            // a triangle stays when none of its three edges, measured in 3D, is longer than the maximum
            var output = Run(Bowl().Concat(new[] { "@Refresh", "@listBox1=Bowl", "@Surface editor", "Filter", "20", "@OK" }).ToArray());
            // Bowl's script runs again while the manager is open, so the existing name is reported
            // before Refresh and the list selection.
            Assert.Contains("[message] Confirmation: Entry with name:\"Bowl\", already exists!", output);
            var filtered = Surface("Bowl");
            // A maximum edge of 20 removes the two east triangles, whose edges to (45,15) are
            // about 21.2 long, leaving 19 of 21.
            Assert.Equal(19, filtered.Length);
            Run("@Filter triangles", "15", "@OK", "@Quit");
            // At 15 the filter is checked against the 3D edge lengths. For example, the diagonal
            // from (20,20,12) to (30,30,21.6) is over 17 long, so its triangle goes while flat
            // grid edges of about 10 stay.
            Assert.Equal(filtered.Count(t => t[0].DistanceTo(t[1]) <= 15 && t[1].DistanceTo(t[2]) <= 15 && t[0].DistanceTo(t[2]) <= 15), Surface("Bowl").Length);
            Assert.InRange(Surface("Bowl").Length, 1, 18);
        }

        [Fact]
        public void ManagerFitsBreaklinesAndAddsPointsAndPolylines()
        {
            // The line from (0,0,16.8) to (20,10,11.6) lies inside the later selection window,
            // while the point and the 3D polyline lie outside it and are added by separate steps.
            var output = RunAll(new[] { "LINE", "0,0,16.8", "20,10,11.6", "", "POINT", "15,16,30", "3DPOLY", "4,26,15", "25,20,15", "" },
                new[] { "(__ELRILORLicenseON)" }, Bowl(true),
                new[] { "SURFMAN", "@Surface editor", "Breaklines", "W -1,-1 21,11", "", "Yes" });
            Assert.Contains("Selected surface: Bowl", output);
            var fitted = Surface("Bowl");
            // Fitting the break line keeps the plan area: 900 for the grid plus 225 for the east
            // triangle (30,0)(45,15)(30,30).
            Assert.Equal(1125, fitted.Sum(Area2d), 6);
            // the break line (0,0)-(20,10) is now an edge of the surface
            Assert.Contains(fitted, t => t.Contains(new Point3d(0, 0, 16.8)) && t.Contains(new Point3d(20, 10, 11.6)));
            // fitting the same line again (the menu item) finds nothing left to cut
            Run("@Fit breaklines", "W -1,-1 21,11", "", "Yes");
            // A second fit of the same line leaves the triangle count unchanged.
            Assert.Equal(fitted.Length, Surface("Bowl").Length);

            // A point inside a triangle splits it into three, which adds two triangles.
            Run("@Add points to surface", "15,16", "", "@OK");
            var withPoint = Surface("Bowl");
            // Three triangles share the new vertex at its own Z of 30, not at the surface height
            // below it.
            Assert.Equal(fitted.Length + 2, withPoint.Length);
            // the point keeps its own height
            Assert.Equal(3, withPoint.Count(t => t.Contains(new Point3d(15, 16, 30))));

            // The polyline is given by its handle through handent, and the final No leaves it
            // undrawn.
            Run("@Add 3D polyline to surface", "(handent \"22\")", "", "@OK", "No");
            // (25,20) lies on the grid edge from (20,20) to (30,20): the triangles on both sides are split, none of no area
            var withLine = Surface("Bowl");
            // Inserting the polyline vertices keeps the total plan area at 1125, and every
            // triangle stays above 1e-9 in area.
            Assert.Equal(1125, withLine.Sum(Area2d), 6);
            Assert.All(withLine, t => Assert.True(Area2d(t) > 1e-9));
            Assert.Contains(withLine, t => t.Contains(new Point3d(4, 26, 15)));
            Assert.Contains(withLine, t => t.Contains(new Point3d(25, 20, 15)));

            // the polyline was not drawn: the faces of the group, redrawn after the break line, go back to the record
            Run("@Update surface", "20,0.1", "@OK", "@Quit");
            // Picking a drawn face at (20,0.1) rebuilds the record from the group's faces,
            // dropping the later point and polyline and restoring the fitted count.
            Assert.Equal(fitted.Length, Surface("Bowl").Length);
            // Two Bowl groups remain: the first drawing from Bowl(true) and the faces redrawn
            // after the break-line fit.
            Assert.Equal(2, GroupsWithMembers("CS__Surface;Name=Bowl").Length);

            // a spline-fit contour is a 2D polyline: its vertices are skipped, it is fitted as a break line and saved
            Assert.Contains("Update surface on drawing", Run("SURFMAN", "@listBox1=Bowl", "@Create contours (isolines)", "@checkBoxSplined", "@OK",
                "@Add 3D polyline to surface", "L", "", "@OK", "No", "@Quit"));
        }

        [Fact]
        public void ManagerContoursOfSelectedSurface()
        {
            // Without changing the highlight, the group is tagged Highlight=5.
            RunAll(new[] { "(__ELRILORLicenseON)" }, Pit(), new[] { "SURFMAN", "@Create contours (isolines)", "@textBoxStep=2", "@OK", "@Quit" });
            var g = GroupsWithMembers("CS__Isolines;Step=2;Highlight=5").Single();
            Assert.Equal("-6.000-2.000/2.000", g.group.GetXDataForApplication("CECS__Isolines").AsArray()[1].Value);
            // Distinct is applied because a level may be made of several polylines here.
            Assert.Equal(new double[] { -6, -4, -2, 0, 2 }, g.members.Cast<Polyline>().Select(p => p.Elevation).Distinct().OrderBy(e => e));
        }

        [Fact]
        public void ManagerCutFillCombineAndLandXmlExport()
        {
            // Ground is flat at 10, and Tilt rises as 5 + x across the same square. Wide is flat
            // at 4 over twice the width. The script takes cut/fill of Ground against Tilt,
            // combines Ground with Wide into Both, then exports Tilt.
            var output = RunAll(new[] { "(__ELRILORLicenseON)" },
                TinFromFile("Ground", "0,0,10", "10,0,10", "10,10,10", "0,10,10"),
                TinFromFile("Tilt", "0,0,5", "10,0,15", "10,10,15", "0,10,5"),
                TinFromFile("Wide", "0,0,4", "10,0,4", "20,0,4", "20,10,4", "10,10,4", "0,10,4"),
                new[] { "SURFMAN", "@listBox1=Ground", "@toolStripComboBox=Tilt", "@Calculate cut/fill", "@Yes",
                    "@toolStripComboBoxOverlap=Wide", "@Combine surfaces", "@comboBox1=Both", "@OK",
                    "@listBox1=Tilt", "@Export to LandXML", Path.GetFullPath("tilt.xml"), "@Quit" });
            // Tilt lies below Ground for x<5 and above it for x>5. Each half is 50 in plan with a
            // mean gap of 2.5, so fill and cut are both 125 and the net is 0.
            Assert.Contains("Fill volume = 125.000\nCut volume = 125.000\n\nNet volume = 0.000\n\nOverlapping area = 100.000", output);
            // The cut/fill result is stored as a new surface named from the two inputs.
            Assert.NotNull(Surface("Volume[Ground_v_Tilt]"));
            // the fill/cut border runs along x=5, where Tilt crosses Z=10
            var edge = Vertices(Entities<Polyline3d>().Single());
            Assert.All(edge, p => { Assert.Equal(5, p.X, 9); Assert.Equal(10, p.Z, 9); });
            // Ground, and of Wide the half that only meets Ground along x=10
            var both = Surface("Both");
            // Both covers 200 in plan: Ground's 100 plus Wide's half beyond x=10. Only Ground's
            // two triangles sit at Z 10.
            Assert.Equal(200, both.Sum(Area2d), 9);
            Assert.Equal(2, both.Count(t => t.All(p => p.Z == 10)));

            // a face of Flat whose corners are Pit's and whose centroid lies on an edge of Pit still lies over Pit
            RunAll(TinFromFile("Pit", "0,0,10", "100,0,10", "100,100,10", "0,100,10", "50,50,2"),
                TinFromFile("Flat", "0,0,2", "100,0,2", "100,100,2", "0,100,2"),
                new[] { "SURFMAN", "@listBox1=Pit", "@toolStripComboBoxOverlap=Flat", "@Combine surfaces", "@comboBox1=PitFlat", "@OK", "@Quit" });
            // Pit's square is 100 by 100, so the combined surface keeps all 10000 of plan area in
            // four triangles.
            Assert.Equal(10000, Surface("PitFlat").Sum(Area2d), 9);
            Assert.Equal(4, Surface("PitFlat").Length);

            // The export is read back as XML in the LandXML 1.1 namespace.
            var xml = System.Xml.Linq.XDocument.Load("tilt.xml");
            System.Xml.Linq.XNamespace ns = "http://www.landxml.org/schema/LandXML-1.1";
            Assert.Equal("Tilt", xml.Root.Element(ns + "Surfaces").Element(ns + "Surface").Attribute("name").Value);
            var pnts = xml.Descendants(ns + "P").Select(p => p.Value).ToArray();
            Assert.Equal(4, pnts.Length);
            Assert.Contains("0.00000000 10.00000000 15.00000000", pnts); // northing, easting, elevation of (10,0,15)
            // Tilt has four points and two faces.
            Assert.Equal(2, xml.Descendants(ns + "F").Count());
            // a culture with a decimal comma still writes LandXML numbers with a point
            var culture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture;
            // The default thread culture is switched to de-DE for the export and restored in
            // finally, so that later tests keep the original.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { Run("SURFMAN", "@listBox1=Tilt", "@Export to LandXML", Path.GetFullPath("tilt-de.xml"), "@Quit"); }
            finally { System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture; }
            Assert.Contains("0.00000000 10.00000000 15.00000000", System.Xml.Linq.XDocument.Load("tilt-de.xml").Descendants(ns + "P").Select(p => p.Value));
        }

        [Fact]
        public void ManagerButtonsContextMenuFilterAndDocumentSwitch()
        {
            // Alpha is stored and then saved to alpha.dwg before the other steps. Beta is built
            // from the two faces. The B filter limits the report, Alpha is renamed twice, drawn
            // twice and measured, then deleted.
            var output = RunAll(new[] { "(__ELRILORLicenseON)" },
                TinFromFile("Alpha", "0,0,10", "10,0,10", "10,10,10", "0,10,10"),
                new[] { "SAVEAS alpha.dwg" },
                TwoFaces,
                new[] { "SURFMAN", "@toolStripButtonNew", "Free", "W -1,-1 11,11", "", "@comboBox1=Beta", "@OK",
                    "@textBox1=B", "@surfaceReportToolStripMenuItem", "@textBox1=", "@Refresh",
                    "@toolStripButtonRename", "Alpha2", "@renameToolStripMenuItem1", "Alpha3", "@Display TIN", "@Show TIN",
                    "@areaToolStripMenuItem1", "@encircleToolStripMenuItem",
                    "@toolStripButtonDelete", "@OK", "@Delete surface", "@Cancel" });
            // With the filter B, the report shows Beta.
            Assert.Contains("Surface: Beta", output);
            Assert.Contains("** ALERT: Surface area (slanted) = 100.000", output);
            Assert.Contains("Islands: 1, Summary area = 100.00", output);
            Assert.NotNull(Surface("Beta"));
            Assert.Null(Surface("Alpha"));
            Assert.Null(Surface("Alpha2"));
            // Alpha3 was drawn twice (Display TIN, Show TIN); deleting it erases its record and one group
            Assert.Null(Surface("Alpha3"));
            // Only one Alpha3 group is left after the delete.
            Assert.Single(GroupsWithMembers("CS__Surface;Name=Alpha3"));

            // the saved drawing still has Alpha, and the list follows the active drawing
            output = Run("@Surface report", "OPEN alpha.dwg", "@Surface report", "@TIN", "*Cancel*", "@Quit");
            // The report before the switch still lists Beta. After OPEN, alpha.dwg has the Alpha
            // it was saved with.
            Assert.Contains("Surface: Beta", output);
            Assert.Contains("Surface: Alpha\n", output);
            Assert.Contains("[dialog] Build TIN (BtinDlg)", output);
            // Quit closes the manager, so no SurfaceManager form remains open.
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is SurfaceManager);
        }

        [Fact]
        public void ManagerOpensOnceUntilQuit()
        {
            // The second SURFMAN arrives while the dialog is open and opens nothing new. After
            // Quit, a third SURFMAN opens the dialog again.
            var output = Run("(__ELRILORLicenseON)", "SURFMAN", "SURFMAN", "@Quit", "SURFMAN", "@Quit");
            // Exactly two dialog lines mean the dialog opened twice in three calls.
            Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("[dialog] Surface Manager")));
            // The open flag is cleared once the dialog has been quit.
            Assert.False(SurfaceCmd._surfManagerDialogActive);
        }

        // ---------------- TestTG, OOO, Grafika, tool-tips ----------------
        [Fact]
        public void TestTgMarksWhereTheRayCrossesThePolylineBothWays()
        {
            // The closed square is picked on its bottom edge, then the point (4,5) and angle 0
            // define a horizontal ray through y=5.
            var output = Run("PLINE", "0,0", "10,0", "10,10", "0,10", "0,0", "", "TestTG", "5,0", "4,5", "0");
            Assert.Contains("(10,5,0)", output);
            Assert.Contains("(0,5,0)", output);
            // The two crossings are marked by transient circles, east first and then west.
            Assert.Equal(new[] { new Point3d(10, 5, 0), new Point3d(0, 5, 0) }, SurfaceCmd._transientgraphics.Cast<Circle>().Select(c => c.Center));
        }

        [Fact]
        public void OooListsTheNamedObjectDictionary()
        {
            // OOO runs after Terrain so that the surface dictionary already exists.
            var output = RunAll(Terrain, new[] { "OOO" });
            // The entries are printed one per line, with ACAD_GROUP directly followed by
            // ACAD_LAYOUT.
            Assert.Contains("\nACAD_GROUP\nACAD_LAYOUT\n", output);
            Assert.Contains("\nELRILOR_Surfaces", output);
        }

        [Fact]
        public void GrafikaOpensAndCloses()
        {
            // button1 closes the dialog, so no Grafika form remains open afterwards.
            var output = Run("Grafika", "@button1");
            Assert.Contains("[dialog] Grafika (Grafika)", output);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is Grafika);
        }

        [Fact]
        public void SurfaceElevationToolTipShowsEveryStoredSurfaceUnderTheCursor()
        {
            // Terrain and the flat surface Flat both cover (5,2), and neither covers (20,20).
            Run(Terrain);
            Run(TinFromFile("Flat", "0,0,1", "10,0,1", "10,10,1", "0,10,1"));
            var ed = Host.Document.Editor;
            // The handler is attached by hand and removed in finally, so later tests do not get
            // its tool-tips.
            ed.PointMonitor += SurfaceCmd.ed_PointMonitorSrfElev;
            try
            {
                // Each POINT prompt moves the cursor, so the monitor reports at 5,2 and at 20,20.
                var output = Run("POINT", "5,2", "POINT", "20,20");
                Assert.Contains("[tooltip] Terrain Elev: 14.600", output);
                Assert.Contains("[tooltip] Flat Elev: 1.000", output);
                // Two lines in all: Terrain's 14.6 and Flat's 1.0 at (5,2), and nothing at
                // (20,20).
                Assert.Equal(2, output.Split('\n').Count(l => l.Contains(" Elev: ")));
            }
            finally { ed.PointMonitor -= SurfaceCmd.ed_PointMonitorSrfElev; }
        }
    }
}
