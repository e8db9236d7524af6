/*
 * Provides AutoCAD commands for railway design built on a stored cant table. CANTDESIGN edits a
 * cant table for an alignment and saves it as a named-object dictionary entry. xsecPERMWAY reads a
 * saved table and inserts a tilted track block into each selected section view that carries
 * section XData, tagging the block with that section's handle. xsecBALLAST finds such tagged
 * blocks inside each section view and draws ballast shoulder and connecting lines from their
 * sleeper ends. railMODEL samples the alignment, profile and cant table at a set of stations,
 * places a 2D template at each one and joins consecutive sections with 3D faces and longitudinal
 * 3D polylines.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using System.Linq;
using System.Windows.Forms;
using LorraLix;
using BellaVan;
using CECSSection;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace CECSRail
{
    // CECS RAILROAD MODULE - COMMAND CLASS
    public class CSRail
    {

        // CANTDESIGN - kalkulator, obavlja proračun nadsvišenja, te ispisuje rezultate u DataGridView objektu
        // radi lakše vizualizacije. Omogućuje editiranje proračunatih vrijednosti, povećanja broja točaka na DGV
        // itd.
        [CommandMethod("CANTDESIGN")]
        public static void CantDesignForAlignment(string osovina = "")
        {
            Document docm = Application.DocumentManager.MdiActiveDocument;
            // A name passed in by a caller skips the picker; an empty or null name opens it, and
            // cancelling the picker ends the command with nothing stored.
            if (osovina == "" || osovina == null)
            {
                SelectDesignItem sec = new SelectDesignItem("ELRILOR_Alignments",onlyOpenedDocs: false) { Text = "Select alignment" };
                DialogResult rez = Application.ShowModalDialog(null, sec, true);
                if (rez != DialogResult.OK)
                    return;
                osovina = sec.strResult;
            }

            // The alignment's horizontal element rows are the input the CantDesign dialog works
            // from.
            List<string[]> hCL = RalveTro.PlanCommand.GetHclFromXrecord(osovina);
            CantDesign t = new CantDesign(hCL);
            DialogResult r = Application.ShowModalDialog(t);
            if (r != DialogResult.OK)
                return;
            // Only an OK result is saved: the dialog's typed values are written under the
            // alignment name in the CECS_RailwayCantDesign dictionary, which xsecPERMWAY and
            // railMODEL read back.
            NOD.DictManager("CECS_RailwayCantDesign", osovina, t._tvs.ToArray());
        }

        [CommandMethod("xsecPERMWAY")]
        public void XsecPermanentWayApply()
        {
            Document docCAD = Application.DocumentManager.MdiActiveDocument;

            List<string> osList = NOD.ListaOsovina("CECS_RailwayCantDesign");
            SelectDesignItem sec = new SelectDesignItem("CECS_RailwayCantDesign",onlyOpenedDocs:false);
            DialogResult r = Application.ShowModalDialog(sec);
            if (r != DialogResult.OK)
                return;
            string chosenSchema = sec.strResult;
            List<double[]> nadsvisenja = new List<double[]>();
            // Each entry of the chosen cant record is cast to Point3d, and its X, Y and Z become
            // one table row, so the record must hold only point values or the cast throws;
            // railMODEL treats X as a station.
            TypedValue[] xRec = NOD.getXRecord("CECS_RailwayCantDesign", chosenSchema).AsArray();
            foreach (TypedValue tv in xRec)
            {
                nadsvisenja.Add(new double[] { ((Point3d)tv.Value).X, ((Point3d)tv.Value).Y, ((Point3d)tv.Value).Z });
            }

            PromptOpenFileOptions pfo = new PromptOpenFileOptions("Select permanent way block drawing") { Filter = "AutoCAD drawing file (*.dwg)|*.dwg" };
            PromptFileNameResult pr = docCAD.Editor.GetFileNameForOpen(pfo);

            if (pr.Status != PromptStatus.OK)
                return;
            // The block name is the picked file's name without folder or extension, so
            // "Track49.dwg" gives "Track49"; the definition is registered using the current
            // drawing's folder taken from DWGPREFIX.
            string blokSpec = Path.GetFileName(pr.StringResult);
            blokSpec = Path.GetFileNameWithoutExtension(blokSpec);

            ObjectId OIdBlkDef = BellaVan.BellaVan.RegisterBlockDef(blokSpec, Application.GetSystemVariable("DWGPREFIX").ToString());

            ObjectId[] secs = XsecCommands.SelectSections(docCAD);
            ObjectIdCollection os_val = new ObjectIdCollection();

            // All writes below happen under a document lock that is released after the transaction
            // commits.
            DocumentLock dl = docCAD.LockDocument();
            using (Transaction tra = docCAD.Database.TransactionManager.StartOpenCloseTransaction())
            {
                BlockTableRecord btrCS = (BlockTableRecord)tra.GetObject(docCAD.Database.CurrentSpaceId, OpenMode.ForWrite);

                Dictionary<string, double> attDef = new Dictionary<string, double>();

                BlockTableRecord btr = (BlockTableRecord)tra.GetObject(OIdBlkDef, OpenMode.ForRead);
                // Attribute defaults of the block definition supply track dimensions; each tag
                // must be unique and each default numeric, because Dictionary.Add throws on a
                // repeated tag and double.Parse throws on non-numeric text.
                if (btr.HasAttributeDefinitions)
                {
                    foreach (ObjectId idAttDefTmp in btr)
                    {
                        DBObject dboTmp = tra.GetObject(idAttDefTmp, OpenMode.ForRead);
                        if (dboTmp.GetType() == typeof(AttributeDefinition))
                        {
                            AttributeDefinition ad = (AttributeDefinition)dboTmp;
                            attDef.Add(ad.Tag, double.Parse(ad.TextString));
                        }
                    }
                }

                // Built-in dimensions apply when the block has no GAUGE, H or SLEEPER attribute;
                // of these, only gauge affects the placement below.
                double gauge = 1.435; double railH = 0.1802; double sleeperSp = 2.558;

                if (attDef.TryGetValue("GAUGE", out double gaugeAtt)) gauge = gaugeAtt;
                if (attDef.TryGetValue("H", out double railHAtt)) railH = railHAtt;
                if (attDef.TryGetValue("SLEEPER", out double sleeperAtt)) sleeperSp = sleeperAtt;

                // The application name must be registered before XData tagged with it can be
                // attached to the inserted blocks.
                RalveTro.PlanCommand.AddRegAppTableRecord("CECS_PermanentWay");

                foreach (ObjectId OId in secs)
                {
                    Entity e = (Entity) tra.GetObject(OId, OpenMode.ForWrite);
                    ResultBuffer rb = e.GetXDataForApplication("CECS_SectionView");
                    // Entities without CECS_SectionView XData are skipped.
                    if (rb == null)
                    {
                        continue;
                    }
                    Point3d ptMax = e.GeometricExtents.MaxPoint;
                    Point3d ptMin = e.GeometricExtents.MinPoint;
                    // Values 2 to 8 of the section XData are parsed from their text form, so the
                    // buffer needs at least nine values and each of these must print as a number.
                    TypedValue[] tv = rb.AsArray();

                    double sta = double.Parse((tv[2].Value).ToString());
                    double elev = double.Parse((tv[3].Value).ToString());
                    double extr = double.Parse((tv[4].Value).ToString());
                    double offs = double.Parse((tv[5].Value).ToString());
                    double derv = double.Parse((tv[6].Value).ToString());
                    double cTG = double.Parse((tv[7].Value).ToString());
                    double mFak = double.Parse((tv[8].Value).ToString());

                    //Dodavanje tračničkog kolosijeka

                    Point3d ptTRefNull = ptMin + new Vector3d(offs, mFak * (extr - cTG), 0);


                    //Odredi poziciju tračnice i nadvišenje

                    double nadv = BellaVan.BellaVan.CantForStation(sta, nadsvisenja);
                    // The reference point lies offs to the right of the view's lower-left extent
                    // corner and mFak × (extr − cTG) above it; offs 20, mFak 10, extr 110 and cTG
                    // 100 give (20, 100). A cant of 150 with gauge 1.435 gives atan(0.15 / 1.435)
                    // ≈ 0.1041 rad, about 5.97°.
                    double wH = Math.Atan(.001 * nadv / gauge); // izraženo u ‰, pretvoren u radiane


                    // Dodaj tračničku pruhu po poziciji

                    BlockReference br = new BlockReference(ptTRefNull + new Vector3d(0, 0.0005 * nadv, 0), OIdBlkDef);
                    // The block sits half the cant above the reference point, so a cant of 150
                    // lifts it 0.075, and it is turned by the tilt angle.
                    br.Rotation = wH;
                    br.ScaleFactors = new Scale3d(1);

                    // The XData stores the section entity's handle, which links each track block
                    // to its section; xsecBALLAST finds blocks by this application name.
                    ResultBuffer boundToSections = new ResultBuffer(
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, "CECS_PermanentWay"),
                    new TypedValue((int)DxfCode.ExtendedDataHandle, e.Handle));

                    br.XData = boundToSections;
                    btrCS.AppendEntity(br);
                    tra.AddNewlyCreatedDBObject(br, true);

                    // Attribute references are created only after the block reference is in the
                    // database. SetAttributeFromBlock places each one with the block's transform,
                    // so it follows the insertion point and rotation.
                    if (btr.HasAttributeDefinitions)
                    {
                        foreach (ObjectId idAttDef in btr)
                        {
                            DBObject dbo = tra.GetObject(idAttDef, OpenMode.ForRead);
                            if (dbo.GetType() == typeof(AttributeDefinition))
                            {
                                AttributeReference ar = new AttributeReference();
                                ar.SetAttributeFromBlock((AttributeDefinition)dbo, br.BlockTransform);
                                br.AttributeCollection.AppendAttribute(ar);
                                tra.AddNewlyCreatedDBObject(ar, true);
                            }
                        }
                    }
                }
                tra.Commit();
            }
            dl.Dispose();

        }

        [CommandMethod("xsecBALLAST")]
        public void XsecBallastApply()
        {
            Document docCAD = Application.DocumentManager.MdiActiveDocument;
            // This is the default ballast width offered at the prompt.
            double tol = 0.5;
            double shift = -1.5;

            ObjectId[] secs = XsecCommands.SelectSections(docCAD);
            ObjectIdCollection os_val = new ObjectIdCollection();

            PromptDoubleOptions pdo_tol = new PromptDoubleOptions("\nBallast width from sleeper edge");
            pdo_tol.DefaultValue = tol;
            PromptDoubleResult pdr_tol = docCAD.Editor.GetDouble(pdo_tol);
            if (pdr_tol.Status != PromptStatus.OK)
                return;
            tol = pdr_tol.Value;

            DocumentLock dl = docCAD.LockDocument();
            using (Transaction tra = docCAD.Database.TransactionManager.StartOpenCloseTransaction())
            {
                BlockTableRecord btrCS = (BlockTableRecord)tra.GetObject(docCAD.Database.CurrentSpaceId, OpenMode.ForWrite);
                Dictionary<string, double> attDef = new Dictionary<string, double>();

                // Track dimensions start from these defaults and are then overwritten by each
                // found block's GAUGE, H and SLEEPER attributes. The values carry over to later
                // blocks that lack a tag.
                double gauge = 1.435; double railH = 0.1802; double sleeperSp = 2.558;
                if (attDef.TryGetValue("GAUGE", out double gaugeAtt)) gauge = gaugeAtt;
                if (attDef.TryGetValue("H", out double railHAtt)) railH = railHAtt;
                if (attDef.TryGetValue("SLEEPER", out double sleeperAtt)) sleeperSp = sleeperAtt;

                foreach (ObjectId OId in secs)
                {
                    Entity e = (Entity)tra.GetObject(OId, OpenMode.ForWrite);
                    ResultBuffer rb = e.GetXDataForApplication("CECS_SectionView");
                    if (rb == null)
                    {
                        continue;
                    }
                    Point3d ptMax = e.GeometricExtents.MaxPoint;
                    Point3d ptMin = e.GeometricExtents.MinPoint;
                    TypedValue[] tv = rb.AsArray();

                    double sta = double.Parse((tv[2].Value).ToString());
                    double elev = double.Parse((tv[3].Value).ToString());
                    double extr = double.Parse((tv[4].Value).ToString());
                    double offs = double.Parse((tv[5].Value).ToString());
                    double derv = double.Parse((tv[6].Value).ToString());
                    double cTG = double.Parse((tv[7].Value).ToString());
                    double mFak = double.Parse((tv[8].Value).ToString());

                    Point3d ptTRefNull = ptMin + new Vector3d(offs, mFak * (extr - cTG), 0);
                    // The search window is the section view's extent, filtered to block inserts
                    // carrying CECS_PermanentWay XData; a section where nothing is found is
                    // skipped.
                    PromptSelectionResult psr = docCAD.Editor.SelectCrossingWindow(ptMax, ptMin, new SelectionFilter(new TypedValue[]
                        {
                        new TypedValue((int)DxfCode.Start, "INSERT"),new TypedValue((int)DxfCode.ExtendedDataRegAppName, "CECS_PermanentWay")
                        }));
                    if (psr.Status != PromptStatus.OK)
                        continue;
                    if (psr.Value == null)
                        continue;
                    ObjectId[] collectionTmp = psr.Value.GetObjectIds();
                    List<Point3d[]> blocks = new List<Point3d[]>();

                    foreach (ObjectId OIdBlk in collectionTmp)
                    {
                        Entity ent = (Entity)tra.GetObject(OIdBlk, OpenMode.ForRead);
                        BlockReference br = (BlockReference)ent;
                        double rot = br.Rotation;
                        foreach(ObjectId OIdAtt in br.AttributeCollection)
                        {
                            AttributeReference atr = (AttributeReference)tra.GetObject(OIdAtt, OpenMode.ForRead);
                            if (atr.Tag == "GAUGE") gauge = double.Parse(atr.TextString);
                            if (atr.Tag == "H") railH = double.Parse(atr.TextString);
                            if (atr.Tag == "SLEEPER") sleeperSp = double.Parse(atr.TextString);
                        }
                        Point3d txyz0 = br.Position;
                        // Each sleeper end lies half the sleeper length left or right of the
                        // insertion point and railH below it, then is turned about that point by
                        // the block's rotation. With rotation 0, length 2.558 and railH 0.1802,
                        // the ends sit at (−1.279, −0.1802) and (+1.279, −0.1802) from the
                        // insertion point.
                        Point3d rail1 = txyz0.Add(new Vector3d(-1.0 * 0.5*sleeperSp, -1.0 * railH, 0.0)).RotateBy(rot, Vector3d.ZAxis, txyz0);
                        Point3d rail2 = txyz0.Add(new Vector3d(+1.0 * 0.5 * sleeperSp, -1.0 * railH, 0.0)).RotateBy(rot, Vector3d.ZAxis, txyz0);
                        blocks.Add(new Point3d[] { txyz0, rail1, rail2 });
                    }
                    // Sorting by insertion X orders the tracks left to right, so each connecting
                    // line joins neighbouring tracks.
                    blocks = blocks.OrderBy(x => x[0].X).ToList();
                    Point3d ptPolyLast = Point3d.Origin;
                    int count = 0;
                    // For each track, a line of length tol runs outward from each sleeper end,
                    // away from the other end. Ends at x −1.279 and +1.279 with tol 0.5 give outer
                    // points at −1.779 and +1.779 on a level track.
                    foreach (Point3d[] ptD in blocks)
                    {
                        Line l = new Line(ptD[1], ptD[1].Add(((ptD[2].GetVectorTo(ptD[1])).GetNormal()).MultiplyBy(tol)));
                        btrCS.AppendEntity(l);
                        tra.AddNewlyCreatedDBObject(l, true);

                        // From the second track on, a line joins the previous track's right outer
                        // point to this track's left outer point, bridging the gap between
                        // adjacent tracks.
                        if (count > 0)
                        {
                            l = new Line(ptPolyLast, l.EndPoint);
                            btrCS.AppendEntity(l);
                            tra.AddNewlyCreatedDBObject(l, true);
                        }

                        l = new Line(ptD[2], ptD[2].Add(((ptD[1].GetVectorTo(ptD[2])).GetNormal()).MultiplyBy(tol)));
                        btrCS.AppendEntity(l);
                        tra.AddNewlyCreatedDBObject(l, true);

                        // The right outer point is kept for the next track's connecting line.
                        ptPolyLast = l.EndPoint;
                        count++;
                    }

                }
                tra.Commit();
            }
            dl.Dispose();

        }



        [CommandMethod("railMODEL")]
        public void RailroadModelManager()
        {
            Document docCAD = Application.DocumentManager.MdiActiveDocument;

            // The dialog supplies the alignment, profile, cant schema, station step and an
            // optional station list; cancelling ends the command.
            RailModel t = new RailModel();
            DialogResult r = Application.ShowModalDialog(null,t,true);
            if (r != DialogResult.OK)
                return;

            double step = t._step;

            // ***** KOMBINIRANJE VIŠE AKSIJALNIH I VERTIKALNIH SEGMENATA U JEDNE VEĆE *****
            //
            // Dohvat nadsvišenja data, osovina i niveleta.
            //

            List<string[]> HorCL = RalveTro.PlanCommand.GetHclFromXrecord(t._osovina);
            List<double> horKP = BellaVan.BellaVan.AlignmentKeyPoints(t._osovina);
            // The default range runs from column 1 of the first horizontal element to column 2 of
            // the last one.
            double startSta = double.Parse(HorCL[0][1]);
            double endSta = double.Parse(HorCL.Last()[2]);


            List<double[]> VerCL = BellaVan.BellaVan.GetVclFromProfileName(t._niveleta);
            List<double> verKP = BellaVan.BellaVan.ProfileAlignmentKeyPoints(t._niveleta);
            // The range is narrowed to the overlap with the profile's first and last rows, so an
            // alignment from 0 to 1200 and a profile from 50 to 1150 give 50 to 1150.
            startSta = Math.Max(startSta, VerCL[0][0]);
            endSta = Math.Min(endSta, VerCL.Last()[0]);

            List<double[]> cantData = new List<double[]>();
            TypedValue[] xRec = NOD.getXRecord("CECS_RailwayCantDesign", t._shema).AsArray();
            foreach (TypedValue tv in xRec)
            {
                cantData.Add(new double[] { ((Point3d)tv.Value).X, ((Point3d)tv.Value).Y, ((Point3d)tv.Value).Z });
            }

            List<double> stacionaze = new List<double>();
            // An empty station-list string adds no user stations.
            if (t._stacionaze != "")
            {
                stacionaze = BellaVan.BellaVan.StationsSetPoints(t._stacionaze);
            }
            PromptDoubleOptions pdo_gauge = new PromptDoubleOptions("\nGauge width")
            {
                DefaultValue = 1.435
            };

            PromptDoubleResult pdr_gauge = docCAD.Editor.GetDouble(pdo_gauge);
            if (pdr_gauge.Status != PromptStatus.OK)
                return;
            double gauge = pdr_gauge.Value;

            // The computed range is only a default. Any station where the point or elevation
            // lookup later returns null yields no section.
            PromptDoubleOptions pdo = new PromptDoubleOptions("\nStarting station:")
            { DefaultValue = startSta, UseDefaultValue = true };
            PromptDoubleResult pdr = docCAD.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK)
                return;
            startSta = pdr.Value;

            pdo.Message = "\nEnding station:";
            pdo.DefaultValue = endSta; pdo.UseDefaultValue = true;
            pdr = docCAD.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK)
                return;
            endSta = pdr.Value;


            // *** kreiranje stationinga ***


            List<Point3d> PolyPts = new List<Point3d>();
            // The template lines and the polyline points, which are filled through the ref
            // argument, are 2D section coordinates: X runs across the track and Y upward, as the
            // mapping below uses them.
            List<Line> modelPts = CSModel.GetRelativeLineList(ref PolyPts);
            List<double> preracun = new List<double>();

            // Key points of the alignment, profile and cant table, plus any user stations, become
            // mandatory stations, sorted and without duplicates.
            preracun.AddRange(horKP); preracun.AddRange(verKP); preracun.AddRange(cantData.Select(x => x[0]));
            preracun.AddRange(stacionaze);
            preracun.Sort(); preracun = preracun.Distinct().ToList();

            double startStaTmp = startSta; double endStaTmp = endSta;

            // Dodavanje vrijednosti radi usklađenosti s gustoćom stationinga
            if (startSta % step >= 0.00001)
            {
                // A start that is off the step grid is kept as its own station, and the regular
                // grid begins at the next multiple; a start of 103.7 with step 5 leaves remainder
                // 3.7, so 103.7 is added and the grid starts at 105.
                preracun.Add(startSta);
                startStaTmp = (Math.Floor(startSta / step) * step) + step;
            }

            if (endSta % step >= 0.00001)
            {
                // Likewise, an end of 248.2 with step 5 is added itself and the grid stops at 245.
                preracun.Add(endSta);
                endStaTmp = Math.Floor(endSta / step) * step;
            }

            // _step keeps the requested step, while step is reduced station by station.
            double _step = step;
            for (double sta_i = startStaTmp; sta_i <= endStaTmp; sta_i += step)
            {
                // Column 0 of the element data at each grid station selects a denser step for
                // lower values: below 30 the step is at most 1, below 60 at most 2, below 100 at
                // most 3, below 160 at most 4, and above 160 or at 0 it is the requested step.
                double[] data = BellaVan.BellaVan.GetElementDataForStation(HorCL, sta_i);

                if (data[0] < 30) // do 30 km/h
                    step = Math.Min(_step, 1.0);
                else if (data[0] < 60) // do 60 km/h
                    step = Math.Min(_step, 2.0);
                else if (data[0] < 100) // do 100 km/h
                    step = Math.Min(_step, 3.0);
                else if (data[0] < 160) // do 160 km/h
                    step = Math.Min(_step, 4.0);
                else if (data[0] > 160) // preko 160 km/h
                    step = _step;
                if (data[0] == 0) step = _step;

                if (((sta_i + step) % step) != 0)
                {
                    // The reduced step is trimmed so the next station falls on a multiple of it;
                    // at 105 with step 4, 109 mod 4 is 1, so step becomes 27 × 4 − 105 = 3 and the
                    // loop moves to 108.
                    step = Math.Floor((sta_i + step) / step) * step - sta_i;
                }
                preracun.Add(sta_i);
            }
            // Stations outside the chosen range are dropped, key points included, and the rest are
            // reordered.
            preracun = preracun.Where(x => x >= startSta && x <= endSta).OrderBy(x => x).ToList();


            // At least one station must remain here, because indexing [0] on an empty list throws.
            double priorSta = preracun[0]; double minSta = 0.25;
            List<double> preracunTmp = new List<double>(preracun);

            foreach (double d in preracun.Skip(1))
            {
                // A station closer than minSta to the last kept one is removed, except the final
                // station, which always stays; after 100, a station at 100.1 is dropped and one at
                // 100.3 is kept.
                if (d - priorSta < minSta && d != preracun.Last())
                {
                    preracunTmp.Remove(d);
                }
                else
                {
                    priorSta = d;
                }
            }
            preracun = new List<double>(preracunTmp);


            // Dodaj elevaciju i promijeni margine
            OffsetElevation oe = new OffsetElevation();
            // The dialog's elevation and offset are constant shifts applied to every station's
            // point.
            oe.groupBox1.Text = "3D Model constant diff's values:";
            oe.Enabled = true;
            DialogResult r2 = Application.ShowModalDialog(oe);
            double elevation = oe._elevation;
            double hor_offset = oe._offset;

            List<Tuple<Point3d, Vector3d, double>> isocentrLinija = new List<Tuple<Point3d, Vector3d, double>> { };

            using (ProgressMeter pm = new ProgressMeter())
            {
                pm.Start("Calculating railroad 3d model");
                // Starting 10 below the first station makes sure it is kept; any later station
                // within 0.0001 of the previous kept one is dropped, so no two sections coincide.
                double priorStation = preracun[0] - 10;

                List<double> _pr = new List<double>();
                foreach (double mark in preracun)
                {
                    if (mark - priorStation < 0.0001)
                        continue;
                    else
                    {
                        _pr.Add(mark);
                        priorStation = mark;
                    }
                }
                pm.SetLimit(_pr.Count);

                foreach (double sta in _pr)
                {

                    // ************************ NADSVIŠENJE ********* DOHVAĆANJE PODATAKA
                    double nadv = BellaVan.BellaVan.CantForStation(sta, cantData);
                    // The cant is turned into a tilt angle in the same way as in xsecPERMWAY.
                    double wH = Math.Atan(.001 * nadv / gauge); // izraženo u ‰, pretvoren u radiane
                    Vector3d normXY = new Vector3d();
                    // The lookup at offset 0 returns the alignment point and fills normXY; a
                    // station is skipped when this lookup or the elevation lookup returns null.
                    Point3d? pt = BellaVan.BellaVan.FindPtByStationOffset(HorCL, sta, 0.0, ref normXY);


                    if (pt != null)
                    {
                        double? elevn_n = BellaVan.BellaVan.GetElevationForStation(VerCL, sta);
                        if (elevn_n != null)
                        {
                            double elevn = (double)elevn_n + elevation;

                            Point3d pt0 = pt.Value;
                            pt0 = new Point3d(pt0.X, pt0.Y, elevn);
                            Vector3d dd = normXY.GetNormal();
                            // Turning normXY by −90° about Z gives the across-track axis, and the
                            // point is moved hor_offset along it, which shifts the whole model
                            // sideways.
                            dd = dd.RotateBy((-0.5) * Math.PI, Vector3d.ZAxis);
                            pt0 = pt0.Add(dd.MultiplyBy(hor_offset));

                            // Each entry keeps the shifted centre point, the across-track axis
                            // before normalising, and the tilt angle for the drawing pass.
                            isocentrLinija.Add(new Tuple<Point3d, Vector3d, double>(pt0, normXY.RotateBy((-0.5) * Math.PI, Vector3d.ZAxis), wH));

                        }
                    }
                    pm.MeterProgress();
                }
                pm.Stop();
            }


            List<Line> polyPrethodna = new List<Line>();

            List<Point3d[]> ptsCreated = new List<Point3d[]>();

            // ***** CAD ALATI, POJEDINAČNA DODAVANJA *********
            using (Transaction tr = docCAD.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(docCAD.Database.CurrentSpaceId, OpenMode.ForWrite);

                foreach (Tuple<Point3d, Vector3d, double> T in isocentrLinija)
                {
                    Point3d pt0 = T.Item1;
                    Vector3d normXY = T.Item2;
                    double wH = T.Item3;

                    List<Line> l_rails = new List<Line>();

                    foreach (Line l in modelPts)
                    {
                        Line lR = new Line(l.StartPoint, l.EndPoint)
                        {
                            Layer = l.Layer,
                            Color = l.Color
                        };
                        // A positive tilt turns the template about the point half a gauge left of
                        // its origin, and a negative tilt about the point half a gauge right, so
                        // the pivot rail stays put and the other one rises. Gauge 1.435 and tilt
                        // 0.1041 move (0.7175, 0) to about (0.7097, 0.1491).
                        if (wH > 0)

                        {
                            lR.StartPoint = l.StartPoint.RotateBy(wH, Vector3d.ZAxis, (Point3d.Origin).Add(new Vector3d(-0.5 * gauge, 0, 0)));
                            lR.EndPoint = l.EndPoint.RotateBy(wH, Vector3d.ZAxis, (Point3d.Origin).Add(new Vector3d(-0.5 * gauge, 0, 0)));
                        }
                        else if (wH < 0)
                        {
                            lR.StartPoint = l.StartPoint.RotateBy(wH, Vector3d.ZAxis, (Point3d.Origin).Add(new Vector3d(+0.5 * gauge, 0, 0)));
                            lR.EndPoint = l.EndPoint.RotateBy(wH, Vector3d.ZAxis, (Point3d.Origin).Add(new Vector3d(+0.5 * gauge, 0, 0)));
                        }
                        // The 2D point is placed in 3D: X runs along the unit across-track axis
                        // from the centre point, and Y becomes height along Z.
                        lR.StartPoint = pt0.Add(normXY.GetNormal().MultiplyBy(lR.StartPoint.X)).Add(Vector3d.ZAxis.MultiplyBy(lR.StartPoint.Y));
                        lR.EndPoint = pt0.Add(normXY.GetNormal().MultiplyBy(lR.EndPoint.X)).Add(Vector3d.ZAxis.MultiplyBy(lR.EndPoint.Y));
                        l_rails.Add(lR);

                    }
                    // From the second section on, each template line is joined to the line with
                    // the same index in the previous section by two triangular faces, whose fourth
                    // corner repeats the third. The indices match because every section yields one
                    // line per template line.
                    if (polyPrethodna.Count > 0)
                    {
                        for (int i = 0; i < l_rails.Count; i++)
                        {
                            Face f = new Face(polyPrethodna[i].StartPoint, polyPrethodna[i].EndPoint, l_rails[i].EndPoint, l_rails[i].EndPoint, true, true, true, false)
                            {
                                Layer = l_rails[i].Layer,
                                Color = l_rails[i].Color
                            };
                            btr.AppendEntity(f);
                            tr.AddNewlyCreatedDBObject(f, true);

                            f = new Face(l_rails[i].StartPoint, l_rails[i].EndPoint, polyPrethodna[i].StartPoint, polyPrethodna[i].StartPoint, true, false, true, true)
                            {
                                Layer = l_rails[i].Layer,
                                Color = l_rails[i].Color
                            };
                            btr.AppendEntity(f);
                            tr.AddNewlyCreatedDBObject(f, true);
                        }
                    }
                    polyPrethodna = l_rails;

                    // ******* KREIRANJE 3D LINIJE 
                    List<Point3d> pPts = new List<Point3d>();
                    // The template polyline points get the same tilt and placement, so the
                    // longitudinal polylines pass through the tilted sections.
                    foreach (Point3d ppp in PolyPts)
                    {
                        Point3d pppTmp = ppp;
                        if (wH > 0)

                        {
                            pppTmp = ppp.RotateBy(wH, Vector3d.ZAxis, (Point3d.Origin).Add(new Vector3d(-0.5 * gauge, 0, 0)));
                        }
                        else if (wH < 0)
                        {
                            pppTmp = ppp.RotateBy(wH, Vector3d.ZAxis, (Point3d.Origin).Add(new Vector3d(+0.5 * gauge, 0, 0)));
                        }
                        Point3d pp = pt0.Add((normXY.GetNormal()).MultiplyBy(pppTmp.X)).Add(Vector3d.ZAxis.MultiplyBy(pppTmp.Y));
                        pPts.Add(pp);
                    }
                    ptsCreated.Add(pPts.ToArray());
                }
                // For each template point index j, a 3D polyline links the j-th point of every
                // section in station order, giving the lines that run along the model.
                for (int j = 0; j < PolyPts.Count; j++)
                {
                    Polyline3d p3p = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(ptsCreated.Select(x => x[j]).ToArray()), false);
                    btr.AppendEntity(p3p);
                    tr.AddNewlyCreatedDBObject(p3p, true);
                }

                tr.Commit();
            }
        }
    }
}
