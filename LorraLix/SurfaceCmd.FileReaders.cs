/*
 * Static helpers on the partial surface command class for the active drawing. They register an
 * XData application name, interpolate elevations, draw a profile, read many text formats and
 * compute vertical-curve elevations and triangle areas. Several readers store entity handles as
 * hex lines and resolve them with GetObjectId against the active drawing, so they only find
 * entities in the drawing those handles belong to. SetParametersProfileForAlignment builds a
 * seven-value list that DrawProfileForAlignment reads back by position, so the two must keep the
 * same order. Many readers catch exceptions and return a partial or empty list instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using BellaVan; // required for CsUtil
using System.IO;

namespace LorraLix
{
    public partial class SurfaceCmd
    {
        /// <summary>
        /// Adds the name only when the table lacks it, so repeated calls are harmless. The table is
        /// opened for read and upgraded to write only when a record is actually added.
        /// </summary>
        public static void AddRegAppTableRecord(string regAppName)
        {
            // get db and document of the current drawing
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor editor = doc.Editor;
            Database db = doc.Database;

            // start a transaction
            using (Transaction acTrans = doc.TransactionManager.StartTransaction())
            {
                // retrieve the registered application table
                RegAppTable acRegAppTbl;
                // The table id comes from the current drawing's database, so the name is
                // registered in that drawing only.
                acRegAppTbl = acTrans.GetObject(db.RegAppTableId,
                                                OpenMode.ForRead) as RegAppTable;

                // check if registered application name is not already in the table
                if (!acRegAppTbl.Has(regAppName))
                {
                    // upgrade the RegAppTable to "write" mode
                    acRegAppTbl.UpgradeOpen();
                    // create the registered application table object.
                    RegAppTableRecord acRegAppTblRec;
                    acRegAppTblRec = new RegAppTableRecord();
                    // initialize the register application name
                    acRegAppTblRec.Name = regAppName;

                    // add the new table record into the table and transaction
                    acRegAppTbl.Add(acRegAppTblRec);
                    // Registers the new record with the transaction so it is committed with it;
                    // without this call the appended record would not be handled by the
                    // transaction.
                    acTrans.AddNewlyCreatedDBObject(acRegAppTblRec, true);
                }

                // save the changes and dispose of the transaction
                acTrans.Commit();
            }
        }

        /// <summary>
        /// Slope d is the height change per unit of horizontal (XY) length of t1..t2, and z is t1.Z
        /// plus the XY distance from p to t1 times d. Example: t1 = (0,0,10), t2 = (10,0,20), p =
        /// (4,0) gives d = 1 and z = 14. A zero-length segment gives d = 0, so z = t1.Z. With onseg
        /// set, a p outside the XY bounding box of the segment returns null. The distance is
        /// unsigned, so only the distance from t1 matters, not the side of t1 that p lies on.
        /// </summary>
        public static Point3d? InterpolateElevationAtPoint(Point3d p, Point3d t1, Point3d t2, bool onseg)
        {
            //calculate the Z of intersection vertical line from point P with segment P1..P2
            if (onseg)
                if (p.X < Math.Min(t1.X, t2.X) || p.X > Math.Max(t1.X, t2.X) || p.Y < Math.Min(t1.Y, t2.Y) || p.Y > Math.Max(t1.Y, t2.Y)) return null;
            Plane pl1 = new Plane(0, 0, 1, 0);
            double d;
            if (CsUtil.Point2D(t1).GetDistanceTo(CsUtil.Point2D(t2)) > 0) d = (t2.Z - t1.Z) / CsUtil.Point2D(t1).GetDistanceTo(CsUtil.Point2D(t2));
            else d = 0;
            double z = t1.Z + CsUtil.Point2D(p).GetDistanceTo(CsUtil.Point2D(t1)) * d;
            return new Point3d(p.X, p.Y, z);
        }

        // set default parameters for drawing profile
        public static List<double> SetParametersProfileForAlignment(string aliName, string srfName)
        {
            // Result order: start station, end station, horizontal step 25, floored minimum
            // elevation, floored maximum plus one, vertical step 1, vertical scale 10.
            // DrawProfileForAlignment reads these by index.
            List<double> defaultProfileParameters = new List<double>();

            // Start station is the second field of the first HCL entry and end station the third
            // field of the last; an empty list throws here.
            List<string[]> hcl = RalveTro.PlanCommand.GetHclFromXrecord(aliName);
            // Section points come from the named-object dictionary entry under the surface name.
            // Each value must be a Point3d whose Y is the elevation.
            TypedValue[] sectionpoints = BellaVan.NOD.getXRecord("ELRILOR_Profiles", srfName).AsArray();

            defaultProfileParameters.Add(double.Parse(hcl[0][1]));
            defaultProfileParameters.Add(double.Parse(hcl.Last()[2]));
            defaultProfileParameters.Add(25);

            // Sentinels are replaced by the first point. Example: Y values 102.4 and 118.7 give
            // bounds 102 and 119.
            double ymin = 999999999; double ymax = -999999999;
            foreach (TypedValue tv in sectionpoints)
            {
                if (((Point3d)tv.Value).Y < ymin) ymin = ((Point3d)tv.Value).Y;
                if (((Point3d)tv.Value).Y > ymax) ymax = ((Point3d)tv.Value).Y;
            }

            defaultProfileParameters.Add(Math.Floor(ymin));
            defaultProfileParameters.Add(Math.Floor(ymax + 1));
            defaultProfileParameters.Add(1);
            defaultProfileParameters.Add(10);

            return defaultProfileParameters;
        }

        /// <summary>
        /// Reads the parameters by the index order built in SetParametersProfileForAlignment.
        /// Stations map one-to-one to drawing X, and elevations are multiplied by the vertical
        /// scale.
        /// </summary>
        public static void DrawProfileForAlignment(List<double> inputParameters, string aliName, string srfName)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;

            double stationStart = inputParameters[0];
            double stationEnd = inputParameters[1];
            double kmstep_horizontal = inputParameters[2];
            double elevationMin = inputParameters[3];
            double elevationMax = inputParameters[4];
            double kmstep_vertical = inputParameters[5];
            double scalefactor_vertical = inputParameters[6];

            // Profile insert point
            string msgP = "\nPick insertion point:";
            PromptPointOptions pntOpt = new PromptPointOptions(msgP);
            // A cancelled or failed pick returns before anything is read or drawn.
            PromptPointResult pskPointRes = doc.Editor.GetPoint(pntOpt);
            if (pskPointRes.Status != PromptStatus.OK) return;
            Point3d basePoint = pskPointRes.Value;

            TypedValue[] sectionpoints = BellaVan.NOD.getXRecord("ELRILOR_Profiles", srfName).AsArray();

            List<Line> lstline = new List<Line>();
            // The i++ inside the body plus the loop's own increment consume two points per pass.
            // So pairs (0,1), (2,3), … each become a separate line, and an odd last point is
            // ignored by the Length - 1 bound.
            for (int i = 0; i < sectionpoints.Length - 1; i++)
            {
                TypedValue tvX = sectionpoints[i++];
                TypedValue tvY = sectionpoints[i];

                double x1 = ((Point3d)tvX.Value).X;
                double y1 = ((Point3d)tvX.Value).Y;
                double x2 = ((Point3d)tvY.Value).X;
                double y2 = ((Point3d)tvY.Value).Y;

                // Offsets are relative to the picked point. Example: base (1000,500), station 120,
                // start 100, elevation 105, minimum 102, scale 10 gives (1020,530).
                Point3d comvert1 = basePoint.Add(new Vector3d(x1 - stationStart, scalefactor_vertical * (y1 - elevationMin), 0));
                Point3d comvert2 = basePoint.Add(new Vector3d(x2 - stationStart, scalefactor_vertical * (y2 - elevationMin), 0));
                lstline.Add(new Line(comvert1, comvert2));
            }

            // Lines are appended to the current space, model or layout, whichever is active.
            using (Transaction tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
            {
                // Open the Block table record for write
                BlockTableRecord formInsertspce = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                foreach (Line ln in lstline)
                {
                    // Add the new object to the current space & transaction
                    formInsertspce.AppendEntity(ln);
                    tr.AddNewlyCreatedDBObject(ln, true);
                }

                // Save the new object to the database
                tr.Commit();
            }
        }

        // read HCL file (entity handle followed by three data lines), recovering erased entities
        public static List<string[]> ReadHCLFile(Document doc, Database db, string srffajl1)
        {
            // Records are four lines long: a hex handle followed by three data lines copied as
            // they are.
            string[] beolvasottadatok = File.ReadAllLines(srffajl1);
            List<string[]> hclList = new List<string[]>();
            int recovered = 0;

            // A record cut short at the end of the file makes i + 3 run past the array. Like any
            // other exception in a record, this drops every record read so far and returns an
            // empty list.
            for (int i = 0; i < beolvasottadatok.Length; i += 4)
            {
                try
                {
                    Int64 acc = Convert.ToInt64(beolvasottadatok[i], 16);
                    Handle han = new Handle(acc);
                    // createIfNotFound is true here, so a handle absent from the drawing still
                    // yields an id rather than failing at this step.
                    ObjectId id = db.GetObjectId(true, han, 0);
                    string handleText = "";

                    using (Transaction acTrans = doc.TransactionManager.StartTransaction())
                    {
                        // Opening with openErased true lets an erased object be opened so it can
                        // be restored below.
                        DBObject acObj = acTrans.GetObject(id, OpenMode.ForRead, true);
                        if (acObj.IsErased)
                        {
                            // Erase(false) un-erases the object; the counter feeds the summary
                            // message after the loop.
                            acObj.UpgradeOpen();
                            acObj.Erase(false);
                            acObj.DowngradeOpen();
                            acTrans.Commit();
                            recovered++;
                        }

                        // A direct cast, so a non-entity object throws and aborts the whole read
                        // through the catch.
                        Entity acEnt = (Entity)acObj;
                        if (acEnt != null)
                        {
                            string acTipus = acEnt.GetType().ToString();
                            // Only exact Arc, Line and Polyline types keep their handle. Any other
                            // entity still adds a record, but with an empty first field.
                            if (acTipus == "Autodesk.AutoCAD.DatabaseServices.Arc" || acTipus == "Autodesk.AutoCAD.DatabaseServices.Line" || acTipus == "Autodesk.AutoCAD.DatabaseServices.Polyline")
                                handleText = han.ToString();
                        }
                    }

                    hclList.Add(new string[] { handleText, beolvasottadatok[i + 1], beolvasottadatok[i + 2], beolvasottadatok[i + 3] });
                }
                catch (Exception)
                {
                    doc.Editor.WriteMessage("\nUnrecoverable missing entities found! Aborting!");
                    return new List<string[]>();
                }
            }

            if (recovered > 0)
            {
                doc.Editor.WriteMessage("\n{0} entities found missing, and successfully recovered!", recovered);
            }

            return hclList;
        }

        // read VCL file (station, elevation, vertical curve parameter)
        public static List<double[]> ReadVCLFile(Document doc, Database db, string vclfajl)
        {
            // Each line must have exactly three comma fields (station, elevation, curve
            // parameter); other lines are skipped. A non-numeric field throws to the caller
            // because there is no catch.
            string[] beolvasottadatok = File.ReadAllLines(vclfajl);
            List<double[]> vclList = new List<double[]>();

            for (int i = 0; i < beolvasottadatok.Length; i++)
            {
                string[] soritemek = beolvasottadatok[i].Split(',');
                if (soritemek.Length == 3)
                {
                    double station = double.Parse(soritemek[0]);
                    double elevation = double.Parse(soritemek[1]);
                    double grd = double.Parse(soritemek[2]);
                    vclList.Add(new double[] { station, elevation, grd });
                }
            }

            return vclList;
        }

        // read TIN file and create AutoCAD surface
        public static List<Face> ReadSRFFile(Document doc, Database db, string srffajl1)
        {
            string[] beolvasottadatok = File.ReadAllLines(srffajl1);
            List<Face> lstF = new List<Face>();

            //Check validity of file
            if (beolvasottadatok.Length < 5) return lstF;

            int SRFver = int.Parse(beolvasottadatok[0]);
            int hv = int.Parse(beolvasottadatok[1]);
            string cH = beolvasottadatok[2];
            int hf = int.Parse(beolvasottadatok[3]);
            string cF = beolvasottadatok[4];
            // Skip(4) keeps the fifth header line in the sequence, so it goes through the handle
            // loop too, where a non-hex value is dropped by the catch.
            beolvasottadatok = beolvasottadatok.Skip(4).ToArray();

            foreach (string add in beolvasottadatok)
            {
                try
                {
                    Int64 acc = Convert.ToInt64(add, 16);
                    Handle han = new Handle(acc);
                    // createIfNotFound is false, so unknown handles fail and are dropped silently
                    // by the catch.
                    ObjectId id = db.GetObjectId(false, han, 0);

                    using (Transaction accTrans = doc.TransactionManager.StartTransaction())
                    {
                        Entity acEnt = accTrans.GetObject(id, OpenMode.ForRead) as Entity;
                        string accTipus = acEnt.GetType().ToString();
                        // Exact type match, so only Face entities are returned; every other entity
                        // is ignored.
                        if (accTipus == "Autodesk.AutoCAD.DatabaseServices.Face")
                        {
                            lstF.Add(acEnt as Face);
                        }
                        accTrans.Commit();
                    }
                }
                catch (Exception) { }
            }

            return lstF;
        }

        // read TIN file and give back the faces as approximating circles
        public static List<facecrlist> ReadSRFFile(string srffajl1)
        {
            // This overload returns each Face's circumcircle instead of the entity. One
            // transaction covers the whole file, and a failing line is skipped.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            string[] beolvasottadatok = File.ReadAllLines(srffajl1);
            List<facecrlist> lstFace = new List<facecrlist>();

            int SRFver = int.Parse(beolvasottadatok[0]);
            int hv = int.Parse(beolvasottadatok[1]);
            string cH = beolvasottadatok[2];
            int hf = int.Parse(beolvasottadatok[3]);
            string cF = beolvasottadatok[4];
            beolvasottadatok = beolvasottadatok.Skip(4).ToArray();

            using (Transaction acTrans = doc.TransactionManager.StartTransaction())
            {
                foreach (string add in beolvasottadatok)
                {
                    try
                    {
                        Int64 acc = Convert.ToInt64(add, 16);
                        Handle han = new Handle(acc);
                        ObjectId id = db.GetObjectId(false, han, 0);

                        Entity acEnt = acTrans.GetObject(id, OpenMode.ForRead) as Entity;
                        string acTipus = acEnt.GetType().ToString();

                        Plane pl1 = new Plane(0, 0, 1, 0);
                        if (acTipus == "Autodesk.AutoCAD.DatabaseServices.Face")
                        {
                            Face accD = acEnt as Face;

                            facecrlist fcrl = new facecrlist();
                            fcrl.Vertex1 = accD.GetVertexAt(0);
                            fcrl.Vertex2 = accD.GetVertexAt(1);
                            fcrl.Vertex3 = accD.GetVertexAt(2);

                            // tp1 and tp2 are the XY midpoints of edges v1–v2 and v1–v3, with Z
                            // dropped.
                            Point3d tp1 = new Point3d(0.5 * (fcrl.Vertex1.X + fcrl.Vertex2.X), 0.5 * (fcrl.Vertex1.Y + fcrl.Vertex2.Y), 0);
                            Point3d tp2 = new Point3d(0.5 * (fcrl.Vertex1.X + fcrl.Vertex3.X), 0.5 * (fcrl.Vertex1.Y + fcrl.Vertex3.Y), 0);
                            // tp3 lies 100 units from tp1 at the edge angle plus 90 degrees, so
                            // tp1–tp3 is the perpendicular bisector of v1–v2; tp4 does the same
                            // for v1–v3. The Plane argument places the 2D result on the XY plane.
                            Point3d tp3 = new Point3d(pl1, CsUtil.polar(tp1, 0.5 * Math.PI + CsUtil.angle(fcrl.Vertex1, fcrl.Vertex2), 100));
                            Point3d tp4 = new Point3d(pl1, CsUtil.polar(tp2, 0.5 * Math.PI + CsUtil.angle(fcrl.Vertex1, fcrl.Vertex3), 100));

                            // The two bisectors cross at the circumcentre. If the cast fails, the
                            // catch drops that face. Example: vertices (0,0), (4,0), (0,3) give
                            // bisectors x = 2 and y = 1.5, so the centre is (2,1.5).
                            fcrl.Center = (Point3d)CsUtil.inters2d(tp1, tp3, tp2, tp4, false);
                            // The circumcircle passes through all three vertices, so the distance
                            // to vertex 1 is the radius; in the example above it is 2.5.
                            fcrl.Radius = CsUtil.distance(fcrl.Vertex1, fcrl.Center, false);
                            lstFace.Add(fcrl);
                        }
                    }
                    catch (Exception) { }
                }
            }

            return lstFace;
        }



        // read Filling cut file
        public static double[,] ReadFilCutFile(string fcfajl)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            string[] beolvasottadatok = File.ReadAllLines(fcfajl);
            // Consecutive line pairs become rows, so six lines give three rows. The line count
            // must be even, because an odd last line makes the loop index past the array; nothing
            // is caught here.
            double[,] lstF = new double[beolvasottadatok.Length / 2, 2];

            for (int i = 0; i < beolvasottadatok.Length; i += 2)
            {
                lstF[i / 2, 0] = double.Parse(beolvasottadatok[i]);
                lstF[i / 2, 1] = double.Parse(beolvasottadatok[i + 1]);
            }

            return lstF;
        }

        // read STR file 
        public static List<Point3d> ReadSTRFile(string strfajl)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            List<Point3d> lstStrP = new List<Point3d>();

            try
            {
                // The outer catch turns an unreadable file into an empty list. The inner catch
                // skips bad handles and missing entities one line at a time.
                string[] beolvasottadatok = File.ReadAllLines(strfajl);

                foreach (string add in beolvasottadatok)
                {
                    try
                    {
                        Int64 acc = Convert.ToInt64(add, 16);
                        Handle han = new Handle(acc);
                        ObjectId id = db.GetObjectId(false, han, 0);
                        using (Transaction acTrans = doc.TransactionManager.StartTransaction())
                        {
                            Entity acEnt = acTrans.GetObject(id, OpenMode.ForRead) as Entity;
                            string acTipus = acEnt.GetType().ToString();
                            // Only DBPoint entities count, and only their positions are kept.
                            if (acTipus == "Autodesk.AutoCAD.DatabaseServices.DBPoint")
                            {
                                DBPoint accD = acEnt as DBPoint;
                                lstStrP.Add(accD.Position);
                            }
                            acTrans.Commit();
                        }
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception) { }

            return lstStrP;
        }

        // read TMC file
        public static List<string[]> ReadTMCFile(string tmcfajl)
        {
            List<string[]> easytopo = new List<string[]>();

            try
            {
                string[] beolvasottadatok = File.ReadAllLines(tmcfajl);
                // StringSplitOptions.None keeps empty fields, so "a,,b" gives three items. Rows
                // may differ in length, and callers must check before indexing.
                string[] vsz = new string[] { "," };
                for (int i = 0; i < beolvasottadatok.Length; i++)
                {
                    string sor1 = beolvasottadatok[i];
                    string[] soritemek = sor1.Split(vsz, StringSplitOptions.None);
                    easytopo.Add(soritemek);
                }
            }
            catch (SystemException) { }
            return easytopo;

        }

        // read STA file (stationing, only Z needed)
        public static List<double> ReadSTAFile(string stafajl)
        {
            List<double> stacrlist = new List<double>();

            try
            {
                string[] stacrdata = File.ReadAllLines(stafajl);
                // The list is assigned only after every line parses. One bad line therefore leaves
                // the result empty rather than partial.
                stacrlist = stacrdata.Select(x => double.Parse(x)).ToList();
            }
            catch (SystemException) { }
            return stacrlist;
        }

        // read STF file (stationing, Y, Z)
        public static List<double[]> ReadSTFFile(string stffajl)
        {
            List<double[]> stafList = new List<double[]>();

            try
            {
                string[] stafdata = File.ReadAllLines(stffajl);
                // Same all-or-nothing rule: every line needs at least three comma fields, and
                // extra fields are ignored.
                stafList = stafdata.Select(x => new double[] { double.Parse(x.Split(',')[0]), double.Parse(x.Split(',')[1]), double.Parse(x.Split(',')[2]) }).ToList();
            }
            catch (SystemException) { }
            return stafList;
        }

        // read SEC file
        public static List<double[]> ReadSECFile(string stafajl)
        {
            List<double[]> stafList = new List<double[]>();

            try
            {
                string[] vsz = File.ReadAllLines(stafajl);
                // The first line holds two header values and is stored as a two-element first
                // entry. Every later row has seven values, so callers must treat index 0
                // differently.
                string[] vszD = vsz[0].Split(',');

                double offsetY = double.Parse(vszD[0]);
                double valamiH = double.Parse(vszD[1]);
                stafList.Add(new double[] {offsetY,valamiH});
                vsz = vsz.Skip(1).ToArray();

                // Rows are added one by one, so a failure mid-file returns the header and the rows
                // before it.
                foreach (string s in vsz)
                {
                    vszD = s.Split(',');

                    double vX = double.Parse(vszD[0]);
                    double vY = double.Parse(vszD[1]);
                    double area = double.Parse(vszD[2]);
                    double COG_x = double.Parse(vszD[3]);
                    double COG_y = double.Parse(vszD[4]);
                    double COG_z = double.Parse(vszD[5]);
                    double grd = double.Parse(vszD[6]);

                    stafList.Add(new double[] {vX,vY,area,COG_x,COG_y,COG_z,grd});
                }
            }
            catch (SystemException) { }
            return stafList;
        }

        // read XYZ file (grid format)
        public static List<double[]> ReadCSVFile(string stafajl)
        {
            List<double[]> stafList = new List<double[]>();

            try
            {
                string[] vsz = File.ReadAllLines(stafajl);
                
                foreach (string s in vsz)
                {
                    // Separators are not merged, so "1  2 3" with two spaces gives an empty second
                    // field. That field fails to parse and stops reading, keeping the rows already
                    // added.
                    string[] vszD = s.Split(new[] { ';', ',', ' ', '\t' });

                    double vX = double.Parse(vszD[0]);
                    double vY = double.Parse(vszD[1]);
                    double vZ = double.Parse(vszD[2]);

                    stafList.Add(new double[] { vX, vY, vZ });
                }
            }
            catch (SystemException) { }
            return stafList;
        }

        // read DAT (surface description) file
        public static List<Tuple<string, Point3d, string>> ReadDATFile(string filepath, DatFileFormat[] df, string[] delimiters)
        {
            // df gives the meaning of each column by position. A line with more columns than df
            // throws, which shows an alert and returns the rows read so far.
            List<Tuple<string, Point3d, string>> xldata = new List<Tuple<string, Point3d, string>>();

            try
            {
                string[] sorok = File.ReadAllLines(filepath); 
                for (int i = 0; i < sorok.Length; i++)
                {
                    string sor1 = sorok[i];
                    string[] soritemek = sor1.Split(delimiters, StringSplitOptions.None);

                    string c = "";
                    string m = "";
                    double x = 0, y = 0, z = 0;

                    for (int j = 0; j < soritemek.Length; j++)
                    {
                        // Columns whose format is not one of the five cases below are ignored. X,
                        // Y or Z left unmapped stay 0.
                        switch (df[j])
                        {
                            case DatFileFormat.PointNo:
                                c = soritemek[j];
                                break;
                            case DatFileFormat.Description:
                                m = soritemek[j];
                                break;
                            case DatFileFormat.X:
                                x = double.Parse(soritemek[j]);
                                break;
                            case DatFileFormat.Y:
                                y = double.Parse(soritemek[j]);
                                break;
                            case DatFileFormat.Z:
                                z = double.Parse(soritemek[j]);
                                break;
                        }
                    }
                    // A missing point number falls back to the 1-based line number, so the third
                    // line gets "3".
                    if (c == "") c = (i + 1).ToString();
                    Point3d p = new Point3d(x, y, z);
                    xldata.Add(new Tuple<string, Point3d, string>(c, p, m));
                }
            }
            catch (SystemException ex) {Application.ShowAlertDialog(ex.Message);}
            return xldata;
        }

        // caalculate elevation for station from VCL data
        public static double FindElevationForStationVcl(List<double[]> vcl, double station)
        {
            // -999999 is returned for fewer than two rows or a station outside every segment. Rows
            // hold station, elevation and curve parameter and are read as consecutive segments.
            double elev = -999999;
            if (vcl.Count < 2) return -999999;
            double Area = 0, facg = 0, d2 = 0, lij = 0, valami = 0;
            for (int i = 0; i + 1 < vcl.Count; i++)
            {
                if (station >= vcl[i][0] && station <= vcl[i + 1][0])
                {
					double stxr = vcl[i][0];
					double styr = vcl[i][1];
					double grdr = vcl[i][2];
					double stxv = vcl[i+1][0];
					double styv = vcl[i+1][1];
					double grdv = vcl[i+1][2];
					
					// lij is the distance from the segment start, and d1 is the segment's grade.
					lij = station - stxr;
                    double d1 = (styv - styr) / (stxv - stxr);

                    double valami2 = 0;
                    double valami3 = 0;
                    double vly1 = 0;
                    double vly2 = 0;
                    
					// The grade change at the start vertex times half its parameter gives the
					// curve length vly1 reaching into this segment. The first segment has no
					// previous vertex, so vly1 stays 0 there.
					if (i > 0)
                    {
                        double stxp = vcl[i-1][0];
                        double styp = vcl[i-1][1];
                        double d0 = (styr - styp) / (stxr - stxp);
                        valami2 = d1 - d0;
                        vly1 = (0.5) * (valami2) * (grdr);
                    }
                    // The same is done at the end vertex using the next segment; the last segment
                    // gets no end curve.
                    if (i + 2 < vcl.Count)
                    {
                        double stxw = vcl[i+2][0];
                        double styw = vcl[i+2][1];
                        double d2w = (styv - styw) / (stxv - stxw);
                        valami3 = d1 - d2w;
                        vly2 = (0.5) * (valami3) * (grdv);
                    }
                    // Ends the loop after the first matching segment, so a station on a shared
                    // vertex uses the earlier segment.
                    i = vcl.Count;
                    // Worked example: rows (0,100,0), (100,98,1000), (200,100,0) and station 110.
                    // The segment is 100..200 with d1 = 0.02 and d0 = -0.02, so vly1 =
                    // 0.5·0.04·1000 = 20 and lij = 10. The linear elevation is 98.2, and the
                    // correction is -(20-10)²/2000 = -0.05, giving 98.15.
                    elev = styr + lij * d1;
                    if (lij < vly1)
                    {
                        elev += -1 * Math.Sign(valami2) * Math.Pow(vly1 - lij, 2) / (2 * grdr);
                    }
                    // lij is now measured back from the segment end for the end-vertex curve.
                    lij = stxv - station;
                    if (lij < vly2)
                    {
                        elev += -1 * Math.Sign(valami3) * Math.Pow(vly2 - lij, 2) / (2 * grdv);
                    }
                }
            }
            return elev;
        }

        // calculate area of triangle from its sides
        public static double TriArea(Point3d t1, Point3d t2, Point3d t3, bool flat = false)
        {
            // Heron's formula on the three side lengths. Example: sides 3, 4, 5 give s = 6 and
            // area √(6·3·2·1) = 6.
            double t1t2d = t1.DistanceTo(t2);
            double t1t3d = t1.DistanceTo(t3);
            double t2t3d = t2.DistanceTo(t3);
            // Flat mode swaps in XY-only lengths. The variable names no longer match their pairs
            // here, but Heron's formula is symmetric, so the area is unchanged.
            if (flat)
            {
                t1t2d = CsUtil.distance(new Point2d(t1.X, t1.Y), new Point2d(t2.X, t2.Y));
                t1t3d = CsUtil.distance(new Point2d(t2.X, t2.Y), new Point2d(t3.X, t3.Y));
                t2t3d = CsUtil.distance(new Point2d(t1.X, t1.Y), new Point2d(t3.X, t3.Y));
            }
            double s = 0.5 * (t1t2d + t1t3d + t2t3d);
            return Math.Sqrt(s * (s - t1t2d) * (s - t1t3d) * (s - t2t3d));
        }
    }
}
