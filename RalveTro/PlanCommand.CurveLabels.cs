/*
 * Adds two AutoCAD commands to the PlanCommand class. LABELCURVE reads a text height, a decimal
 * count and two label prefixes from the USERR1, USERI4, USERS1 and USERS2 variables. A Settings
 * keyword lets the user change them first. It then loops over picked arcs or polylines, placing a
 * pair of rotated attribute blocks at the two ends of each that carry the radius or clothoid
 * value, with one committed transaction per pick. STATIONS gets an alignment name, asking for one
 * when none is given, and opens a modeless Stations form for it.
 */
using System;
using System.Text;
using System.Windows.Forms;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;


namespace RalveTro
{
    public partial class PlanCommand
    {
        /// <summary>
        /// Settings are loaded and optionally edited first, then each loop pass labels one picked
        /// entity until the user cancels or presses Enter.
        /// </summary>
        [CommandMethod("LABELCURVE")]
        public static void LabelCurve()
        {
            Document myDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = myDoc.Database;
#pragma warning disable CAD5202 // Method implementation version is older than its declaration
            // The user variables come back as objects, so they are turned into text and parsed.
            // USERR1 holds the text height and USERI4 the decimal count used in every label.
            double tgUserH = double.Parse(Application.GetSystemVariable("USERR1").ToString());
            int tgUserI = int.Parse(Application.GetSystemVariable("USERI4").ToString());

#pragma warning restore CAD5202 // Method implementation version is older than its declaration
            // A stored height of zero counts as unset and becomes 2.5. The decimal count has no
            // fallback, so 0 gives labels rounded to whole units.
            double tg_Height = tgUserH != 0 ? tgUserH : 2.5;
            int tg_Decimals = tgUserI;
            // USERS1 is the prefix put before an arc radius and USERS2 the prefix before a
            // clothoid value. A USERS2 of "L=" later switches the clothoid label from its A value
            // to its length.
            string strUserStr1 = ((string)Application.GetSystemVariable("USERS1")).ToString();
            string strUserStr2 = ((string)Application.GetSystemVariable("USERS2")).ToString();
            string radPrefix = strUserStr1;
            string curvParam = strUserStr2;
            string strRadius = "R=";
#pragma warning disable CAD5394 // Ensure WriteMessage Format Strings are Properly Parenthesized
            ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", tg_Height, tg_Decimals);
#pragma warning restore CAD5394 // Ensure WriteMessage Format Strings are Properly Parenthesized
            ed.WriteMessage("\nRadius prefix:\"" + radPrefix + "\"\t A parameter prefix \"" + curvParam + "\"");

            // Makes sure the drawing's annotation scale list holds a "1:1000 (CECS_Plan)" scale of
            // 1 paper unit to 1000 drawing units, adding it when absent. This is skipped when the
            // context collection is not found.
            ObjectContextManager ocm = myDoc.Database.ObjectContextManager;
            ObjectContextCollection occ = ocm.GetContextCollection("ACDB_ANNOTATIONSCALES");
            if (occ != null)
            {
                AnnotationScale asc;
                if (!occ.HasContext("1:1000 (CECS_Plan)"))
                {
                    asc = new AnnotationScale();
                    asc.Name = "1:1000 (CECS_Plan)";
                    asc.PaperUnits = 1;
                    asc.DrawingUnits = 1000;
                    occ.AddContext(asc);
                }
                else asc = occ.GetContext("1:1000 (CECS_Plan)") as AnnotationScale;
            }
            ObjectId defIdUL = ObjectId.Null;
            ObjectId defIdUR = ObjectId.Null;
            ObjectId defIdLL = ObjectId.Null;
            ObjectId defIdLR = ObjectId.Null;
            // The four block definitions share this base name with the suffixes UL, UR, LL and LR.
            // The orientation flag worked out for each pick decides which pair is inserted.
            string name = "CLElement";
            {
                if (name != "")
                {
                    // Each definition is requested from RegisterBlockDef with its block name and
                    // the current drawing's folder from DWGPREFIX. The returned ids serve later as
                    // the definitions of the inserted references.
                    defIdUL = BellaVan.BellaVan.RegisterBlockDef(name + "UL", ((string)Application.GetSystemVariable("DWGPREFIX")).ToString());
                    defIdUR = BellaVan.BellaVan.RegisterBlockDef(name + "UR", ((string)Application.GetSystemVariable("DWGPREFIX")).ToString());
                    defIdLL = BellaVan.BellaVan.RegisterBlockDef(name + "LL", ((string)Application.GetSystemVariable("DWGPREFIX")).ToString());
                    defIdLR = BellaVan.BellaVan.RegisterBlockDef(name + "LR", ((string)Application.GetSystemVariable("DWGPREFIX")).ToString());
                }
            }

            Point3d p1 = Point3d.Origin;
            Point3d p2 = Point3d.Origin;
            string strText = "";
            string strRad = "";
            ObjectIdCollection coll = new ObjectIdCollection();

            // Ask the user to select an entity for labelling
            PromptEntityOptions optPoint1 = new PromptEntityOptions("\nPick entity closer to beginning");
            // Answering with this keyword makes GetEntity return PromptStatus.Keyword, which sends
            // control into the settings loop below.
            optPoint1.Keywords.Add("Settings");
            optPoint1.AppendKeywordsToMessage = true;
            optPoint1.SetRejectMessage("\nSelect ARC or POLYLINE!\n");
            // Passing true also admits classes derived from Polyline and Arc. Other entities are
            // refused with the reject message.
            optPoint1.AddAllowedClass(typeof(Polyline), true);
            optPoint1.AddAllowedClass(typeof(Arc), true);

            PromptEntityResult res1 = myDoc.Editor.GetEntity(optPoint1);
            // Each keyword answer asks for all four settings in turn and then repeats the entity
            // prompt, so settings can be changed any number of times before the first pick.
            while (res1.Status == PromptStatus.Keyword)
            {
                // shvatamo parametre rada
                PromptDoubleOptions optH = new PromptDoubleOptions("\nText height");
                optH.DefaultValue = tg_Height;
                optH.UseDefaultValue = true;
                optH.AllowNegative = false;
                optH.AllowZero = false;
                PromptDoubleResult valH = myDoc.Editor.GetDouble(optH);
                // Escaping any settings prompt ends the whole command. Values accepted earlier in
                // this pass are already stored in their variables.
                if (valH.Status != PromptStatus.OK) return;

                tg_Height = valH.Value;
                // Each accepted value is written straight back to its user variable, so a later
                // LABELCURVE run reads it as its default.
                Application.SetSystemVariable("USERR1", tg_Height);
                PromptIntegerOptions optD = new PromptIntegerOptions("\nDecimal precision");
                optD.DefaultValue = tg_Decimals;
                optD.UseDefaultValue = true;
                optD.AllowNegative = false;
                PromptIntegerResult valD = myDoc.Editor.GetInteger(optD);
                if (valD.Status != PromptStatus.OK) return;

                tg_Decimals = valD.Value;
                Application.SetSystemVariable("USERI4", tg_Decimals);
                PromptStringOptions optSymbol = new PromptStringOptions("\nEnter prefix for radius");
                optSymbol.DefaultValue = radPrefix;
                optSymbol.UseDefaultValue = true;
                PromptResult valSymbol = ed.GetString(optSymbol);
                if (valSymbol.Status != PromptStatus.OK) return;

                radPrefix = valSymbol.StringResult;
                Application.SetSystemVariable("USERS1", radPrefix);
                optSymbol = new PromptStringOptions("\nEnter prefix for clothoid parameter");
                optSymbol.DefaultValue = curvParam;
                optSymbol.UseDefaultValue = true;
                valSymbol = ed.GetString(optSymbol);
                if (valSymbol.Status != PromptStatus.OK) return;

                curvParam = valSymbol.StringResult;
                Application.SetSystemVariable("USERS2", curvParam);
#pragma warning disable CAD5394 // Ensure WriteMessage Format Strings are Properly Parenthesized
                ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", tg_Height, tg_Decimals);
#pragma warning restore CAD5394 // Ensure WriteMessage Format Strings are Properly Parenthesized
                ed.WriteMessage("\nRadius prefix:\"" + radPrefix + "\"\t A parameter prefix \"" + curvParam + "\"");
                res1 = myDoc.Editor.GetEntity(optPoint1);
            }
            // Not picking an entity at the first prompt ends the command before anything is drawn.
            if (res1.Status != PromptStatus.OK) return;

            optPoint1.AppendKeywordsToMessage = false;

            // Blocks are scaled to half the text height; a height of 2.5 gives references scaled
            // by 1.25 on every axis.
            double diaH = tg_Height / 2;
            // Runs once per picked entity. It ends when a later prompt returns Cancel (Esc) or
            // None (Enter with nothing picked).
            while (res1.Status != PromptStatus.Cancel && res1.Status != PromptStatus.None)
            {
                // POČETAK
                ObjectId myTangentId = res1.ObjectId;
                Point3d myPickPoint = res1.PickedPoint;
                // f is an orientation flag of 0 or 1. It adds f times pi to both rotations,
                // turning the labels half a turn. It also picks the UL/LL block pair when 1 and
                // UR/LR when 0.
                Int16 f = 1;
                using (DocumentLock docLock = myDoc.LockDocument())
                {
                    using (Transaction tr = myDoc.Database.TransactionManager.StartTransaction())
                    {
                        BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                        // Labels go into whichever space is current, model space or the active
                        // layout, opened for write so entities can be appended.
                        BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                        // Take the object we picked for our tangent point
                        Curve tangent = (Curve)tr.GetObject(myTangentId, OpenMode.ForRead);
                        // p1 ends up as the end nearer the pick point and p2 as the other end.
                        // Start and end are swapped when the pick lies closer to the end.
                        p1 = tangent.StartPoint;
                        p2 = tangent.EndPoint;
                        Vector3d dirR1 = Vector3d.XAxis;
                        Vector3d dirR2 = Vector3d.XAxis;

                        if (tangent.GetType() == typeof(Arc))
                        {
                            // For an arc picked nearer its start, f stays 1. Picked nearer its
                            // end, the ends swap and f becomes 0.
                            if (p1.DistanceTo(myPickPoint) > p2.DistanceTo(myPickPoint))
                            {
                                p2 = tangent.StartPoint;
                                p1 = tangent.EndPoint;
                                f = 0;
                            }
                            // The format string is built from the decimal count: 2 decimals give
                            // "{0:F2}", so with prefix "R=" a radius of 250 reads "R=250.00".
                            strRad = radPrefix + String.Format("{0:F" + tg_Decimals.ToString() + "}", ((Arc)tangent).Radius);
                            // Negating the centre-to-end vector gives the direction from that end
                            // toward the centre, so both labels lie along the radii, pointing
                            // inward.
                            dirR1 = ((Arc)tangent).Center.GetVectorTo(p1).Negate();
                            dirR2 = ((Arc)tangent).Center.GetVectorTo(p2).Negate();
                        }
                        else if (tangent.GetType() == typeof(Polyline))
                        {
                            // A polyline must carry extended data under the application name
                            // DUCKPLAN. Without it the command ends here, the transaction is not
                            // committed and nothing is added for this pick.
                            f = 0;
                            if (tangent.XData == null) return;
                            ResultBuffer rbDuck = tangent.GetXDataForApplication("DUCKPLAN");
                            if (rbDuck == null) return;
                            TypedValue[] args = rbDuck.AsArray();
                            // The Clothoid is built from the stored typed values and the
                            // polyline's start point on the XY plane. Its Centar, A and Length
                            // values drive the label directions and text.
                            Clothoid i = new Clothoid(args, tangent.StartPoint.Convert2d(new Plane()));
                            Point3d center = new Point3d(new Plane(), i.Centar);

                            // Here f starts at 0 and becomes 1 when the pick is nearer the start.
                            // Picked nearer the end, the ends swap and f stays 0.
                            if (p1.DistanceTo(myPickPoint) < p2.DistanceTo(myPickPoint)) f = 1;
                            else
                            {
                                p2 = tangent.StartPoint;
                                p1 = tangent.EndPoint;
                            }
                            // A positive A flips the flag. A pick near the start of a clothoid
                            // with positive A ends with f equal to 0; with negative A it ends with
                            // 1.
                            if (Math.Sign(i.A) > 0)
                            {
                                if (f == 0) f = 1;
                                else f = 0;
                            }

                            dirR1 = center.GetVectorTo(p1).Negate();
                            dirR2 = center.GetVectorTo(p2).Negate();
                            // Math.Abs drops the sign, so the label shows no minus: with prefix
                            // "A=" and 0 decimals, an A of -120.4 reads "A=120".
                            if (curvParam != "L=") strRad = curvParam + String.Format("{0:F" + tg_Decimals.ToString() + "}", Math.Abs(i.A));
                            else strRad = curvParam + String.Format("{0:F" + tg_Decimals.ToString() + "}", Math.Abs(i.Length));
                        }

                        if (name == "")
                        {

                            double dxf1 = tg_Height;
                            // LINIJA RADIJUS //////////////////////////////
                            Line myLine = new Line(p1, p1.Add(dirR1.GetNormal().MultiplyBy(16 * dxf1)));
                            btr.AppendEntity(myLine);
                            tr.AddNewlyCreatedDBObject(myLine, true);
                            coll.Add(myLine.ObjectId);
                            // TEKST //////////////////

                            DBText txt = new DBText();
                            txt.Position = p1;
                            txt.Justify = AttachmentPoint.BottomCenter;
                            txt.Rotation = dirR1.AngleOnPlane(new Plane()) + f * Math.PI;
                            txt.AlignmentPoint = p1.Add(dirR1.GetNormal().MultiplyBy(12 * dxf1));
                            txt.TextString = strRad;
                            txt.Height = tg_Height;
                            btr.AppendEntity(txt);
                            tr.AddNewlyCreatedDBObject(txt, true);
                            coll.Add(txt.ObjectId);

                            // RADIJUS 2 //////////////////////////////
                            myLine = new Line(p2, p2.Add(dirR2.GetNormal().MultiplyBy(16 * dxf1)));
                            btr.AppendEntity(myLine);
                            tr.AddNewlyCreatedDBObject(myLine, true);
                            coll.Add(myLine.ObjectId);
                            // TEKST //////////////////

                            txt = new DBText();
                            txt.Position = p2;
                            txt.Justify = AttachmentPoint.TopCenter;
                            txt.Rotation = dirR2.AngleOnPlane(new Plane()) + f * Math.PI;
                            txt.AlignmentPoint = p2.Add(dirR2.GetNormal().MultiplyBy(12 * dxf1));
                            txt.TextString = strRad;
                            txt.Height = tg_Height;
                            btr.AppendEntity(txt);
                            tr.AddNewlyCreatedDBObject(txt, true);
                            coll.Add(txt.ObjectId);
                        }


                        else
                        {
                            // Define the location and block to be inserted
                            ObjectId defId = ObjectId.Null;
                            ObjectId defId2 = ObjectId.Null;
                            // With f equal to 1 the first end gets the UL block and the second the
                            // LL block; with 0 they get UR and LR.
                            if (f > 0)
                            {
                                defId = defIdUL;
                                defId2 = defIdLL;
                            }
                            else
                            {
                                defId = defIdUR;
                                defId2 = defIdLR;
                            }

                            BlockReference br;

                            // Start with first annotation
                            br = new BlockReference(p1, defId);
                            // Rotation and scale are set before the attributes are made because
                            // SetAttributeFromBlock places each attribute through the reference's
                            // BlockTransform.
                            br.Rotation = dirR1.AngleOnPlane(new Plane()) + f * Math.PI;
                            br.ScaleFactors = new Scale3d(diaH);
                            btr.AppendEntity(br);
                            tr.AddNewlyCreatedDBObject(br, true);

                            // Fill the attributes
                            BlockTableRecord ann_btr = (BlockTableRecord)tr.GetObject(defId, OpenMode.ForRead);
                            // A definition without attribute definitions yields a bare block.
                            // Otherwise every attribute definition in it gets an attribute
                            // reference holding the same label text.
                            if (ann_btr.HasAttributeDefinitions)
                            {

                                // Loop through the entities in the block table record       
                                foreach (ObjectId subId in ann_btr)
                                {
                                    // Look for attribute definitions       
                                    DBObject subobj = tr.GetObject(subId, OpenMode.ForRead);
                                    if (subobj.GetType() == typeof(AttributeDefinition))
                                    {
                                        AttributeReference attRef = new AttributeReference();
                                        attRef.SetAttributeFromBlock(
                                          (AttributeDefinition)subobj,
                                          br.BlockTransform
                                        );
                                        String theText = strRad;
                                        attRef.TextString = theText;
                                        // The attribute is attached to the reference first and
                                        // then registered with the transaction, so it is saved
                                        // with the block reference on commit.
                                        ObjectId id2 = br.AttributeCollection.AppendAttribute(attRef);
                                        tr.AddNewlyCreatedDBObject(attRef, true);
                                    }


                                }
                            }
                            // Second annotation
                            br = new BlockReference(p2, defId2);
                            br.Rotation = dirR2.AngleOnPlane(new Plane()) + f * Math.PI;
                            br.ScaleFactors = new Scale3d(diaH);
                            btr.AppendEntity(br);
                            tr.AddNewlyCreatedDBObject(br, true);
                            // Fill the attributes 
                            ann_btr = (BlockTableRecord)tr.GetObject(defId2, OpenMode.ForRead);
                            if (ann_btr.HasAttributeDefinitions)
                            {
                                // Loop through the entities in the block table record       
                                foreach (ObjectId subId in ann_btr)
                                {
                                    // Look for attribute definitions       
                                    DBObject subobj = tr.GetObject(subId, OpenMode.ForRead);
                                    if (subobj.GetType() == typeof(AttributeDefinition))
                                    {
                                        AttributeReference attRef = new AttributeReference();
                                        attRef.SetAttributeFromBlock(
                                          (AttributeDefinition)subobj,
                                          br.BlockTransform
                                        );
                                        String theText = strRad;
                                        attRef.TextString = theText;
                                        ObjectId id2 = br.AttributeCollection.AppendAttribute(attRef);
                                        tr.AddNewlyCreatedDBObject(attRef, true);
                                    }
                                }
                            }
                        }
                        // Committing once per pick keeps each entity's two labels together. A
                        // later cancel does not remove labels already placed.
                        tr.Commit();
                    }
                }
                // KRAJ
                optPoint1 = new PromptEntityOptions("\nPick entity closer to beggining");
                optPoint1.SetRejectMessage("\nSelect ARC or POLYLINE!\n");
                optPoint1.AddAllowedClass(typeof(Polyline), true);
                optPoint1.AddAllowedClass(typeof(Arc), true);
                optPoint1.AllowNone = true;
                res1 = myDoc.Editor.GetEntity(optPoint1);
            }

        }

        /// <summary>
        /// Passing an empty name makes the overload below always ask for the alignment in its
        /// selection dialog.
        /// </summary>
        [CommandMethod("STATIONS")]
        public static void SpecialStations()
        {
            SpecialStations("");
        }

        public static void SpecialStations(string osovina = "")
        {
            // Without a valid licence, as reported by the license manager, the command returns
            // with no message or dialog.
            if (!BellaVan.LicenseManager.Instance.TestValid()) return;
            Document myDoc = Application.DocumentManager.MdiActiveDocument;

            // An empty or null alignment name brings up a selection dialog for the ELRILOR_Alignments
            // items. Closing that dialog without OK ends the command.
            if (osovina == "" || osovina == null)
            {
                BellaVan.SelectDesignItem select = new BellaVan.SelectDesignItem("ELRILOR_Alignments", false);
                string message = "Select alignment";
                select.Text = message;

                DialogResult r = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, select, true);
                if (r != DialogResult.OK) return;
                osovina = select.strResult;
            }
            // The Stations form receives the chosen alignment name. It is shown modeless, so the
            // command returns at once while the form stays open beside the drawing.
            RalveTro.Stations sta = new RalveTro.Stations(osovina);
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(null, sta, true);
        }

    }
}
