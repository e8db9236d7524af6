/*
 * Draws a superelevation diagram for one alignment into the current drawing space. Station limits
 * come from the alignment's stored records, and pavement-edge slopes come from the supplied
 * station/slope rows. Everything is created in one transaction: an axis line, ±1–9% grid lines,
 * left and right edge polylines, slope labels and a small marker under each label. XData under one
 * registered application name links the pieces: edges point to the axis, labels point to their
 * edge, and markers point to their label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace RalveTro
{
    public partial class CSAlignment
    {
        /// <summary>
        /// Each supList row holds a station at [0] and a left slope in percent at [1]. When a row
        /// has more than three values, [2] holds a separate right slope. The parameter thei is the
        /// text height, and it also sets the vertical scale of 2·thei drawing units per 1%.
        /// </summary>
        public static void DrawSuperelevationPattern(string osovina, List<double[]> supList, Point3d pt, double thei, double wL, double wR)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;

            // Only the first row is checked, so every row is assumed to have the same shape. When
            // isTurn is true, the right edge follows item[2]; otherwise it mirrors item[1].
            bool isTurn = supList[0].Length > 3;
            List<string[]> hcl = PlanCommand.GetHclFromXrecord(osovina);
            ObjectIdCollection oic = new ObjectIdCollection();

            List<bool> jcRev = new List<bool>();

            // add handles to collection
            foreach (string[] item in hcl)
            {
                string h = item[0];
                double rAxis = double.Parse(item[1]);
                double dist = double.Parse(item[2]);
                bool isRev = item[3] == "F";

                // The stored handle is a hexadecimal string that is turned into a database
                // ObjectId. With createIfNotFound set to false, no new id is made for a handle
                // that is not in the drawing.
                long decValue = Convert.ToInt64(h, 16);
                Autodesk.AutoCAD.DatabaseServices.Handle handleH = new Autodesk.AutoCAD.DatabaseServices.Handle(decValue);
                ObjectId i = doc.Database.GetObjectId(false, handleH, 0);
                oic.Add(i);
                jcRev.Add(isRev);
            }

            // The diagram covers the value in column 1 of the first record through the value in
            // column 2 of the last record. The start station is also written into the shared
            // static Superelevation.startSta.
            double fromSta = double.Parse(hcl[0][1]);
            RalveTro.Superelevation.startSta = fromSta;
            double toSta = double.Parse(hcl.Last()[2]);

            // The diagram sits below the picked point by 50 text heights; with thei = 2 that is
            // 100 units down.
            pt = pt.Add(Vector3d.YAxis.MultiplyBy(-50 * thei));

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                string appName = "ELRILOR_SuperelevationDiagram";
                PlanCommand.AddRegAppTableRecord(appName);

                // The axis XData records the alignment name, the station range, the vertical scale
                // per percent and both widths, so the diagram can be read back from this line
                // alone.
                TypedValue[] tp = {
                    new TypedValue(1001,appName),
                    new TypedValue(1000,osovina),
                    new TypedValue(1040,fromSta),
                    new TypedValue(1040,toSta),
                    new TypedValue(1040,2*thei),
                    new TypedValue(1040,wL),
                    new TypedValue(1040,wR)
                };

                // One drawing unit per station unit: a range of 100 to 450 gives a 350-unit axis.
                Line l = new Line(pt, pt.Add(Vector3d.XAxis.MultiplyBy(toSta - fromSta)));
                l.ColorIndex = 7;
                l.XData = new ResultBuffer(tp);

                btr.AppendEntity(l);
                tr.AddNewlyCreatedDBObject(l, true);

                // The axis handle exists only after the line is appended to the database. Every
                // edge's XData refers back to it.
                Handle hAxis = l.Handle;

                double maxSlope = supList.OrderByDescending(x => x[1]).ToList()[0][1];

                // max. 9% per grid
                for (int i = 1; i <= 9; i++)
                {
                    Point3d sPt = pt.Add(Vector3d.YAxis.MultiplyBy(i * 2 * thei));
                    l = new Line(sPt, sPt.Add(Vector3d.XAxis.MultiplyBy(toSta - fromSta)));
                    l.ColorIndex = 8;
                    btr.AppendEntity(l);
                    tr.AddNewlyCreatedDBObject(l, true);

                    DBText t = new DBText();
                    t.ColorIndex = 8;
                    t.Justify = AttachmentPoint.MiddleRight;
                    t.Position = sPt;
                    t.AlignmentPoint = sPt;
                    t.TextString = string.Format("{0:F2}%", i);
                    t.Height = thei;
                    t.Rotation = 0;
                    btr.AppendEntity(t);
                    tr.AddNewlyCreatedDBObject(t, true);

                    sPt = pt.Add(Vector3d.YAxis.MultiplyBy(i * -2 * thei));
                    l = new Line(sPt, sPt.Add(Vector3d.XAxis.MultiplyBy(toSta - fromSta)));
                    l.ColorIndex = 8;
                    btr.AppendEntity(l);
                    tr.AddNewlyCreatedDBObject(l, true);

                    t = new DBText();
                    t.ColorIndex = 8;
                    t.Justify = AttachmentPoint.MiddleRight;
                    t.Position = sPt;
                    t.AlignmentPoint = sPt;
                    t.TextString = string.Format("{0:F2}%", i);
                    t.Height = thei;
                    t.Rotation = 0;
                    btr.AppendEntity(t);
                    tr.AddNewlyCreatedDBObject(t, true);
                }

                Polyline leftPaveEdge = new Polyline();
                Polyline rightPaveEdge = new Polyline();
                int p = 0;

                List<DBText> dtList = new List<DBText>();

                foreach (var item in supList)
                {
                    double sta = item[0];
                    double slp = item[1];

                    // Each vertex is placed at X = station − fromSta and Y = 2·thei·slope, then
                    // flattened onto the XY plane. For station 120, fromSta 100, slope 3.5 and
                    // thei 2, the vertex lands at (20, 14) from the axis start.
                    leftPaveEdge.AddVertexAt(p, pt.Add(Vector3d.XAxis.MultiplyBy(item[0] - fromSta)).Add(Vector3d.YAxis.MultiplyBy(2 * thei * item[1])).Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);

                    // The label is built now but appended later, once the edge handles it must
                    // reference exist. Colour 1 marks it as a left-edge label for the linking step
                    // further down.
                    DBText t = new DBText();
                    t.ColorIndex = 1;
                    t.Justify = AttachmentPoint.BottomCenter;
                    t.Position = pt.Add(Vector3d.XAxis.MultiplyBy(item[0] - fromSta)).Add(Vector3d.YAxis.MultiplyBy(2 * thei * item[1]));
                    t.AlignmentPoint = pt.Add(Vector3d.XAxis.MultiplyBy(item[0] - fromSta)).Add(Vector3d.YAxis.MultiplyBy(2 * thei * item[1]));
                    t.TextString = String.Format("{0:F2}%", item[1]);
                    t.Height = thei;
                    t.Rotation = 0;
                    dtList.Add(t);

                    // Without separate right slopes, the right edge is the left edge mirrored
                    // about the axis. Its label shows the negated value, so a left slope of 2.50
                    // appears as -2.50%.
                    if (!isTurn)
                    {
                        rightPaveEdge.AddVertexAt(p, pt.Add(Vector3d.XAxis.MultiplyBy(item[0] - fromSta)).Add(Vector3d.YAxis.MultiplyBy(-2 * thei * item[1])).Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);

                        t = new DBText();
                        t.ColorIndex = 3;
                        t.Justify = AttachmentPoint.BottomCenter;
                        t.Position = pt.Add(Vector3d.XAxis.MultiplyBy(item[0] - fromSta)).Add(Vector3d.YAxis.MultiplyBy(-2 * thei * item[1]));
                        t.AlignmentPoint = pt.Add(Vector3d.XAxis.MultiplyBy(item[0] - fromSta)).Add(Vector3d.YAxis.MultiplyBy(-2 * thei * item[1]));
                        t.TextString = String.Format("{0:F2}%", item[1] * -1);
                        t.Height = thei;
                        t.Rotation = 0;
                        dtList.Add(t);
                    }
                    else
                    {
                        // In a turn, the right edge is plotted from its own slope in item[2],
                        // still drawn downward, and its label shows that slope negated.
                        rightPaveEdge.AddVertexAt(p, pt.Add(Vector3d.XAxis.MultiplyBy(item[0] - fromSta)).Add(Vector3d.YAxis.MultiplyBy(-2 * thei * item[2])).Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);

                        t = new DBText();
                        t.ColorIndex = 3;
                        t.Justify = AttachmentPoint.BottomCenter;
                        t.Position = pt.Add(Vector3d.XAxis.MultiplyBy(item[0] - fromSta)).Add(Vector3d.YAxis.MultiplyBy(-2 * thei * item[2]));
                        t.AlignmentPoint = pt.Add(Vector3d.XAxis.MultiplyBy(item[0] - fromSta)).Add(Vector3d.YAxis.MultiplyBy(-2 * thei * item[2]));
                        t.TextString = String.Format("{0:F2}%", item[2] * -1);
                        t.Height = thei;
                        t.Rotation = 0;
                        dtList.Add(t);
                    }

                    p++;
                }

                leftPaveEdge.ColorIndex = 1;
                rightPaveEdge.ColorIndex = 3;

                // For a turn, each edge gets an inner companion. The companion keeps the edge's
                // station X values but lies flat on the axis.
                if (isTurn)
                {
                    Polyline leftInnerPaveEdge = new Polyline();
                    for (int i = 0; i < leftPaveEdge.NumberOfVertices; i++)
                    {
                        Point2d vert2d = new Point2d(leftPaveEdge.GetPoint2dAt(i).X, pt.Y);
                        leftInnerPaveEdge.AddVertexAt(i, vert2d, 0, 0, 0);
                    }
                    leftInnerPaveEdge.ColorIndex = 11; // svjetlo plava * sivo
                    tp = new TypedValue[] {
                        new TypedValue(1001,appName),
                        new TypedValue(1000,"LeftInnerPaveEdge"),
                        new TypedValue(1000,osovina),
                        new TypedValue(1005,hAxis)
                    };
                    leftInnerPaveEdge.XData = new ResultBuffer(tp);
                    // The inner polyline is appended before the outer edge's XData is built,
                    // because its Handle is only assigned once it is in the database.
                    btr.AppendEntity(leftInnerPaveEdge);
                    tr.AddNewlyCreatedDBObject(leftInnerPaveEdge, true);

                    Polyline rightInnerPaveEdge = new Polyline();
                    for (int i = 0; i < rightPaveEdge.NumberOfVertices; i++)
                    {
                        Point2d vert2d = new Point2d(rightPaveEdge.GetPoint2dAt(i).X, pt.Y);
                        rightInnerPaveEdge.AddVertexAt(i, vert2d, 0, 0, 0);
                    }
                    rightInnerPaveEdge.ColorIndex = 81; // svjetlo zeleno * sivo
                    tp = new TypedValue[] {
                        new TypedValue(1001,appName),
                        new TypedValue(1000,"RightInnerPaveEdge"),
                        new TypedValue(1000,osovina),
                        new TypedValue(1005,hAxis)
                    };
                    rightInnerPaveEdge.XData = new ResultBuffer(tp);
                    btr.AppendEntity(rightInnerPaveEdge);
                    tr.AddNewlyCreatedDBObject(rightInnerPaveEdge, true);

                    // The outer edge records both the axis and its flat inner companion, so either
                    // can be found from the edge.
                    tp = new TypedValue[] {
                        new TypedValue(1001,appName),
                        new TypedValue(1000,"LeftPaveEdge"),
                        new TypedValue(1000,osovina),
                        new TypedValue(1005,hAxis),
                        new TypedValue(1005,leftInnerPaveEdge.Handle)
                    };
                    leftPaveEdge.XData = new ResultBuffer(tp);

                    tp = new TypedValue[] {
                        new TypedValue(1001,appName),
                        new TypedValue(1000,"RightPaveEdge"),
                        new TypedValue(1000,osovina),
                        new TypedValue(1005,hAxis),
                        new TypedValue(1005,rightInnerPaveEdge.Handle)
                    };
                    rightPaveEdge.XData = new ResultBuffer(tp);

                } else {
                    tp = new TypedValue[] {
                        new TypedValue(1001,appName),
                        new TypedValue(1000,"LeftPaveEdge"),
                        new TypedValue(1000,osovina),
                        new TypedValue(1005,hAxis)
                    };
                    leftPaveEdge.XData = new ResultBuffer(tp);

                    tp = new TypedValue[] {
                        new TypedValue(1001,appName),
                        new TypedValue(1000,"RightPaveEdge"),
                        new TypedValue(1000,osovina),
                        new TypedValue(1005,hAxis)
                    };
                    rightPaveEdge.XData = new ResultBuffer(tp);
                }

                // Both edges are appended here, before the labels, so their handles are valid when
                // the label XData below is built.
                btr.AppendEntity(leftPaveEdge);
                tr.AddNewlyCreatedDBObject(leftPaveEdge, true);
                btr.AppendEntity(rightPaveEdge);
                tr.AddNewlyCreatedDBObject(rightPaveEdge, true);

                TypedValue[] typedValue = new TypedValue[] { new TypedValue(1001,appName), new TypedValue(1005,leftPaveEdge.Handle)};
                TypedValue[] typedValue2 = new TypedValue[] { new TypedValue(1001,appName), new TypedValue(1005,rightPaveEdge.Handle) };

                foreach (DBText item in dtList)
                {
                    // The label colour decides which edge it belongs to: colour 1 links to the
                    // left edge, and any other colour links to the right edge.
                    item.XData = (item.ColorIndex == 1) ? new ResultBuffer(typedValue) : new ResultBuffer(typedValue2);
                    btr.AppendEntity(item);
                    tr.AddNewlyCreatedDBObject(item, true);

                    // start
                    Polyline pl = new Polyline();
                    // The slope is recovered by reversing the "{0:F2}%" format used for the label,
                    // so changing that format would break this parse.
                    double eSlope = double.Parse(item.TextString.TrimEnd(new char[] { '%' }));
                    Point3d eItemP = item.Position;

                    // The marker starts on the axis directly below or above its label.
                    Point2d p2d = new Point2d(eItemP.X, pt.Y);

                    pl.AddVertexAt(0, p2d, 0, 0, 0);
                    // The marker rises 3.5·thei for left labels and drops by the same amount for
                    // right labels.
                    p2d = (item.ColorIndex == 1) ? p2d.Add(new Vector2d(0, thei*3.5)) : p2d.Add(new Vector2d(0,-1 * thei * 3.5));
                    pl.AddVertexAt(1, p2d, 0, 0, 0);
                    // The marker's horizontal leg is 0.25·thei per percent, so its direction
                    // follows the slope's sign. With slope 4 and thei 2, the marker is 7 units
                    // tall and 2 units wide.
                    p2d = p2d.Add(new Vector2d(eSlope * 0.25 * thei , 0));
                    // This vertex sets a width of 1 on the segment that follows it. Once the
                    // polyline is closed, that segment is the one back to the axis point.
                    pl.AddVertexAt(2, p2d, 0, 1, 1);
                    // end

                    pl.ColorIndex = item.ColorIndex;
                    pl.Closed = true;

                    // The marker refers to its label, which was appended just above, so the label
                    // handle is valid.
                    pl.XData = new ResultBuffer(new TypedValue[] {
                        new TypedValue(1001,appName),
                        new TypedValue(1005,item.Handle)
                    });

                    btr.AppendEntity(pl);
                    tr.AddNewlyCreatedDBObject(pl, true);
                }

                // Every entity is added under this single commit. If any step throws before here,
                // none of the diagram is kept.
                tr.Commit();
            } // END transaction

        }
  }
}
