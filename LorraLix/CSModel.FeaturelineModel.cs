/*
 * Sweeps a cross-section along a 3D polyline picked by the user to build a model of triangular
 * faces, then records how the model was built in extended data. The command reads the polyline's
 * vertices into the class-level _vertices list and shows direction arrows. It can also narrow the
 * sweep to a start point and an end point that the user picks. It then places the section lines
 * from GetRelativeLineList at every vertex in range and joins each placement to the one before it
 * with two triangles. The faces are grouped, and one 3D polyline is drawn per section point along
 * the sweep. The group's XData stores the featureline handle, the vertex range, the direction and
 * the section lines, and each polyline's XData refers back to the group.
 */
namespace LorraLix
{
    using System;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;
    using Autodesk.AutoCAD.Colors;
    using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
    using Autodesk.AutoCAD.GraphicsInterface;
    using BellaVan;
    using RalveTro;
    using System.Collections.Generic;
    using System.Linq;

    public partial class CSModel
    {
        /// <summary>
        /// The Session flag runs the command in application context, so the document is locked by
        /// hand below before the database is changed.
        /// </summary>
        [CommandMethod("FTLINEMODEL", CommandFlags.Session)]
        public static void FeaturelineModel()
        {
            // When the license check fails, the command stops without a message.
            if (!LicenseManager.Instance.TestValid()) return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            PromptEntityOptions peo;
            PromptEntityResult per;
            ObjectId flId = ObjectId.Null;
            // A pre-selection is reused only when it holds exactly one object and that object is a
            // Polyline3d; in every other case the user is prompted for one.
            if (doc.Editor.SelectImplied().Value!= null && doc.Editor.SelectImplied().Value.Count == 1)
            {
                flId = doc.Editor.SelectImplied().Value.GetObjectIds()[0];
                using (Transaction tmpId = doc.Database.TransactionManager.StartTransaction())                
                {
                    DBObject tdbObj = tmpId.GetObject(flId, OpenMode.ForRead);
                    // The exact type comparison sends any other pre-selected object to the prompt
                    // below.
                    if (tdbObj.GetType() != typeof(Polyline3d))
                    {
                        peo = new PromptEntityOptions("\nPick featureline");
                        peo.SetRejectMessage("Please select featureline 3d polyline entity!");
                        // With exactMatch set to true, only Polyline3d entities can be picked.
                        peo.AddAllowedClass(typeof(Polyline3d), true);
                        per = doc.Editor.GetEntity(peo);
                        if (per.Status != PromptStatus.OK) return;
                        flId = per.ObjectId;
                    }
                }
            }
            else
            {
                peo = new PromptEntityOptions("\nPick featureline");
                peo.SetRejectMessage("Please select featureline 3d polyline entity!");
                peo.AddAllowedClass(typeof(Polyline3d), true);
                per = doc.Editor.GetEntity(peo);
                if (per.Status != PromptStatus.OK) return;
                flId = per.ObjectId;
            }
            // The lock is not in a using block, so every return from here on disposes it
            // explicitly.
            DocumentLock docLock = doc.LockDocument();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // _featureline and _vertices are class-level state; the list is cleared first so
                // that positions from an earlier run are not mixed in.
                _featureline = (Polyline3d)tr.GetObject(flId, OpenMode.ForRead);
                _vertices.Clear();
                foreach (ObjectId plVertId in _featureline)
                {
                    PolylineVertex3d plVertex = (PolylineVertex3d)tr.GetObject(plVertId, OpenMode.ForRead);
                    if (plVertex.IsErased) continue;
                    _vertices.Add(plVertex.Position);
                }
            }
            // Drops any leftover transient graphics before the direction arrows are drawn.
            SurfaceCmd.ClearTransientGraphics();
            DBObjectCollection dbCollection = new DBObjectCollection();
            TransientManager tranMan = TransientManager.CurrentTransientManager;
            // Draws a green arrowhead at the midpoint of each segment, pointing in the polyline's
            // direction, so the user can judge whether to reverse the sweep. For a segment from
            // (0,0) to (10,0), p1 is (5,0) and dl is 0.333*5 = 1.665. The two strokes start 1.665
            // from p1, at 135° either side of the travel direction, and meet at p1.
            for (int i = 0; i < _vertices.Count - 1; i++)
            {
                Point3d p0 = _vertices[i];
                Point3d p1 = CsUtil.mid(p0, _vertices[i+1]);
                double dl = 0.333*p0.DistanceTo(p1);
                Vector3d arrowl = p0.GetVectorTo(p1);
                arrowl = arrowl.RotateBy(Math.PI * 3 / 4, Vector3d.ZAxis);
                arrowl = arrowl.GetNormal();
                Line l;
                l = new Line(p1.Add(arrowl.MultiplyBy(dl)), p1);
                l.Color = Color.FromRgb(0, 255, 0);
                dbCollection.Add(l);
                // dbCollection keeps every stroke so that exactly this set can be removed after
                // the prompt.
                tranMan.AddTransient(l, 0, 128, new IntegerCollection());
                arrowl = p0.GetVectorTo(p1);
                arrowl = arrowl.RotateBy(-Math.PI * 3 / 4, Vector3d.ZAxis);
                arrowl = arrowl.GetNormal();
                l = new Line(p1.Add(arrowl.MultiplyBy(dl)), p1);
                l.Color = Color.FromRgb(0, 255, 0);
                dbCollection.Add(l);
                tranMan.AddTransient(l, 0, 128, new IntegerCollection());
            }

            PromptKeywordOptions pko = new PromptKeywordOptions("\nDefine start&end point on featureline?");
            pko.Keywords.Add("No");
            pko.Keywords.Add("Yes");
            pko.Keywords.Default = "No";
            pko.AppendKeywordsToMessage = true;
            PromptResult kres = doc.Editor.GetKeywords(pko);
            // The arrows are removed as soon as the prompt returns, whether or not it was
            // cancelled.
            SurfaceCmd.ClearTransientGraphics(dbCollection);
            if (kres.Status != PromptStatus.OK)
            {
                _vertices.Clear();
                docLock.Dispose();
                return;
            }
            Point3d startPt = Point3d.Origin;
            Point3d endPt = Point3d.Origin;
            bool pointsDefined = false;
            // On "Yes", the vertex list is read again, Editor_PointMonitor is attached, and the
            // user picks a start and an end; each pick takes the Z of the vertex nearest to it in
            // plan.
            if (kres.StringResult == "Yes")
            {
                
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    _featureline = (Polyline3d)tr.GetObject(flId, OpenMode.ForRead);
                    foreach (ObjectId plVertId in _featureline)
                    {
                        PolylineVertex3d plVertex = (PolylineVertex3d)tr.GetObject(plVertId, OpenMode.ForRead);
                        if (plVertex.IsErased) continue;
                        _vertices.Add(((PolylineVertex3d)tr.GetObject(plVertId, OpenMode.ForRead)).Position);
                    }
                }
                // The handler stays attached only while the two points are picked and is detached
                // on each exit path.
                doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_PointMonitor);
                pointsDefined = true;
                PromptPointOptions ppo = new PromptPointOptions("\nStarting point");
                PromptPointResult ppr = doc.Editor.GetPoint(ppo);
                if (ppr.Status != PromptStatus.OK)
                {
                    doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                    docLock.Dispose();
                    return;
                }
                startPt = ppr.Value;
                // Finds the nearest vertex by squared XY distance and keeps only its Z. A pick at
                // (3,4,0) with vertices (0,0,10) and (5,5,12) gives distances 25 and 5, so the
                // start becomes (3,4,12).
                Point3d plPt = (from x in _vertices orderby Math.Pow(x.X - startPt.X, 2) + Math.Pow(x.Y - startPt.Y, 2) select x).First();
                startPt = new Point3d(startPt.X, startPt.Y, plPt.Z);
                _start = startPt;
                ppo = new PromptPointOptions("\nEnding point");
                ppr = doc.Editor.GetPoint(ppo);
                if (ppr.Status != PromptStatus.OK)
                {
                    doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                    docLock.Dispose();
                    return;
                }
                endPt = ppr.Value;
                plPt = (from x in _vertices orderby Math.Pow(x.X - endPt.X, 2) + Math.Pow(x.Y - endPt.Y, 2) select x).First();
                endPt = new Point3d(endPt.X, endPt.Y, plPt.Z);
                doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                // The shared fields are reset once both points are known; from here on only
                // startPt, endPt and pointsDefined carry the user's choice.
                _featureline = null;
                _vertices = new List<Point3d>();
                _start = null;
                SurfaceCmd.ClearTransientGraphics();
            }
            pko = new PromptKeywordOptions("\nReverse direction (mirror section)?");
            pko.Keywords.Add("No");
            pko.Keywords.Add("Yes");
            pko.Keywords.Default = "No";
            pko.AppendKeywordsToMessage = true;
            PromptResult res = doc.Editor.GetKeywords(pko);
            if (res.Status != PromptStatus.OK)
            {
                docLock.Dispose();
                return;
            }
            string opt = res.StringResult;
            // revid is 1 for the drawn direction and -1 for reversed; it is stored in the XData of
            // the group and of every section polyline.
            int revid = (opt == "No") ? 1 : -1;

            List<Point3d> sectionPoints = new List<Point3d>();
            // GetRelativeLineList fills sectionPoints and returns the section lines; below, each X
            // is used as an offset to the right of the travel direction and each Y as a height.
            List<Line> secLines = GetRelativeLineList(ref sectionPoints);
            PlanCommand.AddRegAppTableRecord("ELRILOR_Featureline");

            // This tag is written on every face of the model.
            TypedValue[] usedPointsXecord = new TypedValue[]
                    {
                        new TypedValue(1001, "ELRILOR_Featureline"),
                        new TypedValue(1000, "FLINE_MODEL")
                    };
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord msBTR = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                Polyline3d featLine = (Polyline3d)tr.GetObject(flId, OpenMode.ForRead);
                ObjectIdCollection faceIds = new ObjectIdCollection();
                Point3d p1 = Point3d.Origin;
                Point3d p2 = Point3d.Origin;
                bool first = true;
                List<Point3d> featLinePoints = new List<Point3d>();
                double dist1, dist2;
                // dist1 and dist2 are distances along the polyline that bound the sweep; only
                // vertices between them are used, not the picked points themselves.
                if (pointsDefined)
                {
                    dist1 = featLine.GetDistAtPoint(featLine.GetClosestPointTo(startPt, false));
                    dist2 = featLine.GetDistAtPoint(featLine.GetClosestPointTo(endPt, false));
                }
                else
                {
                    dist1 = featLine.GetDistAtPoint(featLine.StartPoint);
                    dist2 = featLine.GetDistAtPoint(featLine.EndPoint);
                    // On a closed polyline the end point coincides with the start, so
                    // GetDistAtPoint can return 0 for it; the full length is used instead so that
                    // every vertex is in range.
                    if (dist2 == 0) dist2 = featLine.Length;
                }
                // If the start lies further along the polyline than the end, the range is empty
                // and nothing is built.
                if (dist2 < dist1)
                {
                    tr.Abort();
                    docLock.Dispose();
                    return;
                }
                
                // vn1 and vn2 become the indices of the first and last vertices used; i advances
                // on every vertex that is not erased, including vertices skipped for range or as
                // duplicates.
                int vn1 = 0;
                int vn2 = 1;
                int i = 0;
                foreach (ObjectId plVertId in featLine)
                {
                    PolylineVertex3d plVertex = (PolylineVertex3d)tr.GetObject(plVertId, OpenMode.ForRead);
                    if (plVertex.IsErased) continue;
                    if (featLine.GetDistAtPoint(plVertex.Position) < dist1 || featLine.GetDistAtPoint(plVertex.Position) > dist2)
                    {
                        i++;
                        continue;
                    }
                    // A vertex within 0.0001 of the previously kept one is skipped, so no
                    // zero-length segment enters the sweep.
                    if (featLinePoints.Count != 0 && plVertex.Position.DistanceTo(featLinePoints.Last()) < 0.0001)
                    {
                        i++;
                        continue;
                    }
                    featLinePoints.Add(plVertex.Position);
                    if (featLinePoints.Count == 1) vn1 = i;
                    vn2 = i;
                    i++;
                    plVertex.Close();
                }
                featLinePoints = featLinePoints.Distinct().ToList();
                // At least two points are needed to form a segment; with fewer, the transaction is
                // aborted and nothing is drawn.
                if (featLinePoints.Count < 2)
                {
                    tr.Abort();
                    docLock.Dispose();
                    return;
                }
                // Reversing the order mirrors the model, because the section offsets are taken to
                // the right of the travel direction.
                if (opt == "Yes") featLinePoints.Reverse();

                int k = 0;
                // secLines2 holds the section placed at the previous station; the first pass
                // overwrites the initial copy before anything reads it.
                List<Line> secLines2 = new List<Line>(secLines);
                // newSecLines gets one list per section point, and each list collects that point's
                // position at every station.
                List<List<Point3d>> newSecLines = new List<List<Point3d>>(sectionPoints.Count);
                // On a closed polyline swept in full, the first point is appended again so the
                // sweep wraps back to the start. The first and last stations then use the
                // bisector across the closing joint.
                if (featLine.Closed && !pointsDefined) featLinePoints.Add(featLinePoints.First());
                // On a closed full sweep the last point equals the first, which is why the repeat
                // test below is skipped while first is true.
                Point3d perpOld = featLinePoints.Last();
                foreach (Point3d p in featLinePoints)
                {
                    

                    // ang is the miter factor that stretches horizontal offsets at a bend; at open
                    // ends it stays 1.
                    double ang = 1.0;
                    // A station that repeats the previous one is skipped, but k still advances so
                    // that it keeps indexing featLinePoints.
                    if (p.DistanceTo(perpOld) < 0.0001 && !first)
                    {
                        k++;
                        continue;
                    }

                    // perp holds the horizontal travel direction at the station; it is turned by
                    // -90° only when the section is placed.
                    Vector3d perp;
                    if (k == featLinePoints.Count - 1)
                    {
                        perpOld = featLinePoints[k - 1];
                        perp = perpOld.GetVectorTo(p);
                        perp = perp.GetNormal();
                        // Open or partial sweeps take the last segment's direction flattened to
                        // plan.
                        if (!featLine.Closed || pointsDefined)
                        {
                            perp = new Vector3d(perp.X, perp.Y, 0);
                            perp = perp.GetNormal();
                        }
                        else
                        {
                            // The last point equals the first here, so featLinePoints[1] is the
                            // vertex after the joint, and the direction becomes the plan bisector
                            // of the incoming and outgoing segments.
                            Vector3d vec1 = p.GetVectorTo(featLinePoints[1]).GetNormal();
                            Vector3d vec2 = perp;
                            // ang = 1/cos(half the angle between the 3D segment directions) keeps
                            // the section width constant across both segments. For a 90° turn, cos
                            // 45° = 0.7071 and ang = 1.414, so an offset of 2 becomes 2.83.
                            ang = 1 / Math.Cos(0.5 * vec1.GetAngleTo(vec2));
                            perp = new Vector3d(vec1.X + vec2.X, vec1.Y + vec2.Y, 0);
                            perp = perp.GetNormal();
                        }
                    }
                    else
                    {
                        if (k == 0)
                        {
                            // The first station takes its direction from the outgoing segment.
                            perp = p.GetVectorTo(featLinePoints[k + 1]);
                            perp = perp.GetNormal();
                            if (!featLine.Closed || pointsDefined)
                            {
                                perp = new Vector3d(perp.X, perp.Y, 0);
                                perp = perp.GetNormal();
                            }
                            else
                            {
                                // Count-2 is the last original vertex, because the final entry is
                                // the appended copy of the first point; vec1 is the closing
                                // segment's direction arriving at p.
                                perp = p.GetVectorTo(featLinePoints[featLinePoints.Count - 2]);
                                perp = perp.GetNormal();
                                Vector3d vec1 = perp.Negate();
                                Vector3d vec2 = p.GetVectorTo(featLinePoints[k + 1]).GetNormal();
                                ang = 1 / Math.Cos(0.5 * vec1.GetAngleTo(vec2));
                                perp = new Vector3d(vec1.X + vec2.X, vec1.Y + vec2.Y, 0);
                                perp = perp.GetNormal();
                            }
                        }
                        else
                        {
                            // Interior stations use the plan bisector of the incoming and outgoing
                            // segments and the same miter factor.
                            perpOld = featLinePoints[k - 1];
                            perp = perpOld.GetVectorTo(p);
                            Vector3d vec1 = perp.GetNormal();
                            Vector3d vec2 = p.GetVectorTo(featLinePoints[k + 1]).GetNormal();
                            perp = new Vector3d(vec1.X + vec2.X, vec1.Y + vec2.Y, 0);
                            ang = 1 / Math.Cos(0.5 * vec1.GetAngleTo(vec2));
                            perp = perp.GetNormal();
                        }
                    }

                    int m = 0;
                    foreach (Line l in secLines)
                    {
                        double x1 = l.StartPoint.X * ang;
                        double y1 = l.StartPoint.Y;
                        double x2 = l.EndPoint.X * ang;
                        double y2 = l.EndPoint.Y;
                        // The X offset, scaled by ang, runs along perp turned -90° about Z, which
                        // is to the right of travel; Y is added straight up.
                        Point3d newStart = p.Add(perp.RotateBy(-Math.PI / 2, Vector3d.ZAxis).MultiplyBy(x1)).Add(Vector3d.ZAxis.MultiplyBy(y1));
                        Point3d newEnd = p.Add(perp.RotateBy(-Math.PI / 2, Vector3d.ZAxis).MultiplyBy(x2)).Add(Vector3d.ZAxis.MultiplyBy(y2));
                        // From the second station on, each section line is joined to its previous
                        // placement by two triangles that share the diagonal from p11 to newEnd.
                        if (!first)
                        {
                            Point3d p11 = secLines2[m].StartPoint;
                            Point3d p22 = secLines2[m].EndPoint;
                            
                            
                            
                            // The fourth corner repeats the third to make a triangle; the edge
                            // from newEnd back to p11 is hidden because it is the shared diagonal.
                            Face f1 = new Face(p11, p22, newEnd, newEnd, true, true, true, false);
                            // Each face takes the layer and colour of the section line it comes
                            // from.
                            f1.Layer = secLines[m].Layer;
                            f1.Color = secLines[m].Color;
                            f1.XData = new ResultBuffer(usedPointsXecord);
                            msBTR.AppendEntity(f1);
                            tr.AddNewlyCreatedDBObject(f1, true);
                            faceIds.Add(f1.ObjectId);

                            // The triangle newStart–newEnd–p11 hides the same diagonal and
                            // completes the quad.
                            Face f2 = new Face(newStart, newEnd, p11, p11, true, false, true, true);
                            f2.Layer = secLines[m].Layer;
                            f2.Color = secLines[m].Color;
                            f2.XData = new ResultBuffer(usedPointsXecord);
                            msBTR.AppendEntity(f2);
                            tr.AddNewlyCreatedDBObject(f2, true);
                            faceIds.Add(f2.ObjectId);

                        }
                        // This station's placement becomes the previous line for the next station.
                        secLines2[m] = new Line(newStart, newEnd);
                        m++;
                    }
                    // Each section point is placed with the same offset rule and miter factor as
                    // the lines and appended to its own list.
                    for (int j = 0; j < sectionPoints.Count; j++)
                    {
                        Point3d sp = sectionPoints[j];
                        if (!(newSecLines.Count > j)) newSecLines.Add(new List<Point3d>());
                        newSecLines[j].Add(p.Add(perp.RotateBy(-Math.PI / 2, Vector3d.ZAxis).MultiplyBy(sp.X * ang)).Add(Vector3d.ZAxis.MultiplyBy(sp.Y)));
                    }
                    first = false;
                    perpOld = p;
                    k++;
                }
                DBDictionary dict;
                Group grp;
                string groupName;
                dict = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                groupName = "CS__FeaturelineModel;";
                grp = new Group(groupName, true);
                dict.SetAt("*", grp);
                // All faces built above go into the group, which the section polylines later refer
                // to by handle.
                grp.Append(faceIds);
                tr.AddNewlyCreatedDBObject(grp, true);

                PlanCommand.AddRegAppTableRecord("ELRILOR_FeaturelineSurface");
                string appName = "ELRILOR_FeaturelineSurface";
                // opSide is -1 when the sweep is reversed, so the stored X values are mirrored; a
                // start X of 2.5 is written as "-2.500".
                int opSide = (opt == "Yes") ? -1 : 1;
                List<TypedValue> dataPack = new List<TypedValue>();
                dataPack.Add(new TypedValue(1001, appName));
                dataPack.Add(new TypedValue(1005, featLine.Handle));
                // The point packs vn1, vn2 and revid as X, Y and Z; for example, (0, 7, -1) means
                // vertices 0 to 7 swept in reverse.
                dataPack.Add(new TypedValue(1010, new Point3d(vn1, vn2, revid)));
                foreach (Line l in secLines)
                {
                    // Each section line is stored as startX;startY;endX;endY;layer;colorIndex,
                    // with coordinates rounded to three decimals.
                    dataPack.Add(new TypedValue(1000, string.Format("{0:F3};{1:F3};{2:F3};{3:F3};{4};{5}", opSide * l.StartPoint.X, l.StartPoint.Y, opSide * l.EndPoint.X, l.EndPoint.Y,l.Layer,l.ColorIndex)));
                }
                ResultBuffer rb = new ResultBuffer(dataPack.ToArray());
                grp.XData = rb;
                rb.Dispose();



                // Each section polyline refers back to the face group by handle.
                TypedValue[] usedPointsXecord2 = new TypedValue[]
                    {
                        new TypedValue(1001, "ELRILOR_FeatureLine"),
                        new TypedValue(1005, grp.Handle)
                    };
                int n = 0;
                foreach (List<Point3d> lp in newSecLines)
                {
                    // One open simple 3D polyline per section point, passing through that point's
                    // position at every station.
                    Polyline3d polyLine = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(lp.ToArray()), false);
                    msBTR.AppendEntity(polyLine);
                    tr.AddNewlyCreatedDBObject(polyLine, true);
                    
                    // XData is set after the polyline is added; the 1010 point carries the section
                    // point's X and Y, with revid as Z.
                    polyLine.XData = new ResultBuffer(usedPointsXecord2.Concat(new TypedValue[] { new TypedValue(1010, new Point3d(sectionPoints[n].X, sectionPoints[n].Y, revid)) }).ToArray());
                    n++;
                        
                }
                // Faces, group and polylines are committed together.
                tr.Commit();
            }
            docLock.Dispose();
        }

    }
}
