using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using ISCs = Autodesk.AutoCAD.DatabaseServices.SymbolUtilityServices;
using ADB = Autodesk.AutoCAD.DatabaseServices;
using AGI = Autodesk.AutoCAD.Geometry;
using AAE = Autodesk.AutoCAD.Runtime;
using AEI = Autodesk.AutoCAD.EditorInput;
using ACA = Autodesk.AutoCAD.ApplicationServices;
using AEI_2 = Autodesk.AutoCAD.Internal;
using AAE_2 = Autodesk.AutoCAD.ApplicationServices;
using AppServ = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using LorraLix;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Windows;
using System.Text.RegularExpressions;

namespace LorraLix
{
	public partial class CSModel
    {
        /// <summary>
        /// Builds the section as plain lines measured from a picked alignment point. X of each
        /// result is the sideways offset and Y is the height. Arcs and circles are broken into
        /// lines first. Returns null if any prompt is cancelled. ftList is always replaced, and it
        /// stays empty when no feature point is picked.
        /// </summary>
        public static List<Line> GetRelativeLineList(ref List<Point3d> ftList)
        {
            AEI.PromptPointResult ppr;
            Point3d pt;
            // Gets the current document
            ACA.Document acDoc = Application.DocumentManager.MdiActiveDocument;

            // Only lines, circles and arcs can be selected. Any entity that is not an Arc or
            // Circle is read as a Line below, so this filter keeps that cast valid.
            SelectionFilter filteredLines = new SelectionFilter(new TypedValue[]{
                        new TypedValue((int)DxfCode.Operator, "<OR"), new TypedValue((int)DxfCode.Start, "LINE"),
                        new TypedValue((int)DxfCode.Start,"CIRCLE"),
                        new TypedValue((int)DxfCode.Start,"ARC"), new TypedValue((int)DxfCode.Operator, "OR>") });

            PromptSelectionOptions pOpt = new PromptSelectionOptions();
            pOpt.MessageForAdding = "\nSelect section lines";
            PromptSelectionResult pRes = acDoc.Editor.GetSelection(filteredLines);

            // If the selection is successful continue ...
            if (pRes.Status != PromptStatus.OK)
                return null;
            SelectionSet skSet = pRes.Value;

            ObjectId[] objIDs = new ObjectId[] { };
            if (skSet.Count != 0)
                objIDs = skSet.GetObjectIds();

            PromptPointOptions ppo = new PromptPointOptions("\nPick alignment point");
            ppo.AllowNone = true;
            ppr = acDoc.Editor.GetPoint(ppo);
            if (ppr.Status != PromptStatus.OK)
                return null;

            pt = ppr.Value;

            List<Line> selLines = new List<Line>();

            // Start a transaction
            ObjectIdCollection AllLines = new ObjectIdCollection();
            using (Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord acBlkTblRec;
                acBlkTblRec = acTrans.GetObject(acDoc.Database.CurrentSpaceId,
                 OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId st in objIDs)
                {
                   Curve curve1= acTrans.GetObject(st, OpenMode.ForRead) as Curve;

                    if (curve1.GetType() == typeof(Arc))
                    {
                    var cir = acTrans.GetObject(st, OpenMode.ForRead) as Arc;
                    // The angle is passed in radians: -15 * PI / 180 is -15 degrees.
                    var lines = CSModel.ArcToLines(cir, -15 * Math.PI / 180);
                    var lines2 = lines.Select(x =>
                    {
                        var res = x;
                        var l = new Line();
                        // GetVectorTo gives the point minus pt, so coordinates become relative to
                        // the alignment point. With pt (10,5) and a start point (13,7), the result
                        // is (3,2): 3 units sideways and 2 up.
                        l.StartPoint = new Point3d(pt.GetVectorTo(x.StartPoint).ToArray());
                        l.EndPoint = new Point3d(pt.GetVectorTo(x.EndPoint).ToArray());
                        l.Layer = x.Layer;
                        l.Color = x.Color;
                        return Tuple.Create(res, l);
                    }).Select(a=>a.Item2).ToArray();

                    selLines.AddRange(lines2);
                }
                    else
                        if (curve1.GetType() == typeof(Circle))
                {
                    var cir = acTrans.GetObject(st, OpenMode.ForRead) as Circle;
                    var lines = CSModel.CircleToLines(cir, -15 * Math.PI / 180);
                    var lines2 = lines.Select(x =>
                    {
                        var res = x;
                        var l = new Line();
                        l.StartPoint = new Point3d(pt.GetVectorTo(x.StartPoint).ToArray());
                        l.EndPoint = new Point3d(pt.GetVectorTo(x.EndPoint).ToArray());
                        l.Layer = x.Layer;
                        l.Color = x.Color;
                        return Tuple.Create(res, l);
                    }).Select(a => a.Item2).ToArray();

                    selLines.AddRange(lines2);
                }
                else
                {
                    var Ln = acTrans.GetObject(st, OpenMode.ForRead) as Line;
                    var newLn = new Line(new Point3d(pt.GetVectorTo(Ln.StartPoint).ToArray()), new Point3d(pt.GetVectorTo(Ln.EndPoint).ToArray()));
                    newLn.Layer = Ln.Layer;
                    newLn.Color = Ln.Color;

                    selLines.Add(newLn);
                }
               
                }
                acTrans.Commit();
            }
            ftList = new List<Point3d>();
            ppo = new PromptPointOptions("\nPick featureline point(s), press Enter when done");
            ppo.AllowNone = true;
            ppr = acDoc.Editor.GetPoint(ppo);

            // Enter at the first prompt gives None, which is accepted and means no feature points.
            // Any other status cancels the command.
            if (ppr.Status != PromptStatus.OK && ppr.Status != PromptStatus.None)
                return null;

            while (ppr.Status == PromptStatus.OK)
            {
                Point3d ppr2 = ppr.Value;
                // Feature points use the same relative frame as the section lines. This lets them
                // be placed along the path with the same offset and height rules.
                ppr2 = new Point3d(pt.GetVectorTo(ppr2).ToArray());
                ftList.Add(ppr2);
                ppo.AllowNone = true;
                ppr = acDoc.Editor.GetPoint(ppo);
            }
            
            return selLines;
        }

        [CommandMethod("MODELER")]
        public void PointByPointModel()
        {
            // Gets the current document
            ACA.Document acDoc = Application.DocumentManager.MdiActiveDocument;
            RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_Featureline");
            TypedValue[] typedValueList = new TypedValue[2] {
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_Featureline"),
                new TypedValue((int)DxfCode.ExtendedDataAsciiString, "FLINE_MODEL")};

            var ftList = new List<Point3d>();

            var lines = GetRelativeLineList(ref ftList);
            if (lines == null)
                return;
            ObjectIdCollection faces = new ObjectIdCollection();
            var temp = true;
            var lastround = false;

            // A copy of lines, so index i in LastLines matches lines[i]. Each entry holds that
            // section line as it was placed at the previous path point.
            List<Line> LastLines = new List<Line>(lines);
            List<List<Point3d>> LastPoints = new List<List<Point3d>>(ftList.Count);

            Vector3d vec;
            Point3d pt;

            List<Point3d> pts = new List<Point3d>();
            PromptPointOptions ppo = new PromptPointOptions("\nStarting point");
        
            var point = acDoc.Editor.GetPoint(ppo);
            if (point.Status != PromptStatus.OK)
                return;

            int count = 0;
            Point3d last = Point3d.Origin;
            do
            {
                // A non-OK result from the Next point prompt ends input. One final pass then runs
                // at the last picked point, using the direction of the last segment. With the
                // starting point alone there is no segment, so nothing is built.
                if (point.Status != PromptStatus.OK)
                {
                    if (pts.Count < 2) return;
                    pt = last;
                    lastround = true;
                }
                else
                {
                    pts.Add(point.Value);
                    pt = point.Value;
                }
                
                //Vector and distance
                double dist = 1; //multiplier
                if (!lastround)
                {
                    // From the third pick on, the section sits at the previous point. There it is
                    // aligned with the bisector of the incoming and outgoing segments.
                    if (count != 0 && count != 1)
                    {
                        //if not first or last point
                        var sec = pts[count - 2];
                        var fir = sec.GetVectorTo(pts[count - 1]).GetNormal();
                        sec = pts[count - 1];
                        var seco = sec.GetVectorTo(pt).GetNormal();
                        //Vectors of the points
                        vec = new Vector3d((fir.X + seco.X), (fir.Y + seco.Y), 0).GetNormal();
                        //Middle vector between previous and next
                        var ang = fir.GetAngleTo(seco);
                        //Angle between vectors
                        dist = 1 / Math.Cos(0.5 * ang);
                        //Mulltiplier to correct model on sharp corners
                    }
                    else
                    if (count == 1)
                    {
                        var sec = pts[0];
                        vec = sec.GetVectorTo(pt).GetNormal();
                        //No middle vector, just perpendicular to next point
                        vec = new Vector3d(vec.X, vec.Y, 0).GetNormal();
                    }
                    else
                        vec = Vector3d.XAxis;
                    //Nothing will happen, vectors don't count on first point 
                }
                else
                {
                    var sec = pts[pts.Count - 2];
                    vec = sec.GetVectorTo(pts.Last()).GetNormal();
                    vec = new Vector3d(vec.X, vec.Y, 0).GetNormal();
                }
                
                //Last last round needs a vector
                int i = 0;
                // The first pass only records the starting point. Geometry starts once a second
                // point gives a direction.
                if (!temp)
                {
                    // The section is placed one point behind the pick, because the bisector at a
                    // point needs the next point. On the final pass count equals pts.Count, so
                    // this is the last picked point. At count 1 pt stays the second pick. There
                    // only LastLines is seeded at pts[0], and no face is built.
                    if (count != 1)
                        pt = pts[count - 1];
                    //pt gets value of previous for 3D surface, using temp/buffer point
                    
                    foreach (var line in lines)
                    {
                        //Checks all lines from reference alignment
                        
                        var p1 = (line.StartPoint.X) * dist;
                        //Line start.x is distance and pushed to vec.rotateby pi
                        var p2 = line.StartPoint.Y;
                        //Line start.y is height on Z
                        var p3 = (line.EndPoint.X) * dist;
                        //line end.x is distance to vec.rotateby
                        var p4 = line.EndPoint.Y;
                        //line end.y is height on Z

                        var sp = pt + (vec.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis) * p1) + (Vector3d.ZAxis * p2);
                        //end point nextpoint + ( rotate previous vector pi 90 degrees * linestart,x + pushed on Z axis with linestart.y )
                        var np = pt + (vec.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis) * p3) + (Vector3d.ZAxis * p4);
                        //Same for the line end
                        var p0 = (count != 1) ? LastLines[i].StartPoint : ((pts[0] + (vec.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis) * p1) + (Vector3d.ZAxis * p2)));
                        //On the second point the start is placed at the first point, otherwise the previous line is used.
                        var ep = (count != 1) ? LastLines[i].EndPoint : (pts[0] + (vec.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis) * p3) + (Vector3d.ZAxis * p4));
                        //On the second point the end is placed at the first point, otherwise the previous line is used.

                        
                        if (count > 1)
                        {
                            using (Transaction ppcap = acDoc.Database.TransactionManager.StartTransaction())
                            {
                                BlockTableRecord acBlkTblRec;



                                acBlkTblRec = ppcap.GetObject(acDoc.Database.CurrentSpaceId,
                                 OpenMode.ForWrite) as BlockTableRecord;

                                //Creates face between last and next 
                                // Add the new object to the block table record and the transaction
                                Face newFace = new Face(p0
                                   , ep
                                   , np, np, true, true, true, false);
                                newFace.Layer = lines[i].Layer;
                                newFace.Color = lines[i].Color;

                                // Every face is tagged with the ELRILOR_Featureline app. That
                                // name is registered at the start of the command, because XData
                                // needs a registered app.
                                newFace.XData = new ResultBuffer(typedValueList);
                                acBlkTblRec.AppendEntity(newFace);
                                ppcap.AddNewlyCreatedDBObject(newFace, true);
                                faces.Add(newFace.ObjectId);

                                //Creates next boundary
                                newFace = new Face
                                (sp,
                                np,
                                p0, p0, true, false, true, true);
                                newFace.Layer = lines[i].Layer;
                                newFace.Color = lines[i].Color;
                                newFace.XData = new ResultBuffer(typedValueList);
                                acBlkTblRec.AppendEntity(newFace);
                                ppcap.AddNewlyCreatedDBObject(newFace, true);
                                faces.Add(newFace.ObjectId);

                                ppcap.Commit();
                            }
                        }
                        
                        
                        // The placed line is kept as the starting edge for the next segment's
                        // faces.
                        if (count == 1)
                            LastLines[i] = new Line(p0, ep);
                        else LastLines[i] = new Line(sp, np);

                        i++;

                        //LastLines go in a cyclic loop, each line of the reference alignment is used as a variable for both the next and last point, so it can change for each iteration.
                        //There has to be as many lines as the reference alignment's elements
                    }
                }

                if (!temp)
                {
                    for (int k = 0; k < ftList.Count; k++)
                    {
                        //featurelines
                        var pfl = ftList[k];
                        //pfl takes points of featureline

                        

                        if (count == 1)
                        {
                            // One vertex list per feature point, created on first use and indexed
                            // like ftList. At count 1 only the vertex at the first point is added;
                            // the second point gets its vertex on the bisector at the next pass.
                            if (LastPoints.Count <= k) LastPoints.Add(new List<Point3d>());
                            var ll = LastPoints[k];
                            var ep = pts[0] + (vec.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis) * (pfl.X*dist)) + (Vector3d.ZAxis * pfl.Y);
                            ll.Add(ep);
                            //Goes through all points of the featureline such as the referencec alignment
                        }
                        //if ll.count is bigger than k, the first cycle has passed and it will keep going into the else, accumlating both pl and ll into the list from Alignment
                            
                        if (LastPoints.Count <= k) LastPoints.Add(new List<Point3d>());
                        var pl = LastPoints[k];
                        // Same placement as the section lines. The offset is scaled by dist, so
                        // feature points follow the widened section at corners.
                        var sp = pt + (vec.RotateBy(-Math.PI / 2.0, Vector3d.ZAxis) * (pfl.X*dist)) + (Vector3d.ZAxis * pfl.Y);
                        if (count != 1) pl.Add(sp);
                    }
                
                }
                    
                // From here on, every pass builds geometry.
                temp = false;
                last = pt;
                count++;
                if (!lastround)
                {
                    ppo = new PromptPointOptions("\nNext point");
                    ppo.AllowNone = true;
                    point = acDoc.Editor.GetPoint(ppo);
                }
            }
            while (!lastround);
            using (Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord acBlkTblRec;

                acBlkTblRec = acTrans.GetObject(acDoc.Database.CurrentSpaceId,
                 OpenMode.ForWrite) as BlockTableRecord;

                foreach (var l in LastPoints)
                {
                    // Builds one open 3D polyline per feature point, running through its placed
                    // vertices in pick order.
                    Polyline3d newPolyline = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(l.ToArray()), false);


                    acBlkTblRec.AppendEntity(newPolyline);
                    acTrans.AddNewlyCreatedDBObject(newPolyline, true);
                }
                // The group is added under the key "*", and only the faces are appended; the
                // feature polylines stay outside it.
                string model2dPolylines_group_name = "CS__FeaturelineModel;";
                DBDictionary modelPolyline_group_dict = (DBDictionary)acTrans.GetObject(acDoc.Database.GroupDictionaryId, OpenMode.ForWrite);
                ADB.Group modelPolyline_group = new ADB.Group(model2dPolylines_group_name, true);

                modelPolyline_group_dict.SetAt("*", modelPolyline_group);
                modelPolyline_group.Append(faces);
                acTrans.AddNewlyCreatedDBObject(modelPolyline_group, true);
                // The app must be registered before XData with this name is set on the group.
                RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_FeaturelineSurface");
                string source = "ELRILOR_FeaturelineSurface";
                string data = "FEATURELINE";
                ResultBuffer rb = new ResultBuffer(
               new TypedValue((int)DxfCode.ExtendedDataRegAppName, source),
               new TypedValue((int)DxfCode.ExtendedDataAsciiString, "FeaturelineModel" ));

                modelPolyline_group.XData = rb;
                // The buffer is released once it has been assigned to the group.
                rb.Dispose();
                

                acTrans.Commit();
            }

}
}
}
