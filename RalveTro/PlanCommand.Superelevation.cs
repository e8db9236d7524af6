/*
 * Adds three AutoCAD commands to PlanCommand. The first labels the break points of a profile along
 * a horizontal alignment, using blocks that carry station, radius, grade and length. The second
 * ties a polyline to a superelevation diagram's base line and writes a percent label at each
 * vertex. The third computes planar and crowned superelevation schemes for an alignment and opens
 * them in a modeless form. Alignment and profile data are read from named xrecords. Each drawing
 * command locks the document, writes inside one transaction, commits, and then releases the lock.
 */
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using RalveTro;
using BellaVan;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace RalveTro
{
    public partial class PlanCommand
    {
        /// <summary>
        /// Asks for a horizontal alignment and then a profile alignment, reads or edits the label
        /// settings, and places a marker block plus incoming and outgoing grade blocks at each
        /// profile break point.
        /// </summary>
        [CommandMethod("VPIALIGNMENT")]
        public static void VpiOnAlignment()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            SelectDesignItem item = new SelectDesignItem("ELRILOR_Alignments");
            item.Text = "Select alignment";
            DialogResult dr = Application.ShowModalDialog(null, item, true);
            if (dr != DialogResult.OK)
                return;
            string aname = item.strResult;
            // hcls holds the alignment's element rows and is handed to every FindPtByStationOffset
            // call to turn a station and offset into a drawing point.
            List<string[]> hcls = GetHclFromXrecord(aname);

            item = new SelectDesignItem("ELRILOR_ProfileAlignments");
            item.Text = "Select profile alignment";
            dr = Application.ShowModalDialog(null, item, true);
            if (dr != DialogResult.OK)
                return;
            string pname = item.strResult;

            // Each TypedValue in the profile xrecord holds a Point3d. X is used as the station, Y
            // as the value the grades are taken from, and Z as the value printed after "Rv=".
            List<TypedValue> vp = NOD.getXRecord("ELRILOR_ProfileAlignments", pname).AsArray().ToList();

            // USERR1 and USERI4 keep the text height and decimal precision in the drawing between
            // runs. A stored height of zero falls back to 2.5, while a precision of zero is kept
            // and prints whole numbers.
            double hr = double.Parse(Application.GetSystemVariable("USERR1").ToString());
            int dp = int.Parse(Application.GetSystemVariable("USERI4").ToString());
            hr = hr != 0 ? hr : 2.5;
            acDoc.Editor.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", hr, dp);

            // Settings edits height and precision; Label, also taken on plain Enter, goes on to
            // placing labels.
            PromptKeywordOptions pko = new PromptKeywordOptions("\nEnter option");
            pko.Keywords.Add("Settings");
            pko.Keywords.Add("Label");
            pko.Keywords.Default = "Label";
            PromptResult pr = acDoc.Editor.GetKeywords(pko);
            if (pr.Status != PromptStatus.OK)
                return;
            string sr = pr.StringResult;
            // Repeats until Label is chosen. Each pass stores the new values back into the system
            // variables, and cancelling any prompt ends the whole command without drawing.
            while(sr == "Settings")
            {
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nText height");
                pdo.DefaultValue = hr;
                pdo.UseDefaultValue = true;
                pdo.AllowNegative = false;
                pdo.AllowZero = false;
                PromptDoubleResult pdr = acDoc.Editor.GetDouble(pdo);
                if (pdr.Status != PromptStatus.OK)
                    return;
                hr = pdr.Value;
                Application.SetSystemVariable("USERR1", hr);
                PromptIntegerOptions pio = new PromptIntegerOptions("\nDecimal precision");
                pio.DefaultValue = dp;
                pio.UseDefaultValue = true;
                pio.AllowNegative = false;
                PromptIntegerResult pires = acDoc.Editor.GetInteger(pio);
                if (pires.Status != PromptStatus.OK)
                    return;
                dp = pires.Value;
                Application.SetSystemVariable("USERI4", dp);
                acDoc.Editor.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", hr, dp);
                pr = acDoc.Editor.GetKeywords(pko);
                if (pr.Status != PromptStatus.OK)
                    return;
                sr = pr.StringResult;
            }
            // ms multiplies each rise-over-run ratio, so with 100 a grade is shown in percent and
            // the label suffix mz is "%".
            string mz = "";
            int ms = 100;
            if (ms == 100) mz = "%";
            else if (ms == 1000) mz = "‰";
            // dzag moves every label away from the alignment. Negative values are refused and the
            // default is 0.
            PromptDoubleOptions pdo1 = new PromptDoubleOptions("\nOffset label from alignment");
            pdo1.AllowNegative = false;
            pdo1.DefaultValue = 0;
            PromptDoubleResult pdr1 = acDoc.Editor.GetDouble(pdo1);
            if (pdr1.Status != PromptStatus.OK)
                return;
            double dzag = pdr1.Value;

            // The previous break point is seeded with the first one. On the first pass the
            // previous segment therefore has zero length, which is why in1 is NaN when idx is 1.
            double pStation0 = ((Point3d)(vp[0].Value)).Y;
            double startStation = ((Point3d)(vp[0].Value)).X;
            Vector3d xdir = default;
            // Returns null when the station does not fall on the alignment, and writes the
            // alignment direction at that station into xdir through ref.
            Point3d? pStartPt = BellaVan.BellaVan.FindPtByStationOffset(hcls, startStation, 0, ref xdir);

            // The three blocks are registered by name together with the drawing's folder from
            // DWGPREFIX: vpihcl marks the point, InL1 labels the incoming segment and InL2 the
            // outgoing one.
            ObjectId vpblId = BellaVan.BellaVan.RegisterBlockDef("vpihcl", Application.GetSystemVariable("DWGPREFIX").ToString());
            ObjectId v1Id = BellaVan.BellaVan.RegisterBlockDef("InL1", Application.GetSystemVariable("DWGPREFIX").ToString());
            ObjectId v2Id = BellaVan.BellaVan.RegisterBlockDef("InL2", Application.GetSystemVariable("DWGPREFIX").ToString());
            // The lock is held until the transaction is committed and disposed, and all entities
            // are added within that single transaction.
            DocumentLock docLock = acDoc.LockDocument();
            using (Transaction trans = acDoc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(acDoc.Database.CurrentSpaceId, OpenMode.ForWrite);
                // The foreach handles vp[idx-1], so idx is 1 on the first break point and vp.Count
                // on the last.
                int idx = 1;
                foreach (TypedValue v in vp)
                {
                    double stat = ((Point3d)(v.Value)).X;
                    double vpi = ((Point3d)(v.Value)).Y;
                    double rads = ((Point3d)(v.Value)).Z;
                    // idx points at the next break point; on the last pass, where there is none,
                    // the last one stands in for it, so vp[next] stays inside the list.
                    int next = idx >= vp.Count ? vp.Count - 1 : idx;
                    double endStation = ((Point3d)(vp[next].Value)).X;
                    double nextvpi = ((Point3d)(vp[next].Value)).Y;
                    double nextrads = ((Point3d)(vp[next].Value)).Z;
                    // The marker sits dzag to the negative-offset side. labelPt goes a further
                    // 17.5 text heights out on the same side, so with hr 2.5 and dzag 0 the label
                    // offset is -43.75.
                    Point3d? hclPt = BellaVan.BellaVan.FindPtByStationOffset(hcls, stat, 0 - 1*dzag, ref xdir);
                    Point3d? labelPt = BellaVan.BellaVan.FindPtByStationOffset(hcls, stat, 0 - 1*dzag+hr*-17.5, ref xdir);
                    // A break point off the alignment gets no mark, but it still starts the next
                    // segment, so the next break point's grades and lengths stay its own.
                    if (!hclPt.HasValue)
                    {
                        ++idx;
                        startStation = stat;
                        pStation0 = vpi;
                        continue;
                    }
                    // Incoming grade, for example: a previous point at station 100 with Y 50 and
                    // this one at station 300 with Y 54 give 100*4/200 = 2. in2 is the same ratio
                    // toward the next point and is NaN on the last one.
                    double in1 = (idx == 1) ? double.NaN : ms * (vpi - pStation0) / (stat - startStation);
                    double in2 = (idx >= vp.Count) ? double.NaN : ms * (nextvpi - vpi) / (endStation - stat);
                    double l1 = stat - startStation;
                    double l2 = endStation - stat;

                    // define text &  insert BlockReference
                    ObjectIdCollection idcol = new ObjectIdCollection();
                    BlockTableRecord vpibtr = trans.GetObject(vpblId, OpenMode.ForRead) as BlockTableRecord;
                    BlockReference br = new BlockReference(hclPt.Value, vpblId);
                    // Turns the block a quarter turn clockwise from the alignment direction, and
                    // scales it by the text height so it grows with hr.
                    br.Rotation = xdir.AngleOnPlane(new Autodesk.AutoCAD.Geometry.Plane()) - Math.PI / 2;
                    br.ScaleFactors = new Scale3d(hr);
                    btr.AppendEntity(br);
                    trans.AddNewlyCreatedDBObject(br, true);
                    idcol.Add(br.ObjectId);
                    // Each attribute definition of the block becomes an attribute on the
                    // reference. Tag RV gets the Z value, and every other tag gets the station
                    // formatted by CsUtil.realtostat.
                    if (vpibtr.HasAttributeDefinitions)
                    {
                        foreach (ObjectId arId in vpibtr)
                        {
                            DBObject obj = trans.GetObject(arId, OpenMode.ForRead);

                            if (obj.GetType() == typeof(AttributeDefinition))
                            {
                                AttributeDefinition acAtDef = (AttributeDefinition)obj;
                                AttributeReference acAttRef = new AttributeReference();
                                acAttRef.SetAttributeFromBlock(acAtDef, br.BlockTransform);
                                if (acAttRef.Tag == "RV")
                                    acAttRef.TextString = string.Format($"Rv={{0:F{dp}}}", rads);
                                else
                                    acAttRef.TextString = CsUtil.realtostat(stat, dp);
                                ObjectId idar = br.AttributeCollection.AppendAttribute(acAttRef);
                                trans.AddNewlyCreatedDBObject(acAttRef, true);
                            }
                        }
                    }
                    // The incoming label is placed only from the second break point on, because
                    // the first one has no segment before it.
                    if (idx >= 2)
                    {
                        vpibtr = trans.GetObject(v1Id, OpenMode.ForRead) as BlockTableRecord;
                        br = new BlockReference(labelPt.Value, v1Id);
                        // Adds the grade's angle exaggerated fivefold, so a 2 percent grade tilts
                        // the label by atan(0.1), about 5.7 degrees.
                        br.Rotation = xdir.AngleOnPlane(new Plane()) - Math.PI / 2+Math.Atan(in1*5/ms);
                        br.ScaleFactors = new Scale3d(hr);
                        btr.AppendEntity(br);
                        trans.AddNewlyCreatedDBObject(br, true);
                        idcol.Add(br.ObjectId);
                        if (vpibtr.HasAttributeDefinitions)
                        {
                            foreach (ObjectId arId in vpibtr)
                            {
                                DBObject obj = trans.GetObject(arId, OpenMode.ForRead);

                                if (obj.GetType() == typeof(AttributeDefinition))
                                {
                                    AttributeDefinition acAtDef = (AttributeDefinition)obj;
                                    AttributeReference acAttRef = new AttributeReference();
                                    acAttRef.SetAttributeFromBlock(acAtDef, br.BlockTransform);
                                    // Tag I1 gets the grade with its suffix; every other tag gets
                                    // the segment length l1 with dp decimals.
                                    if (acAttRef.Tag == "I1")
                                        acAttRef.TextString = string.Format($"In={{0:F{dp}}}" + mz, in1);
                                    else
                                        acAttRef.TextString = string.Format($"L={{0:F{dp}}}", l1);
                                    ObjectId idar = br.AttributeCollection.AppendAttribute(acAttRef);
                                    trans.AddNewlyCreatedDBObject(acAttRef, true);
                                }
                            }
                        }
                    }
                    // The outgoing label is placed on every break point except the last, which has
                    // no segment after it.
                    if (idx < vp.Count)
                    {
                        vpibtr = trans.GetObject(v2Id, OpenMode.ForRead) as BlockTableRecord;
                        br = new BlockReference(labelPt.Value, v2Id);
                        br.Rotation = xdir.AngleOnPlane(new Plane()) - Math.PI / 2 + Math.Atan(in2 * 5 / ms);
                        br.ScaleFactors = new Scale3d(hr);
                        btr.AppendEntity(br);
                        trans.AddNewlyCreatedDBObject(br, true);
                        idcol.Add(br.ObjectId);
                        if (vpibtr.HasAttributeDefinitions)
                        {
                            foreach (ObjectId arId in vpibtr)
                            {
                                DBObject obj = trans.GetObject(arId, OpenMode.ForRead);

                                if (obj.GetType() == typeof(AttributeDefinition))
                                {
                                    AttributeDefinition acAtDef = (AttributeDefinition)obj;
                                    AttributeReference acAttRef = new AttributeReference();
                                    acAttRef.SetAttributeFromBlock(acAtDef, br.BlockTransform);
                                    // Tag I2 gets the outgoing grade; every other tag gets the
                                    // length l2 to the next break point.
                                    if (acAttRef.Tag == "I2")
                                        acAttRef.TextString = string.Format($"In={{0:F{dp}}}" + mz, in2);
                                    else
                                        acAttRef.TextString = string.Format($"L={{0:F{dp}}}", l2);
                                    ObjectId idar = br.AttributeCollection.AppendAttribute(acAttRef);
                                    trans.AddNewlyCreatedDBObject(acAttRef, true);
                                }
                            }
                        }
                    }
                    // The current break point becomes the previous one for the next pass, so l1
                    // and in1 measure back to it.
                    ++idx;
                    startStation = stat;
                    pStartPt = hclPt;
                    pStation0 = vpi;
                }
                // Nothing is written to the drawing unless the loop finishes and this commit runs.
                trans.Commit();
            }
            docLock.Dispose();
        }

        /// <summary>
        /// Stores the picked polyline as the left or right pave edge of a superelevation diagram
        /// and labels its vertices with percentages measured from the diagram's base line.
        /// </summary>
        [CommandMethod("DEFSUPERELEVATIONEDGELINE")]
        public static void DefineSuperelevationEdge()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            PromptEntityOptions peo = new PromptEntityOptions("\nPick polyline to define superelevation edgeline");
            peo.SetRejectMessage("\nSelected entity MUST be LWPOLYLINE!!!");
            peo.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult per = acDoc.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK)
                return;
            ObjectId se = per.ObjectId;

            peo = new PromptEntityOptions("\nPick 0% base LINE in diagram");
            peo.SetRejectMessage("\nSelected entity MUST be LINE!!!");
            peo.AddAllowedClass(typeof(Line), true);
            per = acDoc.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK)
                return;
            ObjectId sd = per.ObjectId;

            PromptKeywordOptions pko = new PromptKeywordOptions("\nPick side");
            pko.Keywords.Add("Leftpaveedge");
            pko.Keywords.Add("Rightpaveedge");
            pko.AppendKeywordsToMessage = true;
            PromptResult pr = acDoc.Editor.GetKeywords(pko);
            if (pr.Status != PromptStatus.OK)
                return;
            string ls = pr.StringResult;
            // Turns the keyword into the casing stored in XData, so any later lookup compares
            // against LeftPaveEdge or RightPaveEdge.
            ls = ls == "Leftpaveedge" ? "LeftPaveEdge" : "RightPaveEdge";
            DocumentLock docLock = acDoc.LockDocument();
            using (Transaction trans = acDoc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(acDoc.Database.CurrentSpaceId, OpenMode.ForWrite);
                Polyline spline = (Polyline)trans.GetObject(se, OpenMode.ForWrite);
                Line scaledown = (Line)trans.GetObject(sd, OpenMode.ForRead);
                string ImeOsovine = "";
                double height = 2d;
                Point3d bendPoint = Point3d.Origin;
                // Reads the diagram data from the base line's XData: item 1 is the alignment name,
                // and half of item 4 becomes the label height. If the line lacks that XData the
                // exception is swallowed, leaving an empty name, height 2 and a bend point at the
                // origin.
                try
                {
                    ImeOsovine = scaledown.GetXDataForApplication("ELRILOR_SuperelevationDiagram").AsArray()[1].Value.ToString();
                    height = 0.5 * double.Parse(scaledown.GetXDataForApplication("ELRILOR_SuperelevationDiagram").AsArray()[4].Value.ToString());
                    bendPoint = scaledown.StartPoint;
                } catch (System.Exception ex)
                {
                    Console.WriteLine(ex);
                }
                string appname = "ELRILOR_SuperelevationDiagram";
                // The application name must exist in the RegApp table before XData under it can be
                // attached.
                AddRegAppTableRecord(appname);
                // The polyline's XData records the side, the alignment name and the base line's
                // handle, which links the edge line to its diagram.
                TypedValue[] tva = new TypedValue[4]
                { new TypedValue(1001, appname),
                    new TypedValue(1000, ls),
                    new TypedValue(1000, ImeOsovine),
                    new TypedValue((int)DxfCode.ExtendedDataHandle, scaledown.Handle)
                };
                ResultBuffer rb = new ResultBuffer(tva);
                spline.XData = rb;

                // Every vertex label carries the polyline's handle, so the labels can be traced
                // back to their edge line.
                TypedValue[] tva2 = new TypedValue[2]
                    { new TypedValue(1001, appname),
                    new TypedValue((int)DxfCode.ExtendedDataHandle, spline.Handle)
                    };

                for (int j = 0; j < spline.NumberOfVertices; ++j)
                {
                    Point3d p = spline.GetPoint3dAt(j);
                    // Only the vertical distance counts: with an XData item 4 of 4 (height 2), a
                    // vertex 6 units above the base line gives 6/4, printed as "1.5%".
                    double pcntge = (p.Y - bendPoint.Y) / (2 * height);
                    DBText txt = new DBText();
                    txt.ColorIndex = 8;
                    // With a justification other than left, AutoCAD places text by AlignmentPoint,
                    // so it is set to the vertex along with Position.
                    txt.Justify = AttachmentPoint.BottomCenter;
                    txt.Position = p;
                    txt.AlignmentPoint = p;
                    txt.TextString = string.Format("{0:F1}%", pcntge);
                    txt.Height = height;
                    txt.Rotation = 0;
                    txt.XData = new ResultBuffer(tva2);
                    btr.AppendEntity(txt);
                    trans.AddNewlyCreatedDBObject(txt, true);

                }


                trans.Commit();
            }
            docLock.Dispose();

        }

        /// <summary>
        /// Command entry point; passes an empty name so the alignment is chosen in a dialog.
        /// </summary>
        [CommandMethod("SUPERELEVATION")]
        public static void HclSuperelevationPattern()
        {
            HclSuperelevationPattern("");
        }

        /// <summary>
        /// A non-empty Osovina skips the alignment dialog and uses that name directly.
        /// </summary>
        public static void HclSuperelevationPattern(string Osovina = "")
        {
            // Stops silently when the license test fails.
            if (!LicenseManager.Instance.TestValid()) return;
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            string strAlignment = "";
            DialogResult result;
            if (Osovina == "" || Osovina == null)
            {

                var dlg = new SelectDesignItem("ELRILOR_Alignments");
                dlg.Text = "Select alignment";
                result = Application.ShowModalDialog(null, dlg, true);
                if (result != DialogResult.OK)
                {
                    // Cancel still opens an empty Superelevation form; any other non-OK result
                    // just returns.
                    if (result == DialogResult.Cancel)
                    {
                        Superelevation frmEmpty = new Superelevation();
                        Application.ShowModelessDialog(frmEmpty);
                    }
                    return;
                }
                strAlignment = dlg.strResult;
            }
            else
            {
                strAlignment = Osovina;
            }
            double leftFromCLpave = 0;
            double rightFromCLpave = 0;
            string leftOuterPaveEdge, leftInnerPaveEdge, rightInnerPaveEdge, rightOuterPaveEdge;
            var ro = new EdgeLines(strAlignment);
            // On OK the edge-line names come from the dialog. Otherwise stored groups are looked
            // up, and pave widths are asked for only if that lookup fails.
            result = Application.ShowModalDialog(null, ro, true);
            if (result != DialogResult.OK)
            {
                if (!GetEdgelineGroups(strAlignment, out leftOuterPaveEdge, out leftInnerPaveEdge, out rightInnerPaveEdge, out rightOuterPaveEdge))
                {
                    PromptDoubleOptions pdo = new PromptDoubleOptions("\nLeft from CL pave width");
                    PromptDoubleResult pdr = acDoc.Editor.GetDouble(pdo);
                    if (pdr.Status != PromptStatus.OK)
                        return;
                    leftFromCLpave = pdr.Value;
                    pdo = new PromptDoubleOptions("\nRight from CL pave width");
                    pdo.DefaultValue = leftFromCLpave;
                    pdo.UseDefaultValue = true;
                    pdr = acDoc.Editor.GetDouble(pdo);
                    if (pdr.Status != PromptStatus.OK)
                        return;
                    rightFromCLpave = pdr.Value;
                }

            }
            else
            {
                leftOuterPaveEdge = ro._LOPE;
                leftInnerPaveEdge = ro._LIPE;
                rightInnerPaveEdge = ro._RIPE;
                rightOuterPaveEdge = ro._ROPE;
            }
            // ir is passed unchanged to both the planar and the crowned calculation.
            CSAlignment.IpForRadius ir = CSAlignment.IpSRPS074;
            double vrac = 80;
            // After a first run with a nonzero Rmin, the dialog opens with the last Ipmin, Ipmax
            // and Rmin. Its results are written back so the next run starts from them.
            InputSuperelevation ip = Rmin != 0 ? new InputSuperelevation(Ipmin, Ipmax, vrac, Rmin) : new InputSuperelevation();
            result = Application.ShowModalDialog(null, ip, true);
            if (result != DialogResult.OK)
                return;
            vrac = ip.Vrac;
            Rmin = ip.Rmin;
            Ipmax = ip.Ipmax;
            Ipmin = ip.Ipmin;
            // ticka is handed to both calculations and to the form.
            double ticka = 3;

            List<double[]> listaScPlaneRc = new List<double[]>();
            List<double[]> listaScCrowned = new List<double[]>();
            Vector3d xdir = default;
            // Zero on both sides means edge-line groups drive the schemes, with the four names
            // joined by ';' in left-outer to right-outer order. Typing 0 for both widths also ends
            // up on this path.
            if (leftFromCLpave == 0 && rightFromCLpave == 0)
            {
                acDoc.Editor.WriteMessage("\nCalculating superelevation scheme(s) for selected alignment...");
                Cursor.Current = Cursors.WaitCursor;
                listaScPlaneRc = CSAlignment.SuperelevationForAlignmentPlanar(strAlignment, vrac, ir, Rmin, $"{leftOuterPaveEdge};{leftInnerPaveEdge};{rightInnerPaveEdge};{rightOuterPaveEdge}", Ipmax, Ipmin, ticka);
                acDoc.Editor.WriteMessage("\nPlanar scheme ready...");
                listaScCrowned = CSAlignment.SuperelevationForAlignmentCrowned(strAlignment, vrac, ir, Rmin, $"{leftOuterPaveEdge};{leftInnerPaveEdge};{rightInnerPaveEdge};{rightOuterPaveEdge}", Ipmax, Ipmin, ticka);
                acDoc.Editor.WriteMessage("\nCrowned scheme ready...");
                acDoc.Editor.WriteMessage("\nDone!");
                Cursor.Current = Cursors.Default;
                // setup initial values for pave width
                List<string[]> hcl = GetHclFromXrecord(strAlignment);
                // Measures the width one unit before the station in hcl[0][2], using the direction
                // found there and the right-hand groups, and uses it as the starting value for
                // both sides.
                leftFromCLpave = rightFromCLpave = CSAlignment.FindWidthForEdges(BellaVan.BellaVan.FindPtByStationOffset(hcl, double.Parse(hcl[0][2])-1, 0, ref xdir).Value, xdir, 1, GetGroupForName(rightOuterPaveEdge), GetGroupForName(rightInnerPaveEdge));
            }
            else
            {
                // Width path: the typed left and right widths replace the edge-line names.
                listaScPlaneRc = CSAlignment.SuperelevationForAlignmentPlanar(strAlignment, vrac, ir, Rmin, leftFromCLpave, rightFromCLpave, Ipmax, Ipmin, ticka);
                listaScCrowned = CSAlignment.SuperelevationForAlignmentCrowned(strAlignment, vrac, ir, Rmin, leftFromCLpave, rightFromCLpave, Ipmax, Ipmin, ticka);
            }

            // Resolves the four names to groups for the form, whichever path produced the schemes.
            CSAlignment.GetGroupsForNames($"{leftOuterPaveEdge};{leftInnerPaveEdge};{rightInnerPaveEdge};{rightOuterPaveEdge}", out Group groLoPe, out Group groLiPe, out Group groRiPe, out Group groRoPe);
            Superelevation frm = new Superelevation(strAlignment, listaScPlaneRc, listaScCrowned, ticka, leftFromCLpave, rightFromCLpave, groLoPe, groLiPe, groRiPe, groRoPe);
            // The form is modeless, so drawing work can go on while it stays open.
            Application.ShowModelessDialog(frm);
        }
    }
}
