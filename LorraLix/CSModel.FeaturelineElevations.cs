/*
 * Defines an AutoCAD command that changes the elevations of a 3D polyline's vertices beyond a
 * picked point, either by a grade percentage chained from the preceding vertex or by an entered
 * elevation. The polyline comes from a single pre-selected object or from an entity prompt, and
 * its vertex positions are kept in the fields _featureline and _vertices. Green chevrons are drawn
 * as transients at each segment midpoint, and a point monitor is attached while the user picks a
 * point. The user then picks a point, chooses grade or elevation, enters a value, and picks
 * Current, all Following or current and Adjust. On the path that runs, the edited positions are
 * written into a new Polyline3d that replaces the original, and the old and new handles are passed
 * to XDataHandlesSwitcher. The fields are reset and the transients cleared before the command
 * returns.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CsUtil = BellaVan.CsUtil;

namespace LorraLix
{
    public partial class CSModel
    {
        /// <summary>
        /// UsePickSet lets SelectImplied below return objects the user selected before starting the
        /// command.
        /// </summary>
        [CommandMethod("FTLINEELEV", CommandFlags.UsePickSet)]
        public static void FeaturelineElevationEdit()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            PromptEntityOptions peo; 
            PromptEntityResult per;
            ObjectId firstVal = ObjectId.Null;

            // The pre-selection is used only when exactly one object is selected; none or several
            // fall through to the pick prompt.
            if (doc.Editor.SelectImplied().Value != null && doc.Editor.SelectImplied().Value.Count == 1)
            {
                firstVal = doc.Editor.SelectImplied().Value.GetObjectIds()[0];
                Transaction trIm = doc.Database.TransactionManager.StartTransaction();
                DBObject dbobj = trIm.GetObject(firstVal, OpenMode.ForRead);
                // This is an exact runtime type comparison, so any selected object that is not
                // precisely a Polyline3d leads to the prompt. The true flag in AddAllowedClass
                // also limits picks to that exact class.
                if (dbobj.GetType() != typeof(Polyline3d))
                {
                    peo = new PromptEntityOptions("\nPick featureline");
                    peo.SetRejectMessage("Please select featureline 3d polyline entity!");
                    peo.AddAllowedClass(typeof(Polyline3d), true);

                    per = doc.Editor.GetEntity(peo);
                    // On cancel the read transaction is disposed without commit before returning;
                    // nothing has been opened for write yet.
                    if (per.Status != PromptStatus.OK) { trIm.Dispose(); return; }
                    firstVal = per.ObjectId;
                }
                trIm.Dispose();
            }
            else
            {
                peo = new PromptEntityOptions("\nPick featureline");
                peo.SetRejectMessage("Please select featureline 3d polyline entity!");
                peo.AddAllowedClass(typeof(Polyline3d), true);

                per = doc.Editor.GetEntity(peo);
                if (per.Status != PromptStatus.OK) return;   
                firstVal = per.ObjectId;
            }
            // The lock is released only at the end of the method, so it stays held while transient
            // graphics and prompts run; the early returns after the point and value prompts
            // dispose it before leaving.
            DocumentLock docLock = doc.LockDocument();

            // Reset so that nothing from an earlier run of the command remains in these fields.
            _featureline = null;
            _vertices = new List<Point3d>();
            _start = null;
            Transaction tr = doc.Database.TransactionManager.StartTransaction();

            _featureline = (Polyline3d)tr.GetObject(firstVal, OpenMode.ForRead);
            _vertices.Clear();

            // Enumerating a Polyline3d yields its vertex ObjectIds in order. Erased vertices are
            // skipped, so _vertices holds live positions in polyline order.
            foreach (ObjectId vertId in _featureline)
            {
                PolylineVertex3d vert = (PolylineVertex3d)tr.GetObject(vertId, OpenMode.ForRead);

                if (vert.IsErased) { continue; }
                _vertices.Add(vert.Position);
            }
            // Disposing without Commit ends a transaction that only read objects.
            tr.Dispose();
            SurfaceCmd.ClearTransientGraphics();

            var tempEnts = new DBObjectCollection();
            // For each segment from vertex i to i+1, two short lines form a chevron whose tip is
            // at the segment midpoint. A polyline with fewer than two vertices draws nothing.
            for (int i = 0; i < _vertices.Count - 1; i++)
            {
                Point3d curvP = _vertices[i];
                Point3d nextPt = CsUtil.mid(curvP, _vertices[i + 1]);
                // rdV is a third of the vertex-to-midpoint distance, roughly a sixth of the
                // segment. A 30-unit segment puts the midpoint 15 away and gives rdV = 4.995.
                double rdV = 0.333 * curvP.DistanceTo(nextPt);

                Line tempL;
                Vector3d normVec = curvP.GetVectorTo(nextPt);
                // Rotating the forward vector by 135° about Z gives a direction pointing back and
                // to one side, and the line from there to the midpoint is one barb. The −135°
                // rotation below gives the mirror barb, so the chevron points from vertex i toward
                // vertex i+1.
                normVec = normVec.RotateBy((Math.PI * 3 / 4), Vector3d.ZAxis);
                normVec = normVec.GetNormal();
                tempL = new Line(nextPt.Add(normVec.MultiplyBy(rdV)), nextPt);

                tempL.Color = Color.FromRgb(0, 255, 0);
                tempEnts.Add(tempL);
                // These lines are never added to the database. tempEnts keeps them so they can be
                // passed to the clearing call at the end.
                TransientManager.CurrentTransientManager.AddTransient(tempL, TransientDrawingMode.Main, 128, new IntegerCollection());

                normVec = curvP.GetVectorTo(nextPt);
                normVec = normVec.RotateBy(-(Math.PI * 3 / 4), Vector3d.ZAxis);
                normVec = normVec.GetNormal();
                tempL = new Line(nextPt.Add(normVec.MultiplyBy(rdV)), nextPt);

                tempL.Color = Color.FromRgb(0, 255, 0);
                tempEnts.Add(tempL);
                TransientManager.CurrentTransientManager.AddTransient(tempL, TransientDrawingMode.Main, 128, new IntegerCollection());
            }
            int vertexInd = 0;

            // The vertex positions are read again into _vertices, and the polyline's start point
            // is captured for _start.
            Transaction tr2 = doc.Database.TransactionManager.StartTransaction();

            _featureline = (Polyline3d)tr2.GetObject(firstVal, OpenMode.ForRead);

            foreach (ObjectId vertId in _featureline)
            {
                PolylineVertex3d vert = (PolylineVertex3d)tr2.GetObject(vertId, OpenMode.ForRead);

                if (vert.IsErased) { continue; }
                _vertices.Add(vert.Position);
            }
            Point3d startPoint = _featureline.StartPoint;
            tr2.Dispose();

            // The point monitor is attached only around the point prompt. Both the cancel path and
            // the success path detach it before anything else is prompted.
            doc.Editor.PointMonitor += Editor_PointMonitor;
            _start = startPoint;

            PromptPointOptions ppo = new PromptPointOptions("\nSelection point");

            PromptPointResult ppr = doc.Editor.GetPoint(ppo);
            if (ppr.Status != PromptStatus.OK)
            {
                doc.Editor.PointMonitor -= Editor_PointMonitor;
                SurfaceCmd.ClearTransientGraphics();
                docLock.Dispose();
                return;
            }
            if (ppr.Status == PromptStatus.OK)
            {
                Point3d startPt = ppr.Value;
                // The picked point takes the Z of the vertex nearest to it in plan, by squared XY
                // distance. With vertices (0,0,10) and (10,0,12) and a pick at (7,1,0), the
                // squared distances are 50 and 10, so Z becomes 12.
                Point3d startptzup = _vertices.OrderBy(x => Math.Pow(x.X - startPt.X, 2) + Math.Pow(x.Y - startPt.Y, 2)).First();
                startPt = new Point3d(startPt.X, startPt.Y, startptzup.Z);

                doc.Editor.PointMonitor -= Editor_PointMonitor;
                SurfaceCmd.ClearTransientGraphics();

                // adjModeBol 0 means the entered number is a grade in percent. 1 means it is an
                // absolute elevation.
                short adjModeBol = 0;
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nEnter new grade value %");
                pdo.Keywords.Add("Elevation");
                pdo.AppendKeywordsToMessage = true;
                PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
                // Each keyword switches mode. Elevation switches to elevation entry and offers
                // Grade; Grade switches back. The loop repeats until a number is entered or the
                // prompt is cancelled.
                while (pdr.Status == PromptStatus.Keyword)
                {
                    if (pdr.StringResult == "Elevation")
                    {
                        pdo.Message = "\nEnter new elevation for following vertex";
                        pdo.Keywords.Clear();
                        pdo.Keywords.Add("Grade");
                        adjModeBol = 1;
                    }
                    else
                    {
                        pdo.Message = "\nEnter new grade value %";
                        pdo.Keywords.Clear();
                        pdo.Keywords.Add("Elevation");
                        adjModeBol = 0;
                    }
                    pdr = doc.Editor.GetDouble(pdo);   
                }

                // Any non-OK status ends the command with the lock released; the point monitor was
                // already detached above.
                if (pdr.Status != PromptStatus.OK)
                {
                    SurfaceCmd.ClearTransientGraphics(tempEnts);
                    docLock.Dispose();
                    return;
                }

                Polyline3d wrkpt;
                double gradeV = .0;
                double elevV = .0;

                double startingD;
                // This holds the entered number, which is a grade percentage or an elevation
                // depending on adjModeBol.
                double newElev = (double)pdr.Value;

                PromptKeywordOptions pko = new PromptKeywordOptions("\nChoose modifying option for segment/vertex");
                pko.Keywords.Add("Current");
                pko.Keywords.Add("all Following");
                pko.Keywords.Add("current and Adjust");
                pko.AppendKeywordsToMessage = true;
                PromptResult prs = doc.Editor.GetKeywords(pko);
                // Keyword results are the global names: "Current", "all" or "current". GetKeywords
                // returns the first word of a multi-word keyword, so "current" is mapped to
                // "Adjust" below. A cancel here ends the command.
                if (prs.Status != PromptStatus.OK)
                {
                    docLock.Dispose();
                    SurfaceCmd.ClearTransientGraphics(tempEnts);
                    return;
                }
                // After the mapping below, groupChangeOption is "Current", "all" or "Adjust". The
                // loops test only "Current" and "Adjust", so "all" takes the default behaviour of
                // editing every following vertex.
                string groupChangeOption = prs.StringResult;
                if (groupChangeOption == "current") groupChangeOption = "Adjust";

                // With this false, the first branch below runs: edits go into a new polyline that
                // replaces the original.
                bool adjustToGrade = false;

                if (!adjustToGrade)
                {
                    // Collects (original handle, replacement handle) pairs, which are handed to
                    // XDataHandlesSwitcher after the transaction commits.
                    List<Tuple<Handle, Handle>> xdatcorrelation = new List<Tuple<Handle, Handle>>();
                    if (adjModeBol == 0)
                    {
                        gradeV = newElev;
                        double rollingZ = 0;
                        // The current space is opened for write so the replacement polyline can be
                        // appended to it.
                        using (var transOp = doc.Database.TransactionManager.StartOpenCloseTransaction())
                        {
                            BlockTableRecord btr = (BlockTableRecord)transOp.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                            wrkpt = (Polyline3d)transOp.GetObject(firstVal, OpenMode.ForRead);
                            // startingD is the distance along the polyline to the point on it
                            // closest to the pick. Only vertices strictly beyond it are edited, so
                            // a pick inside the segment from v1 to v2 makes v2 the first edited
                            // vertex.
                            startingD = wrkpt.GetDistAtPoint(wrkpt.GetClosestPointTo(startPt, false));
                            int verIdx = 0;

                            // prevPt is replaced before it is ever used. The first vertex lies at
                            // distance 0, which never exceeds startingD, so it only sets prevPt.
                            Point3d prevPt = Point3d.Origin;
                            Point3dCollection pts = new Point3dCollection();

                            bool firstEdit = false;

                            foreach (ObjectId vertId in wrkpt)
                            {
                                PolylineVertex3d vert = (PolylineVertex3d)transOp.GetObject(vertId, OpenMode.ForRead);

                                if (vert.IsErased) { continue; }
                                // Each vertex's distance along the curve comes from projecting its
                                // position back onto the polyline.
                                double vertD = wrkpt.GetDistAtPoint(wrkpt.GetClosestPointTo(vert.Position, false));
                                if (vertD > startingD)
                                {
                                    // Grade step: the previous vertex's Z plus the distance from
                                    // it times grade/100. prevPt takes the vertex position after
                                    // it is written, so grades chain. With a previous Z of 100, a
                                    // distance of 20 and a grade of 5%, the result is 101, and the
                                    // next vertex builds on 101.
                                    elevV = prevPt.Z + (((CsUtil.distance(vert.Position, prevPt, false) * gradeV) / 100));

                                    vert.UpgradeOpen();
                                    // In Adjust mode, the first edited vertex gets the graded
                                    // elevation and stores its change in rollingZ. Every later
                                    // vertex is shifted by that same change, which keeps the
                                    // original profile shape. In the other modes rollingZ is
                                    // recomputed each time and elevV stays the graded value.
                                    if (verIdx > 0 && groupChangeOption == "Adjust")
                                    {
                                        elevV = vert.Position.Z + rollingZ;
                                    }
                                    else rollingZ = elevV - vert.Position.Z;

                                    // In Current mode only the first edited vertex is written.
                                    // Later vertices keep their Z and are copied unchanged into
                                    // pts.
                                    if (groupChangeOption != "Current" || !firstEdit)
                                    {
                                        vert.Position = new Point3d(vert.Position.X, vert.Position.Y, elevV);
                                        vert.DowngradeOpen();
                                    }
                                    firstEdit = true;
                                    verIdx++;
                                }
                                // Every live vertex, edited or not, goes into pts in order. The
                                // replacement therefore has the same vertex count and plan
                                // positions as the original.
                                pts.Add(vert.Position);
                                prevPt = vert.Position;
                            }

                            // The replacement keeps the original's poly type and closed flag. Only
                            // layer, color and XData are copied over, and it goes into the current
                            // space.
                            Polyline3d reg_pl = new Polyline3d(wrkpt.PolyType, pts, wrkpt.Closed);
                            reg_pl.Layer = wrkpt.Layer;
                            reg_pl.Color = wrkpt.Color;

                            reg_pl.XData = wrkpt.XData;

                            btr.AppendEntity(reg_pl);
                            transOp.AddNewlyCreatedDBObject(reg_pl, true);

                            // The new handle is read after AddNewlyCreatedDBObject, once the
                            // polyline is in the database.
                            xdatcorrelation.Add(new Tuple<Handle, Handle>(wrkpt.Handle, reg_pl.Handle));

                            // The original is erased so only the replacement remains. _featureline
                            // and _vertices are then rebuilt from the replacement's vertices.
                            wrkpt.UpgradeOpen();
                            wrkpt.Erase();
                            _featureline = reg_pl;
                            _vertices.Clear();

                            foreach (ObjectId vertId in _featureline)
                            {
                                PolylineVertex3d vert = (PolylineVertex3d)transOp.GetObject(vertId, OpenMode.ForRead);

                                if (vert.IsErased) { continue; }
                                _vertices.Add(vert.Position);
                            }
                            wrkpt = reg_pl;
                            transOp.Commit();
                        }
                    }
                    else
                    {
                        // Elevation mode. In "all" mode every following vertex is set to the
                        // entered value, which flattens the profile. In Adjust mode the first
                        // edited vertex is set to it and later vertices shift by the same
                        // difference. For example, a first edited vertex at Z 50 with 52 entered
                        // gives rollingZ 2, so a next vertex at 48 becomes 50.
                        elevV = newElev;
                        double rollingZ = 0;
                        using (var transOp = doc.Database.TransactionManager.StartOpenCloseTransaction())
                        {
                            BlockTableRecord btr = (BlockTableRecord)transOp.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                            wrkpt = (Polyline3d)transOp.GetObject(firstVal, OpenMode.ForRead);
                            startingD = wrkpt.GetDistAtPoint(wrkpt.GetClosestPointTo(startPt, false));
                            int verIdx = 0;

                            Point3dCollection pts = new Point3dCollection();

                            bool firstEdit = false;

                            foreach (ObjectId vertId in wrkpt)
                            {
                                PolylineVertex3d vert = (PolylineVertex3d)transOp.GetObject(vertId, OpenMode.ForRead);

                                if (vert.IsErased) { continue; }
                                double vertD = wrkpt.GetDistAtPoint(wrkpt.GetClosestPointTo(vert.Position, false));
                                if (vertD > startingD)
                                {
                                    vert.UpgradeOpen();
                                    if (verIdx > 0 && groupChangeOption == "Adjust")
                                    {
                                        elevV = vert.Position.Z + rollingZ;
                                    }
                                    else rollingZ = elevV - vert.Position.Z;

                                    if (groupChangeOption != "Current" || !firstEdit)
                                    {
                                        vert.Position = new Point3d(vert.Position.X, vert.Position.Y, elevV);
                                        vert.DowngradeOpen();
                                    }
                                    firstEdit = true;
                                    verIdx++;
                                }
                                // Positions are collected in order as in the grade branch, and
                                // each vertex is closed after its position is copied.
                                pts.Add(vert.Position);
                                vert.Close();
                            }

                            Polyline3d reg_pl = new Polyline3d(wrkpt.PolyType, pts, wrkpt.Closed);
                            reg_pl.Layer = wrkpt.Layer;
                            reg_pl.Color = wrkpt.Color;

                            reg_pl.XData = wrkpt.XData;

                            btr.AppendEntity(reg_pl);
                            transOp.AddNewlyCreatedDBObject(reg_pl, true);

                            xdatcorrelation.Add(new Tuple<Handle, Handle>(wrkpt.Handle, reg_pl.Handle));

                            wrkpt.UpgradeOpen();
                            wrkpt.Erase();
                            _featureline = reg_pl;
                            _vertices.Clear();

                            foreach (ObjectId vertId in _featureline)
                            {
                                PolylineVertex3d vert = (PolylineVertex3d)transOp.GetObject(vertId, OpenMode.ForRead);

                                if (vert.IsErased) { continue; }
                                _vertices.Add(vert.Position);
                            }
                            wrkpt = reg_pl;
                            transOp.Commit();
                        }
                    }
                    // Runs after the branch transaction has committed and receives the handle pair
                    // recorded inside it.
                    BellaVan.BellaVan.XDataHandlesSwitcher(xdatcorrelation);
                }
                else
                {
                    // Here the original's vertices are edited in place, with no replacement entity
                    // and no handle pairs. Current mode leaves the loop right after the first
                    // edited vertex.
                    if (adjModeBol == 0)
                    {
                        gradeV = newElev;
                        double rollingE = 0;
                        using (var transOp = doc.Database.TransactionManager.StartOpenCloseTransaction())
                        {
                            wrkpt = (Polyline3d)transOp.GetObject(firstVal, OpenMode.ForRead);
                            startingD = wrkpt.GetDistAtPoint(wrkpt.GetClosestPointTo(startPt, false));

                            int verIdx = 0;

                            Point3d prevPt = Point3d.Origin;
                            foreach (ObjectId vertId in wrkpt)
                            {
                                PolylineVertex3d vert = (PolylineVertex3d)transOp.GetObject(vertId, OpenMode.ForRead);

                                if (vert.IsErased) { continue; }
                                double vertD = wrkpt.GetDistAtPoint(wrkpt.GetClosestPointTo(vert.Position, false));
                                if (vertD > startingD)
                                {
                                    elevV = prevPt.Z + (((CsUtil.distance(vert.Position, prevPt, false) * gradeV) / 100));

                                    vert.UpgradeOpen();
                                    if (verIdx > 0 && groupChangeOption == "Adjust")
                                    {
                                        elevV = vert.Position.Z + rollingE;
                                    }
                                    else rollingE = elevV - vert.Position.Z;

                                    vert.Position = new Point3d(vert.Position.X, vert.Position.Y, elevV);
                                    if (groupChangeOption == "Current")
                                    {
                                        break;
                                    }
                                    verIdx++;
                                }
                                prevPt = vert.Position;
                                vert.Close();
                            }
                            // Marks the polyline's graphics as modified so the changed elevations
                            // are redrawn.
                            wrkpt.RecordGraphicsModified(true);
                            _featureline = wrkpt;
                            _vertices.Clear();

                            foreach (ObjectId vertId in _featureline)
                            {
                                PolylineVertex3d vert = (PolylineVertex3d)transOp.GetObject(vertId, OpenMode.ForRead);

                                if (vert.IsErased) { continue; }
                                _vertices.Add(vert.Position);
                            }
                            transOp.Commit();
                        }
                    }
                    else
                    {
                        // Elevation entry in place: the first edited vertex is set to the entered
                        // value. Later vertices then follow the same Adjust or "all" rules as in
                        // the rebuild path.
                        elevV = newElev;
                        double rollingE = 0;
                        using (var transOp = doc.Database.TransactionManager.StartOpenCloseTransaction())
                        {
                            wrkpt = (Polyline3d)transOp.GetObject(firstVal, OpenMode.ForRead);
                            startingD = wrkpt.GetDistAtPoint(wrkpt.GetClosestPointTo(startPt, false));

                            int verIdx = 0;

                            foreach (ObjectId vertId in wrkpt)
                            {
                                PolylineVertex3d vert = (PolylineVertex3d)transOp.GetObject(vertId, OpenMode.ForRead);

                                if (vert.IsErased) { continue; }
                                double vertD = wrkpt.GetDistAtPoint(wrkpt.GetClosestPointTo(vert.Position, false));
                                if (vertD > startingD)
                                {
                                    vert.UpgradeOpen();

                                    if (verIdx > 0 && groupChangeOption == "Adjust")
                                    {
                                        elevV = vert.Position.Z + rollingE;
                                    }
                                    else rollingE = elevV - vert.Position.Z;

                                    vert.Position = new Point3d(vert.Position.X, vert.Position.Y, elevV);
                                    vert.DowngradeOpen();

                                    if (groupChangeOption == "Current")
                                    {
                                        break;
                                    }
                                    verIdx++;
                                }
                                vert.Close();
                            }
                            wrkpt.RecordGraphicsModified(true);
                            _featureline = wrkpt;
                            _vertices.Clear();

                            foreach (ObjectId vertId in _featureline)
                            {
                                PolylineVertex3d vert = (PolylineVertex3d)transOp.GetObject(vertId, OpenMode.ForRead);

                                if (vert.IsErased) { continue; }
                                _vertices.Add(vert.Position);
                            }
                            transOp.Commit();
                        }
                    }
                }
                // Refreshes the display so the new elevations show before the command ends.
                doc.Editor.UpdateScreen();
                vertexInd++;
            }
            // The monitor is detached once more on the way out, after the point prompt has already
            // removed it.
            doc.Editor.PointMonitor -= Editor_PointMonitor;

            // Reset so that no reference to the edited polyline stays in the fields after the
            // command.
            _featureline = null;
            _vertices = new List<Point3d>();
            _start = null;

            // Releases the document lock and clears the transients, both without an argument and
            // with the chevron lines kept in tempEnts.
            docLock.Dispose();
            SurfaceCmd.ClearTransientGraphics();
            SurfaceCmd.ClearTransientGraphics(tempEnts);
        }
    }
}
