using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ELRILOR;
using RalveTro;
using static LorraLix.SurfaceCmd;

namespace LorraLix
{
    /// <summary>
    /// Surface profiles along an alignment. The cut rows are {start station, start elevation, end
    /// station, end elevation}, one per piece of an alignment element inside one triangle, which
    /// is the row form CSProfile.DrawProfileLines draws.
    /// </summary>
    public static class ProfileCmd
    {
        /// <summary>
        /// Each alignment row holds an element handle, a start station, an end station and a flip
        /// flag. Rows whose entity is not a Line, Arc or Polyline add nothing but still advance the
        /// meter. The text height is not used by the cut; it travels in the profile line's group
        /// description.
        /// </summary>
        public static List<double[]> CutSurface(string osovina, string srfName, double txtH, double offset = 0)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            var edatci = GetSurfaceFromXRecord(srfName);

            PlanCommand pc = new PlanCommand();
            var hlex = PlanCommand.GetHclFromXrecord(osovina);

            List<double[]> presek = new List<double[]>();
            using (ProgressMeter pm = new ProgressMeter())
            {
                pm.Start("Sampling profile data...");
                pm.SetLimit(hlex.Count());

                foreach (string[] ss in hlex)
                {
                    string hle = ss[0];
                    double sta1 = System.Double.Parse(ss[1]);
                    double sta2 = System.Double.Parse(ss[2]);
                    // Only an exact "F" (the element runs from its start to its end) sets flip;
                    // any other text, including "f", counts as running backwards.
                    bool flip = ss[3] == "F" ? true : false;
                    // Handles are stored as hex text, so "2A3" gives 675.
                    long handleNumber = Convert.ToInt64(hle, 16);
                    Handle oHandle = new Handle(handleNumber);
                    ObjectId objId = db.GetObjectId(false, oHandle, 0);
                    string sURLCall = "";
                    Entity ent;
                    // The entity is only read for its type, so the transaction ends without a
                    // commit.
                    using (Transaction trans = doc.TransactionManager.StartTransaction())
                    {
                        ent = trans.GetObject(objId, OpenMode.ForRead) as Entity;
                        sURLCall = ent.GetType().ToString();
                    }
                    SurfaceCmd surf = new SurfaceCmd();
                    // Matching on the full runtime type name accepts only these exact classes, not
                    // types derived from them.
                    switch (sURLCall)
                    {
                        case "Autodesk.AutoCAD.DatabaseServices.Line":
                            LineProfile(edatci, ent, sta1, sta2, flip, offset, ref presek);
                            break;
                        case "Autodesk.AutoCAD.DatabaseServices.Arc":
                            ArcProfile(edatci, ent, sta1, sta2, flip, offset, ref presek);
                            break;
                        case "Autodesk.AutoCAD.DatabaseServices.Polyline":
                            PlineProfile(edatci, ent, sta1, sta2, flip, offset, ref presek);
                            break;
                        default:
                            break;
                    }
                    pm.MeterProgress();
                }

                pm.Stop();
            }
            // Sorting happens once after every element has added its samples, because the rows are
            // processed in stored order.
            presek.Sort(new Comparison<double[]>(sortlist_minSta));
            doc.Editor.WriteMessage("\n{0} entries...\n", presek.Count);
            return presek;
        }

        /// <summary>
        /// Cuts the triangles along a line element. flip is true when the element runs from its
        /// start point to its end point; the offset (+ right, - left of that direction) moves the
        /// cut line sideways, the stations stay those of the element.
        /// </summary>
        public static void LineProfile(List<facecrlist> fl, Entity ent, double sta1, double sta2, bool flip, double offset, ref List<double[]> presek)
        {
            Line line = (Line)ent;
            CutChord(Faces(fl), flip ? line.StartPoint : line.EndPoint, flip ? line.EndPoint : line.StartPoint, sta1, sta2, offset, presek);
        }

        /// <summary>
        /// Cuts the triangles along an arc element; flip true runs it counterclockwise, from its
        /// start angle to its end angle.
        /// </summary>
        public static void ArcProfile(List<facecrlist> fl, Entity ent, double sta1, double sta2, bool flip, double offset, ref List<double[]> presek)
        {
            Arc arc = (Arc)ent;
            double sweep = arc.EndAngle - arc.StartAngle;
            if (sweep <= 0) sweep += 2 * Math.PI;
            CutArc(fl, arc.Center, arc.Radius, arc.StartAngle, sweep, flip, sta1, sta2, offset, presek);
        }

        /// <summary>
        /// Cuts the triangles along each segment of a polyline element. The stations are shared
        /// out over the segments by their plan length; flip true runs the polyline from its first
        /// vertex to its last.
        /// </summary>
        public static void PlineProfile(List<facecrlist> fl, Entity ent, double sta1, double sta2, bool flip, double offset, ref List<double[]> presek)
        {
            Polyline pl = (Polyline)ent;
            int n = pl.Closed ? pl.NumberOfVertices : pl.NumberOfVertices - 1;
            // Per segment: start point, end point, bulge, plan length.
            var segs = new List<Tuple<Point3d, Point3d, double, double>>();
            for (int i = 0; i < n; i++)
            {
                Point2d a = pl.GetPoint2dAt(i), b = pl.GetPoint2dAt((i + 1) % pl.NumberOfVertices);
                double bulge = pl.GetBulgeAt(i), theta = 4 * Math.Atan(bulge), c = a.GetDistanceTo(b);
                double len = bulge == 0 ? c : Math.Abs(theta) * c / (2 * Math.Abs(Math.Sin(theta / 2)));
                segs.Add(Tuple.Create(new Point3d(a.X, a.Y, 0), new Point3d(b.X, b.Y, 0), bulge, len));
            }
            double total = segs.Sum(s => s.Item4), d = 0, k = (sta2 - sta1) / total;
            List<Face> faces = Faces(fl);
            foreach (var s in segs)
            {
                // A segment runs from the station where the travel reaches it to the one where it
                // leaves it, so a backward run counts the distance from the polyline's end.
                double segA = sta1 + k * (flip ? d : total - d - s.Item4), segB = segA + k * s.Item4;
                d += s.Item4;
                if (s.Item3 == 0)
                {
                    CutChord(faces, flip ? s.Item1 : s.Item2, flip ? s.Item2 : s.Item1, segA, segB, offset, presek);
                    continue;
                }
                // Centre from the bulge: theta is the signed included angle, the centre lies off
                // the chord midpoint to the left of the chord by (c/2)/tan(theta/2).
                double theta = 4 * Math.Atan(s.Item3);
                Vector3d chord = s.Item1.GetVectorTo(s.Item2);
                Point3d center = s.Item1 + chord * 0.5 + chord.GetNormal().RotateBy(Math.PI / 2, Vector3d.ZAxis) * (chord.Length / 2 / Math.Tan(theta / 2));
                double radius = center.DistanceTo(s.Item1);
                double a0 = Math.Atan2(s.Item1.Y - center.Y, s.Item1.X - center.X);
                CutArc(fl, center, radius, a0, theta, flip, segA, segB, offset, presek);
            }
        }

        /// <summary>
        /// Draws the cut rows into the profile view whose frame polyline is viewId, through the
        /// view's own data (start station, lowest elevation, vertical exaggeration) and
        /// CSProfile.DrawProfileLines. The rows are clipped to the frame; with truncName the
        /// description is the group description as it stands.
        /// </summary>
        public static void DrawProfile(List<double[]> profile, ObjectId viewId, string description, bool truncName)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                Polyline view = (Polyline)tr.GetObject(viewId, OpenMode.ForRead);
                TypedValue[] xd = view.GetXDataForApplication("CECS_ProfileView").AsArray();
                double stastart = (double)xd[3].Value, ymin = (double)xd[4].Value, vegzag = (double)xd[5].Value;
                Extents3d ext = view.GeometricExtents;
                double staend = stastart + (ext.MaxPoint.X - ext.MinPoint.X);
                double ymax = ymin + (ext.MaxPoint.Y - ext.MinPoint.Y) / vegzag;
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                CSProfile.DrawProfileLines(out DBDictionary groups, view.StartPoint, profile, stastart, staend, ymin, ymax, vegzag,
                    btr, tr, new List<double[]>(), new ObjectIdCollection(), description, truncName);
                tr.Commit();
            }
        }

        /// <summary>
        /// Draws label bands under a profile view (picked when none is given): one closed polyline
        /// a band, starting at its top left corner, each in its own group whose
        /// ELRILOR_ProfileViewLabel XData (view handle, band name, text height, band height, text
        /// style) is what the CSProfile band labellers read.
        /// </summary>
        [CommandMethod("PROFILEBANDS")]
        public static void AddProfileBands(Entity view = null)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Handle viewHandle = CSProfile.GetProfileView(out _, out _, out _, out _, out _, out _, out _, view);
            if (viewHandle.Value == 0) return;
            PromptIntegerResult count = ed.GetInteger(new PromptIntegerOptions("\nNumber of bands") { DefaultValue = 3, UseDefaultValue = true, AllowNegative = false, AllowZero = false });
            if (count.Status != PromptStatus.OK) return;
            PromptDoubleResult height = ed.GetDouble(new PromptDoubleOptions("\nBand height") { DefaultValue = 10, UseDefaultValue = true, AllowNegative = false, AllowZero = false });
            if (height.Status != PromptStatus.OK) return;
            PromptDoubleResult textHeight = ed.GetDouble(new PromptDoubleOptions("\nText height") { DefaultValue = 2, UseDefaultValue = true, AllowNegative = false, AllowZero = false });
            if (textHeight.Status != PromptStatus.OK) return;

            // A menu click is no command, so the drawing is locked before it is changed.
            using (DocumentLock docLock = doc.LockDocument())
            {
                SurfaceCmd.AddRegAppTableRecord("ELRILOR_ProfileViewLabel");
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    view = (Entity)tr.GetObject(doc.Database.GetObjectId(false, viewHandle, 0), OpenMode.ForRead);
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    DBDictionary groups = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                    Extents3d ext = view.GeometricExtents;
                    for (int i = 0; i < count.Value; i++)
                    {
                        double top = ext.MinPoint.Y - i * height.Value, bottom = top - height.Value;
                        Polyline band = new Polyline();
                        band.AddVertexAt(0, new Point2d(ext.MinPoint.X, top), 0, 0, 0);
                        band.AddVertexAt(1, new Point2d(ext.MaxPoint.X, top), 0, 0, 0);
                        band.AddVertexAt(2, new Point2d(ext.MaxPoint.X, bottom), 0, 0, 0);
                        band.AddVertexAt(3, new Point2d(ext.MinPoint.X, bottom), 0, 0, 0);
                        band.Closed = true;
                        btr.AppendEntity(band);
                        tr.AddNewlyCreatedDBObject(band, true);

                        Group grp = new Group("CS__ProfileViewBand", true);
                        groups.SetAt("*", grp);
                        grp.Append(new ObjectIdCollection(new[] { band.ObjectId }));
                        tr.AddNewlyCreatedDBObject(grp, true);
                        grp.XData = new ResultBuffer(
                            new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_ProfileViewLabel"),
                            new TypedValue((int)DxfCode.ExtendedDataAsciiString, view.Handle.ToString()),
                            new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Band " + (i + 1)),
                            new TypedValue((int)DxfCode.ExtendedDataReal, textHeight.Value),
                            new TypedValue((int)DxfCode.ExtendedDataReal, height.Value),
                            new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Standard"));
                    }
                    tr.Commit();
                }
            }
            ed.WriteMessage("\n{0} profile bands added.", count.Value);
        }

        /// <summary>
        /// A profile view of a chosen alignment at a picked point, with the terrain line of a
        /// chosen surface: the alignment's stations and the cut's elevations widened to whole
        /// metres, ten times exaggerated, stations every 25 and elevations every metre, as
        /// SurfaceCmd.SetParametersProfileForAlignment sets them. The line's text height, 2.5,
        /// travels in its group description, which the profile line update reads.
        /// </summary>
        [CommandMethod("DRAWPROFILE")]
        public static void DrawProfileView()
        {
            if (!BellaVan.LicenseManager.Instance.TestValid()) return;
            string alignment = ChooseItem("ELRILOR_Alignments");
            if (alignment == null) return;
            string surface = ChooseItem("ELRILOR_Surfaces");
            if (surface == null) return;
            List<double[]> prof = CutSurface(alignment, surface, 2.5);
            PromptPointResult ppr = Application.DocumentManager.MdiActiveDocument.Editor.GetPoint("\nPick insertion point:");
            if (ppr.Status != PromptStatus.OK) return;
            List<string[]> hcl = PlanCommand.GetHclFromXrecord(alignment);
            CSProfile.DrawProfile(alignment + "@" + surface + "_2.5", ppr.Value, alignment, surface, prof, double.Parse(hcl[0][1]), double.Parse(hcl.Last()[2]),
                Math.Floor(prof.Min(r => Math.Min(r[1], r[3]))), Math.Floor(prof.Max(r => Math.Max(r[1], r[3])) + 1), 10, 25, 1);
        }

        /// <summary>
        /// Adds the terrain line of a chosen surface along the view's alignment to a picked
        /// profile view, as DRAWPROFILE draws its own.
        /// </summary>
        [CommandMethod("ADDPROFILE")]
        public static void AddProfileLine()
        {
            if (!BellaVan.LicenseManager.Instance.TestValid()) return;
            Handle view = CSProfile.GetProfileView(out string alignment, out _, out _, out _, out _, out _, out _);
            if (view.Value == 0) return;
            string surface = ChooseItem("ELRILOR_Surfaces");
            if (surface == null) return;
            DrawProfile(CutSurface(alignment, surface, 2.5), Application.DocumentManager.MdiActiveDocument.Database.GetObjectId(false, view, 0),
                alignment + "@" + surface + "_2.5", false);
        }

        /// <summary>
        /// Draws a chosen profile alignment into a picked profile view and groups it as DEFPROFALI
        /// does, so DYNAMICPROFILE can take it.
        /// </summary>
        [CommandMethod("ADDPROFALI")]
        public static void AddProfileAlignmentToView()
        {
            if (!BellaVan.LicenseManager.Instance.TestValid()) return;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            Handle view = CSProfile.GetProfileView(out _, out _, out _, out _, out _, out _, out _);
            if (view.Value == 0) return;
            string name = ChooseItem("ELRILOR_ProfileAlignments");
            if (name == null) return;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                ObjectIdCollection ids = new ObjectIdCollection();
                foreach (Curve curve in CSProfile.AddProfileAlignment(name, (Polyline)tr.GetObject(db.GetObjectId(false, view, 0), OpenMode.ForRead)))
                {
                    ids.Add(btr.AppendEntity(curve));
                    tr.AddNewlyCreatedDBObject(curve, true);
                }
                DBDictionary groups = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForWrite);
                Group grp = new Group("CS__ProfileViewAlignment;Name=" + name, true);
                groups.SetAt("*", grp);
                grp.Append(ids);
                tr.AddNewlyCreatedDBObject(grp, true);
                tr.Commit();
            }
        }

        /// <summary>
        /// Cuts a chosen surface along a chosen alignment and keeps the cut as the ELRILOR_Profiles
        /// record "alignment.surface" as the LandXML import keeps a surface profile: each row as
        /// its start (1010) and end (1011) point, station and elevation.
        /// </summary>
        [CommandMethod("CUTSURFACE")]
        public static void CutSurfaceRecord()
        {
            if (!BellaVan.LicenseManager.Instance.TestValid()) return;
            string alignment = ChooseItem("ELRILOR_Alignments");
            if (alignment == null) return;
            string surface = ChooseItem("ELRILOR_Surfaces");
            if (surface == null) return;
            BellaVan.NOD.writeXRecord("ELRILOR_Profiles", alignment + "." + surface, new ResultBuffer(CutSurface(alignment, surface, 2.5)
                .SelectMany(r => new[] { new TypedValue(1010, new Point3d(r[0], r[1], 0)), new TypedValue(1011, new Point3d(r[2], r[3], 0)) }).ToArray()));
        }

        /// <summary>
        /// The record of dict chosen in the design item dialog, null when the dialog is cancelled.
        /// </summary>
        private static string ChooseItem(string dict)
        {
            BellaVan.SelectDesignItem item = new BellaVan.SelectDesignItem(dict, false);
            return Application.ShowModalDialog(item) == System.Windows.Forms.DialogResult.OK ? item.strResult : null;
        }

        private static List<Face> Faces(List<facecrlist> fl)
        {
            return fl.Select(f => new Face(f.Vertex1, f.Vertex2, f.Vertex3, true, true, true, true)).ToList();
        }

        /// <summary>
        /// The straight cut is AppExtension.LineProfile's; its plan distances from the start are
        /// turned into stations between staA and staB.
        /// </summary>
        private static void CutChord(List<Face> faces, Point3d a, Point3d b, double staA, double staB, double offset, List<double[]> presek)
        {
            double len = new Point2d(a.X, a.Y).GetDistanceTo(new Point2d(b.X, b.Y));
            if (len == 0) return;
            Vector3d side = new Vector3d(b.Y - a.Y, a.X - b.X, 0) * (offset / len);
            foreach (string[] r in AppExtension.LineProfile(faces, new Point2d(a.X + side.X, a.Y + side.Y), new Point2d(b.X + side.X, b.Y + side.Y)))
                presek.Add(new double[] { staA + (staB - staA) * double.Parse(r[0]) / len, double.Parse(r[1]), staA + (staB - staA) * double.Parse(r[2]) / len, double.Parse(r[3]) });
        }

        /// <summary>
        /// Cuts the triangles along the arc from angle a0 through the signed angle theta (positive
        /// counterclockwise). The arc is split where it crosses a triangle edge; each piece whose
        /// middle lies in the triangle gives a row, with the elevations of the triangle's plane at
        /// its ends.
        /// </summary>
        private static void CutArc(List<facecrlist> fl, Point3d center, double radius, double a0, double theta, bool forward, double staA, double staB, double offset, List<double[]> presek)
        {
            // Moving counterclockwise the right side is outward.
            double r = radius + offset * Math.Sign(theta) * (forward ? 1 : -1);
            Func<double, Point3d> at = t => new Point3d(center.X + r * Math.Cos(a0 + t * theta), center.Y + r * Math.Sin(a0 + t * theta), 0);
            foreach (facecrlist f in fl)
            {
                Point3d[] v = { f.Vertex1, f.Vertex2, f.Vertex3 };
                if (v.Max(p => p.X) < center.X - r || v.Min(p => p.X) > center.X + r || v.Max(p => p.Y) < center.Y - r || v.Min(p => p.Y) > center.Y + r) continue;
                List<double> ts = new List<double> { 0, 1 };
                for (int e = 0; e < 3; e++)
                {
                    Point3d p = v[e], q = v[(e + 1) % 3];
                    double dx = q.X - p.X, dy = q.Y - p.Y, fx = p.X - center.X, fy = p.Y - center.Y;
                    double qa = dx * dx + dy * dy, qb = 2 * (fx * dx + fy * dy), qc = fx * fx + fy * fy - r * r, disc = qb * qb - 4 * qa * qc;
                    if (qa == 0 || disc < 0) continue;
                    foreach (double u in new[] { (-qb - Math.Sqrt(disc)) / (2 * qa), (-qb + Math.Sqrt(disc)) / (2 * qa) })
                    {
                        if (u < 0 || u > 1) continue;
                        double phi = Math.Atan2(fy + u * dy, fx + u * dx);
                        double s = (theta > 0 ? phi - a0 : a0 - phi) % (2 * Math.PI);
                        if (s < 0) s += 2 * Math.PI;
                        if (s <= Math.Abs(theta)) ts.Add(s / Math.Abs(theta));
                    }
                }
                ts = ts.Distinct().OrderBy(t => t).ToList();
                for (int i = 0; i + 1 < ts.Count; i++)
                {
                    if (ts[i + 1] - ts[i] < 1e-12 || Pontri(at(0.5 * (ts[i] + ts[i + 1])), f.Vertex1, f.Vertex2, f.Vertex3, true) == null) continue;
                    Point3d p1 = Pontri(at(ts[i]), f.Vertex1, f.Vertex2, f.Vertex3, false).Value, p2 = Pontri(at(ts[i + 1]), f.Vertex1, f.Vertex2, f.Vertex3, false).Value;
                    double s1 = staA + (staB - staA) * (forward ? ts[i] : 1 - ts[i]), s2 = staA + (staB - staA) * (forward ? ts[i + 1] : 1 - ts[i + 1]);
                    presek.Add(s1 <= s2 ? new double[] { s1, p1.Z, s2, p2.Z } : new double[] { s2, p2.Z, s1, p1.Z });
                }
            }
        }
    }
}
