/*
 * Provides AutoCAD commands for triangulated surfaces built from 3DFACE entities. A selection of
 * faces is saved as vertex triples in a named XRecord and tagged with an XData-marked group. Faces
 * can be redrawn from that record, and picked points can be projected onto a stored or selected
 * surface, or onto one face's plane. A test command marks where a ray crosses a polyline with
 * transient circles held in a shared static collection, which ClearTransientGraphics erases and
 * disposes before the next set replaces it. Other commands list named-object dictionary entries,
 * open dialogs, and keep the modeless surface manager to a single instance through a static flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.GraphicsInterface;

using BellaVan;
using System.Windows.Forms;
using Autodesk.AutoCAD.Colors;

using Application = Autodesk.AutoCAD.ApplicationServices.Application;


namespace LorraLix
{
    public partial class SurfaceCmd
    {
        List<facecrlist> firstFaceList, secondFaceList;

        //===============================================================================
        //===============================================================================

        [CommandMethod("TestTG")]
        public void MarkRayPolylineCrossings()
        {
            // Asks for a polyline, an internal point and a direction angle, then casts a ray from
            // the point both ways and marks every crossing with a small green transient circle,
            // printing its coordinates.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // get curve

            PromptEntityOptions peo = new PromptEntityOptions("Select a polyline : ");
            peo.SetRejectMessage("Not a polyline");
            peo.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult per = ed.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;
            ObjectId polyId = per.ObjectId;

            // get first asix point

            PromptPointOptions ppo = new PromptPointOptions("Select an internal point : ");
            PromptPointResult ppr = ed.GetPoint(ppo);
            if (ppr.Status != PromptStatus.OK) return;
            Point3d pt = ppr.Value;

            // get direction point (axis start)

            PromptAngleOptions pao = new PromptAngleOptions("Specify ray direction");
            pao.BasePoint = pt;
            pao.UseBasePoint = true;
            PromptDoubleResult pdr = ed.GetAngle(pao);
            if (pdr.Status != PromptStatus.OK) return;
            // The direction is built by rotating a unit X offset about the picked point. For an
            // angle of π/2 and pt (10,5), pnt goes from (11,5) to (10,6), giving dir (0,1).
            Point3d pnt = pt.Add(Vector3d.XAxis);
            pnt = pnt.RotateBy(pdr.Value, Vector3d.ZAxis, pt);
            Vector3d dir = pnt - pt;

            // Markers from an earlier run are erased and disposed first; the collection is then
            // replaced by a new, empty one, so only this run's circles are kept.
            ClearTransientGraphics();

            _transientgraphics = new DBObjectCollection();

            using(Transaction tr = db.TransactionManager.StartTransaction())
            {
                Curve cr = tr.GetObject(polyId, OpenMode.ForRead) as Curve;

                // Two passes: the second negates the direction, so crossings on both sides of the
                // picked point are found with two rays rather than one line.
                for(int i = 0; i < 2; i++)
                {
                    if (i == 1) dir = dir.Negate();

                    using(Ray rr = new Ray())
                    {
                        rr.BasePoint = pt;
                        rr.UnitDir = dir;
                        Point3dCollection ptcol = new Point3dCollection();
                        // OnBothOperands keeps only points lying on both the polyline and the ray
                        // itself, with neither one extended.
                        cr.IntersectWith(rr, Intersect.OnBothOperands, ptcol, IntPtr.Zero, IntPtr.Zero);
                        foreach (Point3d pp in ptcol)
                        {
                            Circle cc = new Circle(pp, Vector3d.ZAxis, 0.2);
                            cc.Color = Color.FromRgb(0, 255, 0);
                            // Each circle is kept in the shared collection so
                            // ClearTransientGraphics can later erase it from the screen and
                            // dispose it; the circles are never added to the database.
                            _transientgraphics.Add(cc);

                            IntegerCollection ic = new IntegerCollection();
                            TransientManager tm = TransientManager.CurrentTransientManager;
                            tm.AddTransient(cc, TransientDrawingMode.Main, 128, ic);

                            ed.WriteMessage("\n" + pp.ToString());
                        }
                    }

                }

                // The transaction only reads the polyline, so committing it changes nothing in the
                // drawing.
                tr.Commit();
            }
        }

        //===============================================================================
        //===============================================================================

        public static void ClearTransientGraphics()
        {
            // Erases every transient in the shared static collection and disposes each object. The
            // collection itself is not emptied, so the caller replaces it afterwards, as
            // MarkRayPolylineCrossings does.
            TransientManager tsm = TransientManager.CurrentTransientManager;
            IntegerCollection ic = new IntegerCollection();

            if (_transientgraphics != null)
            {
                foreach(DBObject dbObj in _transientgraphics)
                {
                    tsm.EraseTransient(dbObj, ic);
                    dbObj.Dispose();
                }
            }
        }

        //===============================================================================
        //===============================================================================

        public static void ClearTransientGraphics(DBObjectCollection tg)
        {
            // Does the same erase-and-dispose work for a collection supplied by the caller; a null
            // collection does nothing.
            TransientManager tsm = TransientManager.CurrentTransientManager;
            IntegerCollection ic = new IntegerCollection();

            if (tg != null)
            {
                foreach(DBObject dbObj in tg)
                {
                    tsm.EraseTransient(dbObj, ic);
                    dbObj.Dispose();
                }
            }
        }

        //===============================================================================
        //===============================================================================

        [CommandMethod("OOO")]
        public static void SveISvasta()
        {
            // Walks the named objects dictionary and prints each key. For ASDK_DICT it prints only
            // the entry count; for VL-REACTORS it prints the count plus the name and runtime type
            // of each entry.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using(Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                Database db = HostApplicationServices.WorkingDatabase;
                DBDictionary namedObj = (DBDictionary) tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead);
                foreach(DBDictionaryEntry entry in namedObj)
                {
                    if (entry.Key.ToString() == "ASDK_DICT")
                    {
                        DBDictionary acDict = (DBDictionary) tr.GetObject(entry.Value, OpenMode.ForRead);
                        doc.Editor.WriteMessage("\nReaktori: {0}", acDict.Count);
                    }
                    else if (entry.Key.ToString() == "VL-REACTORS")
                    {
                        DBDictionary acDictTML = (DBDictionary) tr.GetObject(entry.Value, OpenMode.ForRead);
                        doc.Editor.WriteMessage("\nVL Reaktori: {0}", acDictTML.Count);

                        foreach(DBDictionaryEntry acDictEntry in acDictTML)
                        {
                            doc.Editor.WriteMessage("\n\tNAME: " + acDictEntry.Key);
                            DBObject obj = tr.GetObject(acDictEntry.Value, OpenMode.ForRead);
                            doc.Editor.WriteMessage("\t TIP: " + obj.GetType()?.ToString());
                        }
                    }
                    else
                        doc.Editor.WriteMessage("\n" + entry.Key);
                }
                tr.Commit();
            }
        }

        //===============================================================================
        //===============================================================================

        [CommandMethod("TESTCOMMAND", CommandFlags.Modal)]
        public void MyCommand()
        {
        }

        //===============================================================================
        //===============================================================================

        [CommandMethod("Grafika")]
        public void Grafika()
        {
            // The dialog is modal, so the command waits until it is closed.
            Grafika gr = new Grafika();
            gr.ShowDialog();
        }

        //===============================================================================
        //===============================================================================

        [CommandMethod("SURFMAN")]
        public static void SurfaceManager(string srfName = "")
        {
            // Nothing happens unless the license check passes. The static flag is set only after
            // the modeless dialog is shown, and while it remains true, further calls return
            // without opening a second manager.
            if (LicenseManager.Instance.TestValid())
            {
                if (_surfManagerDialogActive) return;

                SurfaceManager surfMan = new SurfaceManager(srfName);
                Application.ShowModelessDialog(null, surfMan, true);
                _surfManagerDialogActive = true;
            }
        }


        //===============================================================================
        //===============================================================================

        public static void SaveSurfaceToDictionary(SelectionSet ss, string srfName)
        {
            // Stores the 3DFACEs of a selection as a named surface. The vertex triples are written
            // to an XRecord under the surface name, and all selected objects are gathered into an
            // anonymous group whose XData carries that name.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            List<ObjectId> ssots = ss.GetObjectIds().ToList();

            // A plane with normal (0,0,1) and zero offset, the world XY plane, used to flatten the
            // bisector end points to 2D.
            Plane xy = new Plane(0.0, 0.0, 1.0, 0.0);

            List<facecrlist> tlist = new List<facecrlist>();
            using(Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach(ObjectId id in ssots)
                {
                    Entity en = (Entity) tr.GetObject(id, OpenMode.ForRead);
                    // The check is on the exact type, so only Face entities count. Other selected
                    // objects are skipped here but still go into the group below.
                    if (en.GetType() != typeof(Face)) continue;
                    Face fc = (Face) en;

                    facecrlist fcl = new facecrlist();

                    // Only the first three vertices are read, so a four-sided face is stored as
                    // the triangle of its first three corners.
                    fcl.Vertex1 = fc.GetVertexAt(0);
                    fcl.Vertex2 = fc.GetVertexAt(1);
                    fcl.Vertex3 = fc.GetVertexAt(2);
                    // Midpoints of edges V1V2 and V1V3 at Z=0. The perpendicular bisectors through
                    // them meet at the triangle's circumcentre in plan.
                    Point3d mid1 = new Point3d(0.5 * (fcl.Vertex1.X + fcl.Vertex2.X), 0.5 * (fcl.Vertex1.Y + fcl.Vertex2.Y), 0.0);
                    Point3d mid2 = new Point3d(0.5 * (fcl.Vertex1.X + fcl.Vertex3.X), 0.5 * (fcl.Vertex1.Y + fcl.Vertex3.Y), 0.0);

                    // Each bisector is represented by its midpoint and a point 100 units away at
                    // the edge angle plus 90°. For V1(0,0), V2(4,0), V3(0,4): mid1 (2,0) leads to
                    // pt1 (2,100), mid2 (0,2) leads to pt2 (-100,2), the crossing is (2,2), and
                    // the radius is about 2.83.
                    Point3d pt1 = new Point3d(xy, CsUtil.polar(mid1, (Math.PI/2 + CsUtil.angle(fcl.Vertex1, fcl.Vertex2)), 100));
                    Point3d pt2 = new Point3d(xy, CsUtil.polar(mid2, (Math.PI/2 + CsUtil.angle(fcl.Vertex1, fcl.Vertex3)), 100));
                    Point3d? pc = CsUtil.inters2d(mid1, pt1, mid2, pt2, false);
                    // When no intersection comes back, as with collinear vertices and parallel
                    // bisectors, the face is left out of the stored surface.
                    if (pc == null) continue;
                    fcl.Center = (Point3d) pc;
                    fcl.Radius = CsUtil.distance(fcl.Vertex1, fcl.Center, false);

                    tlist.Add(fcl);
                }
            }

            // Only the vertices are written, not the centre or radius. Codes XCoordinate, +1 and
            // +2 keep the three points of a face in order, and DrawSurfaceFromDictionary reads
            // them back purely by position in groups of three.
            List<TypedValue> tv = new List<TypedValue>();
            foreach(facecrlist fc in tlist)
            {
                tv.Add(new TypedValue((int) DxfCode.XCoordinate, fc.Vertex1));
                tv.Add(new TypedValue((int) DxfCode.XCoordinate + 1, fc.Vertex2));
                tv.Add(new TypedValue((int) DxfCode.XCoordinate + 2, fc.Vertex3));
            }
            ResultBuffer rb = new ResultBuffer(tv.ToArray());
            // The application dictionary is checked or created before the XRecord keyed by the
            // surface name is written into it.
            BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
            BellaVan.NOD.writeXRecord("ELRILOR_Surfaces", srfName, rb);
            rb.Dispose();

            // Create group object.
            DocumentLock d1 = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.LockDocument();
            ObjectIdCollection objids = new ObjectIdCollection(ss.GetObjectIds());
            // The group description joins a fixed tag with the surface name, so the group can be
            // identified by name as well as by its XData.
            string nmch = "CS__Surface" + ";Name=" + srfName;
            using(Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var grpDict = (DBDictionary) tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                // The group is put into the group dictionary under the key "*", which gives it an
                // anonymous name. This happens before entities are appended, so the group is
                // already in the database at that point.
                var grp = new Group(nmch, true);
                grpDict.SetAt("*", grp);

                grp.Append(objids);

                // Create our own XData.
                string app_name = "ELRILOR__Surface";
                // The application name must be registered in the RegApp table before XData that
                // references it is assigned.
                AddRegAppTableRecord(app_name);

                // The XData holds the application name followed by the surface name as an ASCII
                // string.
                ResultBuffer xdata = new ResultBuffer(new TypedValue((int) DxfCode.ExtendedDataRegAppName, app_name), new TypedValue((int) DxfCode.ExtendedDataAsciiString, srfName));

                grp.XData = xdata;

                tr.AddNewlyCreatedDBObject(grp, true);

                tr.Commit();
            }
            d1.Dispose();

        }

        //===============================================================================
        //===============================================================================

        public ObjectIdCollection DrawSurfaceFromDictionary(string srfName)
        {
            // Redraws a stored surface as new 3DFACEs in the current space and returns their ids.
            // On any error it prints a message and returns an empty collection.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            DocumentLock doclock = doc.LockDocument();
            ObjectIdCollection idSet = new ObjectIdCollection();
            try
            {
                ResultBuffer rbb = BellaVan.NOD.getXRecord("ELRILOR_Surfaces", srfName);
                // The record is expected to hold a flat run of points, three for each face, in the
                // order SaveSurfaceToDictionary wrote them.
                TypedValue[] tva = rbb.AsArray();

                using(ProgressMeter pm = new ProgressMeter())
                {
                    pm.Start("Adding 3DFACEs");
                    pm.SetLimit(tva.Length);

                    using(Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        BlockTableRecord btr = (BlockTableRecord) tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                        for(int i = 0; i < tva.Length; i++)
                        {
                            // Each surface is stored as three points per triangle (written with
                            // DxfCode.XCoordinate, +1, +2), so i advances twice inside the loop
                            // and once in the header, stepping three entries per face. A buffer
                            // whose length is not a multiple of three throws on the last partial
                            // triple, and the catch below reports the error after the
                            // transaction is abandoned.
                            Point3d p1 = (Point3d) tva[i].Value;
                            i++;
                            Point3d p2 = (Point3d) tva[i].Value;
                            i++;
                            Point3d p3 = (Point3d) tva[i].Value;

                            // The face is made from the three stored points with all four edges
                            // visible; the point-only stored data carries no edge-visibility
                            // settings.
                            Face aa = new Face(p1, p2, p3, true, true, true, true);

                            pm.MeterProgress();

                            idSet.Add(btr.AppendEntity(aa));
                            tr.AddNewlyCreatedDBObject(aa, true);
                        }
                        tr.Commit();
                    }
                    pm.Stop();
                }
                rbb.Dispose();
            }
            catch(System.Exception ex)
            {
                doc.Editor.WriteMessage("\nSurface " + srfName + " could not be drawn: " + ex.Message);
                // Ids gathered before the failure are dropped, so callers never receive a partial
                // set.
                idSet.Clear();
            }
            
            // The lock is released on both the normal path and the error path, since the catch
            // does not rethrow.
            doclock.Dispose();
            return idSet;
        }

        //===============================================================================
        //===============================================================================

        [CommandMethod("PTONSURFACE")]
        public static void PointOnSurface(string srfName = "")
        {
            // Projects picked points onto a surface and places a DBPoint at each projected
            // position. The surface comes from the named XRecord when a name is given, otherwise
            // from the selection dialog, or from 3DFACEs picked on screen if that dialog is
            // cancelled.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            List<facecrlist> fl = new List<facecrlist>();

            // A null name is treated like an empty one, so both lead to interactive selection.
            if (srfName == null) srfName = "";
            if (srfName == "")
            {
                // Select surface point from dictionary of drawing
                SelectDesignItem SD = new SelectDesignItem("ELRILOR_Surfaces", "Select surface:");
                DialogResult res = Application.ShowModalDialog(null, SD, true);
                if (res == DialogResult.OK)
                {
                    fl = GetSurfaceFromXRecord(SD.strResult);
                }
                else
                {
                    // Select faces in the drawing
                    doc.Editor.WriteMessage("\nSelect triangles on drawing...");
                    ResultBuffer rb1 = new ResultBuffer();
                    // DXF code 0 filters by entity type, so only 3DFACEs can be selected.
                    rb1.Add(new TypedValue(0, "3DFACE"));
                    SelectionFilter sf = new SelectionFilter(rb1.AsArray());
                    rb1.Dispose();
                    PromptSelectionResult prSelRes = ed.GetSelection(sf);
                    // A cancelled or empty selection leaves Value null, and the command ends
                    // without picking points.
                    if (prSelRes.Value == null) return;
                    SelectionSet selSet = prSelRes.Value;

                    fl = Facecrlists(doc, selSet, true);
                }
            }
            else
            {
                // Get surface from drawing database
                fl = GetSurfaceFromXRecord(srfName);
            }

            DocumentLock dlock = doc.LockDocument();

            PromptPointOptions ppo = new PromptPointOptions("\nPick point");
            // With AllowNone set, pressing Enter returns a non-OK status, which ends the picking
            // loop normally.
            ppo.AllowNone = true;
            PromptPointResult ppr = doc.Editor.GetPoint(ppo);
            while(ppr.Status == PromptStatus.OK)
            {
                Point3d pp = ppr.Value;

                // When the point falls outside every triangle, the loop ends and the document
                // lock is released below.
                Point3d? ps = ponsrf(pp, fl, true);
                if (ps != null)
                {
                    ed.WriteMessage("\nX:{0:F3}, Y:{1:F3}, Z:{2:F3}", ((Point3d) ps).X, ((Point3d) ps).Y, ((Point3d) ps).Z);
                }
                else
                {
                    ed.WriteMessage("\nNo projection!");
                    break;
                }
                // Each projected point is written in its own short transaction, so points placed
                // before the user stops remain in the drawing.
                using(Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord cs = (BlockTableRecord) tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    DBPoint ptw = new DBPoint((Point3d) ps);
                    cs.AppendEntity(ptw);
                    tr.AddNewlyCreatedDBObject(ptw, true);
                    tr.Commit();
                }
                ppr = doc.Editor.GetPoint(ppo);
            }
            dlock.Dispose();
        }

        //===============================================================================
        //===============================================================================

        [CommandMethod("PTONPLANE")]
        public void PointOnPlane()
        {
            // Projects picked points onto the plane of a single chosen 3DFACE and places a DBPoint
            // at each result.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptEntityOptions peo = new PromptEntityOptions("\nPick triangle for plane definition");
            peo.SetRejectMessage("\nSelected entity MUST be 3DFACE!\n");
            peo.AddAllowedClass(typeof(Face), true);
            PromptEntityResult per = doc.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;
            ObjectId entid = per.ObjectId;
            Face fc;
            using(Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // A copy of the face is kept, so it can be read after its transaction has ended.
                fc = (Face) ((Face) tr.GetObject(entid, OpenMode.ForRead)).Clone();
            }


            PromptPointOptions ppo = new PromptPointOptions("\nPick point");
            ppo.AllowNone = true;
            PromptPointResult ppr = doc.Editor.GetPoint(ppo);
            while(ppr.Status == PromptStatus.OK)
            {
                Point3d pp = ppr.Value;

                // The flag here is false, whereas PTONSURFACE passes true to its projection. A
                // point with no projection is reported, but picking goes on rather than ending the
                // loop.
                Point3d? pc = Pontri(pp, fc, false);
                if (pc != null)
                    ed.WriteMessage("\nPoint: {0}", pc.ToString());
                else
                    ed.WriteMessage("\nNo projection!");

                if (pc != null)
                {
                    using(Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        BlockTableRecord cs = (BlockTableRecord) tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        DBPoint ptw = new DBPoint((Point3d) pc);
                        cs.AppendEntity(ptw);
                        tr.AddNewlyCreatedDBObject(ptw, true);
                        tr.Commit();
                    }
                }
                ppr = doc.Editor.GetPoint(ppo);
            }
            // The copied face is not in the database, so it is disposed here once picking ends.
            fc.Dispose();
        }
    }
}
