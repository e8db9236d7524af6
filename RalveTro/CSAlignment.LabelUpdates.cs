/*
 * Rebuilds the label and station annotations of one alignment, and collects the curves of an
 * alignment that sit at a given point. UpdateLabels and UpdateStations pick groups by their xdata
 * and take size, layer and colour from the old entities. They erase those entities and the group,
 * then call the labelling routines to draw them anew. All of this runs in one transaction that is
 * committed after the last group. GetElementsForPI turns handle strings into curves and walks them
 * in order, carrying tangent lines and their intersections from curve to curve.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveTro
{
    public partial class CSAlignment
    {
        /// <summary>
        /// osovina is matched against the first xdata value of each group, so only that alignment's
        /// groups are rebuilt. width, lay and col live outside the group loop, so the first block
        /// reference in any matching group sets them and later groups reuse them; with no block
        /// reference, width stays 0.
        /// </summary>
        public static void UpdateLabels(string osovina)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            string lay = "0";
            int col = 1;
            double width = 0;
            int scaleMod = 2;

            using (Transaction trans = acDoc.TransactionManager.StartTransaction())
            {
                var acClayers = BellaVan.BellaVan.GetAllGroups("CS__AlignmentLabels");
                foreach (Group layer in acClayers)
                {
                    // The null test comes first so that || stops before AsArray runs on missing
                    // xdata. Index 1 is the first value after the application name that opens an
                    // xdata buffer, so a buffer holding only the name throws here.
                    if (layer.GetXDataForApplication("CS_AlignmentLabels") == null || layer.GetXDataForApplication("CS_AlignmentLabels").AsArray()[1].Value.ToString() != osovina) continue;
                    Entity[] ents = CSAlignment.GetGroupEntities(layer);
                    // LBLALIPTS marks (eleptcode blocks at the text height) come back as point marks.
                    double[] pointMarks = ents.OfType<BlockReference>().Where(b => b.Name == "eleptcode").Select(b => b.ScaleFactors.X).ToArray();
                    foreach (Entity acEnt in ents)
                    {
                        if (acEnt.GetType() == typeof(BlockReference) && width == 0)
                        {
                            // Example: a block with X scale 2.5 gives width 5.
                            width = ((BlockReference)acEnt).ScaleFactors.X * 2;
                            scaleMod = 2;
                            lay = acEnt.Layer;
                            col = acEnt.ColorIndex;
                        }
                        // Each entity is reopened for write through this transaction, so its erase
                        // is rolled back if the transaction is disposed without Commit.
                        DBObject obj = trans.GetObject(acEnt.ObjectId, OpenMode.ForWrite);
                        obj.Erase();
                    }
                    // The group is switched to write and erased after its members, so no group is
                    // left behind for a later run to match.
                    layer.UpgradeOpen();
                    layer.Erase();
                    // A group holding eleptcode blocks is redrawn as point labels at the first
                    // block's scale, using the registry defaults. Any other group is redrawn as
                    // element labels with R= and A= prefixes, using the width, layer and colour
                    // gathered above.
                    if (pointMarks.Length > 0) LabelElementPoints(osovina, "eleptcode", pointMarks[0], BellaVan.BellaVan.ReadRegistryDefaults("AlignmentPoints"));
                    else LabelAlignmentElements(osovina, "CLElement", width, scaleMod, "R=", "A=", true, "", lay, col);
                }
                // Commit runs only after every group is done; an exception earlier leaves all
                // erasures undone once the transaction is disposed.
                trans.Commit();
            }
        }
        public static void UpdateStatOffsets(string osovina)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (Transaction trans = acDoc.TransactionManager.StartTransaction())
            {
                // Walks the current space, which is model space or the active layout, and opens
                // each multileader for write, setting AppExtension._skipEvent after each
                // successful upgrade.
                BlockTableRecord acCurSpaceBlkTblRec = (BlockTableRecord)trans.GetObject(acDoc.Database.CurrentSpaceId, OpenMode.ForRead);
                foreach (ObjectId objId in acCurSpaceBlkTblRec)
                {
                    // The exact GetType comparison matches MLeader itself and not derived types.
                    if (trans.GetObject(objId, OpenMode.ForRead).GetType() != typeof(MLeader)) continue;
                    MLeader ml = (MLeader)trans.GetObject(objId, OpenMode.ForRead);
                    try
                    {
                        // When UpgradeOpen throws, an alert is shown for that leader and the walk
                        // goes on with the next one.
                        ml.UpgradeOpen();
                        AppExtension._skipEvent = true;
                    }
                    catch (Exception)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("StationOffset update exception!");
                        continue;
                    }
                }
                trans.Commit();
            }
        }
        /// <summary>
        /// Uses the same erase-and-redraw steps as UpdateLabels, keyed on CS_Stations xdata, with
        /// the two station values read from the group's Description.
        /// </summary>
        public static void UpdateStations(string osovina)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            double width = 0;
            int scaleMod = 2;
            string lay = "0";
            int col = 1;
            using (Transaction trans = acDoc.TransactionManager.StartTransaction())
            {
                var acClayers = BellaVan.BellaVan.GetAllGroups("CS__AlignmentStations");
                foreach (Group layer in acClayers)
                {
                    if (layer.GetXDataForApplication("CS_Stations") == null || layer.GetXDataForApplication("CS_Stations").AsArray()[1].Value.ToString() != osovina) continue;
                    Entity[] ents = CSAlignment.GetGroupEntities(layer);
                    // STATIONHCL marks (ticks and texts) come back as text marks of their height.
                    double textHeight = ents.OfType<DBText>().Select(t => t.Height).FirstOrDefault();
                    foreach (Entity acEnt in ents)
                    {
                        if (acEnt.GetType() == typeof(BlockReference) && width == 0)
                        {
                            width = ((BlockReference)acEnt).ScaleFactors.X * 2;
                            scaleMod = 2;
                            lay = acEnt.Layer;
                            col = acEnt.ColorIndex;
                        }
                        DBObject obj = trans.GetObject(acEnt.ObjectId, OpenMode.ForWrite);
                        obj.Erase();
                    }
                    // Description is split on ';' and parts 1 and 2 are read after their '='. For
                    // example, "x;a=100;b=20" gives sInt 100 and fInt 20. Fewer than three parts
                    // or a missing '=' throws, and Double.Parse follows the current culture's
                    // decimal separator.
                    string[] param = layer.Description.Split(';');
                    double sInt = Double.Parse(param[1].Split('=')[1]);
                    double fInt = Double.Parse(param[2].Split('=')[1]);
                    // The group is erased only after its Description is parsed; a parse failure
                    // throws before Commit, so the erasures above are rolled back.
                    layer.UpgradeOpen();
                    layer.Erase();
                    // textHeight is 0 when the group has no DBText, because FirstOrDefault on
                    // doubles yields 0. Block-based marks are then drawn with the gathered width,
                    // layer and colour.
                    if (textHeight != 0) StationTextMarks(osovina, sInt, fInt, textHeight, scaleMod, null);
                    else StationWithBlocks(osovina, sInt, fInt, width, scaleMod, null, lay, col);
                }
                trans.Commit();
            }
        }
        private static System.Threading.Mutex mut = new System.Threading.Mutex();

        /// <summary>
        /// Signature of a routine that derives a double from a radius R, a minimum radius minR, a
        /// maxIp limit and a roundup flag.
        /// </summary>
        public delegate double IpForRadius(double R, double minR, double maxIp, bool roundup);

        /// <summary>
        /// Each hcl entry holds a hex handle, two numbers and a direction flag, where "F" means the
        /// curve runs from start to end. Curves are walked in list order, and curStation, prevLS
        /// and lastPoint carry tangent geometry from one curve to the next. Each polyline whose
        /// tangent line passes through teme is returned, along with arcs that directly follow a
        /// returned curve. hcl needs at least one entry or hcl[0] throws.
        /// </summary>
        public static List<Entity> GetElementsForPI(List<string[]> hcl, Point3d teme, Line t1, Line t2)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            List<Entity> extrEl = new List<Entity>();
            ObjectIdCollection oidc = new ObjectIdCollection();
            List<bool> order = new List<bool>();
            List<Curve> curves = new List<Curve>();
            Point3d startPoint = Point3d.Origin;
            Point3d endPoint = Point3d.Origin;
            for (int i = 0; i < hcl.Count; i++)
            {
                var el = hcl[i];
                string h = el[0];
                double len = Double.Parse(el[1]);
                double s = Double.Parse(el[2]);
                bool o = el[3] == "F";
                // The handle is hexadecimal, so "2A" becomes 42; GetObjectId is told not to create
                // an id that is missing.
                Int64 hi = Convert.ToInt64(h, 16);
                Autodesk.AutoCAD.DatabaseServices.Handle hn = new Autodesk.AutoCAD.DatabaseServices.Handle(hi);
                ObjectId oid = acDoc.Database.GetObjectId(false, hn, 0);
                oidc.Add(oid);
                order.Add(o);
            }
            double startSta = Double.Parse(hcl[0][1]);
            double finalSta = Double.Parse(hcl.Last()[2]);
            List<Point3d> intersections = new List<Point3d>();
            List<Point3d> VCs = new List<Point3d>();
            using (Transaction tr = acDoc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in oidc)
                {
                    curves.Add((Curve)tr.GetObject(id, OpenMode.ForRead));
                }
                // The walk starts at the first curve's start point when it runs forward, else at
                // its end point.
                Point3d startStation = order[0] ? curves[0].StartPoint : curves[0].EndPoint;
                var curStation = startStation;
                var prevCurve = curves[0];
                var prevLS = new LineSegment3d();
                var tan1 = prevCurve.GetFirstDerivative(prevCurve.StartPoint);
                var tan2 = Vector3d.XAxis;
                intersections.Add(startStation);
                VCs.Add(startStation);
                bool stateCurv = false;
                Point3d? lastPoint = Point3d.Origin;
                Point3d spiralEnd = new Point3d();
                Vector3d spiralTan = new Vector3d();
                int curInd = 0;
                double totalTheta = 0;
                foreach (Curve curve in curves)
                {
                    if (curve.GetType() == typeof(Polyline))
                    {
                        ResultBuffer spirRB = curve.GetXDataForApplication("DUCKPLAN");
                        tan1 = curve.GetFirstDerivative(curve.StartPoint);
                        tan2 = curve.GetFirstDerivative(curve.EndPoint);
                        // For a reversed polyline the two tangents swap places, but each still
                        // points the way the polyline was drawn.
                        if (!order[curInd]) { Vector3d tmp = tan2; tan2 = tan1; tan1 = tmp; }
                        double ParamA = 0;
                        double R1 = 0;
                        double R2 = 0;
                        double x0 = 0;
                        double x = 0;
                        double Theta = 0;
                        double Dx = 0;
                        // DUCKPLAN item 1 packs A in X, R2 in Y and R1 in Z, and item 2 holds the
                        // start tangent. With A 100 and R1 200, x0 is 50 and Theta is 50/400 =
                        // 0.125 rad, which turns the start tangent clockwise for positive A to
                        // give the end tangent.
                        if (spirRB != null)
                        {
                            ParamA = ((Point3d)spirRB.AsArray()[1].Value).X;
                            R2 = ((Point3d)spirRB.AsArray()[1].Value).Y;
                            var closeArc = R2 != 0;
                            R1 = ((Point3d)spirRB.AsArray()[1].Value).Z;
                            x0 = ParamA * ParamA / R1;
                            x = !closeArc ? 0 : ParamA * ParamA / R2;
                            Theta = (x0) / (2 * R1);
                            // Dx is nonzero only when R2 is set. With A 100 and R2 400, x is 25
                            // and Dx is -625/20000 = -0.03125 rad, which turns the start tangent
                            // before the intersection below.
                            Dx = !closeArc ? 0 : -1 * Math.Sign(ParamA) * x * x / (2 * ParamA * ParamA);
                            tan1 = ((Point3d)spirRB.AsArray()[2].Value).GetAsVector();
                            tan2 = tan1.RotateBy(-1 * Math.Sign(ParamA) * Theta, Vector3d.ZAxis);
                        }
                        // lastPoint is where the start and end tangent lines meet.
                        lastPoint = BellaVan.CsUtil.inters(curve.StartPoint, curve.StartPoint.Add(tan1.RotateBy(Dx, Vector3d.ZAxis)), curve.EndPoint, curve.EndPoint.Add(tan2), false);
                        Line l = new Line(curStation, (Point3d)lastPoint);
                        // The polyline is kept when teme lies within 0.001 of the extended line
                        // from curStation to that meeting point and teme is nearer the polyline's
                        // end than its start.
                        if (l.GetClosestPointTo(teme, true).DistanceTo(teme) < 0.001 && curve.StartPoint.DistanceTo(teme) > curve.EndPoint.DistanceTo(teme)) { extrEl.Add(curve); }
                    }
                    else if (curve.GetType() == typeof(Arc))
                    {
                        endPoint = order[curInd] ? curve.EndPoint : curve.StartPoint;
                        // Point3d.Origin doubles as "not set", so a real start point exactly at
                        // the origin is taken again by the next arc.
                        if (startPoint == Point3d.Origin)
                        {
                            startPoint = order[curInd] ? curve.StartPoint : curve.EndPoint;
                        }
                        tan1 = order[curInd] ? curve.GetFirstDerivative(curve.StartPoint) : curve.GetFirstDerivative(curve.EndPoint);
                        lastPoint = BellaVan.CsUtil.inters(curve.StartPoint, curve.StartPoint.Add(curve.GetFirstDerivative(curve.StartPoint)), curve.EndPoint, curve.EndPoint.Add(curve.GetFirstDerivative(curve.EndPoint)), false);
                        // Ang holds the arc length, so spiralEnd is the arc's midpoint by
                        // distance.
                        double Ang = ((Arc)curve).Length;
                        spiralEnd = ((Curve)((Arc)curve)).GetPointAtDist(0.5 * Ang);
                        spiralTan = curve.GetFirstDerivative(spiralEnd);
                        // An arc directly after a kept curve is kept too, so a kept polyline comes
                        // back together with the arc that follows it.
                        if (extrEl.Contains(prevCurve)) { extrEl.Add(curve); }
                        // End tangents of an arc turning π or more are parallel or meet behind it;
                        // a semicircle, for instance, has parallel ones. Such an arc is split at
                        // its midpoint: each half's tangents are intersected and both points go to
                        // VCs.
                        if (((Arc)curve).TotalAngle >= Math.PI)
                        {
                            lastPoint = BellaVan.CsUtil.inters(curve.StartPoint, curve.StartPoint.Add(curve.GetFirstDerivative(curve.StartPoint)), spiralEnd, spiralEnd.Add(curve.GetFirstDerivative(spiralEnd)), false);
                            Point3d p2 = (Point3d)BellaVan.CsUtil.inters(curve.EndPoint, curve.EndPoint.Add(curve.GetFirstDerivative(curve.EndPoint)), spiralEnd, spiralEnd.Add(curve.GetFirstDerivative(spiralEnd)), false);
                            VCs.Add((Point3d)lastPoint);
                            VCs.Add(p2);
                        }
                        totalTheta += ((Arc)curve).TotalAngle;
                        if (curInd == 0)
                        {
                            prevLS = new LineSegment3d(curStation, (Point3d)lastPoint);
                        }
                        else if (prevCurve.GetType() == typeof(Arc) || curInd == curves.Count - 1)
                        {
                            // A new tangent intersection is taken when the previous curve was an
                            // arc or this is the last curve, and the cast throws if inters gives
                            // null. A zero-length segment is replaced by one ending at the arc's
                            // start, so later intersections still have a direction.
                            Point3d? start = BellaVan.CsUtil.inters(prevLS.StartPoint, prevLS.EndPoint, curve.StartPoint, (Point3d)lastPoint, false);
                            intersections.Add((Point3d)start);
                            prevLS = new LineSegment3d((Point3d)start, (Point3d)lastPoint);
                            if (prevLS.Length == 0) prevLS = new LineSegment3d((Point3d)start, curve.StartPoint);
                            startPoint = Point3d.Origin;
                            totalTheta = 0;
                        }
                    }
                    else if (curve.GetType() == typeof(Line))
                    {
                        Line lzine = (Line)curve;
                        tan1 = curve.GetFirstDerivative(curve.StartPoint);
                        // curStation moves to the line's far end in the direction of travel.
                        if (order[curInd])
                        {
                            curStation = curve.EndPoint;
                            VCs.Add(curve.EndPoint);
                        }
                        else { curStation = curve.StartPoint; VCs.Add(curve.StartPoint); }
                        if (curInd == 0)
                        {
                            prevLS = new LineSegment3d(curStation, (Point3d)lastPoint);
                        }
                        else if (!prevLS.IsColinearTo(new LineSegment3d(lzine.StartPoint, lzine.EndPoint)))
                        {
                            Point3d? start = BellaVan.CsUtil.inters(prevLS.StartPoint, prevLS.EndPoint, lzine.StartPoint, lzine.EndPoint, false);
                            intersections.Add((Point3d)start);
                            prevLS = new LineSegment3d((Point3d)start, BellaVan.CsUtil.mid(lzine.StartPoint, lzine.EndPoint));
                            startPoint = Point3d.Origin;
                            totalTheta = 0;
                        }
                    }
                    prevCurve = curve;
                    curInd++;
                }
                // The walk ends at the last curve's end point when it runs forward, else at its
                // start point.
                Point3d lastStation = order.Last() ? curves.Last().EndPoint : curves.Last().StartPoint;
                intersections.Add(lastStation);
                VCs.Add(lastStation);
                tr.Commit();
            }
            return extrEl;
        }
    }
}
