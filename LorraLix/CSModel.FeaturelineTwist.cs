/*
 * Builds a sloped ribbon of 3D faces along a picked 3D polyline, as the FTLINETWIST command. The
 * command reads the polyline's vertices and marks its direction on screen. It can let the user
 * bound a stretch with start and end picks, then asks for left and right widths (or edge curves)
 * and a start and end cross grade. In one transaction each kept vertex becomes a station: a
 * horizontal cross direction is found, the grade is interpolated by distance, left and right
 * points are placed, and two triangular faces join each section to the previous one. The side
 * points also become two 3D polylines whose xdata holds the source handle, and a second
 * transaction groups the faces.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using RalveTro;
using System.Collections.Generic;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Colors;
using System.Linq;
using System;
using BellaVan;
using Acap = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;

namespace LorraLix
{
    public partial class CSModel
    {
        [CommandMethod("FTLINETWIST")]
        public static void FeaturelineTwist()//参数化变换模型曲面
        {
            // Returns silently when the license check fails, before anything is opened or drawn.
            if (!LicenseManager.Instance.TestValid()) return;
            Document doc = Acap.DocumentManager.MdiActiveDocument;
            //Select featureline
            PromptEntityOptions peo = new PromptEntityOptions("\nPick featureline");
            peo.SetRejectMessage("Please select featureline 3d polyline entity!");
            // The true flag also accepts classes derived from Polyline3d.
            peo.AddAllowedClass(typeof(Polyline3d), true);
            PromptEntityResult per = doc.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;
            //保存featureline相关数据信息
            ObjectId flId = per.ObjectId;
            // This read-only transaction is disposed without a commit, which aborts it; it only
            // copies vertex positions into the static _vertices list.
            Transaction tr = doc.Database.TransactionManager.StartTransaction();
            _featureline = (Polyline3d)tr.GetObject(flId, OpenMode.ForRead);
            _vertices.Clear();
            foreach (ObjectId item in _featureline)
            {
                PolylineVertex3d v = (PolylineVertex3d)tr.GetObject(item, OpenMode.ForRead);
                // Erased vertices are skipped so the positions match the visible polyline.
                if (v.IsErased) continue;
                _vertices.Add(v.Position);
            }
            tr.Dispose();
            //显示边线和边线上的法向量
            SurfaceCmd.ClearTransientGraphics();
            DBObjectCollection objs = new DBObjectCollection();
            var tm = TransientManager.CurrentTransientManager;
            // For every segment a green chevron is drawn at its midpoint. The segment direction
            // rotated by +135° and −135° about Z gives two arms pointing back from the midpoint,
            // so the tip shows which way the polyline runs. This matters because left and right
            // below follow that direction. Each arm is a third of the half-segment: for a 12-unit
            // segment, pt1 to midpoint is 6 and each arm is about 2.
            for (int i = 0; i < _vertices.Count - 1; i++)
            {
                Point3d pt1 = _vertices[i];
                Point3d pt2 = CsUtil.mid(pt1, _vertices[i + 1]);
                double lng = 0.333 * pt1.DistanceTo(pt2);
                Vector3d vec = pt1.GetVectorTo(pt2);
                vec = vec.RotateBy(Math.PI * 3 / 4, Vector3d.ZAxis);
                vec = vec.GetNormal();
                Line l = new Line(
                    pt2.Add(vec.MultiplyBy(lng)), pt2);
                l.Color = Color.FromRgb(0, 255, 0);
                objs.Add(l);
                // Each line is also kept in objs so that exactly these temporary graphics can be
                // removed once the keyword prompt is answered.
                tm.AddTransient(l, TransientDrawingMode.Main, 128, new IntegerCollection());
                vec = pt1.GetVectorTo(pt2);
                vec = vec.RotateBy(-Math.PI * 3 / 4, Vector3d.ZAxis);
                vec = vec.GetNormal();
                l = new Line(
                    pt2.Add(vec.MultiplyBy(lng)), pt2);
                l.Color = Color.FromRgb(0, 255, 0);
                objs.Add(l);
                tm.AddTransient(l, TransientDrawingMode.Main, 128, new IntegerCollection());
            }
            //Select是否选择起点&终点
            PromptKeywordOptions pko = new PromptKeywordOptions("\nDefine start&end point on featureline?");
            pko.Keywords.Add("No");
            pko.Keywords.Add("Yes");
            pko.Keywords.Default = "No";
            pko.AppendKeywordsToMessage = true;
            PromptResult pr = doc.Editor.GetKeywords(pko);
            // The direction marks are cleared before the result is checked, so a cancelled prompt
            // also removes them.
            SurfaceCmd.ClearTransientGraphics(objs);
            if (pr.Status != PromptStatus.OK) return;
            Point3d startPt = Point3d.Origin, endPt = Point3d.Origin;
            bool isStartEnd = false;
            if (pr.StringResult == "Yes")
            {
                // Vertex positions are reloaded, and the point monitor is attached only for the
                // two point picks. Every exit from this branch detaches it and resets
                // _featureline, _vertices and _start.
                tr = doc.Database.TransactionManager.StartTransaction();
                _featureline = (Polyline3d)tr.GetObject(flId, OpenMode.ForRead);
                _vertices.Clear();
                foreach (ObjectId item in _featureline)
                {
                    PolylineVertex3d v = (PolylineVertex3d)tr.GetObject(item, OpenMode.ForRead);
                    if (v.IsErased) continue;
                    _vertices.Add(v.Position);
                }
                tr.Dispose();
                doc.Editor.PointMonitor += Editor_PointMonitor;
                isStartEnd = true;
                PromptPointOptions ppo = new PromptPointOptions("\nStarting point");
                PromptPointResult ppr = doc.Editor.GetPoint(ppo);
                // Cancelling either pick ends the whole command after the same reset as a normal
                // finish.
                if (ppr.Status != PromptStatus.OK)
                {
                    _featureline = null;
                    _vertices = new List<Point3d>();
                    _start = null;
                    doc.Editor.PointMonitor -= Editor_PointMonitor;
                    SurfaceCmd.ClearTransientGraphics();
                    SurfaceCmd.ClearTransientGraphics(objs);
                    return;
                }
                startPt = ppr.Value;
                // The pick keeps its X and Y but takes the elevation of the vertex nearest in
                // plan, found by squared XY distance. A pick at (10,5,0) near a vertex at
                // (11,5,32.4) becomes (10,5,32.4).
                Point3d p = _vertices.OrderBy(x => Math.Pow(x.X - startPt.X, 2) + Math.Pow(x.Y - startPt.Y, 2)).First();
                startPt = new Point3d(startPt.X, startPt.Y, p.Z);
                // _start holds the start pick while the end point is being picked.
                _start = startPt;
                ppo = new PromptPointOptions("\nEnding point");
                ppr = doc.Editor.GetPoint(ppo);
                if (ppr.Status != PromptStatus.OK)
                {
                    _featureline = null;
                    _vertices = new List<Point3d>();
                    _start = null;
                    doc.Editor.PointMonitor -= Editor_PointMonitor;
                    SurfaceCmd.ClearTransientGraphics();
                    SurfaceCmd.ClearTransientGraphics(objs);
                    return;
                }
                endPt = ppr.Value;
                p = _vertices.OrderBy(x => Math.Pow(x.X - endPt.X, 2) + Math.Pow(x.Y - endPt.Y, 2)).First();
                endPt = new Point3d(endPt.X, endPt.Y, p.Z);
                doc.Editor.PointMonitor -= Editor_PointMonitor;
                _featureline = null;
                _vertices = new List<Point3d>();
                _start = null;
                SurfaceCmd.ClearTransientGraphics();
                SurfaceCmd.ClearTransientGraphics(objs);
            }
            //Prepare xdata to link featureline idx bwtween Surface model and featureline
            PlanCommand.AddRegAppTableRecord("ELRILOR_Featureline");
            TypedValue[] values = new TypedValue[] {
                new TypedValue(1001, "ELRILOR_Featureline"),
                new TypedValue((int)DxfCode.ExtendedDataAsciiString, "FLINE_MODEL")};
            //获取左侧横向比降或线路 endl
            PromptDoubleOptions pdo = new PromptDoubleOptions("\nLeft width");
            pdo.AllowNegative = false;
            // Typing the keyword instead of a number switches the left side to an edge curve. w1
            // then stays −1, and a negative width later means "intersect with the curve" instead
            // of "offset". AllowNegative = false keeps typed widths out of that range.
            pdo.Keywords.Add("to Edgeline");
            PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK && pdr.Status != PromptStatus.Keyword) return;
            double w1 = -1, w2 = -1;
            ObjectId id1 = ObjectId.Null, id2 = ObjectId.Null;
            if (pdr.Status != PromptStatus.Keyword)
            {
                w1 = pdr.Value;
            }
            else
            {
                PromptEntityOptions peo1 = new PromptEntityOptions("\nPick line/arc/polyline edge");
                peo1.SetRejectMessage("\nMust pick LINE, ARC or POLYLINE entity!!!");
                peo1.AddAllowedClass(typeof(Line), true);
                peo1.AddAllowedClass(typeof(Arc), true);
                peo1.AddAllowedClass(typeof(Polyline), true);
                PromptEntityResult per1 = doc.Editor.GetEntity(peo1);
                if (per1.Status != PromptStatus.OK) return;
                id1 = per1.ObjectId;
            }
            //获取右侧横向比降或线路 edger
            pdo = new PromptDoubleOptions("\nRight width");
            pdo.AllowNegative = false;
            pdo.Keywords.Add("to Edgeline");
            pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK && pdr.Status != PromptStatus.Keyword) return;
            if (pdr.Status != PromptStatus.Keyword)
            {
                w2 = pdr.Value;
            }
            else
            {
                PromptEntityOptions peo1 = new PromptEntityOptions("\nPick line/arc/polyline edge");
                peo1.SetRejectMessage("\nMust pick LINE, ARC or POLYLINE entity!!!");
                peo1.AddAllowedClass(typeof(Line), true);
                peo1.AddAllowedClass(typeof(Arc), true);
                peo1.AddAllowedClass(typeof(Polyline), true);
                PromptEntityResult per1 = doc.Editor.GetEntity(peo1);
                if (per1.Status != PromptStatus.OK) return;
                id2 = per1.ObjectId;
            }
            //获取参数两端的横坡
            pdo = new PromptDoubleOptions("\nStarting cross grade");
            pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK) return;
            double slopeStart = pdr.Value;
            pdo = new PromptDoubleOptions("\nEnding cross grade");
            pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK) return;
            double slopeEnd = pdr.Value;

            // The lock covers both write transactions and is released on each early return below
            // as well as at the end.
            DocumentLock dl = doc.LockDocument();
            ObjectIdCollection surfids = new ObjectIdCollection();
            using (Transaction adTrans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)adTrans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                Polyline3d featureline = (Polyline3d)adTrans.GetObject(flId, OpenMode.ForRead);
                Curve edgeLeft = id1 == ObjectId.Null ? null : (Curve)adTrans.GetObject(id1, OpenMode.ForRead);
                Curve edgeRight = id2 == ObjectId.Null ? null : (Curve)adTrans.GetObject(id2, OpenMode.ForRead);
                Point3d left = Point3d.Origin, right = Point3d.Origin;
                bool fs = true;
                List<Point3d> tmp = new List<Point3d>();
                double paramStart, paramEnd;
                // paramStart and paramEnd are distances along the polyline, not curve parameters.
                // With picks, each is the distance to the closest point on the polyline itself,
                // not extended past its ends.
                if (isStartEnd)
                {
                    paramStart = featureline.GetDistAtPoint(featureline.GetClosestPointTo(startPt, false));
                    paramEnd = featureline.GetDistAtPoint(featureline.GetClosestPointTo(endPt, false));
                }
                else
                {
                    paramStart = featureline.GetDistAtPoint(featureline.StartPoint);
                    paramEnd = featureline.GetDistAtPoint(featureline.EndPoint);
                    // On a closed polyline the end point is the start point, so its distance reads
                    // as 0; the full length is used instead.
                    if (paramEnd == 0) paramEnd = featureline.Length;
                }
                // A start pick lying further along the polyline than the end pick ends the command
                // without creating anything.
                if (paramEnd < paramStart)
                {
                    adTrans.Abort();
                    dl.Dispose();
                    return;
                }
                foreach (ObjectId id in featureline)
                {
                    PolylineVertex3d v = (PolylineVertex3d)adTrans.GetObject(id, OpenMode.ForRead);
                    if (v.IsErased) continue;
                    // Only actual vertices whose distance falls in the range become stations. The
                    // picked points are not inserted, so the model starts and ends at the nearest
                    // vertices inside the range.
                    if (featureline.GetDistAtPoint(v.Position) < paramStart ||
                        featureline.GetDistAtPoint(v.Position) > paramEnd)
                        continue;
                    // Of consecutive vertices closer than 1e-4, only the first is kept; Distinct
                    // then drops exact repeats anywhere in the list.
                    if (tmp.Count != 0 && v.Position.DistanceTo(tmp.Last()) < 1.0e-4) continue;
                    tmp.Add(v.Position);
                    v.Close();
                }
                tmp = tmp.Distinct().ToList();
                // With no vertex in range there is nothing to build, so the transaction is
                // aborted.
                if (tmp.Count == 0)
                {
                    adTrans.Abort();
                    dl.Dispose();
                    return;
                }
                // length runs between the first and last kept stations and is the divisor for the
                // grade interpolation.
                double length = featureline.GetDistAtPoint(tmp.Last()) - featureline.GetDistAtPoint(tmp.First());
                int idx = 0;
                List<Point3d> lefts = new List<Point3d>();
                List<Point3d> rights = new List<Point3d>();
                // For a closed polyline the first station is appended again so the closing segment
                // gets a section; this happens after length is taken.
                if (featureline.Closed) tmp.Add(tmp.First());
                // lastPt starts as the final station, so a first station coinciding with it, as on
                // a closed polyline, is skipped. Afterwards it holds the last station that
                // produced a section, and any station within 1e-4 of it is skipped too.
                Point3d lastPt = tmp.Last();
                foreach (Point3d pt in tmp)
                {
                    if (pt.DistanceTo(lastPt) < 1.0e-4)
                    {
                        idx++;
                        continue;
                    }
                    //Find dir
                    Vector3d vec;
                    // End stations use their single adjacent segment. Its direction is flattened
                    // to XY and renormalized so the cross section stays horizontal.
                    if (idx == tmp.Count - 1)
                    {
                        Point3d p = tmp[idx - 1];
                        vec = p.GetVectorTo(pt);
                        vec = vec.GetNormal();
                        vec = new Vector3d(vec.X, vec.Y, 0);
                        vec = vec.GetNormal();
                    }
                    else
                    {
                        if (idx == 0)
                        {
                            vec = pt.GetVectorTo(tmp[idx + 1]);
                            vec = vec.GetNormal();
                            vec = new Vector3d(vec.X, vec.Y, 0);
                            vec = vec.GetNormal();
                        }
                        else
                        {
                            Point3d p = tmp[idx - 1];
                            var tmp1 = p.GetVectorTo(pt);
                            Vector3d vec1 = tmp1.GetNormal();
                            var tmp2 = pt.GetVectorTo(tmp[idx + 1]);
                            Vector3d vec2 = tmp2.GetNormal();
                            // At interior stations the two unit directions are summed in XY. This
                            // gives the bisector, so the cross section splits the corner angle
                            // evenly; its length 1/cos(half the turn in plan) widens the section so
                            // its sides stay parallel to each segment.
                            tmp2 = new Vector3d(vec1.X + vec2.X, vec1.Y + vec2.Y, 0);
                            // A 90° turn in plan gives a half-angle of 45°, so vec has length
                            // 1/cos 45° ≈ 1.414; a straight run gives angle 0 and length 1.
                            vec = tmp2.GetNormal().MultiplyBy(1 / Math.Cos(0.5 * new Vector3d(vec1.X, vec1.Y, 0).GetAngleTo(new Vector3d(vec2.X, vec2.Y, 0))));
                        }
                    }
                    //Calculate slope
                    double slope = slopeStart + (slopeEnd - slopeStart) * (featureline.GetDistAtPoint(pt) - featureline.GetDistAtPoint(tmp.First())) / length;
                    Point3d pt1;
                    // Rotating vec by −90° about Z points to the right of travel, so the left
                    // point uses that vector scaled by −w1. With a width the left point drops by
                    // w1·slope/100; 3.5 wide at 2% is 0.07 lower.
                    if (w1 < 0)
                    {
                        Point3d pta = pt;
                        var tmp2 = vec.RotateBy(-Math.PI / 2, Vector3d.ZAxis);
                        tmp2 = tmp2.GetNormal();
                        Line formRelationShip = new Line(pta, pt.Add(tmp2.MultiplyBy(10)));
                        Point3dCollection pts = new Point3dCollection();
                        // In edge mode a 10-unit line across the station is extended by
                        // Intersect.ExtendArgument, and the edge curve is intersected with it
                        // projected onto the XY plane. The first intersection returned is used
                        // whichever side it lies on, and its height is the horizontal distance
                        // times the grade.
                        edgeLeft.IntersectWith(formRelationShip, Intersect.ExtendArgument,
                            new Plane(0.0, 0.0, 1.0, 0.0), pts, 0, 0);
                        // When the cross line misses the edge, the station is skipped. No section
                        // or faces are made, and lastPt, left and right keep the previous section,
                        // so the next faces bridge the gap.
                        if (pts.Count == 0)
                        {
                            idx++;
                            continue;
                        }
                        Point3d pt11 = pts[0];
                        double xxx = pt.DistanceTo(new Point3d(pt11.X, pt11.Y, pt.Z));
                        double yyy = -0.01 * slope * xxx;
                        pt1 = new Point3d(pt11.X, pt11.Y, pt.Z + yyy);
                    }
                    else
                    {
                        // At interior stations vec carries the miter factor, so the width is
                        // measured along the bisector and stretched by 1/cos of the half-turn.
                        Point3d pta = pt.Add(vec.RotateBy(-Math.PI / 2, Vector3d.ZAxis).MultiplyBy(-1 * w1));
                        pt1 = pta.Add(Vector3d.ZAxis.MultiplyBy(-0.01 * w1 * slope));
                    }
                    Point3d pt2;
                    if (w2 < 0)
                    {
                        Point3d pta = pt;
                        var tmp2 = vec.RotateBy(-Math.PI / 2, Vector3d.ZAxis);
                        tmp2 = tmp2.GetNormal();
                        Line formRelationShip = new Line(pta, pt.Add(tmp2.MultiplyBy(10)));
                        Point3dCollection pts = new Point3dCollection();
                        edgeRight.IntersectWith(formRelationShip, Intersect.ExtendArgument,
                            new Plane(0.0, 0.0, 1.0, 0.0), pts, 0, 0);
                        // A miss on the right side also discards the left point already computed
                        // for this station.
                        if (pts.Count == 0)
                        {
                            idx++;
                            continue;
                        }
                        Point3d pt22 = pts[0];
                        double xxx = pt.DistanceTo(new Point3d(pt22.X, pt22.Y, pt.Z));
                        // The right point rises by the same grade the left point falls, so each
                        // section is one plane tilted about the station.
                        double yyy = 0.01 * slope * xxx;
                        pt2 = new Point3d(pt22.X, pt22.Y, pt.Z + yyy);
                    }
                    else
                    {
                        Point3d pta = pt.Add(vec.RotateBy(-Math.PI / 2, Vector3d.ZAxis).MultiplyBy(w2));
                        pt2 = pta.Add(Vector3d.ZAxis.MultiplyBy(0.01 * w2 * slope));
                    }
                    // Faces start once a previous section exists. The quad between previous and
                    // current left/right points is split into two triangles, each a Face whose
                    // fourth corner repeats the third. The shared diagonal from the current right
                    // to the previous left is made invisible in both.
                    if (!fs)
                    {
                        Face face = new Face(left, right, pt2, pt2, true, true, true, false);
                        face.XData = new ResultBuffer(values);
                        btr.AppendEntity(face);
                        adTrans.AddNewlyCreatedDBObject(face, true);
                        // Only faces go into surfids, so the group made later holds the faces and
                        // not the edge polylines.
                        surfids.Add(face.ObjectId);
                        face = new Face(pt1, pt2, left, left, true, false, true, true);
                        face.XData = new ResultBuffer(values);
                        btr.AppendEntity(face);
                        adTrans.AddNewlyCreatedDBObject(face, true);
                        surfids.Add(face.ObjectId);
                    }
                    // left and right feed the next section's faces; lefts and rights collect every
                    // section for the edge polylines.
                    lefts.Add(pt1);
                    rights.Add(pt2);
                    fs = false;
                    left = pt1;
                    right = pt2;
                    lastPt = pt;
                    idx++;
                }
                // The edge polylines store the source polyline's handle as xdata, linking each
                // edge back to the polyline it was built from.
                TypedValue[] values1 = new TypedValue[] {
                new TypedValue(1001, "ELRILOR_FeatureLine"),
                new TypedValue((int)DxfCode.ExtendedDataHandle,featureline.Handle)};
                // Both edges are open simple 3D polylines through the section points in station
                // order.
                Polyline3d line = new Polyline3d(Poly3dType.SimplePoly,
                    new Point3dCollection(lefts.ToArray()), false);
                line.XData = new ResultBuffer(values1);
                btr.AppendEntity(line);
                adTrans.AddNewlyCreatedDBObject(line, true);
                line = new Polyline3d(Poly3dType.SimplePoly,
                    new Point3dCollection(rights.ToArray()), false);
                line.XData = new ResultBuffer(values1);
                btr.AppendEntity(line);
                adTrans.AddNewlyCreatedDBObject(line, true);

                // Faces and edges are committed here; the group is built in a separate
                // transaction.
                adTrans.Commit();
            }
            using (Transaction adTrans = doc.Database.TransactionManager.StartTransaction())
            {
                string groupName = "CS__FeaturelineModel;";
                DBDictionary groups = (DBDictionary)adTrans.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                // The Group constructor's string is its description, so groupName becomes the
                // description. The "*" key makes the dictionary assign an anonymous name, so each
                // run adds a new group instead of replacing one.
                Group group = new Group(groupName, true);
                groups.SetAt("*", group);
                // Entities are appended only after SetAt, because a group must belong to the
                // dictionary before it can take members.
                group.Append(surfids);
                adTrans.AddNewlyCreatedDBObject(group, true);
                PlanCommand.AddRegAppTableRecord("ELRILOR_FeaturelineSurface");
                string appname = "ELRILOR_FeaturelineSurface";
                ResultBuffer groupDefResBuf = new ResultBuffer(

                    new TypedValue[] { new TypedValue(1001, appname),
                        new TypedValue(1000, "FeaturelineModel") });

                // The group gets its own app name and the FeaturelineModel tag, distinct from the
                // faces' FLINE_MODEL tag.
                group.XData = groupDefResBuf;
                groupDefResBuf.Dispose();
                adTrans.Commit();
            }
            // Releases the lock taken before the first write transaction.
            dl.Dispose();
        }
    }
}
