/*
 * Builds a 3D pavement surface along an alignment from drawing records. CollectStationsForCorridor
 * joins alignment, profile and superelevation key stations with a regular grid and clips them to
 * the range that both the alignment and the profile cover. The grid spacing tightens with the
 * first value returned for each station. CreatePaveModel walks such a station list and places a
 * centerline point at profile elevation plus a shift. It offsets four edge points using widths
 * from GetWidthsForStation and percent cross slopes, then joins consecutive stations into
 * triangular 3D faces and four tagged 3D polylines in one transaction, recording the polyline
 * handles in the shared _handExchange list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal;

using BellaVan;
using RalveTro;
using LorraLix;
using NOD = BellaVan.NOD;

namespace LorraLix
{
    public partial class CSModel
    {
        /// <summary>
        /// Populates list of stations by joining all station in given alignment and profile
        /// </summary>
        /// <param name="osovina"></param>
        /// <param name="niveleta"></param>
        /// <param name="shema"></param>
        /// <param name="baseStep"></param>
        /// <returns></returns>
        public static List<double> CollectStationsForCorridor(string osovina, string niveleta, string shema, double baseStep)
        {
            // The record must hold at least one row: the start station is parsed from column 1 of
            // the first row and the end station from column 2 of the last row, using the current
            // culture.
            var hclinfo = RalveTro.PlanCommand.GetHclFromXrecord(osovina);
            var start = Double.Parse(hclinfo[0][1]);
            var end = Double.Parse(hclinfo.Last()[2]);

            var StaLista = BellaVan.BellaVan.AlignmentKeyPoints(osovina);

            var StaProf = BellaVan.BellaVan.ProfileAlignmentKeyPoints(niveleta);

            var niv_points = new List<double[]>();
            // Profile vertices are read as Point3d values, and there must be at least one. Only X,
            // the station, is used below, to clip the range.
            var xarr = NOD.getXRecord("ELRILOR_ProfileAlignments", niveleta).AsArray();
            foreach (var item in xarr)
            {
                niv_points.Add(
                    new double[] { ((Point3d)item.Value).X, ((Point3d)item.Value).Y, ((Point3d)item.Value).Z }
                    );
            }
            // Narrows the range to the overlap of alignment and profile; for example, alignment
            // 0–500 and profile 20–480 give 20–480.
            start = Math.Max(start, niv_points[0][0]);
            end = Math.Min(end, niv_points.Last()[0]);

            var str_points = new List<double[]>();
            var end_points = new List<double[]>();

            // With no pattern name, four points at the range ends are built, two with negative Z
            // and two with positive Z. Both loops below then still add the start and end to Cstr.
            if (shema != null)
            {
                xarr = NOD.getXRecord("CECS_SuperelevationPattern", shema).AsArray();
            }
            else
            {
                xarr = new TypedValue[] {
                    new TypedValue((int)DxfCode.ExtendedDataXCoordinate, new Point3d(start,0,-1)),
                    new TypedValue((int)DxfCode.ExtendedDataXCoordinate, new Point3d(end,0,-1)),
                    new TypedValue((int)DxfCode.ExtendedDataXCoordinate, new Point3d(start,0,1)),
                    new TypedValue((int)DxfCode.ExtendedDataXCoordinate, new Point3d(end,0,1))
                };
            }

            var Cstr = new List<double>();

            // Points with negative Z go to one list and points with positive Z to the other, and
            // each point's X joins Cstr as a key station. Points with Z exactly 0 are ignored.
            foreach (var item in xarr)
                if (((Point3d)item.Value).Z < 0.0)
                {
                    str_points.Add(new double[2] { ((Point3d)item.Value).X, ((Point3d)item.Value).Y });
                    Cstr.Add(((Point3d)item.Value).X);
                }


            foreach (var item in xarr)
            {
                if (((Point3d)item.Value).Z > 0.0)
                {
                    end_points.Add(new double[2] { ((Point3d)item.Value).X, ((Point3d)item.Value).Y });
                    Cstr.Add(((Point3d)item.Value).X);
                }
            }

            double startSta = start;
            double endSta = end;
            double step = baseStep;

            var totStaL = new List<double>();

            totStaL.AddRange(StaLista);
            totStaL.AddRange(StaProf);
            totStaL.AddRange(Cstr);

            totStaL.Sort();
            // Distinct keeps first-occurrence order, so the sorted order survives; only exactly
            // equal stations merge.
            totStaL = totStaL.Distinct().ToList();

            var nstart = startSta;
            var nend = endSta;

            // Off-grid ends are kept as stations, and the grid starts at the next multiple of
            // step. For example, start 12.3 with step 5 adds 12.3 and sets nstart to 15, and end
            // 97.4 adds 97.4 and sets nend to 95.
            if (startSta % step >= 0.00001)
            {
                totStaL.Add(startSta);
                nstart = Math.Floor(startSta / step) * step + step;
            }
            if (endSta % step >= 0.00001)
            {
                totStaL.Add(endSta);
                nend = Math.Floor(endSta / step) * step;
            }

            // step is reassigned inside the body, so each increment uses the step chosen for the
            // current station.
            for (var sw = nstart; sw <= nend; sw += step)
            {
                var info = BellaVan.BellaVan.GetElementDataForStation(hclinfo, sw);
                // The step drops to at most 1, 2, 3 or 4 as the value falls below 30, 60, 100 or
                // 160, and returns to baseStep above 160. A value of exactly zero also gives
                // baseStep.
                if (info[0] < 30) step = Math.Min(baseStep, 1);
                else if (info[0] < 60) step = Math.Min(baseStep, 2);
                else if (info[0] < 100) step = Math.Min(baseStep, 3);
                else if (info[0] < 160) step = Math.Min(baseStep, 4);
                else if (info[0] > 160) step = baseStep;
                if (info[0] == 0) step = baseStep;

                // Snaps the next station onto a multiple of the new step. For example, sw 15 with
                // step 2 gives 17 % 2 = 1, so step becomes floor(8.5)*2 − 15 = 1 and the next
                // station is 16.
                if ((sw + step) % step != 0.0)
                {
                    step = Math.Floor((sw + step) / step) * step - sw;
                }

                totStaL.Add(sw);
            }

            // Drops key points outside the clipped range, then sorts, because the off-grid ends
            // and grid stations were appended unsorted. At least one station must remain for
            // totStaL[0].
            totStaL = totStaL.Where(x => (x >= startSta && x <= endSta)).OrderBy(x => x).ToList();
            double pret = totStaL[0];
            var cutoff = 0.25;
            var totStaL1 = new List<double>(totStaL);
            // Removes a station that lies closer than 0.25 to the last kept station, but never the
            // final station. For example, 100, 100.1, 100.3 keeps 100 and 100.3, since distance is
            // measured from 100. Equal duplicates also collapse to one.
            foreach (var item in totStaL.Skip(1))
            {
                if ((item - pret) < cutoff && item != totStaL.Last())
                {
                    totStaL1.Remove(item);
                }
                else
                {
                    pret = item;
                }
            }

            totStaL = new List<double>(totStaL1);
            return totStaL;
        }

        /// <summary>
        /// Each list holds [station, value] pairs in ascending station order. The value is
        /// interpolated linearly between neighbours, the first value is used before the first
        /// station, and 0.0 is returned once sta passes the last station. Results follow the order
        /// lope, lipe, rope, ripe.
        /// </summary>
        public static double[] GetWidthsForStation(double sta, List<double[]> lope, List<double[]> lipe, List<double[]> rope, List<double[]> ripe)
        {
            double rl = 0.0, rd = 0.0, ol = 0.0, od = 0.0;

            int j = lope.FindIndex(x => x[0] >= sta);
            if (j != -1)
            {
                if (j == 0)
                {
                    rl = lope[0][1];
                }
                else
                {
                    // Pairs (0, 3.5) and (100, 4.5) at sta 40 give t = 0.4 and 3.9. The divisor is
                    // positive for ascending stations, because j−1 lies below sta and j lies at or
                    // above it.
                    var t = (sta - lope[j - 1][0]) / (lope[j][0] - lope[j - 1][0]);
                    rl = lope[j - 1][1] + (lope[j][1] - lope[j - 1][1]) * t;
                }
            }
            j = lipe.FindIndex(x => x[0] >= sta);
            if (j != -1)
            {
                if (j == 0)
                {
                    rd = lipe[0][1];
                }
                else
                {
                    var t = (sta - lipe[j - 1][0]) / (lipe[j][0] - lipe[j - 1][0]);
                    rd = lipe[j - 1][1] + (lipe[j][1] - lipe[j - 1][1]) * t;
                }
            }
            j = rope.FindIndex(x => x[0] >= sta);

            if (j != -1)
            {
                if (j == 0)
                {
                    ol = rope[0][1];
                }
                else
                {
                    var t = (sta - rope[j - 1][0]) / (rope[j][0] - rope[j - 1][0]);
                    ol = rope[j - 1][1] + (rope[j][1] - rope[j - 1][1]) * t;
                }
            }
            j = ripe.FindIndex(x => x[0] >= sta);
            if (j != -1)
            {
                if (j == 0)
                {
                    od = ripe[0][1];
                }
                else
                {
                    var t = (sta - ripe[j - 1][0]) / (ripe[j][0] - ripe[j - 1][0]);
                    od = ripe[j - 1][1] + (ripe[j][1] - ripe[j - 1][1]) * t;

                }
            }

            return new double[] { rl, rd, ol, od };
        }

        /// <summary>
        /// Returns only the ids of the added faces; the four polylines reach only _handExchange.
        /// </summary>
        public static ObjectIdCollection CreatePaveModel(string osovina, List<double> stalist,
            List<string[]> hcl,
            List<double[]> vcl,
            double diff, double odmak,
            List<double[]> Lpattern,
            List<double[]> Rpattern,
            List<double[]> lope, List<double[]> lipe,
            List<double[]> rope, List<double[]> ripe,
            string material, string layer, int color)
        {
            ObjectIdCollection idcol = new ObjectIdCollection();

            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            var resLine = new List<Point3d[]>();
            // noSlope never changes, so the blocks for both sides below always run.
            short noSlope = 0;
            using (ProgressMeter pm = new ProgressMeter())
            {
                pm.Start("Calculating pavement 3d model");
                pm.SetLimit(stalist.Count);

                // Starting 10 below the first station lets it pass the gap test. Later stations
                // within 0.0001 of the last accepted one, or below it, are skipped, so stalist
                // must ascend and be non-empty.
                var previous = stalist[0] - 10;
                foreach (var item in stalist)
                {
                    if ((item - previous) < 0.0001) continue;

                    Vector3d directionvector = new Vector3d();
                    // Stations with no plan point or no elevation are skipped without advancing
                    // the progress meter.
                    var CL = BellaVan.BellaVan.FindPtByStationOffset(hcl, item, 0, ref directionvector);
                    if (CL == null) continue;
                    var CLElevation = BellaVan.BellaVan.GetElevationForStation(vcl, item);

                    if (CLElevation == null) continue;

                    var cl_elevation = CLElevation.Value + diff;
                    Point3d clPoint = CL.Value;
                    var layoutWidth = CSModel.GetWidthsForStation(item, lope, lipe, rope, ripe);
                    var lhWidth = new double[] { layoutWidth[0], layoutWidth[1] };
                    var rhWidth = new double[] { layoutWidth[2], layoutWidth[3] };

                    double lslope = 0.0, rslope = 0.0;
                    // Slopes are in percent, hence the 0.01 factors. Index 0 applies on the
                    // lhWidth side and index 1 on the rhWidth side.
                    var slopes = BellaVan.BellaVan.SuperelevationForStation(item, Lpattern, Rpattern);
                    lslope = slopes[0];
                    rslope = slopes[1];

                    clPoint = new Point3d(clPoint.X, clPoint.Y, cl_elevation);

                    Vector3d nl;
                    double offset;

                    Point3d leftAxis;
                    // All four edges use the same unit normal, the direction turned 90° clockwise
                    // about Z. The side an edge lands on therefore follows the sign of its width.
                    nl = directionvector.GetNormal();
                    nl = nl.RotateBy(-Math.PI * 0.5, Vector3d.ZAxis);
                    leftAxis = clPoint.Add(nl.MultiplyBy(lhWidth[0]));
                    // The slope acts over offset − width, where offset drops to 0 when the width
                    // equals −odmak. With lslope −2.5, lhWidth[0] −3.5 and odmak 0, the point
                    // drops by 0.0875.
                    offset = (-1.0 * odmak) == lhWidth[0] ? 0.0 : odmak;
                    leftAxis = new Point3d(leftAxis.X, leftAxis.Y, leftAxis.Z + lslope * 0.01 * (offset - lhWidth[0]));

                    Point3d leftDitch;
                    nl = directionvector.GetNormal();
                    nl = nl.RotateBy(-Math.PI * 0.5, Vector3d.ZAxis);
                    leftDitch = clPoint.Add(nl.MultiplyBy(lhWidth[1]));
                    // The outer point continues from the inner point's elevation across the band
                    // between the two widths, with the slope sign reversed.
                    leftDitch = new Point3d(leftDitch.X, leftDitch.Y, leftAxis.Z + lslope * (-1) * 0.01 * (lhWidth[1] - lhWidth[0]));

                    Point3d rightAxis;
                    nl = directionvector.GetNormal();
                    nl = nl.RotateBy(-Math.PI * 0.5, Vector3d.ZAxis);
                    rightAxis = clPoint.Add(nl.MultiplyBy(rhWidth[0]));
                    offset = odmak == rhWidth[0] ? 0.0 : odmak;
                    rightAxis = new Point3d(rightAxis.X, rightAxis.Y, rightAxis.Z + rslope * 0.01 * (offset - rhWidth[0]));

                    Point3d rightDitch;
                    nl = directionvector.GetNormal();
                    nl = nl.RotateBy(-Math.PI * 0.5, Vector3d.ZAxis);
                    rightDitch = clPoint.Add(nl.MultiplyBy(rhWidth[1]));
                    rightDitch = new Point3d(rightDitch.X, rightDitch.Y, rightAxis.Z + rslope * (-1) * 0.01 * (rhWidth[1] - rhWidth[0]));

                    // Index 0 keeps the station in X for sorting. Indexes 1–4 hold the lhWidth[1],
                    // lhWidth[0], rhWidth[1] and rhWidth[0] points.
                    resLine.Add(new Point3d[5] { new Point3d(item, 0, 0), leftDitch, leftAxis, rightDitch, rightAxis });
                    previous = item;
                    pm.MeterProgress();
                }
                pm.Stop();
            }

            resLine = resLine.OrderBy(x => x[0].X).ToList();
            // The polylines below follow the points at indexes 2, 1, 3 and 4, in that order.
            var rightAxisPt = resLine.Select(x => x[2]).ToList();
            var leftAxisPt = resLine.Select(x => x[1]).ToList();
            var leftDitchPt = resLine.Select(x => x[3]).ToList();
            var rightDitchPt = resLine.Select(x => x[4]).ToList();

            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                var first = Point3d.Origin;
                var second = Point3d.Origin;
                var third = Point3d.Origin;
                var forth = Point3d.Origin;
                // The first row only seeds the previous points; faces start from the second row.
                bool check = true;
                foreach (var item in resLine)
                {
                    var vrhA = item[1];
                    var vrhB = item[2];
                    var vrhC = item[3];
                    var vrhD = item[4];

                    if (!check)
                    {
                        if (noSlope < 1)
                        {
                            // Each quad between stations becomes two triangles, stored as faces
                            // with the last vertex repeated. The edge flags hide their shared
                            // diagonal from second to vrhA. Triangles with an area at or below
                            // 0.000001, as where edge points coincide, are not added.
                            Face faceHC = new Face(first, second, vrhA, vrhA, true, false, true, true);
                            faceHC.Layer = layer;
                            faceHC.ColorIndex = color;
                            if (SurfaceCmd.TriArea(first, second, vrhA, false) > 0.000001)
                            {
                                btr.AppendEntity(faceHC);
                                tr.AddNewlyCreatedDBObject(faceHC, true);
                                idcol.Add(faceHC.ObjectId);
                            }
                            Face faceHCc = new Face(vrhA, vrhB, second, second, true, true, true, false);
                            faceHCc.Layer = layer;
                            faceHCc.ColorIndex = color;
                            if (SurfaceCmd.TriArea(vrhA, vrhB, second, false) > 0.000001)
                            {
                                btr.AppendEntity(faceHCc);
                                tr.AddNewlyCreatedDBObject(faceHCc, true);
                                idcol.Add(faceHCc.ObjectId);
                            }
                        }
                        if (noSlope > -1)
                        {
                            Face faceDD = new Face(third, forth, vrhC, vrhC, true, false, true, true);
                            faceDD.Layer = layer;
                            faceDD.ColorIndex = color;

                            if (SurfaceCmd.TriArea(third, forth, vrhC, false) > 0.000001)
                            {
                                btr.AppendEntity(faceDD);
                                tr.AddNewlyCreatedDBObject(faceDD, true);

                                idcol.Add(faceDD.ObjectId);
                            }
                            Face faceDDc = new Face(vrhC, vrhD, forth, forth, true, true, true, false);
                            faceDDc.Layer = layer;
                            faceDDc.ColorIndex = color;
                            if (SurfaceCmd.TriArea(vrhC, vrhD, forth, false) > 0.000001)
                            {
                                btr.AppendEntity(faceDDc);
                                tr.AddNewlyCreatedDBObject(faceDDc, true);
                                idcol.Add(faceDDc.ObjectId);
                            }

                        }
                    }
                    first = vrhA;
                    second = vrhB;
                    third = vrhC;
                    forth = vrhD;
                    check = false;
                }
                // The application name must be registered before any XData that names it is
                // assigned.
                RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_FeatureLine");
                int kod = -2;
                int habIdx = -1;
                // Each polyline is tagged with osovina.material and a code: −2 and −1 for the
                // index 2 and index 1 points, 1 and 2 for the index 3 and index 4 points.
                TypedValue[] data = new TypedValue[] {
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, osovina+"."+material),
                    new TypedValue((int)DxfCode.ExtendedDataInteger16, kod)
                    };
                if (noSlope < 1)
                {
                    var plineA = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(rightAxisPt.ToArray()), false);
                    btr.AppendEntity(plineA);
                    tr.AddNewlyCreatedDBObject(plineA, true);

                    plineA.XData = new ResultBuffer(data);
                    // If an entry with this code exists, its third item becomes the new handle and
                    // its second item is kept. With no entry, nothing is recorded.
                    habIdx = _handExchange.FindIndex(x => x.Item1 == kod);
                    if (habIdx != -1) _handExchange[habIdx] = new Tuple<int, Handle, Handle>(kod, _handExchange[habIdx].Item2, plineA.Handle);

                    kod = -1;
                    data = new TypedValue[] {
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, osovina+"."+material),
                    new TypedValue((int)DxfCode.ExtendedDataInteger16, kod)
                    };

                    var plineB = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(leftAxisPt.ToArray()), false);
                    btr.AppendEntity(plineB);
                    tr.AddNewlyCreatedDBObject(plineB, true);

                    plineB.XData = new ResultBuffer(data);
                    habIdx = _handExchange.FindIndex(x => x.Item1 == kod);
                    if (habIdx != -1) _handExchange[habIdx] = new Tuple<int, Handle, Handle>(kod, _handExchange[habIdx].Item2, plineB.Handle);
                }
                if (noSlope > -1)
                {
                    kod = 1;
                    data = new TypedValue[] {
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, osovina+"."+material),
                    new TypedValue((int)DxfCode.ExtendedDataInteger16, kod)
                    };
                    var plineC = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(leftDitchPt.ToArray()), false);
                    btr.AppendEntity(plineC);
                    tr.AddNewlyCreatedDBObject(plineC, true);

                    plineC.XData = new ResultBuffer(data);
                    habIdx = _handExchange.FindIndex(x => x.Item1 == kod);
                    if (habIdx != -1) _handExchange[habIdx] = new Tuple<int, Handle, Handle>(kod, _handExchange[habIdx].Item2, plineC.Handle);

                    kod = 2;
                    data = new TypedValue[] {
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, osovina+"."+material),
                    new TypedValue((int)DxfCode.ExtendedDataInteger16, kod)
                    };

                    var plineD = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(rightDitchPt.ToArray()), false);
                    btr.AppendEntity(plineD);
                    tr.AddNewlyCreatedDBObject(plineD, true);

                    plineD.XData = new ResultBuffer(data);
                    habIdx = _handExchange.FindIndex(x => x.Item1 == kod);
                    if (habIdx != -1) _handExchange[habIdx] = new Tuple<int, Handle, Handle>(kod, _handExchange[habIdx].Item2, plineD.Handle);
                }

                // Without Commit, disposing the transaction discards every face and polyline added
                // here.
                tr.Commit();
            }
            return idcol;
        }
    }
}
