/*
 * Draws station and section labels for a profile as tick lines and DBText entities in the current
 * space, then adds them to a group. Each of the three public methods first calls
 * GetProfileLabelingParams to get the group, text height, band height vsp, text style, base point
 * and start/end stations, and stops early when that call returns true. Each method then creates
 * its entities in one transaction, collecting their ObjectIds. A second transaction appends those
 * ids to the group found in the group dictionary under the returned group's name. The step
 * overload builds its own station list, the list overload draws the stations it is given, and
 * LabelProfileSections reads a stored section set picked in a dialog.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using BellaVan;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using System.Windows.Forms;

namespace ELRILOR
{
    public partial class CSProfile
    {
       
        /// <summary>
        /// Labels the start station, every multiple of hstep inside the range, and a point just
        /// short of the end station. Example: hsp 1234.5, lsp 1567.8 and hstep 100 give stations
        /// 1234.5, 1300, 1400, 1500 and 1567.7999.
        /// </summary>
        public static Group LabelProfileStations(ObjectId OId, double hstep, int precision)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            double hsp, lsp, xx, ex, ey, vsp, sca;
            Point3d lpt, lstpt;
            string textst, upstr;


            Group profLabGrp;

            // A true result returns the supplied group at once, with nothing drawn and no app
            // registered.
            if (GetProfileLabelingParams(OId, doc, out profLabGrp, out sca, out vsp, out textst, out lstpt, out hsp, out ex, out ey, out xx, out lsp, out lpt, out upstr)) return profLabGrp;


            // register application.
            AddRegAppTableRecord("ELRILOR_ProfileViewLabel");



            ObjectIdCollection ents2 = new ObjectIdCollection();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction()) // Start a transaction
            {
                // Open Model space for write.
                BlockTableRecord btrBtr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                // Open TextStyle table for read
                TextStyleTable stylTbl = (TextStyleTable)tr.GetObject(doc.Database.TextStyleTableId, OpenMode.ForRead);

                // textst must name a style that exists in this table.
                ObjectId txtStyId = stylTbl[textst];


                // Every tick and label is placed from this lowered point, at x offset sta - hsp,
                // so the start station sits exactly on it.
                lstpt = lstpt.Add(Vector3d.YAxis.MultiplyBy(-1 * vsp)); // lowleft


                List<double> stastarr = new List<double>();

                stastarr.Add(hsp);
                // The loop starts at the first multiple of hstep strictly above hsp
                // (floor(1234.5/100) = 12, so 1300) and stops at floor(lsp). It only ends if hstep
                // is positive.
                for (double dd = hstep + Math.Floor(hsp / hstep) * hstep; dd <= (int)Math.Floor(lsp); dd += hstep)
                {
                    stastarr.Add(dd);
                }
                stastarr.Add(lsp - 0.0001); // to avoid 3463+01 showing up

                // Distinct drops exact repeats only; stations that are close but not equal are
                // both kept.
                stastarr = stastarr.Distinct().ToList();

                foreach (double sta in stastarr)
                {
                    Point3d stapt = lstpt.Add(Vector3d.XAxis.MultiplyBy(sta - hsp));
                    // main division hashes

                    Line mline = new Line(stapt, stapt.Add(Vector3d.YAxis.MultiplyBy(0.1 * vsp)));
                    btrBtr.AppendEntity(mline);
                    tr.AddNewlyCreatedDBObject(mline, true);
                    ents2.Add(mline.ObjectId);

                    DBText mline_text = new DBText();
                    mline_text.TextStyleId = txtStyId;
                    mline_text.Height = sca;
                    // A station whose remainder mod 1000 is below 0.00001 is a kilometre mark, and
                    // its label is upright and centred above the tick. Every other label is
                    // rotated a quarter turn and starts at the tick.
                    mline_text.Justify = (sta % 1000) < 0.00001 ? AttachmentPoint.BottomCenter : AttachmentPoint.MiddleLeft;
                    mline_text.Position = stapt.Add(Vector3d.YAxis.MultiplyBy(0.2 * vsp));
                    // For justifications other than the default left one, AutoCAD places the text
                    // by AlignmentPoint, so it is set to the same point as Position.
                    mline_text.AlignmentPoint = mline_text.Position;
                    mline_text.Rotation = (sta % 1000) < 0.00001 ? 0 : Math.PI / 2;
                    // Kilometre marks read KM plus whole kilometres (2000 gives KM2). Other
                    // stations show only the part past the last kilometre. That part is a whole
                    // number when the station is a multiple of hstep (1300 gives 300) and has
                    // precision decimals otherwise (1234.5 gives 234.5 at precision 1).
                    mline_text.TextString = ((sta % 1000) > 0.00001 ?
                                                    (((sta % hstep) > 0.00001) ? String.Format("{0:F"+ precision.ToString()+"}", (sta % 1000)) : String.Format("{0:F0}", (sta % 1000))) :
                                                    String.Format("KM{0:F0}", sta / 1000));



                    btrBtr.AppendEntity(mline_text);
                    tr.AddNewlyCreatedDBObject(mline_text, true);
                    // The extents are read after the text is appended with its style and height
                    // set. For a rotated label the vertical extent is the text length, so long
                    // labels are squeezed to fit 0.9 * vsp. The factor never goes above 1.
                    mline_text.WidthFactor = Math.Min(1, 0.9 * vsp / (mline_text.GeometricExtents.MaxPoint.Y - mline_text.GeometricExtents.MinPoint.Y));
                    ents2.Add(mline_text.ObjectId);

                }

                tr.Commit();
            }

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction()) // Just got to add 'em to your makeshift Group 
            {
                // Open the Block table record Model space for read
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);

                DBDictionary gd = (DBDictionary)(tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite));
                // The group is looked up again by name. The group returned by
                // GetProfileLabelingParams must therefore be registered in the group dictionary
                // under that name when this runs.
                Group grp_out = (Group)tr.GetObject(gd.GetAt(profLabGrp.Name), OpenMode.ForWrite);
                grp_out.Append(ents2);

                // Save the new objects to the database
                tr.Commit();
            }

            return profLabGrp;

        } // end label profile stations


        /// <summary>
        /// Draws one tick a full band tall and one label per station, in list order, with no
        /// sorting or removal of repeats. The label text comes from CsUtil.realtostat.
        /// </summary>
        public static Group LabelProfileStations(ObjectId OId, List<double> staList, int precision)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            double hsp, lsp, xx, ex, ey, vsp, sca;
            Point3d lpt, lstpt;
            string textst, upstr;


            Group profLabGrp;

            if (GetProfileLabelingParams(OId, doc, out profLabGrp, out sca, out vsp, out textst, out lstpt, out hsp, out ex, out ey, out xx, out lsp, out lpt, out upstr)) return profLabGrp;


            // register application.
            AddRegAppTableRecord("ELRILOR_ProfileViewLabel");



            ObjectIdCollection ents2 = new ObjectIdCollection();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction()) // Start a transaction
            {
                // Open Model space for write.
                BlockTableRecord btrBtr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                // Open TextStyle table for read
                TextStyleTable stylTbl = (TextStyleTable)tr.GetObject(doc.Database.TextStyleTableId, OpenMode.ForRead);

                ObjectId txtStyId = stylTbl[textst];


                lstpt = lstpt.Add(Vector3d.YAxis.MultiplyBy(-1 * vsp)); // lowleft


                foreach (double sta in staList)
                {
                    Point3d stapt = lstpt.Add(Vector3d.XAxis.MultiplyBy(sta - hsp));
                    // main division hashes

                    Line mline = new Line(stapt, stapt.Add(Vector3d.YAxis.MultiplyBy((vsp))));
                    btrBtr.AppendEntity(mline);
                    tr.AddNewlyCreatedDBObject(mline, true);
                    ents2.Add(mline.ObjectId);

                    DBText mline_text = new DBText();
                    mline_text.TextStyleId = txtStyId;
                    mline_text.Height = sca;
                    mline_text.Justify = AttachmentPoint.BottomCenter;
                    // The label is rotated a quarter turn, bottom-centred half a band up, and
                    // moved left by a tenth of the text height, so it reads along the tick just to
                    // its left.
                    mline_text.Position = stapt.Add(Vector3d.YAxis.MultiplyBy(0.5*vsp)).Add(Vector3d.XAxis.MultiplyBy(-0.1*sca));
                    mline_text.Rotation = Math.PI/2;
                    mline_text.AlignmentPoint = mline_text.Position;
                    mline_text.TextString = CsUtil.realtostat(sta,precision);
                    
                    btrBtr.AppendEntity(mline_text);
                    tr.AddNewlyCreatedDBObject(mline_text, true);
                    mline_text.WidthFactor = Math.Min(1, 0.9 * vsp / (mline_text.GeometricExtents.MaxPoint.Y - mline_text.GeometricExtents.MinPoint.Y));
                    ents2.Add(mline_text.ObjectId);

                }

                tr.Commit();
            }

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction()) // Just got to add 'em to your makeshift Group 
            {
                // Open the Block table record Model space for read
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);

                DBDictionary gd = (DBDictionary)(tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite));
                Group grp_out = (Group)tr.GetObject(gd.GetAt(profLabGrp.Name), OpenMode.ForWrite);
                grp_out.Append(ents2);

                // Save the new objects to the database
                tr.Commit();
            }

            return profLabGrp;

        } // end label profile stations


        /// <summary>
        /// Numbers each section of a stored section set under the profile. Between each pair of
        /// neighbouring sections it writes the station difference.
        /// </summary>
        public static Group LabelProfileSections(ObjectId OId, int precision, string pfx)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Point3d lpt, lstpt;


            Group profLabGrp;

            if (GetProfileLabelingParams(OId, doc, out profLabGrp, out double sca, out double vsp, out string textst, out lstpt, out double hsp, out double ex, out double ey, out double xx, out double lsp, out lpt, out string upstr)) return profLabGrp;


            // register application.
            AddRegAppTableRecord("ELRILOR_ProfileViewLabel");


            SelectDesignItem sd = new SelectDesignItem("ELRILOR_SectionLinesSet", false);
            DialogResult ddf = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(sd);
            // Any dialog result other than OK returns the group with nothing drawn.
            if (ddf != DialogResult.OK) return profLabGrp;

            // The record's fields are used by position: 0 is the alignment name, 1 is the first
            // section number as integer text, and 2 is a prefix placed after pfx in every label.
            TypedValue[] xrecData1 = BellaVan.NOD.getXRecord("ELRILOR_SectionLinesSet", sd.strResult).AsArray();
            List<double> secarr = BellaVan.BellaVan.SectionsSetPoints(sd.strResult);

            string alignN = xrecData1[0].Value.ToString();
            // A mismatch only raises an alert; labelling goes on with the selected set.
            if (alignN != upstr) Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("Selected section lines set doesn't match working profile's alignment!!!");
            string pref = xrecData1[2].Value.ToString();
            // int.Parse throws if the stored starting number is not an integer string.
            int sta1 = int.Parse(xrecData1[1].Value.ToString());


            // note this horrendous use of multiple commits...because these groups can be gigantic
            // and adding to them incremetally seems curious and perhaps worse, 


            ObjectIdCollection ents2 = new ObjectIdCollection();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction()) // Start a transaction
            {
                // Open Model space for write.
                BlockTableRecord btrBtr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                // Open TextStyle table for read
                TextStyleTable stylTbl = (TextStyleTable)tr.GetObject(doc.Database.TextStyleTableId, OpenMode.ForRead);

                ObjectId txtStyId = stylTbl[textst];


                lstpt = lstpt.Add(Vector3d.YAxis.MultiplyBy(-1 * vsp)); // lowleft
                // The first section gets a tick and a number but no difference, since no section
                // comes before it. secarr must hold at least one station.
                Point3d lastpt = lstpt.Add(Vector3d.XAxis.MultiplyBy(secarr[0] - hsp));
                Line lline = new Line(lastpt, lastpt.Add(Vector3d.YAxis.MultiplyBy(0.25 * vsp)));
                btrBtr.AppendEntity(lline);
                tr.AddNewlyCreatedDBObject(lline, true);
                ents2.Add(lline.ObjectId);

                DBText lline_text = new DBText();
                lline_text.TextStyleId = txtStyId;
                lline_text.Height = sca;
                lline_text.Justify = AttachmentPoint.MiddleCenter;
                lline_text.Position = lastpt.Add(Vector3d.YAxis.MultiplyBy(0.5 * vsp));
                lline_text.AlignmentPoint = lline_text.Position;
                lline_text.TextString = pfx + pref + sta1.ToString();

                btrBtr.AppendEntity(lline_text);
                tr.AddNewlyCreatedDBObject(lline_text, true);
                lline_text.WidthFactor = Math.Min(1, 0.9 * vsp / (lline_text.GeometricExtents.MaxPoint.Y - lline_text.GeometricExtents.MinPoint.Y));
                ents2.Add(lline_text.ObjectId);

                // lastpt2, laststa and sta1 carry the previous tick's point, its station and the
                // next number into the loop. Each pass updates them at its end.
                Point3d lastpt2 = lastpt;
                double laststa = secarr[0];
                sta1++;


                // Example: secarr 100, 120, 145 with starting number 5 gives numbers 5, 6 and 7,
                // and differences 20 and 25 written between their ticks.
                foreach (double se in secarr.Skip(1))
                {
                    Point3d stapt = lstpt.Add(Vector3d.XAxis.MultiplyBy(se - hsp));

                    Line mline = new Line(stapt, stapt.Add(Vector3d.YAxis.MultiplyBy(0.25 * vsp)));
                    btrBtr.AppendEntity(mline);
                    tr.AddNewlyCreatedDBObject(mline, true);
                    ents2.Add(mline.ObjectId);

                    DBText mline_text = new DBText(); // IMPORTANT, THIS IS A SECTION NUMBER
                    mline_text.TextStyleId = txtStyId;
                    mline_text.Height = sca;
                    mline_text.Justify = AttachmentPoint.MiddleCenter;
                    mline_text.Position = stapt.Add(Vector3d.YAxis.MultiplyBy(0.5 * vsp));
                    mline_text.Rotation = 0;
                    mline_text.AlignmentPoint = mline_text.Position;
                    mline_text.TextString = pfx + pref + sta1.ToString();

                    btrBtr.AppendEntity(mline_text);
                    tr.AddNewlyCreatedDBObject(mline_text, true);
                    mline_text.WidthFactor = Math.Min(1, 0.9 * vsp / (mline_text.GeometricExtents.MaxPoint.Y - mline_text.GeometricExtents.MinPoint.Y));
                    ents2.Add(mline_text.ObjectId);

                    DBText mline_text2 = new DBText(); // IMPORTANT, THIS IS A STATION DIFFERENCE
                    mline_text2.TextStyleId = txtStyId;
                    mline_text2.Height = sca;
                    mline_text2.Justify = AttachmentPoint.BottomCenter;
                    // The difference sits at the midpoint between this tick and the previous one,
                    // a tenth of a band up, below the section numbers at half a band.
                    mline_text2.Position = CsUtil.mid(stapt, lastpt2).Add(Vector3d.YAxis.MultiplyBy(0.1 * vsp));
                    mline_text2.Rotation = 0;
                    mline_text2.AlignmentPoint = mline_text2.Position;
                    // The difference uses the raw station values, so it follows secarr order and
                    // is negative if the stations decrease.
                    mline_text2.TextString = String.Format("{0:F"+ precision.ToString() +"}", se - laststa);

                    btrBtr.AppendEntity(mline_text2);
                    tr.AddNewlyCreatedDBObject(mline_text2, true);
                    mline_text2.WidthFactor = Math.Min(1, 0.9 * vsp / (mline_text2.GeometricExtents.MaxPoint.Y - mline_text2.GeometricExtents.MinPoint.Y));
                    ents2.Add(mline_text2.ObjectId);
                    sta1++;
                    lastpt2 = stapt;
                    laststa = se;
                }


                tr.Commit();
            }

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction()) // Just got to add 'em to your makeshift Group 
            {
                // Open the Block table record Model space for read
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);

                DBDictionary gd = (DBDictionary)(tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite));
                // As in the station methods, the ids committed above are appended to the group
                // fetched by name, so the group must already be in the dictionary.
                Group grp_out = (Group)tr.GetObject(gd.GetAt(profLabGrp.Name), OpenMode.ForWrite);
                grp_out.Append(ents2);

                // Save the new objects to the database
                tr.Commit();
            }

            return profLabGrp;

        } // end label profile sections
    }



}
