/*
 * Draws centerline polylines and exports pavement edge coordinates, both built on two BellaVan
 * lookups that turn a station into a plan point on the horizontal alignment (hcl) and an elevation
 * on the profile (vcl). ModelCLOnly merges key stations with a regular station grid, limits it to
 * a station range the user enters, and appends one 3D polyline to the current space.
 * GetEdgesCoordinates is the EDGESCOORDS command. It reads the vertices of two or four user-picked
 * 3D polylines. It then matches each station of a chosen section set to the nearest vertex on each
 * polyline and writes the rows to a CSV file. In both methods a station is skipped when either
 * lookup returns null.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.AutoCAD.EditorInput;
using PromptResult = Autodesk.AutoCAD.EditorInput.PromptResult;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using RalveTro;
using BellaVan;
using System.IO;
using System.Globalization;

namespace LorraLix
{
    public partial class CSModel
    {
        /// <summary>
        /// Builds the station list from three sources: the hcl and vcl key stations, the extra
        /// stations in staSet, and a grid spaced by step. It then computes a centerline point for
        /// each station, with X and Y from hcl and Z from vcl. MinSta and MaxSta only serve as
        /// defaults for the two prompts.
        /// </summary>
        public static void ModelCLOnly(List<string[]> hcl, List<double[]> vcl, List<double> hclStaList, List<double> vclStaList, List<double> staSet, double MinSta, double MaxSta, double step)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            PromptDoubleOptions pdo = new PromptDoubleOptions("\nStarting station:");
            pdo.DefaultValue = MinSta;
            pdo.UseDefaultValue = true;
            var pr = doc.Editor.GetDouble(pdo);
            // Cancelling either prompt leaves the method without drawing anything.
            if (pr.Status != PromptStatus.OK) return;
            double startSta = (double)pr.Value;
            pdo.Message = "\nEnding station:";
            pdo.DefaultValue = MaxSta;
            pdo.UseDefaultValue = true;
            pr = doc.Editor.GetDouble(pdo);
            if (pr.Status != PromptStatus.OK) return;
            double endSta = (double)pr.Value;

            List<double> sta = new List<double>();
            sta.AddRange(hclStaList);
            sta.AddRange(vclStaList);
            sta.AddRange(staSet);
            sta.Sort();
            // Because the list is sorted before Distinct, it stays sorted and only exact
            // duplicates are removed. Stations added later are sorted again after the range
            // filter.
            sta = sta.Distinct().ToList();

            double firstStation = startSta;
            double lastStation = endSta;
            // When the start is not on a multiple of step, it is kept as its own station and the
            // grid begins at the next multiple. With startSta 1234.5 and step 20, 1234.5 % 20 =
            // 14.5, so 1234.5 is added and firstStation = 61 * 20 + 20 = 1240.
            if (startSta % step >= 0.00001)
            {
                sta.Add(startSta);
                firstStation = (Math.Floor(startSta / step) * step) + step;
            }
            // The end is handled the same way, but rounded down. With endSta 2345.6 and step 20,
            // 2345.6 is added and lastStation = 117 * 20 = 2340.
            if (endSta % step >= 0.00001)
            {
                sta.Add(endSta);
                lastStation = Math.Floor(endSta / step) * step;
            }
            // step is reassigned inside the loop and also drives the loop increment, so fixedStep
            // keeps the spacing that was passed in.
            double fixedStep = step;
            for (double currStation = firstStation; currStation <= lastStation; currStation+=step)
            {
                // The first value returned for the station sets the next increment. A value below
                // 30 caps it at 1, below 60 at 2, below 100 at 3, and below 160 at 4. A value
                // above 160 restores the full step.
                double[] cl = BellaVan.BellaVan.GetElementDataForStation(hcl, currStation);
                if (cl[0] < 30)
                    step = Math.Min(fixedStep, 1);
                else if (cl[0] < 60)
                    step = Math.Min(fixedStep, 2);
                else if (cl[0] < 100)
                    step = Math.Min(fixedStep, 3);
                else if (cl[0] < 160)
                    step = Math.Min(fixedStep, 4);
                else if (cl[0] > 160)
                    step = fixedStep;
                // Zero also matches the first branch above, so this later check is what restores
                // the full step.
                if (cl[0] == 0)
                    step = fixedStep;

                // Shortens the increment so the next station lands on a multiple of the new step.
                // At 1240 with step 3, 1243 % 3 = 1, so step becomes 1242 - 1240 = 2 and the next
                // station is 1242.
                if ((currStation + step) % step != 0)
                {
                    step = (Math.Floor((currStation + step) / step) * step) - currStation;
                }

                sta.Add(currStation);
            }
            // Key stations outside the chosen range are dropped here. The start and end stations
            // added above keep the ends of the line exact. If nothing falls in the range, the
            // command exits without drawing.
            sta = sta.Where(x => x >= startSta && x <= endSta).OrderBy(x=>x).ToList();
            // An empty list here also means no polyline is created.
            if (sta.Count == 0) return;

            List<Autodesk.AutoCAD.Geometry.Point3d> plPoint = new List<Autodesk.AutoCAD.Geometry.Point3d>();
            // Starting 10 below the first station ensures the spacing check below never skips the
            // first station.
            double TempSta = sta[0] - 10;
            Vector3d dir = new Vector3d();
            foreach(var currStation in sta)
            {
                // Drops any station within 0.0001 of the last accepted one. This catches values
                // that Distinct misses, such as a grid station that differs from a key station
                // only by rounding.
                if (currStation - TempSta < 0.0001) continue;
                // An offset of 0 puts the point on the alignment itself.
                Point3d? n = BellaVan.BellaVan.FindPtByStationOffset(hcl, currStation, 0, ref dir);
                // Stations outside the alignment or profile are skipped without updating TempSta,
                // so the spacing check still compares against the last point actually added.
                if (!n.HasValue) continue;
                double? z = BellaVan.BellaVan.GetElevationForStation(vcl, currStation);
                if(!z.HasValue) continue;
                double elevation = z.Value;
                Point3d zpt = new Point3d(n.Value.X, n.Value.Y, elevation);
                plPoint.Add(zpt);
                TempSta = currStation;
            }

            RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_FeatureLine");
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                // The vertices follow the sorted station order, and the polyline is left open.
                Polyline3d poly = new Polyline3d(Autodesk.AutoCAD.DatabaseServices.Poly3dType.SimplePoly, new Point3dCollection(plPoint.ToArray()), false);
                btr.AppendEntity(poly);
                trans.AddNewlyCreatedDBObject(poly, true);
                // Without the commit, disposing the transaction would discard the new polyline.
                trans.Commit();
            }
        }

        [CommandMethod("EDGESCOORDS")]
        public static void GetEdgesCoordinates()
        {
            // Without a valid license the command ends with no message.
            if (!LicenseManager.Instance.TestValid()) return;
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            PromptKeywordOptions promptKeywordOptions = new PromptKeywordOptions("\nPavement with median ");
            promptKeywordOptions.Keywords.Add("Yes");
            promptKeywordOptions.Keywords.Add("No");
            PromptResult res = doc.Editor.GetKeywords(promptKeywordOptions);
            if (res.Status != PromptStatus.OK) return;
            // Holds the keyword exactly as "Yes" or "No". Later branches compare against these
            // strings.
            string bMedian = res.StringResult;
            
            //ask users select edge featurelines
            ObjectId lpoid_1 = ObjectId.Null;
            // rpoid_1 always ends up holding the outermost right polyline. lpoid_2 and rpoid_2 are
            // only set when there is a median.
            ObjectId rpoid_1 = ObjectId.Null;
            ObjectId lpoid_2 = ObjectId.Null;
            ObjectId rpoid_2 = ObjectId.Null;
            List<Point3d> lplotpts = new List<Point3d>();
            List<Point3d> rplotpts = new List<Point3d>();
            List<Point3d> llplotpts = new List<Point3d>();
            List<Point3d> rrplotpts = new List<Point3d>();
            if (bMedian == "No")
            {
                PromptEntityOptions peo = new PromptEntityOptions("\nPick LEFT edge featureline");
                peo.SetRejectMessage("Please select featureline 3d polyline entity!");
                // Passing true makes the filter an exact class match, so only Polyline3d entities
                // can be picked.
                peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d), true);
                PromptEntityResult per = doc.Editor.GetEntity(peo);
                if (per.Status != PromptStatus.OK) return;
                lpoid_1 = per.ObjectId;
                peo = new PromptEntityOptions("\nPick RIGHT edge featureline");
                peo.SetRejectMessage("Please select featureline 3d polyline entity!");
                peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d), true);
                per = doc.Editor.GetEntity(peo);
                if (per.Status != PromptStatus.OK) return;
                rpoid_1 = per.ObjectId;
            }
            else
            {
                PromptEntityOptions peo = new PromptEntityOptions("\nPick LEFT outer edge featureline");
                peo.SetRejectMessage("Please select featureline 3d polyline entity!");
                peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d), true);
                PromptEntityResult per = doc.Editor.GetEntity(peo);
                if (per.Status != PromptStatus.OK) return;
                lpoid_1 = per.ObjectId;
                peo = new PromptEntityOptions("\nPick LEFT inner edge featureline");
                peo.SetRejectMessage("Please select featureline 3d polyline entity!");
                peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d), true);
                per = doc.Editor.GetEntity(peo);
                if (per.Status != PromptStatus.OK) return;
                lpoid_2 = per.ObjectId;

                // The right inner polyline is picked before the right outer one, so the four picks
                // run from left to right across the pavement.
                peo = new PromptEntityOptions("\nPick RIGHT inner featureline");
                peo.SetRejectMessage("Please select featureline 3d polyline entity!");
                peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d), true);
                per = doc.Editor.GetEntity(peo);
                if (per.Status != PromptStatus.OK) return;
                rpoid_2 = per.ObjectId;
                peo = new PromptEntityOptions("\nPick RIGHT outer edge featureline");
                peo.SetRejectMessage("Please select featureline 3d polyline entity!");
                peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline3d), true);
                per = doc.Editor.GetEntity(peo);
                if (per.Status != PromptStatus.OK) return;
                rpoid_1 = per.ObjectId;
            }

            //ask user select section lines set and alignments
            BellaVan.SelectDesignItem sdi = new SelectDesignItem("ELRILOR_SectionLinesSet", "Select section lines set");
            DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, sdi, true);
            if (dr != DialogResult.OK) return;
            int n = 0;
            string setname = "";
            // Each returned row is read with the station at index 0, then an offset and an
            // elevation. n is filled in by reference and becomes the number written for the first
            // exported section.
            List<double[]> sact = BellaVan.BellaVan.SectionsSetData(sdi.strResult,ref n,ref setname);

            sdi = new SelectDesignItem("ELRILOR_Alignments", "Select horizontal alignment");
            dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, sdi, true);
            if (dr != DialogResult.OK) return;
            List<string[]> hcl = RalveTro.PlanCommand.GetHclFromXrecord(sdi.strResult);

            sdi = new SelectDesignItem("ELRILOR_ProfileAlignments", "Select profile alignment");
            dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, sdi, true);
            if (dr != DialogResult.OK) return;
            List<double[]> vcl = BellaVan.BellaVan.GetVclFromProfileName(sdi.strResult);
            //Get polyline elements
            Transaction tr = doc.Database.TransactionManager.StartTransaction();
            //process lp1
            Polyline3d pl = (Polyline3d)tr.GetObject(lpoid_1, OpenMode.ForRead);
            // Vertices are collected in polyline order, and erased vertices are left out.
            foreach (ObjectId subpt in pl)
            {
                PolylineVertex3d vertex = (PolylineVertex3d)tr.GetObject(subpt, OpenMode.ForRead);
                if (!vertex.IsErased)
                    lplotpts.Add(vertex.Position);
            }
            //process rp1
            pl = (Polyline3d)tr.GetObject(rpoid_1, OpenMode.ForRead);
            foreach (ObjectId subpt in pl)
            {
                PolylineVertex3d vertex = (PolylineVertex3d)tr.GetObject(subpt, OpenMode.ForRead);
                if (!vertex.IsErased)
                    rplotpts.Add(vertex.Position);
            }
            if (bMedian == "Yes")
            {
                //process lp2
                pl = (Polyline3d)tr.GetObject(lpoid_2, OpenMode.ForRead);
                foreach (ObjectId subpt in pl)
                {
                    PolylineVertex3d vertex = (PolylineVertex3d)tr.GetObject(subpt, OpenMode.ForRead);
                    if (!vertex.IsErased)
                        llplotpts.Add(vertex.Position);
                }
                //process rp2
                pl = (Polyline3d)tr.GetObject(rpoid_2, OpenMode.ForRead);
                foreach (ObjectId subpt in pl)
                {
                    PolylineVertex3d vertex = (PolylineVertex3d)tr.GetObject(subpt, OpenMode.ForRead);
                    if (!vertex.IsErased)
                        rrplotpts.Add(vertex.Position);
                }
            }

            // The transaction is only used for reading, so disposing it without a commit loses
            // nothing.
            tr.Dispose();
            
            List<double[]> dataPts = new List<double[]>();
            Vector3d dir = new Vector3d();
            foreach(var stdata in sact)
            {
                double sta = stdata[0];
                double offset = stdata[1];
                double elevation = stdata[2];
                Point3d? n1 = BellaVan.BellaVan.FindPtByStationOffset(hcl, sta, 0, ref dir);

                double? z = BellaVan.BellaVan.GetElevationForStation(vcl, sta);

                // A section whose station cannot be resolved is dropped without incrementing n, so
                // the section numbers in the file stay consecutive.
                if (!n1.HasValue || !z.HasValue) continue;

                Point3d cl = new Point3d(n1.Value.X, n1.Value.Y, z.Value);

                // Picks the vertex with the smallest 3D distance to the centerline point, so
                // elevation differences count too. It is a vertex, not a point projected onto a
                // segment. First throws on an empty list, so each picked polyline needs at least
                // one vertex.
                Point3d p1 = lplotpts.OrderBy(x => cl.DistanceTo(x)).ToList().First();
                Point3d p4 = rplotpts.OrderBy(x => cl.DistanceTo(x)).ToList().First();
                if (bMedian == "No")
                {
                    // Row layout: section number, station, centerline XYZ, left XYZ, right XYZ,
                    // for 11 values.
                    dataPts.Add(new double[] { n, sta, cl.X, cl.Y, cl.Z, p1.X, p1.Y, p1.Z, p4.X, p4.Y, p4.Z });
                }
                else
                {
                    Point3d p2 = llplotpts.OrderBy(x => cl.DistanceTo(x)).ToList().First();
                    Point3d p3 = rrplotpts.OrderBy(x => cl.DistanceTo(x)).ToList().First();
                    // Row layout: section number, station, centerline XYZ, then left outer, left
                    // inner, right inner and right outer XYZ, for 17 values.
                    dataPts.Add(new double[] { n, sta, cl.X, cl.Y,cl.Z, p1.X, p1.Y, p1.Z, p2.X, p2.Y, p2.Z, p3.X, p3.Y, p3.Z, p4.X, p4.Y, p4.Z });
                }
                n++;
            }
            //new write data to file
            //set save location
            PromptSaveFileOptions pfso = new PromptSaveFileOptions("Save data in CSV format");
            pfso.Filter = "Comma separated value data file (*.csv)|*.csv";
            PromptFileNameResult pfres = doc.Editor.GetFileNameForSave(pfso);
            if (pfres.Status != PromptStatus.OK) return;
            string strFileName = pfres.StringResult;
            // Passing false overwrites any existing file instead of appending to it.
            StreamWriter sw = new StreamWriter(strFileName, false);
            foreach (double[] item in dataPts)
            {
                if (bMedian == "No")
                {
                    // The header is written once, just before the row whose array is the first one
                    // in dataPts. If no section resolved, the file is created empty.
                    if (item == dataPts.First())
                    {
                        sw.WriteLine("Section,Station,CL X,CL Y,CL Z,Left X,Left Y,Left Z,Right X,Right Y,Right Z");
                    }
                    // The section number is written with no decimals and all other values with
                    // three. The format uses the invariant culture, so the decimal separator is
                    // always a point.
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:F0},{1:F3},{2:F3},{3:F3},{4:F3},{5:F3},{6:F3},{7:F3},{8:F3},{9:F3},{10:F3}",
                        item[0], item[1], item[2], item[3], item[4], item[5], item[6], item[7], item[8], item[9], item[10]));
                }
                else
                {
                    if (item == dataPts.First())
                    {
                        sw.WriteLine("Section,Station,CL X,CL Y,CL Z,Left out X,Left out Y,Left out Z,Left in X,Left in Y,Left in Z,Right in X,Right in Y,Right in Z,Right X,Right Y,Right Z");
                    }
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:F0},{1:F3},{2:F3},{3:F3},{4:F3},{5:F3},{6:F3},{7:F3},{8:F3},{9:F3},{10:F3},{11:F3},{12:F3},{13:F3},{14:F3},{15:F3},{16:F3}", 
                        item[0], item[1], item[2], item[3], item[4], item[5], item[6], item[7], item[8], item[9], item[10],item[11],item[12],item[13],item[14],item[15],item[16]));
                }
            }
            // Closing flushes the buffered rows to disk. Rows written before this call may not be
            // in the file until then.
            sw.Close();
        }

    }
}
