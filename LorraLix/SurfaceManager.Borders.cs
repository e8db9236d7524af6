/*
 * Finds the outer border of a set of triangles and runs the surface menu commands of this form.
 * The two static border helpers collect every triangle edge in a dictionary keyed by its plan
 * midpoint and drop any edge that a second triangle also uses. The edges left over are passed to
 * SurfaceCmd to be joined into 3D and 2D polylines. The menu handlers act on the surface name
 * selected in listBox1, and several of them read that surface's triangles from the
 * "ELRILOR_Surfaces" XRecord as consecutive triples of points. From these they draw transient
 * preview faces, print area, elevation and slope statistics, place points, build a group of faces,
 * or run cut and fill against the surface picked in toolStripComboBox.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using CsUtil = BellaVan.CsUtil;

namespace LorraLix
{
    public partial class SurfaceManager : Form
    {
        //Parameters: ss: faces to remain(mesh border not included when Cutfill is ON for surface,in this case it would contain only horizontal faces)
        //              polyList- List of polylines representing borders (NOTE:each object in surfaces may have more than one border polyline) (union of horizontal and slanted borders for surface)
        //Returns     : List of boundary edges.(segregates and removes redundant members before returning.)
        //Uses        : Iterate through faces to remain extracting edges,store (mid-point as key)
        //              and (one edge as value) in dictionary.If already there remove.Dictionary will contain
        //              all the boundaries.

        public static List<Polyline3d> GetSurfaceBorders2(List<Face> ss, out List<Polyline> polyList)
        {
            // Each edge is keyed by the midpoint of its end points in plan and stored with those
            // end points. An edge seen an odd number of times stays and an edge seen an even
            // number of times cancels out. For example, two triangles sharing edge A–B: the first
            // adds mid(A,B) and the second removes it, which leaves the four outer edges.
            Dictionary<Point2d, Point3d[]> dic = new Dictionary<Point2d, Point3d[]>();
            List<Polyline3d> polyl = new List<Polyline3d>();

            Point3d[] val = new Point3d[2];
            foreach (Face f in ss)
            {
                // Only vertices 0 to 2 are read, so each face is handled as a triangle.
                Point3d p1 = f.GetVertexAt(0); Point3d p2 = f.GetVertexAt(1); Point3d p3 = f.GetVertexAt(2);
                Point2d key = CsUtil.mid2d(p1, p2);
                bool yes = dic.TryGetValue(key, out val);
                if (!yes)
                {
                    // An exact lookup fails if the midpoints differ by rounding, so this scans
                    // every key for one within 0.001 and reuses the first match. For example,
                    // (10.0004, 5) matches a stored (10, 5) because their distance is 0.0004. The
                    // scan runs for each edge, so time grows roughly with the square of the face
                    // count.
                    List<KeyValuePair<Point2d, Point3d[]>> ls = dic.Where(x => key.GetDistanceTo(x.Key) < 0.001).ToList();
                    yes = ls.Count > 0;
                    if (yes)
                        key = ls[0].Key;
                }
                // A third face on the same edge would add it again, because a match only removes
                // the entry.
                if (yes) dic.Remove(key); else dic.Add(key, new Point3d[] { p1, p2 });

                key = CsUtil.mid2d(p1, p3);
                yes = dic.TryGetValue(key, out val);
                if (!yes)
                {
                    List<KeyValuePair<Point2d, Point3d[]>> ls = dic.Where(x => key.GetDistanceTo(x.Key) < 0.001).ToList();
                    yes = ls.Count > 0;
                    if (yes)
                        key = ls[0].Key;
                }
                if (yes) dic.Remove(key); else dic.Add(key, new Point3d[] { p1, p3 });
                // The third edge is stored as p3 to p2; the same lookup and cancel rules apply as
                // for the first two edges.
                key = CsUtil.mid2d(p2, p3);
                yes = dic.TryGetValue(key, out val);
                if (!yes)
                {
                    List<KeyValuePair<Point2d, Point3d[]>> ls = dic.Where(x => key.GetDistanceTo(x.Key) < 0.001).ToList();
                    yes = ls.Count > 0;
                    if (yes)
                        key = ls[0].Key;
                }
                if (yes) dic.Remove(key); else dic.Add(key, new Point3d[] { p3, p2 });

            }
            // Both calls build fresh Line objects from the edges that survived. The Polyline3d
            // groups are returned, and the 2D grouping of the same edges goes out through
            // polyList.
            polyl = SurfaceCmd.GroupPoly3D(dic.Select(x => new Line(x.Value[0], x.Value[1])).ToList());
            polyList = SurfaceCmd.GroupPoly(dic.Select(x => new Line(x.Value[0], x.Value[1])).ToList());
            return polyl;
        }

        //Parameters: fcrlist:faces to remain(mesh border not included when Cutfill is ON for surface,in this case it would contain only horizontal faces)
        //              polyList- List of polylines representing borders (NOTE:each object in surfaces may have more than one border polyline) (union of horizontal and slanted borders for surface)
        //Returns     : List of boundary edges.(segregates and removes redundant members before returning.)
        //Uses        : Iterate through faces to remain extracting edges,store (mid-point as key)
        //              and (one edge as value) in dictionary.If already there remove.Dictionary will contain
        //              all the boundaries.

        public static List<Polyline3d> GetSurfaceBorders(List<SurfaceCmd.facecrlist> fcrList, out List<Polyline> polyList)
        {
            // This does the same cancelling as GetSurfaceBorders2, but matches keys only exactly.
            // If two copies of a shared edge give midpoints that differ even slightly, both stay
            // and show up as border edges. The key is a Point2d, so edges are matched on X and Y
            // only.
            Dictionary<Point2d, Point3d[]> dic = new Dictionary<Point2d, Point3d[]>();
            List<Polyline3d> polyl = new List<Polyline3d>();

            Point3d[] val = new Point3d[2];
            for (int i = 0; i < fcrList.Count; i++)
            {
                Point3d p1 = fcrList[i].Vertex1; Point3d p2 = fcrList[i].Vertex2; Point3d p3 = fcrList[i].Vertex3;
                Point2d key = CsUtil.mid2d(p1, p2);
                bool yes = dic.TryGetValue(key, out val);
                if (yes) dic.Remove(key); else dic.Add(key, new Point3d[] { p1, p2 });

                key = CsUtil.mid2d(p1, p3);
                yes = dic.TryGetValue(key, out val);
                if (yes) dic.Remove(key); else dic.Add(key, new Point3d[] { p1, p3 });

                key = CsUtil.mid2d(p2, p3);
                yes = dic.TryGetValue(key, out val);
                if (yes) dic.Remove(key); else dic.Add(key, new Point3d[] { p3, p2 });
            }
            polyl = SurfaceCmd.GroupPoly3D(dic.Select(x => new Line(x.Value[0], x.Value[1])).ToList());
            polyList = SurfaceCmd.GroupPoly(dic.Select(x => new Line(x.Value[0], x.Value[1])).ToList());
            return polyl;
        }

        /// <summary>
        /// Creates 3D faces for the selected surface through SurfaceCmd and puts them in a new
        /// group tagged with the surface name in its XData.
        /// </summary>
        private void showTriangleFacesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;
            string surfaceName = listBox1.SelectedItem.ToString();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The handler writes to the drawing database, so it holds the document lock until the
            // end.
            DocumentLock lockDoc = doc.LockDocument();
            ObjectIdCollection surfaceCollection = SurfaceCmd.CreateSurface3dFaces(surfaceName);
            // The group description carries the surface name in a "Name=" form.
            string key_group_name = "CS__Surface;Name" + "=" + surfaceName;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                DBDictionary gd = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                Group assoc_group = new Group(key_group_name, true);
                gd.SetAt("*", assoc_group);
                assoc_group.Append(surfaceCollection);
                string appname = "ELRILOR__Surface";
                // XData can only name a registered application, so the app name is registered
                // before the result buffer is attached.
                SurfaceCmd.AddRegAppTableRecord(appname);
                // Code 1001 holds the application name and code 1000 holds the surface name as a
                // string.
                TypedValue[] tvs = new TypedValue[]{
                                          new TypedValue(1001, appname),
                                          new TypedValue(1000, surfaceName)};
                ResultBuffer rb = new ResultBuffer(tvs);
                assoc_group.XData = rb;
                tr.AddNewlyCreatedDBObject(assoc_group, true);
                tr.Commit();
            }
            lockDoc.Dispose();
        }

        /// <summary>
        /// Prints statistics for the selected surface: triangle count, slanted and plan area,
        /// lowest and highest vertex elevation, and lowest and highest face slope.
        /// </summary>
        private void convertToPointsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;

            string surfaceName = listBox1.SelectedItem.ToString();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            DocumentLock lockDoc = doc.LockDocument();
            // Each triangle is three consecutive point values, so the loops below assume the
            // length is a multiple of 3.
            TypedValue[] gcodes = BellaVan.NOD.getXRecord("ELRILOR_Surfaces", surfaceName).AsArray();
            //surface area
            double area3d = 0.0;
            double area2d = 0.0;
            // mindot starts at MaxValue so the first face always replaces it. maxdot starts at 0,
            // which no slope can be below, because num is never negative.
            double mindot = Double.MaxValue;
            double maxdot = 0.0;

            for (int i = 0; i < gcodes.Length; i = i + 3)
            {
                Point3d p1 = (Point3d)gcodes[i].Value;
                Point3d p2 = (Point3d)gcodes[i + 1].Value;
                Point3d p3 = (Point3d)gcodes[i + 2].Value;

                Plane pl = new Plane(p1, p2, p3);
                Vector3d vv = pl.Normal; ;
                // For a unit normal, sqrt(X²+Y²)/|Z| is tan of the tilt, which is the slope
                // rise/run. For a normal of (0.6,0,0.8) that gives 0.75. A vertical face (Z=0)
                // gets MaxValue.
                double num = vv.Z != 0.0 ? Math.Abs(Math.Sqrt(vv.Y * vv.Y + vv.X * vv.X) / vv.Z) : double.MaxValue;

                if (num < mindot) mindot = num;
                if (num > maxdot) maxdot = num;

                area3d += SurfaceCmd.TriArea(p1, p2, p3, false);
                // Plan area comes from the same triangle with every Z set to 0.
                area2d += SurfaceCmd.TriArea(new Point3d(p1.X, p1.Y, 0.0), new Point3d(p2.X, p2.Y, 0.0), new Point3d(p3.X, p3.Y, 0.0), false);
            }
            // This counts triangles, not points: 12 stored vertices give 4.
            int pointscnt = gcodes.Length / 3;

            // Sorting all vertices by Z gives the minimum and maximum elevation at the two ends.
            // An empty record makes First() throw.
            IOrderedEnumerable<TypedValue> uniqueespt = gcodes.ToList().OrderBy(x => ((Point3d)x.Value).Z);
            double zmin = ((Point3d)uniqueespt.First().Value).Z;
            double zmax = ((Point3d)uniqueespt.Last().Value).Z;

            // Slopes are printed as percentages, so a ratio of 0.75 prints as 75.000%.
            doc.Editor.WriteMessage("\n\nSurface: {0}\n=======================================\n\nNumber of triangles: {1}\nArea (slanted) = {2:F2}   Area (horizontal) = {3:F2}\nMin elevation = {4:F3}   Max elevation = {5:F3}\nMin slope = {6:F3}%   Max slope = {7:F3}%",
                                    surfaceName, pointscnt, area3d, area2d, zmin, zmax, mindot * 100.0, maxdot * 100.0);
            lockDoc.Dispose();
        }

        private void SurfaceManager_Load(object sender, EventArgs e)
        {
            // Stores the form height at load time in _height.
            _height = this.Size.Height;
        }

        /// <summary>
        /// Shows the surface as highlighted transient triangles until the user answers the prompt.
        /// </summary>
        private void showSurfaceToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (listBox1.SelectedItem == null) return;
            DocumentLock lockDoc = doc.LockDocument();
            string surfaceName = listBox1.SelectedItem.ToString();
            TypedValue[] gcodes = BellaVan.NOD.getXRecord("ELRILOR_Surfaces", surfaceName).AsArray();
            // Removes any earlier preview first. The new collection keeps every face so that
            // ClearTransientGraphics can find and remove them later.
            SurfaceCmd.ClearTransientGraphics();
            SurfaceCmd._transientgraphics = new DBObjectCollection();
            TransientManager tm = TransientManager.CurrentTransientManager;

            for (int i = 0; i < gcodes.Length; i = i + 3)
            {
                Point3d p1 = (Point3d)gcodes[i].Value;
                Point3d p2 = (Point3d)gcodes[i + 1].Value;
                Point3d p3 = (Point3d)gcodes[i + 2].Value;
                Face f1 = new Face(p1, p2, p3, true, true, true, true);

                SurfaceCmd._transientgraphics.Add(f1);
                tm.AddTransient(f1, TransientDrawingMode.Highlight, 128, new IntegerCollection());
            }
            lockDoc.Dispose();
            // Focus moves to the drawing so that the Enter key reaches the command-line prompt and
            // not this form.
            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
            doc.Editor.GetString("\nPress ENTER to exit selection preview!");

            // Runs once GetString returns, whatever the user typed, so the preview never outlives
            // the prompt.
            SurfaceCmd.ClearTransientGraphics();
        }

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (listBox1.SelectedItem == null) return;
            DocumentLock lockDoc = doc.LockDocument();
            string surfaceName = listBox1.SelectedItem.ToString();

            TypedValue[] gcodes = BellaVan.NOD.getXRecord("ELRILOR_Surfaces", surfaceName).AsArray();

            lockDoc.Dispose();
        }

        //<summary>
        //Calculates cut and fill b/w 2 surfaces
        //Tasks :    1. Converts xrecords into list<facecr>
        //           2. Sends both to SurfaceCmd.CalculateVolumeBetweenSurfaces() and refreshes the list
        //</summary>
        private void calculateCutFillToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Both the base surface in the list and the comparison surface in the combo box must
            // be selected.
            if (listBox1.SelectedItem == null || toolStripComboBox.SelectedItem == null) return;
            string surfaceName = listBox1.SelectedItem.ToString();
            string surfaceName2 = toolStripComboBox.SelectedItem.ToString();

            // Both surfaces are read as facecrlist items before the volume calculation.
            List<SurfaceCmd.facecrlist> surflist1 = SurfaceCmd.GetSurfaceFromXRecord(surfaceName);
            List<SurfaceCmd.facecrlist> surflist2 = SurfaceCmd.GetSurfaceFromXRecord(surfaceName2);
            SurfaceCmd.CalculateVolumeBetweenSurfaces(surflist1, surflist2, surfaceName, surfaceName2);
            this.PopulateList("");
        }

        /// <summary>
        /// Adds a DBPoint in the current space at each distinct vertex of the selected surface.
        /// </summary>
        private void generatePointsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (listBox1.SelectedItem == null) return;
            DocumentLock lockDoc = doc.LockDocument();
            string surfaceName = listBox1.SelectedItem.ToString();
            TypedValue[] gcodes = BellaVan.NOD.getXRecord("ELRILOR_Surfaces", surfaceName).AsArray();
            List<Point3d> pc = new List<Point3d>();
            for (int i = 0; i < gcodes.Length; i = i + 3)
            {
                Point3d p1 = (Point3d)gcodes[i].Value;
                Point3d p2 = (Point3d)gcodes[i + 1].Value;
                Point3d p3 = (Point3d)gcodes[i + 2].Value;
                pc.Add(p1);
                pc.Add(p2);
                pc.Add(p3);
            }

            // Adjacent triangles store their shared corners once per triangle, so repeats are
            // collapsed before points are created.
            IEnumerable<Point3d> distinctpts = pc.Distinct();
            Autodesk.AutoCAD.Internal.Utils.SetFocusToDwgView();
            // An open-close transaction is used; the points are added to the current space and
            // kept only when Commit runs.
            using (Transaction tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
            {
                BlockTableRecord curSpace = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                foreach (Point3d p in distinctpts)
                {
                    DBPoint p1 = new DBPoint(p);
                    curSpace.AppendEntity(p1);
                    tr.AddNewlyCreatedDBObject(p1, true);
                }
                tr.Commit();
            }
            lockDoc.Dispose();
        }

    }
}
