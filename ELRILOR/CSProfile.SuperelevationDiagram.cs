/*
 * Draws a superelevation diagram into a profile view's label band and adds every new entity to
 * that view's label group. LabelProfileSuperelevation takes the band position, station range, text
 * settings and alignment handle from GetProfileLabelingParams. It then lets the user pick a stored
 * superelevation pattern and splits its rows into cut and fill lists. One transaction draws a
 * mid-band axis line, a red polyline of cut rates and a green polyline of negated fill rates, each
 * with rate and station texts, plus gradient and zero-crossing labels between vertices. A second
 * transaction appends all collected object ids to the group whose name came from the parameters.
 */
using BellaVan;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ELRILOR
{
    public partial class CSProfile
    {
        /// <summary>
        /// Returns the group from GetProfileLabelingParams, or null when the pattern dialog or a
        /// width prompt is cancelled; precision sets the decimals of every percent text and station
        /// text.
        /// </summary>
        public static Group LabelProfileSuperelevation(ObjectId OId, int precision)
        {
            // Direction vectors that FindPtByStationOffset fills by reference at each station;
            // they are then handed to FindWidthForEdges for the left and right sides.
            Vector3d leftVec = new Vector3d(), rightVec = new Vector3d();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Group grp;
            double startSta, endSta, baseElevation, cutGrade, fillGrade, textSize, bandHeight;
            string alignmentHandle, surfaceStyle;

            Point3d pt, insertionPoint;


            // When GetProfileLabelingParams returns true, the group is returned as it came, with
            // nothing prompted or drawn.
            if (GetProfileLabelingParams(OId, doc, out grp, out textSize, out bandHeight, out surfaceStyle, out pt, out startSta, out baseElevation, out cutGrade, out fillGrade, out endSta, out insertionPoint, out alignmentHandle))
                return grp;
            else
            {
                //Get and set Superelevation table's name:
                SelectDesignItem sc = new SelectDesignItem("CECS_SuperelevationPattern", false);
                DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(sc);
                // Cancelling the pattern picker ends the method with null before anything is
                // written to the drawing.
                if (dr != DialogResult.OK)
                    return null;

                Plane plane = new Plane(0.0, 0.0, 1.0, 0.0);

                AddRegAppTableRecord("ELRILOR_ProfileViewLabel");
                // Each value in the chosen pattern's xrecord is read as a Point3d: X is the
                // station, Y the rate in percent, and the sign of Z sends the row to cut
                // (negative) or fill (positive); a row with Z equal to zero lands in neither list.
                TypedValue[] tableData = BellaVan.NOD.getXRecord("CECS_SuperelevationPattern", sc.strResult).AsArray();

                List<double[]> superDataCut = new List<double[]>();
                List<double[]> superDataFill = new List<double[]>();

                double leftPavement = 0.0, rightPavement = 0.0;
                string leftEdgeControlLine = null, leftEdgeLineGroup = null, rightEdgeControlLine = null, rightEdgeLineGroup = null;

                // When no edge-line groups are found for the alignment, fixed widths are prompted
                // instead, with the right prompt defaulting to the left answer; a width entered as
                // 0 still falls back to the edge lookup in the loops below.
                if (!RalveTro.PlanCommand.GetEdgelineGroups(alignmentHandle, out leftEdgeControlLine, out leftEdgeLineGroup, out rightEdgeControlLine, out rightEdgeLineGroup))
                {
                    PromptDoubleOptions pdo1 = new PromptDoubleOptions("\nLeft from CL pave width");
                    PromptDoubleResult pr = doc.Editor.GetDouble(pdo1);
                    if (pr.Status != PromptStatus.OK) return null;
                    leftPavement = pr.Value;

                    pdo1 = new PromptDoubleOptions("\nRight from CL pave width");
                    pdo1.DefaultValue = leftPavement;
                    pdo1.UseDefaultValue = true;
                    pr = doc.Editor.GetDouble(pdo1);
                    if (pr.Status != PromptStatus.OK) return null;
                    rightPavement = pr.Value;
                }

                double edgeWidth = 0.0;

                /////////////
                foreach (TypedValue tableRow in tableData)
                {
                    // Rows keep their xrecord order and become {station, rate, 0, 0}; only the
                    // first two slots are read later.
                    if (((Point3d)tableRow.Value).Z < 0)
                        superDataCut.Add(new double[] { ((Point3d)tableRow.Value).X, ((Point3d)tableRow.Value).Y, edgeWidth, edgeWidth });
                }
                foreach (TypedValue tableRow in tableData)
                {
                    if (((Point3d)tableRow.Value).Z > 0)
                        superDataFill.Add(new double[] { ((Point3d)tableRow.Value).X, ((Point3d)tableRow.Value).Y, edgeWidth, edgeWidth });
                }

                /////////////
                List<string[]> HCL = RalveTro.PlanCommand.GetHclFromXrecord(alignmentHandle);

                ///////////////
                ObjectIdCollection oIDs = new ObjectIdCollection();

                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                    TextStyleTable tst = (TextStyleTable)tr.GetObject(doc.Database.TextStyleTableId, OpenMode.ForRead);
                    ObjectId textID = tst[surfaceStyle];
                    Point3d pt1;
                    Line horizLine;

                    // pt drops one band height, and the axis runs through mid-band for endSta
                    // minus startSta units, so one station unit is one drawing unit along X.
                    pt = pt + new Vector3d(0.0, -1.0 * bandHeight, 0.0);
                    pt1 = pt + new Vector3d(0.0, 0.5 * bandHeight, 0.0);
                    horizLine = new Line(pt1, pt1 + new Vector3d(endSta - startSta, 0.0, 0.0));

                    space.AppendEntity(horizLine);
                    tr.AddNewlyCreatedDBObject(horizLine, true);
                    oIDs.Add(horizLine.ObjectId);

                    // The signed cut rate of largest magnitude sets the vertical scale, and fill
                    // rows play no part in it; an empty cut list throws here.
                    double maxElevRate = superDataCut.OrderByDescending(x => Math.Abs(x[1])).Select(x => x[1]).ToList()[0];

                    Polyline cutElevations = new Polyline();
                    Polyline fillElevations = new Polyline();

                    int count = 0;
                    // Drawing units per percent of rate. Example: bandHeight 20 and a largest rate
                    // of -6 give 10 / 7 ≈ 1.43, so a 6% vertex plots about 8.57 from the axis,
                    // inside the half band.
                    double heightElev = 0.5 * bandHeight / (Math.Abs(maxElevRate) + 1.0);

                    Point3d pt2 = new Point3d();

                    // Seeding the previous values from the first cut row makes em2 equal em1 on
                    // the first pass, so no gradient label is drawn before the second vertex.
                    double sm1 = superDataCut[0][0];
                    double em1 = superDataCut[0][1];
                    double ew1 = 0.0;

                    double ew2 = 0.0;

                    foreach (double[] supData in superDataCut)
                    {
                        double sm2 = supData[0];
                        double em2 = supData[1];
                        // Stations are clamped just inside the view's range so vertices and texts
                        // stay on the band; every row beyond the same end lands on the same
                        // clamped station.
                        if (sm2 <= startSta)
                            sm2 = startSta + 1e-4;
                        if (sm2 >= endSta)
                            sm2 = endSta - 1e-4;

                        // find computed width at this location:
                        Point3d? pointOnAlignment = BellaVan.BellaVan.FindPtByStationOffset(HCL, sm2, 0, ref leftVec);

                        // locate disturbance edges:
                        ew2 = leftPavement != 0.0 ? leftPavement : RalveTro.CSAlignment.FindWidthForEdges(pointOnAlignment.Value, leftVec, -1, RalveTro.PlanCommand.GetGroupForName(leftEdgeControlLine), RalveTro.PlanCommand.GetGroupForName(leftEdgeLineGroup));

                        // ew2 above is the entered left width when it is non-zero, otherwise the
                        // distance FindWidthForEdges returns on side -1, the only case where
                        // pointOnAlignment.Value is read. pt1 is the axis point at this station.
                        pt1 = pt + new Vector3d(sm2 - startSta, 0.0, 0.0) + 0.5 * bandHeight * Vector3d.YAxis;

                        // Vertex height is the rate times heightElev from the axis, and vertices
                        // are indexed in row order, so the polyline follows the pattern's order,
                        // not sorted stations.
                        cutElevations.AddVertexAt(count, new Point2d(pt1.X, pt1.Y + heightElev * em2), 0.0, 0.0, 0.0);

                        //Create cut texts
                        DBText dbt = new DBText();
                        dbt.TextStyleId = textID;
                        dbt.Height = textSize;
                        // With magnitudes above 4.5 the rate text sits between the vertex and the
                        // axis; smaller rates flip it to the far side. A zero rate starts as
                        // BottomCenter, flips to TopCenter and, with no offset, hangs just below
                        // the axis.
                        dbt.Justify = Math.Sign(em2) > 0 ? AttachmentPoint.TopCenter : AttachmentPoint.BottomCenter;
                        if (Math.Abs(em2) <= 4.5)
                        {
                            if (dbt.Justify == AttachmentPoint.BottomCenter)
                                dbt.Justify = AttachmentPoint.TopCenter;
                            else
                                dbt.Justify = AttachmentPoint.BottomCenter;
                        }

                        // The 0.1 text-height nudge follows the rate's sign, so it vanishes for a
                        // flat rate.
                        dbt.Position = new Point3d(pt1.X, pt1.Y + heightElev * em2, 0.0) + -0.1 * Math.Sign(em2) * textSize * Vector3d.YAxis;
                        dbt.Rotation = 0.0;
                        dbt.AlignmentPoint = dbt.Position;
                        // Example: precision 2 and a rate of -2 give "-2.00%".
                        dbt.TextString = string.Format("{0:F" + precision.ToString() + "}%", Convert.ToDouble(em2));

                        space.AppendEntity(dbt);
                        tr.AddNewlyCreatedDBObject(dbt, true);

                        // The color is set after the entity is added; red marks cut values.
                        dbt.ColorIndex = 1;
                        oIDs.Add(dbt.ObjectId);

                        dbt = new DBText();
                        dbt.TextStyleId = textID;
                        dbt.Height = textSize;
                        // The station text stands vertically, centered on the axis point.
                        dbt.Justify = AttachmentPoint.MiddleCenter;
                        dbt.Position = pt1;
                        dbt.Rotation = 0.5 * Math.PI;
                        dbt.AlignmentPoint = dbt.Position;
                        string tempSta = CsUtil.realtostat(sm2, precision);
                        // Keeps only the last precision+5 characters of realtostat's station
                        // string; a shorter string makes Substring throw.
                        dbt.TextString = tempSta.Substring(tempSta.Length - precision - 5);

                        space.AppendEntity(dbt);
                        tr.AddNewlyCreatedDBObject(dbt, true);

                        dbt.ColorIndex = 7;
                        double widthM = 1.0;
                        // Turned a quarter turn, the text's Y extent is its length, and the width
                        // factor squeezes it to fit 0.48 of the band height without going above 1.
                        // Example: bandHeight 20 and an extent of 12 give 9.6 / 12 = 0.8.
                        dbt.WidthFactor = Math.Min(widthM, 0.48 * bandHeight / (dbt.GeometricExtents.MaxPoint.Y - dbt.GeometricExtents.MinPoint.Y));
                        oIDs.Add(dbt.ObjectId);

                        // When the rate changes, a label is placed at the midpoint of the segment
                        // from the previous vertex to this one and turned to that segment's angle
                        // in the XY plane.
                        if (em2 != em1)
                        {
                            pt2 = pt + new Vector3d(sm1 - startSta, 0.0, 0.0) + (0.5 * bandHeight + heightElev * em1) * Vector3d.YAxis;
                            pt1 = new Point3d(pt1.X, pt1.Y + heightElev * em2, 0.0);
                            dbt = new DBText();
                            dbt.TextStyleId = textID;
                            dbt.Height = textSize;
                            dbt.Justify = Math.Sign(em2) > 0 ? AttachmentPoint.TopCenter : AttachmentPoint.BottomCenter;
                            dbt.Position = CsUtil.mid(pt1, pt2) + -0.1 * Math.Sign(em2) * textSize * Vector3d.YAxis;
                            dbt.Rotation = pt2.GetVectorTo(pt1).AngleOnPlane(plane);
                            dbt.AlignmentPoint = dbt.Position;
                            // Rate change times mean edge width over the station distance.
                            // Example: 2% to -2% over 40 units with both widths 3.5 gives |-4 ×
                            // 3.5 / 40| = 0.35%.
                            dbt.TextString = string.Format("{0:F" + precision.ToString() + "}%", Math.Abs((em2 - em1) * (ew2 + ew1) * 0.5 / (sm2 - sm1)));
                            space.AppendEntity(dbt);
                            tr.AddNewlyCreatedDBObject(dbt, true);
                            dbt.ColorIndex = 7;
                            oIDs.Add(dbt.ObjectId);
                            // A negative product means the rate passes through zero between the
                            // two rows, so that station gets its own label.
                            if (em2 * em1 < 0.0)
                            {
                                // Linear interpolation of the zero point. Example: sm1 100 at 2%
                                // and sm2 140 at -2% give 100 + 0.5 × 40 = 120.
                                double betweenSta = sm1 + Math.Abs(em1 / (Math.Abs(em2) + Math.Abs(em1))) * (sm2 - sm1);
                                pt1 = pt + new Vector3d(betweenSta - startSta, 0.0, 0.0) + 0.5 * bandHeight * Vector3d.YAxis;
                                dbt = new DBText();
                                dbt.TextStyleId = textID;
                                dbt.Height = textSize;
                                // MiddleRight with a quarter-turn rotation ends the text at the
                                // axis, so this station reads downward from it instead of being
                                // centered like the vertex stations.
                                dbt.Justify = AttachmentPoint.MiddleRight;
                                dbt.Position = pt1;
                                dbt.Rotation = 0.5 * Math.PI;

                                dbt.AlignmentPoint = dbt.Position;
                                tempSta = CsUtil.realtostat(betweenSta, precision);
                                dbt.TextString = tempSta.Substring(tempSta.Length - precision - 5);

                                space.AppendEntity(dbt);
                                tr.AddNewlyCreatedDBObject(dbt, true);

                                dbt.ColorIndex = 7;
                                widthM = 1.0;
                                dbt.WidthFactor = Math.Min(widthM, 0.48 * bandHeight / (dbt.GeometricExtents.MaxPoint.Y - dbt.GeometricExtents.MinPoint.Y));
                                oIDs.Add(dbt.ObjectId);
                            }
                        }

                        // The current station, rate and width become the previous ones for the
                        // next segment.
                        sm1 = sm2;
                        em1 = em2;
                        ew1 = ew2;
                        count++;
                    }

                    //fillData
                    count = 0;
                    // The fill loop repeats the cut steps for the right side, with rightVec, side
                    // 1 and green rate texts; an empty fill list throws here.
                    sm1 = superDataFill[0][0];
                    // Fill rates are negated as read, so a stored 3 plots below the axis and is
                    // labelled "-3" with the chosen decimals.
                    em1 = -1.0 * superDataFill[0][1];
                    ew1 = 0.0;

                    foreach (double[] supData in superDataFill)
                    {
                        double sm2 = supData[0];
                        double em2 = -1.0 * supData[1];
                        if (sm2 <= startSta)
                            sm2 = startSta + 1e-4;
                        if (sm2 >= endSta)
                            sm2 = endSta - 1e-4;

                        // find computed width at this location:
                        Point3d? pointOnAlignment = BellaVan.BellaVan.FindPtByStationOffset(HCL, sm2, 0, ref rightVec);

                        // locate disturbance edges:
                        ew2 = rightPavement != 0.0 ? rightPavement : RalveTro.CSAlignment.FindWidthForEdges(pointOnAlignment.Value, rightVec, 1, RalveTro.PlanCommand.GetGroupForName(rightEdgeLineGroup), RalveTro.PlanCommand.GetGroupForName(rightEdgeControlLine));

                        // ew2 above is the entered right width when it is non-zero, otherwise the
                        // distance FindWidthForEdges returns on side 1.
                        pt1 = pt + new Vector3d(sm2 - startSta, 0.0, 0.0) + 0.5 * bandHeight * Vector3d.YAxis;

                        fillElevations.AddVertexAt(count, new Point2d(pt1.X, pt1.Y + heightElev * em2), 0.0, 0.0, 0.0);

                        //Create fill texts

                        DBText dbt = new DBText();
                        dbt.TextStyleId = textID;
                        dbt.Height = textSize;
                        dbt.Justify = Math.Sign(em2) > 0 ? AttachmentPoint.TopCenter : AttachmentPoint.BottomCenter;
                        if (Math.Abs(em2) <= 4.5)
                        {
                            if (dbt.Justify == AttachmentPoint.BottomCenter)
                                dbt.Justify = AttachmentPoint.TopCenter;
                            else
                                dbt.Justify = AttachmentPoint.BottomCenter;
                        }

                        dbt.Position = new Point3d(pt1.X, pt1.Y + heightElev * em2, 0.0) + -0.1 * Math.Sign(em2) * textSize * Vector3d.YAxis;
                        dbt.Rotation = 0.0;
                        dbt.AlignmentPoint = dbt.Position;
                        dbt.TextString = string.Format("{0:F" + precision.ToString() + "}%", Convert.ToDouble(em2));

                        space.AppendEntity(dbt);
                        tr.AddNewlyCreatedDBObject(dbt, true);

                        // Green marks fill values, matching the fill polyline.
                        dbt.ColorIndex = 3;
                        oIDs.Add(dbt.ObjectId);

                        dbt = new DBText();
                        dbt.TextStyleId = textID;
                        dbt.Height = textSize;
                        dbt.Justify = AttachmentPoint.MiddleCenter;
                        dbt.Position = pt1;
                        dbt.Rotation = 0.5 * Math.PI;
                        dbt.AlignmentPoint = dbt.Position;
                        string tempSta = CsUtil.realtostat(sm2, precision);
                        dbt.TextString = tempSta.Substring(tempSta.Length - precision - 5);

                        space.AppendEntity(dbt);
                        tr.AddNewlyCreatedDBObject(dbt, true);
                        dbt.ColorIndex = 7;
                        double widthM = 1.0;
                        dbt.WidthFactor = Math.Min(widthM, 0.48 * bandHeight / (dbt.GeometricExtents.MaxPoint.Y - dbt.GeometricExtents.MinPoint.Y));
                        oIDs.Add(dbt.ObjectId);

                        // Same gradient and zero-crossing labels as the cut loop, computed from
                        // the negated fill rates.
                        if (em2 != em1)
                        {
                            pt2 = pt + new Vector3d(sm1 - startSta, 0.0, 0.0) + (0.5 * bandHeight + heightElev * em1) * Vector3d.YAxis;
                            pt1 = new Point3d(pt1.X, pt1.Y + heightElev * em2, 0.0);
                            dbt = new DBText();
                            dbt.TextStyleId = textID;
                            dbt.Height = textSize;
                            dbt.Justify = Math.Sign(em2) > 0 ? AttachmentPoint.TopCenter : AttachmentPoint.BottomCenter;
                            dbt.Position = CsUtil.mid(pt1, pt2) + -0.1 * Math.Sign(em2) * textSize * Vector3d.YAxis;
                            dbt.Rotation = pt2.GetVectorTo(pt1).AngleOnPlane(plane);

                            dbt.AlignmentPoint = dbt.Position;
                            dbt.TextString = string.Format("{0:F" + precision.ToString() + "}%", Math.Abs((em2 - em1) * (ew2 + ew1) * 0.5 / (sm2 - sm1)));
                            space.AppendEntity(dbt);
                            tr.AddNewlyCreatedDBObject(dbt, true);
                            dbt.ColorIndex = 7;
                            oIDs.Add(dbt.ObjectId);
                            if (em2 * em1 < 0.0)
                            {
                                double betweenSta = sm1 + Math.Abs(em1 / (Math.Abs(em2) + Math.Abs(em1))) * (sm2 - sm1);
                                pt1 = pt + new Vector3d(betweenSta - startSta, 0.0, 0.0) + 0.5 * bandHeight * Vector3d.YAxis;
                                dbt = new DBText();
                                dbt.TextStyleId = textID;
                                dbt.Height = textSize;
                                dbt.Justify = AttachmentPoint.MiddleRight;
                                dbt.Position = pt1;
                                dbt.Rotation = 0.5 * Math.PI;
                                dbt.AlignmentPoint = dbt.Position;
                                tempSta = CsUtil.realtostat(betweenSta, precision);
                                dbt.TextString = tempSta.Substring(tempSta.Length - precision - 5);

                                space.AppendEntity(dbt);
                                tr.AddNewlyCreatedDBObject(dbt, true);

                                dbt.ColorIndex = 7;
                                widthM = 1.0;
                                dbt.WidthFactor = Math.Min(widthM, 0.48 * bandHeight / (dbt.GeometricExtents.MaxPoint.Y - dbt.GeometricExtents.MinPoint.Y));
                                oIDs.Add(dbt.ObjectId);
                            }
                        }
                        sm1 = sm2;
                        em1 = em2;
                        ew1 = ew2;
                        count++;
                    }

                    // The polylines are added only after both loops, so each holds every vertex
                    // gathered; cut is red and fill green.
                    cutElevations.ColorIndex = 1;
                    space.AppendEntity(cutElevations);
                    tr.AddNewlyCreatedDBObject(cutElevations, true);
                    oIDs.Add(cutElevations.ObjectId);

                    fillElevations.ColorIndex = 3;
                    space.AppendEntity(fillElevations);
                    tr.AddNewlyCreatedDBObject(fillElevations, true);
                    oIDs.Add(fillElevations.ObjectId);

                    // Committing here leaves every new entity in the database before the group is
                    // opened in a separate transaction.
                    tr.Commit();
                }

                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                    // The label group is found by name in the group dictionary and opened for
                    // write, then gets all ids gathered above in drawing order, starting with the
                    // axis line.
                    DBDictionary groups = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                    Group labelGroup = (Group)tr.GetObject(groups.GetAt(grp.Name), OpenMode.ForWrite);
                    labelGroup.Append(oIDs);
                    tr.Commit();
                }
                // The returned group is the same one from GetProfileLabelingParams, now holding
                // the diagram entities.
                return grp;
            }
        }
    }
}
