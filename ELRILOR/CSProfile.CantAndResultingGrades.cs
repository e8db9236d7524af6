/*
 * Draws two label bands below a profile view in the active AutoCAD drawing and adds the new
 * entities to that view's existing group. Both public methods first call GetProfileLabelingParams,
 * which either ends the method early or supplies the view corner vc, the station range a..d, the
 * band height k, the text height h, the text style and the layer. The user then picks stored
 * design items in dialogs, and the matching xrecord point lists are read from the named objects
 * dictionary. Entities are created in one transaction on the current space. After that transaction
 * commits, a second transaction appends their ids to the group looked up by grp's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Windows;
using BellaVan;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace ELRILOR
{
    public partial class CSProfile
    {
        public static double CurveRadius = 1000, STEP = 100;
        public static Point3d TEME = new Point3d(0, 0, 0);
        public static Autodesk.AutoCAD.Windows.Pane pane = new Autodesk.AutoCAD.Windows.Pane();
        public static DBObjectCollection _transientgraphics = null;

        /// <summary>
        /// Plots cant design points (station, cant) as a polyline of absolute cant above a
        /// baseline. Each point gets a cant label in mm coloured by sign and a vertical station
        /// label, and a gradient label in ‰ sits between consecutive points whose cant differs.
        /// Returns null when the dialog is cancelled or the xrecord is missing.
        /// </summary>
        public static Group LabelProfileCant(ObjectId OId, Int32 precision)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            double a, b, c, d, e, h, k;
            Point3d vc, ptView;
            string s_tableStyle, strLayer;
            Group grp;
            // A true result from GetProfileLabelingParams means there is nothing to draw, so grp
            // is handed back unchanged.
            if (GetProfileLabelingParams(OId, doc, out grp, out h, out k, out s_tableStyle, out vc, out a, out b, out c, out e, out d, out ptView, out strLayer))
                return grp;

            SelectDesignItem selectDesignItem1 = new SelectDesignItem("CECS_RailwayCantDesign", false);
            DialogResult dlgResult = Application.ShowModalDialog(selectDesignItem1);
            if (dlgResult != DialogResult.OK) return null;

            Plane xyPlane = new Plane(0, 0, 1, 0);
            AddRegAppTableRecord("ELRILOR_ProfileViewLabel");
            ResultBuffer rb = BellaVan.NOD.getXRecord("CECS_RailwayCantDesign", selectDesignItem1.strResult);
            if (rb == null) return null;

            List<double[]> gs = new List<double[]>();
            // Every typed value must hold a Point3d, or the cast throws; X is taken as the station
            // and Y as the cant, and Z is ignored.
            foreach (TypedValue tv in rb.AsArray())
            {
                Point3d pt = (Point3d)tv.Value;
                gs.Add(new double[] { pt.X, pt.Y });
            }
            List<string[]> hcls = RalveTro.PlanCommand.GetHclFromXrecord(strLayer);
            ObjectIdCollection adsObjColl = new ObjectIdCollection();

            using (Transaction Tx = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord CurSpace = (BlockTableRecord)Tx.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                TextStyleTable TST = (TextStyleTable)Tx.GetObject(doc.Database.TextStyleTableId, OpenMode.ForRead);
                ObjectId adsObjidStyle = TST[s_tableStyle];
                // Moves the band one height k below the view corner; the cant baseline then sits
                // 0.2k above the band's bottom.
                vc = vc + Vector3d.YAxis * -1.0 * k;
                Point3d basePt = vc + Vector3d.YAxis * 0.2 * k;
                Line line = new Line(basePt, basePt + Vector3d.XAxis * (d - a));
                line.ColorIndex = 8;
                CurSpace.AppendEntity(line);
                Tx.AddNewlyCreatedDBObject(line, true);
                adsObjColl.Add(line.ObjectId);

                // Keeps the signed cant with the largest magnitude; an empty point list throws
                // here.
                double maxcant = Enumerable.Select(Enumerable.OrderByDescending(gs, x => Math.Abs(x[1])), x => x[1]).ToList()[0];
                Polyline polyline = new Polyline();
                Polyline polyline_2 = new Polyline();
                int idx = 0;
                // Maps 1.2·|maxcant| onto 0.7k, so the highest vertex sits at about 0.783k.
                // Example: k=10, maxcant=-120 gives scale 7/144≈0.0486, a peak of 5.83 above the
                // baseline, and a height of 7.83 in the band.
                double scale = 0.7 * k / (1.2 * Math.Abs(maxcant));

                // Seeding prev with the first point makes the first iteration see no cant change,
                // so no gradient label is drawn before it.
                double prev_sta = gs[0][0];
                double prev_cant = gs[0][1];
                Vector3d dir = new Vector3d();
                foreach (double[] cant in gs)
                {
                    double _sta = cant[0];
                    double _cant = cant[1];
                    // Clamps stations into the open range (a, d) so off-view points land just
                    // inside an edge; with a=1000, station 950 becomes 1000.0001.
                    if (_sta <= a) _sta = a + 0.0001;
                    if (_sta >= d) _sta = d - 0.0001;
                    var grade = BellaVan.BellaVan.FindPtByStationOffset(hcls, _sta, 0, ref dir);

                    basePt = vc + Vector3d.XAxis * (_sta - a) + Vector3d.YAxis * 0.2 * k;
                    // Uses the absolute cant, so both signs plot above the baseline; only the text
                    // colour tells them apart.
                    polyline.AddVertexAt(idx, new Point2d(basePt.X, basePt.Y + scale * Math.Abs(_cant)), 0, 0, 0);

                    // cants

                    DBText dBText1 = new DBText();
                    dBText1.TextStyleId = adsObjidStyle;
                    dBText1.Height = h;
                    dBText1.Justify = AttachmentPoint.BottomCenter;
                    dBText1.Position = new Point3d(basePt.X, basePt.Y + scale * Math.Abs(_cant), 0) + Vector3d.YAxis * 0.1 * h;
                    dBText1.Rotation = 0.0;
                    dBText1.AlignmentPoint = dBText1.Position;
                    dBText1.TextString = string.Format("{0:F" + precision.ToString() + "}mm", Math.Abs(_cant));

                    CurSpace.AppendEntity(dBText1);
                    Tx.AddNewlyCreatedDBObject(dBText1, true);

                    // ACI 3 (green) for positive cant, 1 (red) for negative and 7 for zero; the
                    // colour is set after the text joins the database.
                    dBText1.ColorIndex = Math.Sign(_cant) > 0 ? 3 : ((Math.Sign(_cant) < 0) ? 1 : 7);

                    adsObjColl.Add(dBText1.ObjectId);

                    // stations

                    dBText1 = new DBText();
                    dBText1.TextStyleId = adsObjidStyle;
                    dBText1.Height = h;
                    dBText1.Justify = AttachmentPoint.MiddleCenter;
                    dBText1.Position = basePt;
                    dBText1.Rotation = 90.0 * Math.PI / 180;
                    dBText1.AlignmentPoint = dBText1.Position;
                    string strsta = CsUtil.realtostat(_sta, precision);
                    // Keeps the last precision+5 characters of the formatted station, so precision
                    // 2 keeps 7; a shorter string makes Substring throw.
                    dBText1.TextString = strsta.Substring(strsta.Length - precision - 5);

                    CurSpace.AppendEntity(dBText1);
                    Tx.AddNewlyCreatedDBObject(dBText1, true);

                    dBText1.ColorIndex = 7;
                    DBText test = dBText1;
                    double mult = 1.0;
                    double space_avail = 0.48 * k;
                    // GeometricExtents needs the text in the database, so this step follows
                    // AddNewlyCreatedDBObject. Rotated text runs along Y, and the width factor
                    // shrinks it to fit 0.48k but never above 1. Example: k=10 and an extent of 6
                    // give 4.8/6=0.8.
                    test.WidthFactor = Math.Min(mult, space_avail / (test.GeometricExtents.MaxPoint.Y - test.GeometricExtents.MinPoint.Y));
                    adsObjColl.Add(dBText1.ObjectId);

                    // Labels the segment from the previous vertex at its midpoint, rotated along
                    // it, with |Δcant/Δstation| computed from clamped stations. Example: cant
                    // 0→100 over 50 gives "2.000‰" at precision 3.
                    if (_cant != prev_cant)
                    {
                        // cant gradient
                        Point3d prevPt = vc + Vector3d.XAxis * (prev_sta - a) + Vector3d.YAxis * (0.2 * k + scale * Math.Abs(prev_cant));
                        // basePt is reused as the current top vertex; the next iteration
                        // recomputes it from the station.
                        basePt = new Point3d(basePt.X, basePt.Y + scale * Math.Abs(_cant), 0);

                        DBText dBText2 = new DBText();
                        dBText2.TextStyleId = adsObjidStyle;
                        dBText2.Height = h;
                        dBText2.Justify = AttachmentPoint.BottomCenter;
                        dBText2.Position = CsUtil.mid(basePt, prevPt) + Vector3d.YAxis * 0.1 * h;
                        dBText2.Rotation = prevPt.GetVectorTo(basePt).AngleOnPlane(xyPlane);
                        dBText2.AlignmentPoint = dBText2.Position;
                        dBText2.TextString = string.Format("{0:F" + precision.ToString() + "}‰", Math.Abs(((_cant - prev_cant) / (_sta - prev_sta))));
                        CurSpace.AppendEntity(dBText2);
                        Tx.AddNewlyCreatedDBObject(dBText2, true);
                        dBText2.ColorIndex = 7;
                        adsObjColl.Add(dBText2.ObjectId);
                    }

                    prev_sta = _sta;
                    prev_cant = _cant;

                    idx++;
                }

                polyline.ColorIndex = 7;
                CurSpace.AppendEntity(polyline);
                Tx.AddNewlyCreatedDBObject(polyline, true);

                Tx.Commit();
            }
            // Runs after the commit so the new entity ids are final. GetAt throws if no group with
            // grp's name exists in the group dictionary.
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord CurSpace = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                DBDictionary groupDict = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, (OpenMode.ForWrite));
                Group group = (Group)tr.GetObject(groupDict.GetAt(grp.Name), OpenMode.ForWrite);
                group.Append(adsObjColl);
                tr.Commit();
            }
            return grp;
        }

        /// <summary>
        /// Plots the combined slope sqrt(g²+e²) in percent every 2.5 stations, where g is the
        /// longitudinal grade of a chosen profile alignment and e is a superelevation value from a
        /// chosen pattern. One polyline is drawn per side, over horizontal grid lines labelled in
        /// whole percent. Cancelling either dialog returns grp rather than null.
        /// </summary>
        public static Group LabelProfileResultingGrades(ObjectId OId, Int32 precision)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            double a, b, c, d, e, h, k;
            Point3d vc, ptView;
            string s_tableStyle, strLayer;
            Group grp;
            if (GetProfileLabelingParams(OId, doc, out grp, out h, out k, out s_tableStyle, out vc, out a, out b, out c, out e, out d, out ptView, out strLayer))
                return grp;

            // select hcl X record
            SelectDesignItem selectDesignItem1 = new SelectDesignItem("ELRILOR_ProfileAlignments", false);
            selectDesignItem1.Text = "Select profile alignment";
            DialogResult dlgResult = Application.ShowModalDialog(selectDesignItem1);
            if (dlgResult != DialogResult.OK) return grp;

            // The xrecord result is used directly, so a missing record throws at AsArray.
            List<TypedValue> lsHcl = BellaVan.NOD.getXRecord("ELRILOR_ProfileAlignments", selectDesignItem1.strResult).AsArray().ToList();

            // select super X record
            selectDesignItem1 = new SelectDesignItem("CECS_SuperelevationPattern", false);
            selectDesignItem1.Text = "Select superelevation pattern";
            dlgResult = Application.ShowModalDialog(selectDesignItem1);
            if (dlgResult != DialogResult.OK) return grp;

            AddRegAppTableRecord("ELRILOR_ProfileViewLabel");

            int n;

            TypedValue[] _lst = BellaVan.NOD.getXRecord("CECS_SuperelevationPattern", selectDesignItem1.strResult).AsArray();
            List<double[]> left = new List<double[]>();
            List<double[]> right = new List<double[]>();
            List<double> ptSta = new List<double>();
            n = 0;
            foreach (TypedValue tv in _lst)
            {
                // The sign of Z picks the side: negative Z goes to left, positive to right, and
                // zero-Z points are dropped. The last two entries stay 0 because n never changes.
                if (((Point3d)tv.Value).Z < 0)
                {
                    left.Add(new double[] { ((Point3d)tv.Value).X, ((Point3d)tv.Value).Y, n, n });
                    ptSta.Add(((Point3d)tv.Value).X);
                }
            }
            foreach (TypedValue tv in _lst)
            {
                if (((Point3d)tv.Value).Z > 0)
                {
                    right.Add(new double[] { ((Point3d)tv.Value).X, ((Point3d)tv.Value).Y, n, n });
                    ptSta.Add(((Point3d)tv.Value).X);
                }
            }
            ObjectIdCollection oc = new ObjectIdCollection();
            using (Transaction Tx = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord CurSpace = (BlockTableRecord)Tx.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                TextStyleTable TST = (TextStyleTable)Tx.GetObject(doc.Database.TextStyleTableId, OpenMode.ForRead);
                ObjectId adsObjidStyle = TST[s_tableStyle];
                // Moves the band down by k; the basePt set next is overwritten in the grid loop
                // before it is used.
                vc -= Vector3d.YAxis * 1.0 * k;
                Point3d basePt = vc + Vector3d.YAxis * 0.5 * k;

                // Each side keeps its largest-magnitude value, and an empty side throws here.
                double maxcant = Enumerable.Select(Enumerable.OrderByDescending(left, x => Math.Abs(x[1])), x => x[1]).ToList()[0];
                double maxcant2 = Enumerable.Select(Enumerable.OrderByDescending(right, x => Math.Abs(x[1])), x => x[1]).ToList()[0];
                double maxabscant = Math.Max(Math.Abs(maxcant), Math.Abs(maxcant2));
                List<double[]> hcls = Enumerable.Select(lsHcl, x => new double[] { ((Point3d)x.Value).X, ((Point3d)x.Value).Y, ((Point3d)x.Value).Z }).ToList();
                var grades = BellaVan.BellaVan.GetGradesListForVcl(hcls);
                // Multiplies the grade by 100, as the station loop does, to put it in percent.
                // nper is then the largest combined value the two maxima allow. Example: 2% and 6
                // give sqrt(4+36)≈6.32.
                double maxhclgrade = Enumerable.OrderByDescending(grades, x => Math.Abs(x)).ToList()[0] * 100;
                var nper = Math.Sqrt(maxhclgrade * maxhclgrade + maxabscant * maxabscant);

                Polyline polyline_1 = new Polyline();
                Polyline polyline_2 = new Polyline();
                // One percent equals dy drawing units. With nper 6.32, dy=k/7.32 and grid lines
                // run for i=0..6, so the top line stays below k.
                double dy = k / (Math.Abs(nper) + 1);
                for (int i = 0; i < Math.Ceiling(nper); i++)
                {
                    basePt = vc + Vector3d.YAxis * i * dy;
                    Line line = new Line(basePt, basePt + Vector3d.XAxis * (d - a));
                    line.ColorIndex = 8;
                    CurSpace.AppendEntity(line);
                    Tx.AddNewlyCreatedDBObject(line, true);
                    oc.Add(line.ObjectId);

                    // y-axis
                    DBText test1 = new DBText();
                    test1.TextStyleId = adsObjidStyle;
                    test1.Height = h;
                    test1.Justify = AttachmentPoint.BaseLeft;
                    test1.Position = basePt;
                    test1.Rotation = 0.0;
                    // Formats the integer grid index with the requested decimals, so precision 2
                    // gives "3.00%".
                    test1.TextString = string.Format("{0:F" + precision.ToString() + "}%", i);
                    CurSpace.AppendEntity(test1);
                    Tx.AddNewlyCreatedDBObject(test1, true);
                    test1.ColorIndex = 7;
                    oc.Add(test1.ObjectId);
                }

                // poly line for resulting grades in profile
                polyline_1.ColorIndex = 5;
                polyline_2.ColorIndex = 4;
                int idx = 0;
                // Steps in 2.5 increments from a, so d is plotted only when d−a is a reached
                // multiple. Both polylines get a vertex at the same idx on each pass.
                for (double sta = a; sta <= d; sta += 2.5)
                {
                    // Result index 0 feeds polyline_1 (colour 5) and index 1 feeds polyline_2
                    // (colour 4). Reading .Value throws when no grade is returned for the station.
                    double ngr = Math.Sqrt(Math.Pow(100 * BellaVan.BellaVan.GetLonGradeForStation(hcls, sta).Value, 2) + Math.Pow(BellaVan.BellaVan.SuperelevationForStation(sta, left, right)[0], 2));
                    basePt = vc + Vector3d.XAxis * (sta - a);
                    Point2d pt2 = CsUtil.Point2D(basePt + Vector3d.YAxis * ngr * dy);
                    polyline_1.AddVertexAt(idx, pt2, 0, 0, 0);

                    ngr = Math.Sqrt(Math.Pow(100 * BellaVan.BellaVan.GetLonGradeForStation(hcls, sta).Value, 2) + Math.Pow(BellaVan.BellaVan.SuperelevationForStation(sta, left, right)[1], 2));
                    basePt = vc + Vector3d.XAxis * (sta - a);
                    pt2 = CsUtil.Point2D(basePt + Vector3d.YAxis * ngr * dy);
                    polyline_2.AddVertexAt(idx, pt2, 0, 0, 0);
                    idx += 1;
                }

                CurSpace.AppendEntity(polyline_1);
                Tx.AddNewlyCreatedDBObject(polyline_1, true);
                oc.Add(polyline_1.ObjectId);

                CurSpace.AppendEntity(polyline_2);
                Tx.AddNewlyCreatedDBObject(polyline_2, true);
                oc.Add(polyline_2.ObjectId);

                Tx.Commit();
            }
            // Runs after the commit so the new entity ids are final. GetAt throws if no group with
            // grp's name exists in the group dictionary.
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord CurSpace = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                DBDictionary groupDict = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, (OpenMode.ForWrite));
                Group group = (Group)tr.GetObject(groupDict.GetAt(grp.Name), OpenMode.ForWrite);
                group.Append(oc);
                tr.Commit();
            }
            return grp;
        }
    }
}
