/*
 * Builds the tangent polygon of a stored horizontal alignment. The element handles and directions
 * saved for an axis are resolved to lines, arcs and transition polylines, which are walked in
 * order while two point lists grow. One list (pts) keeps the vertices where successive straight
 * tangents meet, so each run of curves between straights forms one group. The other (ptsPol) keeps
 * a tangent intersection for every element. Depending on the flags, the polygon is returned
 * unsaved, saved with XData holding each curve group's radii, or saved from either list and placed
 * under other entities; the lock and the ObjectModified subscription are restored in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;

using BellaVan;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;
using System.Xml.Linq;



namespace RalveTro
{
    /// <summary>
    /// Horizontalni tok trase.
    /// </summary>
    public partial class CSAlignment
    {
        /// <summary>
        /// Tangentni poligon HCL-a 
        /// </summary>
        /// <param name="tip">Typical ili Detail ili Full, koji je certan</param>
        public static Polyline TangentPolygon(string osovina, string tip, bool dynamic = false, bool draw = true)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            DocumentLock loc = doc.LockDocument();
            // Set while AppExtension.db_ObjectModified is unsubscribed, so the finally block knows
            // to re-subscribe it if an exception leaves the method early.
            bool detached = false;
            try
            {

            Plane pl = new Plane(0, 0, 1, 0);

            Polyline tangPol = new Polyline();

            // Each row is read by index: 0 is the element handle in hexadecimal, 1 and 2 are
            // parsed as doubles, and 3 is the direction letter. Rows are processed in list order,
            // and an empty list makes datas[0] throw.
            List<string[]> datas = PlanCommand.GetHclFromXrecord(osovina);

            ObjectIdCollection idsHas = new ObjectIdCollection();
            List<bool> dirOfElem = new List<bool>();

            List<Curve> has = new List<Curve>();

            Point3d S = Point3d.Origin;
            Point3d E = Point3d.Origin;
            double ChA = double.Parse(datas[0][1]);
            double ChB = double.Parse(datas.Last()[2]);

            foreach (string[] data in datas)
            {
                string handle = data[0];

                double sta = double.Parse(data[1]);
                double sto = double.Parse(data[2]);

                bool right = data[3] == "F"; // F=Forward, B=Backward
                
                // The handle string is parsed as base 16, so "2A" gives 42, and is then mapped to
                // an ObjectId of the active drawing's database.
                long iD = Convert.ToInt64(handle, 16);
                Handle hand = new Handle(iD);
                ObjectId oid = doc.Database.GetObjectId(false, hand, 0);
                idsHas.Add(oid);

                dirOfElem.Add(right);
            }

            List<Point3d> pts = new List<Point3d>();
            List<Point3d> ptsPol = new List<Point3d>();

            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord ms = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                foreach (ObjectId oId in idsHas)
                {
                    has.Add((Curve)trans.GetObject(oId, OpenMode.ForRead));
                }

                // a is where the alignment begins: the start of the first element when it runs
                // forward, otherwise its end. b starts equal to it and anchors the first tangent.
                Point3d a = dirOfElem.First() ? has[0].StartPoint : has[0].EndPoint;
                Point3d b = a;
                
                Curve prevC = has[0];

                // pravac is the current straight tangent. Each vertex in pts is its intersection
                // with the next tangent, after which pravac is replaced by that next tangent.
                LineSegment3d pravac = new LineSegment3d();

                Vector3d prevDir = prevC.GetFirstDerivative(prevC.StartPoint);
                Vector3d pt2 = Vector3d.XAxis;

                pts.Add(a);
                ptsPol.Add(a); //Brez prelaznica

                bool prevLong = false;

                // The midpoint and midpoint tangent of the latest arc, used when a curve group
                // turns by more than pi.
                Point3d lastLongP = new Point3d();
                Vector3d lastLongV = new Vector3d();
                int indC = 0;
                // Sums the turning of the curves since the last group closed, in radians.
                double totalA = 0;

                // Each array describes one closed curve group: true with the absolute rStart for a
                // transition, false with the radius for an arc.
                List<Tuple<bool, double>[]> hclsPol = new();//da se zapise u cr
                List<Tuple<bool, double>> currCurvConst = new();

                foreach (Curve c in has)
                {
                    // Elements are matched by exact runtime type, so any other curve type falls
                    // through every branch and only advances the index.
                    if (c.GetType() == typeof(Polyline))
                    {
                        #region PRELAZNICA
                        ResultBuffer rb = ((DBObject)c).GetXDataForApplication("DUCKPLAN"); //Prelaznica je uvek na kraju dugog elementa
                        prevDir = c.GetFirstDerivative(c.StartPoint);
                        pt2 = c.GetFirstDerivative(c.EndPoint);
                        // For a backward element the derivatives swap, so prevDir is taken at the
                        // entity's end and pt2 at its start.
                        if (!dirOfElem[indC]) { var t = pt2; pt2 = prevDir; prevDir = t; }
                        double rStart = 0;
                        double rEnd = 0;
                        double L = 0;
                        double LL = 0;
                        double angStart = 0;
                        double angEnd = 0;

                        if (rb != null)
                        {
                            // The second XData item is a point whose X, Y and Z give rStart, rEndZ
                            // and rEnd. When rEndZ is zero, L and angEnd stay zero.
                            rStart = ((Point3d)rb.AsArray()[1].Value).X;

                            double rEndZ = ((Point3d)rb.AsArray()[1].Value).Y;

                            bool isClose = (rEndZ != 0);

                            rEnd = ((Point3d)rb.AsArray()[1].Value).Z;

                            // With rStart 100 and rEnd 200, LL = 10000 / 200 = 50 and angStart =
                            // 50 / 400 = 0.125 rad. Adding rEndZ 400 gives L = 25 and angEnd =
                            // -625 / 20000 = -0.03125, signed opposite to rStart.
                            LL = rStart * rStart / rEnd;
                            L = isClose ? rStart * rStart / (rEndZ) : 0;

                            angStart = LL / (2.0 * rEnd);
                            angEnd = isClose ? -1 * Math.Sign(rStart) * L * L / (2 * rStart * rStart) : 0;

                            // The third XData item gives the entry direction. The exit direction
                            // is that vector turned by angStart, clockwise when rStart is
                            // positive.
                            prevDir = ((Point3d)rb.AsArray()[2].Value).GetAsVector();
                            pt2 = prevDir.RotateBy(-1 * Math.Sign(rStart) * angStart, Vector3d.ZAxis);
                        }
                        #endregion
                        // With XData present, entry and exit follow the entity's own start and end
                        // regardless of the direction flag.
                        Point3d pIn = dirOfElem[indC] || rb != null ? c.StartPoint : c.EndPoint;
                        Point3d pOut = dirOfElem[indC] || rb != null ? c.EndPoint : c.StartPoint;
                        // intS is where the entry tangent, prevDir turned by angEnd, meets the
                        // exit tangent through pOut.
                        Point3d? intS = CsUtil.inters(pIn, pIn.Add(prevDir.RotateBy(angEnd, Vector3d.ZAxis)), pOut, pOut.Add(pt2));

                        if (intS.HasValue)
                        {
                            ptsPol.Add(intS.Value);
                        }

                        // The first element fixes the first tangent, from the alignment start to
                        // its tangent intersection. Here and below, intS is assumed to have a
                        // value.
                        if (indC == 0)
                        {
                            pravac = new LineSegment3d(b, intS.Value);
                        }
                        else if (prevC.GetType() == typeof(Polyline) || indC == (has.Count - 1))
                        {
                            // Reached when the previous element was a transition or this is the
                            // last element, which closes the group. If the group turned past pi,
                            // pravac is first cut with the last arc's midpoint tangent, adding
                            // that extra vertex.
                            if (totalA > Math.PI)
                            {
                                Point3d? intL = CsUtil.inters(pravac.StartPoint, pravac.EndPoint, lastLongP, lastLongP.Add(lastLongV));
                                pts.Add(intL.Value);
                                pravac = new LineSegment3d(lastLongP, lastLongP.Add(lastLongV));
                            }

                            // The vertex is where pravac meets the line from this transition's
                            // start through intS, and that line becomes the next tangent.
                            Point3d? intP = CsUtil.inters(pravac.StartPoint, pravac.EndPoint, c.StartPoint, intS.Value);
                            pts.Add(intP.Value);

                            pravac = new LineSegment3d(intP.Value, intS.Value);

                            // Clearing S and totalA and storing currCurvConst closes the group.
                            // The current transition is then added below, so it opens the new
                            // group.
                            S = Point3d.Origin;
                            totalA = 0;

                            hclsPol.Add(currCurvConst.ToArray());
                            currCurvConst.Clear();
                        }

                        // S is taken from the first element after a reset. Later elements only
                        // move E.
                        if (S == Point3d.Origin)
                        { //Prva krivina
                            S = c.StartPoint;
                        }
                        else
                        {
                            E = c.StartPoint;
                        }

                        // The transition adds its start angle and subtracts the size of its end
                        // angle, e.g. 0.125 - 0.03125 = 0.09375 rad with the numbers above.
                        totalA += angStart - Math.Abs(angEnd);
                        currCurvConst.Add(new Tuple<bool, double>(true, Math.Abs(rStart)));
                    }
                    else if (c.GetType() == typeof(Arc))
                    {
                        // E is the arc's exit point along travel, and S its entry when the arc
                        // opens the group.
                        E = dirOfElem[indC] ? c.EndPoint : c.StartPoint;

                        if (S == Point3d.Origin)
                        {
                            S = dirOfElem[indC] ? c.StartPoint : c.EndPoint;
                        }

                        prevDir = dirOfElem[indC] ? c.GetFirstDerivative(c.StartPoint) : c.GetFirstDerivative(c.EndPoint);

                        // The end tangents are taken at the entity's own start and end,
                        // independent of travel direction.
                        Point3d? intS = CsUtil.inters(c.StartPoint, c.StartPoint + c.GetFirstDerivative(c.StartPoint), c.EndPoint, c.EndPoint + c.GetFirstDerivative(c.EndPoint));

                        double l = ((Arc)c).Length;
                        lastLongP = ((Curve)(Arc)c).GetPointAtDist(0.5 * l);

                        lastLongV = c.GetFirstDerivative(lastLongP);
                        if (intS.HasValue) ptsPol.Add(intS.Value);

                        // For arcs of pi or more, the midpoint tangent is also cut with each end
                        // tangent, adding two vertices to ptsPol that split the arc's turn in
                        // half.
                        if (((Arc)c).TotalAngle >= Math.PI)
                        {
                            Point3d? intM1 = CsUtil.inters(c.StartPoint, c.StartPoint + c.GetFirstDerivative(c.StartPoint), lastLongP, lastLongP + c.GetFirstDerivative(lastLongP));
                            Point3d? intM2 = CsUtil.inters(c.EndPoint, c.EndPoint + c.GetFirstDerivative(c.EndPoint), lastLongP, lastLongP + c.GetFirstDerivative(lastLongP));

                            ptsPol.Add(intM1.Value);
                            ptsPol.Add(intM2.Value);
                        }

                        totalA += ((Arc)c).TotalAngle;
                        currCurvConst.Add(new Tuple<bool, double>(false, ((Arc)c).Radius));

                        if (indC == 0)
                        {
                            pravac = new LineSegment3d(b, intS.Value);
                        }
                        else if (prevC.GetType() == typeof(Arc) || indC == (has.Count - 1))
                        {
                            // An arc after an arc, or the last element, closes the group. The
                            // vertex is where pravac meets the line from the exit point E through
                            // intS.
                            Point3d? intL = CsUtil.inters(pravac.StartPoint, pravac.EndPoint, E, intS.Value);
                            pts.Add(intL.Value);
                            pravac = new LineSegment3d(intL.Value, intS.Value);
                            // When intL coincides with intS the segment has no length, so the
                            // arc's start point gives the new tangent its direction.
                            if (pravac.Length == 0) pravac = new LineSegment3d(intL.Value, c.StartPoint);

                            // Unlike the transition branch, the arc was already added to
                            // currCurvConst, so it ends the stored group and the next group starts
                            // empty.
                            S = Point3d.Origin;
                            totalA = 0;

                            hclsPol.Add(currCurvConst.ToArray());
                            currCurvConst.Clear();
                        }
                    }
                    else if (c.GetType() == typeof(Line))
                    {
                        Line ln = (Line)c;
                        prevDir = c.GetFirstDerivative(c.StartPoint);

                        Point3d? intS;
                        // The exit end along travel is the line's point in ptsPol and the far end
                        // of its tangent.
                        if (dirOfElem[indC])
                        {
                            intS = c.EndPoint;
                            ptsPol.Add(c.EndPoint);
                        }
                        else
                        {
                            intS = c.StartPoint;
                            ptsPol.Add(c.StartPoint);
                        }

                        if (indC == 0)
                        { //prvi je linija
                            pravac = new LineSegment3d(b, intS.Value);
                        }
                        else if (!pravac.IsColinearTo(new LineSegment3d(ln.StartPoint, ln.EndPoint)))
                        {
                            // A line not colinear with pravac starts a new straight: the vertex is
                            // where the two meet, and the new tangent runs to the line's midpoint.
                            // A colinear line leaves pravac and the group untouched.
                            Point3d? intP = CsUtil.inters(pravac.StartPoint, pravac.EndPoint, ln.StartPoint, ln.EndPoint);
                            pts.Add(intP.Value);
                            pravac = new LineSegment3d(intP.Value, CsUtil.mid(ln.StartPoint, ln.EndPoint));

                            S = Point3d.Origin;
                            totalA = 0;

                            hclsPol.Add(currCurvConst.ToArray());
                            currCurvConst.Clear();
                        }
                    }

                    // prevC lets the next element test whether it follows a transition or an arc.
                    prevC = c;
                    indC++;
                }

                // The exit end of the last element closes both point lists.
                b = dirOfElem.Last() ? has.Last().EndPoint : has.Last().StartPoint;

                pts.Add(b);
                ptsPol.Add(b);
                int indPts = 0;

                // Without drawing, the polygon built from pts is returned outside the database.
                // The transaction is disposed uncommitted, so nothing is written.
                if (!draw)
                {
                    foreach (Point3d p in pts)
                    {
                        tangPol.AddVertexAt(indPts, CsUtil.Point2D(p), 0, 0, 0);

                        indPts++;
                    }

                    return tangPol;
                }

                indPts = 0; // Za svaki slucaj

                if (dynamic)
                {
                    foreach (Point3d p in pts)
                    {
                        tangPol.AddVertexAt(indPts, CsUtil.Point2D(p), 0, 0, 0);

                        indPts++;
                    }

                    // The polygon is tagged with the registered application name (XData code 1001)
                    // and the axis name as a string (code 1000).
                    string appName = "CECS_DynamicHcl";
                    PlanCommand.AddRegAppTableRecord(appName);

                    ResultBuffer rb = new ResultBuffer(
                        new TypedValue(1001, appName),
                        new TypedValue(1000, osovina)
                        );

                    // Each curve group becomes one 1010 point of tP_R, pCl_R and cP_R, with zero
                    // where absent. [(true,100),(false,200),(true,120)] gives (100,200,120),
                    // [(false,300)] gives (0,300,0), and a lone transition gives (0,0,0).
                    foreach (var hclP in hclsPol)
                    {
                        double tP_R = 0.0;
                        if (hclP.Length > 1 && hclP[0].Item1) tP_R = hclP[0].Item2;

                        double pCl_R = 0.0;
                        if (hclP.Length > 0 && !hclP[0].Item1) pCl_R = hclP[0].Item2;
                        if (hclP.Length > 1 && !hclP[1].Item1) pCl_R = hclP[1].Item2;

                        double cP_R = 0.0;
                        if (hclP.Length > 1 && hclP[1].Item1) cP_R = hclP[1].Item2;
                        if (hclP.Length > 2 && hclP[2].Item1) cP_R = hclP[2].Item2;

                        rb.Add(new TypedValue(1010, new Point3d(tP_R, pCl_R, cP_R)));
                    }

                    // The handler is detached while the polygon is written, so it does not receive
                    // this method's changes. detached lets the finally block re-subscribe it if
                    // anything below throws.
                    doc.Database.ObjectModified -= new ObjectEventHandler(AppExtension.db_ObjectModified);
                    detached = true;

                    tangPol.XData = rb;
                    ObjectId aid = ms.AppendEntity(tangPol);
                    trans.AddNewlyCreatedDBObject(tangPol, true);

                    rb.Dispose();

                    // The block record is downgraded to read before the draw order table is opened
                    // for write. The new polyline is then moved behind the other entities.
                    ms.DowngradeOpen();
                    DrawOrderTable orderTable = (DrawOrderTable)trans.GetObject(ms.DrawOrderTableId, OpenMode.ForWrite);
                    orderTable.MoveToBottom(new ObjectIdCollection(new[] { aid }));
                    orderTable.Dispose();

                    tangPol.Dispose();
                }
                else
                {
                    // Typical draws the straight-to-straight vertices in pts. Any other tip draws
                    // ptsPol, the per-element tangent intersections, in a fresh Polyline.
                    if (tip == "Typical")
                    {
                        foreach (Point3d p in pts)
                        {
                            tangPol.AddVertexAt(indPts, CsUtil.Point2D(p), 0, 0, 0);

                            indPts++;
                        }

                        ObjectId aid = ms.AppendEntity(tangPol);
                        trans.AddNewlyCreatedDBObject(tangPol, true);

                        ms.DowngradeOpen();
                        DrawOrderTable orderTable = (DrawOrderTable)trans.GetObject(ms.DrawOrderTableId, OpenMode.ForWrite);
                        orderTable.MoveToBottom(new ObjectIdCollection(new[] { aid }));
                    }
                    else
                    {
                        indPts = 0;
                        tangPol = new Polyline();

                        foreach (Point3d p in ptsPol)
                        {
                            tangPol.AddVertexAt(indPts, CsUtil.Point2D(p), 0, 0, 0);

                            indPts++;
                        }

                        ObjectId aid = ms.AppendEntity(tangPol);
                        trans.AddNewlyCreatedDBObject(tangPol, true);

                        ms.DowngradeOpen();
                        DrawOrderTable orderTable = (DrawOrderTable)trans.GetObject(ms.DrawOrderTableId, OpenMode.ForWrite);
                        orderTable.MoveToBottom(new ObjectIdCollection(new[] { aid }));
                    }
                }

                // Every drawing path reaches this commit, which keeps the appended polygon in the
                // drawing.
                trans.Commit();
            }

            // Removing before adding leaves the handler subscribed once, whether or not the
            // dynamic path detached it, provided it was subscribed at most once on entry.
            doc.Database.ObjectModified -= new ObjectEventHandler(AppExtension.db_ObjectModified);
            doc.Database.ObjectModified += new ObjectEventHandler(AppExtension.db_ObjectModified);
            detached = false;

            return tangPol;
            }
            finally
            {
                // On an early exit the handler is re-subscribed only if the dynamic path had
                // removed it. The lock is released on every exit.
                if (detached) doc.Database.ObjectModified += new ObjectEventHandler(AppExtension.db_ObjectModified);
                loc.Dispose();
            }
        }
    }
}
