/*
 * Places labelled block references at the key points of a stored alignment and collects them into
 * one group. Each overload of LabelElementPoints reads the alignment's element list from
 * PlanCommand.GetHclFromXrecord, resolves each handle to an arc or polyline, and inserts a block
 * whose attributes carry the point's name. Labels are written in an open-close transaction, then a
 * second transaction builds an anonymous group tagged with the alignment name as XData. The
 * document stays locked for the whole run. IpSRPS and IpSRPS074 are separate helpers that turn a
 * radius ratio into a value clamped between 2.5 and a given maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using BellaVan;

namespace RalveTro
{
   public partial class CSAlignment
   {
        /// <summary>
        /// Labels start, end and middle points of arcs and the start point of XData-bearing
        /// polylines, with texts looked up in dict under the keys TransitionalStart,
        /// TransitionalEnd, CurveStart, CurveEnd and CurveMiddle. Where a polyline label would fall
        /// on the same spot as a previous TransitionalEnd label, the previous label's text is
        /// extended instead of adding a second block.
        /// </summary>
        public static void LabelElementPoints(string osovina, string blockDefName, double tHeight, Dictionary<string, string> dict)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // The document stays locked until the end of the method so the database can be
            // changed. It is released even when an exception is caught and reported below.
            DocumentLock acLckDoc = doc.LockDocument();
            
            // TryGetValue writes null when a key is missing, so these empty initial values are
            // replaced by null for any name not supplied in dict.
            string rdStartNameD = "", rdEndNameD = "", rdStartNameK = "", rdEndNameK="", rdMiddleNameK="";
            dict.TryGetValue("TransitionalStart", out rdStartNameD);
            dict.TryGetValue("TransitionalEnd", out rdEndNameD);
            dict.TryGetValue("CurveStart", out rdStartNameK);
            dict.TryGetValue("CurveEnd", out rdEndNameK);
            dict.TryGetValue("CurveMiddle", out rdMiddleNameK);

            // The block definition is looked up or registered using the folder of the current
            // drawing (DWGPREFIX), and its id is reused for every insert. This call sits outside
            // the try, so a failure here is not reported through the catch below.
            ObjectId btrId = BellaVan.BellaVan.RegisterBlockDef(blockDefName, Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("DWGPREFIX").ToString());
            try
            {
                // Each entry is read as a string array: handle in hex, start station, end station,
                // and direction "F" or "B".
                List<string[]> listTH = PlanCommand.GetHclFromXrecord(osovina);
                double scaleFactor = tHeight;
                ObjectIdCollection opcLabelsToGroup = new ObjectIdCollection();

                // Any exception inside this using block ends it without Commit, so none of the
                // labels from this run are kept; the catch then prints the message.
                using (Transaction tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                {
                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    // Labels go into whichever space is current when the command runs.
                    BlockTableRecord btr=(BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    // lastLabel and LLoc carry the last label that may be merged with the next
                    // element's start label, and where it was placed.
                    ObjectId lastLabel = ObjectId.Null;
                    Point3d LLoc = Point3d.Origin;
                    foreach (string[] th in listTH)
                    {
                        Vector3d dirStart = Vector3d.XAxis, dirEnd = Vector3d.XAxis, dirMiddle = Vector3d.XAxis;
                        string handle = th[0];
                        // The handle string is parsed as base 16; for example "1A3" becomes 419.
                        long numberHandle = Convert.ToInt64(handle, 16);
                        Handle objHandle = new Handle(numberHandle);
                        // Passing false means the id is only looked up, not created, for a handle
                        // that is not in the database.
                        ObjectId objId = db.GetObjectId(false, objHandle, 0);
                        double stationStart = double.Parse(th[1]);
                        double stationEnd = double.Parse(th[2]);
                        string direction = th[3];
                        // An element that is not a Curve makes this cast throw, which aborts the
                        // whole run through the catch.
                        Curve ent = (Curve)tr.GetObject(objId, OpenMode.ForRead);
                        Point3d sPoint, ePoint;
                        Point3d middlePoint = Point3d.Origin;
                        bool plus = true;
                        short count = 0;
                        string rdNameStart = "", rdNameEnd = "", rdNameMiddle = "";

                        sPoint = ent.StartPoint;
                        ePoint = ent.EndPoint;
                        // For "B" the end points are swapped so the start label goes where the
                        // alignment enters the element.
                        if (direction == "B")
                        {
                            ePoint = ent.StartPoint;
                            sPoint = ent.EndPoint;
                        }

                        // The match is on the exact runtime type; anything other than Arc or
                        // Polyline is skipped by the continue below.
                        if (ent.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Arc))
                        {
                            rdNameStart = rdStartNameK;
                            rdNameEnd = rdEndNameK;
                            rdNameMiddle = rdMiddleNameK;
                            // The midpoint is taken at the average of the end parameters; for an
                            // arc running from parameter 0 to pi/2 this is the point at pi/4.
                            middlePoint = ent.GetPointAtParameter((ent.GetParameterAtPoint(ent.EndPoint) + ent.GetParameterAtPoint(ent.StartPoint)) * 0.5);
                            // Negating the centre-to-point vector gives a direction from the label
                            // point towards the arc centre, which sets the block's rotation.
                            dirStart = ((Autodesk.AutoCAD.DatabaseServices.Arc)ent).Center.GetVectorTo(sPoint).Negate();
                            dirEnd = ((Autodesk.AutoCAD.DatabaseServices.Arc)ent).Center.GetVectorTo(ePoint).Negate();
                            dirMiddle = ((Autodesk.AutoCAD.DatabaseServices.Arc)ent).Center.GetVectorTo(middlePoint).Negate();

                            // count adds pi to the rotation, flipping the label; arcs in direction
                            // "F" are flipped.
                            if (direction == "F")
                            {
                                count = 1;
                            }
                        }
                        else if (ent.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Polyline))
                        {
                            // A polyline without XData stops the loop entirely; labels created for
                            // earlier elements are still committed.
                            if (ent.XData == null)
                                break;
                            // A polyline carries only one label, named as a transition start for
                            // "F" and as a transition end for "B".
                            rdNameStart = direction == "F" ? rdStartNameD : rdEndNameD;
                            // The label point is reset to the polyline's own StartPoint, so the
                            // "B" swap above has no effect on where it goes.
                            sPoint = ent.StartPoint;
                            rdNameEnd = "";
                            TypedValue[] xDataClothoid = ent.GetXDataForApplication("DUCKPLAN").AsArray();
                            // The clothoid is rebuilt from the DUCKPLAN XData and the polyline
                            // start point; only its Centar is used, as the reference for both
                            // label directions.
                            Clothoid clothoid = new Clothoid(xDataClothoid, ent.StartPoint.Convert2d(new Plane(0, 0, 1, 0)));
                            Point3d center2 = new Point3d(new Plane(0, 0, 1, 0), clothoid.Centar);
                            dirStart = center2.GetVectorTo(sPoint).Negate();
                            dirEnd= center2.GetVectorTo(ePoint).Negate();
                            if (direction == "F") count = 1;
                            // A positive sign of clothoid.A inverts the flip: "F" with positive
                            // sign gives count 0, "B" with positive sign gives 1, "F" otherwise
                            // gives 1.
                            if (Math.Sign(clothoid.A)>0)
                            {
                                if (count == 0)
                                {
                                    count = 1;
                                }
                                else
                                {
                                    count = 0;
                                }
                            }

                        }
                        else
                        {
                            continue;
                        }

                        // The previous label is reused when it lies within 0.0001 of this
                        // element's start point, so touching elements share one block.
                        if (!lastLabel.IsNull && LLoc.DistanceTo(sPoint) < 0.0001)//ucitava atribut
                        {
                            BlockReference blockRef = (BlockReference)tr.GetObject(lastLabel, OpenMode.ForWrite);
                            foreach (ObjectId attid in blockRef.AttributeCollection)
                            {
                                AttributeReference attref = (AttributeReference)tr.GetObject(attid, OpenMode.ForWrite);
                                // Every attribute of the reused block gets "=" and the new name
                                // appended; a text "X" becomes "X=Y" when rdNameStart is "Y".
                                attref.TextString = attref.TextString + "=" + rdNameStart;
                            }
                        }
                        else //ucitava blok
                        {
                            BlockReference spojka = new BlockReference(sPoint, btrId);
                            // Rotation is the XY-plane angle of the direction vector plus count
                            // times pi.
                            spojka.Rotation = dirStart.AngleOnPlane(new Plane(0, 0, 1, 0)) + count * Math.PI;
                            spojka.ScaleFactors = new Scale3d(scaleFactor);
                            // Add block reference to the database
                            btr.AppendEntity(spojka);
                            // The ObjectId is valid only after AppendEntity, so the id is
                            // collected for the group after that call.
                            opcLabelsToGroup.Add(spojka.ObjectId);
                            tr.AddNewlyCreatedDBObject(spojka, true);
                            BlockTableRecord blockRecord = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                            if (blockRecord.HasAttributeDefinitions)//nadi
                            {
                                foreach (ObjectId attDefId in blockRecord)
                                {
                                    DBObject obj = tr.GetObject(attDefId, OpenMode.ForRead);
                                    // Only AttributeDefinition entities of the block definition
                                    // produce attributes, and each one receives the same text.
                                    if (obj.GetType() == typeof(AttributeDefinition))
                                    {
                                        AttributeDefinition attDef = (AttributeDefinition)obj;
                                        AttributeReference attRef = new AttributeReference();
                                        // SetAttributeFromBlock places the attribute using the
                                        // reference's transform, so it follows this insert's
                                        // position, rotation and scale.
                                        attRef.SetAttributeFromBlock(attDef, spojka.BlockTransform);
                                        string attrTemp = rdNameStart;
                                        attRef.TextString = attrTemp;
                                        ObjectId attid = spojka.AttributeCollection.AppendAttribute(attRef);
                                        tr.AddNewlyCreatedDBObject(attRef, true);
                                    }
                                }
                            }

                            // Only a label whose text equals the TransitionalEnd name stays
                            // available for merging; any other label clears lastLabel.
                            lastLabel = rdNameStart == rdEndNameD ? spojka.ObjectId : ObjectId.Null;
                            LLoc = spojka.Position;
                        }
                        // rdNameEnd remains "" for polylines, so this end label is added for arcs.
                        if (rdNameEnd!="")//ucitava blok
                        {
                            BlockReference spojka2 = new BlockReference(ePoint, btrId);
                            spojka2.Rotation = dirEnd.AngleOnPlane(new Plane(0, 0, 1, 0)) + count * Math.PI;
                            spojka2.ScaleFactors = new Scale3d(scaleFactor);
                            // Add block reference to the database
                            btr.AppendEntity(spojka2);
                            opcLabelsToGroup.Add(spojka2.ObjectId);
                            tr.AddNewlyCreatedDBObject(spojka2, true);
                            BlockTableRecord blockRecord = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                            if (blockRecord.HasAttributeDefinitions)//nadi
                            {
                                foreach (ObjectId attDefId in blockRecord)
                                {
                                    DBObject obj = tr.GetObject(attDefId, OpenMode.ForRead);
                                    if (obj.GetType() == typeof(AttributeDefinition))
                                    {
                                        AttributeDefinition attDef = (AttributeDefinition)obj;
                                        AttributeReference attRef = new AttributeReference();
                                        attRef.SetAttributeFromBlock(attDef, spojka2.BlockTransform);
                                        string attrTemp = rdNameEnd;
                                        attRef.TextString = attrTemp;
                                        ObjectId attid = spojka2.AttributeCollection.AppendAttribute(attRef);
                                        tr.AddNewlyCreatedDBObject(attRef, true);
                                    }
                                }
                            }

                            // After an end label the next element starts a fresh block instead of
                            // merging.
                            lastLabel = ObjectId.Null;
                        }
                        // Only arcs set middlePoint, so Point3d.Origin marks "no middle label"; an
                        // arc midpoint lying exactly at the origin would also be skipped.
                        if (middlePoint != Point3d.Origin)//ucitava middlepoint
                        {
                            BlockReference blockMiddle = new BlockReference(middlePoint, btrId);
                            blockMiddle.Rotation = dirMiddle.AngleOnPlane(new Plane(0, 0, 1, 0)) + count * Math.PI;
                            blockMiddle.ScaleFactors = new Scale3d(scaleFactor);
                            // Add block reference to the database
                            btr.AppendEntity(blockMiddle);
                            opcLabelsToGroup.Add(blockMiddle.ObjectId);
                            tr.AddNewlyCreatedDBObject(blockMiddle, true);
                            BlockTableRecord blockRecord = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);

                            if (blockRecord.HasAttributeDefinitions)//nadi
                            {
                                foreach (ObjectId attDefId in blockRecord)
                                {
                                    DBObject obj = tr.GetObject(attDefId, OpenMode.ForRead);
                                    if (obj.GetType() == typeof(AttributeDefinition))
                                    {
                                        AttributeDefinition attDef = (AttributeDefinition)obj;
                                        AttributeReference attRef = new AttributeReference();
                                        attRef.SetAttributeFromBlock(attDef, blockMiddle.BlockTransform);
                                        string attrTemp = rdNameMiddle;
                                        attRef.TextString = attrTemp;
                                        ObjectId attid = blockMiddle.AttributeCollection.AppendAttribute(attRef);
                                        tr.AddNewlyCreatedDBObject(attRef, true);
                                    }
                                }
                            }

                            lastLabel = ObjectId.Null;
                        }
                    }
                        // Committing here stores the labels before the group that references them
                        // is built in the next transaction.
                        tr.Commit();
                   }
                // A regular transaction is used for the group because it creates a new dictionary
                // entry and XData.
                using (Transaction acTrans = db.TransactionManager.StartTransaction())
                {
                    // Get the Group Dictionary from the Database
                    string key = "CS__AlignmentLabels;" + "Name=" + osovina;
                    // The group dictionary is opened for write since a new entry is added to it.
                    DBDictionary dicGroupDict = (DBDictionary)acTrans.GetObject(db.GroupDictionaryId, OpenMode.ForWrite);
                    // Create the new group
                    Group grp = new Group(key, true);
                    // Add the new group to the Group Dictionary
                    dicGroupDict.SetAt("*", grp);
                    grp.Append(opcLabelsToGroup);
                    // ADD MY XDATA
                    // create xdata string
                    string strRegAppName = "CS_AlignmentLabels";
                    // The registered application has to exist before XData naming it can be
                    // attached to the group.
                    PlanCommand.AddRegAppTableRecord(strRegAppName);
                    ResultBuffer rb = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, strRegAppName), new TypedValue((int)DxfCode.ExtendedDataAsciiString, osovina));
                    grp.XData = rb;
                    // The buffer is disposed once its values have been assigned to the group.
                    rb.Dispose();
                    // Add the group to the transaction
                    acTrans.AddNewlyCreatedDBObject(grp, true);
                    // Save the changes
                    acTrans.Commit();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure inside the try, including a bad handle, a failed parse or a
                // non-curve entity, ends up here as a message on the command line.
                doc.Editor.WriteMessage("\n{0}", ex.Message);
            }

            // The lock is released after the catch, so it is freed whether the try completed or
            // failed.
            acLckDoc.Dispose();
        }
        /// <summary>
        /// Labels each element's start point with a two-part text: the type string of the previous
        /// element followed by that of the current one, taking the value passed as C for arcs, S
        /// for polylines and T for any other curve. The first element gets no label, and no end or
        /// middle labels are placed.
        /// </summary>
        public static void LabelElementPoints(string osovina, string blockDefName, double tHeight, string T, string S, string C)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            DocumentLock acLckDoc = doc.LockDocument();
            ObjectId btrId = BellaVan.BellaVan.RegisterBlockDef(blockDefName, Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("DWGPREFIX").ToString());
            try
            {
                List<string[]> listTH = PlanCommand.GetHclFromXrecord(osovina);
                double scaleFactor = tHeight;
                ObjectIdCollection opcLabelsToGroup = new ObjectIdCollection();

                using (Transaction tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                {
                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    ObjectId lastLabel = ObjectId.Null;
                    Point3d LLoc = Point3d.Origin;
                    // textString holds the previous element's type; it starts empty so the first
                    // element produces no label.
                    string textString = "";
                    // type is declared outside the loop, so after a break it still holds the last
                    // element's value.
                    string type = "";
                    foreach (string[] th in listTH)
                    {
                        Vector3d dirStart = Vector3d.XAxis, dirEnd = Vector3d.XAxis, dirMiddle = Vector3d.XAxis;
                        string handle = th[0];
                        long numberHandle = Convert.ToInt64(handle, 16);
                        Handle objHandle = new Handle(numberHandle);
                        ObjectId objId = db.GetObjectId(false, objHandle, 0);
                        double stationStart = double.Parse(th[1]);
                        double stationEnd = double.Parse(th[2]);
                        string direction = th[3];
                        Curve ent = (Curve)tr.GetObject(objId, OpenMode.ForRead);
                        Point3d sPoint, ePoint;
                        Point3d middlePoint = Point3d.Origin;
                        bool plus = true;
                        short count = 0;
                        string rdNameStart = "", rdNameEnd = "", rdNameMiddle = "";

                        sPoint = ent.StartPoint;
                        ePoint = ent.EndPoint;
                        if (direction == "B")
                        {
                            ePoint = ent.StartPoint;
                            sPoint = ent.EndPoint;
                        }

                        if (ent.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Arc))
                        {
                            // Arcs take the value of C; their middle direction is computed but no
                            // middle label is placed by this overload.
                            type = C;
                            middlePoint = ent.GetPointAtParameter((ent.GetParameterAtPoint(ent.EndPoint) + ent.GetParameterAtPoint(ent.StartPoint)) * 0.5);
                            dirStart = ((Autodesk.AutoCAD.DatabaseServices.Arc)ent).Center.GetVectorTo(sPoint).Negate();
                            dirEnd = ((Autodesk.AutoCAD.DatabaseServices.Arc)ent).Center.GetVectorTo(ePoint).Negate();
                            dirMiddle = ((Autodesk.AutoCAD.DatabaseServices.Arc)ent).Center.GetVectorTo(middlePoint).Negate();

                            if (direction == "F")
                            {
                                count = 1;
                            }
                        }
                        else if (ent.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Polyline))
                        {
                            // As in the other overload, a polyline without XData ends the loop,
                            // and labels made so far are still committed.
                            if (ent.XData == null)
                                break;
                            type = S;
                            TypedValue[] xDataClothoid = ent.GetXDataForApplication("DUCKPLAN").AsArray();
                            Clothoid clothoid = new Clothoid(xDataClothoid, ent.StartPoint.Convert2d(new Plane(0, 0, 1, 0)));
                            Point3d center2 = new Point3d(new Plane(0, 0, 1, 0), clothoid.Centar);
                            dirStart = center2.GetVectorTo(sPoint).Negate();
                            dirEnd = center2.GetVectorTo(ePoint).Negate();
                            if (direction == "F") count = 1;
                            if (Math.Sign(clothoid.A) > 0)
                            {
                                if (count == 0)
                                {
                                    count = 1;
                                }
                                else
                                {
                                    count = 0;
                                }
                            }

                        }
                        else
                        {
                            // Any other curve type is labelled here instead of skipped, using the
                            // value of T.
                            type = T;
                            // The chord from start to end, rotated -90 degrees about Z, gives the
                            // label direction; for a chord along +X the label points along -Y.
                            dirStart = sPoint.GetVectorTo(ePoint).RotateBy(-Math.PI / 2, Vector3d.ZAxis);
                        }
                        // A label is placed only when the previous element produced a non-empty
                        // type, so an empty T, S or C also suppresses the following label.
                        if (textString != "")//ucitava blok
                        {
                            BlockReference spojka2 = new BlockReference(sPoint, btrId);
                            spojka2.Rotation = dirStart.AngleOnPlane(new Plane(0, 0, 1, 0)) + count * Math.PI;
                            spojka2.ScaleFactors = new Scale3d(scaleFactor);
                            // Add block reference to the database
                            btr.AppendEntity(spojka2);
                            opcLabelsToGroup.Add(spojka2.ObjectId);
                            tr.AddNewlyCreatedDBObject(spojka2, true);
                            BlockTableRecord blockRecord = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
                            if (blockRecord.HasAttributeDefinitions)//nadi
                            {
                                foreach (ObjectId attDefId in blockRecord)
                                {
                                    DBObject obj = tr.GetObject(attDefId, OpenMode.ForRead);
                                    if (obj.GetType() == typeof(AttributeDefinition))
                                    {
                                        AttributeDefinition attDef = (AttributeDefinition)obj;
                                        AttributeReference attRef = new AttributeReference();
                                        attRef.SetAttributeFromBlock(attDef, spojka2.BlockTransform);
                                        // The text joins the previous and current types; for an
                                        // arc after a polyline it is S followed by C.
                                        string attrTemp = textString + type;
                                        attRef.TextString = attrTemp;
                                        ObjectId attid = spojka2.AttributeCollection.AppendAttribute(attRef);
                                        tr.AddNewlyCreatedDBObject(attRef, true);
                                    }
                                }
                            }

                        }
                        // The current type becomes the prefix for the next element's label.
                        textString = type;
                    }
                    tr.Commit();
                }
                using (Transaction acTrans = db.TransactionManager.StartTransaction())
                {
                    // Get the Group Dictionary from the Database
                    string key = "CS__AlignmentLabels;" + "Name=" + osovina;
                    DBDictionary dicGroupDict = (DBDictionary)acTrans.GetObject(db.GroupDictionaryId, OpenMode.ForWrite);
                    // Create the new group
                    Group grp = new Group(key, true);
                    // Add the new group to the Group Dictionary
                    dicGroupDict.SetAt("*", grp);
                    grp.Append(opcLabelsToGroup);
                    // ADD MY XDATA
                    // create xdata string
                    string strRegAppName = "CS_AlignmentLabels";
                    PlanCommand.AddRegAppTableRecord(strRegAppName);
                    ResultBuffer rb = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, strRegAppName), new TypedValue((int)DxfCode.ExtendedDataAsciiString, osovina));
                    grp.XData = rb;
                    rb.Dispose();
                    // Add the group to the transaction
                    acTrans.AddNewlyCreatedDBObject(grp, true);
                    // Save the changes
                    acTrans.Commit();
                }
            }
            catch (System.Exception ex)
            {
                doc.Editor.WriteMessage("\n{0}", ex.Message);
            }

            acLckDoc.Dispose();
        }
        /// <summary>
        /// Returns a value that grows as R falls below minR, clamped between 2.5 and maxIp;
        /// Math.Min is applied last, so the result never exceeds maxIp even when maxIp is below
        /// 2.5.
        /// </summary>
        public static double IpSRPS(double R, double minR, double maxIp, bool roundup)
        {
            if (roundup)
            {
                // 0.5 * (floor(x) / 0.5) + 1 equals floor(x) + 1, so the result steps to whole
                // numbers; for R 1000, minR 250, maxIp 7 the raw value 2.88 becomes 3.
                return Math.Min(Math.Max(2.5, 0.5 * ((Math.Floor(Math.Pow(minR / R, 0.64) * maxIp)) / 0.5) + 1), maxIp);
            }
            else
            {
                // Without rounding the same inputs give (250/1000)^0.64 * 7, about 2.88, which
                // already lies inside the clamp.
                return Math.Min(Math.Max(2.5, Math.Pow(minR / R, 0.64) * maxIp), maxIp);
            }
        }
        /// <summary>
        /// Same clamping and rounding as IpSRPS with exponent 0.74; R 1000, minR 250, maxIp 7 gives
        /// about 2.51, or 3 when rounded up.
        /// </summary>
        public static double IpSRPS074(double R, double minR, double maxIp, bool roundup)
        {
            if (roundup)
            {
                // floor(2.51) + 1 gives 3 here; a zero R makes the power infinite, so the result
                // is capped at maxIp.
                return Math.Min(Math.Max(2.5, 0.5 * ((Math.Floor(Math.Pow(minR / R, 0.74) * maxIp)) / 0.5) + 1), maxIp);
            }
            else
            {
                return Math.Min(Math.Max(2.5, Math.Pow(minR / R, 0.74) * maxIp), maxIp);
            }
        }
    }
}
