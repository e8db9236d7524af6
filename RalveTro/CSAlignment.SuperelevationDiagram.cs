/*
 * Draws a superelevation diagram for the named alignment into the current drawing space, plotting
 * each cross slope at 2 × thei drawing units per percent against station. The station range comes
 * from the alignment's stored HCL rows. A base line carries that range and the edge group handles,
 * and above and below it go a ±9% grid, a red upper polyline and a green lower polyline, and a
 * label and wedge marker at every supList row. Every entity gets XData under one registered
 * application name, and polylines, labels and markers link back by handle to the base line, their
 * polyline or their label. An entity's handle is assigned on AppendEntity, so each entity is
 * appended before its handle is stored elsewhere, and all of it happens in one transaction
 * committed at the end.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace RalveTro
{
    public partial class CSAlignment
    {
        #region metode

        public static void DrawSuperelevationPattern(string osovina, List<double[]> supList, Point3d pt, double thei,
           Dictionary<string, Group> ivice)
        {
            var document = AcApp.DocumentManager.MdiActiveDocument;
            // Rows of three or more values carry their own right-side slope in vm[2]. Shorter
            // rows make the right side the negated left slope.
            var middleElevation = supList[0].Length > 2;

            // Each HCL row is a string array: a hexadecimal entity handle, two numeric fields and
            // a flag where "F" sets the centripetal value.
            var hclData = PlanCommand.GetHclFromXrecord(osovina).ToList();
            var foreignIds = new ObjectIdCollection();
            var centripetalJib = new List<bool>();
            var supData = new List<double>();
            foreach (var hclArray in hclData)
            {
                var hcl = hclArray[0];
                var origstart = double.Parse(hclArray[1]);
                var supStart = double.Parse(hclArray[2]);
                var centripetal = hclArray[3] == "F";

                // The handle is stored as hex text, so it is parsed in base 16 before being
                // resolved to an ObjectId in the active database.
                var intHandle = Convert.ToInt64(hcl, 16);
                var hclHand = new Handle(intHandle);

                var fId = document.Database.GetObjectId(false, hclHand, 0);

                foreignIds.Add(fId);
                centripetalJib.Add(centripetal);
            }

            // The diagram runs from the second field of the first HCL row to the third field of
            // the last, so hclData must not be empty. The start is also kept in the static
            // Superelevation.startSta.
            var start = double.Parse(hclData[0][1]);
            RalveTro.Superelevation.startSta = start;
            var end = double.Parse(hclData.Last()[2]);
            // Moves the origin 50 × thei below the picked point, e.g. 50 units down for thei = 1;
            // the shifted pt is the base line's left end and the 0% level for everything drawn
            // below.
            pt = pt.Add(Vector3d.YAxis.MultiplyBy(-50 * thei));

            using (var tran = document.Database.TransactionManager.StartTransaction())
            {
                var bTable = (BlockTableRecord) tran.GetObject(document.Database.CurrentSpaceId, OpenMode.ForWrite);

                // The application name is registered before any XData that uses it is assigned.
                const string appName = "ELRILOR_SuperelevationDiagram";
                PlanCommand.AddRegAppTableRecord(appName);

                // The base line stores the alignment name, the station range, the units per
                // percent (2 × thei) and four edge group handles. "LEFTOUTER" and "RIGHTOUTER"
                // must be in ivice; with two or fewer groups the inner slots hold Handle 0.
                var resbuf = new[]
                {
                    new TypedValue(1001, appName),
                    new TypedValue(1000, osovina), //naziv dijagrama prati
                    new TypedValue(1040, start), //staBegin dijagrama
                    new TypedValue(1040, end), //staEnd dijagrama
                    new TypedValue(1040, 2 * thei), //hei
                    new TypedValue(1005, ivice["LEFTOUTER"].Handle), //hn3 handle
                    new TypedValue(1005, ivice.Count > 2 ? ivice["LEFTINNER"].Handle : new Handle(0)), //hn2 handle
                    new TypedValue(1005, ivice.Count > 2 ? ivice["RIGHTINNER"].Handle : new Handle(0)), //hn1 handle
                    new TypedValue(1005, ivice["RIGHTOUTER"].Handle) //hn0 handle
                };
                // Horizontal scale is one drawing unit per station unit, e.g. start 100 and end
                // 350 give a 250 unit line.
                var baseLine = new Line(pt, pt.Add(Vector3d.XAxis.MultiplyBy(end - start)));
                baseLine.ColorIndex = 7;

                baseLine.XData = new ResultBuffer(resbuf);
                bTable.AppendEntity(baseLine);
                tran.AddNewlyCreatedDBObject(baseLine, true);
                // Read after AppendEntity, when the handle exists; the slope polylines store it to
                // point back to this base line.
                var parent = baseLine.Handle;

                var maximalSupElev = supList.OrderByDescending(x => x[1]).ToList()[0][1];
                // Nine grid levels each side at 2 × thei per percent, so with thei = 0.5 the 9%
                // lines sit 9 units from the base line.
                for (var i = 1; i <= 9; i++)
                {
                    var lineUp = pt.Add(Vector3d.YAxis.MultiplyBy(i * 2 * thei));
                    var lineDown = pt.Add(Vector3d.YAxis.MultiplyBy(i * -2 * thei));
                    var lineEnd = lineUp.Add(Vector3d.XAxis.MultiplyBy(end - start));

                    baseLine = new Line(lineUp, lineEnd);
                    baseLine.ColorIndex = 8;
                    bTable.AppendEntity(baseLine);
                    tran.AddNewlyCreatedDBObject(baseLine, true);

                    var lineNote3 = new DBText();
                    lineNote3.ColorIndex = 8;
                    lineNote3.Justify = AttachmentPoint.MiddleRight;
                    lineNote3.Position = lineUp;
                    lineNote3.AlignmentPoint = lineUp;
                    // Labels end at the grid line's left end, and the lower lines are also
                    // labelled with positive percentages.
                    lineNote3.TextString = $"{i:F2}%";
                    lineNote3.Height = thei;
                    lineNote3.Rotation = 0;
                    bTable.AppendEntity(lineNote3);
                    tran.AddNewlyCreatedDBObject(lineNote3, true);

                    baseLine = new Line(lineDown, lineDown.Add(Vector3d.XAxis.MultiplyBy(end - start)));
                    baseLine.ColorIndex = 8;
                    bTable.AppendEntity(baseLine);
                    tran.AddNewlyCreatedDBObject(baseLine, true);

                    lineNote3 = new DBText();
                    lineNote3.ColorIndex = 8;
                    lineNote3.Justify = AttachmentPoint.MiddleRight;
                    lineNote3.Position = lineDown;
                    lineNote3.AlignmentPoint = lineDown;
                    lineNote3.TextString = $"{i:F2}%";
                    lineNote3.Height = thei;
                    lineNote3.Rotation = 0;
                    bTable.AppendEntity(lineNote3);
                    tran.AddNewlyCreatedDBObject(lineNote3, true);
                }


                // Both slope polylines are built in memory and appended only after their XData is
                // chosen below.
                var polyUp = new Polyline();
                var polyDw = new Polyline();
                var polyCount = 0;

                var notesText = new List<DBText>();

                foreach (var vm in supList)
                {
                    var sta = vm[0];
                    var supE = vm[1];
                    // Vertex x is station minus start and y is 2 × thei × slope; e.g. start 100,
                    // thei 1 and row [150, 2.5] put it 50 right and 5 up from pt. polyCount equals
                    // the row index, so vertices keep supList order.
                    polyUp.AddVertexAt(polyCount,
                        pt.Add(Vector3d.XAxis.MultiplyBy(vm[0] - start)).Add(Vector3d.YAxis.MultiplyBy(2 * thei * vm[1]))
                            .Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);

                    var noteUp = new DBText();
                    noteUp.ColorIndex = 1;
                    noteUp.Justify = AttachmentPoint.BottomCenter;
                    noteUp.Position = pt.Add(Vector3d.XAxis.MultiplyBy(vm[0] - start))
                        .Add(Vector3d.YAxis.MultiplyBy(2 * thei * vm[1]));
                    noteUp.AlignmentPoint = pt.Add(Vector3d.XAxis.MultiplyBy(vm[0] - start))
                        .Add(Vector3d.YAxis.MultiplyBy(2 * thei * vm[1]));

                    noteUp.TextString = $"{vm[1]:F2}%";
                    noteUp.Height = thei;
                    noteUp.Rotation = 0;
                    // Labels are collected, not yet appended, because their XData needs the
                    // polylines' handles.
                    notesText.Add(noteUp);

                    // Without a separate right slope the lower line mirrors the upper one: the
                    // same row gives a vertex 5 down labelled -2.50%.
                    if (!middleElevation)
                    {
                        polyDw.AddVertexAt(polyCount,
                            pt.Add(Vector3d.XAxis.MultiplyBy(vm[0] - start)).Add(Vector3d.YAxis.MultiplyBy(-2 * thei * vm[1]))
                                .Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);

                        var noteDw = new DBText();
                        noteDw.ColorIndex = 3;
                        noteDw.Justify = AttachmentPoint.BottomCenter;
                        noteDw.Position = pt.Add(Vector3d.XAxis.MultiplyBy(vm[0] - start))
                            .Add(Vector3d.YAxis.MultiplyBy(-2 * thei * vm[1]));
                        noteDw.AlignmentPoint = pt.Add(Vector3d.XAxis.MultiplyBy(vm[0] - start))
                            .Add(Vector3d.YAxis.MultiplyBy(-2 * thei * vm[1]));

                        noteDw.TextString = $"{-1 * vm[1]:F2}%";
                        noteDw.Height = thei;
                        noteDw.Rotation = 0;
                        notesText.Add(noteDw);
                    }
                    else
                    {
                        // vm[2] is plotted negated, so a positive right slope lies below the base
                        // line and a negative one above it.
                        polyDw.AddVertexAt(polyCount,
                            pt.Add(Vector3d.XAxis.MultiplyBy(vm[0] - start)).Add(Vector3d.YAxis.MultiplyBy(-2 * thei * vm[2]))
                                .Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);

                        var noteLower = new DBText();
                        noteLower.ColorIndex = 3;
                        noteLower.Justify = AttachmentPoint.BottomCenter;
                        noteLower.Position = pt.Add(Vector3d.XAxis.MultiplyBy(vm[0] - start))
                            .Add(Vector3d.YAxis.MultiplyBy(-2 * thei * vm[2]));
                        noteLower.AlignmentPoint = pt.Add(Vector3d.XAxis.MultiplyBy(vm[0] - start))
                            .Add(Vector3d.YAxis.MultiplyBy(-2 * thei * vm[2]));

                        noteLower.TextString = $"{-1 * vm[2]:F2}%";
                        noteLower.Height = thei;
                        noteLower.Rotation = 0;
                        notesText.Add(noteLower);
                    }


                    polyCount++;
                }

                polyUp.ColorIndex = 1;
                polyDw.ColorIndex = 3;

                // Each slope polyline gets a flat companion with the same station vertices placed
                // on the base line, tagged as an inner pavement edge.
                if (middleElevation)
                {
                    var polyUpNew = new Polyline();
                    var polyDwNew = new Polyline();

                    for (var i = 0; i < polyUp.NumberOfVertices; i++)
                    {
                        var loc = new Point2d(polyUp.GetPoint2dAt(i).X, pt.Y);
                        polyUpNew.AddVertexAt(i, loc, 0, 0, 0);
                    }

                    polyUpNew.ColorIndex = 11;
                    resbuf = new[]
                    {
                        new TypedValue(1001, appName),
                        new TypedValue(1000, "LeftInnerPaveEdge"),
                        new TypedValue(1000, osovina),
                        new TypedValue(1005, parent)
                    };
                    polyUpNew.XData = new ResultBuffer(resbuf);

                    bTable.AppendEntity(polyUpNew);
                    tran.AddNewlyCreatedDBObject(polyUpNew, true);

                    for (var i = 0; i < polyDw.NumberOfVertices; i++)
                    {
                        var loc = new Point2d(polyDw.GetPoint2dAt(i).X, pt.Y);
                        polyDwNew.AddVertexAt(i, loc, 0, 0, 0);
                    }

                    polyDwNew.ColorIndex = 81;
                    resbuf = new[]
                    {
                        new TypedValue(1001, appName),
                        new TypedValue(1000, "RightInnerPaveEdge"),
                        new TypedValue(1000, osovina),
                        new TypedValue(1005, parent)
                    };
                    polyDwNew.XData = new ResultBuffer(resbuf);

                    bTable.AppendEntity(polyDwNew);
                    tran.AddNewlyCreatedDBObject(polyDwNew, true);

                    // The main polylines also store their companion's handle, which exists because
                    // the companion was appended just above.
                    resbuf = new[]
                    {
                        new TypedValue(1001, appName),
                        new TypedValue(1000, "LeftPaveEdge"),
                        new TypedValue(1000, osovina),
                        new TypedValue(1005, parent),
                        new TypedValue(1005, polyUpNew.Handle)
                    };
                    polyUp.XData = new ResultBuffer(resbuf);
                    resbuf = new[]
                    {
                        new TypedValue(1001, appName),
                        new TypedValue(1000, "RightPaveEdge"),
                        new TypedValue(1000, osovina),
                        new TypedValue(1005, parent),
                        new TypedValue(1005, polyDwNew.Handle)
                    };
                    polyDw.XData = new ResultBuffer(resbuf);
                }
                else
                {
                    // With no companions, the slope polylines link only to the base line.
                    resbuf = new[]
                    {
                        new TypedValue(1001, appName),
                        new TypedValue(1000, "LeftPaveEdge"),
                        new TypedValue(1000, osovina),
                        new TypedValue(1005, parent)
                    };
                    polyUp.XData = new ResultBuffer(resbuf);
                    resbuf = new[]
                    {
                        new TypedValue(1001, appName),
                        new TypedValue(1000, "RightPaveEdge"),
                        new TypedValue(1000, osovina),
                        new TypedValue(1005, parent)
                    };
                    polyDw.XData = new ResultBuffer(resbuf);
                }

                bTable.AppendEntity(polyUp);
                tran.AddNewlyCreatedDBObject(polyUp, true);
                bTable.AppendEntity(polyDw);
                tran.AddNewlyCreatedDBObject(polyDw, true);

                // Built after the polylines are appended, so both handles are real.
                var resbufUp =
                    new[]
                    {
                        new TypedValue(1001, appName), new TypedValue(1005, polyUp.Handle)
                    };
                var resbufDw =
                    new[]
                    {
                        new TypedValue(1001, appName), new TypedValue(1005, polyDw.Handle)
                    };

                foreach (var ndText in notesText)
                {
                    // Labels are told apart only by colour: red (1) links to the upper polyline
                    // and every other colour to the lower one, which also sets the marker
                    // direction below.
                    ndText.XData = ndText.ColorIndex == 1 ? new ResultBuffer(resbufUp) : new ResultBuffer(resbufDw);

                    bTable.AppendEntity(ndText);
                    tran.AddNewlyCreatedDBObject(ndText, true);

                    var triangle = new Polyline();
                    // The marker width is read back from the label text, so it keeps the sign
                    // shown: with thei 1, "2.50%" gives a wedge 0.625 wide pointing right and
                    // "-2.50%" one pointing left.
                    var textSize = double.Parse(ndText.TextString.TrimEnd('%'));
                    var noteBase = new Point2d(ndText.Position.X, pt.Y);
                    triangle.AddVertexAt(0, noteBase, 0, 0, 0);
                    // The vertical leg starts on the base line under the label and runs 3.5 × thei
                    // up for red labels or down for the rest.
                    noteBase = ndText.ColorIndex == 1
                        ? noteBase.Add(new Vector2d(0, thei * 3.5))
                        : noteBase.Add(new Vector2d(0, -1 * thei * 3.5));
                    triangle.AddVertexAt(1, noteBase, 0, 0, 0);
                    noteBase = noteBase.Add(new Vector2d(0.25 * textSize * thei, 0));
                    // The segment from this vertex back to the first starts at width 0 and ends at
                    // width 1, so the closing edge is drawn as a tapering wedge.
                    triangle.AddVertexAt(2, noteBase, 0, 1, 1);
                    triangle.ColorIndex = ndText.ColorIndex;
                    triangle.Closed = true;
                    // Links the marker to its label, whose handle exists because the label was
                    // appended at the top of this iteration.
                    triangle.XData =
                        new ResultBuffer(new TypedValue(1001, appName), new TypedValue(1005, ndText.Handle));
                    bTable.AppendEntity(triangle);
                    tran.AddNewlyCreatedDBObject(triangle, true);
                }

                // Only the commit keeps the entities; disposing the transaction without it
                // discards everything drawn here.
                tran.Commit();
            }
        }

        #endregion
    }
}
