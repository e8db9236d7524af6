/*
 * Labels the tangent polygon of an alignment whose elements are listed by handle in a stored
 * record. LabelTangentPolygon opens each curve in travel order and walks through them. It collects
 * element values and total turning angle, and each time a group of curves closes it intersects the
 * tangent lines to find a polygon vertex (PI). At each vertex LabelCurveElements places a table of
 * values, and the method also records the vertex. Once the walk ends, the vertices go to
 * LabelPIsOnTangentPolygon, which inserts an oriented "PI" block at each one. Both passes number
 * from T0, so block and table numbers line up.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using System.Linq;
using BellaVan;
#pragma warning disable CA1416 // Validate platform compatibility
namespace RalveTro{
    public partial class CSAlignment{
        /// <summary>
        /// osovina selects the alignment record, and showList pairs full descriptions with short
        /// legends. thei is the text height, prec the number of decimals, pfx the label prefix and
        /// T0 the first label number.
        /// </summary>
        public static void LabelTangentPolygon(string osovina, List<Tuple<string, string>> showList, double thei, int prec, string pfx, int T0){
            var doc = Application.DocumentManager.MdiActiveDocument;
            // The active document stays locked for the whole run, and the finally block releases
            // the lock even when parsing or geometry throws.
            var curlock = doc.LockDocument();
            try {
            // define the Drawing Plane
            Plane plane = new Plane(0, 0, 1, 0);
                Polyline tang = new Polyline();
                // --> GetHclFromXrecord
                List<string[]> axispoints = PlanCommand.GetHclFromXrecord(osovina);
                ObjectIdCollection cIds = new ObjectIdCollection();
                List<bool> cNormal = new List<bool>();
                List<Curve> cAsse = new List<Curve>();
                List<Tuple<string, double>> tagvalues = new List<Tuple<string, double>>();

                // BUILD THE DEFAULT SHOWLIST!
                if (showList == null || showList.Count <= 0){
                    if (showList == null) showList = new List<Tuple<string, string>>();
                    showList.Add(new Tuple<string, string>("Radius", "R"));
                    showList.Add(new Tuple<string, string>("A parameter", "A"));
                    showList.Add(new Tuple<string, string>("Turning angle", "γ"));
                    showList.Add(new Tuple<string, string>("Tangent", "Tg"));
                }
                Point3d introPointTangent = Point3d.Origin;
                Point3d outroPointTangent = Point3d.Origin;
                // cIds and cNormal stay index-aligned with axispoints and with cAsse, which is
                // filled later. The main loop relies on this when it indexes cNormal by contObjCl.
                foreach (string[] pair in axispoints){
                    string oId = pair[0];
                    double Saccum = double.Parse(pair[1]);
                    double corr = double.Parse(pair[2]);
                    bool normal = pair[3] == "F";
                    // The handle text is parsed as base 16, so "1F" gives 31, and text that is not
                    // hexadecimal throws a FormatException.
                    long handleValue = Convert.ToInt64(oId, 16);
                    Handle cHandle = new Handle(handleValue);
                    ObjectId curveId = doc.Database.GetObjectId(false, cHandle, 0);
                    cIds.Add(curveId);
                    cNormal.Add(normal);
                }
                int labeledTangents = T0;
                // An empty record throws here, because entry 0 is read.
                double tsta = double.Parse(axispoints[0][1]);
                double teSta = double.Parse(axispoints[axispoints.Count - 1][2]);
                List<Point3d> tanPoints = new List<Point3d>();
                List<Point3d> tanPoints2 = new List<Point3d>();
                using (Transaction trans = doc.Database.TransactionManager.StartTransaction()){
                    BlockTableRecord acBlkTblRec = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    foreach (ObjectId entityId in cIds) cAsse.Add((Curve)trans.GetObject(entityId, OpenMode.ForRead));
                    Point3d? ep = new Point3d(0,0,0);
                    // The polygon starts where travel starts: at the start point of a curve in
                    // normal direction, or at the end point of a reversed one.
                    if (cNormal[0]) ep = cAsse[0].StartPoint; else ep= cAsse[0].EndPoint;
                    Point3d startPointTangentPoly = ep.Value;
                    Curve firstEnt = cAsse[0];
                    LineSegment3d tanSeg = new LineSegment3d();
                    Vector3d fd1 = firstEnt.GetFirstDerivative(firstEnt.StartPoint);
                    Vector3d fd2 = Vector3d.XAxis;
                    // Add Points along axis
                    tanPoints.Add(ep.Value);tanPoints2.Add(ep.Value);
                    // Label specific tan point (PI1)
                    LabelCurveElements(tagvalues, showList, ep.Value, "Standard", thei, prec, pfx, labeledTangents );
                    labeledTangents++; tagvalues.Clear();
                    Boolean tag1 = false;
                    // lmidpt and tanV keep the midpoint and midpoint tangent of the last arc seen.
                    // A spiral that follows uses them when the accumulated turning passes π.
                    Point3d lmidpt = Point3d.Origin; Vector3d tanV = new Vector3d();
                    int contObjCl = 0; double curveLength = 0;
                    double totalTurningAngle = 0;
                    // The loop carries state across elements. tanSeg is the current polygon leg,
                    // and introPointTangent and outroPointTangent bound the current curve group,
                    // with Origin meaning "not set". totalTurningAngle sums the group's turning,
                    // and tagvalues collects rows for the next PI table.
                    foreach (Curve en in cAsse) { 
                        // The types are compared exactly, so subclasses do not match. A Polyline
                        // is handled as a transition curve whose parameters come from "DUCKPLAN"
                        // xdata.
                        if (((object)en).GetType() == typeof(Polyline)) {
                            ResultBuffer rb = ((DBObject)en).GetXDataForApplication("DUCKPLAN"); // get the entity extended data
                            fd1 = en.GetFirstDerivative(en.StartPoint);
                            fd2 = en.GetFirstDerivative(en.EndPoint);
                            // For a reversed element the end derivatives are swapped, so fd1 is
                            // the entry direction and fd2 the exit direction.
                            if (!cNormal[contObjCl]) {
                                Vector3d swapCv = fd2; fd2 = fd1; fd1 = swapCv;
                            }
                            double A = 0; double LH = 0; double R2 = 0; double LE = 0; double tauH = 0; double tauV = 0;
                            if (rb != null) {
                                // The second xdata item is a point whose X, Y and Z hold A, B and
                                // R2. For example, A=100, R2=200 and B=400 give LE=50, LH=25,
                                // tauH=0.125 and tauV=-0.03125. When B is 0, LH and tauV are both
                                // 0.
                                A = ((Point3d)(rb.AsArray()[1].Value)).X;
                                double B = ((Point3d)(rb.AsArray()[1].Value)).Y;
                                bool zero = B == 0 ? true : false;
                                R2 = ((Point3d)(rb.AsArray()[1].Value)).Z;
                                LE = A * A / R2; LH = zero ? 0 : A * A / B; tauH = LE / (2 * R2);
                                tauV = zero ? 0 : -1 * Math.Sign(A) * LH * LH / (2 * A * A);
                                // When xdata is present, the entry direction comes from the third
                                // xdata item and the exit direction is that vector rotated by
                                // tauH, against the sign of A.
                                fd1 = ((Point3d)rb.AsArray()[2].Value).GetAsVector();
                                fd2 = fd1.RotateBy(-1 * Math.Sign(A) * tauH, Vector3d.ZAxis);}
                            // The element's tangent point is where the entry tangent, turned by
                            // tauV, meets the exit tangent. When CsUtil.inters returns null, the
                            // chord midpoint is used instead.
                            ep = CsUtil.inters(en.StartPoint, en.StartPoint.Add(fd1.RotateBy(tauV, Vector3d.ZAxis)),
                            en.EndPoint, en.EndPoint.Add(fd2), false);
                            if (ep == null) ep = CsUtil.mid(en.StartPoint, en.EndPoint);
                            if(ep != null) tanPoints2.Add((Point3d)ep);
                            // On the first element the leg simply runs from the polygon start to
                            // this tangent point.
                            if (contObjCl == 0) tanSeg = new LineSegment3d(startPointTangentPoly, (Point3d)ep);
                            else if(((object)firstEnt).GetType() == typeof(Polyline) || contObjCl == cAsse.Count - 1) {
                                // When the group has turned more than π, an extra PI is placed
                                // first. It lies where the current leg meets the tangent at the
                                // last arc's midpoint, and it gets its own table and tangent
                                // lengths.
                                if(totalTurningAngle > Math.PI) {
                                    var inspt2 = CsUtil.inters(tanSeg.StartPoint, tanSeg.EndPoint, lmidpt, lmidpt.Add(tanV), false);
                                    tanPoints.Add((Point3d)inspt2);
                                    tanSeg = new LineSegment3d(lmidpt, lmidpt.Add(tanV));
                                    tagvalues.Add(new Tuple<string, double>("Turning angle", totalTurningAngle));
                                    tagvalues.Add(new Tuple<string, double>("Tangent", introPointTangent.DistanceTo((Point3d)inspt2)));
                                    tagvalues.Add(new Tuple<string, double>("Tangent", lmidpt.DistanceTo((Point3d)inspt2)));
                                    LabelCurveElements(tagvalues, showList, (Point3d)inspt2, "Standard", thei, prec, pfx, labeledTangents);
                                    // Every row from the last "Turning angle" onward is removed.
                                    // This also drops the center and coordinate rows that
                                    // LabelCurveElements appended, and leaves the element rows for
                                    // the PI that follows.
                                    labeledTangents++;  int taIdx = tagvalues.FindLastIndex(x => x.Item1 == "Turning angle");
                                    tagvalues.RemoveRange(taIdx, tagvalues.Count - taIdx);
                                    introPointTangent = lmidpt;
                                }
                                // The closing PI is where the current leg meets the line from this
                                // element's start to its tangent point. The next leg starts from
                                // that PI.
                                var inspt = CsUtil.inters(tanSeg.StartPoint, tanSeg.EndPoint, en.StartPoint, (Point3d)ep, false);
                                tanPoints.Add((Point3d)inspt);
                                tanSeg = new LineSegment3d((Point3d)inspt, (Point3d)ep);
                                tagvalues.Add(new Tuple<string, double>("Turning angle", totalTurningAngle));
                                tagvalues.Add(new Tuple<string, double>("Tangent", introPointTangent.DistanceTo(((Point3d)inspt))));
                                tagvalues.Add(new Tuple<string, double>("Tangent", outroPointTangent.DistanceTo(((Point3d)inspt))));
                                LabelCurveElements(tagvalues, showList, (Point3d)inspt, "Standard", thei, prec, pfx, labeledTangents);
                                labeledTangents++;
                                // The group is reset: Origin marks the intro point as unset, and
                                // the turning angle restarts at 0.
                                tagvalues.Clear();
                                introPointTangent = Point3d.Origin;
                                totalTurningAngle = 0;}
                            // The spiral's start opens a new group if none is open; otherwise it
                            // becomes the group's outro point.
                            if (introPointTangent == Point3d.Origin){ introPointTangent = en.StartPoint;} else{outroPointTangent = en.StartPoint;}
                            // The spiral adds tauH - |tauV| to the group's turning, which is 0.125
                            // - 0.03125 = 0.09375 in the example above.
                            tagvalues.Add(new Tuple<string, double>("A parameter", Math.Abs(A)));
                            tagvalues.Add(new Tuple<string, double>("Tau", tauH - Math.Abs(tauV)));
                            tagvalues.Add(new Tuple<string, double>("Length of transitional curve", LE - LH));
                            totalTurningAngle += tauH - Math.Abs(tauV);
                        }
                        else if(((object)en).GetType() == typeof(Arc)){
                            // For an arc, the outro is its exit end in travel direction. The intro
                            // is set only if the group has none, so consecutive curves share one
                            // intro.
                            outroPointTangent = cNormal[contObjCl] ? en.EndPoint : en.StartPoint;
                            if (introPointTangent == Point3d.Origin) introPointTangent = cNormal[contObjCl] ? en.StartPoint : en.EndPoint;
                            fd1 = cNormal[contObjCl] ? en.GetFirstDerivative(((Curve)en).StartPoint) : en.GetFirstDerivative(((Curve)en).EndPoint);
                            // The arc's own tangent point is the intersection of the tangents at
                            // its geometric start and end, whatever its travel direction.
                            ep = CsUtil.inters(en.StartPoint, en.StartPoint.Add(en.GetFirstDerivative(en.StartPoint)), en.EndPoint, en.EndPoint.Add(en.GetFirstDerivative(en.EndPoint)), false);
                            curveLength = ((Arc)en).Length; 
                            lmidpt = en.GetPointAtDist(0.5*curveLength); 
                            tanV = en.GetFirstDerivative(lmidpt);
                            if (ep != null) tanPoints2.Add((Point3d)ep);
                            // For arcs of π or more, the tangents at both ends are also
                            // intersected with the midpoint tangent, giving two more points in
                            // tanPoints2.
                            if (((Arc)en).TotalAngle >= Math.PI){
                                Point3d inspt1 = (Point3d)CsUtil.inters(en.StartPoint, en.StartPoint.Add(en.GetFirstDerivative(en.StartPoint)), lmidpt, lmidpt.Add(en.GetFirstDerivative(lmidpt)), false);
                                Point3d inspt2 = (Point3d)CsUtil.inters(en.EndPoint, en.EndPoint.Add(en.GetFirstDerivative(en.EndPoint)), lmidpt, lmidpt.Add(en.GetFirstDerivative(lmidpt)), false);
                                tanPoints2.Add(inspt1);
                                tanPoints2.Add(inspt2);
                            }

                            totalTurningAngle += ((Arc)en).TotalAngle;
                            tagvalues.Add(new Tuple<string, double>("Radius", ((Arc)en).Radius));
                            tagvalues.Add(new Tuple<string, double>("Theta", ((Arc)en).TotalAngle));
                            tagvalues.Add(new Tuple<string, double>("Length of circular curve", curveLength));
                            tagvalues.Add(new Tuple<string, double>("Cx", ((Arc)en).Center.X));
                            tagvalues.Add(new Tuple<string, double>("Cy", ((Arc)en).Center.Y));
                            if (contObjCl == 0) {
                                tanSeg = new LineSegment3d(startPointTangentPoly, (Point3d)ep);
                            } else if(((object)firstEnt).GetType() == typeof(Arc) || contObjCl == cAsse.Count - 1){
                                // Casting the result assumes the current leg and the
                                // outro-to-tangent-point line intersect; a null result would throw
                                // here.
                                Point3d tanq = (Point3d)CsUtil.inters(tanSeg.StartPoint, tanSeg.EndPoint, outroPointTangent, (Point3d)ep, false);
                                tanPoints.Add((Point3d)tanq);
                                tanSeg = new LineSegment3d((Point3d)tanq, (Point3d)ep);
                                // If the tangent point coincides with the new PI, the leg would
                                // have zero length. It is pointed at the arc start instead, so
                                // later intersections still have a direction.
                                if (tanSeg.Length == 0) tanSeg = new LineSegment3d((Point3d)tanq, en.StartPoint);
                                tagvalues.Add(new Tuple<string, double>("Turning angle", totalTurningAngle));
                                tagvalues.Add(new Tuple<string, double>("Tangent", introPointTangent.DistanceTo(((Point3d)tanq))));
                                tagvalues.Add(new Tuple<string, double>("Tangent", outroPointTangent.DistanceTo(((Point3d)tanq))));
                                LabelCurveElements(tagvalues, showList, (Point3d)tanq, "Standard", thei, prec, pfx, labeledTangents);
                                labeledTangents++;
                                tagvalues.Clear();
                                introPointTangent = Point3d.Origin;
                                totalTurningAngle = 0;
                            } 
                        }
                        else if(((object)en).GetType() == typeof(Line)){
                            Line aline = (Line)en;
                            fd1 = en.GetFirstDerivative(en.StartPoint);
                            // A line's tangent point is simply its exit end in travel direction.
                            if (cNormal[contObjCl]){ep = new Point3d(en.EndPoint.X, en.EndPoint.Y, en.EndPoint.Z);tanPoints2.Add(en.EndPoint);} 
                            else{ep = new Point3d(en.StartPoint.X, en.StartPoint.Y, en.StartPoint.Z);tanPoints2.Add(en.StartPoint);
                            }
                            if (contObjCl == 0){tanSeg = new LineSegment3d(startPointTangentPoly, (Point3d)ep);
                            }else if (!(tanSeg.IsColinearTo(new LineSegment3d(aline.StartPoint, aline.EndPoint)))){
                                var tanq = CsUtil.inters(tanSeg.StartPoint, tanSeg.EndPoint, aline.StartPoint, aline.EndPoint, false);
                                tanPoints.Add((Point3d)tanq);
                                tanSeg = new LineSegment3d((Point3d)tanq, CsUtil.mid(aline.StartPoint, aline.EndPoint));
                                tagvalues.Add(new Tuple<string, double>("Turning angle", totalTurningAngle));
                                tagvalues.Add(new Tuple<string, double>("Tangent", introPointTangent.DistanceTo(((Point3d)tanq))));
                                tagvalues.Add(new Tuple<string, double>("Tangent", outroPointTangent.DistanceTo(((Point3d)tanq))));
                                LabelCurveElements(tagvalues, showList, (Point3d)tanq, "Standard", thei, prec, pfx, labeledTangents);
                                labeledTangents++;
                                tagvalues.Clear();
                                introPointTangent = Point3d.Origin;
                                totalTurningAngle = 0;
                            }
                        }
                        // From here on firstEnt refers to the previous element, which the closing
                        // tests above read.
                        firstEnt = en;
                        contObjCl++;
                    }
                    // The polygon ends at the exit end of the last element. Its table shows
                    // whatever element rows are still open in tagvalues.
                    ep = cNormal[cNormal.Count - 1] ? cAsse[cAsse.Count - 1].EndPoint : cAsse[cAsse.Count - 1].StartPoint;
                    tanPoints.Add((Point3d)ep);
                    tanPoints2.Add((Point3d)ep);
                    LabelCurveElements(tagvalues, showList, (Point3d)ep, "Standard", thei, prec, pfx, labeledTangents);
                    labeledTangents++;
                    trans.Commit();
                }
                // Every table placed above was paired with one tanPoints entry in the same order,
                // so numbering blocks from T0 again matches each block to its table.
                LabelPIsOnTangentPolygon(tanPoints, pfx, T0, thei);
            } finally { curlock.Dispose(); }
        }
        /// <summary>
        /// tanPol holds the polygon vertices in order, and scale is the text height passed from the
        /// caller.
        /// </summary>
        public static void LabelPIsOnTangentPolygon(List<Point3d> tanPol, string pfx, int T0, double scale){
            var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // Find the block's recId to use in creating the new inserts
            if (tanPol.Count < 2) return;
            // This gets the "PI" block definition id from BellaVan, passing the drawing folder
            // read from DWGPREFIX; every insert uses that id.
            ObjectId piblockid = BellaVan.BellaVan.RegisterBlockDef("PI", Application.GetSystemVariable("DWGPREFIX").ToString());

            int labeledTangents = T0;
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction()){
                BlockTableRecord localDrawing = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                BlockTableRecord pi = (BlockTableRecord)trans.GetObject(piblockid, OpenMode.ForRead);
                // At the two ends, both angles use the single adjacent leg. At inner vertices,
                // angle1 follows the incoming leg and angle2 the outgoing leg.
                for (int i = 0; i < tanPol.Count; i++){
                    Point3d p = tanPol[i];
                    double angle1 = 0; double angle2 = 0;
                    if (i == 0){angle2 = CsUtil.angle(p, tanPol[i + 1]);
                        angle1 = angle2;
                    }else if (i == tanPol.Count - 1){
                        angle2 = CsUtil.angle(tanPol[i - 1], p);
                        angle1 = angle2;
                    }else{
                        angle1 = CsUtil.angle(tanPol[i - 1], p);
                        angle2= CsUtil.angle(p, tanPol[i + 1]);}
                    BlockReference blkRef = new BlockReference(p, piblockid);
                    // The block scale is the text height divided by 2.2, so a text height of 2.2
                    // gives scale 1.
                    blkRef.ScaleFactors = new Scale3d(scale / 2.2);
                    localDrawing.AppendEntity(blkRef);
                    trans.AddNewlyCreatedDBObject(blkRef, true);
                    // Walk through the Attribute collection of the block
                    if(pi.HasAttributeDefinitions) {
                        // Every attribute definition receives the same text, the prefix plus the
                        // running number, so pfx "T" at number 3 gives "T3".
                        foreach (ObjectId id in pi) {
                            DBObject obj = trans.GetObject(id, OpenMode.ForRead);
                            if (obj.GetType() == typeof(AttributeDefinition)) {
                                // Create a non-const attribute reference
                                AttributeReference ar = new AttributeReference();
                                ar.SetAttributeFromBlock((AttributeDefinition)obj, blkRef.BlockTransform);
                                String attrStr = pfx + labeledTangents; 
                                ar.TextString = attrStr;
                                // Add the attribute reference to the block reference
                                ObjectId arId = blkRef.AttributeCollection.AppendAttribute(ar);
                                // Add the attribute reference to the transaction
                                trans.AddNewlyCreatedDBObject(ar, true);
                            }
                        }
                    }
                    // Dynamic properties are set by position: property 0 gets the incoming angle
                    // plus π/2, and property 2 gets the outgoing angle. This depends on the
                    // property order in the block definition.
                    if (blkRef.IsDynamicBlock){
                        DynamicBlockReferencePropertyCollection updatePropVals = blkRef.DynamicBlockReferencePropertyCollection;
                        // SET ANGLE BASED ON FORWARD & PREVIOUS TANGENT
                        updatePropVals[0].Value = angle1 + 1.5707963267948966;
                        updatePropVals[2].Value = angle2 ;
                    }
                    blkRef.RecordGraphicsModified(true);
                    labeledTangents++;
                }
                trans.Commit();
            }
        }
        /// <summary>
        /// dataList is changed in place, because center and coordinate rows are appended to it. The
        /// method appends a new Table to the current space and returns it.
        /// </summary>
        public static Table LabelCurveElements(List<Tuple<string, double>> dataList, List<Tuple<string, string>> ShowData, Point3d inspt, string stil, double textHeight, int precision, string pfx, int Teme){
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Table tbl;
                // A "Radius" row requires "Cx" and "Cy" rows, since Find returns null otherwise.
                // The radial distance is the PI-to-center distance minus R, so 120 from center
                // with R 100 gives 20.
                Tuple<string, double> t = dataList.Find(x => x.Item1 == "Radius");
                if (t != null){double R = t.Item2;
                    Point3d Co = new Point3d(dataList.Find(x => x.Item1 == "Cx").Item2, dataList.Find(x => x.Item1 == "Cy").Item2, 0);
                    dataList.Add(new Tuple<string, double>("Radial distance", inspt.DistanceTo(Co) - R));
                    dataList.Add(new Tuple<string, double>("Center point coordinates - X", Co.X));
                    dataList.Add(new Tuple<string, double>("Center point coordinates - Y", Co.Y));
                }
                // The PI coordinate rows are always appended last, so they come last among the
                // table rows that are kept.
                dataList.Add(new Tuple<string, double>("Tangent PI coordinates - X", inspt.X));
                dataList.Add(new Tuple<string, double>("Tangent PI coordinates - Y", inspt.Y));
                tbl = new Table();
                TableStyle tblElements = new TableStyle();
                bool styleExists = false;
                using (Transaction t1 = doc.Database.TransactionManager.StartTransaction())
                {
                    DBDictionary styleDict = (DBDictionary)t1.GetObject(doc.Database.TableStyleDictionaryId, OpenMode.ForRead);
                    DbDictionaryEnumerator enumerator = styleDict.GetEnumerator();
                    // The dictionary is scanned until a style named stil is found; without a
                    // match, the database's current table style is used.
                    while (!styleExists && enumerator.MoveNext())
                    {
                        tblElements = (TableStyle)t1.GetObject(enumerator.Current.Value, OpenMode.ForRead);
                        if (tblElements.Name == stil) styleExists = !styleExists;
                    }
                }
                if (styleExists) tbl.TableStyle = tblElements.ObjectId;
                else tbl.TableStyle = doc.Database.Tablestyle; // default value

                using (Transaction trans = doc.Database.TransactionManager.StartTransaction()){
                    // The layout scales with text height h: the table sits 5h to the right of the
                    // point, rows are 2.25h and the column is 14h. For h=2 that gives 10, 4.5 and
                    // 28.
                    tbl.Position = inspt.Add(new Vector3d(5 * textHeight, 0, 0));
                    double rHeight = textHeight * 2.25;
                    double cWidth = 14 * textHeight;
                    tbl.SetRowHeight(rHeight);
                    tbl.SetColumnWidth(cWidth);
                    Autodesk.AutoCAD.DatabaseServices.Cell header = tbl.Cells[0, 0];
                    header.Style = "Title"; header.TextHeight = textHeight * 1.15; header.Alignment = CellAlignment.MiddleCenter;
                    header.Value = pfx + Teme;
                    header.ToolTip = "Point of Intersection: PI" + Teme;
                    int i = 0;
                    List<Tuple<string, int>> DoubleList = new List<Tuple<string, int>>();
                    // A row is kept only if its description matches a show entry exactly, or
                    // matches it with a " - X" or " - Y" suffix. For a " - Y" match, ind=1 picks
                    // the part after ';' in a legend like "X;Y". Unmatched rows are skipped.
                    foreach (Tuple<string, double> p in dataList){
                        int ind = 0;
                        int one = ShowData.FindIndex(x => x.Item1 == p.Item1);
                        int index = ShowData.FindIndex(x => x.Item1 == p.Item1);
                        if (one == -1){ // If it does not find the whole description
                            if (ShowData.FindIndex(x => x.Item1 + " - X" == p.Item1) != -1){
                                index = ShowData.FindIndex(x => x.Item1 + " - X" == p.Item1);
                            }else if (ShowData.FindIndex(x => x.Item1 + " - Y" == p.Item1) != -1){
                                index = ShowData.FindIndex(x => x.Item1 + " - Y" == p.Item1);
                                ind = 1;
                            }else{continue;}
                        }
                        // Repeated legends are numbered. For the second "Tg", the earlier cell's
                        // text gets "Tg" replaced by "Tg1" and the new row is "Tg2"; a third
                        // becomes "Tg3".
                        int quant = DoubleList.FindAll(x => x.Item1 == ShowData[index].Item2).Count;
                        string xy = quant == 0 ? "" : (quant + 1).ToString();
                        if (quant == 1){ // update first description
                            Tuple<string, int> element = DoubleList.Find(x => x.Item1 == ShowData[index].Item2);
                            Autodesk.AutoCAD.DatabaseServices.Cell mod = tbl.Cells[element.Item2, 0];
                            string val = (string)mod.Value;
                            mod.Value = val.Replace(element.Item1, (element.Item1 + "1"));
                        }
                        string leg = ShowData[index].Item2 + xy;
                        if (ShowData[index].Item2.Contains(";")) leg = ShowData[index].Item2.Split(';')[ind];
                        // The value is formatted with prec decimals, so precision 3 shows 12.34567
                        // as "12.346".
                        string val2 = string.Format("{0:F" + precision + "}", p.Item2);
                        // The turning angle is converted from radians to truncated degrees,
                        // minutes and seconds. For example, 0.5 rad is 28.6479°, giving 28°38'52".
                        if (p.Item1 == "Turning angle") {
                            double anglemin1 = 0; double angles1 = 0; double preval = 0;
                            double ndeg1 = 0; double nmin1 = 0; double nsec1 = 0, nmsec1 = 0;

                            double temes1 = p.Item2 * 180 / 3.1415926535;
                            
                            // Minute is equal to 1/60 of degree (0° 1' = 1/60 °)
                            // Second is equal to 1/3600 of degree (3600" = 1°)

                            anglemin1 = (temes1 - Math.Floor(temes1)) * 60.0; angles1 = (anglemin1 - Math.Floor(anglemin1)) * 60.0;
                            
                            preval = (angles1 - Math.Floor(angles1)) * 10;
                            
                            anglemin1 = Math.Floor(anglemin1); angles1 = Math.Floor(angles1); preval = Math.Floor(preval);

                            ndeg1 = Math.Floor(temes1); nmin1 = anglemin1; nsec1 = angles1;

                            val2 = string.Format("{0}°{1}'{2}\"", Math.Floor(temes1), nmin1, nsec1);
                        }
                            // Each kept row goes at the bottom of the table, and its legend and
                            // row index are recorded so a later duplicate can rename it.
                            tbl.InsertRows(tbl.Rows.Count, rHeight, 1);
                            Autodesk.AutoCAD.DatabaseServices.Cell cell = tbl.Cells[tbl.Rows.Count - 1, 0];
                            cell.Style = "Data"; cell.TextHeight = textHeight;
                            cell.Value = leg + "=" + val2;
                            DoubleList.Add(new Tuple<string, int>(ShowData[index].Item2, tbl.Rows.Count - 1));
                    }
                    // The finished table is added to the current space and committed in this
                    // transaction.
                    BlockTableRecord btr = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    btr.AppendEntity(tbl);
                    trans.AddNewlyCreatedDBObject(tbl, true);
                    trans.Commit();
                }
                return tbl;
            }
        }
    }
