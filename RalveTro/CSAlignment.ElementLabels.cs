/*
 * Draws labels at both ends of the elements of a named alignment in the active drawing. The
 * element records come from PlanCommand.GetHclFromXrecord. For each record the code resolves the
 * curve by its handle, builds a label text and two outward directions, and then draws either a
 * line plus a DBText at each end or a reference to one of four corner block definitions registered
 * up front. Every created entity id goes into one collection. A second transaction puts that
 * collection into an anonymous, selectable group whose XData carries the alignment name. The
 * document stays locked from the start until the final Dispose.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using BellaVan;

namespace RalveTro
{
    public partial class CSAlignment
    {

        /// <summary>
        /// tHeight drives every size below: label lines are 16×tHeight long, text sits 12×tHeight
        /// out, and blocks are scaled by tHeight/2. precision is the count of decimals in the label
        /// number. An empty layer or a color of -1 leaves those properties at their defaults.
        /// </summary>
        public static void LabelAlignmentElements(string osovina, string blockDefName, double tHeight, int precision, string prefixR,
            string prefixA, bool labelA, string prefixT, string layer = "", int color = -1)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            // The lock lets the method write to the database. It is released only by the Dispose
            // call at the end.
            var acLkDoc = doc.LockDocument();
            var btrIdText = ObjectId.Null;
            var btrIdText2 = ObjectId.Null;
            var btrIdText3 = ObjectId.Null;
            var btrIdText4 = ObjectId.Null;
            // A non-empty blockDefName loads four definitions from the drawing's folder
            // (DWGPREFIX), with the suffixes UL, UR, LL and LR. For example, "Lbl" gives LblUL,
            // LblUR, LblLL and LblLR. With an empty name the ids stay Null and text labels are
            // drawn instead.
            if (blockDefName != "")
            {
                btrIdText = BellaVan.BellaVan.RegisterBlockDef(blockDefName + "UL", Application.GetSystemVariable("DWGPREFIX").ToString());
                btrIdText2 = BellaVan.BellaVan.RegisterBlockDef(blockDefName + "UR", Application.GetSystemVariable("DWGPREFIX").ToString());
                btrIdText3 = BellaVan.BellaVan.RegisterBlockDef(blockDefName + "LL", Application.GetSystemVariable("DWGPREFIX").ToString());
                btrIdText4 = BellaVan.BellaVan.RegisterBlockDef(blockDefName + "LR", Application.GetSystemVariable("DWGPREFIX").ToString());
            }
            // Transaction
            try
            {
                // Each entry is a string array whose first four fields are read as the hex handle,
                // x, y and the side flag.
                var soaList = PlanCommand.GetHclFromXrecord(osovina);

                // Half the text height becomes the uniform block scale, so tHeight 2.0 gives a
                // scale of 1.0.
                double thDiv2 = tHeight / 2f;
                ObjectId newEnrBref;
                var idCollection = new ObjectIdCollection();
                using (var tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
                {

                    var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    // The current space is opened for write because every new label entity is
                    // appended to it.
                    var currentSpaceId = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    foreach (var soa in soaList) // id,x,y,lr
                    {
                        var vLeft = Vector3d.XAxis;
                        var vRight = Vector3d.XAxis;
                        var idString = soa[0];
                        // The handle text is parsed as base 16, so "1A3" becomes 419. It is then
                        // turned into an ObjectId in this database.
                        var n = Convert.ToInt64(idString, 16);
                        var handle = new Handle(n);
                        var id = db.GetObjectId(false, handle, 0);
                        var x = double.Parse(soa[1]);
                        var y = double.Parse(soa[2]);
                        var lr = soa[3]; // left/right - elementa dg/dx clothoida ili lijevo/desno radius luka
                        // The cast to Curve assumes every handle points to a curve. Arcs and
                        // polylines get their own branches, and anything else is treated as a
                        // straight.
                        var obj = (Curve)tr.GetObject(id, OpenMode.ForRead);
                        var stPoint = obj.StartPoint;
                        var enPoint = obj.EndPoint;
                        var drawLine = true;
                        var angleAdjustment = (short)0;
                        //swap when "B"
                        stPoint = obj.StartPoint;
                        enPoint = obj.EndPoint;
                        // With flag "B" the ends are swapped, so the start-side label goes on the
                        // curve's EndPoint and the end-side label on its StartPoint.
                        if (lr == "B")
                        {
                            enPoint = obj.StartPoint;
                            stPoint = obj.EndPoint;
                        }
                        var labelText = "";
                        // labeli
                        if (obj.GetType() == typeof(Arc))
                        {
                            // The radius is formatted with a fixed number of decimals. With
                            // prefixR "R", precision 2 and radius 250, the label is "R250.00".
                            labelText = prefixR + string.Format("{0:F" + precision + "}", ((Arc)obj).Radius);
                            // Negating the centre-to-point vector makes each direction point from
                            // the element end toward the centre. With centre (0,0) and start
                            // (10,0), vLeft is (-10,0), so the label runs from (10,0) toward the
                            // origin.
                            vLeft = ((Arc)obj).Center.GetVectorTo(stPoint).Negate();
                            vRight = ((Arc)obj).Center.GetVectorTo(enPoint).Negate();
                            // An angleAdjustment of 1 later adds π to every rotation and selects
                            // the UL/LL blocks instead of UR/LR.
                            if (lr == "F") angleAdjustment = 1;
                        }
                        else if (obj.GetType() == typeof(Polyline))
                        {
                            if (obj.XData == null)
                            {
                                break;
                            }

                            // The clothoid is rebuilt from the polyline's DUCKPLAN XData and its
                            // 2D start point. Its Centar then plays the same role as the arc
                            // centre.
                            var data = obj.GetXDataForApplication("DUCKPLAN").AsArray();
                            var clothoid = new Clothoid(data, obj.StartPoint.Convert2d(new Autodesk.AutoCAD.Geometry.Plane()));
                            var center = new Point3d(new Plane(), clothoid.Centar);
                            vLeft = center.GetVectorTo(stPoint).Negate();
                            vRight = center.GetVectorTo(enPoint).Negate();
                            if (lr == "F") angleAdjustment = 1;
                            // A positive A flips angleAdjustment between 0 and 1. So flag "F" with
                            // A > 0 ends at 0, and any other flag with A > 0 ends at 1.
                            if (Math.Sign(clothoid.A) > 0)
                            {
                                if (angleAdjustment == 0) angleAdjustment = 1;
                                else angleAdjustment = 0;
                            }

                            // labelA chooses between printing the parameter A and the length.
                            // Math.Abs keeps a negative A from showing a minus sign.
                            if (labelA)
                            {
                                labelText = prefixA + string.Format("{0:F" + precision + "}", Math.Abs(clothoid.A));
                            }
                            else
                            {
                                labelText = prefixA + string.Format("{0:F" + precision + "}", Math.Abs(clothoid.Length));
                            }
                        }
                        else //prava crta
                        {
                            // A straight gets the text prefixT + "∞" and a direction rotated -90°
                            // from start to end. drawLine is false, so nothing is drawn for it.
                            labelText = prefixT + "∞";
                            vLeft = stPoint.GetVectorTo(enPoint).RotateBy(-Math.PI * 0.5, Vector3d.ZAxis);
                            vRight = vLeft;
                            drawLine = false;
                        }
                        // CRTANJE
                        if (drawLine)
                        {
                            // Without a block definition, each end gets a line and a DBText.
                            if (blockDefName == "") // destination blok nije prisutan
                            {
                                var tHeight2 = tHeight;
                                // The line starts at the element end and runs 16×tHeight along the
                                // unit direction.
                                var ln = new Line(stPoint, stPoint.Add(vLeft.GetNormal().MultiplyBy(16 * tHeight)));
                                if (layer != "") ln.Layer = layer;
                                if (color != -1) ln.ColorIndex = color;
                                currentSpaceId.AppendEntity(ln);
                                tr.AddNewlyCreatedDBObject(ln, true);
                                idCollection.Add(ln.ObjectId);
                                var txt = new DBText();
                                txt.Position = stPoint;
                                txt.Justify = AttachmentPoint.BottomRight;
                                // The text angle is the angle of vLeft in the XY plane, plus π
                                // when angleAdjustment is 1. This turns the text around for the
                                // flipped side.
                                txt.Rotation = vLeft.AngleOnPlane(new Plane(new Point3d(0.0, 0.0, 0.0), new Vector3d(0.0, 0.0, 1.0))) + angleAdjustment * Math.PI;
                                // The text is justified bottom-right at 12×tHeight along the line.
                                // It therefore ends short of the line's 16×tHeight tip and sits on
                                // top of the line.
                                txt.AlignmentPoint = stPoint.Add(vLeft.GetNormal().MultiplyBy(12 * tHeight));
                                txt.TextString = labelText;
                                txt.Height = tHeight2;
                                if (layer != "") txt.Layer = layer;
                                if (color != -1) txt.ColorIndex = color;

                                currentSpaceId.AppendEntity(txt);
                                tr.AddNewlyCreatedDBObject(txt, true);
                                idCollection.Add(txt.ObjectId);
                                // The end-point label mirrors the start label, using vRight and
                                // bottom-left justification, so its text reads outward from
                                // enPoint.
                                ln = new Line(enPoint, enPoint.Add(vRight.GetNormal().MultiplyBy(16 * tHeight)));
                                if (layer != "") ln.Layer = layer;
                                if (color != -1) ln.ColorIndex = color;
                                currentSpaceId.AppendEntity(ln);
                                tr.AddNewlyCreatedDBObject(ln, true);
                                idCollection.Add(ln.ObjectId);
                                txt = new DBText();
                                txt.Position = enPoint;
                                txt.Justify = AttachmentPoint.BottomLeft;
                                txt.Rotation = vRight.AngleOnPlane(new Plane(new Point3d(0.0, 0.0, 0.0), new Vector3d(0.0, 0.0, 1.0))) + angleAdjustment * Math.PI;
                                txt.AlignmentPoint = enPoint.Add(vRight.GetNormal().MultiplyBy(12 * tHeight));
                                txt.TextString = labelText;
                                txt.Height = tHeight2;
                                if (layer != "") txt.Layer = layer;
                                if (color != -1) txt.ColorIndex = color;

                                currentSpaceId.AppendEntity(txt);
                                tr.AddNewlyCreatedDBObject(txt, true);
                                idCollection.Add(txt.ObjectId);
                            }
                            else //kreiranje blokova
                            {
                                var idt1 = ObjectId.Null;
                                var idt2 = ObjectId.Null;
                                // angleAdjustment 1 puts UL at the start and LL at the end.
                                // Otherwise UR and LR are used.
                                if (angleAdjustment > 0)
                                {
                                    idt1 = btrIdText;
                                    idt2 = btrIdText3;
                                }
                                else
                                {
                                    idt1 = btrIdText2;
                                    idt2 = btrIdText4;
                                }

                                // The start block is rotated by the same rule as the text and
                                // scaled by thDiv2.
                                var idRef = new BlockReference(stPoint, idt1);
                                idRef.Rotation = vLeft.AngleOnPlane(new Plane(new Point3d(0.0, 0.0, 0.0), new Vector3d(0.0, 0.0, 1.0))) + angleAdjustment * Math.PI;
                                idRef.ScaleFactors = new Scale3d(thDiv2);
                                if (layer != "") idRef.Layer = layer;
                                if (color != -1) idRef.ColorIndex = color;

                                newEnrBref = currentSpaceId.AppendEntity(idRef);
                                tr.AddNewlyCreatedDBObject(idRef, true);

                                // Block reference ids go into the same collection as the text
                                // entities, so both modes end up grouped.
                                idCollection.Add(newEnrBref);
                                var blockDef = (BlockTableRecord)tr.GetObject(idt1, OpenMode.ForRead);

                                //define an attribute and align it with the block
                                if (blockDef.HasAttributeDefinitions)
                                {
                                    // Every AttributeDefinition in the definition gets its own
                                    // AttributeReference, and all of them carry the same label
                                    // text.
                                    foreach (var idArx in blockDef)
                                    {
                                        var dbObj = tr.GetObject(idArx, OpenMode.ForRead);
                                        if (dbObj.GetType() == typeof(AttributeDefinition))
                                        {
                                            var attRef = new AttributeReference();
                                            // Passing the reference's BlockTransform places the
                                            // attribute with the block's insertion point, rotation
                                            // and scale.
                                            attRef.SetAttributeFromBlock((AttributeDefinition)dbObj, idRef.BlockTransform);
                                            var peg = labelText;
                                            attRef.TextString = peg;
                                            var idAtt = idRef.AttributeCollection.AppendAttribute(attRef);

                                            tr.AddNewlyCreatedDBObject(attRef, true);
                                        }
                                    }
                                }

                                // The end block uses the end definition and vRight, and otherwise
                                // follows the start block's steps.
                                idRef = new BlockReference(enPoint, idt2);
                                idRef.Rotation = vRight.AngleOnPlane(new Plane(new Point3d(0.0, 0.0, 0.0), new Vector3d(0.0, 0.0, 1.0))) + angleAdjustment * Math.PI;
                                idRef.ScaleFactors = new Scale3d(thDiv2);
                                if (layer != "") idRef.Layer = layer;
                                if (color != -1) idRef.ColorIndex = color;

                                newEnrBref = currentSpaceId.AppendEntity(idRef);
                                tr.AddNewlyCreatedDBObject(idRef, true);

                                idCollection.Add(newEnrBref);


                                blockDef = (BlockTableRecord)tr.GetObject(idt2, OpenMode.ForRead);

                                //define an attribute and align it with the block
                                if (blockDef.HasAttributeDefinitions)
                                {
                                    foreach (var idArx in blockDef)
                                    {
                                        var dbObj = tr.GetObject(idArx, OpenMode.ForRead);
                                        if (dbObj.GetType() == typeof(AttributeDefinition))
                                        {
                                            var attRef = new AttributeReference();
                                            attRef.SetAttributeFromBlock((AttributeDefinition)dbObj, idRef.BlockTransform);
                                            var peg = labelText;
                                            attRef.TextString = peg;
                                            var idAtt = idRef.AttributeCollection.AppendAttribute(attRef);
                                            tr.AddNewlyCreatedDBObject(attRef, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Committing here makes the new entities database-resident before their ids
                    // are appended to a group in the next transaction.
                    tr.Commit();
                }
                // Group all alignment entities
                
                // Open the drawing Group table
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // The string is passed as the group description. The dictionary key "*" below
                    // makes the group anonymous, so each call adds a new group rather than
                    // replacing one.
                    var groupDictName = "CS__AlignmentLabels;Name=" + osovina;
                    var grpDict = (DBDictionary)tr.GetObject(
                        db.GroupDictionaryId,
                        OpenMode.ForWrite
                    );
                    // Create a group
                    var alignmentGroup = new Group(groupDictName, true); // description not important

                    // Add the group to the group dictionary
                    grpDict.SetAt("*", alignmentGroup);

                    // Add the entities to the group

                    alignmentGroup.Append(idCollection);


                    // Tag all objects in group - Registered applications
                    var tagStr = "CS_AlignmentLabels";
                    // The application name must be in the RegApp table before XData using it can
                    // be attached.
                    PlanCommand.AddRegAppTableRecord(tagStr);
                    // Code 1001 names the application and code 1000 stores the alignment name, so
                    // a group can later be matched to its alignment through its XData.
                    using (var rb = new ResultBuffer(
                      new TypedValue(1001, tagStr),
                      new TypedValue(1000, osovina)))
                        alignmentGroup.XData = rb;

                    // Add allignmentGroup to the drawing Group table
                    tr.AddNewlyCreatedDBObject(alignmentGroup, true);
                    tr.Commit(); // commit grouped allignment entities
                }
            }
            catch (System.Exception)
            {
            }
            // The empty catch returns normally, so this Dispose also runs after a failure. The
            // document lock is released either way.
            acLkDoc.Dispose();
        }
        
    }

}
