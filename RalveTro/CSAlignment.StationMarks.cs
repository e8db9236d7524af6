/*
 * Places station-mark blocks along an alignment whose rows are read by name through
 * PlanCommand.GetHclFromXrecord, and uses BellaVan.BellaVan.FindPtByStationOffset to turn each
 * station into a point and a direction. Each mark is a reference to one of three blocks, km-stac,
 * s-stac or h-stac, chosen by whether the station falls on a kilometre, a major or a minor
 * multiple. Each mark gets one attribute reference per attribute definition, all holding the
 * station text. The rotation comes from the direction turned a quarter turn clockwise. The
 * StationWithBlocks overloads draw whole sets of marks and then put them into one new group tagged
 * with CS_Stations xdata naming the alignment, while the StationOnPoint overloads each draw a
 * single mark, one inside the caller's transaction and one in its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using System.Windows;
using System.Windows.Forms;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.PlottingServices;

using BellaVan;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;

namespace RalveTro
{
    public partial class CSAlignment
    {
        /// <summary>
        /// Draws marks for one alignment in three passes and then groups them. The first pass marks
        /// the starting station from the first row, the second marks each multiple of minor past it
        /// and below the last row's station, and the third marks each row's own station. A zero
        /// major or minor means that class is not used. thei sets the block scale at half its
        /// value, and precision goes to CsUtil.realtostat. A non-empty layer or a non-zero color
        /// overrides the references' defaults.
        /// </summary>
        public static void StationWithBlocks(
          string osovina,
          double major,
          double minor,
          double thei,
          int precision,
          AnnotationScale asc,
          string layer = "",
          int color = 0)
        {
            Document mdiActiveDocument = Core.Application.DocumentManager.MdiActiveDocument;
            Database database = mdiActiveDocument.Database;
            // The lock is held over both transactions and released at the end of the method.
            DocumentLock documentLock = mdiActiveDocument.LockDocument();

            // Zero is swapped for 1000000 so the modulo tests below never pick that class on their
            // own, because any multiple of 1000000 is also a multiple of 1000 and is taken by the
            // kilometre test first. Both values are restored to 0 before they are written into the
            // group description.
            if (major == 0)
                major = 1000000;
            if (minor == 0)
                minor = 1000000;

            ObjectId colIDHorizontal = ObjectId.Null, stationDefID = ObjectId.Null;

            // Column 1 of the first row is read as the starting station and column 2 of the last
            // row as the end, both through double.Parse. An empty list or text that doesn't parse
            // throws here, before anything is drawn.
            List<string[]> hcl = PlanCommand.GetHclFromXrecord(osovina);
            double majorInterval = double.Parse(hcl[0][1]);
            double dK = double.Parse(hcl.Last()[2]);

            ObjectIdCollection idCol = new ObjectIdCollection();

            using (Transaction tr = mdiActiveDocument.TransactionManager.StartOpenCloseTransaction())
            {
                // The three block definitions are registered by name through
                // BellaVan.BellaVan.RegisterBlockDef, with the DWGPREFIX folder passed along, and
                // their ids are reused for every mark.
                ObjectId blockDefH = BellaVan.BellaVan.RegisterBlockDef("h-stac", Core.Application.GetSystemVariable("DWGPREFIX").ToString());
                ObjectId blockDefS = BellaVan.BellaVan.RegisterBlockDef("s-stac", Core.Application.GetSystemVariable("DWGPREFIX").ToString());
                ObjectId blockDefKM =BellaVan.BellaVan.RegisterBlockDef("km-stac", Core.Application.GetSystemVariable("DWGPREFIX").ToString());

                // Column 2 of every row goes into lstPiket for the third pass, so every row, the
                // last one included, gets its own mark.
                List<double> lstPiket = new List<double>();

                foreach (String[] subh in hcl)
                {
                    lstPiket.Add(double.Parse(subh[2]));
                }

                BlockTableRecord currentSpace = (BlockTableRecord)tr.GetObject(database.CurrentSpaceId, OpenMode.ForWrite);

                // The starting station is marked outside the loop because the loop begins at the
                // next multiple of minor above it.
                double currentStation = majorInterval;
                string bName;

                // The tests run in a fixed order, so kilometre wins over major and major wins over
                // minor. With major 100 and minor 20, 2000 gives km-stac with "KM 2" and 2100
                // gives s-stac with realtostat text. 2140 gives h-stac with "140", the remainder
                // after whole kilometres, and 2137 falls through to s-stac. The 0.001 tolerance is
                // one-sided: 1999.9999 % 1000 is 999.9999, so that station is not seen as a
                // kilometre.
                if (currentStation % 1000 < 0.001)
                {
                    colIDHorizontal = blockDefKM;
                    bName = "KM " + ((int)Math.Floor(currentStation / 1000)).ToString();
                } else if (currentStation % major < 0.001)
                {
                    colIDHorizontal = blockDefS;
                    bName = CsUtil.realtostat(currentStation, precision);
                } else if (currentStation % minor < 0.001)
                {
                    colIDHorizontal = blockDefH;
                    bName = string.Format("{0:F0}", currentStation % 1000);
                } else
                {
                    colIDHorizontal = blockDefS;
                    bName = CsUtil.realtostat(currentStation, precision);
                }

                Point3d? pt;
                
                Vector3d derivative = new Vector3d();

                // derivative is passed by ref and read only for the rotation. A null point makes
                // the method return at once.
                pt = BellaVan.BellaVan.FindPtByStationOffset(hcl, majorInterval, 0, ref derivative);

                if (pt == null) return;

                BlockReference blockRefSH = new BlockReference((Point3d)pt, colIDHorizontal);
                // The direction is turned -90 degrees about Z, and its angle in the XY plane
                // becomes the rotation. A direction along +Y gives rotation 0, and one along +X
                // gives 3π/2.
                blockRefSH.Rotation = derivative.RotateBy(-Math.PI / 2, Vector3d.ZAxis).AngleOnPlane(new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1)));
                // All three scale factors are half of thei.
                blockRefSH.ScaleFactors = new Scale3d(thei / 2, thei / 2, thei / 2);

                if (layer != "")
                    blockRefSH.Layer = layer;
                if (color != 0)
                    blockRefSH.ColorIndex = color;

                // The reference is appended to the space and added to the transaction before its
                // attributes are added, and its id goes into idCol for the group made later.
                stationDefID = currentSpace.AppendEntity(blockRefSH);
                tr.AddNewlyCreatedDBObject(blockRefSH, true);
                idCol.Add(blockRefSH.ObjectId);

                BlockTableRecord btrH = (BlockTableRecord)tr.GetObject(colIDHorizontal, OpenMode.ForRead);
                // Attribute references are made from the definitions in btrH, the definition of
                // the mark's block. It is opened again for each later mark, because the block type
                // can change from one station to the next.
                if (btrH.HasAttributeDefinitions)
                {
                    // Only objects whose exact type is AttributeDefinition are copied; the block's
                    // other entities are skipped.
                    foreach (ObjectId id in btrH)
                    {
                        DBObject obj = tr.GetObject(id, OpenMode.ForRead) as DBObject;
                        // Provjera da li je entitet text atribut
                        if (obj.GetType() == typeof(AttributeDefinition))
                        {
                            // SetAttributeFromBlock uses the reference's BlockTransform, so
                            // position, rotation and scale must already be set on blockRefSH when
                            // it runs.
                            AttributeReference attRef = new AttributeReference();
                            // Okretanje atributa
                            attRef.SetAttributeFromBlock((AttributeDefinition)obj, blockRefSH.BlockTransform);
                            // Every attribute of the mark gets the same text, the label chosen
                            // above.
                            attRef.TextString = bName;
                            ObjectId attRefID = blockRefSH.AttributeCollection.AppendAttribute(attRef);
                            tr.AddNewlyCreatedDBObject(attRef, true);
                        }

                    }
                }

                // Starts at the first multiple of minor strictly above the starting station and
                // stops before dK. A start of 1234.5 with minor 20 gives floor 61 and a first
                // value of 1240. A start of exactly 1240 gives 1260, since 1240 was already drawn.
                // With minor left at 0 the step is 1000000, so for an alignment shorter than that
                // the loop draws nothing.
                for (double dLenKumul = (1 + Math.Floor(majorInterval / minor)) * minor; dLenKumul < dK; dLenKumul += minor)
                {
                    // This is the same four-way choice as for the first mark. Because values here
                    // come from repeated additions of minor, the last branch is reached only when
                    // they leave a remainder at or above 0.001.
                    if (dLenKumul % 1000 < 0.001)
                    {
                        colIDHorizontal = blockDefKM;
                        bName = "KM " + ((int)Math.Floor(dLenKumul / 1000)).ToString();
                    } else if (dLenKumul % major < 0.001)
                    {
                        colIDHorizontal = blockDefS;
                        bName = CsUtil.realtostat(dLenKumul, precision);
                    }
                    else if (dLenKumul % minor < 0.001)
                    {
                        colIDHorizontal = blockDefH;
                        bName = string.Format("{0:F0}", dLenKumul % 1000);
                    }
                    else
                    {
                        colIDHorizontal = blockDefS;
                        bName = CsUtil.realtostat(dLenKumul, precision);
                    }

                    pt = BellaVan.BellaVan.FindPtByStationOffset(hcl, dLenKumul, 0, ref derivative);

                    // A station that cannot be located ends the whole method, so the remaining
                    // minor stations and all row stations are not drawn.
                    if (pt == null) return;

                    blockRefSH = new BlockReference((Point3d)pt, colIDHorizontal);

                    blockRefSH.ScaleFactors = new Scale3d(thei / 2, thei / 2, thei / 2);

                    blockRefSH.Rotation = derivative.RotateBy(-Math.PI / 2, Vector3d.ZAxis).AngleOnPlane(new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1)));

                    if (layer != "")
                        blockRefSH.Layer = layer;
                    if (color != 0)
                        blockRefSH.ColorIndex = color;

                    stationDefID = currentSpace.AppendEntity(blockRefSH);
                    tr.AddNewlyCreatedDBObject(blockRefSH, true);
                    idCol.Add(blockRefSH.ObjectId);

                    btrH = (BlockTableRecord)tr.GetObject(colIDHorizontal, OpenMode.ForRead);
                    if (btrH.HasAttributeDefinitions)
                    {
                        foreach (ObjectId id in btrH)
                        {
                            DBObject obj = tr.GetObject(id, OpenMode.ForRead) as DBObject;
                            if (obj.GetType() == typeof(AttributeDefinition))
                            {
                                AttributeReference attRef = new AttributeReference();
                                // Okretanje atributa
                                attRef.SetAttributeFromBlock((AttributeDefinition)obj, blockRefSH.BlockTransform);
                                attRef.TextString = bName;
                                ObjectId attRefID = blockRefSH.AttributeCollection.AppendAttribute(attRef);
                                tr.AddNewlyCreatedDBObject(attRef, true);
                            }
                        }
                    }
                }

                // Row stations are marked even where they coincide with a minor or major station
                // drawn in the loop above, so two references can sit at the same point.
                foreach (double station in lstPiket)
                {

                    // Stacionaža je Izražena u km
                    if (station % 1000 < 0.001)
                    {
                        colIDHorizontal = blockDefKM;
                        bName = "KM " + ((int)Math.Floor(station / 1000)).ToString();
                    }
                    else if (station % major < 0.001)
                    {
                        colIDHorizontal = blockDefS;
                        bName = CsUtil.realtostat(station, precision);
                    }
                    else if (station % minor < 0.001)
                    {
                        colIDHorizontal = blockDefH;
                        bName = string.Format("{0:F0}", station % 1000);
                    }
                    else
                    {
                        colIDHorizontal = blockDefS;
                        bName = CsUtil.realtostat(station, precision);
                    }

                    pt = BellaVan.BellaVan.FindPtByStationOffset(hcl, station, 0, ref derivative);

                    if (pt == null) return;

                    blockRefSH = new BlockReference((Point3d)pt, colIDHorizontal);

                    blockRefSH.ScaleFactors = new Scale3d(thei / 2, thei / 2, thei / 2);
                    blockRefSH.Rotation = derivative.RotateBy(-Math.PI / 2, Vector3d.ZAxis).AngleOnPlane(new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1)));

                    if (layer != "")
                        blockRefSH.Layer = layer;
                    if (color != 0)
                        blockRefSH.ColorIndex = color;

                    stationDefID = currentSpace.AppendEntity(blockRefSH);
                    tr.AddNewlyCreatedDBObject(blockRefSH, true);
                    idCol.Add(blockRefSH.ObjectId);

                    btrH = (BlockTableRecord)tr.GetObject(colIDHorizontal, OpenMode.ForRead);
                    if (btrH.HasAttributeDefinitions)
                    {
                        foreach (ObjectId id in btrH)
                        {
                            DBObject obj = tr.GetObject(id, OpenMode.ForRead) as DBObject;
                            if (obj.GetType() == typeof(AttributeDefinition))
                            {
                                AttributeReference attRef = new AttributeReference();
                                // Okretanje atributa
                                attRef.SetAttributeFromBlock((AttributeDefinition)obj, blockRefSH.BlockTransform);
                                attRef.TextString = bName;
                                ObjectId attRefID = blockRefSH.AttributeCollection.AppendAttribute(attRef);
                                tr.AddNewlyCreatedDBObject(attRef, true);
                            }
                        }
                    }
                }

                // Committing here puts the new references into the database before the second
                // transaction collects their ids into a group.
                tr.Commit();
            }

            //groupa
            using (OpenCloseTransaction tr = mdiActiveDocument.TransactionManager.StartOpenCloseTransaction())
            {
                // The sentinel is undone so an unused class reads as 0 in the description, for
                // example "CS__AlignmentStations;Major=100;Minor=0".
                if (major == 1000000)
                    major = 0;
                if (minor == 1000000)
                    minor = 0;

                string groupName = "CS__AlignmentStations;Major=" + major.ToString()
                    + ";Minor=" + minor.ToString();

                // Get the group dictionary
                DBDictionary groups = (DBDictionary)tr.GetObject(database.GroupDictionaryId, OpenMode.ForRead);
                    // Create our new group...
                    groups.UpgradeOpen();
                    // The string is the group's description, not its dictionary key, and true
                    // makes the group selectable. The key "*" asks for an anonymous name, so each
                    // run adds a new group.
                    Group group = new Group(groupName, true);
                    groups.SetAt("*", group);
                    group.Append(idCol);

                    string appNam = "CS_Stations";
                    // The application name is registered first because xdata starts with it under
                    // group code 1001, followed by the alignment name as a 1000 string.
                    PlanCommand.AddRegAppTableRecord(appNam);
                    ResultBuffer xRec = new ResultBuffer(new TypedValue(1001, appNam), new TypedValue(1000, osovina));
                    tr.AddNewlyCreatedDBObject(group, true);
                    // XData is set after the group is added to the transaction, and the buffer is
                    // disposed once it has been assigned.
                    group.XData = xRec;
                    xRec.Dispose();
                    tr.Commit();
            }

            documentLock.Dispose();
        }

        /// <summary>
        /// Marks only the stations given in staList, with no minor class: a multiple of 1000 gets
        /// km-stac and any other station gets s-stac with realtostat text. Scale is the full thei,
        /// layer and color keep their defaults, and the group description is fixed. Any exception
        /// inside the try block is caught without action, the method returns normally, and the lock
        /// is released either way.
        /// </summary>
        public static void StationWithBlocks(
          string osovina,
          List<double> staList,
          double thei,
          int precision,
          AnnotationScale asc)
        {
            Document mdiActiveDocument = Core.Application.DocumentManager.MdiActiveDocument;
            Database database = mdiActiveDocument.Database;
            DocumentLock documentLock = mdiActiveDocument.LockDocument();

            try
            {
                List<string[]> hcl = PlanCommand.GetHclFromXrecord(osovina);
                double majorInterval = double.Parse(hcl[0][1]);
                double dK = double.Parse(hcl.Last()[2]);

                // This transaction is opened without using, so it is committed and disposed by
                // hand after the loop.
                Transaction trA = mdiActiveDocument.Database.TransactionManager.StartOpenCloseTransaction();

                ObjectId blockDefH = BellaVan.BellaVan.RegisterBlockDef("h-stac", Core.Application.GetSystemVariable("DWGPREFIX").ToString());
                ObjectId blockDefS = BellaVan.BellaVan.RegisterBlockDef("s-stac", Core.Application.GetSystemVariable("DWGPREFIX").ToString());
                ObjectId blockDefKM = BellaVan.BellaVan.RegisterBlockDef("km-stac", Core.Application.GetSystemVariable("DWGPREFIX").ToString());

                List<double> lstPiket = new List<double>();

                foreach (String[] subh in hcl)
                {
                    lstPiket.Add(double.Parse(subh[2]));
                }

                ObjectIdCollection idCol = new ObjectIdCollection();

                BlockTableRecord currentSpace = (BlockTableRecord)trA.GetObject(database.CurrentSpaceId, OpenMode.ForWrite);
                ObjectId drawId;

                BlockTableRecord btrH;

                // layName holds the attribute text, not a layer name.
                string layName = "";

                foreach (double i in staList)
                {
                    if (i % 1000 < 0.001)
                    {
                        drawId = blockDefKM;
                        layName = "KM " + ((int)Math.Floor(i / 1000)).ToString();
                    }
                    else
                    {
                        drawId = blockDefS;
                        layName = CsUtil.realtostat(i, precision);
                    }

                    btrH = (BlockTableRecord)trA.GetObject(drawId, OpenMode.ForRead);
                    Vector3d deriva = new Vector3d();
                    Point3d? pt = BellaVan.BellaVan.FindPtByStationOffset(hcl, i, 0, ref deriva);

                    // Unlike the first overload, a station that can't be located is skipped, and
                    // the loop goes on.
                    if (pt == null) continue;

                    BlockReference blockRefSH = new BlockReference((Point3d)pt, drawId);


                    blockRefSH.Rotation = deriva.RotateBy(-Math.PI / 2, Vector3d.ZAxis).AngleOnPlane(new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1)));

                    blockRefSH.ScaleFactors = new Scale3d(thei, thei, thei);

                    currentSpace.AppendEntity(blockRefSH);
                    trA.AddNewlyCreatedDBObject(blockRefSH, true);
                    idCol.Add(blockRefSH.ObjectId);

                    if (btrH.HasAttributeDefinitions)
                    {
                        foreach (ObjectId id in btrH)
                        {
                            DBObject obj = trA.GetObject(id, OpenMode.ForRead) as DBObject;
                            if (obj.GetType() == typeof(AttributeDefinition))
                            {
                                AttributeReference attRef = new AttributeReference();
                                attRef.SetAttributeFromBlock((AttributeDefinition)obj, blockRefSH.BlockTransform);
                                attRef.TextString = layName;
                                ObjectId attRefID = blockRefSH.AttributeCollection.AppendAttribute(attRef);
                                trA.AddNewlyCreatedDBObject(attRef, true);
                            }
                        }
                    }
                }

                trA.Commit();
                trA.Dispose();

                using (Transaction tr = database.TransactionManager.StartTransaction())
                {
                    // The description always reads Major=0;Minor=0, the same form the first
                    // overload writes when neither class is used.
                    string groupName = "CS__AlignmentStations;Major=0;Minor=0";

                    // Get the group dictionary
                    DBDictionary groups = (DBDictionary)tr.GetObject(database.GroupDictionaryId, OpenMode.ForRead);
                        // Create our new group...
                        groups.UpgradeOpen();
                        Group group = new Group(groupName, true);
                        groups.SetAt("*", group);
                        group.Append(idCol);

                        string appNam = "CS_Stations";
                        PlanCommand.AddRegAppTableRecord(appNam);
                        ResultBuffer xRec = new ResultBuffer(new TypedValue(1001, appNam), new TypedValue(1000, osovina));
                        tr.AddNewlyCreatedDBObject(group, true);
                        group.XData = xRec;
                        xRec.Dispose();

                        tr.Commit();
                }
            }
            catch (System.Exception)
            {
            }

            documentLock.Dispose();
        }

        /// <summary>
        /// Draws one mark inside a transaction the caller owns. The three definitions come in
        /// already open, and the reference goes into ms through trans, which the caller must
        /// commit. Returns false without drawing when the station can't be located, and true
        /// otherwise. No scale is set, so the reference keeps the default of 1.
        /// </summary>
        public static bool StationOnPoint(
          double major,
          double minor,
          double i,
          BlockTableRecord blockDefKM,
          BlockTableRecord blockDefS,
          int precision,
          BlockTableRecord blockDefH,
          List<string[]> hcl,
          ref BlockTableRecord ms,
          ref Transaction trans,
          AnnotationScale asc)
        {
            BlockTableRecord btrCS;
            string bName;
            // Zero is not replaced here: i % 0 is NaN, which fails the < 0.001 test, so a zero
            // major or minor simply never matches.
            if (i % 1000 < 0.001)
            {
                btrCS = blockDefKM;
                bName = "KM " + ((int)Math.Floor(i / 1000)).ToString();
            }
            else if (i % major < 0.001)
            {
                btrCS = blockDefS;
                bName = CsUtil.realtostat(i, precision);
            }
            else if (i % minor < 0.001)
            {
                btrCS = blockDefH;
                bName = string.Format("{0:F0}", i % 1000);
            }
            else
            {
                btrCS = blockDefS;
                bName = CsUtil.realtostat(i, precision);
            }

            Vector3d deriva = new Vector3d();

            Point3d? pt = BellaVan.BellaVan.FindPtByStationOffset(hcl, i, 0, ref deriva);

            if (pt == null) return false;
            
            // btrCS.ObjectId supplies the id that BlockReference needs from the open record.
            BlockReference blockRefSH = new BlockReference((Point3d)pt, btrCS.ObjectId);

            blockRefSH.Rotation = deriva.RotateBy(-Math.PI / 2, Vector3d.ZAxis).AngleOnPlane(new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1)));

            ms.AppendEntity(blockRefSH);
            trans.AddNewlyCreatedDBObject(blockRefSH, true);
            if (btrCS.HasAttributeDefinitions)
            {
                foreach (ObjectId id in btrCS)
                {
                    // id.GetObject opens through the database's top transaction, so a transaction
                    // must be active when this runs.
                    DBObject obj = id.GetObject(OpenMode.ForRead) as DBObject;
                    if (obj.GetType() == typeof(AttributeDefinition))
                    {
                        AttributeReference attRef = new AttributeReference();
                        attRef.SetAttributeFromBlock((AttributeDefinition)obj, blockRefSH.BlockTransform);
                        attRef.TextString = bName;
                        ObjectId attRefID = blockRefSH.AttributeCollection.AppendAttribute(attRef);
                        trans.AddNewlyCreatedDBObject(attRef, true);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Draws one mark in its own transaction and returns the new reference's id, or
        /// ObjectId.Null when the station can't be located. The block definitions are passed as
        /// ids. Scale is half of thei, as in the first StationWithBlocks overload, and the mark is
        /// not added to any group.
        /// </summary>
        public static ObjectId StationOnPoint(
          double major,
          double minor,
          double i,
          double thei,
          ObjectId KMoId,
          ObjectId SoId,
          int precision,
          ObjectId HoId,
          List<string[]> hcl)
        {
            Document mdiActiveDocument = Core.Application.DocumentManager.MdiActiveDocument;
            ObjectId btrCS = ObjectId.Null, odzivId = ObjectId.Null;
            string bName;
            if (i % 1000 < 0.001)
            {
                btrCS = KMoId;
                bName = "KM " + ((int)Math.Floor(i / 1000)).ToString();
            }
            else if (i % major < 0.001)
            {
                btrCS = SoId;
                bName = CsUtil.realtostat(i, precision);
            }
            else if (i % minor < 0.001)
            {
                btrCS = HoId;
                bName = string.Format("{0:F0}", i % 1000);
            }
            else
            {
                btrCS = SoId;
                bName = CsUtil.realtostat(i, precision);
            }

            Vector3d deriva = new Vector3d();

            Point3d? pt = BellaVan.BellaVan.FindPtByStationOffset(hcl, i, 0, ref deriva);

            if (pt == null) return ObjectId.Null;

            // The reference is built and transformed before the transaction opens, and it becomes
            // a database object only at AppendEntity inside it.
            BlockReference blockRefSH = new BlockReference((Point3d)pt, btrCS);

            // Scale postavljen samo za odzive
            blockRefSH.ScaleFactors = new Scale3d(thei / 2, thei / 2, thei / 2);
            blockRefSH.Rotation = deriva.RotateBy(-Math.PI / 2, Vector3d.ZAxis).AngleOnPlane(new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1)));

            // The mark is committed before its id is returned, so the id refers to a stored
            // object.
            using (Transaction tr = mdiActiveDocument.TransactionManager.StartTransaction())
            {
                BlockTableRecord currentSpace = (BlockTableRecord)tr.GetObject(mdiActiveDocument.Database.CurrentSpaceId, OpenMode.ForWrite);

                odzivId = currentSpace.AppendEntity(blockRefSH);
                tr.AddNewlyCreatedDBObject(blockRefSH, true);

                BlockTableRecord btrH = (BlockTableRecord)tr.GetObject(btrCS, OpenMode.ForRead);
                if (btrH.HasAttributeDefinitions)
                {
                    foreach (ObjectId id in btrH)
                    {
                        DBObject obj = tr.GetObject(id, OpenMode.ForRead) as DBObject;
                        if (obj.GetType() == typeof(AttributeDefinition))
                        {
                            AttributeReference attRef = new AttributeReference();
                            attRef.SetAttributeFromBlock((AttributeDefinition)obj, blockRefSH.BlockTransform);
                            attRef.TextString = bName;
                            ObjectId attRefID = blockRefSH.AttributeCollection.AppendAttribute(attRef);
                            tr.AddNewlyCreatedDBObject(attRef, true);
                        }
                    }
                }
                tr.Commit();
            }

            return odzivId;
        }

    }
}
