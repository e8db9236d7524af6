/*
 * Draws a grade-labeling band for a profile view: after reading label parameters and letting the
 * user pick a stored alignment, it places one vertical tick per stored point with its X and Y
 * values beside it. Between each pair of neighbouring ticks it adds a slanted line pointing up or
 * down, with the grade above it and the horizontal distance below it. Every new entity's id is
 * collected and, after the drawing transaction commits, appended in a second transaction to the
 * group returned by the parameter lookup. That same group is returned on every path, including
 * early exits.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Linq;

namespace ELRILOR
{
    public partial class CSProfile
    {
        /// <summary>
        /// Returns immediately with the group from the parameter lookup if that lookup reports true
        /// or the user cancels the selection dialog; otherwise it draws labels and then returns the
        /// same group with the new entities added.
        /// </summary>
        public static Group LabelProfileGrades(
            ObjectId OId, int precision, int percent, string pfx)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core
                    .Application.DocumentManager.MdiActiveDocument;
            double scale, x0, y0, labelheight, pergradeh, vscale, datum;
            Point3d sp, ep;
            Group GroupSect;
            string txtstyle, lbl;
            if (GetProfileLabelingParams(OId, doc,
                out GroupSect, out labelheight, out pergradeh, out txtstyle, out sp, out x0, out y0, out scale, out vscale, out datum, out ep, out lbl))
                return GroupSect;

            // The dialog lists entries stored under "ELRILOR_ProfileAlignments"; its strResult
            // names the record that is read further down.
            BellaVan.SelectDesignItem SelSec =
                new BellaVan.SelectDesignItem("ELRILOR_ProfileAlignments", false);
            var rst = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(SelSec);
            if (rst != System.Windows.Forms.DialogResult.OK) return GroupSect;

            // XY plane with normal along Z, used only to turn the slope line's direction into a
            // text rotation angle.
            Autodesk.AutoCAD.Geometry.Plane pl =
                new Autodesk.AutoCAD.Geometry.Plane(0d, 0d, 1d, 0d);
            AddRegAppTableRecord("ELRILOR_ProfileViewLabel");

            // Each record entry's value is cast to Point3d, using X as the horizontal position and
            // Y as the value printed and used for grades; the code reads gr[0] directly, so the
            // record must hold at least one entry.
            var gr = BellaVan.NOD.getXRecord(
                "ELRILOR_ProfileAlignments", SelSec.strResult).
                AsArray().ToList();

            // Collects every entity created below so they can be added to the group once the
            // drawing transaction has committed.
            ObjectIdCollection ids = new ObjectIdCollection();

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord acBlkTblRec = (BlockTableRecord)tr.GetObject(
                    doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                TextStyleTable trst = (TextStyleTable)tr.GetObject(
                    doc.Database.TextStyleTableId, OpenMode.ForRead);

                // Falls back to the "Standard" style when the configured text style name is not in
                // the drawing.
                ObjectId txtstid = trst.Has(txtstyle) ? trst[txtstyle] : trst["Standard"];

                // Moves the base point down one band height, so the band spans from the new sp up
                // to the original sp.
                sp += Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                    .MultiplyBy(-1 * pergradeh);

                // Ticks sit at their X value minus x0 from the base point, so a point with X equal
                // to x0 lands exactly on sp.
                var l1sp = sp + Autodesk.AutoCAD.Geometry.Vector3d.XAxis
                    .MultiplyBy(((Point3d)gr[0].Value).X - x0);
                var l1ep = l1sp;
                Autodesk.AutoCAD.DatabaseServices.Line l1, l2, l3;
                DBText txt;
                Point3d lp0;
                double prevz;
                string sty;
                Autodesk.AutoCAD.Geometry.Vector3d v;

                l1ep += Autodesk.AutoCAD.Geometry.Vector3d.YAxis.MultiplyBy(pergradeh);
                l1 = new Autodesk.AutoCAD.DatabaseServices.Line(l1sp, l1ep);
                acBlkTblRec.AppendEntity(l1);
                tr.AddNewlyCreatedDBObject(l1, true);
                ids.Add(l1.ObjectId);

                txt = new DBText();
                txt.TextStyleId = txtstid;
                txt.Height = labelheight;
                txt.Justify = AttachmentPoint.BottomCenter;
                txt.Position = l1sp + Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                    .MultiplyBy(.5 * pergradeh) +
                    Autodesk.AutoCAD.Geometry.Vector3d.XAxis
                    .MultiplyBy(-.1 * labelheight);
                txt.Rotation = Math.PI / 2;
                txt.AlignmentPoint = txt.Position;
                txt.TextString = txt.TextString =
                    BellaVan.CsUtil.realtostat(((Point3d)gr[0].Value).X, precision);
                acBlkTblRec.AppendEntity(txt);

                tr.AddNewlyCreatedDBObject(txt, true);
                // Texts are rotated 90°, so their Y extent is their on-screen length; this shrinks
                // the width factor until that length fits 90% of the band height, never stretching
                // above 1. Example: band height 10 and text extent 12 give 0.9*10/12 = 0.75.
                txt.WidthFactor = Math.Min(1, .9 * pergradeh / (txt.GeometricExtents.MaxPoint.Y -
                    txt.GeometricExtents.MinPoint.Y));
                ids.Add(txt.ObjectId);

                // Second label of the first tick, placed on the opposite side of the tick from the
                // X label and showing the point's Y value.
                txt = new DBText();
                txt.TextStyleId = txtstid;
                txt.Height = labelheight;
                txt.Justify = AttachmentPoint.TopCenter;
                txt.Position = l1sp + Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                    .MultiplyBy(.5 * pergradeh) +
                    Autodesk.AutoCAD.Geometry.Vector3d.XAxis
                    .MultiplyBy(.1 * labelheight);
                txt.Rotation = Math.PI / 2;
                txt.AlignmentPoint = txt.Position;
                txt.TextString = string.Format("{0:F" + precision.ToString() + "}",
                    ((Point3d)gr[0].Value).Y);
                acBlkTblRec.AppendEntity(txt);
                tr.AddNewlyCreatedDBObject(txt, true);
                txt.WidthFactor = Math.Min(1, .9 * pergradeh / (txt.GeometricExtents.MaxPoint.Y -
                    txt.GeometricExtents.MinPoint.Y));
                ids.Add(txt.ObjectId);

                // lp0 and prevz carry the previous tick's base point and Y value into each loop
                // pass and are advanced at the end of every pass.
                lp0 = l1sp;
                prevz = ((Point3d)gr[0].Value).Y;
                // Grade suffix: 100 gives "%", 1000 gives "‰", and any other multiplier prints the
                // number with no suffix.
                sty = "";
                if (percent == 100) sty = "%";
                else if (percent == 1000) sty = "‰";

                // Each further point gets a tick with its two labels, then a slope symbol and two
                // labels centred between this tick and the previous one.
                foreach (var pct in gr.Skip(1))
                {
                    double x1 = ((Point3d)pct.Value).X;
                    double z1 = ((Point3d)pct.Value).Y;

                    v = Autodesk.AutoCAD.Geometry.Vector3d.XAxis
                    .MultiplyBy(x1 - x0);
                    var l2sp = sp + v;
                    var l2ep = l2sp;

                    l2ep += Autodesk.AutoCAD.Geometry.Vector3d.YAxis.MultiplyBy(pergradeh);
                    l2 = new Autodesk.AutoCAD.DatabaseServices.Line(l2sp, l2ep);
                    acBlkTblRec.AppendEntity(l2);
                    tr.AddNewlyCreatedDBObject(l2, true);
                    ids.Add(l2.ObjectId);
                    txt = new DBText();
                    txt.TextStyleId = txtstid;
                    txt.Height = labelheight;
                    txt.Justify = AttachmentPoint.BottomCenter;
                    txt.Position = l2sp + Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                        .MultiplyBy(.5 * pergradeh) +
                        Autodesk.AutoCAD.Geometry.Vector3d.XAxis
                        .MultiplyBy(-.1 * labelheight);
                    txt.Rotation = Math.PI / 2;
                    // Unlike the first tick's labels, the alignment point here (which places text
                    // that is not left-justified) is nudged 0.1 label height along the band,
                    // upward for this label and downward for the next.
                    txt.AlignmentPoint = txt.Position +
                        Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                        .MultiplyBy(.1 * labelheight);
                    txt.TextString = BellaVan.CsUtil.realtostat(x1, precision);

                    acBlkTblRec.AppendEntity(txt);
                    tr.AddNewlyCreatedDBObject(txt, true);
                    txt.WidthFactor = Math.Min(1, .9 * pergradeh / (txt.GeometricExtents.MaxPoint.Y -
                        txt.GeometricExtents.MinPoint.Y));
                    ids.Add(txt.ObjectId);
                    txt = new DBText();
                    txt.TextStyleId = txtstid;
                    txt.Height = labelheight;
                    txt.Justify = AttachmentPoint.TopCenter;
                    txt.Position = l2sp + Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                        .MultiplyBy(.5 * pergradeh) +
                        Autodesk.AutoCAD.Geometry.Vector3d.XAxis
                        .MultiplyBy(.1 * labelheight);
                    txt.Rotation = Math.PI / 2;
                    txt.AlignmentPoint = txt.Position +
                        Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                        .MultiplyBy(-.1 * labelheight);
                    txt.TextString = string.Format("{0:F" + precision.ToString() + "}", z1);
                    acBlkTblRec.AppendEntity(txt);
                    tr.AddNewlyCreatedDBObject(txt, true);
                    txt.WidthFactor = Math.Min(1, .9 * pergradeh / (txt.GeometricExtents.MaxPoint.Y -
                        txt.GeometricExtents.MinPoint.Y));
                    ids.Add(txt.ObjectId);

                    // Anchor for the slope symbol: halfway between the previous and current tick,
                    // at mid-height of the band.
                    var p = BellaVan.CsUtil.mid(lp0, l2sp) +
                            Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                            .MultiplyBy(.5 * pergradeh);

                    // The symbol spans 10 label heights across and 2.4 up or down, rising when Y
                    // increases; equal Y values fall to the descending branch.
                    if (z1 > prevz)
                        l3 = new Autodesk.AutoCAD.DatabaseServices.Line(
                            p + new Autodesk.AutoCAD.Geometry.Vector3d(-5 * labelheight, -1.2 * labelheight, 0),
                            p + new Autodesk.AutoCAD.Geometry.Vector3d(5 * labelheight, 1.2 * labelheight, 0));
                    else
                        l3 = new Autodesk.AutoCAD.DatabaseServices.Line(
                            p + new Autodesk.AutoCAD.Geometry.Vector3d(-5 * labelheight, 1.2 * labelheight, 0),
                            p + new Autodesk.AutoCAD.Geometry.Vector3d(5 * labelheight, -1.2 * labelheight, 0));
                    acBlkTblRec.AppendEntity(l3);
                    tr.AddNewlyCreatedDBObject(l3, true);
                    ids.Add(l3.ObjectId);

                    // Because ticks are offset by X minus x0, h equals the difference of the two X
                    // values; equal X values make h zero, and the grade division then yields an
                    // infinite or NaN value.
                    double h = l2sp.X - lp0.X;
                    // Example: Y rising from 100 to 102 over h = 50 gives va = 0.04, printed with
                    // percent 100 and precision 2 as "4.00%"; the absolute value is shown, and
                    // direction is conveyed only by the line's slant.
                    double va = (z1 - prevz) / h;

                    txt = new DBText();
                    txt.TextStyleId = txtstid;
                    txt.Height = labelheight;
                    txt.Justify = AttachmentPoint.BottomCenter;
                    txt.Position = p + Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                        .MultiplyBy(.15 * labelheight);
                    // Rotating the text to the symbol line's angle on the XY plane makes the grade
                    // read along the slanted line.
                    txt.Rotation = l3.StartPoint.GetVectorTo(l3.EndPoint)
                        .AngleOnPlane(pl);
                    txt.AlignmentPoint = p + Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                        .MultiplyBy(.15 * labelheight);
                    txt.TextString = string.Format("{0:F" + precision.ToString() + "}" + sty,
                        percent * Math.Abs(va));
                    acBlkTblRec.AppendEntity(txt);
                    tr.AddNewlyCreatedDBObject(txt, true);
                    ids.Add(txt.ObjectId);

                    // Distance label below the symbol line, prefixed with pfx and sharing its
                    // rotation.
                    txt = new DBText();
                    txt.TextStyleId = txtstid;
                    txt.Height = labelheight;
                    txt.Justify = AttachmentPoint.TopCenter;
                    txt.Position = p + Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                        .MultiplyBy(.15 * labelheight);
                    txt.Rotation = l3.StartPoint.GetVectorTo(l3.EndPoint)
                        .AngleOnPlane(pl);
                    txt.AlignmentPoint = p + Autodesk.AutoCAD.Geometry.Vector3d.YAxis
                        .MultiplyBy(-.15 * labelheight);
                    txt.TextString = string.Format(pfx + "{0:F" + precision.ToString() + "}",
                        h);
                    acBlkTblRec.AppendEntity(txt);
                    tr.AddNewlyCreatedDBObject(txt, true);
                    txt.WidthFactor = Math.Min(1, .9 * pergradeh / (txt.GeometricExtents.MaxPoint.Y -
                        txt.GeometricExtents.MinPoint.Y));
                    ids.Add(txt.ObjectId);

                    lp0 = l2sp;
                    prevz = z1;
                }

                // Committing here makes the new entities database-resident before they are added
                // to the group in the next transaction.
                tr.Commit();
            }
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord acBlkTblRec = (BlockTableRecord)tr.GetObject(
                    doc.Database.CurrentSpaceId, OpenMode.ForRead);
                // The group is looked up again by GroupSect's name in the group dictionary and
                // opened for write, so the collected ids can be appended to it.
                DBDictionary groups = (DBDictionary)
                    tr.GetObject(doc.Database.GroupDictionaryId,
                        OpenMode.ForWrite);
                Group group = (Group)
                            tr.GetObject(groups.GetAt(GroupSect.Name), OpenMode.ForWrite);
                group.Append(ids);
                tr.Commit();
            }
            return GroupSect;
        }

    }
}
