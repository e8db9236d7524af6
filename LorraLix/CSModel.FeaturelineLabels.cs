/*
 * Three AutoCAD commands work on a picked 3D polyline treated as a featureline. FTLINETICKS takes
 * a span of the first polyline, either the whole line or the part between two picked points. For
 * each pair of neighbouring vertices in that span it calls Tikovi against a second polyline, then
 * puts the collected ids into an anonymous group. CODEFTLINE places one numbered code block with
 * xdata at each distinct vertex, continuing from the highest number already used by the same code.
 * COORDSFTLINE writes vertex coordinates to a delimited file, either as world XYZ or as station,
 * offset and elevation along a chosen alignment.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Acad = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.Geometry;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.Colors;
using BellaVan;
using RalveTro;

namespace LorraLix
{
    public partial class CSModel
    {
        // FEATURELINE TICKS
        [CommandMethod("FTLINETICKS")]
        public static void FeaturelineTicks()
        {
            Document doc = Acad.DocumentManager.MdiActiveDocument;

            PromptEntityOptions peo = new PromptEntityOptions(
               "\nPick first featureline");
            peo.SetRejectMessage("Please select featureline 3d polyline entity!");
            // Passing true accepts only Polyline3d itself and not derived classes, so only 3D
            // polylines can be picked.
            peo.AddAllowedClass(typeof(Polyline3d), true);

            PromptEntityResult per = doc.Editor.GetEntity(peo);

            if (per.Status != PromptStatus.OK)
                return;

            ObjectId id = per.ObjectId;
                       
            // Ask for 1st section start and end points or 2 feathering points
            PromptKeywordOptions pko = new PromptKeywordOptions("\nDefine start&end point on featureline?");
            pko.Keywords.Add("No");
            pko.Keywords.Add("Yes");
            // Pressing Enter means No, and the whole featureline is used as the span.
            pko.Keywords.Default = "No";
            pko.AppendKeywordsToMessage = true;

            PromptResult res1 = doc.Editor.GetKeywords(pko);
            if (res1.Status != PromptStatus.OK)
                return;

            Point3d startPt = Point3d.Origin;
            Point3d endPt = Point3d.Origin;

            // Records whether a span was picked. Later this decides whether the distance limits
            // come from the picked points or from the polyline's own ends.
            bool PfromStart = false;

            if (res1.StringResult == "Yes")
            {
                // Vertex positions are copied into _vertices before the point monitor is attached.
                // Erased vertices are skipped so that they never serve as a height source below.
                Transaction tr = doc.Database.TransactionManager.StartTransaction();
                _featureline = tr.GetObject(id, OpenMode.ForRead) as Polyline3d;
                _vertices.Clear();

                foreach (ObjectId vId in _featureline)
                {
                    PolylineVertex3d vertex = tr.GetObject(vId, OpenMode.ForRead) as PolylineVertex3d;
                    if (vertex.IsErased)
                        continue;

                    _vertices.Add((tr.GetObject(vId, OpenMode.ForRead) as PolylineVertex3d).Position);
                }
                tr.Dispose();

                // The monitor stays attached only while the two points are picked. Each way out of
                // this block detaches it and resets _featureline, _vertices and _start.
                doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_PointMonitor);
                PfromStart = true;

                // Ask for 1st section start point
                PromptPointOptions ppo = new PromptPointOptions("\nStarting point");
                PromptPointResult ppr = doc.Editor.GetPoint(ppo);

                // Cancelling here detaches the point monitor and clears the static fields before
                // returning.
                if (ppr.Status != PromptStatus.OK)
                {
                    doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                    _featureline = null;
                    _vertices = new List<Point3d>();
                    _start = null;
                    SurfaceCmd.ClearTransientGraphics();
                    return;
                }

                startPt = ppr.Value;
                // Only X and Y of the pick are kept, and Z is copied from the vertex nearest in
                // plan. For example, a pick at (10,5) with vertices (9,5,100) and (20,5,104) gives
                // squared distances 1 and 100, so the start point becomes (10,5,100).
                startPt = new Point3d(startPt.X, startPt.Y, _vertices.OrderBy(
                    x => Math.Pow(x.X - startPt.X, 2) + Math.Pow(x.Y - startPt.Y, 2)).First().Z);
                // _start holds a value only from the first successful pick until the cleanup
                // below.
                _start = startPt;

                // Ask for 1st section end point
                ppo = new PromptPointOptions("\nEnding point");
                ppr = doc.Editor.GetPoint(ppo);

                if (ppr.Status != PromptStatus.OK)
                {
                    doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                    _featureline = null;
                    _vertices = new List<Point3d>();
                    _start = null;
                    SurfaceCmd.ClearTransientGraphics();
                    return;
                }

                endPt = ppr.Value;
                // The end point gets its height by the same nearest-vertex rule as the start
                // point.
                endPt = new Point3d(endPt.X, endPt.Y, _vertices.OrderBy(
                   x => Math.Pow(x.X - endPt.X, 2) + Math.Pow(x.Y - endPt.Y, 2)).First().Z);

                // On success the cleanup is the same as on the cancel paths, so no handler or
                // picked state outlives the command.
                doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_PointMonitor);
                _featureline = null;
                _vertices = new List<Point3d>();
                _start = null;
                SurfaceCmd.ClearTransientGraphics();
            }

            peo = new PromptEntityOptions(
                   "\nPick second featureline");
            peo.SetRejectMessage("Please select featureline 3d polyline entity!");
            peo.AddAllowedClass(typeof(Polyline3d), true);

            // The second polyline is not used to choose vertices; it is only passed to Tikovi for
            // every vertex pair.
            per = doc.Editor.GetEntity(peo);

            if (per.Status != PromptStatus.OK)
                return;

            ObjectId id2 = per.ObjectId;
            List<Line> dsmLines = new List<Line>();

            using(Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                Polyline3d tinMesh = tr.GetObject(id, OpenMode.ForRead) as Polyline3d;
                Polyline3d slopeLine = tr.GetObject(id2, OpenMode.ForRead) as Polyline3d;

                ObjectIdCollection slopeids = new ObjectIdCollection();

                // Find slope ticklines
                Point3d p1 = Point3d.Origin;
                Point3d p2 = Point3d.Origin;
                bool onCreation = true;
                List<Point3d> tmpPts = new List<Point3d>();
                List<Point3d> slslins = new List<Point3d>();

                double param1, param2;

                // Both limits are distances measured along the first polyline. For example, picks
                // that project to 20 and 60 on a 100-long line keep the vertices whose distance is
                // from 20 to 60, ends included. If the end pick lies before the start pick, param1
                // exceeds param2 and no vertex is kept.
                if (PfromStart)
                {
                    param1 = tinMesh.GetDistAtPoint(tinMesh.GetClosestPointTo(startPt, false));
                    param2 = tinMesh.GetDistAtPoint(tinMesh.GetClosestPointTo(endPt, false));
                }
                else
                {
                    param1 = tinMesh.GetDistAtPoint(tinMesh.StartPoint);
                    // For a closed polyline the length is used as the upper limit, so the filter
                    // covers the full loop.
                    if (!tinMesh.Closed)
                        param2 = tinMesh.GetDistAtPoint(tinMesh.EndPoint);
                    else
                        param2 = tinMesh.Length;
                }

                foreach (ObjectId vId in tinMesh)
                {
                    PolylineVertex3d vertex = tr.GetObject(vId, OpenMode.ForRead) as PolylineVertex3d;
                    if (vertex.IsErased)
                        continue;

                    // The bounds are inclusive, so a vertex lying exactly at a picked point is
                    // kept.
                    if (tinMesh.GetDistAtPoint(vertex.Position) < param1 || tinMesh.GetDistAtPoint(vertex.Position) > param2)
                    {
                        continue;
                    }
                    slslins.Add(vertex.Position);
                }
                // Repeated positions are dropped, so two equal neighbours do not form a pair.
                slslins = slslins.Distinct().ToList();

                // slope line crossing now
                for (int i = 0; i < slslins.Count - 1; i++)
                {
                    // Pairs are taken in vertex order, so n kept vertices give n-1 calls; one
                    // vertex or none gives no call.
                    Point3d pl1 = slslins[i];
                    Point3d pl2 = slslins[i + 1];
                    // slopeids is passed by reference and collects across all calls. Whatever it
                    // holds afterwards becomes the group's members.
                    Tikovi(7, ref pl1, ref pl2, slopeLine, 1000, .02, ref slopeids);
                }

                // Group ticklines
                string grp7Name = "CS__SlopeTicks";
                DBDictionary groupDict7 = tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
                Group grp7 = new Group(grp7Name, true);
                // The constructor's string is the group description. The key "*" makes the
                // dictionary create an anonymous name, so each run adds a new group instead of
                // replacing one. The group is in the dictionary before its members are appended.
                groupDict7.SetAt("*", grp7);
                grp7.Append(slopeids);
                tr.AddNewlyCreatedDBObject(grp7, true);

                tr.Commit();
            }
        }

        // FEATURELINE CODES
        [CommandMethod("CODEFTLINE", CommandFlags.UsePickSet)]
        public static void FeaturelineCodes()
        {
            // Without a valid licence the command ends silently.
            if (!LicenseManager.Instance.TestValid())
                return;
            
            Document doc = Acad.DocumentManager.MdiActiveDocument;

            // Select featureline on surface
            PromptEntityOptions poe;
            PromptEntityResult per;

            ObjectId ftlId = ObjectId.Null;

            // With UsePickSet, a single preselected object is used when its exact type is
            // Polyline3d. A preselected object of any other type leads to a prompt. No
            // preselection, or more than one object, goes to the prompt in the else branch.
            if (doc.Editor.SelectImplied().Value != null && doc.Editor.SelectImplied().Value.Count == 1)
            {
                ftlId = doc.Editor.SelectImplied().Value.GetObjectIds()[0];
                Transaction trSel = doc.Database.TransactionManager.StartTransaction();
                DBObject selobj = trSel.GetObject(ftlId, OpenMode.ForRead);
                if ((selobj).GetType() != typeof(Polyline3d))
                {
                    poe = new PromptEntityOptions("\nPick featureline");
                    poe.SetRejectMessage("Please select featureline 3d polyline entity!");
                    poe.AddAllowedClass(typeof(Polyline3d), true);
                    per = doc.Editor.GetEntity(poe);
                    if (per.Status != PromptStatus.OK) { trSel.Dispose(); return; }
                    ftlId = per.ObjectId;
                }
                trSel.Dispose();
            }
            else
            {
                poe = new PromptEntityOptions("\nPick featureline");
                poe.SetRejectMessage("Please select featureline 3d polyline entity!");
                poe.AddAllowedClass(typeof(Polyline3d), true);
                per = doc.Editor.GetEntity(poe);
                if (per.Status != PromptStatus.OK) return;
                ftlId = per.ObjectId;
            }

            //Prompt for code block scale
            PromptDoubleOptions scpd = new PromptDoubleOptions("\nCODE Block scale");
            PromptDoubleResult scpr = doc.Editor.GetDouble(scpd);
            if (scpr.Status != PromptStatus.OK)
                return;
            // The value is applied uniformly to X, Y and Z of every placed block.
            double scale = scpr.Value;

            //Get Code
            PromptStringOptions pnt = new PromptStringOptions("\nCode string name");
            PromptResult code = doc.Editor.GetString(pnt);
            if (code.Status != PromptStatus.OK)
                return;

            //Parse Point Number
            int ptNumber = 0;

            //select all blocks with code
            PromptSelectionResult prSel = doc.Editor.SelectAll(new SelectionFilter(new TypedValue[] 
            {
                new TypedValue((int)DxfCode.Start, "INSERT")
                , new TypedValue((int)DxfCode.ExtendedDataRegAppName, "DUCKCODES")
            }));

            // The filter finds only inserts that carry DUCKCODES xdata, which is what this command
            // attaches below, so earlier code blocks are found. blockRef is null when nothing
            // matches.
            ObjectId[] blockRef = (prSel.Value != null) ? prSel.Value.GetObjectIds() : null;
                // The document is locked before the scan and released when the command ends,
                // including on an early return.
                DocumentLock docLock = doc.LockDocument();
            try
            {

            if (blockRef != null)
            {
                using (Transaction trPt = doc.Database.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId bid in blockRef)
                    {
                        BlockReference bref = trPt.GetObject(bid, OpenMode.ForRead) as BlockReference;
                        AttributeCollection attColl = bref.AttributeCollection;

                        // getCode is reset for each block. A NUM attribute counts only when a NAME
                        // attribute matching the code came earlier in the same block's collection.
                        // A NUM text that is not an integer makes int.Parse throw.
                        bool getCode = false;
                        foreach (ObjectId atrid in attColl)
                        {
                            AttributeReference atref = (AttributeReference)trPt.GetObject(atrid, OpenMode.ForRead);
                            if (atref.Tag == "NAME" && atref.TextString == code.StringResult)
                                getCode = true;

                            // ptNumber keeps the largest matching number. For example, NUM values
                            // 3, 12 and 7 on blocks named EP give 12, so the default start below
                            // becomes 13.
                            if (getCode && atref.Tag == "NUM" && int.Parse(atref.TextString) >= ptNumber)
                                ptNumber = int.Parse(atref.TextString);
                        }
                    }
                }
            }

            //get starting code number
            PromptIntegerOptions pso = new PromptIntegerOptions("\nStarting code number");
            // When no matching block exists, ptNumber stays 0 and the suggested start is 1.
            pso.DefaultValue = ptNumber + 1;
            pso.UseDefaultValue = true;
            PromptIntegerResult pio = doc.Editor.GetInteger(pso);
            if (pio.Status != PromptStatus.OK)
                return;

            int cStart = pio.Value;

            // The returned definition id is used both to read the attribute definitions and to
            // create every reference.
            ObjectId cDef = BellaVan.BellaVan.RegisterBlockDef("CODEPTS1", Acad.GetSystemVariable("DWGPREFIX").ToString());

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                Polyline3d ftl = tr.GetObject(ftlId, OpenMode.ForRead) as Polyline3d;
                List<Point3d> vertices = new List<Point3d>();

                foreach (ObjectId vId in ftl)
                {
                    PolylineVertex3d vertex = tr.GetObject(vId, OpenMode.ForRead) as PolylineVertex3d;
                    if (vertex.IsErased)
                        continue;

                    vertices.Add(vertex.Position);
                }
                // Removing repeated positions means two vertices at the same point get one block,
                // not two.
                vertices = vertices.Distinct().ToList();

                ObjectIdCollection brefids = new ObjectIdCollection();

                //Create block references
                PlanCommand.AddRegAppTableRecord("DUCKCODES");
                // The app name is registered before the xdata uses it. The xdata tags each block
                // with the same app name that the SelectAll filter above looks for, plus the
                // featureline's handle.
                TypedValue[] stn_rb = new TypedValue[]
                {
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, "DUCKCODES"),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, "codepts1"),
                    new TypedValue((int)DxfCode.ExtendedDataHandle, ftl.Handle)
                };

                // Blocks are placed in vertex order, so numbers rise along the featureline.
                foreach (Point3d bpt in vertices)
                {
                    BlockTableRecord bds = tr.GetObject(cDef, OpenMode.ForRead) as BlockTableRecord;
                    BlockReference bref = new BlockReference(bpt, cDef);
                    bref.ScaleFactors = new Scale3d(scale);
                    space.AppendEntity(bref);
                    tr.AddNewlyCreatedDBObject(bref, true);
                    brefids.Add(bref.ObjectId);

                    // The first attribute definition in the block definition gets the code string,
                    // and every later one gets the current number. With NAME then NUM, the first
                    // block reads "EP" and "13".
                    if (bds.HasAttributeDefinitions)
                    {
                        int count = 0;
                        foreach (ObjectId id in bds)
                        {
                            DBObject obj = tr.GetObject(id, OpenMode.ForRead);

                            if (obj.GetType() == typeof(AttributeDefinition))
                            {
                                AttributeReference attRef = new AttributeReference();
                                // Building from the block transform gives the attribute the
                                // reference's position and scale.
                                attRef.SetAttributeFromBlock(obj as AttributeDefinition, bref.BlockTransform);

                                string attText = count == 0 ? code.StringResult : cStart.ToString();

                                attRef.TextString = attText;
                                ObjectId ar_id = bref.AttributeCollection.AppendAttribute(attRef);
                                tr.AddNewlyCreatedDBObject(attRef, true);

                                count++;
                            }
                        }
                    }
                    bref.XData = new ResultBuffer(stn_rb);
                    // The number advances once per vertex, even when the definition has no
                    // attributes. A start of 13 with three vertices uses 13, 14 and 15.
                    cStart++;
                }
                tr.Commit();
            }

            }
            finally
            {
                // The lock is released here, including after the early return at the number
                // prompt.
                docLock.Dispose();
            }
        }

        // FEATURELINE COORDINATES
        [CommandMethod("COORDSFTLINE")]
        public static void FeaturelineCoords()
        {
            if (!LicenseManager.Instance.TestValid())
                return;

            Document doc = Acad.DocumentManager.MdiActiveDocument;

            PromptEntityOptions peo = new PromptEntityOptions(
               "\nPick featureline");
            peo.SetRejectMessage("Please select featureline 3d polyline entity!");
            peo.AddAllowedClass(typeof(Polyline3d), true);

            PromptEntityResult per = doc.Editor.GetEntity(peo);

            if (per.Status != PromptStatus.OK)
                return;

            ObjectId id = per.ObjectId;

            // Ask for Hcl to calculate station and offsets
            SelectDesignItem fsd = new SelectDesignItem("ELRILOR_Alignments", false);
            // The item chosen in the dialog is passed as a string to GetHclFromXrecord. The
            // returned rows are the alignment data used for station and offset.
            DialogResult fdr = Acad.ShowModalDialog(fsd);
            if (fdr != DialogResult.OK) return;

            List<string[]> hclinedata = RalveTro.PlanCommand.GetHclFromXrecord(fsd.strResult);

            CoordsDlg cd = new CoordsDlg();
            fdr = Acad.ShowModalDialog(cd);
            if (fdr != DialogResult.OK) return;
            // _wcs true exports world coordinates. False exports station and offset along the
            // chosen alignment, with the vertex elevation kept as the third value.
            bool cord = cd._wcs;
            string dellim = cd._delimiter;

            //collect points
            List<Point3d> ftl_pts = new List<Point3d>();

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                Polyline3d pl = tr.GetObject(id, OpenMode.ForRead) as Polyline3d;

                foreach (ObjectId vId in pl)
                {
                    PolylineVertex3d vertex = tr.GetObject(vId, OpenMode.ForRead) as PolylineVertex3d;
                    if (vertex.IsErased)
                        continue;

                    if (!cord)
                    {
                        // Station is stored in X and offset in Y, so the writing loop below
                        // handles both modes the same way.
                        BellaVan.BellaVan.GetStationOffsetHcl(hclinedata, vertex.Position, out double stn, out double of);
                        ftl_pts.Add(new Point3d(stn, of, vertex.Position.Z));
                    }
                    else
                    {
                        ftl_pts.Add(vertex.Position);
                    }
                }
                tr.Commit();
            }
            // Duplicates are removed after any conversion, so they are compared in whichever
            // coordinate system is being written.
            ftl_pts = ftl_pts.Distinct().ToList();

            SaveFileDialog saveF = new SaveFileDialog();
            saveF.Filter = "CSV file (*.csv)|*.csv|All files (*.*)|*.*";
            saveF.FilterIndex = 1;
            saveF.RestoreDirectory = true;

            if (saveF.ShowDialog() == DialogResult.OK)
            {
                // Creating the writer this way overwrites any existing file at the chosen path.
                StreamWriter sw = new StreamWriter(saveF.FileName);

                if (!cord)
                {
                    // The header row is tab separated in both modes, while the data rows use the
                    // delimiter chosen in the dialog.
                    sw.WriteLine($"Station" + "\t" + "Offset" + "\t" + "Elevation");
                }
                else
                {
                    sw.WriteLine($"X" + "\t" + "Y" + "\t" + "Z");
                }

                foreach (Point3d pt in ftl_pts)
                {

                    // Each value is written with three decimals, so 1234.5 becomes 1234.500.
                    sw.WriteLine($"{pt.X:F3}" + dellim + $"{pt.Y:F3}" + dellim + $"{pt.Z:F3}");

                }

                // Closing flushes the buffered lines to the file; nothing is written when the save
                // dialog is cancelled.
                sw.Close();
            }
        }

    }
}
