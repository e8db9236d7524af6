/*
 * Draws a station-based curvature diagram at pt for the alignment elements whose rows are read for
 * osovina, with every text and vertical size scaled by thei. Each row gives an entity handle, a
 * start and end station and a flag. Lines stay on a baseline, arcs become horizontal bars at a
 * height scaled from their radius, and polylines carrying DUCKPLAN XData become sloped ramps. A
 * first pass over the resolved entities finds the smallest and largest arc radius, and the second
 * pass needs these to scale every offset. Labels are appended as soon as they are built, while
 * diagram segments and tick marks are collected and appended after the loop, all in one
 * transaction that commits at the end.
 */
namespace RalveTro
{
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class CSAlignment
    {
        /// <summary>
        /// Horizontal position is station minus the first row's start station, so one drawing unit
        /// equals one station unit along X.
        /// </summary>
        public static void DrawCurvatureDiagram(string osovina, Point3d pt, double thei)
        {
            Document mdiActiveDocument = Application.DocumentManager.MdiActiveDocument;
            List<double[]> list = new List<double[]>();
            double num = 2.0 * thei;
            // num2, four times thei, is the largest offset from the baseline that a scaled bar or
            // ramp end can get.
            double num2 = 4.0 * thei;
            // Rows are read by index: [0] hexadecimal handle, [1] start station, [2] end station,
            // [3] "F" or another value. The second pass reads rows with the same counter it uses
            // for ids, so row order and id order must stay the same.
            List<string[]> hclFromXrecord = RalveTro.PlanCommand.GetHclFromXrecord(osovina);
            ObjectIdCollection ids = new ObjectIdCollection();
            List<bool> list3 = new List<bool>();
            List<double> list4 = new List<double>();
            foreach (string[] strArray in hclFromXrecord)
            {
                string str = strArray[0];
                double num3 = double.Parse(strArray[1]);
                double num4 = double.Parse(strArray[2]);
                bool flag = strArray[3] == "F";
                // Handles are stored as hexadecimal text, so they are parsed in base 16; a
                // malformed value throws before any transaction starts.
                long handleValue = Convert.ToInt64(str, 16);
                Handle handle = new Handle(handleValue);
                ObjectId hclKmOtPkt = mdiActiveDocument.Database.GetObjectId(false, handle, 0);
                ids.Add(hclKmOtPkt);
                list3.Add(flag);
            }
            // The diagram spans from the first row's start to the last row's end, which relies on
            // rows being in station order; an empty list fails here.
            double num5 = double.Parse(hclFromXrecord[0][1]);
            double num6 = double.Parse(hclFromXrecord.Last<string[]>()[2]);
            List<Entity> list5 = new List<Entity>();
            // The baseline must stay at index 0 of list5, because after the loop it is taken out
            // and appended on its own.
            Line item = new Line(pt, pt.Add(Vector3d.XAxis.MultiplyBy(num6 - num5)))
            {
                ColorIndex = 7
            };
            list5.Add(item);
            List<Entity> list6 = new List<Entity>();
            // num7 is the tick spacing in stations.
            int num7 = 0x19;
            int num8 = 2;
            // The first tick is the first multiple of 25 at or after num5. Example: num5 = 130
            // gives 130 / 25 = 5.2, (int)(1 + 5.2) = 6, 6 * 25 = 150; num5 = 125 leaves 125 % 25 =
            // 0, so 125 is used directly.
            int hclKm = ((num5 % ((double)num7)) < 1E-05) ? ((int)num5) : ((int)(1.0 + (num5 / ((double)num7))) * num7);
            // Ticks continue while the station is inside the range, so the last one lies at or
            // before num6.
            while (hclKm <= num6)
            {
                // Each tick is a vertical segment 1.5 * thei tall, centred on the baseline at the
                // tick's station.
                Point3d pointL = pt.Add(Vector3d.XAxis.MultiplyBy((double)(hclKm - num5)));
                Point3d point2 = pointL.Add(Vector3d.YAxis.MultiplyBy((0.75 * thei)));
                Point3d point3 = pointL.Add(Vector3d.YAxis.MultiplyBy((-0.75 * thei)));
                Line line2 = new Line(point2, point3);
                list6.Add(line2);
                // The label sits below the tick's lower end, offset along the downward tick vector
                // scaled by thei (1.5 * thei * thei), and is rotated to that downward direction so
                // it reads vertically.
                DBText text = new DBText
                {
                    Position = point3.Add(point2.GetVectorTo(point3).MultiplyBy(thei)),
                    Justify = AttachmentPoint.MiddleLeft,
                    Rotation = point2.GetVectorTo(point3).AngleOnPlane(new Plane(0.0, 0.0, 1.0, 0.0))
                };
                // For a justification other than base-left, AutoCAD places text by AlignmentPoint,
                // so it is set to the same point as Position.
                text.AlignmentPoint = point3.Add(point2.GetVectorTo(point3).MultiplyBy(thei));
                text.TextString = BellaVan.CsUtil.realtostat(hclKm, 2);
                text.Height = thei;
                list6.Add(text);
                hclKm += num7;
            }
            // If anything throws before Commit, the transaction is disposed without committing and
            // none of the labels or segments are kept.
            using (Transaction transaction = mdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                // Everything is added to whichever space is current, opened for write.
                BlockTableRecord record = (BlockTableRecord)transaction.GetObject(mdiActiveDocument.Database.CurrentSpaceId, OpenMode.ForWrite);
                // This pass only reads arc radii, so the scale is known before any bar or ramp is
                // placed.
                foreach (ObjectId id3 in ids)
                {
                    Entity entity = (Entity)transaction.GetObject(id3, OpenMode.ForRead);
                    if (entity.GetType() == typeof(Arc))
                    {
                        Arc arc = (Arc)entity;
                        list4.Add(arc.Radius);
                    }
                }
                double num9 = 0.0;
                double num10 = 0.0;
                if (list4.Count > 0)
                {
                    list4 = (from x in list4 orderby x select x).ToList<double>();
                    num10 = list4[0];
                    double num11 = list4.Last<double>();
                    // If all arcs share one radius the range would be zero and the scale would
                    // divide by it, so the maximum is raised by 0.01.
                    if (num11 == num10)
                    {
                        num11 = num10 + 0.01;
                    }
                    // Offsets below are sign * (num2 - 2 * thei * (r - num10) / num9), which maps
                    // the smallest radius to 4 * thei and the largest to 2 * thei. Example: thei =
                    // 2 and radii 200 to 600 give 8 for r = 200, 6 for r = 400 and 4 for r = 600,
                    // so sharper curves stand farther from the baseline.
                    num9 = num11 - num10;
                }
                // num12 is the row index for the current id; it must advance once per id, skipped
                // ones included.
                int num12 = 0;
                foreach (ObjectId id4 in ids)
                {
                    Entity entity = (Entity)transaction.GetObject(id4, OpenMode.ForRead);
                    // The types are compared exactly, so only plain Line, Polyline and Arc objects
                    // are drawn; any other entity is passed over.
                    if (entity.GetType() == typeof(Line))
                    {
                        Line line3 = (Line)entity;
                        // A straight element lies on the baseline between its stations and adds no
                        // offset to the diagram.
                        Point3d startPoint = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][1]) - num5)));
                        Line line4 = new Line(startPoint, pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][2]) - num5))))
                        {
                            ColorIndex = 1
                        };
                        list5.Add(line4);
                        // The length label is centred on the element's midpoint; L is end station
                        // minus start station.
                        DBText text2 = new DBText
                        {
                            Position = pt.Add(Vector3d.XAxis.MultiplyBy((0.5 * (double.Parse(hclFromXrecord[num12][2]) + double.Parse(hclFromXrecord[num12][1])) - num5))),
                            Justify = AttachmentPoint.BaseCenter
                        };
                        text2.AlignmentPoint = text2.Position;
                        text2.TextString = string.Format("L={0:F2}", double.Parse(hclFromXrecord[num12][2]) - double.Parse(hclFromXrecord[num12][1]));
                        text2.Height = thei;
                        record.AppendEntity(text2);
                        transaction.AddNewlyCreatedDBObject(text2, true);
                        // A new text object is assigned to the same variable; the previous one is
                        // already owned by the database.
                        text2 = new DBText();
                        text2.Position = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][2]) - num5)));
                        text2.Justify = AttachmentPoint.MiddleLeft;
                        // The end-station label is rotated 3π/2 (270 degrees) and anchored below
                        // the baseline at (-0.75 - 1.5 * thei) * thei. Example: thei = 2 gives
                        // (-0.75 - 3) * 2 = -7.5.
                        text2.AlignmentPoint = text2.Position.Add(Vector3d.YAxis.MultiplyBy(((-0.75 - (1.5 * thei)) * thei)));
                        text2.TextString = BellaVan.CsUtil.realtostat(double.Parse(hclFromXrecord[num12][2]), 2);
                        text2.Rotation = 4.7123889803846897;
                        text2.Height = thei;
                        record.AppendEntity(text2);
                        transaction.AddNewlyCreatedDBObject(text2, true);
                        // This end-of-element tick has the same 1.5 * thei height as the grid
                        // ticks and is appended after the loop.
                        Line line5 = new Line(text2.Position.Add(Vector3d.YAxis.MultiplyBy((0.75 * thei))), text2.Position.Add(Vector3d.YAxis.MultiplyBy((-0.75 * thei))));
                        list6.Add(line5);
                    }
                    else if (entity.GetType() == typeof(Polyline))
                    {
                        // For polylines the shape comes from XData values, not from the geometry.
                        Polyline polyline = (Polyline)entity;
                        // With "F" the Z-height end of the ramp is at the end station; otherwise
                        // it is at the start station, and num13 = -1 flips the side given by the
                        // sign of num15.
                        bool flag2 = hclFromXrecord[num12][3] == "F";
                        int num13 = 1;
                        double num14 = double.Parse(hclFromXrecord[num12][1]);
                        if (!flag2)
                        {
                            num13 = -1;
                            num14 = double.Parse(hclFromXrecord[num12][2]);
                        }
                        // Without DUCKPLAN XData the element cannot be scaled, so it is skipped.
                        // num12 is advanced here because continue bypasses the increment at the
                        // bottom of the loop.
                        ResultBuffer xDataForApplication = entity.GetXDataForApplication("DUCKPLAN");
                        if (xDataForApplication == null)
                        {
                            num12++;
                            continue;
                        }
                        // Only entry [1], cast to Point3d, is used: X (num15) is the signed value
                        // printed as A, and its sign with num13 picks the side; Y (num16) and Z
                        // (num17) go through the same radius scale as the arcs.
                        TypedValue[] values = xDataForApplication.AsArray();
                        xDataForApplication.Dispose();
                        Point3d point4 = (Point3d)values[1].Value;
                        double num15 = double.Parse(point4[0].ToString());
                        point4 = (Point3d)values[1].Value;
                        double num16 = double.Parse(point4[1].ToString());
                        point4 = (Point3d)values[1].Value;
                        double num17 = double.Parse(point4[2].ToString());
                        Line line6;
                        if (flag2)
                        {
                            Line line10;
                            // A Y of zero puts the start of the ramp on the baseline and its end
                            // at the Z height; otherwise the ramp runs from the Y height at the
                            // start to the Z height at the end.
                            if (num16 == 0.0)
                            {
                                Point3d point5 = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][1]) - num5)));
                                Point3d point2 = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][2]) - num5)));
                                line10 = new Line(point5, point2.Add(Vector3d.YAxis.MultiplyBy((Math.Sign(num15) * num13) * (num2 - ((2.0 * thei) * ((num17 - num10) / num9))))));
                            }
                            else
                            {
                                Point3d point6 = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][1]) - num5))).Add(Vector3d.YAxis.MultiplyBy((Math.Sign(num15) * num13) * (num2 - ((2.0 * thei) * ((num16 - num10) / num9)))));
                                Point3d point2 = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][2]) - num5))).Add(Vector3d.YAxis.MultiplyBy((Math.Sign(num15) * num13) * (num2 - ((2.0 * thei) * ((num17 - num10) / num9)))));
                                line10 = new Line(point6, point2);
                            }
                            line6 = line10;
                            // The A label sits at the ramp's end, rotated along the ramp. TopRight
                            // for a positive sign and BottomRight for a negative one keep it on
                            // the baseline side of that point.
                            DBText text3 = new DBText
                            {
                                Position = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][2]) - num5)).Add(Vector3d.YAxis.MultiplyBy((Math.Sign(num15) * num13) * (num2 - ((2.0 * thei) * ((num17 - num10) / num9)))))),
                                Justify = (Math.Sign(num15) > 0) ? AttachmentPoint.TopRight : AttachmentPoint.BottomRight,
                                Rotation = line6.StartPoint.GetVectorTo(line6.EndPoint).AngleOnPlane(new Plane(0.0, 0.0, 1.0, 0.0))
                            };
                            text3.AlignmentPoint = text3.Position;
                            text3.TextString = string.Format("A={0:F2}", Math.Abs(num15));
                            text3.Height = thei;
                            record.AppendEntity(text3);
                            transaction.AddNewlyCreatedDBObject(text3, true);
                        }
                        else
                        {
                            Line line11;
                            // This case mirrors the "F" case: the Z height is at the start
                            // station, and a zero Y brings the end back to the baseline; otherwise
                            // the end is at the Y height.
                            if (num16 == 0.0)
                            {
                                Point3d point7 = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][1]) - num5))).Add(Vector3d.YAxis.MultiplyBy((Math.Sign(num15) * num13) * (num2 - ((2.0 * thei) * ((num17 - num10) / num9)))));
                                line11 = new Line(point7, pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][2]) - num5))));
                            }
                            else
                            {
                                Point3d point8 = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][1]) - num5))).Add(Vector3d.YAxis.MultiplyBy((Math.Sign(num15) * num13) * (num2 - ((2.0 * thei) * ((num17 - num10) / num9)))));
                                Point3d point2 = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][2]) - num5))).Add(Vector3d.YAxis.MultiplyBy((Math.Sign(num15) * num13) * (num2 - ((2.0 * thei) * ((num16 - num10) / num9)))));
                                line11 = new Line(point8, point2);
                            }
                            line6 = line11;
                            // The label here is at the start station, and the left justifications
                            // place it on the baseline side of the point.
                            DBText text3 = new DBText
                            {
                                Position = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][1]) - num5)).Add(Vector3d.YAxis.MultiplyBy((Math.Sign(num15) * num13) * (num2 - ((2.0 * thei) * ((num17 - num10) / num9)))))),
                                Justify = (Math.Sign(num15) < 0) ? AttachmentPoint.TopLeft : AttachmentPoint.BottomLeft,
                                Rotation = line6.StartPoint.GetVectorTo(line6.EndPoint).AngleOnPlane(new Plane(0.0, 0.0, 1.0, 0.0))
                            };
                            text3.AlignmentPoint = text3.Position;
                            text3.TextString = string.Format("A={0:F2}", Math.Abs(num15));
                            text3.Height = thei;
                            record.AppendEntity(text3);
                            transaction.AddNewlyCreatedDBObject(text3, true);
                        }
                        // The ramp joins list5 in row order, so it becomes part of the diagram
                        // polyline.
                        line6.ColorIndex = 1;
                        list5.Add(line6);
                        // The length label goes on the baseline midpoint, on the side away from
                        // the ramp: TopCenter below when num13 * sign(num15) is positive (ramp
                        // above), BaseCenter above otherwise.
                        DBText text4 = new DBText
                        {
                            Position = pt.Add(Vector3d.XAxis.MultiplyBy((0.5 * (double.Parse(hclFromXrecord[num12][2]) + double.Parse(hclFromXrecord[num12][1])) - num5))),
                            Justify = ((num13 * Math.Sign(num15)) > 0) ? AttachmentPoint.TopCenter : AttachmentPoint.BaseCenter
                        };
                        text4.AlignmentPoint = text4.Position;
                        text4.TextString = string.Format("L={0:F2}", double.Parse(hclFromXrecord[num12][2]) - double.Parse(hclFromXrecord[num12][1]));
                        text4.Height = thei;
                        record.AppendEntity(text4);
                        transaction.AddNewlyCreatedDBObject(text4, true);
                        // The end-station label and tick follow the same layout as for straight
                        // elements.
                        text4 = new DBText();
                        text4.Position = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][2]) - num5)));
                        text4.Justify = AttachmentPoint.MiddleLeft;
                        text4.AlignmentPoint = text4.Position.Add(Vector3d.YAxis.MultiplyBy(((-0.75 - (1.5 * thei)) * thei)));
                        text4.TextString = BellaVan.CsUtil.realtostat(double.Parse(hclFromXrecord[num12][2]), 2);
                        text4.Rotation = 4.7123889803846897;
                        text4.Height = thei;
                        record.AppendEntity(text4);
                        transaction.AddNewlyCreatedDBObject(text4, true);
                        Line line7 = new Line(text4.Position.Add(Vector3d.YAxis.MultiplyBy((0.75 * thei))), text4.Position.Add(Vector3d.YAxis.MultiplyBy((-0.75 * thei))));
                        list6.Add(line7);
                    }
                    else if (entity.GetType() == typeof(Arc))
                    {
                        Arc arc = (Arc)entity;
                        bool flag3 = hclFromXrecord[num12][3] == "F";
                        // "F" draws the bar below the baseline (num18 = -1); any other flag draws
                        // it above.
                        int num18 = -1;
                        if (!flag3)
                        {
                            num18 = 1;
                        }
                        double radius = arc.Radius;
                        // Both ends use the same radius-scaled height, so the bar is horizontal
                        // between the start and end stations.
                        Point3d point6 = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][1]) - num5))).Add(Vector3d.YAxis.MultiplyBy((num18 * (num2 - ((2.0 * thei) * ((radius - num10) / num9))))));
                        Point3d point2 = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][2]) - num5))).Add(Vector3d.YAxis.MultiplyBy((num18 * (num2 - ((2.0 * thei) * ((radius - num10) / num9))))));
                        Line line8 = new Line(point6, point2)
                        {
                            ColorIndex = 1
                        };
                        list5.Add(line8);
                        DBText text5 = new DBText
                        {
                            Position = pt.Add(Vector3d.XAxis.MultiplyBy((0.5 * (double.Parse(hclFromXrecord[num12][2]) + double.Parse(hclFromXrecord[num12][1])) - num5))).Add(Vector3d.YAxis.MultiplyBy((num18 * (num2 - ((2.0 * thei) * ((radius - num10) / num9)))))),
                            Justify = !flag3 ? AttachmentPoint.TopCenter : AttachmentPoint.BaseCenter
                        };
                        // The R label is at the bar's midpoint, moved 0.1 * thei toward the
                        // baseline: BaseCenter above a bar below the baseline, TopCenter under a
                        // bar above it.
                        Point3d point3 = flag3 ? pt.Add(Vector3d.XAxis.MultiplyBy((0.5 * (double.Parse(hclFromXrecord[num12][2]) + double.Parse(hclFromXrecord[num12][1])) - num5))).Add(Vector3d.YAxis.MultiplyBy((num18 * (num2 - ((2.0 * thei) * ((radius - num10) / num9)))))).Add(Vector3d.YAxis.MultiplyBy((0.1 * thei))) : pt.Add(Vector3d.XAxis.MultiplyBy((0.5 * (double.Parse(hclFromXrecord[num12][2]) + double.Parse(hclFromXrecord[num12][1])) - num5))).Add(Vector3d.YAxis.MultiplyBy((num18 * (num2 - ((2.0 * thei) * ((radius - num10) / num9)))))).Add(Vector3d.YAxis.MultiplyBy((-0.1 * thei)));
                        text5.AlignmentPoint = point3;
                        text5.TextString = string.Format("R={0:F2}", radius);
                        text5.Height = thei;
                        record.AppendEntity(text5);
                        transaction.AddNewlyCreatedDBObject(text5, true);
                        // The L label sits at the baseline midpoint on the side away from the bar.
                        text5 = new DBText();
                        text5.Position = pt.Add(Vector3d.XAxis.MultiplyBy((0.5 * (double.Parse(hclFromXrecord[num12][2]) + double.Parse(hclFromXrecord[num12][1])) - num5)));
                        text5.Justify = !flag3 ? AttachmentPoint.TopCenter : AttachmentPoint.BaseCenter;
                        Point3d point9 = flag3 ? text5.Position.Add(Vector3d.YAxis.MultiplyBy((0.1 * thei))) : text5.Position.Add(Vector3d.YAxis.MultiplyBy((-0.1 * thei)));
                        text5.AlignmentPoint = point9;
                        text5.TextString = string.Format("L={0:F2}", double.Parse(hclFromXrecord[num12][2]) - double.Parse(hclFromXrecord[num12][1]));
                        text5.Height = thei;
                        record.AppendEntity(text5);
                        transaction.AddNewlyCreatedDBObject(text5, true);
                        // The angle label uses the opposite justification and nudge to the L
                        // label, so it sits on the bar's side of the baseline.
                        text5 = new DBText();
                        text5.Position = pt.Add(Vector3d.XAxis.MultiplyBy((0.5 * (double.Parse(hclFromXrecord[num12][2]) + double.Parse(hclFromXrecord[num12][1])) - num5)));
                        text5.Justify = flag3 ? AttachmentPoint.TopCenter : AttachmentPoint.BaseCenter;
                        Point3d point10 = !flag3 ? text5.Position.Add(Vector3d.YAxis.MultiplyBy((0.1 * thei))) : text5.Position.Add(Vector3d.YAxis.MultiplyBy((-0.1 * thei)));
                        text5.AlignmentPoint = point10;
                        // Arc length divided by radius gives the central angle in radians, and
                        // 57.2957... (180/π) turns it into degrees before DegToDMS splits it into
                        // the three values printed as degrees, minutes and seconds. Example:
                        // length 100 and radius 300 give 0.3333 rad, about 19.10 degrees.
                        double[] numArray = BellaVan.CsUtil.DegToDMS((57.295779513082323 * (double.Parse(hclFromXrecord[num12][2]) - double.Parse(hclFromXrecord[num12][1]))) / radius);
                        text5.TextString = string.Format("ɣ={0:F0}°{1:F0}'{2:F0}\"", numArray[0], numArray[1], numArray[2]);
                        text5.Height = thei;
                        record.AppendEntity(text5);
                        transaction.AddNewlyCreatedDBObject(text5, true);
                        // The end-station label and tick match those of the other element types.
                        text5 = new DBText();
                        text5.Position = pt.Add(Vector3d.XAxis.MultiplyBy((double.Parse(hclFromXrecord[num12][2]) - num5)));
                        text5.Justify = AttachmentPoint.MiddleLeft;
                        text5.AlignmentPoint = text5.Position.Add(Vector3d.YAxis.MultiplyBy(((-0.75 - (1.5 * thei)) * thei)));
                        text5.TextString = BellaVan.CsUtil.realtostat(double.Parse(hclFromXrecord[num12][2]), 2);
                        text5.Rotation = 4.7123889803846897;
                        text5.Height = thei;
                        record.AppendEntity(text5);
                        transaction.AddNewlyCreatedDBObject(text5, true);
                        Line line9 = new Line(text5.Position.Add(Vector3d.YAxis.MultiplyBy((0.75 * thei))), text5.Position.Add(Vector3d.YAxis.MultiplyBy((-0.75 * thei))));
                        list6.Add(line9);
                    }
                    num12++;
                }
                // The baseline is appended on its own with its white colour and removed from
                // list5, so the rest of list5 holds only diagram segments in row order.
                Line line = (Line)list5[0];
                record.AppendEntity(line);
                transaction.AddNewlyCreatedDBObject(line, true);
                list5.RemoveAt(0);
                // The diagram is one polyline whose vertices come from the collected segments; the
                // segment lines themselves are not appended.
                Polyline entity2 = new Polyline
                {
                    ColorIndex = 240
                };
                int numberOfVertices = 0;
                // This reads list5[0], so at least one drawn element must follow the baseline.
                entity2.AddVertexAt(numberOfVertices, ((Line)list5[0]).StartPoint.Convert2d(new Plane(0.0, 0.0, 1.0, 0.0)), 0.0, 0.0, 0.0);
                Point3d previousPoint = ((Line)list5[0]).StartPoint;
                int num19 = 1;
                foreach (Entity entity3 in list5)
                {
                    // When a segment does not start within 0.001 of the previous end, its start
                    // becomes an extra vertex, giving a vertical step. Example: a line ending on
                    // the baseline at station 100, followed by a bar at height -8, adds (100, -8)
                    // after (100, 0). For the first segment previousPoint is its own start, so
                    // that vertex is not doubled.
                    if (previousPoint.DistanceTo(((Line)entity3).StartPoint) > 0.001)
                    {
                        entity2.AddVertexAt(num19, ((Line)entity3).StartPoint.Convert2d(new Plane(0.0, 0.0, 1.0, 0.0)), 0.0, 0.0, 0.0);
                        num19++;
                    }
                    // Each segment adds its end vertex, and num19 keeps the insert index at the
                    // end of the polyline.
                    entity2.AddVertexAt(num19, ((Line)entity3).EndPoint.Convert2d(new Plane(0.0, 0.0, 1.0, 0.0)), 0.0, 0.0, 0.0);
                    num19++;
                    previousPoint = ((Line)entity3).EndPoint;
                }
                record.AppendEntity(entity2);
                transaction.AddNewlyCreatedDBObject(entity2, true);
                // Grid ticks and element-end ticks are appended last, after the diagram polyline.
                foreach (Entity entity in list6)
                {
                    record.AppendEntity(entity);
                    transaction.AddNewlyCreatedDBObject(entity, true);
                }
                transaction.Commit();
            }
        }
    }
}
