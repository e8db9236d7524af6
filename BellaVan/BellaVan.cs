using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcAp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace BellaVan
{
    /// <summary>
    /// Design-data helpers shared by the plan, profile, model and section commands. Alignment rows
    /// are {hex handle, start station, end station, "F"/"B"}; a positive offset lies right of the
    /// travel direction. Profile rows (VCL) are {station, elevation, vertical radius}.
    /// </summary>
    public static class BellaVan
    {
        public static bool _ToolTip = true;
        public static bool _CECSSmartData;
        public static ObjectId[] _selProfilIds = new ObjectId[0];

        /// <summary>
        /// Projects pt on the alignment elements. Returns the foot point with its station and signed
        /// offset, or null (station and offset -999999) when pt lies beyond either end.
        /// </summary>
        public static Point3d? GetStationOffsetHcl(List<string[]> hcl, Point3d pt, out double sta, out double off)
        {
            sta = -999999; off = -999999;
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            Point3d? best = null;
            double bestDist = double.MaxValue;
            bool outside = false;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                for (int i = 0; i < hcl.Count; i++)
                {
                    Curve c = (Curve)tr.GetObject(GetIdFromHandleString(hcl[i][0]), OpenMode.ForRead);
                    Point3d foot = c.GetClosestPointTo(new Point3d(pt.X, pt.Y, c.StartPoint.Z), false);
                    double dist = new Point2d(pt.X, pt.Y).GetDistanceTo(new Point2d(foot.X, foot.Y));
                    if (dist >= bestDist) continue;
                    bool forward = hcl[i][3] == "F";
                    double len = c.GetDistAtPoint(c.EndPoint);
                    double d = forward ? c.GetDistAtPoint(foot) : len - c.GetDistAtPoint(foot);
                    Vector3d t = c.GetFirstDerivative(foot).GetNormal();
                    if (!forward) t = t.Negate();
                    Vector3d v = new Vector3d(pt.X - foot.X, pt.Y - foot.Y, 0);
                    double s1 = double.Parse(hcl[i][1]);
                    double s2 = double.Parse(hcl[i][2]);
                    bestDist = dist;
                    best = foot;
                    sta = len > 0 ? s1 + (s2 - s1) * d / len : s1;
                    off = v.DotProduct(t.RotateBy(-0.5 * Math.PI, Vector3d.ZAxis));
                    // Nearest to the travel start of the first element or the travel end of the
                    // last one without projecting square onto it: the point lies beyond that end.
                    outside = ((i == 0 && d < 1e-9) || (i == hcl.Count - 1 && len - d < 1e-9)) && Math.Abs(t.DotProduct(v)) > 1e-6 * Math.Max(1, v.Length);
                }
            }
            if (best == null || outside) { sta = -999999; off = -999999; return null; }
            return best;
        }

        /// <summary>
        /// The point at station sta and offset off (positive to the right), and the unit travel
        /// direction there; null when no element holds the station. A station listed to the cm
        /// just past the end (0+284.25 for 284.2478) takes the end.
        /// </summary>
        public static Point3d? FindPtByStationOffset(List<string[]> hcl, double sta, double off, ref Vector3d dir)
        {
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            foreach (string[] row in hcl)
            {
                double s1 = double.Parse(row[1]);
                double s2 = double.Parse(row[2]);
                if (sta < s1 - 1e-9 || sta > s2 + (row == hcl[hcl.Count - 1] ? 0.005 : 1e-9)) continue;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Curve c = (Curve)tr.GetObject(GetIdFromHandleString(row[0]), OpenMode.ForRead);
                    double len = c.GetDistAtPoint(c.EndPoint);
                    double d = s2 > s1 ? Math.Max(0, Math.Min(len, (sta - s1) / (s2 - s1) * len)) : 0;
                    bool forward = row[3] == "F";
                    Point3d p = c.GetPointAtDist(forward ? d : len - d);
                    Vector3d t = c.GetFirstDerivative(p).GetNormal();
                    if (!forward) t = t.Negate();
                    dir = t;
                    return p.Add(t.RotateBy(-0.5 * Math.PI, Vector3d.ZAxis).MultiplyBy(off));
                }
            }
            return null;
        }

        /// <summary>
        /// The block definition named blockName; when the drawing lacks it, it is loaded from
        /// folder\blockName.dwg.
        /// </summary>
        public static ObjectId RegisterBlockDef(string blockName, string folder)
        {
            Document doc = AcAp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    if (bt.Has(blockName)) return bt[blockName];
                }
                using (Database src = new Database(false, true))
                {
                    src.ReadDwgFile(Path.Combine(folder, blockName + ".dwg"), FileShare.Read, true, "");
                    return db.Insert(blockName, src, true);
                }
            }
        }

        /// <summary>
        /// Every group that holds the object (empty when none).
        /// </summary>
        public static Group[] GetGroupsForObjectId(this ObjectId oId)
        {
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            List<Group> groups = new List<Group>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBObject obj = tr.GetObject(oId, OpenMode.ForRead);
                foreach (ObjectId id in obj.GetPersistentReactorIds())
                {
                    if (id.IsErased) continue;
                    Group gr = tr.GetObject(id, OpenMode.ForRead) as Group;
                    if (gr != null) groups.Add(gr);
                }
                tr.Commit();
            }
            return groups.ToArray();
        }

        /// <summary>
        /// The groups whose description starts with descPrefix.
        /// </summary>
        public static List<Group> GetAllGroups(string descPrefix)
        {
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            List<Group> groups = new List<Group>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary grpDic = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead);
                foreach (DBDictionaryEntry entry in grpDic)
                {
                    Group gr = (Group)tr.GetObject(entry.Value, OpenMode.ForRead);
                    if (gr.Description.StartsWith(descPrefix)) groups.Add(gr);
                }
                tr.Commit();
            }
            return groups;
        }

        /// <summary>
        /// The group whose description is desc, or null.
        /// </summary>
        public static Group GetGroupForDesc(string desc)
        {
            return GetAllGroups(desc).FirstOrDefault(x => x.Description == desc);
        }

        /// <summary>
        /// The object id for a handle written as hexadecimal text.
        /// </summary>
        public static ObjectId GetIdFromHandleString(string handle)
        {
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            return db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0);
        }

        /// <summary>
        /// The stored profile alignment: rows {station, elevation, vertical radius}; empty when the
        /// name is not stored.
        /// </summary>
        public static List<double[]> GetVclFromProfileName(string profileName)
        {
            List<double[]> vcl = new List<double[]>();
            ResultBuffer rb = NOD.getXRecord("ELRILOR_ProfileAlignments", profileName);
            if (rb == null) return vcl;
            foreach (TypedValue tv in rb.AsArray())
            {
                Point3d p = (Point3d)tv.Value;
                vcl.Add(new double[] { p.X, p.Y, p.Z });
            }
            return vcl;
        }

        /// <summary>
        /// Elevation on the profile, null outside it: the tangent between the two points that
        /// bracket the station, corrected on the vertical curve of either point.
        /// </summary>
        public static double? GetElevationForStation(List<double[]> vcl, double sta)
        {
            for (int i = 0; i + 1 < vcl.Count; i++)
            {
                if (sta < vcl[i][0] || sta > vcl[i + 1][0]) continue;
                double g = (vcl[i + 1][1] - vcl[i][1]) / (vcl[i + 1][0] - vcl[i][0]);
                double elev = vcl[i][1] + (sta - vcl[i][0]) * g;
                // Within the tangent length T = R * |grade change| / 2 of a profile point, the
                // parabola lies sign(change) * (T - x)^2 / 2R off the tangent, x from that point.
                if (i > 0)
                {
                    double r = Math.Abs(vcl[i][2]);
                    double dg = g - (vcl[i][1] - vcl[i - 1][1]) / (vcl[i][0] - vcl[i - 1][0]);
                    double t = 0.5 * r * Math.Abs(dg), x = sta - vcl[i][0];
                    if (x < t) elev += Math.Sign(dg) * (t - x) * (t - x) / (2 * r);
                }
                if (i + 2 < vcl.Count)
                {
                    double r = Math.Abs(vcl[i + 1][2]);
                    double dg = (vcl[i + 2][1] - vcl[i + 1][1]) / (vcl[i + 2][0] - vcl[i + 1][0]) - g;
                    double t = 0.5 * r * Math.Abs(dg), x = vcl[i + 1][0] - sta;
                    if (x < t) elev += Math.Sign(dg) * (t - x) * (t - x) / (2 * r);
                }
                return elev;
            }
            return null;
        }

        /// <summary>
        /// Elevation on a profile of straight segments {sta1, y1, sta2, y2}, null outside them.
        /// </summary>
        public static double? GetTclElevationForStation(List<double[]> tcl, double sta)
        {
            foreach (double[] s in tcl)
            {
                if (sta < s[0] || sta > s[2]) continue;
                return s[2] == s[0] ? s[1] : s[1] + (s[3] - s[1]) * (sta - s[0]) / (s[2] - s[0]);
            }
            return null;
        }

        /// <summary>
        /// Longitudinal grade (ratio) of the profile at the station, null outside it.
        /// </summary>
        public static double? GetLonGradeForStation(List<double[]> vcl, double sta)
        {
            double s1 = GetElevationForStation(vcl, sta - 0.001) != null ? sta - 0.001 : sta;
            double s2 = GetElevationForStation(vcl, sta + 0.001) != null ? sta + 0.001 : sta;
            double? e1 = GetElevationForStation(vcl, s1), e2 = GetElevationForStation(vcl, s2);
            if (e1 == null || e2 == null || s2 <= s1) return null;
            return (e2.Value - e1.Value) / (s2 - s1);
        }

        /// <summary>
        /// Grades (ratios) of the tangents between consecutive profile points.
        /// </summary>
        public static IEnumerable<double> GetGradesListForVcl(List<double[]> vcl)
        {
            for (int i = 0; i + 1 < vcl.Count; i++)
                yield return (vcl[i + 1][1] - vcl[i][1]) / (vcl[i + 1][0] - vcl[i][0]);
        }

        /// <summary>
        /// Cross slopes {left, right} at the station from the {station, slope} patterns, linear
        /// between pattern points and held beyond the ends.
        /// </summary>
        public static double[] SuperelevationForStation(double sta, List<double[]> left, List<double[]> right)
        {
            return new double[] { CantForStation(sta, left), CantForStation(sta, right) };
        }

        /// <summary>
        /// Value at the station from {station, value} rows, linear between rows and held beyond
        /// the ends (0 for no rows).
        /// </summary>
        public static double CantForStation(double sta, List<double[]> data)
        {
            if (data.Count == 0) return 0;
            int j = data.FindIndex(x => x[0] >= sta);
            if (j == -1) return data.Last()[1];
            if (j == 0 || data[j][0] == data[j - 1][0]) return data[j][1];
            double t = (sta - data[j - 1][0]) / (data[j][0] - data[j - 1][0]);
            return data[j - 1][1] + (data[j][1] - data[j - 1][1]) * t;
        }

        /// <summary>
        /// {radius (0 on a straight), element start station, element end station} of the element
        /// at the station; zeros when no element holds it.
        /// </summary>
        public static double[] GetElementDataForStation(List<string[]> hcl, double sta)
        {
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            foreach (string[] row in hcl)
            {
                double s1 = double.Parse(row[1]);
                double s2 = double.Parse(row[2]);
                if (sta < s1 || sta > s2) continue;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Curve c = (Curve)tr.GetObject(GetIdFromHandleString(row[0]), OpenMode.ForRead);
                    if (c is Arc) return new double[] { ((Arc)c).Radius, s1, s2 };
                    if (!(c is Polyline)) return new double[] { 0, s1, s2 };
                    // A transition is drawn as a polyline: its radius at the station is that of the
                    // circle through three points one unit apart around it.
                    double len = c.GetDistAtPoint(c.EndPoint);
                    double d = s2 > s1 ? (sta - s1) / (s2 - s1) * len : 0;
                    double step = Math.Min(1.0, len / 4);
                    d = Math.Max(step, Math.Min(len - step, d));
                    Point3d a = c.GetPointAtDist(d - step), b = c.GetPointAtDist(d), e = c.GetPointAtDist(d + step);
                    double area2 = Math.Abs((b.X - a.X) * (e.Y - a.Y) - (e.X - a.X) * (b.Y - a.Y));
                    double r = area2 < 1e-12 ? 0 : a.DistanceTo(b) * b.DistanceTo(e) * e.DistanceTo(a) / (2 * area2);
                    return new double[] { r, s1, s2 };
                }
            }
            return new double[3];
        }

        /// <summary>
        /// The stations of a stored station set (record: alignment name, then the stations).
        /// </summary>
        public static List<double> StationsSetPoints(string setName)
        {
            return NOD.getXRecord("CECS_StationsSet", setName).AsArray().Skip(1).Select(x => Convert.ToDouble(x.Value)).ToList();
        }

        /// <summary>
        /// The stations of a stored section lines set (record: alignment name, first section
        /// number, name prefix, then one point per section with the station in X).
        /// </summary>
        public static List<double> SectionsSetPoints(string setName)
        {
            return NOD.getXRecord("ELRILOR_SectionLinesSet", setName).AsArray().Skip(3).Select(x => ((Point3d)x.Value).X).ToList();
        }

        /// <summary>
        /// The sections of a stored section lines set as {X, Y, Z} rows, with its first section
        /// number and name prefix.
        /// </summary>
        public static List<double[]> SectionsSetData(string setName, ref int number, ref string prefix)
        {
            TypedValue[] tvs = NOD.getXRecord("ELRILOR_SectionLinesSet", setName).AsArray();
            number = Convert.ToInt32(tvs[1].Value);
            prefix = tvs[2].Value.ToString();
            return tvs.Skip(3).Select(x => (Point3d)x.Value).Select(p => new double[] { p.X, p.Y, p.Z }).ToList();
        }

        /// <summary>
        /// The profile view frame (CECS_ProfileView) holding pt; when none holds it and inside is
        /// false, the nearest one. Null when there is none.
        /// </summary>
        public static Entity GetProfileForPoint(Point3d pt, bool inside)
        {
            return ViewForPoint("CECS_ProfileView", pt, inside);
        }

        /// <summary>
        /// The section view frame (CECS_SectionView) holding pt, as GetProfileForPoint.
        /// </summary>
        public static Entity GetSectionForPoint(Point3d pt, bool inside)
        {
            return ViewForPoint("CECS_SectionView", pt, inside);
        }

        private static Entity ViewForPoint(string app, Point3d pt, bool inside)
        {
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            Entity best = null;
            double bestDist = double.MaxValue;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                foreach (ObjectId id in space)
                {
                    Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    if (ent == null || ent.GetXDataForApplication(app) == null) continue;
                    Extents3d ext = ent.GeometricExtents;
                    double dx = Math.Max(0, Math.Max(ext.MinPoint.X - pt.X, pt.X - ext.MaxPoint.X));
                    double dy = Math.Max(0, Math.Max(ext.MinPoint.Y - pt.Y, pt.Y - ext.MaxPoint.Y));
                    double dist = Math.Sqrt(dx * dx + dy * dy);
                    if ((inside && dist > 0) || dist >= bestDist) continue;
                    best = ent;
                    bestDist = dist;
                }
                tr.Commit();
            }
            return best;
        }

        /// <summary>
        /// The profile view frame drawn for the alignment, or null.
        /// </summary>
        public static Entity GetProfileForAlignment(string alignment)
        {
            Database db = AcAp.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                foreach (ObjectId id in space)
                {
                    Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                    ResultBuffer rb = ent?.GetXDataForApplication("CECS_ProfileView");
                    if (rb != null && rb.AsArray()[1].Value.ToString() == alignment) return ent;
                }
            }
            return null;
        }

        /// <summary>
        /// Key stations of the alignment: the start of every element and the end of the last.
        /// </summary>
        public static List<double> AlignmentKeyPoints(string alignment)
        {
            List<string[]> hcl = RalveTro.PlanCommand.GetHclFromXrecord(alignment);
            List<double> sta = hcl.Select(x => double.Parse(x[1])).ToList();
            if (hcl.Count > 0) sta.Add(double.Parse(hcl.Last()[2]));
            return sta.Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Key stations of the profile: its points and, with curvePoints, the start and end of each
        /// vertical curve (tangent length R * |grade change| / 2).
        /// </summary>
        public static List<double> ProfileAlignmentKeyPoints(string profileName, bool curvePoints = true)
        {
            List<double[]> vcl = GetVclFromProfileName(profileName);
            List<double> sta = vcl.Select(x => x[0]).ToList();
            List<double> grades = GetGradesListForVcl(vcl).ToList();
            for (int i = 1; curvePoints && i + 1 < vcl.Count; i++)
            {
                double t = 0.5 * Math.Abs(vcl[i][2]) * Math.Abs(grades[i] - grades[i - 1]);
                if (t <= 0) continue;
                sta.Add(vcl[i][0] - t);
                sta.Add(vcl[i][0] + t);
            }
            return sta.Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Key stations of a superelevation pattern: the stations of its points on both sides.
        /// </summary>
        public static List<double> SuperelevationKeyPoints(string patternName)
        {
            return NOD.getXRecord("CECS_SuperelevationPattern", patternName).AsArray()
                .Select(x => ((Point3d)x.Value).X).Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>
        /// Rewrites handle references (1005) in the XData of the current space's entities and of
        /// the groups from each pair's old handle to its new one.
        /// </summary>
        public static void XDataHandlesSwitcher(List<Tuple<Handle, Handle>> pairs)
        {
            Document doc = AcAp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (doc.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                List<ObjectId> ids = new List<ObjectId>();
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead)) ids.Add(id);
                foreach (DBDictionaryEntry entry in (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead)) ids.Add(entry.Value);
                foreach (ObjectId id in ids)
                {
                    DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                    if (obj.XData == null) continue;
                    TypedValue[] tvs = obj.XData.AsArray();
                    bool changed = false;
                    for (int i = 0; i < tvs.Length; i++)
                    {
                        if (tvs[i].TypeCode != (short)DxfCode.ExtendedDataHandle) continue;
                        long h = Convert.ToInt64(tvs[i].Value.ToString(), 16);
                        Tuple<Handle, Handle> pair = pairs.Find(x => x.Item1.Value == h);
                        if (pair == null) continue;
                        tvs[i] = new TypedValue((int)DxfCode.ExtendedDataHandle, pair.Item2);
                        changed = true;
                    }
                    if (!changed) continue;
                    obj.UpgradeOpen();
                    obj.XData = new ResultBuffer(tvs);
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// The values saved under HKCU\Software\ValnoTro\CECS 3\section (empty when none).
        /// </summary>
        public static Dictionary<string, string> ReadRegistryDefaults(string section)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\ValnoTro\CECS 3\" + section))
            {
                if (key == null) return values;
                foreach (string name in key.GetValueNames()) values[name] = key.GetValue(name).ToString();
            }
            return values;
        }

        /// <summary>
        /// Saves the values under HKCU\Software\ValnoTro\CECS 3\section.
        /// </summary>
        public static void WriteRegistryDefaults(string section, Dictionary<string, string> values)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\ValnoTro\CECS 3\" + section))
            {
                foreach (KeyValuePair<string, string> kv in values) key.SetValue(kv.Key, kv.Value);
            }
        }
    }
}
