/*
 * Builds a station-ordered table of crowned cross-slope values along a horizontal alignment in
 * AutoCAD, one row per control station. Alignment elements are resolved from a stored list of
 * handles. Each element's start point and tangent are passed to the width helpers, which measure
 * to edge-line groups resolved from a semicolon-separated name list. Straight lines bring slopes
 * back toward the minimum crown value, and arcs take a full slope from the supplied delegate.
 * Polylines whose second XData value is zero place transition rows around a key station. The
 * remaining helpers resolve group names, measure edge widths and read group members for these
 * calculations.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using BellaVan;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace RalveTro
{
    public partial class CSAlignment
    {
        #region Superelevation Calculation
        /// <summary>
        /// Each row is {station, left slope, right slope, left width, right width}; the left width
        /// comes from side -1 and is paired with slope index 1 in the run-off checks. An empty
        /// handle list gives an empty table.
        /// </summary>
        public static List<double[]> SuperelevationForAlignmentCrowned(string name, double Vr, IpForRadius delegat, double Rmin, string EdgeLines, double Ipmax, double Ipmin, double thei)
        {
            Document dwg = Application.DocumentManager.MdiActiveDocument;

            List<double[]> retVal = new List<double[]>();
            // Each Hz row holds a hex handle, the element's start station, a third value used
            // below as its end station, and a flag where "F" is read as a left turn.
            List<string[]> Hz = PlanCommand.GetHclFromXrecord(name);
            ObjectIdCollection segms = new ObjectIdCollection();
            List<bool> orientations = new List<bool>();

            //----------------------------------------------------------
            // get the entities from handles
            for (int i = 0; i < Hz.Count; i++)
            {
                string[] pars = Hz[i];
                string handle = pars[0];
                double sta = double.Parse(pars[1]);
                double len = double.Parse(pars[2]);
                bool orienta = pars[3] == "F";

                long hand = System.Convert.ToInt64(handle, 16); // "72EA0"
                Handle han = new Handle(hand);
                // Passing false means no id is created when the handle is not in the database.
                ObjectId itemId = dwg.Database.GetObjectId(false, han, 0);
                segms.Add(itemId);
                orientations.Add(orienta);
            }
            //----------------------------------------------------------

            Group LOPEdge, LIPEdge, ROPEdge, RIPEdge;
            // The four groups are assigned by position in the out parameter list; the inner groups
            // stay null when fewer than four names are given.
            GetGroupsForNames(EdgeLines, out RIPEdge, out LIPEdge, out LOPEdge, out ROPEdge);
            double theta = 0;
            using (Transaction tr = dwg.Database.TransactionManager.StartTransaction())
            {
                int j = 0;
                using (ProgressMeter pm = new ProgressMeter())
                {
                    pm.Start("Calculating superelevation for crowned section");
                    pm.SetLimit(segms.Count);
                    double wL = 3;
                    double wR = 3;
                    // The -999999 sentinel marks that no previous width has been measured yet.
                    double lastwL = -999999;
                    double lastwR = -999999;

                    foreach (ObjectId ob in segms)
                    {
                        Entity ent = (Entity)tr.GetObject(ob, OpenMode.ForRead);
                        Vector3d ve = new Vector3d();
                        // The point is taken at the element's start station with zero offset, and
                        // the call also fills ve with the tangent. The tangent is normalized next
                        // so the width helpers' 1000-unit probe has a fixed length.
                        Point3d pt = BellaVan.BellaVan.FindPtByStationOffset(Hz, double.Parse(Hz[j][1]), 0.0, ref ve).Value;
                        ve = ve.GetNormal();

                        wL = FindWidthForEdges(pt, ve, -1, RIPEdge, LIPEdge);
                        wR = FindWidthForEdges(pt, ve, 1, ROPEdge, LOPEdge);

                        // For the first element the previous widths take the current ones, so the
                        // average below equals the measured width.
                        if (lastwL == -999999 && lastwR == -999999)
                        {
                            lastwL = wL;
                            lastwR = wR;
                        }

                        // Each width is the mean of this element's start width and the previous
                        // element's, e.g. wL 3.5 after 3.0 gives 3.25.
                        double currentWL = (wL + lastwL) / 2;
                        double currentWR = (wR + lastwR) / 2;

                        lastwL = wL;
                        lastwR = wR;

                        if (ent.GetType() == typeof(Line))
                        {
                            theta = 0;
                            // The first line opens the table with the normal crown (left -Ipmin,
                            // right +Ipmin) at its start station.
                            if (j == 0)
                                retVal.Add(new double[] { double.Parse(Hz[j][1]), -1.0 * Ipmin, Ipmin, currentWL, currentWR });

                            // check if previous segment is not already a superelevation transition segment with whole development length
                            if (Math.Abs(retVal.Last()[1]) != Ipmin && 2 * Math.Max(currentWL, currentWR) * (Math.Abs(retVal.Last()[1]) - Ipmin) < ((Line)ent).Length)
                            {
                                retVal.Add(new double[] { retVal.Last()[0] + 2 * Math.Max(currentWL, currentWR) * (Math.Abs(retVal.Last()[1]) - Ipmin), Math.Sign(retVal.Last()[1]) * Ipmin, Math.Sign(retVal.Last()[2]) * Ipmin, currentWL, currentWR });
                            }

                            // If the left slope is not yet -Ipmin, a crown row is placed after the
                            // left side's own run-off; otherwise the right slope is checked
                            // against +Ipmin. At most one of these branches adds a row.
                            if (j == 0)
                                retVal.Add(new double[] { double.Parse(Hz[j][1]), -1.0 * Ipmin, Ipmin, currentWL, currentWR });
                            else if (retVal.Last()[1] != -1 * Ipmin && 2 * (currentWL) * Math.Abs(retVal.Last()[1] - (-1.0 * Ipmin)) < ((Line)ent).Length)
                            {
                                retVal.Add(new double[] { retVal.Last()[0] + 2 * (currentWL) * Math.Abs(retVal.Last()[1] - (-1.0 * Ipmin)), -1.0 * Ipmin, Ipmin, currentWL, currentWR });
                            }
                            else if (retVal.Last()[2] != Ipmin && 2 * (currentWR) * Math.Abs(retVal.Last()[2] - Ipmin) < ((Line)ent).Length)
                            {
                                retVal.Add(new double[] { retVal.Last()[0] + 2 * (currentWR) * Math.Abs(retVal.Last()[2] - Ipmin), -1.0 * Ipmin, Ipmin, currentWL, currentWR });
                            }

                            // On the last element a closing row is added at its end station,
                            // unless the table already reaches within 0.001 of it.
                            if (j == Hz.Count - 1 && double.Parse(Hz.Last()[2]) - retVal.Last()[0] > 0.001)
                                retVal.Add(new double[] { double.Parse(Hz.Last()[2]), Math.Sign(retVal.Last()[1]) * Ipmin, Math.Sign(retVal.Last()[2]) * Ipmin, currentWL, currentWR });
                        }
                        else if (ent.GetType() == typeof(Polyline))
                        {
                            Polyline pol = (Polyline)ent;
                            bool isLeftTurn = Hz[j][3] == "F";

                            // The "F" flag makes the start station the key station with orient 1;
                            // otherwise the end station is used with orient -1.
                            int orient = 1;
                            double sc = double.Parse(Hz[j][1]);
                            if (!isLeftTurn)
                            {
                                orient = -1;
                                sc = double.Parse(Hz[j][2]);
                            }

                            // Polylines without XData for this application are skipped, and the
                            // continue also bypasses the progress meter step.
                            ResultBuffer rb = ent.GetXDataForApplication("DUCKPLAN");
                            if (rb == null) { j++; continue; }
                            TypedValue[] tvs = rb.AsArray();
                            rb.Dispose();

                            // The second XData value is a point whose X, Y and Z give the
                            // deflection angle, th and the radius.
                            double deflectionAngle = double.Parse(((Point3d)tvs[1].Value)[0].ToString());
                            double th = double.Parse(((Point3d)tvs[1].Value)[1].ToString());
                            // Elements with a nonzero th add no rows.
                            if (th != 0)
                            {
                                j++;
                                continue;
                            }
                            double R = double.Parse(((Point3d)tvs[1].Value)[2].ToString());

                            double lastSta = -999999;
                            double lastIp = Math.Sign(deflectionAngle) * orient * Ipmin;


                            // For the first element there is no previous row, so lastSta keeps the
                            // sentinel and every setback test below passes.
                            if (j != 0)
                            {
                                lastSta = retVal.Last()[0];
                                lastIp = retVal.Last()[1];
                            }

                            // Lines and arcs reset theta to zero, so this fires only when the
                            // previous polyline deflected with the same sign and its last row sits
                            // exactly at sc. That row is then replaced by a zero-slope row at sc.
                            if (theta * deflectionAngle > 0 && lastSta == sc) // dva pod istim smjerom
                            {
                                retVal.RemoveAt(retVal.Count - 1);
                                retVal.Add(new double[] { sc, 0, 0, currentWL, currentWR });
                                j++;
                                continue;
                            }
                            theta = deflectionAngle;

                            // The sign of the deflection times orient decides whether both slopes
                            // become +Ipmin or -Ipmin at sc.
                            if (Math.Sign(deflectionAngle) * orient > 0) // ovaj je vani
                            {
                                // For left turns the crown row is set back 2 × orient × right
                                // width × 2·Ipmin before sc. With orient 1, width 3 and Ipmin 2.5,
                                // that is 30 before sc, and it is added only if the last row lies
                                // earlier.
                                if (isLeftTurn && lastSta < sc - 2 * orient * currentWR * (2 * Ipmin)) // if previous spiral doesnt reach the left point, add it
                                    retVal.Add(new double[] { sc - 2 * orient * currentWR * (2 * Ipmin), -1.0 * Ipmin, Ipmin, currentWL, currentWR });
                                retVal.Add(new double[] { sc, Ipmin, Ipmin, currentWL, currentWR });
                            }
                            else
                            {
                                // Same setback, measured with the left width.
                                if (isLeftTurn && lastSta < sc - 2 * orient * currentWL * (2 * Ipmin)) // if previous spiral doesnt reach the left point, add it
                                    retVal.Add(new double[] { sc - 2 * orient * currentWL * (2 * Ipmin), -1.0 * Ipmin, Ipmin, currentWL, currentWR });
                                retVal.Add(new double[] { sc, -1.0 * Ipmin, -1.0 * Ipmin, currentWL, currentWR });
                            }
                        }
                        else if (ent.GetType() == typeof(Arc))
                        {
                            theta = 0;
                            Arc a = (Arc)ent;
                            bool isLeftTurn = Hz[j][3] == "F";
                            double R = a.Radius;
                            // tn is the slope the supplied delegate returns for this radius. Left
                            // turns store -tn on both sides at the start and end stations, and
                            // other arcs store +tn.
                            double tn = delegat(R, Rmin, Ipmax, false);
                            if (isLeftTurn)
                            {
                                retVal.Add(new double[] { double.Parse(Hz[j][1]), -1.0 * tn, -1.0 * tn, currentWL, currentWR });
                                retVal.Add(new double[] { double.Parse(Hz[j][2]), -1.0 * tn, -1.0 * tn, currentWL, currentWR });
                            }
                            else
                            {
                                retVal.Add(new double[] { double.Parse(Hz[j][1]), tn, tn, currentWL, currentWR });
                                retVal.Add(new double[] { double.Parse(Hz[j][2]), tn, tn, currentWL, currentWR });
                            }
                        }
                        pm.MeterProgress();
                        j++;
                    }

                    pm.Stop();
                }
                // Commit closes the transaction after all read-only access.
                tr.Commit();
            }

            // Setback rows can fall before rows added earlier, so the list is sorted by station.
            // OrderBy is stable, so rows with equal stations keep their insertion order.
            retVal = retVal.OrderBy(x => x[0]).ToList();

            return retVal;
        }
        #endregion

        /// <summary>
        /// Names are split on ';'. Two names give only the outer edges, with the inner groups null.
        /// Four or more give outer left, inner left, inner right and outer right from positions
        /// 0–3. One or three names throw when position 3 is read. Returns true whenever it
        /// completes.
        /// </summary>
        public static bool GetGroupsForNames(string EdgeLines, out Group LOPEdge, out Group LIPEdge, out Group RIPEdge, out Group ROPEdge)
        {
            string[] edgelines = EdgeLines.Split(";".ToCharArray());
            string LOPName = edgelines[0];
            string ROPName = edgelines.Length == 2 ? edgelines[1] : edgelines[3];

            string LIPName = "";
            string RIPName = "";


            LIPEdge = null;
            RIPEdge = null;

            if (edgelines.Length > 2)
            {
                LIPName = edgelines[1];
                LIPEdge = PlanCommand.GetGroupForName(LIPName);

                RIPName = edgelines[2];
                RIPEdge = PlanCommand.GetGroupForName(RIPName);
            }

            LOPEdge = PlanCommand.GetGroupForName(LOPName);
            ROPEdge = PlanCommand.GetGroupForName(ROPName);

            return true;
        }

        /// <summary>
        /// Finds width between two edge lines for given point (moving in perpendicular direction) 
        /// </summary>
        /// <param name="pt">Point</param>
        /// <param name="forward">Forward vector</param>
        /// <param name="side">-1 for left, 1 for right</param>
        /// <param name="outer">Outer edge line group</param>
        /// <param name="inner">Optional: inner edge line group</param>
        /// <returns>Width between edges in meters</returns>
        public static double FindWidthForEdges(Point3d pt, Vector3d forward, short side, Group outer, Group inner)
        {
            Document dwg = Application.DocumentManager.MdiActiveDocument;
            Database db = dwg.Database;
            Editor ed = dwg.Editor;
            Point3d LOPPt = pt;

            Point3d LIPPt = pt;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The inner group must hold at least one curve, since its first id is read before
                // the loop. Among its curves, the one whose closest point lies nearest pt is
                // chosen.
                if (inner != null)
                {
                    ObjectId[] ids_inner = inner.GetAllEntityIds();
                    Curve innercrv = (Curve)tr.GetObject(ids_inner[0], OpenMode.ForRead);
                    double minndst = 9999999;
                    foreach (ObjectId id in ids_inner)
                    {
                        Curve crv = (Curve)tr.GetObject(id, OpenMode.ForRead);
                        double ndst = pt.DistanceTo(crv.GetClosestPointTo(pt, Vector3d.ZAxis, false));
                        if (ndst < minndst)
                        {
                            innercrv = crv;
                            minndst = ndst;
                        }
                    }
                    double mind = 999999;
                    Point3dCollection pc = new Point3dCollection();
                    // The probe is a 1000-unit line from pt along forward, rotated by side × -90°
                    // about Z: side -1 turns it counterclockwise to the left, 1 to the right.
                    // ExtendBoth lets hits beyond either end count. The nearest hit becomes the
                    // inner point; with no hit it stays at pt.
                    innercrv.IntersectWith(new Line(pt, pt.Add(forward.MultiplyBy(1000)).RotateBy(side * -0.5 * Math.PI, Vector3d.ZAxis, pt)), Intersect.ExtendBoth, pc, IntPtr.Zero, IntPtr.Zero);
                    if (pc.Count != 0)
                    {
                        var ss = from Point3d x in pc
                                 orderby x.DistanceTo(pt) ascending
                                 select x;
                        if (CsUtil.Distance2d(pt, ss.First()) < mind)
                        {
                            LIPPt = ss.First();
                            mind = CsUtil.Distance2d(pt, LIPPt);
                        }
                    }
                }
                if (outer != null)
                {
                    ObjectId[] ids_outer = outer.GetAllEntityIds();
                    List<Curve> outers = new List<Curve>();
                    foreach (ObjectId id in ids_outer)
                    {
                        outers.Add((Curve)tr.GetObject(id, OpenMode.ForRead));
                    }
                    // The outer curve is chosen the same way, by nearest closest point; First
                    // throws on an empty group.
                    Curve outercrv = outers.OrderBy(x => pt.DistanceTo(x.GetClosestPointTo(pt, Vector3d.ZAxis, false))).First();
                    double mind = 999999;
                    Point3dCollection pc = new Point3dCollection();
                    outercrv.IntersectWith(new Line(pt, pt.Add(forward.MultiplyBy(1000)).RotateBy(side * -0.5 * Math.PI, Vector3d.ZAxis, pt)), Intersect.ExtendBoth, pc, IntPtr.Zero, IntPtr.Zero);
                    if (pc.Count != 0)
                    {
                        var ss = from Point3d x in pc
                                 orderby x.DistanceTo(pt) ascending
                                 select x;
                        if (CsUtil.Distance2d(pt, ss.First()) < mind)
                        {
                            LOPPt = ss.First();
                            mind = CsUtil.Distance2d(pt, LOPPt);
                        }
                    }
                }
                tr.Dispose();
            }
            // With no inner group or no inner hit, the inner point is pt, so the result is the
            // distance to the outer edge. With no hits at all it is 0.
            return LOPPt.DistanceTo(LIPPt);
        }

        /// <summary>
        /// Same measurement, but with preloaded curves keyed by station. The first tuple whose key
        /// exceeds sta is used, so the lists must contain a later key or First throws. outer must
        /// not be null, while inner is optional.
        /// </summary>
        public static double FindWidthForEdges(double sta, Point3d pt, Vector3d forward, short side, List<Tuple<double, Curve>> outer, List<Tuple<double, Curve>> inner = null)
        {
            Document dwg = Application.DocumentManager.MdiActiveDocument;
            Database db = dwg.Database;
            Editor ed = dwg.Editor;
            Point3d LOPPt = pt;

            Point3d LIPPt = pt;

            if (inner != null)
            {
                Curve innercrv = inner.Where(x => x.Item1 > sta).First().Item2;
                double mind = 999999;
                Point3dCollection pc = new Point3dCollection();
                innercrv.IntersectWith(new Line(pt, pt.Add(forward.MultiplyBy(1000)).RotateBy(side * -0.5 * Math.PI, Vector3d.ZAxis, pt)), Intersect.ExtendBoth, pc, IntPtr.Zero, IntPtr.Zero);
                if (pc.Count != 0)
                {
                    var ss = from Point3d x in pc
                             orderby x.DistanceTo(pt) ascending
                             select x;
                    if (CsUtil.Distance2d(pt, ss.First()) < mind)
                    {
                        LIPPt = ss.First();
                        mind = CsUtil.Distance2d(pt, LIPPt);
                    }
                }
            }
            if (outer.Count() != 0)
            {
                Curve outercrv = outer.Where(x => x.Item1 > sta).First().Item2;
                double mind = 999999;
                Point3dCollection pc = new Point3dCollection();
                outercrv.IntersectWith(new Line(pt, pt.Add(forward.MultiplyBy(1000)).RotateBy(side * -0.5 * Math.PI, Vector3d.ZAxis, pt)), Intersect.ExtendBoth, pc, IntPtr.Zero, IntPtr.Zero);
                if (pc.Count != 0)
                {
                    var ss = from Point3d x in pc
                             orderby x.DistanceTo(pt) ascending
                             select x;
                    if (CsUtil.Distance2d(pt, ss.First()) < mind)
                    {
                        LOPPt = ss.First();
                        mind = CsUtil.Distance2d(pt, LOPPt);
                    }
                }
            }
            return LOPPt.DistanceTo(LIPPt);
        }

        /// <summary>
        /// Returns the group's entities, opened for read in id order, or an empty array for a null
        /// group.
        /// </summary>
        public static Entity[] GetGroupEntities(Group grupa)
        {
            Document dwg = Application.DocumentManager.MdiActiveDocument;
            Database db = dwg.Database;
            Editor ed = dwg.Editor;
            List<Entity> myEnts = new List<Entity>();
            if (grupa != null)
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    ObjectId[] pan_grp = grupa.GetAllEntityIds();
                    while (pan_grp.Length != 0)
                    {
                        Entity eint = (Entity)trans.GetObject(pan_grp[0], OpenMode.ForRead);
                        myEnts.Add(eint);
                        // Each pass drops the first id, so the loop ends after exactly one read
                        // per id.
                        pan_grp = pan_grp.Skip(1).ToArray();
                    }
                    trans.Dispose();
                }
            }
            return myEnts.ToArray();
        }
    }
}
