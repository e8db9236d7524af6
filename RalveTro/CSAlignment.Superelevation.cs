/*
 * Builds superelevation profiles for a named alignment as lists of cross-slope breakpoints keyed
 * by station. Each overload reads the alignment's element rows from PlanCommand.GetHclFromXrecord,
 * opens the matching Line, Polyline and Arc entities in one read-only transaction, and walks them
 * in row order. Lines bring the slope back to ±Ipmin. Polylines carrying DUCKPLAN xdata switch the
 * slope to ±Ipmin by the sign of their turn value. Arcs hold the slope that the IpForRadius
 * delegate returns for their radius. Points can be appended behind earlier ones, so each result is
 * sorted by station before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace RalveTro
{
    public partial class CSAlignment
    {
        /// <summary>
        /// Returns rows of [station, slope, Wl, Wr] for a one-slope section, using the larger of Wl
        /// and Wr as the width in every run-off and run-in length, and starting from −Ipmin at the
        /// first row's start station.
        /// </summary>
        public static List<double[]> SuperelevationForAlignmentPlanar(string name, double Vr, IpForRadius delegat, double Rmin, double Wl, double Wr, double Ipmax, double Ipmin, double thei)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var points = new List<double[]>();
            double width = Math.Max(Wl, Wr);
            // Each row is read as [0] hex handle, [1] start station, [2] end station and [3] "F"
            // for forward; ids is filled in the same order, so index in the loop below addresses
            // the matching row.
            List<string[]> elements = PlanCommand.GetHclFromXrecord(name);
            var ids = new ObjectIdCollection();
            foreach (string[] element in elements)
            {
                // The handle text is hex, so it is parsed base 16 before the database lookup by
                // handle.
                long handleValue = Convert.ToInt64(element[0], 16);
                ids.Add(doc.Database.GetObjectId(false, new Handle(handleValue), 0));
            }

            // previousTurn holds the turn value of the last Polyline handled and is reset to 0 by
            // Line and Arc rows; Arcs use it to skip their run-in right after a Polyline with a
            // non-zero turn, and Polylines use it to detect two same-direction Polylines meeting.
            double previousTurn = 0d;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                int index = 0;
                foreach (ObjectId id in ids)
                {
                    var entity = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    if (entity.GetType() == typeof(Line))
                    {
                        var line = (Line)entity;
                        previousTurn = 0d;
                        // Only a Line as the first row seeds the profile with −Ipmin at its start
                        // station.
                        if (index == 0)
                            points.Add(new[] { double.Parse(elements[index][1]), -Ipmin });
                        double[] last = points.Last();
                        // Run-off back to Ipmin takes 2 × width × (|slope| − Ipmin) of station,
                        // and it is added only when the slope is not already at Ipmin and that
                        // length fits inside the line; last [100, 6] with Ipmin 2.5 and width 3.5
                        // gives 24.5, so [124.5, 2.5] is added if the line is longer than 24.5.
                        if (Math.Abs(last[1]) != Ipmin && 2d * width * (Math.Abs(last[1]) - Ipmin) < line.Length)
                            points.Add(new[] { last[0] + 2d * width * (Math.Abs(last[1]) - Ipmin), Math.Sign(last[1]) * Ipmin });
                        // The last row closes the profile at its end station, keeping the current
                        // sign at Ipmin.
                        if (index == elements.Count - 1)
                        {
                            last = points.Last();
                            points.Add(new[] { double.Parse(elements[index][2]), Math.Sign(last[1]) * Ipmin });
                        }
                    }
                    else if (entity.GetType() == typeof(Polyline))
                    {
                        // A row not marked "F" is reversed: its station is taken from the end
                        // station, and direction −1 flips both the slope choice and the run-in
                        // offset.
                        bool forward = elements[index][3] == "F";
                        int direction = 1;
                        double station = double.Parse(elements[index][1]);
                        if (!forward)
                        {
                            direction = -1;
                            station = double.Parse(elements[index][2]);
                        }
                        // Polylines without DUCKPLAN xdata add no point and leave previousTurn
                        // unchanged.
                        ResultBuffer xdata = entity.GetXDataForApplication("DUCKPLAN");
                        if (xdata == null)
                        {
                            index++;
                            continue;
                        }
                        TypedValue[] values = xdata.AsArray();
                        xdata.Dispose();
                        // The second xdata value is a point: X is the turn value whose sign picks
                        // the slope side, and a non-zero Y makes the row add no point while still
                        // recording its turn.
                        var spiralData = (Point3d)values[1].Value;
                        double turn = spiralData.X;
                        if (spiralData.Y != 0d)
                        {
                            index++;
                            previousTurn = turn;
                            continue;
                        }
                        // When this Polyline turns the same way as the previous one and the last
                        // point sits exactly at this station, that point is replaced by a zero
                        // slope at the station instead of a new point being added.
                        if (previousTurn != 0d && previousTurn * turn > 0d && points.Last()[0] == station)
                        {
                            points.RemoveAt(points.Count - 1);
                            points.Add(new[] { station, 0d });
                            index++;
                            continue;
                        }
                        previousTurn = turn;
                        // Turn sign times direction picks +Ipmin or −Ipmin; for example, turn −1
                        // on a reversed row gives +1 and so +Ipmin.
                        if (Math.Sign(turn) * direction > 0)
                        {
                            if (forward)
                            {
                                double[] last = points.Last();
                                if (last[1] != Ipmin)
                                {
                                    // The run-in is placed before the station by 2 × width × the
                                    // slope change: last slope −2.5, Ipmin 2.5, width 3.5 and
                                    // station 200 give 200 − 35 = 165, so [165, −2.5] holds the
                                    // old slope until the switch; it is added only for forward
                                    // rows and only if it lies after the last point.
                                    double runIn = station - 2d * direction * width * (Ipmin - last[1]);
                                    if (last[0] < runIn)
                                        points.Add(new[] { runIn, last[1] });
                                }
                            }
                            points.Add(new[] { station, Ipmin });
                        }
                        else
                        {
                            if (forward)
                            {
                                double[] last = points.Last();
                                if (last[1] != -Ipmin)
                                {
                                    // This mirrors the positive case, with the change measured as
                                    // last + Ipmin, the distance from the old slope down to
                                    // −Ipmin.
                                    double runIn = station - 2d * direction * width * (last[1] + Ipmin);
                                    if (last[0] < runIn)
                                        points.Add(new[] { runIn, last[1] });
                                }
                            }
                            points.Add(new[] { station, -Ipmin });
                        }
                    }
                    else if (entity.GetType() == typeof(Arc))
                    {
                        var arc = (Arc)entity;
                        bool forward = elements[index][3] == "F";
                        // The delegate maps the arc radius to a slope; forward rows store it
                        // negated, and reversed rows store it as returned.
                        double slope = delegat(arc.Radius, Rmin, Ipmax, false);
                        double target = forward ? -slope : slope;
                        double start = double.Parse(elements[index][1]);
                        // The Arc run-in is skipped right after a Polyline and when no point
                        // exists yet; its length is half of |target − last slope| × width, so last
                        // −2.5, target −7 and width 3.5 give 4.5 × 3.5 × 0.5 = 7.875 before the
                        // arc start.
                        if (points.Count > 0 && previousTurn == 0d)
                        {
                            double[] last = points.Last();
                            double runIn = start - Math.Abs(target - last[1]) * width * 0.5;
                            if (last[0] < runIn)
                                points.Add(new[] { runIn, last[1] });
                        }
                        // The arc holds the target slope over its whole station range.
                        points.Add(new[] { start, target });
                        points.Add(new[] { double.Parse(elements[index][2]), target });
                        previousTurn = 0d;
                    }
                    index++;
                }
                tr.Commit();
            }

            // Reversed rows and run-in points can land before points already added, so ordering by
            // station gives the final sequence; the two widths are then appended to every point.
            points = points.OrderBy(x => x[0]).ToList();
            points = points.Select(x => new[] { x[0], x[1], Wl, Wr }).ToList();
            return points;
        }

        /// <summary>
        /// Crowned variant: rows are [station, left slope, right slope, wL, wR], starting from a
        /// crown of −Ipmin on the left and +Ipmin on the right. Polylines go from the crown to
        /// ±Ipmin on both sides, Arcs set both sides to the delegate slope, and Lines run off to
        /// Ipmin and then back to the crown.
        /// </summary>
        public static List<double[]> SuperelevationForAlignmentCrowned(string name, double Vr, IpForRadius delegat, double Rmin, double wL, double wR, double Ipmax, double Ipmin, double thei)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var points = new List<double[]>();
            double width = Math.Max(wL, wR);
            // spiralRunIn records whether the last handled Polyline added a run-in point, so that
            // the same-turn join below knows how many points to remove.
            bool spiralRunIn = false;
            List<string[]> elements = PlanCommand.GetHclFromXrecord(name);
            var ids = new ObjectIdCollection();
            foreach (string[] element in elements)
            {
                long handleValue = Convert.ToInt64(element[0], 16);
                ids.Add(doc.Database.GetObjectId(false, new Handle(handleValue), 0));
            }

            double previousTurn = 0d;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                int index = 0;
                foreach (ObjectId id in ids)
                {
                    var entity = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    if (entity.GetType() == typeof(Line))
                    {
                        var line = (Line)entity;
                        previousTurn = 0d;
                        if (index == 0)
                            points.Add(new[] { double.Parse(elements[index][1]), -Ipmin, Ipmin });
                        double[] last = points.Last();
                        // This is the same run-off as the planar overload, but the right slope
                        // keeps its own sign: after an Arc at [100, 6, 6], with Ipmin 2.5 and
                        // width 3.5, this adds [124.5, 2.5, 2.5].
                        if (Math.Abs(last[1]) != Ipmin && 2d * width * (Math.Abs(last[1]) - Ipmin) < line.Length)
                            points.Add(new[] { last[0] + 2d * width * (Math.Abs(last[1]) - Ipmin), Math.Sign(last[1]) * Ipmin, Math.Sign(last[2]) * Ipmin });
                        if (index == 0)
                        {
                            points.Add(new[] { double.Parse(elements[index][1]), -Ipmin, Ipmin });
                        }
                        else
                        {
                            last = points.Last();
                            // The crown is restored over 2 × width × the distance of the left
                            // slope from −Ipmin, or failing that of the right slope from +Ipmin;
                            // continuing the example, |2.5 + 2.5| × 7 = 35 gives [159.5, −2.5,
                            // 2.5] if the line is longer than 35.
                            if (last[1] != -Ipmin && 2d * width * Math.Abs(last[1] + Ipmin) < line.Length)
                                points.Add(new[] { last[0] + 2d * width * Math.Abs(last[1] + Ipmin), -Ipmin, Ipmin });
                            else if (last[2] != Ipmin && 2d * width * Math.Abs(last[2] - Ipmin) < line.Length)
                                points.Add(new[] { last[0] + 2d * width * Math.Abs(last[2] - Ipmin), -Ipmin, Ipmin });
                        }
                        if (index == elements.Count - 1)
                        {
                            last = points.Last();
                            // Math.Sign on each side keeps the closing point at ±Ipmin with the
                            // side signs of the last point.
                            points.Add(new[] { double.Parse(elements[index][2]), Math.Sign(last[1]) * Ipmin, Math.Sign(last[2]) * Ipmin });
                        }
                    }
                    else if (entity.GetType() == typeof(Polyline))
                    {
                        bool forward = elements[index][3] == "F";
                        int direction = 1;
                        double station = double.Parse(elements[index][1]);
                        if (!forward)
                        {
                            direction = -1;
                            station = double.Parse(elements[index][2]);
                        }
                        ResultBuffer xdata = entity.GetXDataForApplication("DUCKPLAN");
                        if (xdata == null)
                        {
                            index++;
                            continue;
                        }
                        TypedValue[] values = xdata.AsArray();
                        xdata.Dispose();
                        var spiralData = (Point3d)values[1].Value;
                        double turn = spiralData.X;
                        if (spiralData.Y != 0d)
                        {
                            index++;
                            previousTurn = turn;
                            spiralRunIn = false;
                            continue;
                        }
                        if (previousTurn != 0d && previousTurn * turn > 0d && points.Last()[0] == station)
                        {
                            points.RemoveAt(points.Count - 1);
                            // A second point is removed only when the earlier crowned spiral also
                            // added a run-in point besides its end point.
                            if (spiralRunIn)
                                points.RemoveAt(points.Count - 1);
                            points.Add(new[] { station, 0d, 0d });
                            index++;
                            continue;
                        }
                        previousTurn = turn;
                        // The crowned run-in length does not depend on the last point but covers a
                        // change of 2 × Ipmin, for example 2 × 3.5 × 5 = 35 before a forward
                        // station of 200, which places a crown point at 165.
                        double runIn = station - 2d * direction * width * (2d * Ipmin);
                        // Only forward rows whose run-in lies after the last point add it, and the
                        // flag is kept for the join check on the next Polyline.
                        spiralRunIn = forward && points.Last()[0] < runIn;
                        if (spiralRunIn)
                            points.Add(new[] { runIn, -Ipmin, Ipmin });
                        // Both sides take the same ±Ipmin, chosen as in the planar overload by
                        // turn sign times direction.
                        if (Math.Sign(turn) * direction > 0)
                            points.Add(new[] { station, Ipmin, Ipmin });
                        else
                            points.Add(new[] { station, -Ipmin, -Ipmin });
                    }
                    else if (entity.GetType() == typeof(Arc))
                    {
                        // Arcs add no run-in here; both sides hold the delegate slope from the
                        // start station to the end station.
                        previousTurn = 0d;
                        var arc = (Arc)entity;
                        bool forward = elements[index][3] == "F";
                        double slope = delegat(arc.Radius, Rmin, Ipmax, false);
                        double target = forward ? -slope : slope;
                        points.Add(new[] { double.Parse(elements[index][1]), target, target });
                        points.Add(new[] { double.Parse(elements[index][2]), target, target });
                    }
                    index++;
                }
                tr.Commit();
            }

            points = points.OrderBy(x => x[0]).ToList();
            // Sorting by station and then appending wL and wR gives the final five-value rows.
            points = points.Select(x => new[] { x[0], x[1], x[2], wL, wR }).ToList();
            return points;
        }

        /// <summary>
        /// Variable-width planar variant: left and right widths are measured from edge groups at
        /// each row's start station instead of being passed in, and every point stores [station,
        /// slope, left, right] itself. EdgeLines holds four ';'-separated group names: left edge,
        /// left inner, right inner and right edge.
        /// </summary>
        public static List<double[]> SuperelevationForAlignmentPlanar(string name, double Vr, IpForRadius delegat, double Rmin, string EdgeLines, double Ipmax, double Ipmin, double thei)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var points = new List<double[]>();
            List<string[]> elements = PlanCommand.GetHclFromXrecord(name);
            var ids = new ObjectIdCollection();
            foreach (string[] element in elements)
            {
                long handleValue = Convert.ToInt64(element[0], 16);
                ids.Add(doc.Database.GetObjectId(false, new Handle(handleValue), 0));
            }

            string[] edgeNames = EdgeLines.Split(";".ToCharArray());
            string leftEdgeName = edgeNames[0];
            string leftInnerName = edgeNames[1];
            string rightInnerName = edgeNames[2];
            string rightEdgeName = edgeNames[3];
            Group leftInner = null;
            Group rightInner = null;
            // The inner groups are looked up only when both inner names are non-empty; otherwise
            // both stay null and are passed as null to FindWidthForEdges.
            if (leftInnerName != "" && rightInnerName != "")
            {
                leftInner = PlanCommand.GetGroupForName(leftInnerName);
                rightInner = PlanCommand.GetGroupForName(rightInnerName);
            }
            Group leftEdge = PlanCommand.GetGroupForName(leftEdgeName);
            Group rightEdge = PlanCommand.GetGroupForName(rightEdgeName);

            double previousTurn = 0d;
            // tangent is filled through the ref parameter of each station lookup and normalized
            // before it is used as the measuring direction.
            Vector3d tangent = default;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                int index = 0;
                using (var meter = new ProgressMeter())
                {
                    meter.Start("Calculating superelevation for planar section");
                    meter.SetLimit(ids.Count);
                    // These start values are overwritten on the first pass; the −999999 previous
                    // widths mark that no row has been measured yet.
                    double leftWidth = 3d;
                    double rightWidth = 3d;
                    double previousLeftWidth = -999999d;
                    double previousRightWidth = -999999d;
                    foreach (ObjectId id in ids)
                    {
                        var entity = (Entity)tr.GetObject(id, OpenMode.ForRead);
                        // Widths are measured at the row's start station on the alignment (offset
                        // 0), with −1 for the left side and 1 for the right side.
                        Point3d position = BellaVan.BellaVan.FindPtByStationOffset(elements, double.Parse(elements[index][1]), 0d, ref tangent).Value;
                        tangent = tangent.GetNormal();
                        leftWidth = FindWidthForEdges(position, tangent, (short)(-1), leftEdge, leftInner);
                        rightWidth = FindWidthForEdges(position, tangent, (short)1, rightEdge, rightInner);
                        // On the first row the previous widths take the current ones, so the
                        // average below equals the measured width; later rows use the mean with
                        // the previous row, so a previous left of 3.5 and a current 4.5 give 4.0.
                        if (previousLeftWidth == -999999d && previousRightWidth == -999999d)
                        {
                            previousLeftWidth = leftWidth;
                            previousRightWidth = rightWidth;
                        }
                        double left = (leftWidth + previousLeftWidth) / 2d;
                        double right = (rightWidth + previousRightWidth) / 2d;

                        if (entity.GetType() == typeof(Line))
                        {
                            var line = (Line)entity;
                            previousTurn = 0d;
                            if (index == 0)
                                points.Add(new[] { double.Parse(elements[index][1]), -Ipmin, left, right });
                            double[] last = points.Last();
                            // Run-off uses the wider of the averaged sides, with the same 2 ×
                            // width × (|slope| − Ipmin) length as the fixed-width overload.
                            double width = Math.Max(left, right);
                            if (Math.Abs(last[1]) != Ipmin && 2d * width * (Math.Abs(last[1]) - Ipmin) < line.Length)
                                points.Add(new[] { last[0] + 2d * width * (Math.Abs(last[1]) - Ipmin), Math.Sign(last[1]) * Ipmin, left, right });
                            if (index == elements.Count - 1)
                            {
                                last = points.Last();
                                points.Add(new[] { double.Parse(elements[index][2]), Math.Sign(last[1]) * Ipmin, left, right });
                            }
                        }
                        else if (entity.GetType() == typeof(Polyline))
                        {
                            bool forward = elements[index][3] == "F";
                            int direction = 1;
                            double station = double.Parse(elements[index][1]);
                            if (!forward)
                            {
                                direction = -1;
                                station = double.Parse(elements[index][2]);
                            }
                            ResultBuffer xdata = entity.GetXDataForApplication("DUCKPLAN");
                            if (xdata == null)
                            {
                                // This continue and the two below skip the progress step and the
                                // previous-width update, so the next row averages against the last
                                // row that ran to the end of the loop.
                                index++;
                                continue;
                            }
                            TypedValue[] values = xdata.AsArray();
                            xdata.Dispose();
                            var spiralData = (Point3d)values[1].Value;
                            double turn = spiralData.X;
                            if (spiralData.Y != 0d)
                            {
                                index++;
                                previousTurn = turn;
                                continue;
                            }
                            if (previousTurn != 0d && previousTurn * turn > 0d && points.Last()[0] == station)
                            {
                                points.RemoveAt(points.Count - 1);
                                points.Add(new[] { station, 0d, left, right });
                                index++;
                                continue;
                            }
                            previousTurn = turn;
                            if (Math.Sign(turn) * direction > 0)
                            {
                                if (forward)
                                {
                                    double[] last = points.Last();
                                    if (last[1] != Ipmin)
                                    {
                                        // Turning to +Ipmin uses the right width for the run-in
                                        // length; turning to −Ipmin, below, uses the left width.
                                        double runIn = station - 2d * direction * right * (Ipmin - last[1]);
                                        if (last[0] < runIn)
                                            points.Add(new[] { runIn, last[1], left, right });
                                    }
                                }
                                points.Add(new[] { station, Ipmin, left, right });
                            }
                            else
                            {
                                if (forward)
                                {
                                    double[] last = points.Last();
                                    if (last[1] != -Ipmin)
                                    {
                                        double runIn = station - 2d * direction * left * (last[1] + Ipmin);
                                        if (last[0] < runIn)
                                            points.Add(new[] { runIn, last[1], left, right });
                                    }
                                }
                                points.Add(new[] { station, -Ipmin, left, right });
                            }
                        }
                        else if (entity.GetType() == typeof(Arc))
                        {
                            var arc = (Arc)entity;
                            bool forward = elements[index][3] == "F";
                            double slope = delegat(arc.Radius, Rmin, Ipmax, false);
                            double target = forward ? -slope : slope;
                            // Without an earlier row the run-in starts from slope 0 and a station
                            // far below any real one; when index is not 0, both come from the last
                            // point.
                            double lastStation = -999999d;
                            double lastSlope = 0d;
                            if (index != 0)
                            {
                                double[] last = points.Last();
                                lastStation = last[0];
                                lastSlope = last[1];
                            }
                            double start = double.Parse(elements[index][1]);
                            if (points.Count > 0 && previousTurn == 0d)
                            {
                                // As in the fixed-width overload, the run-in length is half of
                                // |target − last slope| times the wider side, and it is skipped
                                // right after a Polyline or when no point exists yet.
                                double runIn = start - Math.Abs(target - lastSlope) * Math.Max(left, right) * 0.5;
                                if (lastStation < runIn)
                                    points.Add(new[] { runIn, lastSlope, left, right });
                            }
                            points.Add(new[] { start, target, left, right });
                            points.Add(new[] { double.Parse(elements[index][2]), target, left, right });
                            previousTurn = 0d;
                        }
                        // Progress and the previous widths advance only for rows that reach this
                        // point.
                        meter.MeterProgress();
                        previousLeftWidth = leftWidth;
                        previousRightWidth = rightWidth;
                        index++;
                    }
                    meter.Stop();
                }
                tr.Commit();
            }
            // Sorted by station, as in the fixed-width overloads: reversed spirals and run-in points
            // can be added behind points already in the list.
            points = points.OrderBy(x => x[0]).ToList();
            return points;
        }
    }
}
