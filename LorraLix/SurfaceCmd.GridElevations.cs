/*
 * Builds drawing output from a triangulated surface that is looked up by name. GRIDELEVS asks for
 * a grid origin, an axis direction, a cell size and a far corner. While the corner is picked, it
 * previews the grid with transient lines, then places an attribute block at each grid node showing
 * the surface elevation there. GridVolumeCalc places one scaled, colour-coded block per given
 * point, with attributes taken from GetVolume2Surfaces for two grid faces at a time. GRIDELEVS
 * writes the static pivot, direction and cell-size fields before subscribing the point monitor,
 * and the monitor reads them on every cursor move. FitBreaklines gathers selected 3D faces and
 * breaklines for SurfaceManager, and the two Facecrlists overloads turn faces into records holding
 * their vertices, plan circumcentre and radius.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using System.Windows.Forms;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Autodesk.AutoCAD.ApplicationServices.Core;
using BellaVan;

namespace LorraLix
{
    public partial class SurfaceCmd
    {
        /// <summary>
        /// Places one GridVolCell block at each point of ptList, rotated to xVektor and scaled by
        /// cell. gridList must hold two facecrlist entries per point, in the same order as ptList,
        /// because each iteration takes the first two and drops them.
        /// </summary>
        public static double[] GridVolumeCalc(List<Point3d> ptList, Vector3d xVektor, double cell, string srfName, List<facecrlist> gridList)
        {
            // get the current document and database
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            double cut = 0.0;
            double fill = 0.0;

            //get the surface
            List<SurfaceCmd.CutEdge> insidetriangles;
            List<SurfaceCmd.facecrlist> outsidefacecrlist;


            // The named surface is read once and reused for every cell, so each iteration only
            // adds the cell's own two faces.
            List<SurfaceCmd.facecrlist> surfaceFaces = SurfaceCmd.GetSurfaceFromXRecord(srfName);

            // register the block
            ObjectId blkId = BellaVan.BellaVan.RegisterBlockDef("GridVolCell", Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DWGPREFIX").ToString());
            //--------- Progress bar
            ProgressMeter pm = new ProgressMeter();
            pm.Start("Calculating grid volumes...");
            // The meter limit equals the number of points, and MeterProgress is called once per
            // point, so the bar completes when the loop ends.
            pm.SetLimit(ptList.Count);

            //--------
            // Start the transaction
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // Get the current space block table record
                BlockTableRecord mainBtr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                foreach (Point3d pt in ptList)
                {
                    List<facecrlist> activeList = new List<facecrlist>();
                    activeList.Add(gridList[0]);
                    activeList.Add(gridList[1]);
                    // Skip(2).ToList builds a new list each time, so the caller's list is left as
                    // it was, and the next iteration starts at the following pair of faces.
                    gridList = gridList.Skip(2).ToList();
                    double[] fcmg = GetVolume2Surfaces(activeList, surfaceFaces,out insidetriangles, out outsidefacecrlist);
                    // The attribute values are the surface name, the negated fcmg[1], the negated
                    // fcmg[0] and the sum of those two, each formatted with one decimal.
                    string[] attList = new string[] { srfName, string.Format("{0:f1}", -1.00 * fcmg[1]), string.Format("{0:f1}", -1.00 * (fcmg[0])), string.Format("{0:f1}", (-1.00 * fcmg[1] + -1.00 * (fcmg[0]))) };

                    BlockReference blkRef = new BlockReference(pt, blkId);
                    //calculate the rotation
                    blkRef.Rotation = xVektor.AngleOnPlane(new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1d)));
                    blkRef.ScaleFactors = new Scale3d(cell);
                    //change the color corresponding to the fill percentage
                    double ratio = Math.Abs(fcmg[0]) / (Math.Abs(fcmg[1]) + Math.Abs(fcmg[0]));
                    if (ratio > 0.85) (blkRef as Entity).ColorIndex = 20;
                    else if (ratio > 0.55) (blkRef as Entity).ColorIndex = 40;
                    else if (ratio > 0.45) (blkRef as Entity).ColorIndex = 7;
                    else if (ratio > 0.15) (blkRef as Entity).ColorIndex = 62;
                    else (blkRef as Entity).ColorIndex = 92;

                    // When both values are zero, the ratio above is 0/0 = NaN, every comparison is
                    // false and colour 92 is set. This line then replaces it with colour 8, so
                    // empty cells get their own colour.
                    if (fcmg[0] == 0.0 && fcmg[1] == 0.0) (blkRef as Entity).ColorIndex = 8;

                    mainBtr.AppendEntity(blkRef);
                    tr.AddNewlyCreatedDBObject(blkRef, true);


                    //add the attributes
                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(blkId, OpenMode.ForRead);
                    // Attribute references have to be created by hand for a block reference added
                    // in code; appending the reference alone gives it no attributes.
                    if (btr.HasAttributeDefinitions)
                    {
                        int ii = 0;
                        foreach (ObjectId id in btr)
                        {
                            DBObject obj2 = tr.GetObject(id, OpenMode.ForRead);
                            // Only attribute definitions consume a value. ii follows the order in
                            // which the block definition lists them, so the block must have no
                            // more than four definitions, or attList is indexed past its end.
                            if (!(obj2.GetType() == typeof(AttributeDefinition))) continue;
                            AttributeReference attRef = new AttributeReference();
                            // SetAttributeFromBlock applies the reference's transform, so each
                            // attribute follows the block's position, rotation and scale.
                            attRef.SetAttributeFromBlock((AttributeDefinition)obj2, blkRef.BlockTransform);
                            string attText = attList[ii];
                            attRef.TextString = attText;
                            ObjectId attId = blkRef.AttributeCollection.AppendAttribute(attRef);
                            tr.AddNewlyCreatedDBObject(attRef, true);
                            ii++;
                        }
                    }
                    pm.MeterProgress();
                }
                // Save the new object to the database
                tr.Commit();
            }
            pm.Stop();
            pm.Dispose();

            return new double[] { cut, fill };
        }



        /// <summary>
        /// Samples surface elevations on a rectangular grid set by three picks and a cell size, and
        /// marks each sample with a buba block whose attributes show the Z value. srfName is
        /// optional; when it is empty, a dialog asks for the surface.
        /// </summary>
        [CommandMethod("GRIDELEVS")]
        public static void SurfaceElevationsOnGrid(string srfName = "")
        {
            // get the current document and database
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            //1. prompt for the corners of the grid
            // a) get the first corner
            PromptPointOptions ppop = new PromptPointOptions("\nStarting point (lower left corner)");
            PromptPointResult pres = doc.Editor.GetPoint(ppop);
            // Return if something went wrong
            if (pres.Status != PromptStatus.OK) return;
            Point3d pt1 = pres.Value;
            // Stored in a static field so that Editor_GridPointMonitor can read it during the
            // corner prompt that follows.
            _pivotPt = pt1;

            //select base axis direction
            ppop = new PromptPointOptions("\nBase axis direction");
            // The rubber-band line from the origin shows the axis direction as it is picked.
            ppop.BasePoint = pt1;
            ppop.UseBasePoint = true;
            ppop.UseDashedLine = true;
            pres = doc.Editor.GetPoint(ppop);
            // Return if something went wrong
            if (pres.Status != PromptStatus.OK) return;
            Point3d axispt = pres.Value;
            _directionPt = axispt;

            //select the cell size
            PromptDoubleOptions pltres = new PromptDoubleOptions("\nCell size");
            // A zero cell size would divide the row and column counts by zero further down.
            pltres.AllowZero = false;
            PromptDoubleResult pdres = doc.Editor.GetDouble(pltres);
            // Return if something went wrong
            if (pdres.Status != PromptStatus.OK) return;
            double cellmeter = pdres.Value;
            _cellSize = cellmeter;

            //create cursor transients
            ppop = new PromptPointOptions("\nEnding point (upper right corner)");
            ppop.UseDashedLine = false;
            // Subscribe to the event
            doc.Editor.PointMonitor +=
                new PointMonitorEventHandler(Editor_GridPointMonitor);
            pres = doc.Editor.GetPoint(ppop);
            // Unsubscribe from the event
            doc.Editor.PointMonitor -=
                new PointMonitorEventHandler(Editor_GridPointMonitor);
            //remove the transient lines
            ClearTransientGraphics();
            //end transient

            // Return if something went wrong
            if (pres.Status != PromptStatus.OK) return;
            Point3d pt2 = pres.Value;

            pltres = new PromptDoubleOptions("\nText height");
            pdres = doc.Editor.GetDouble(pltres);
            // Return if something went wrong
            if (pdres.Status != PromptStatus.OK) return;
            // Used as the uniform block scale, not as a text style height.
            double txtHeight = pdres.Value;

            if (srfName == null || srfName == "")
            {
                SelectDesignItem seldesdial = new SelectDesignItem("ELRILOR_Surfaces", false);
                DialogResult res = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, seldesdial, true);
                if (res != System.Windows.Forms.DialogResult.OK) return;

                //search for the surface
                srfName = seldesdial.strResult;
            }

            // The surface is fetched only after the name is known, whether it came from the caller
            // or from the dialog.
            List<SurfaceCmd.facecrlist> surfaceFaces = SurfaceCmd.GetSurfaceFromXRecord(srfName);

            // base axis and its perpendicular
            Line lineone = new Line(_pivotPt, _directionPt);
            var gjx = lineone.StartPoint.GetVectorTo(lineone.EndPoint);
            // Unit vector along the base axis; rows step along it.
            var pvk = gjx.GetNormal();

            // Line from the origin along the axis rotated 90 degrees anticlockwise about Z, giving
            // the perpendicular direction in plan.
            Autodesk.AutoCAD.DatabaseServices.Line line2 =
                new Autodesk.AutoCAD.DatabaseServices.Line(
                    _pivotPt,
                    _pivotPt.Add(_pivotPt.GetVectorTo(_directionPt).RotateBy(Math.PI / 2, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis))
                    );

            var gjx2 = line2.StartPoint.GetVectorTo(line2.EndPoint);
            // Unit vector perpendicular to the axis; columns step along it.
            var pvk2 = gjx2.GetNormal();

            //find the corners
            Point3d c3 = CsUtil.inters2d(_pivotPt, _directionPt, pt2, pt2.Add(line2.EndPoint.GetVectorTo(line2.StartPoint)), false).Value;
            Point3d c4 = CsUtil.inters2d(_pivotPt, line2.EndPoint, pt2, pt2.Add(_pivotPt.GetVectorTo(lineone.EndPoint)), false).Value;

            // Floor counts whole cells only. For example, with cell 2, c3 seven units away and c4
            // five units away, rows = 3 and cols = 2; the inclusive loops below then sample 4 × 3
            // = 12 nodes.
            double rows = Math.Floor(_pivotPt.DistanceTo(c3) / _cellSize);
            double cols = Math.Floor(_pivotPt.DistanceTo(c4) / _cellSize);

            ObjectId blkId = BellaVan.BellaVan.RegisterBlockDef("buba", Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DWGPREFIX").ToString());

            //create the blocks
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // Get the current space block table record
                BlockTableRecord mainBtr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                Point3d collector = pt1;
                for (int i = 0; i <= rows; i++)
                {
                    // Start of row i, i cells along the axis from the first pick; collector itself
                    // is never moved.
                    Point3d collector2 = collector.Add(pvk.MultiplyBy(i * cellmeter));

                    for (int j = 0; j <= cols; j++)
                    {
                        // Nodes for which ponsrf returns no point get no block, but the column
                        // step below still runs, so the grid spacing stays regular.
                        Point3d? elevpt = ponsrf(collector2, surfaceFaces, true);
                        if (elevpt != null)
                        {
                            BlockReference blkRef = new BlockReference(elevpt.Value, blkId);
                            blkRef.ScaleFactors = new Scale3d(txtHeight);
                            // Same rotation for every block, taken from the base axis direction in
                            // the XY plane.
                            blkRef.Rotation = _pivotPt.GetVectorTo(_directionPt).AngleOnPlane(
                                new Autodesk.AutoCAD.Geometry.Plane(
                                    new Point3d(0, 0, 0), new Vector3d(0, 0, 1d)));

                            ObjectId id = mainBtr.AppendEntity(blkRef);
                            tr.AddNewlyCreatedDBObject(blkRef, true);

                            // Verify block table record has attribute definitions associated with it
                            BlockTableRecord btr = (BlockTableRecord)tr.GetObject(blkId, OpenMode.ForRead);
                            if (btr.HasAttributeDefinitions)
                            {
                                // Add attributes from the block table record
                                foreach (ObjectId objID in btr)
                                {
                                    DBObject dbObj = tr.GetObject(objID, OpenMode.ForRead);
                                    if (dbObj.GetType() == typeof(AttributeDefinition))
                                    {
                                        AttributeDefinition attDef = (AttributeDefinition)dbObj;

                                        AttributeReference attRef = new AttributeReference();

                                        attRef.SetAttributeFromBlock(attDef, blkRef.BlockTransform);

                                        // Every attribute definition of the block receives the
                                        // same text, the elevation rounded to two decimals.
                                        string attText = string.Format("{0:F2}", elevpt.Value.Z);

                                        attRef.TextString = attText;

                                        // Add the attribute reference to the collection on the blockreference
                                        ObjectId attId = blkRef.AttributeCollection.AppendAttribute(attRef);
                                        tr.AddNewlyCreatedDBObject(attRef, true);
                                    }
                                }
                            }
                        }

                        // Move one cell across the axis to the next column of the current row.
                        collector2 = collector2.Add(pvk2.MultiplyBy(cellmeter));
                    }
                }
                // Save the new object to the database
                tr.Commit();
            }
        }

        #region transients

        /// <summary>
        /// Runs on each cursor move during the far-corner prompt. It replaces the previous preview
        /// with grid lines spanning the origin and the cursor position, using the static pivot,
        /// direction and cell size that GRIDELEVS has already set.
        /// </summary>
        private static void Editor_GridPointMonitor(object sender, PointMonitorEventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = HostApplicationServices.WorkingDatabase;
            // The lock is released by the Dispose call at the end of the handler.
            DocumentLock loc = doc.LockDocument();

            
            //create transients
            Point3d pt2 = e.Context.ComputedPoint;

            //check that point is not to close to the pivotpoint
            if (pt2.DistanceTo(_pivotPt) < 0.1) pt2 = _pivotPt.Add(Vector3d.XAxis);

            Line lineone = new Line(_pivotPt, _directionPt);
            var gjx = lineone.StartPoint.GetVectorTo(lineone.EndPoint);
            var pvk = gjx.GetNormal();

            Autodesk.AutoCAD.DatabaseServices.Line line2 =
                     new Autodesk.AutoCAD.DatabaseServices.Line(
                         _pivotPt,
                         _pivotPt.Add(_pivotPt.GetVectorTo(_directionPt).RotateBy(Math.PI / 2, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis))
                         );

            var gjx2 = line2.StartPoint.GetVectorTo(line2.EndPoint);
           var pvk2 = gjx2.GetNormal();

            Point3d c3 = CsUtil.inters2d(_pivotPt, _directionPt, pt2, pt2.Add(line2.EndPoint.GetVectorTo(line2.StartPoint)), false).Value;
            Point3d c4 = CsUtil.inters2d(_pivotPt, line2.EndPoint, pt2, pt2.Add(_pivotPt.GetVectorTo(lineone.EndPoint)), false).Value;
            // One cell more than GRIDELEVS samples in each direction. With cell 2 and projections
            // of 7 and 5, cols = 4 and rows = 3, so the preview spans 8 by 6 units.
            double cols = Math.Floor(_pivotPt.DistanceTo(c3) / _cellSize) + 1;
            double rows = Math.Floor(_pivotPt.DistanceTo(c4) / _cellSize) + 1;
            
            // The previous frame's lines are removed before the collection is replaced, otherwise
            // every cursor move would stack another grid.
            ClearTransientGraphics();
            
            TransientManager tsmgr = TransientManager.CurrentTransientManager;
            _transientgraphics = new DBObjectCollection();

            // cols + 1 lines, each starting i cells along the axis and running rows cells across
            // it.
            for (int i = 0; i <= cols; i++)
            {
                Autodesk.AutoCAD.DatabaseServices.Line line3 = new Autodesk.AutoCAD.DatabaseServices.Line(
                   _pivotPt.Add(pvk.MultiplyBy(i * _cellSize)),
                   _pivotPt.Add(pvk.MultiplyBy(i * _cellSize)).Add(pvk2.MultiplyBy(rows * _cellSize))
                   );
                // Each line is kept in the collection so that ClearTransientGraphics can remove it
                // on the next move or after the prompt.
                _transientgraphics.Add(line3);
                tsmgr.AddTransient(
                    line3,
                    TransientDrawingMode.Contrast, 128,
                    new IntegerCollection());
            }
            // rows + 1 lines, each starting i cells across the axis and running cols cells along
            // it, closing the grid.
            for (int i = 0; i <= rows; i++)
            {
                Autodesk.AutoCAD.DatabaseServices.Line line3 = new Autodesk.AutoCAD.DatabaseServices.Line(
                   _pivotPt.Add(pvk2.MultiplyBy(i * _cellSize)),
                   _pivotPt.Add(pvk2.MultiplyBy(i * _cellSize)).Add(pvk.MultiplyBy(cols * _cellSize))
                   );
                _transientgraphics.Add(line3);
                tsmgr.AddTransient(
                    line3,
                    TransientDrawingMode.Contrast, 128,
                    new IntegerCollection());
            }

            loc.Dispose();

        }


        #endregion //transient methods



        /// <summary>
        /// Fit the breaklines
        /// </summary>
        public void FitBreaklines()
        {
            // Returns without prompting when the license check fails.
            if (!LicenseManager.Instance.TestValid()) return;

            // get the current document and database
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = HostApplicationServices.WorkingDatabase;

            // Ask the user to select only 3dfaces
            TypedValue[] filterlist = new TypedValue[] { new TypedValue(0, "3DFACE") };
            SelectionFilter filter = new SelectionFilter(filterlist);
            ed.WriteMessage("\nSelect 3D faces fit breaklines in");
            PromptSelectionOptions opts = new PromptSelectionOptions();
            opts.MessageForAdding = "Add 3DFACES to selection set";
            opts.MessageForRemoval = "Remove 3DFACES from selection set";
            PromptSelectionResult res = ed.GetSelection(opts, filter);

            // Put the triangles in a selection set
            SelectionSet ss = SelectionSet.FromObjectIds(new ObjectId[] { });
            // A cancelled or empty selection leaves an empty set, so the steps below still run,
            // with no faces.
            if (res.Status == PromptStatus.OK)
            {
                ss = res.Value;
            }

            //Get the faces as FaceCrLists
            List<SurfaceCmd.facecrlist> faces = SurfaceCmd.Facecrlists(doc, ss, true);

            // Ask the user to select the "breaklines"
            filterlist = new TypedValue[] { new TypedValue(0, "LINE,POLYLINE,LWPOLYLINE") };
            filter = new SelectionFilter(filterlist);
            ed.WriteMessage("\nSelect lines, 3d polylines or LWpolylines for breaklines");
            opts = new PromptSelectionOptions();
            opts.MessageForAdding = "Add entities to breaklines selection set";
            opts.MessageForRemoval = "Remove entities from breaklines selection set";
            res = ed.GetSelection(opts, filter);

            // Put the breaklines in a selection set
            SelectionSet breaklines = SelectionSet.FromObjectIds(new ObjectId[] { });
            if (res.Status == PromptStatus.OK)
            {
                breaklines = res.Value;
            }

            //Fit the breaklines into the faces
            LorraLix.SurfaceManager.FitSurfaceToBreaklines(ref faces, breaklines.GetObjectIds(), 0.001);
        }




        /// <summary>
        /// Builds a facecrlist for each selected face, holding its first three vertices, the plan
        /// circumcentre of those vertices and its radius. A fourth vertex is not read. Faces whose
        /// circumcentre cannot be found are left out, so the result may be shorter than the
        /// selection.
        /// </summary>
        public static List<SurfaceCmd.facecrlist> Facecrlists(
    Document doc, SelectionSet sstri, bool selectOnFrozenLayer = true)
        {
            List<SurfaceCmd.facecrlist> retlist = new List<SurfaceCmd.facecrlist>();
            // Loop through each triangle, get the corners and compute the circumcircle
            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // Open the layer table for read
                LayerTable lt =
                (LayerTable)tr.GetObject(doc.Database.LayerTableId, OpenMode.ForRead);
                // The default plane is the world XY plane, so the bisector points below get Z = 0.
                Plane plane = new Plane();

                foreach (ObjectId objid in sstri.GetObjectIds())
                {
                    DBObject dbObj = tr.GetObject(objid, OpenMode.ForRead);
                    Entity ent = dbObj as Entity;
                    Face tri = dbObj as Face;


                    // When frozen layers are excluded, each face's layer is opened and faces on a
                    // frozen layer are skipped.
                    if (!selectOnFrozenLayer)
                    {
                        LayerTableRecord ltr =
                        (LayerTableRecord)tr.GetObject(tri.LayerId, OpenMode.ForRead);
                        if (ltr.IsFrozen) continue;
                    }

                    //calculate the circumcircle

                    facecrlist cecstr = default(facecrlist);
                    cecstr.Vertex1 = tri.GetVertexAt(0);
                    cecstr.Vertex2 = tri.GetVertexAt(1);
                    cecstr.Vertex3 = tri.GetVertexAt(2);

                    //get the corners
                    Point3d cirptc1 = new Point3d(0.5 * (cecstr.Vertex1.X + cecstr.Vertex2.X),
                        0.5 * (cecstr.Vertex1.Y + cecstr.Vertex2.Y), 0);
                    Point3d cirptc2 = new Point3d(0.5 * (cecstr.Vertex1.X + cecstr.Vertex3.X),
                        0.5 * (cecstr.Vertex1.Y + cecstr.Vertex3.Y), 0);
                    // A point 100 units from the midpoint, at right angles to the edge; it only
                    // sets the direction of that edge's perpendicular bisector.
                    Point3d circunc1 = new Point3d(plane,
                        CsUtil.polar(cirptc1, (Math.PI / 2) + CsUtil.angle(cecstr.Vertex1, cecstr.Vertex2), 100.0));
                    Point3d circunc2 = new Point3d(plane,
                        CsUtil.polar(cirptc2, (Math.PI / 2) + CsUtil.angle(cecstr.Vertex1, cecstr.Vertex3), 100.0));

                    // The bisectors do not meet when the three vertices lie on one line in plan.
                    // Such a face has no circumcircle and is not added.
                    if (CsUtil.inters2d(cirptc1, circunc1, cirptc2, circunc2, false) == null)
                    { 
                        //do nothing 
                    }
                    else
                    {
                        // The bisectors meet at the circumcentre. For V1 (0,0), V2 (4,0) and V3
                        // (0,2), the bisectors x = 2 and y = 1 give a centre of (2,1), and the
                        // distance from V1 gives a radius of about 2.236.
                        cecstr.Center = (Point3d)CsUtil.inters2d(cirptc1, circunc1, cirptc2, circunc2, false);
                        cecstr.Radius = CsUtil.distance(cecstr.Vertex1, cecstr.Center, false);
                        cecstr.FaceId = tri.ObjectId;
                        retlist.Add(cecstr);
                    }
                }
            }// FaceCr
            return retlist;
        }

        /// <summary>
        /// Same circumcircle construction for Face objects already in memory. It uses no
        /// transaction and no layer check, so every face with a computable circumcentre is
        /// returned.
        /// </summary>
        public static List<SurfaceCmd.facecrlist> Facecrlists(
            List<Autodesk.AutoCAD.DatabaseServices.Face> faces)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            List<SurfaceCmd.facecrlist> retlist = new List<SurfaceCmd.facecrlist>();
            Plane plane = new Plane();

            foreach (Face fc in faces)                  
                {
                facecrlist cecstr = default(facecrlist);
                    // Only the first three corners are read, so a four-sided face is treated as
                    // the triangle V1, V2, V3.
                    cecstr.Vertex1 = fc.GetVertexAt(0);
                    cecstr.Vertex2 = fc.GetVertexAt(1);
                    cecstr.Vertex3 = fc.GetVertexAt(2);

                    Point3d cirptc1 = new Point3d(0.5 * (cecstr.Vertex1.X + cecstr.Vertex2.X),
                        0.5 * (cecstr.Vertex1.Y + cecstr.Vertex2.Y), 0);
                    Point3d cirptc2 = new Point3d(0.5 * (cecstr.Vertex1.X + cecstr.Vertex3.X),
                        0.5 * (cecstr.Vertex1.Y + cecstr.Vertex3.Y), 0);
                    Point3d circunc1 = new Point3d(plane,
                        CsUtil.polar(cirptc1, (Math.PI / 2) + CsUtil.angle(cecstr.Vertex1, cecstr.Vertex2), 100.0));
                    Point3d circunc2 = new Point3d(plane,
                        CsUtil.polar(cirptc2, (Math.PI / 2) + CsUtil.angle(cecstr.Vertex1, cecstr.Vertex3), 100.0));

                    // Collinear vertices in plan give parallel bisectors, and that face is left
                    // out of the result.
                    if (CsUtil.inters2d(cirptc1, circunc1, cirptc2, circunc2, false) == null)
                    {
                        //do nothing 
                    }
                    else
                    {
                        //get the sircumcenter from intersecting lines
                        cecstr.Center = (Point3d)CsUtil.inters2d(cirptc1, circunc1, cirptc2, circunc2, false);
                        cecstr.Radius = CsUtil.distance(cecstr.Vertex1, cecstr.Center, false);
                        // FaceId records which face each record came from, copied from the face's
                        // ObjectId.
                        cecstr.FaceId = fc.ObjectId;
                        retlist.Add(cecstr);

                    }
                }// FaceCr
            return retlist;
        }

    }

}
