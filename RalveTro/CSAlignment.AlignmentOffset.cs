/*
 * Builds offset copies of a stored horizontal alignment's elements in the active drawing and
 * groups them. PlanCommand.GetHclFromXrecord supplies each element's handle and travel direction.
 * Lines, arcs and spiral polylines are then read in one transaction and a new entity is computed
 * at the offset, with a widening added on the inside of curves. Reading stops at the first element
 * of any other type or at a spiral without usable data. The new entities go into the current space
 * and are collected into an anonymous group. The group's description and CS_PaveEdge XData record
 * the alignment name, offset and widening factor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using ComException = System.Runtime.InteropServices.COMException;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using AcadDoc = Autodesk.AutoCAD.ApplicationServices.Document;
using AcadDocs = Autodesk.AutoCAD.ApplicationServices.DocumentCollection;
using AcadObj = Autodesk.AutoCAD.Runtime.RXObject;
using AcadData = Autodesk.AutoCAD.DatabaseServices;
using AcadApp =Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.Colors;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;
using System.Text.RegularExpressions;
using BellaVan;
using LorraLix;
using IndexOutOfRangeException = System.IndexOutOfRangeException;


namespace RalveTro
{
    public partial class CSAlignment
    {
       /// <summary>
       /// A positive offset goes to the right of the travel direction and a negative one to the
       /// left. An empty layer and a color of 0 leave the entity defaults. A true skip keeps the
       /// group description even if another group already uses it.
       /// </summary>
       public static void OffsetAlignment(string aliName, double offset, double wideningFactor, bool skip = false, string layer = "", int color = 0)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            AcadData.Database db = doc.Database;

            // Each row holds a hex handle, two stations and a direction flag, where "F" means the
            // element is travelled from its start to its end.
            var hootLines = PlanCommand.GetHclFromXrecord(aliName);

            ObjectIdCollection ids = new ObjectIdCollection();
            // Direction flags stay parallel to ids by position, so dirList[index] must describe
            // the same element as the index-th id.
            List<bool> dirList = new List<bool>();

            for (int i = 0; i < hootLines.Count; i++)
            {
                string[] lineParts = hootLines[i];
                string hexName = lineParts[0];
                double lineStaFrom = double.Parse(lineParts[1]);
                double lineStaTo = double.Parse(lineParts[2]);
                bool ascending = (lineParts[3] == "F") ? true : false;

                // The stored handle is hexadecimal text, for example "2A" becomes 42. GetObjectId
                // with false does not create an id for an unknown handle.
                Int64 intValue = Convert.ToInt64(hexName, 16);
                Handle handle = new Handle(intValue);
                ObjectId objId = db.GetObjectId(false, handle, 0);

                ids.Add(objId);
                dirList.Add(ascending);
            }

            List<Entity> newEntList = new List<Entity>();

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                
                int index = 0;
                foreach (ObjectId id in ids)
                {
                    Entity ent = (Entity)trans.GetObject(id, OpenMode.ForRead);
                    if (ent.GetType() == typeof(Line))
                    {
                        Line trueLine;

                           // A line travelled backwards is rebuilt end to start, so the normal
                           // below is always taken relative to the travel direction.
                           if (dirList[index]) 
                           {

                               trueLine = new Line(((Line)ent).StartPoint, ((Line)ent).EndPoint);
                           }
                           else 
                           {

                               trueLine = new Line(((Line)ent).EndPoint,((Line)ent).StartPoint);
                          }

                        Point3d p1 = trueLine.StartPoint;
                        Point3d tempP1 = trueLine.StartPoint;
                        Vector3d offsetVectorP1 = tempP1.GetVectorTo(trueLine.EndPoint);
                        // Rotating the direction +90 degrees about Z gives the left normal, and
                        // scaling it by -offset moves positive offsets to the right. For example,
                        // (0,0)-(10,0) with offset 2 gives (0,-2)-(10,-2).
                        offsetVectorP1 = offsetVectorP1.RotateBy(Math.PI / 2, Vector3d.ZAxis);
                        offsetVectorP1 = offsetVectorP1.GetNormal();
                        p1 = p1.Add(offsetVectorP1.MultiplyBy(-1 * offset));
                        Point3d p2 = trueLine.EndPoint;
                        Point3d tempP2 = trueLine.StartPoint;
                        Vector3d offsetVectorP2 = tempP2.GetVectorTo(trueLine.EndPoint);
                        offsetVectorP2 = offsetVectorP2.RotateBy(Math.PI / 2, Vector3d.ZAxis);
                        offsetVectorP2 = offsetVectorP2.GetNormal();
                        p2 = p2.Add(offsetVectorP2.MultiplyBy(-1 * offset));
                        trueLine.StartPoint = p1;
                        trueLine.EndPoint = p2;
                        newEntList.Add(trueLine);
                    }
                    else if(ent.GetType() == typeof(Arc))
                    {
                        Arc newArc;
                        double radius = ((Arc)ent).Radius;
                        double wideningTotal = SetTaper(wideningFactor, radius);
                        // An ascending arc runs counter-clockwise with its center on the left, so
                        // a right offset grows the radius. A descending arc has its center on the
                        // right, so the signs flip. wideningTotal is added only when the offset
                        // moves toward the center.
                        if (dirList[index])
                        {
                            if(offset < 0)
                                newArc = new Arc(((Arc)ent).Center, ((Arc)ent).Radius + (offset - wideningTotal), ((Arc)ent).StartAngle, ((Arc)ent).EndAngle);
                            else
                                newArc = new Arc(((Arc)ent).Center, ((Arc)ent).Radius + (offset), ((Arc)ent).StartAngle, ((Arc)ent).EndAngle);
                        }
                        else
                        {
                            if (offset > 0)
                                newArc = new Arc(((Arc)ent).Center, ((Arc)ent).Radius - (offset + wideningTotal), ((Arc)ent).StartAngle, ((Arc)ent).EndAngle);
                            else
                                newArc = new Arc(((Arc)ent).Center, ((Arc)ent).Radius - (offset), ((Arc)ent).StartAngle, ((Arc)ent).EndAngle);
                        }

                        newEntList.Add(newArc);
                    }
                    else if (ent.GetType() == typeof(Polyline))
                    {
                        Polyline pl = (Polyline)ent;
                        int dirSign = 1;
                        if (!dirList[index])
                            dirSign *= -1;

                        // The spiral's parameters live in DUCKPLAN XData. Without them the foreach
                        // ends here, and only the entities built so far are added.
                        ResultBuffer spiralRb = pl.GetXDataForApplication("DUCKPLAN");
                        if (spiralRb == null)
                            break;
                        TypedValue[] spiralData = spiralRb.AsArray();
                        spiralRb.Dispose();

                        Point3d startPoint = pl.StartPoint;
                        Point3d endPoint = pl.GetPoint3dAt(pl.NumberOfVertices - 1);
                        // X is the signed clothoid parameter A, whose sign gives the turn
                        // direction. Y and Z are the start and end radii.
                        Point3d spiralParams = (Point3d)spiralData[1].Value;
                        double spiralA = spiralParams.X;
                        int turnSign = Math.Sign(spiralA);
                        double radiusStart = spiralParams.Y;
                        if (radiusStart == 0)
                            radiusStart = 9.999999999e+09;
                        double radiusEnd = spiralParams.Z;
                        // Clothoid relations L = A²/R and tangent angle L/(2R). For example, A =
                        // 100 and R = 200 give L = 50 and an angle of 0.125 rad.
                        double lengthToEnd = spiralA * spiralA / radiusEnd;
                        double lengthToStart = spiralA * spiralA / radiusStart;
                        double endTangentAngle = lengthToEnd / (2 * radiusEnd);
                        double wideningTotal = Math.Sign(offset) * SetTaper(wideningFactor, radiusEnd);
                        // The product is negative when the offset lies on the outside of the turn,
                        // so no widening is applied there. A zero offset also gives zero, since
                        // Math.Sign(0) is 0.
                        if (turnSign * dirSign * Math.Sign(offset) < 0)
                            wideningTotal = 0;
                        // The widening is spread linearly over the polyline length. A total of 0.5
                        // over 50 units gives 0.01 per unit.
                        double wideningRate = wideningTotal / (pl.GetDistAtPoint(pl.EndPoint) - pl.GetDistAtPoint(pl.StartPoint));
                        Point3d startDirection = (Point3d)spiralData[2].Value;

                        // The normal at the start and the rotated normal at the end must meet. If
                        // inters2d returns no point, the loop stops.
                        Point3d? centerPoint = CsUtil.inters2d(startPoint, startPoint.Add(startDirection.GetAsVector().RotateBy(Math.PI / 2, Vector3d.ZAxis)),
                            endPoint, endPoint.Add(startDirection.GetAsVector().RotateBy(turnSign * -1 * (endTangentAngle + Math.PI / 2), Vector3d.ZAxis)), false);
                        if (!centerPoint.HasValue)
                            break;

                        Polyline newPl = new Polyline();
                        double runLength = 0;
                        for (int v = 0; v < pl.NumberOfVertices; v++)
                        {
                            Point2d vertex = pl.GetPoint2dAt(v);
                            if (v != 0)
                                runLength += vertex.GetDistanceTo(pl.GetPoint2dAt(v - 1));
                            // distAlong is the clothoid length from its origin to this vertex,
                            // giving its local radius and tangent angle.
                            double distAlong = lengthToStart + pl.GetDistAtPoint(pl.GetPoint3dAt(v));
                            double radiusAt = spiralA * spiralA / distAlong;
                            double tangentAngle = distAlong / (2 * radiusAt);
                            Vector3d toCenter = startDirection.GetAsVector().GetNormal().MultiplyBy(radiusAt);
                            // The vertex's center of curvature is found by turning the start
                            // direction through the local tangent angle plus a quarter turn,
                            // toward the inside of the curve.
                            Point3d vertexCenter = pl.GetPoint3dAt(v).Add(toCenter.RotateBy(turnSign * -1 * (tangentAngle + Math.PI / 2), Vector3d.ZAxis));
                            // The offset direction points from that center out through the vertex.
                            // Plane(0,0,1,0) is the XY plane, so the center is projected to 2D.
                            Vector2d offsetDir = vertexCenter.Convert2d(new Plane(0, 0, 1, 0)).GetVectorTo(vertex).GetNormal();
                            // The widening grows with runLength, from 0 at the first vertex to
                            // wideningTotal at the last. The new vertices have zero bulge and
                            // width.
                            newPl.AddVertexAt(v, vertex.Add(offsetDir.MultiplyBy(turnSign * -1 * dirSign * (offset + runLength * wideningRate))), 0, 0, 0);
                        }
                        newEntList.Add(newPl);
                    }
                    else
                        break;
                    // index advances only for handled elements, which keeps it aligned with
                    // dirList.
                    index++;
                } 

                // ids is reused to hold the new entities, which become the group members.
                ids = new ObjectIdCollection();
                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                foreach (Entity ent in newEntList)
                {
                    if (layer != "")
                        ent.Layer = layer;

                    if (color != 0)
                        ent.ColorIndex = color;

                    btr.AppendEntity(ent);
                    trans.AddNewlyCreatedDBObject(ent, true);
                    ids.Add(ent.ObjectId);
                }

                string strDesc = "CS__AlignmentOffset=" + aliName + ";Offset=" + offset.ToString() + ";WidFactor=" + wideningFactor.ToString();

                DBDictionary gd = (DBDictionary)trans.GetObject(db.GroupDictionaryId, OpenMode.ForWrite);
                if (!skip)
                {
                    var allGroups = BellaVan.BellaVan.GetAllGroups("CS__AlignmentOffset");

                    // On a clash, "_1" is appended and then "_2", "_3" and so on are appended to
                    // the growing text. For example, if "X" and "X_1" exist, the result is
                    // "X_1_2".
                    if (allGroups.FindIndex(x => x.Description == strDesc) != -1)
                    {
                        int dupCount = 1;
                        strDesc = strDesc + "_" + dupCount.ToString();

                        while (allGroups.FindIndex(x => x.Description == strDesc) != -1)
                        {
                            dupCount++;
                            strDesc = strDesc + "_" + dupCount.ToString();
                        }
                    }
                }
                AcadData.Group grp = new AcadData.Group(strDesc, true);
                // The "*" key adds the group to the group dictionary under an anonymous name
                // before its members are appended.
                gd.SetAt("*", grp);
                grp.Append(ids);
                trans.AddNewlyCreatedDBObject(grp, true);

                string app = "CS_PaveEdge";
                string appDesc = "HCL_OFFSET";
                // The application name is registered before XData using it is attached to the
                // group.
                PlanCommand.AddRegAppTableRecord(app);
                // Code 1001 names the application, 1000 holds strings, 1040 holds the offset as a
                // real and 1041 holds the factor as a distance.
                ResultBuffer rb = new ResultBuffer(new TypedValue(1001, app), new TypedValue(1000, appDesc),new TypedValue(1000,aliName), new TypedValue(1040, offset), new TypedValue(1041, wideningFactor));
                grp.XData = rb;
                rb.Dispose();
                // Nothing is kept unless this commit runs, so an exception anywhere earlier
                // discards all new entities and the group.
                trans.Commit();
            }

        }
    }
}
