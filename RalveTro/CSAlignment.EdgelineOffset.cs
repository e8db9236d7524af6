/*
 * Builds drawing geometry along a horizontal alignment. The alignment's elements are read by
 * alignment name from an xrecord, as rows of handle, start station, end station and direction
 * flag. OffsetEdgeline walks those rows across a station window and makes offset copies of lines,
 * arcs and clothoid polylines. Each point is pushed out by the larger of the edge group's base
 * offset and the width measured to the edge curves, plus an extra offset, and the copies can be
 * added to the current space as one anonymous group. OffsetClothoid offsets a single clothoid
 * polyline with a linearly growing widening, and SetTaper turns a widening factor and radius into
 * a stepped value. StationTextMarks uses StationMarkOnPoint to build tick lines and labels at
 * chosen stations, then groups them with the alignment name in XData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using BellaVan;
using Autodesk.AutoCAD.Colors;
using LorraLix;

namespace RalveTro
{
    public partial class CSAlignment
    {
        /// <summary>
        /// Returns the new entities whether or not they are drawn; when draw is false they are
        /// never added to the database. The extra offset is added on top of the edge width, on the
        /// side given by the sign of the edge group's base offset.
        /// </summary>
        public static List<Entity> OffsetEdgeline(string aliName, double offset, Group edgeLine, double staStart, double staEnd, bool draw = true, string layer = "", int color = 0)
        {
            // The same ve is passed by ref to every FindPtByStationOffset call below and reused
            // between calls.
            Vector3d ve = new Vector3d();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // Rows are used in list order: the element loop below stops at the first row whose
            // start lies past staEnd.
            List<string[]> hcl = PlanCommand.GetHclFromXrecord(aliName);
            // The edge group's description must have at least two ';' parts, the second in
            // "name=value" form; e.g. "a;b=-3.5" gives tiraOS -3.5, so SGNtira is -1 and every
            // offset goes to that side.
            double tiraOS = double.Parse(edgeLine.Description.Split(';')[1].Split('=')[1]);
            short SGNtira = (short)Math.Sign(tiraOS);
            ObjectIdCollection pOIDs = new ObjectIdCollection();
            List<bool> revLogic = new List<bool>();
            List<Entity> lines = new List<Entity>();
            using (Transaction t = db.TransactionManager.StartTransaction())
            {

                ObjectId[] ids = edgeLine.GetAllEntityIds();
                List <Tuple<double, Curve>> fullcurves = new List<Tuple<double, Curve>>();
                foreach (ObjectId id in ids)
                {
                    double hcl_sta = 0, hcl_offset = 0;
                    double start = 0, end = 0;
                    Curve c = (Curve)t.GetObject(id, OpenMode.ForRead);
                    Point3d? stapt = BellaVan.BellaVan.GetStationOffsetHcl(hcl, c.StartPoint, out start, out hcl_offset);
                    stapt = BellaVan.BellaVan.GetStationOffsetHcl(hcl, c.EndPoint, out end, out hcl_offset);
                    // Edge curves are kept only if the stations of their end points overlap the
                    // window; e.g. with a window of 100–200, a curve spanning 180–260 stays and
                    // one spanning 210–260 is skipped. Each kept curve is paired with its larger
                    // station for FindWidthForEdges.
                    if (Math.Min(start, end) > staEnd || Math.Max(start, end) < staStart) continue;
                    fullcurves.Add(new Tuple<double, Curve>(Math.Max(start,end), c));
                }
                // This is the first row ending after staStart; earlier rows cannot touch the
                // window.
                int istart = hcl.FindIndex(x => double.Parse(x[2]) > staStart);
                for (int i = istart; i < hcl.Count; i++)
                {
                    string[] h = hcl[i];
                    string handle = h[0];
                    double stastart = double.Parse(h[1]);
                    double staend = double.Parse(h[2]);
                    // "F" keeps the element's own direction; any other flag reverses a copied
                    // line, and for an arc it swaps which angle is trimmed at each end.
                    bool newlogic = h[3] == "F";
                    if (staend < staStart) continue;
                    if (stastart > staEnd) break;
                    // The stored hex handle is turned into an ObjectId in this database; the
                    // element is only read and copied, never modified.
                    long ln = Convert.ToInt64(handle, 16);
                    var handvalue = new Handle(ln);
                    var id = db.GetObjectId(false, handvalue, 0);
                    Entity item = (Entity)t.GetObject(id, OpenMode.ForRead);
                    if (item.GetType() == typeof(Line))
                    {
                        Line l;
                        if (newlogic) l = new Line(((Line)item).StartPoint, ((Line)item).EndPoint);
                        else l = new Line(((Line)item).EndPoint, ((Line)item).StartPoint);
                        Point3d start = l.StartPoint;
                        Point3d end = l.EndPoint;
                        //Section within station limits 
                        if (staStart > stastart)
                        {
                            //Modify start for start of area
                            var spt = l.StartPoint;
                            var svect = start.GetVectorTo(end);
                            svect = svect.GetNormal();
                            // The start is moved along the line by the station gap; e.g. staStart
                            // 120 on an element starting at 100 moves it 20 units.
                            start = spt.Add(svect.MultiplyBy(staStart - stastart));
                        }
                        if (staEnd < staend)
                        {
                            //Modify end for end of area
                            var spt = l.EndPoint;
                            var svect = end.GetVectorTo(start);
                            svect = svect.GetNormal();
                            end = spt.Add(svect.MultiplyBy(staend - staEnd));
                        }
                        double hcl_sta = 0, hcl_offset = 0;
                        // The start is rebuilt from the clipped start station. The centerline
                        // point there (offset 0) is projected back to get its station, and the
                        // point at that station and the signed total offset becomes the new start.
                        Point3d? ptTransition = BellaVan.BellaVan.FindPtByStationOffset(hcl, Math.Max(staStart, stastart), 0, ref ve);
                        // Width is the larger of |tiraOS| and the width FindWidthForEdges reports
                        // from the kept edge curves; e.g. tiraOS -3.5, edge width 4.2 and offset
                        // 0.5 give an offset of -(4.2 + 0.5) = -4.7.
                        double WideningCur = Math.Max(Math.Abs(tiraOS), FindWidthForEdges(Math.Max(staStart, stastart), ptTransition.Value, ve, SGNtira, fullcurves));
                        var ptstardiv = BellaVan.BellaVan.GetStationOffsetHcl(hcl, ptTransition.Value, out hcl_sta, out hcl_offset);
                        start = BellaVan.BellaVan.FindPtByStationOffset(hcl, hcl_sta, SGNtira * (WideningCur + offset), ref ve).Value;
                        // The end is rebuilt the same way at the clipped end station, min(staEnd,
                        // staend).
                        ptTransition = BellaVan.BellaVan.FindPtByStationOffset(hcl, Math.Min(staEnd, staend), 0, ref ve);
                        double WideningNow = Math.Max(Math.Abs(tiraOS), FindWidthForEdges(Math.Min(staEnd, staend), ptTransition.Value, ve, SGNtira, fullcurves));
                        ptstardiv = BellaVan.BellaVan.GetStationOffsetHcl(hcl, ptTransition.Value, out hcl_sta, out hcl_offset);
                        end = BellaVan.BellaVan.FindPtByStationOffset(hcl, hcl_sta, SGNtira * (WideningNow + offset), ref ve).Value;
                        l.StartPoint = start;
                        l.EndPoint = end;
                        lines.Add(l);
                    }
                    else if (item.GetType() == typeof(Arc))
                    {
                        var radius = ((Arc)item).Radius;
                        Arc a;
                        if (newlogic) a = new Arc(((Arc)item).Center, ((Arc)item).Radius, ((Arc)item).StartAngle, ((Arc)item).EndAngle); else a = new Arc(((Arc)item).Center, ((Arc)item).Radius, ((Arc)item).StartAngle, ((Arc)item).EndAngle);
                        // The station gap becomes an angle by dividing it by the radius; e.g. a
                        // gap of 10 on radius 200 trims 0.05 rad. With "F" the start angle moves
                        // forward, otherwise the end angle moves back.
                        if (staStart > stastart)
                        {
                            //Modify start for start of area
                            double start_angle = (staStart - stastart) / a.Radius;
                            if (newlogic)
                            {
                                a.StartAngle = a.StartAngle + start_angle;
                            }
                            else
                            {
                                a.EndAngle = a.EndAngle - start_angle;
                            }
                        }
                        // Same trim at the far end of the window, with the angle sides swapped.
                        if (staEnd < staend)
                        {
                            //Modify end for end of area
                            double div_angle = (staend - staEnd) / a.Radius;
                            if (!newlogic)
                            {
                                a.StartAngle = a.StartAngle + div_angle;
                            }
                            else
                            {
                                a.EndAngle = a.EndAngle - div_angle;
                            }
                        }
                        double hcl_sta = 0, hcl_offset = 0;
                        var ptTransition = BellaVan.BellaVan.FindPtByStationOffset(hcl, Math.Min(staEnd, staend), 0, ref ve);
                        // Only the widening at the arc's end station sets the new radius, so the
                        // whole offset arc is concentric with a constant offset. As with lines and
                        // spirals, this value is floored by the base offset.
                        double WideningNow = Math.Max(Math.Abs(tiraOS), FindWidthForEdges(Math.Min(staEnd, staend), ptTransition.Value, ve, SGNtira, fullcurves));
                        var ptstardiv = BellaVan.BellaVan.GetStationOffsetHcl(hcl, ptTransition.Value, out hcl_sta, out hcl_offset);
                        var ptRadStart = BellaVan.BellaVan.FindPtByStationOffset(hcl, hcl_sta, SGNtira * (WideningNow + offset), ref ve).Value;
                        // The center is kept, so only the radius changes: it becomes the distance
                        // from the center to the offset point at the end station.
                        a.Radius = (ptRadStart.DistanceTo(a.Center));
                        lines.Add(a);
                    }
                    else if (item.GetType() == typeof(Polyline))
                    {
                        // A polyline is handled as a clothoid: its "DUCKPLAN" XData item 1 holds
                        // R, Rn and L in X, Y and Z, and item 2 holds a direction vector.
                        Polyline poly = ((Polyline)item);
                        int hand = 1;
                        if (newlogic)
                        {
                            hand = hand * -1;
                        }
                        ResultBuffer pRb = poly.GetXDataForApplication("DUCKPLAN");
                        // A polyline without this XData ends the whole element loop, not just this
                        // element, so later elements get no offset copy.
                        if (pRb == null) break;
                        TypedValue[] pAr = pRb.AsArray();
                        pRb.Dispose();
                        Point3d spolystart = poly.StartPoint;
                        Point3d sbranch = poly.GetPoint3dAt(poly.NumberOfVertices - 1);
                        var R = ((Point3d)pAr[1].Value).X;
                        int SGN = Math.Sign(R);
                        var Rn = ((Point3d)pAr[1].Value).Y;
                        // An Rn of zero is replaced by a very large value so that R*R/Rn stays
                        // finite.
                        if(Rn == 0) Rn = 9999999999;
                        var L = ((Point3d)pAr[1].Value).Z;
                        var A1 = R * R / L;
                        var A1n = R * R / Rn;
                        var tetai = A1 / (2 * L);
                        var normal = ((Point3d)pAr[2].Value);
                        // This intersects lines through the two end vertices built from the stored
                        // direction; only the existence of the result is checked, and with no
                        // intersection the element loop ends, as above.
                        var pp = BellaVan.CsUtil.inters2d(spolystart, spolystart.Add(normal.GetAsVector().RotateBy(Math.PI / 2, Vector3d.ZAxis)), sbranch, sbranch.Add(normal.GetAsVector().RotateBy(SGN * -1 * (tetai + Math.PI / 2), Vector3d.ZAxis)), false);
                        if (!pp.HasValue) break;
                        //Cut some part of polyline to clip just for rule service line
                        double startsta = staStart - stastart;
                        double endsta = staEnd < staend ? staEnd - stastart : 0;
                        bool started = false;
                        Polyline poly2 = new Polyline();
                        double dist = 0;
                        int nwvertex = 0;
                        // dist is the sum of vertex-to-vertex chord lengths, used as the station
                        // distance from stastart.
                        Point2d olds = poly.GetPoint2dAt(0);
                        for (int j = 0; j < poly.NumberOfVertices; j++)
                        {
                            double dist0 = 0;
                            Point2d s = poly.GetPoint2dAt(j);
                            Point3d ss = new Point3d(s.X, s.Y, 0);
                            // On the repeated pass after j-- olds already equals this vertex, so
                            // dist grows by zero.
                            if(j != 0) dist = dist + s.GetDistanceTo(olds);
                            olds = s;
                            if (startsta > 0)
                            {
                                // Vertices before the window start are dropped.
                                if (stastart + dist < staStart) continue;
                                if (!started)
                                {
                                    // The first vertex past staStart first emits a vertex at
                                    // staStart: dist0 = startsta - dist makes the station below
                                    // exactly staStart. j-- then runs the same vertex again on the
                                    // next pass, with dist0 back at 0.
                                    ss = poly.GetPointAtDist(startsta);
                                    s = new Point2d(ss.X, ss.Y);
                                    dist0 = startsta - dist;
                                    j--;
                                    started = true;
                                }
                            }
                            if (endsta > 0)
                            {
                                // Vertices past staEnd are dropped; once one is past, every later
                                // one is too.
                                if (stastart + dist > staEnd) continue;
                                //last point of last segment, partial section
                                ss = poly.GetPointAtDist(endsta);
                                s = new Point2d(ss.X, ss.Y);
                            }
                            double hcl_sta = 0, hcl_offset = 0;
                            // Each kept vertex is rebuilt from its station alone, as for lines:
                            // centerline point, its projected station, then the point at the
                            // signed total offset.
                            var ptTransition = BellaVan.BellaVan.FindPtByStationOffset(hcl, stastart + dist + dist0, 0, ref ve);
                            double WideningNow = Math.Max(Math.Abs(tiraOS),FindWidthForEdges(stastart + dist + dist0, ptTransition.Value, ve, SGNtira, fullcurves));
                            var ptstardiv = BellaVan.BellaVan.GetStationOffsetHcl(hcl, ptTransition.Value, out hcl_sta, out hcl_offset);
                            ss = BellaVan.BellaVan.FindPtByStationOffset(hcl, hcl_sta, SGNtira * (WideningNow + offset), ref ve).Value;
                            //done this vertex will go to poly2
                            poly2.AddVertexAt(nwvertex, new Point2d(ss.X,ss.Y), 0, 0, 0);
                            nwvertex++;
                        }
                        // poly2 gets zero bulge and width at every vertex, so it is made of
                        // straight segments.
                        lines.Add(poly2);
                    }
                }
                // The first transaction only reads and is disposed without a commit.
                t.Dispose();
            }
            if (draw)
            {
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    pOIDs = new ObjectIdCollection();
                    // Entities go to the current space, which is not always model space.
                    BlockTableRecord btr = (BlockTableRecord)t.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    foreach (Entity l in lines)
                    {
                        // An empty layer or a color of 0 leaves the entity's default.
                        if (layer != "") l.Layer = layer;
                        if (color != 0) l.ColorIndex = color;
                        btr.AppendEntity(l);
                        t.AddNewlyCreatedDBObject(l, true);
                        pOIDs.Add(l.ObjectId);
                    }
                    // The description ties the group to the alignment name and the full
                    // description of the source edge group.
                    string description = "CS__EdgeOffset="+aliName+";Edge="+ edgeLine.Description;
                    DBDictionary gd = (DBDictionary)t.GetObject(db.GroupDictionaryId, OpenMode.ForWrite);
                    Group group = new Group(description, true);
                    // The "*" key makes an anonymous group, so repeated calls add new groups
                    // rather than replacing one.
                    gd.SetAt("*", group);
                    group.Append(pOIDs);
                    t.AddNewlyCreatedDBObject(group, true);
                    t.Commit();
                }
            }
            return lines;

        }
        /// <summary>
        /// Offsets one clothoid polyline vertex by vertex and appends the result to model space.
        /// The offset changes linearly along the curve from offset at the start to offset plus the
        /// signed widening at the end. It returns without drawing when the XData or the end
        /// intersection is missing.
        /// </summary>
        public static void OffsetClothoid(ObjectId cloId, double offset, double widening)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)t.GetObject(db.BlockTableId, OpenMode.ForRead);
                var btr = (BlockTableRecord)t.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                Entity cur = (Entity)t.GetObject(cloId, OpenMode.ForRead);
                Polyline clo = (Polyline)cur;
                ResultBuffer pRb = clo.GetXDataForApplication("DUCKPLAN");
                if (pRb == null) return;
                TypedValue[] pAr = pRb.AsArray();
                pRb.Dispose();
                Point3d spolystart = clo.StartPoint;
                Point3d sbranch = clo.GetPoint3dAt(clo.NumberOfVertices - 1);
                var R = ((Point3d)pAr[1].Value).X;
                int SGN = Math.Sign(R);
                var Rn = ((Point3d)pAr[1].Value).Y;
                if(Rn == 0) Rn = 9999999999;
                var L = ((Point3d)pAr[1].Value).Z;
                var A1 = R * R / L;
                var A1n = R * R / Rn;
                var tetai = A1 / (2 * L);

                // The widening takes the sign of offset, so it always enlarges the offset's
                // magnitude; e.g. offset -3 and widening 2 give -2, and the offset runs from -3 to
                // -5.
                var widrat = widening * Math.Sign(offset);

                // This is the widening per unit of polyline length; e.g. 2 over a length of 100
                // gives 0.02, so at dist 50 an offset of 3 becomes 3 + 1 = 4.
                var prat = widrat / (clo.GetDistAtPoint(clo.EndPoint) - clo.GetDistAtPoint(clo.StartPoint));
                var normal = ((Point3d)pAr[2].Value);
                var pp = BellaVan.CsUtil.inters2d(spolystart, spolystart.Add(normal.GetAsVector().RotateBy(Math.PI / 2, Vector3d.ZAxis)), sbranch, sbranch.Add(normal.GetAsVector().RotateBy(SGN * -1 * (tetai + Math.PI / 2), Vector3d.ZAxis)), false);
                if (!pp.HasValue) return;
                Polyline poly2 = new Polyline();
                double dist = 0;
                for (int i = 0; i < clo.NumberOfVertices; i++)
                {
                    Point2d s = clo.GetPoint2dAt(i);
                    // dist sums chord lengths, while GetDistAtPoint below measures along the
                    // polyline; the two agree only where segments are straight.
                    if (i != 0) dist = dist + s.GetDistanceTo(clo.GetPoint2dAt(i - 1));
                    // From the path length s to the vertex, Rn2 = R*R/(A1n + s) and the angle
                    // tetii are found. The stored direction, scaled to Rn2 and rotated by
                    // -SGN*(tetii + pi/2), gives the point pdistoi, and the unit vector from it to
                    // the vertex is the offset direction.
                    var Rn2 = R * R / (A1n + clo.GetDistAtPoint(clo.GetPoint3dAt(i)));
                    var tetii = (A1n + clo.GetDistAtPoint(clo.GetPoint3dAt(i))) / (2 * Rn2);
                    var pdistoi = (clo.GetPoint3dAt(i)).Add(normal.GetAsVector().GetNormal().MultiplyBy(Rn2).RotateBy(SGN * -1 * (tetii + Math.PI / 2), Vector3d.ZAxis));
                    var pdistonor = pdistoi.Convert2d(new Plane(0, 0, 1, 0)).GetVectorTo(s).GetNormal();
                    // The vertex moves along that direction by -SGN times the current offset, so
                    // its side depends on both the curve's turn sign and the sign of offset.
                    poly2.AddVertexAt(i, s.Add(pdistonor.MultiplyBy(SGN * -1 * (offset + dist * prat))), 0, 0, 0);
                }
                btr.AppendEntity(poly2);
                t.AddNewlyCreatedDBObject(poly2, true);
                t.Commit();
            }
        }
        /// <summary>
        /// Rounds wideningFactor/R up to the next 0.05 step, then returns 0 when R &gt; 200 or the
        /// value is under 0.15, and 0.2 for values in [0.15, 0.2). E.g. 20/120 = 0.1667 rounds to
        /// 0.2, and 15/120 = 0.125 rounds to 0.15, which then becomes 0.2.
        /// </summary>
        public static double SetTaper(double wideningFactor,double R)
        {
            double w = wideningFactor / R;
            var modulo = w % 0.05;
            // Remainders within 0.0001 of 0 or of 0.05 are left unrounded, so a value already on a
            // step, including a floating-point remainder just under 0.05, keeps its value.
            w = modulo > 0.0001 && modulo < 0.0499 ? (Math.Truncate(w/0.05) + 1) * 0.05 : w;
            if (R > 200) { w = 0; }
            if (w < 0.15) { w = 0; }
            if (w >= 0.15 && w < 0.2) { w = 0.2; }
            return w;
        }
        /// <summary>
        /// Marks an alignment with station ticks and labels in the current space. Marks are placed
        /// at its start station, at every multiple of minor inside it, and at every element end
        /// station. All marks are then collected into one anonymous group whose XData names the
        /// alignment.
        /// </summary>
        public static void StationTextMarks(string osovina, double major, double minor, double thei, int precision, AnnotationScale asc)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // The lock covers both transactions and is released afterwards; any exception is
            // swallowed, and a failure in the first transaction means the group is never created.
            Autodesk.AutoCAD.ApplicationServices.DocumentLock acLckDoc = doc.LockDocument();
            try
            {
                List<string[]> hcl = PlanCommand.GetHclFromXrecord(osovina);
                // The first row's start and the last row's end are taken as the alignment's
                // limits.
                double startsta = double.Parse(hcl[0][1]);
                double endsta = double.Parse(hcl.Last()[2]);
                List<double> majorsta = new List<double>();
                foreach (var h in hcl)
                {
                    majorsta.Add(double.Parse(h[2]));
                }
                ObjectIdCollection pOIDs = new ObjectIdCollection();
                using (Transaction tm = doc.Database.TransactionManager.StartOpenCloseTransaction())
                {
                    BlockTableRecord btr = (BlockTableRecord)tm.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    List<Entity> lines = new List<Entity>();
                    var sta = startsta;
                    //Initial station
                    StationMarkOnPoint(major, minor, sta, thei, precision, hcl, ref lines);
                    //minor sta
                    for (double staki = (1 + Math.Floor(startsta / minor)) * minor; staki < endsta; staki += minor)
                    {
                        StationMarkOnPoint(major, minor, staki, thei, precision, hcl, ref lines);
                    }
                    // Element ends are not checked against the minor series, so a station in both
                    // lists gets two ticks and two labels.
                    foreach (var majorsS in majorsta)
                    {
                        StationMarkOnPoint(major, minor, majorsS, thei, precision, hcl, ref lines);
                    }
                    foreach (var l in lines)
                    {
                        ObjectId objId = btr.AppendEntity(l);
                        tm.AddNewlyCreatedDBObject(l, true);
                        pOIDs.Add(objId);
                    }
                    tm.Commit();
                }
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    string description = "CS__AlignmentStations;Major="+major.ToString()+";Minor="+minor.ToString();
                    DBDictionary gd = (DBDictionary)t.GetObject(db.GroupDictionaryId, OpenMode.ForWrite);
                    Group group = new Group(description, true);
                    gd.SetAt("*", group);
                    group.Append(pOIDs);
                    string cual = "CS_Stations";
                    PlanCommand.AddRegAppTableRecord(cual);
                    // XData under the registered app "CS_Stations" stores the alignment name on
                    // the group.
                    ResultBuffer rb = new ResultBuffer(new TypedValue(1001, cual), new TypedValue(1000, osovina));
                    group.XData = rb;
                    rb.Dispose();
                    t.AddNewlyCreatedDBObject(group, true);
                    t.Commit();
                }
            }
            catch (System.Exception)
            {
            }
            acLckDoc.Dispose();                        
        }
        /// <summary>
        /// Adds to lista one tick line across the alignment at sta and one label past the tick's
        /// positive-offset end. The label text depends on which station step sta falls on.
        /// </summary>
        public static void StationMarkOnPoint(double major, double minor, double sta, double thei, int precision, List<string[]> hcl, ref List<Entity> lista)
        {
            Vector3d ve = new Vector3d();
            string str = "";
            // Checks run in order: multiples of 1000 give "KM n" (2000 gives "KM 2"), multiples of
            // major use realtostat, and multiples of minor show metres within the km (1240 gives
            // "240"); anything else uses realtostat. Only remainders under 0.001 count, so a
            // station just below a multiple, such as 1999.9999, matches none of these steps.
            if (sta % 1000 < 0.001) str = "KM " + ((int)Math.Floor(sta / 1000)).ToString();
            else if (sta % major < 0.001) str = BellaVan.CsUtil.realtostat(sta, precision);
            else if (sta % minor < 0.001) str = string.Format("{0:F0}", sta % 1000);
            else str = BellaVan.CsUtil.realtostat(sta, precision);
            // The tick runs from offset -thei to +thei at the station.
            var pointP = BellaVan.BellaVan.FindPtByStationOffset(hcl, sta, -1 * thei, ref ve).Value;
            var pointD = BellaVan.BellaVan.FindPtByStationOffset(hcl, sta, thei, ref ve).Value;
            var lin = new Line(pointP, pointD);
            lista.Add(lin);

            DBText dbt = new DBText();
            // The P-to-D vector spans both offsets, so scaling it by thei puts the text thei spans
            // beyond pointD; e.g. thei 2 with a 4-unit tick places it 8 units out.
            dbt.Position = pointD.Add(pointP.GetVectorTo(pointD).MultiplyBy(thei));
            // For a justification other than left, AlignmentPoint controls placement, so it is
            // given the same point as Position.
            dbt.Justify = AttachmentPoint.MiddleLeft;
            // Rotation is the tick's angle in the XY plane, so the text reads along the tick, away
            // from the alignment.
            dbt.Rotation = pointP.GetVectorTo(pointD).AngleOnPlane(new Plane(0, 0, 1, 0));
            dbt.AlignmentPoint = pointD.Add(pointP.GetVectorTo(pointD).MultiplyBy(thei));
            dbt.TextString = str;
            dbt.Height = thei;
            lista.Add(dbt);
        }
    }
}
