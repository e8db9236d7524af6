/*
 * Labels elevations on a profile view at the given stations. After the labelling parameters and a
 * profile line are requested, every line and polyline segment in that line's group is converted
 * into profile coordinates (station, elevation). For each station the elevation is interpolated on
 * the segment containing it. A vertical leader with rotated elevation text is drawn for each
 * station, plus an optional height bar from the view origin. The first transaction creates the
 * entities. A second transaction adds the labels to the returned group and collects any height
 * bars into a new anonymous group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;

using static BellaVan.BellaVan;

namespace ELRILOR
{
    public partial class CSProfile
    {

        public static Group LabelProfileLevels(ObjectId OId, List<double> staList, int precision)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;

            // Запрашиваем параметры размещения надписей и полки
            double oX, labelHeight, oY, shelfLength, labelGap, vScale;
            string profileLabelStyle, profileViewLabel;
            // If the parameter helper returns true, the group it produced is returned at once and
            // nothing is drawn.
            if (GetProfileLabelingParams(OId, doc, out var grp, out labelHeight, out shelfLength, out profileLabelStyle, out var outPt, out oX, out oY, out labelGap, out vScale, out _, out var oPt, out profileViewLabel)) return grp;

            // Запрашиваем полилинию с отметками профиля
            var peo = new PromptEntityOptions("\nSelect profile line to label:");
            peo.SetRejectMessage("Selected entity MUST be LINE or LWPOLYLINE! Try again!");
            peo.AddAllowedClass(typeof(Line), true);
            peo.AddAllowedClass(typeof(Polyline), true);
            var outPo = doc.Editor.GetEntity(peo);
            if (outPo.Status != PromptStatus.OK) return grp;
            var OIdPoly = outPo.ObjectId;

            // Запрашиваем нужна ли высота ног маркера профиля
            var pko = new PromptKeywordOptions("\nDraw height bars?");
            pko.Keywords.Add("Yes");
            pko.Keywords.Add("No");
            pko.AppendKeywordsToMessage = true;
            var outKw = doc.Editor.GetKeywords(pko);
            // A cancelled keyword prompt leaves StringResult not equal to "Yes", so height bars
            // are then skipped.
            var IsDrawHeightBars = outKw.StringResult == "Yes";

            var profileGroup = RalveTro.PlanCommand.GetGroupForObjectId(OIdPoly);
            // Labels are drawn for the whole group of the picked entity, not just the picked
            // entity itself.
            LabelProfileAlignment(OId, profileGroup, precision);

            //Формируем список профиля
            var polyProfilePoints = new List<double[]>();
            // Only entities of exactly type Line or Polyline contribute segments; any other type
            // in the group is ignored.
            foreach (var en in RalveTro.CSAlignment.GetGroupEntities(profileGroup).ToList())
            {
                if (en.GetType() == typeof(Line))
                {
                    var pt1 = ((Line)en).StartPoint;
                    var pt2 = ((Line)en).EndPoint;
                    // Endpoints are ordered by X so each entry holds [xLow, yLow, xHigh, yHigh];
                    // the station lookup relies on this.
                    if (pt1.X > pt2.X)
                    {
                        var t = pt1;
                        pt1 = pt2;
                        pt2 = t;
                    }
                    // Drawing coordinates become profile coordinates: X relative to oPt plus oX, Y
                    // relative to oPt divided by vScale plus oY. With oPt=(100,200), oX=0, oY=50,
                    // vScale=10, point (150,300) becomes station 50, elevation 60.
                    polyProfilePoints.Add(new double[4] { pt1.X - oPt.X + oX, (pt1.Y - oPt.Y) / vScale + oY, pt2.X - oPt.X + oX, (pt2.Y - oPt.Y) / vScale + oY });
                }
                else if (en.GetType() == typeof(Polyline))
                {
                    var po = (Polyline)en;
                    var pt1 = po.GetPoint2dAt(0);
                    for (var i = 1; i < po.NumberOfVertices; i++)
                    {
                        var pt2 = po.GetPoint2dAt(i);
                        var lo = pt1.X <= pt2.X ? pt1 : pt2;
                        var hi = pt1.X <= pt2.X ? pt2 : pt1;
                        polyProfilePoints.Add(new double[4] { lo.X - oPt.X + oX, (lo.Y - oPt.Y) / vScale + oY, hi.X - oPt.X + oX, (hi.Y - oPt.Y) / vScale + oY });
                        pt1 = pt2;
                    }
                }
            }

            // Задаем плоскость вывода текста
            var txtPlane = new Plane(0, 0, 1, 0);

            // Регистрируем типы объектов для хранения ссылки на вид профиля
            AddRegAppTableRecord("ELRILOR_ProfileViewLabel");

            // Рисуем линии выноски и линии высоты
            var labObjIdCol = new ObjectIdCollection();
            var heightBarsObjIdCol = new ObjectIdCollection();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                TextStyleTable tst = (TextStyleTable)tr.GetObject(doc.Database.TextStyleTableId, OpenMode.ForRead);
                var txtStyleObjId = tst[profileLabelStyle];

                outPt = outPt.Add(Vector3d.YAxis.MultiplyBy(-1.0 * shelfLength));

                foreach (var sta in staList)
                {
                    // The range is half-open, so a station equal to the last segment's end is not
                    // labelled. Vertical segments never match. Only the first matching segment is
                    // used.
                    var i = polyProfilePoints.ToArray().Where(x => x[0] <= sta && sta < x[2]).ToArray();
                    if (i.Length == 0) continue;
                    // The denominator is clamped to stay above zero. For segment [0,50,10,60] and
                    // sta=4, the slope is 1 and the elevation is 54.
                    var iee = (i[0][3] - i[0][1]) / Math.Max(i[0][2] - i[0][0], 1.0e-10);
                    var ale = i[0][1] + (sta - i[0][0]) * iee;

                    if (IsDrawHeightBars)
                    {
                        // The inverse of the profile transform applies here. The bar starts at oPt
                        // shifted by sta-oX along X and rises (ale-oY)*vScale drawing units.
                        var ln = new Autodesk.AutoCAD.DatabaseServices.Line(oPt.Add(Vector3d.XAxis.MultiplyBy(sta - oX)), oPt.Add(Vector3d.XAxis.MultiplyBy(sta - oX)).Add(Vector3d.YAxis.MultiplyBy((ale - oY) * vScale)));
                        btr.AppendEntity(ln);
                        tr.AddNewlyCreatedDBObject(ln, true);
                        heightBarsObjIdCol.Add(ln.ObjectId);
                    }

                    // outPt was already lowered by shelfLength, so each leader runs up to the
                    // picked point's original height.
                    var outPtLab = outPt.Add(Vector3d.XAxis.MultiplyBy(sta - oX));

                    {
                        var ln = new Autodesk.AutoCAD.DatabaseServices.Line(outPtLab, outPtLab.Add(Vector3d.YAxis.MultiplyBy(shelfLength)));
                        btr.AppendEntity(ln);
                        tr.AddNewlyCreatedDBObject(ln, true);
                        labObjIdCol.Add(ln.ObjectId);
                    }

                    {
                        var tx = new DBText
                        {
                            TextStyleId = txtStyleObjId,
                            Height = labelHeight,
                            Justify = AttachmentPoint.BottomCenter,
                            Position = outPtLab.Add(Vector3d.YAxis.MultiplyBy(0.5 * shelfLength)).Add(Vector3d.XAxis.MultiplyBy(-0.1 * labelHeight)),
                            Rotation = 0.5 * Math.PI
                        };
                        // Bottom-center justification positions the text by its alignment point,
                        // so it is set to the same point.
                        tx.AlignmentPoint = tx.Position;
                        // The number of decimals comes from precision. With precision 2, 54.1234
                        // becomes "54.12".
                        tx.TextString = string.Format("{0:F" + precision + "}", ale);
                        btr.AppendEntity(tx);
                        tr.AddNewlyCreatedDBObject(tx, true);
                        // Extents exist only once the text is in the database. The text is turned
                        // 90°, so its length lies along Y. A 12-unit text on a 10-unit shelf gets
                        // a factor of 0.75; short texts keep 1.
                        tx.WidthFactor = Math.Min(1, 0.9 * shelfLength / (tx.GeometricExtents.MaxPoint.Y - tx.GeometricExtents.MinPoint.Y));
                        labObjIdCol.Add(tx.ObjectId);

                    }
                }

                tr.Commit();
            }

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                var groupDict = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);

                // The group returned by the parameter helper is looked up by name and receives the
                // leaders and texts.
                var prGr = (Group)tr.GetObject(groupDict.GetAt(grp.Name), OpenMode.ForWrite);
                prGr.Append(labObjIdCol);

                if (heightBarsObjIdCol.Count != 0)
                {
                    var clPrGr = new Group("CS__ProfileViewHeightBars", true);
                    // Key "*" makes the group anonymous. The string passed to the constructor is
                    // its description.
                    groupDict.SetAt("*", clPrGr);
                    clPrGr.Append(heightBarsObjIdCol);
                    tr.AddNewlyCreatedDBObject(clPrGr, true);
                }

                tr.Commit();
            }

            return grp;
        }

    }
}
