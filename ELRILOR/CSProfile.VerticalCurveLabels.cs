/*
 * Draws labels for the vertical curves of a profile in the active drawing's current space, then
 * gathers all of them into one new anonymous group. LabelProfileAlignment first asks
 * GetProfileLabelingParams for the view origin, scales, text size and text style, and draws
 * nothing if that call returns true. Otherwise it walks the entities of the supplied group. For
 * each polyline that carries DUCKPROF xdata, it reads the radius, tangent length, grade change,
 * maximum ordinate and intersection point. It then draws tangent legs, a bracket with the curve
 * data, start and end markers with station and elevation, and a marker at any interior high or low
 * point. The entities are created and committed in one transaction and grouped in a second one.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using cAux = BellaVan.CsUtil;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using System.Windows.Forms;
using System.Linq;
using ELRILOR;

namespace ELRILOR
{
    public partial class CSProfile
    {             
        #region ============================================== Label Profile Alignment
        /// <summary>
        /// Both outcomes return the group produced by GetProfileLabelingParams. The label group
        /// built below is only added to the drawing's group dictionary and is not returned.
        /// precision sets the decimal places of every number written, through "F" format strings
        /// and realtostat.
        /// </summary>
        public static Group LabelProfileAlignment(ObjectId OId, Group niveleta, int precision)
        {
            Autodesk.AutoCAD.ApplicationServices.Document ThisDrawing = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            double xIni;
            double xShiftx;
            double xScale;
            double yIni;
            double yScale;
            double d;
            double VFactor;
            string StyleName;
            Point3d orig;
            Point3d TxtLocation;
            string ProfsFData;
            Group niv;
            // A true result means nothing is drawn. The out values are only used on the false
            // branch.
            if (GetProfileLabelingParams(OId, ThisDrawing, out niv, out d, out VFactor, out StyleName, out TxtLocation, out xIni, out yIni, out xScale, out yScale, out xShiftx, out orig, out ProfsFData))
            {
                return niv;
            } else {

                AddRegAppTableRecord("ELRILOR_ProfileViewLabel");
                // Holds the ObjectId of every entity created in the loop, so the second
                // transaction can put them all into one group. If no polyline qualifies, this
                // stays empty and an empty group is still created.
                ObjectIdCollection labelsToGroup = new ObjectIdCollection();
                using (Transaction tr = ThisDrawing.Database.TransactionManager.StartTransaction())
                {
                    // CurrentSpaceId is whichever space is active, model or a layout, so the
                    // labels land there.
                    BlockTableRecord CSpace = (BlockTableRecord)tr.GetObject(ThisDrawing.Database.CurrentSpaceId, OpenMode.ForWrite);
                    TextStyleTable tstbl = (TextStyleTable)tr.GetObject(ThisDrawing.Database.TextStyleTableId, OpenMode.ForRead);
                    // The style is looked up by the name returned from GetProfileLabelingParams,
                    // and every MText and DBText below shares it.
                    ObjectId txtstyle = tstbl[StyleName];
                    TxtLocation = TxtLocation.Add(Vector3d.YAxis.MultiplyBy(-1 * VFactor));
                    
                    // ToList takes a snapshot of the group's entities before new entities are
                    // appended to the current space.
                    foreach (Entity ent in RalveTro.CSAlignment.GetGroupEntities(niveleta).ToList())
                    {
                        // Lines are skipped, and every other entity is cast to Polyline and
                        // treated as a vertical curve.
                        if (ent.GetType() != typeof(Line))
                        {
                            Polyline Pm = (Polyline)ent;
                            
                            // A station is the drawing X offset from the view origin plus the
                            // starting station, with no division by xScale. For example, orig.X
                            // 1000, StartPoint.X 1250 and xIni 0 give xi 250.
                            double xi = Pm.StartPoint.X - orig.X + xIni;
                            double xf = Pm.EndPoint.X - orig.X + xIni;

                            // Curves without DUCKPROF xdata get no labels at all.
                            if (Pm.GetXDataForApplication("DUCKPROF") == null) continue;
                            var ResultBuffer = Pm.GetXDataForApplication("DUCKPROF").AsArray();

                            double Rv = double.Parse((ResultBuffer[1].Value).ToString());
                            double tg = double.Parse((ResultBuffer[2].Value).ToString());
                            double I = double.Parse(ResultBuffer[3].Value.ToString());
                            double ymax = double.Parse(ResultBuffer[4].Value.ToString());
                            Point3d xvert = (Point3d)ResultBuffer[5].Value;
                            // The tangent legs run from halfway between the curve start and the
                            // intersection point, to that point, then to halfway between it and
                            // the curve end.
                            Polyline PlCurV = new Polyline();
                            PlCurV.AddVertexAt(0, cAux.Point2D(cAux.mid(Pm.StartPoint, xvert)), 0, 0, 0);
                            PlCurV.AddVertexAt(1, cAux.Point2D(xvert), 0, 0, 0);
                            PlCurV.AddVertexAt(2, cAux.Point2D(cAux.mid(Pm.EndPoint, xvert)), 0, 0, 0);
                            CSpace.AppendEntity(PlCurV);
                            tr.AddNewlyCreatedDBObject(PlCurV, true);
                            labelsToGroup.Add(PlCurV.ObjectId);

                            // The bounding box of the curve polyline places the bracket clear of
                            // the curve. Further down, it also detects an interior high or low
                            // point.
                            double ymaxm = ((Curve)Pm).GeometricExtents.MaxPoint.Y;
                            double yminm = ((Curve)Pm).GeometricExtents.MinPoint.Y;

                            double ys = I > 0 ? ymaxm + 2 * d : yminm - 2 * d;
                            Polyline PPRv = new Polyline();
                            PPRv.AddVertexAt(0, cAux.Point2D(new Point3d(Pm.StartPoint.X - 4 * d, ys, 0)), 0, 0, 0);
                            PPRv.AddVertexAt(1, cAux.Point2D(new Point3d(Pm.StartPoint.X, ys, 0)), 0, 0, 0);
                            PPRv.AddVertexAt(2, cAux.Point2D(new Point3d(Pm.StartPoint.X, ys - Math.Sign(I) * 4 * d, 0)), 0, 0, 0);
                            PPRv.AddVertexAt(3, cAux.Point2D(new Point3d(Pm.EndPoint.X, ys - Math.Sign(I) * 4 * d, 0)), 0, 0, 0);
                            PPRv.AddVertexAt(4, cAux.Point2D(new Point3d(Pm.EndPoint.X, ys, 0)), 0, 0, 0);
                            PPRv.AddVertexAt(5, cAux.Point2D(new Point3d(Pm.EndPoint.X + 4 * d, ys, 0)), 0, 0, 0);
                            CSpace.AppendEntity(PPRv);
                            tr.AddNewlyCreatedDBObject(PPRv, true);
                            labelsToGroup.Add(PPRv.ObjectId);

                            double MideText = 0.5;
                            // The text sits 3.5d inside the bracket at the middle station. With
                            // I>0 it is bottom-centred and grows upward; with I<0 it is
                            // top-centred and grows downward. Either way it stays between the
                            // bracket's lines.
                            Point3d TxtLoc = new Point3d(MideText * (Pm.StartPoint.X + Pm.EndPoint.X), ys + Math.Sign(I) * (-3.5) * d, 0);
                            MText acText = new MText();
                            double Txth = d;
                            acText.Attachment = I < 0 ? AttachmentPoint.TopCenter : AttachmentPoint.BottomCenter;
                            acText.TextStyleId = txtstyle;
                            acText.TextHeight = Txth;
                            acText.Location = TxtLoc;
                            acText.Rotation = 0;
                            acText.Contents = 2 * tg >= 40 * Txth ? string.Format("Rv={0:F" + precision + "}   Tg={1:F" + precision + "}   dI={2:F" + precision + "}%   Ymax={3:F" + precision + "}", Rv, tg, 100 * I, ymax) : 2 * tg >= 20 * Txth ? string.Format("Rv={0:F" + precision + "}   Tg={1:F" + precision + "}\ndI={2:F" + precision + "}%   Ymax={3:F" + precision + "}", Rv, tg, 100 * I, ymax) : string.Format("Rv={0:F" + precision + "}\nTg={1:F" + precision + "}\ndI={2:F" + precision + "}%\nYmax={3:F" + precision + "}", Rv, tg, 100 * I, ymax);
                            CSpace.AppendEntity(acText);
                            tr.AddNewlyCreatedDBObject(acText, true);
                            labelsToGroup.Add(acText.ObjectId);

                            // Circles of radius 0.375d mark the curve's start and end points.
                            Circle Dr = new Circle(Pm.StartPoint, Vector3d.ZAxis, 0.375 * d);
                            CSpace.AppendEntity(Dr);
                            tr.AddNewlyCreatedDBObject(Dr, true);
                            labelsToGroup.Add(Dr.ObjectId);

                            Dr = new Circle(Pm.EndPoint, Vector3d.ZAxis, 0.375 * d);
                            CSpace.AppendEntity(Dr);
                            tr.AddNewlyCreatedDBObject(Dr, true);
                            labelsToGroup.Add(Dr.ObjectId);

                            //vertical line + text
                            Polyline pl24 = new Polyline();
                            Point3d vsta, vdel;
                            // The leader at the start station runs from 5d to 15d beyond ys, on
                            // the side away from the curve, because Math.Sign(I) points the same
                            // way as the bracket offset.
                            vsta = new Point3d(Pm.StartPoint.X, ys + Math.Sign(I) * 5 * d, 0);
                            pl24.AddVertexAt(0, cAux.Point2D(vsta), 0, 0, 0);
                            vdel = new Point3d(Pm.StartPoint.X, vsta.Y + Math.Sign(I) * 10 * d, 0);
                            pl24.AddVertexAt(1, cAux.Point2D(vdel), 0, 0, 0);
                            CSpace.AppendEntity(pl24);
                            tr.AddNewlyCreatedDBObject(pl24, true);
                            labelsToGroup.Add(pl24.ObjectId);

                            // Two vertical texts (rotation π/2) sit at the leader's midpoint.
                            // BottomCenter with a -0.1d X shift puts the station text left of the
                            // leader, and TopCenter with +0.1d puts the elevation on its right.
                            DBText VTxt = new DBText();
                            VTxt.TextStyleId = txtstyle;
                            VTxt.Height = d;
                            VTxt.Justify = AttachmentPoint.BottomCenter;
                            VTxt.Position = cAux.mid(vsta, vdel).Add(Vector3d.XAxis.MultiplyBy(-0.1 * d));
                            VTxt.Rotation = 0.5 * Math.PI;
                            // With a justification other than left-baseline, AlignmentPoint
                            // governs placement, so it is set to the same point as Position.
                            VTxt.AlignmentPoint = VTxt.Position;
                            VTxt.TextString = cAux.realtostat(xi, precision);
                            CSpace.AppendEntity(VTxt);
                            tr.AddNewlyCreatedDBObject(VTxt, true);
                            labelsToGroup.Add(VTxt.ObjectId);


                            VTxt = new DBText();
                            VTxt.TextStyleId = txtstyle;
                            VTxt.Height = d;
                            VTxt.Justify = AttachmentPoint.TopCenter;
                            VTxt.Position = cAux.mid(vsta, vdel).Add(Vector3d.XAxis.MultiplyBy(0.1 * d));
                            VTxt.Rotation = 0.5 * Math.PI;
                            VTxt.AlignmentPoint = VTxt.Position;
                            // The elevation converts drawing Y back to profile units as yIni + (Y
                            // - orig.Y)/yScale. For example, orig.Y 500, Y 530, yIni 100 and
                            // yScale 10 give 103.
                            VTxt.TextString = string.Format("{0:F" + precision + "}", yIni + (Pm.StartPoint.Y - orig.Y) / yScale);
                            CSpace.AppendEntity(VTxt);
                            tr.AddNewlyCreatedDBObject(VTxt, true);
                            labelsToGroup.Add(VTxt.ObjectId);

                            // The same leader and text pair is repeated at the curve end, using xf
                            // and the end elevation.
                            pl24 = new Polyline();
                            vsta = new Point3d(Pm.EndPoint.X, ys + Math.Sign(I) * 5 * d, 0);
                            pl24.AddVertexAt(0, cAux.Point2D(vsta), 0, 0, 0);
                            vdel = new Point3d(Pm.EndPoint.X, vsta.Y + Math.Sign(I) * 10 * d, 0);
                            pl24.AddVertexAt(1, cAux.Point2D(vdel), 0, 0, 0);
                            CSpace.AppendEntity(pl24);
                            tr.AddNewlyCreatedDBObject(pl24, true);
                            labelsToGroup.Add(pl24.ObjectId);

                            VTxt = new DBText();
                            VTxt.TextStyleId = txtstyle;
                            VTxt.Height = d;
                            VTxt.Justify = AttachmentPoint.BottomCenter;
                            VTxt.Position = cAux.mid(vsta, vdel).Add(Vector3d.XAxis.MultiplyBy(-0.1 * d));
                            VTxt.Rotation = 0.5 * Math.PI;
                            VTxt.AlignmentPoint = VTxt.Position;
                            VTxt.TextString = cAux.realtostat(xf, precision);
                            CSpace.AppendEntity(VTxt);
                            tr.AddNewlyCreatedDBObject(VTxt, true);
                            labelsToGroup.Add(VTxt.ObjectId);


                            VTxt = new DBText();
                            VTxt.TextStyleId = txtstyle;
                            VTxt.Height = d;
                            VTxt.Justify = AttachmentPoint.TopCenter;
                            VTxt.Position = cAux.mid(vsta, vdel).Add(Vector3d.XAxis.MultiplyBy(0.1 * d));
                            VTxt.Rotation = 0.5 * Math.PI;
                            VTxt.AlignmentPoint = VTxt.Position;
                            VTxt.TextString = string.Format("{0:F" + precision + "}", yIni + (Pm.EndPoint.Y - orig.Y) / yScale);
                            CSpace.AppendEntity(VTxt);
                            tr.AddNewlyCreatedDBObject(VTxt, true);
                            labelsToGroup.Add(VTxt.ObjectId);

                            // These are the incoming and outgoing tangent grades in profile units.
                            // Each is the vertical drawing difference divided by yScale, over the
                            // unscaled horizontal drawing difference, which matches how xi and xf
                            // are formed.
                            double m1 = (xvert.Y - Pm.StartPoint.Y) / (yScale * (xvert.X - Pm.StartPoint.X));
                            double m2 = (Pm.EndPoint.Y - xvert.Y) / (yScale * (Pm.EndPoint.X - xvert.X));

                            // If the curve's extents reach above the higher end or below the lower
                            // end, the grade changes sign inside the curve. The curve then has an
                            // interior highest or lowest point to mark.
                            if (ymaxm > Math.Max(Pm.StartPoint.Y, Pm.EndPoint.Y) || yminm < Math.Min(Pm.StartPoint.Y, Pm.EndPoint.Y))
                            {
                                double xlv;
                                double ylv = 0;
                                // The turning point is measured from whichever end has the flatter
                                // grade. A tie falls to the end-based branch.
                                if (Math.Abs(m1) < Math.Abs(m2))
                                {
                                    ylv = yIni + (Pm.StartPoint.Y - orig.Y) / yScale;
                                    xlv = xi + Math.Abs(m1) * Rv;
                                    // The grade reaches zero at distance x = |m1|·Rv from the
                                    // start, and the elevation there is y0 + m1·x + x²·I/(4·tg),
                                    // the parabola term. For example, m1 0.02, I -0.04, Rv 3000
                                    // and tg 60 give x 60 and ylv = y0 + 1.2 - 0.6 = y0 + 0.6.
                                    ylv = ylv + m1 * (xlv - xi) + Math.Pow((xlv - xi) / tg, 2) * I * tg * 0.25;
                                    // The station and elevation are mapped back to drawing
                                    // coordinates by inverting the xi and elevation formulas. This
                                    // reuses TxtLoc and overwrites TxtLocation.
                                    TxtLoc = orig.Add(Vector3d.XAxis.MultiplyBy(xlv - xIni));
                                    TxtLocation = TxtLoc.Add(Vector3d.YAxis.MultiplyBy(yScale * (ylv - yIni)));
                                }
                                else
                                {
                                    ylv = yIni + (Pm.EndPoint.Y - orig.Y) / yScale;
                                    // This mirrors the start-based case from the end. xi + 2·tg
                                    // serves as the end station, and the position is walked back
                                    // from the end elevation by |m2|·Rv.
                                    xlv = xi + 2 * tg - Math.Abs(m2) * Rv;
                                    ylv = ylv - m2 * (xf - xlv) + Math.Pow((xf - xlv) / tg, 2) * I * tg * 0.25;
                                    TxtLoc = orig.Add(Vector3d.XAxis.MultiplyBy(xlv - xIni));
                                    TxtLocation = TxtLoc.Add(Vector3d.YAxis.MultiplyBy(yScale * (ylv - yIni)));
                                }

                                Polyline acPolLn = new Polyline();
                                // For I<0 the marker is a triangle with its apex on the high point
                                // and its base d below, plus a stem down to 2.5d. Otherwise the
                                // same shape is flipped above the low point.
                                if (I < 0)
                                {
                                    acPolLn.AddVertexAt(0, cAux.Point2D(TxtLocation.Add(new Vector3d(-0.5 * d, -1 * d, 0))), 0, 0, 0);
                                    acPolLn.AddVertexAt(1, cAux.Point2D(TxtLocation), 0, 0, 0);
                                    acPolLn.AddVertexAt(2, cAux.Point2D(TxtLocation.Add(new Vector3d(0.5 * d, -1 * d, 0))), 0, 0, 0);
                                    acPolLn.AddVertexAt(3, cAux.Point2D(TxtLocation.Add(new Vector3d(-0.5 * d, -1 * d, 0))), 0, 0, 0);
                                    acPolLn.AddVertexAt(4, cAux.Point2D(TxtLocation.Add(new Vector3d(0, -1 * d, 0))), 0, 0, 0);
                                    acPolLn.AddVertexAt(5, cAux.Point2D(TxtLocation.Add(new Vector3d(0, -2.5 * d, 0))), 0, 0, 0);

                                    CSpace.AppendEntity(acPolLn);
                                    tr.AddNewlyCreatedDBObject(acPolLn, true);
                                    labelsToGroup.Add(acPolLn.ObjectId);

                                    DBText acText3 = new DBText();
                                    acText3.TextStyleId = txtstyle;
                                    acText3.Height = d;
                                    // The vertical station text ends (MiddleRight) 3d below the
                                    // point, so it runs downward beneath the stem. The elevation
                                    // is horizontal and centred 0.5d above the point.
                                    acText3.Justify = AttachmentPoint.MiddleRight;
                                    acText3.Position = TxtLocation.Add(Vector3d.YAxis.MultiplyBy(-3 * d));
                                    acText3.Rotation = 0.5 * Math.PI;
                                    acText3.AlignmentPoint = acText3.Position;
                                    acText3.TextString = cAux.realtostat(xlv, precision);
                                    CSpace.AppendEntity(acText3);
                                    tr.AddNewlyCreatedDBObject(acText3, true);
                                    labelsToGroup.Add(acText3.ObjectId);

                                    acText3 = new DBText();
                                    acText3.TextStyleId = txtstyle;
                                    acText3.Height = d;
                                    acText3.Justify = AttachmentPoint.BaseCenter;
                                    acText3.Position = TxtLocation.Add(Vector3d.YAxis.MultiplyBy(0.5 * d));
                                    acText3.Rotation = 0;
                                    acText3.AlignmentPoint = acText3.Position;
                                    acText3.TextString = string.Format("{0:F" + precision + "}", ylv);
                                    CSpace.AppendEntity(acText3);
                                    tr.AddNewlyCreatedDBObject(acText3, true);
                                    labelsToGroup.Add(acText3.ObjectId);
                                }
                                else
                                {
                                    acPolLn.AddVertexAt(0, cAux.Point2D(TxtLocation.Add(new Vector3d(0.5 * d, d, 0))), 0, 0, 0);
                                    acPolLn.AddVertexAt(1, cAux.Point2D(TxtLocation), 0, 0, 0);
                                    acPolLn.AddVertexAt(2, cAux.Point2D(TxtLocation.Add(new Vector3d(-0.5 * d, d, 0))), 0, 0, 0);
                                    acPolLn.AddVertexAt(3, cAux.Point2D(TxtLocation.Add(new Vector3d(0.5 * d, 1 * d, 0))), 0, 0, 0);
                                    acPolLn.AddVertexAt(4, cAux.Point2D(TxtLocation.Add(new Vector3d(0, 1 * d, 0))), 0, 0, 0);
                                    acPolLn.AddVertexAt(5, cAux.Point2D(TxtLocation.Add(new Vector3d(0, 2.5 * d, 0))), 0, 0, 0);

                                    CSpace.AppendEntity(acPolLn);
                                    tr.AddNewlyCreatedDBObject(acPolLn, true);
                                    labelsToGroup.Add(acPolLn.ObjectId);

                                    DBText acText3 = new DBText();
                                    acText3.TextStyleId = txtstyle;
                                    acText3.Height = d;
                                    acText3.Justify = AttachmentPoint.MiddleRight;
                                    // Here the station text ends 0.5d below the low point and runs
                                    // downward. The elevation is centred 3d above, over the stem.
                                    acText3.Position = TxtLocation.Add(Vector3d.YAxis.MultiplyBy(-0.5 * d));
                                    acText3.Rotation = 0.5 * Math.PI;
                                    acText3.AlignmentPoint = acText3.Position;
                                    acText3.TextString = cAux.realtostat(xlv, precision);
                                    CSpace.AppendEntity(acText3);
                                    tr.AddNewlyCreatedDBObject(acText3, true);
                                    labelsToGroup.Add(acText3.ObjectId);

                                    acText3 = new DBText();
                                    acText3.TextStyleId = txtstyle;
                                    acText3.Height = d;
                                    acText3.Justify = AttachmentPoint.BaseCenter;
                                    acText3.Position = TxtLocation.Add(Vector3d.YAxis.MultiplyBy(3 * d));
                                    acText3.Rotation = 0;
                                    acText3.AlignmentPoint = acText3.Position;
                                    acText3.TextString = string.Format("{0:F" + precision + "}", ylv);
                                    CSpace.AppendEntity(acText3);
                                    tr.AddNewlyCreatedDBObject(acText3, true);
                                    labelsToGroup.Add(acText3.ObjectId);
                                }
                            }
                        }
                    }

                    // Commit the label entities before grouping them
                    tr.Commit();
                }

                // Start transaction to create the label group
                using (Transaction tr = ThisDrawing.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord CSpace = (BlockTableRecord)tr.GetObject(ThisDrawing.Database.CurrentSpaceId, OpenMode.ForRead);
                    
                    string labelGroupName = "CS__ProfileViewElementsLabel";
                    DBDictionary groupDic = (DBDictionary)tr.GetObject(ThisDrawing.Database.GroupDictionaryId, OpenMode.ForWrite);
                    Group a = new Group(labelGroupName, true);
                    // Adding under the key "*" makes AutoCAD give the group an anonymous name, so
                    // each call adds a new group instead of replacing one. The constructor's
                    // string is the group's description, and true makes the group selectable.
                    groupDic.SetAt("*", a);
                    // Members are appended only after the group is in the dictionary, using the
                    // ids gathered in the first, already committed transaction.
                    a.Append(labelsToGroup);
                    tr.AddNewlyCreatedDBObject(a, true);

                    tr.Commit();
                }
                // niv is returned exactly as GetProfileLabelingParams set it.
                return niv;
            }
        }
        #endregion ============================================== Label Profile Alignment
    }
}
