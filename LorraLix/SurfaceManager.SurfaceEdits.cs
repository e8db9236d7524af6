/*
 * Menu handlers on the surface manager form that edit, measure and copy triangulated surfaces
 * stored as xrecords in the ELRILOR_Surfaces dictionary. A stored surface is a flat run of DXF
 * codes 10, 11 and 12, one point triple per triangle. The point and polyline commands load it into
 * a list of SurfaceCmd.facecrlist, split triangles in that list, and write the whole list back
 * under the same name. The volume command reads the raw triples, the offset command writes a
 * shifted copy under a new name, and the face command puts drawing entities into a new group.
 * Every click handler returns at once when listBox1 has no selection.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Dbg = Autodesk.AutoCAD.DatabaseServices.Group;

using trx = Autodesk.AutoCAD.Runtime.Exception;

using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Security.Policy;
using CsUtil = BellaVan.CsUtil;

namespace LorraLix
{
    public partial class SurfaceManager : Form
    {
        /// <summary>
        /// Inserts picked points into the selected stored surface as new vertices, then rewrites
        /// the surface's xrecord.
        /// </summary>
        private void AddPointsToSurfaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The lock is taken before the prompt and released on the cancel path and after the
            // xrecord write, so the dictionary write happens while it is held.
            DocumentLock loc = doc.LockDocument();
            string surfacename = listBox1.SelectedItem.ToString();
            // The stored triangles are edited in this list; nothing is saved until every point has
            // been processed.
            List<SurfaceCmd.facecrlist> surfacelist = SurfaceCmd.GetSurfaceFromXRecord(surfacename);
            doc.Editor.WriteMessage("\nSelected surface: " + surfacename + "\n");
            // DXF group code 0 filters by entity type, so only POINT entities can be picked.
            SelectionFilter filter = new SelectionFilter(new TypedValue[] { new TypedValue(0, "POINT") });
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "\nSelect points to add to surface";
            PromptSelectionResult selres = doc.Editor.GetSelection(pso, filter);
            if (selres.Status != PromptStatus.OK) { loc.Dispose(); return; }
            List<ObjectId> ptsobjids = selres.Value.GetObjectIds().ToList<ObjectId>();
            // The transaction only opens the picked points for reading; its commit changes
            // nothing, and the surface is saved outside it.
            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord ModelSpaceBTR = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                SurfaceCmd.facecrlist foundface = new SurfaceCmd.facecrlist();

                // Points are applied in selection order against the changing list, so a later
                // point is found among the triangles that earlier points produced.
                foreach (ObjectId ptobjid in ptsobjids)
                {
                    DBPoint pt = (DBPoint)tr.GetObject(ptobjid, OpenMode.ForRead);
                    Point3d ptpos = pt.Position;
                    // foundface only means something when ponsrf returns a value; a point off
                    // every triangle is skipped and the surface is left as is.
                    Point3d? nonnullablepoint = SurfaceCmd.ponsrf(ptpos, surfacelist, out foundface);
                    if (nonnullablepoint == null) continue;

                    // The new vertex is the picked position with the DBPoint's own Z; ponsrf only
                    // finds the triangle that holds it.
                    Face newfacelist1 = new Face(ptpos, foundface.Vertex1, foundface.Vertex2, true, true, true, true);
                    SurfaceCmd.facecrlist newf1 = new SurfaceCmd.facecrlist(newfacelist1);

                    Face newfacelist2 = new Face(ptpos, foundface.Vertex1, foundface.Vertex3, true, true, true, true);
                    SurfaceCmd.facecrlist newf2 = new SurfaceCmd.facecrlist(newfacelist2);

                    Face newfacelist3 = new Face(ptpos, foundface.Vertex3, foundface.Vertex2, true, true, true, true);
                    SurfaceCmd.facecrlist newf3 = new SurfaceCmd.facecrlist(newfacelist3);
                    // The found triangle is replaced by a fan of three around the point, one per
                    // edge. Example: A(0,0), B(4,0), C(0,4) with P(1,1) becomes P-A-B, P-A-C and
                    // P-C-B, so each inserted point adds two triangles to the count. Remove drops
                    // the first entry equal to foundface.
                    surfacelist.Remove(foundface);
                    surfacelist.Add(newf1); surfacelist.Add(newf2); surfacelist.Add(newf3);

                }
                tr.Commit();
            } // end of tr1
              //2.- Save to Xrecord

            List<TypedValue> vts = new List<TypedValue>();
            // Each triangle becomes three consecutive values with codes 10, 11 and 12, the layout
            // the volume command reads back in steps of three.
            foreach (SurfaceCmd.facecrlist fac in surfacelist)
            {
                vts.Add(new TypedValue(10, fac.Vertex1));
                vts.Add(new TypedValue(11, fac.Vertex2));
                vts.Add(new TypedValue(12, fac.Vertex3));
            }
            ResultBuffer res1 = new ResultBuffer(vts.ToArray());
            // The app dictionary is created if absent before the surface's xrecord is written
            // under its own name.
            BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
            BellaVan.NOD.writeXRecord("ELRILOR_Surfaces", surfacename, res1);
            res1.Dispose();

            loc.Dispose();
        }
        /// <summary>
        /// Rebuilds the stored surface under the selected name from the drawing group that holds a
        /// picked 3D face, passing every entity of that group to SaveSurfaceToDictionary.
        /// </summary>
        private void updateSurfaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //Update entity graphical rep of surface.
            if (listBox1.SelectedItem == null) return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            string surfacename = listBox1.SelectedItem.ToString();
            List<SurfaceCmd.facecrlist> surfacelist = SurfaceCmd.GetSurfaceFromXRecord(surfacename);
            PromptEntityOptions peo = new PromptEntityOptions("\nPick surface group triangle ");
            // With exact match set to true, only Face entities are accepted, not derived classes.
            peo.SetRejectMessage("\nPick surface 3dface!"); peo.AddAllowedClass(typeof(Face), true);
            PromptEntityResult per = doc.Editor.GetEntity(peo);
            if (per.Status != PromptStatus.OK) return;
            ObjectId objid = per.ObjectId;
            // The picked face only locates the group; the ids of all its entities are gathered
            // next.
            Dbg grp = RalveTro.PlanCommand.GetGroupForObjectId(objid);
            Entity[] ents = RalveTro.CSAlignment.GetGroupEntities(grp);
            List<ObjectId> objidlist = new List<ObjectId>();
            foreach (Entity ent in ents) { objidlist.Add(ent.ObjectId); }
            SurfaceCmd.SaveSurfaceToDictionary(SelectionSet.FromObjectIds(objidlist.ToArray()), surfacename);
        }
        /// <summary>
        /// Computes volumes between the stored surface and the plane Z=0, treating each triangle as
        /// a prism whose height is the mean Z of its three vertices.
        /// </summary>
        private void surfaceVolumeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;
            string surfacename = listBox1.SelectedItem.ToString();
            // Values are read as consecutive point triples; a count not divisible by three or a
            // non-point value makes the indexing or the cast throw.
            TypedValue[] surfacedata = BellaVan.NOD.getXRecord("ELRILOR_Surfaces", surfacename).AsArray();
            double sumavgv = 0;
            double posvol = 0;
            double negvol = 0;
            for (int i = 0; i < surfacedata.Length; i += 3)
            {
                Point3d t1 = (Point3d)surfacedata[i].Value;
                Point3d t2 = (Point3d)surfacedata[i + 1].Value;
                Point3d t3 = (Point3d)surfacedata[i + 2].Value;
                double ar = SurfaceCmd.TriArea(t1, t2, t3, true);
                // Example: area 2 with elevations 1, 2 and 3 gives mean 2 and adds 4 to fill and
                // net; elevations -1, -2 and -3 add -4 to cut and net.
                double avgv = (t1.Z + t2.Z + t3.Z) / 3;
                // A triangle whose area comes back NaN is left out of all three sums.
                if (double.IsNaN(ar)) continue;
                sumavgv += ar * avgv;
                // Fill or cut is decided by the mean elevation alone, so a triangle crossing Z=0
                // counts wholly on one side; a mean of exactly 0 goes to fill and adds nothing.
                if (avgv < 0)
                {
                    negvol += ar * avgv;
                }
                else
                {
                    posvol += ar * avgv;
                }
            }
            // Cut is negated so it shows as a positive amount while net keeps its sign; N3 prints
            // three decimals with group separators, and the same text goes to the command line.
            Application.ShowAlertDialog(string.Format("Fill volume (to Z=0 plane ) = {0:N3}\nCut volume (to Z=0 plane ) = {1:N3}\n\nNet volume (to Z=0 plane ) = {2:N3}",
                posvol, (-1 * negvol), sumavgv));
            Document doc = Application.DocumentManager.MdiActiveDocument;
            doc.Editor.WriteMessage(string.Format("Fill volume (to Z=0 plane ) = {0:N3}\nCut volume (to Z=0 plane ) = {1:N3}\n\nNet volume (to Z=0 plane ) = {2:N3}\n",
                posvol, (-1 * negvol), sumavgv));
        }

        /// <summary>
        /// Inserts polyline vertices into the selected stored surface, saves it, fits the surface
        /// to the polylines as break lines, saves again and redraws it.
        /// </summary>
        private void add3dPolylineToSurfaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            DocumentLock loc = doc.LockDocument();
            string surfacename = listBox1.SelectedItem.ToString();
            List<SurfaceCmd.facecrlist> surfacelist = SurfaceCmd.GetSurfaceFromXRecord(surfacename);
            doc.Editor.WriteMessage("\nSelected surface: " + surfacename + "\n");
            // DXF type POLYLINE also matches 2D heavy polylines. Their vertices are not added below;
            // they are only fitted as break lines.
            SelectionFilter filter = new SelectionFilter(new TypedValue[] { new TypedValue(0, "POLYLINE") });
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "\nSelect 3d polylines to add to surface";
            PromptSelectionResult selres = doc.Editor.GetSelection(pso, filter);
            if (selres.Status != PromptStatus.OK) { loc.Dispose(); return; }
            List<ObjectId> plinesobjids = selres.Value.GetObjectIds().ToList<ObjectId>();
            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord ModelSpaceBTR = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                SurfaceCmd.facecrlist foundface = new SurfaceCmd.facecrlist();

                foreach (ObjectId plineobjid in plinesobjids)
                {
                    // Selected POLYLINE entities that are not 3D polylines give null here and add
                    // no vertices.
                    Polyline3d pline = tr.GetObject(plineobjid, OpenMode.ForRead) as Polyline3d;
                    if (pline == null) continue;
                    List<Point3d> plinepts = new List<Point3d>();
                    foreach (ObjectId vtxid in pline)
                    {
                        PolylineVertex3d vtx = (PolylineVertex3d)tr.GetObject(vtxid, OpenMode.ForRead);
                        //check dups
                        if (plinepts.Count > 0)
                            if (vtx.Position.DistanceTo(plinepts.Last()) < 0.0001) continue;
                        plinepts.Add(vtx.Position);
                        vtx.Close();
                    }
                    // Distinct removes any repeat still left by Point3d equality, such as a
                    // closing vertex equal to the first.
                    plinepts = plinepts.Distinct().ToList();
                    foreach (Point3d ptpos in plinepts)
                    {
                        // Like the points command, each vertex is found in the list as already
                        // changed by earlier vertices.
                        Point3d? nonnullablepoint = SurfaceCmd.ponsrf(ptpos, surfacelist, out foundface);
                        if (nonnullablepoint == null) continue;
                        // A vertex within 0.0001 in plan of a corner of its triangle is already in
                        // the surface and is skipped, so no flat triangles are built around it.
                        if (BellaVan.CsUtil.Distance2d(ptpos, foundface.Vertex1) < 0.0001 || BellaVan.CsUtil.Distance2d(ptpos, foundface.Vertex2) < 0.0001 || BellaVan.CsUtil.Distance2d(ptpos, foundface.Vertex3) < 0.0001)
                        { continue; }

                        // A flag turns false when the vertex lies within 0.000001 in plan of the
                        // point CsUtil.ClosestPoint gives for that edge, so the fan triangle on
                        // that edge would be flat.
                        bool r12 = true; bool r23 = true; bool r31 = true;
                        if (BellaVan.CsUtil.Distance2d(ptpos, CsUtil.ClosestPoint(ptpos, foundface.Vertex1, foundface.Vertex2)) < 0.000001) r12 = false;
                        if (BellaVan.CsUtil.Distance2d(ptpos, CsUtil.ClosestPoint(ptpos, foundface.Vertex2, foundface.Vertex3)) < 0.000001) r23 = false;
                        if (BellaVan.CsUtil.Distance2d(ptpos, CsUtil.ClosestPoint(ptpos, foundface.Vertex3, foundface.Vertex1)) < 0.000001) r31 = false;

                        // As in the point command, the polyline vertex keeps its own elevation
                        // here. The ponsrf result only decides whether the vertex lies on the
                        // surface.
                        Face newfacelist1 = new Face(ptpos, foundface.Vertex1, foundface.Vertex2, true, true, true, true);
                        SurfaceCmd.facecrlist newf1 = new SurfaceCmd.facecrlist(newfacelist1);

                        Face newfacelist2 = new Face(ptpos, foundface.Vertex1, foundface.Vertex3, true, true, true, true);
                        SurfaceCmd.facecrlist newf2 = new SurfaceCmd.facecrlist(newfacelist2);

                        Face newfacelist3 = new Face(ptpos, foundface.Vertex3, foundface.Vertex2, true, true, true, true);
                        SurfaceCmd.facecrlist newf3 = new SurfaceCmd.facecrlist(newfacelist3);
                        // Flags gate the fan triangles: r12 gates newf1 on V1-V2, r31 gates newf2
                        // on V1-V3, r23 gates newf3 on V3-V2. A vertex inside the triangle keeps
                        // all three; one on an edge gives two.
                        surfacelist.Remove(foundface);
                        if (r12) surfacelist.Add(newf1);
                        if (r31) surfacelist.Add(newf2);
                        if (r23) surfacelist.Add(newf3);
                        //A point on an edge of an acute triangle gives a degenerate patch (line): split the neighbouring face too
                        if (!(r12 && r23 && r31))
                        {
                            // A face sharing an edge has an edge midpoint at the same position as
                            // these, giving distance 0 in the lookup.
                            Point3d pm12 = CsUtil.mid(foundface.Vertex1, foundface.Vertex2);
                            Point3d pm23 = CsUtil.mid(foundface.Vertex3, foundface.Vertex2);
                            Point3d pm31 = CsUtil.mid(foundface.Vertex3, foundface.Vertex1);
                            if (!r12)
                            {
                                // OrderBy is stable, so among faces tied at the smallest distance
                                // the earliest in the list wins; the search includes the fan
                                // triangles just added. Example: found face (0,0),(4,0),(0,4),
                                // vertex (2,0); pm12 is (2,0), and neighbour (0,0),(4,0),(2,-3)
                                // has a midpoint at (2,0), so it is chosen and split into two.
                                SurfaceCmd.facecrlist closestf = surfacelist.OrderBy(x => new[] { pm12.DistanceTo(CsUtil.mid(x.Vertex1, x.Vertex2)), pm12.DistanceTo(CsUtil.mid(x.Vertex3, x.Vertex2)), pm12.DistanceTo(CsUtil.mid(x.Vertex1, x.Vertex3)) }.Min()).First<SurfaceCmd.facecrlist>();
                                // Flags are recomputed against the chosen face so its own flat fan
                                // triangle is left out.
                                r12 = true; r23 = true; r31 = true;
                                if (BellaVan.CsUtil.Distance2d(ptpos, CsUtil.ClosestPoint(ptpos, closestf.Vertex1, closestf.Vertex2)) < 0.000001) r12 = false;
                                if (BellaVan.CsUtil.Distance2d(ptpos, CsUtil.ClosestPoint(ptpos, closestf.Vertex2, closestf.Vertex3)) < 0.000001) r23 = false;
                                if (BellaVan.CsUtil.Distance2d(ptpos, CsUtil.ClosestPoint(ptpos, closestf.Vertex3, closestf.Vertex1)) < 0.000001) r31 = false;

                                newfacelist1 = new Face(ptpos, closestf.Vertex1, closestf.Vertex2, true, true, true, true);
                                newf1 = new SurfaceCmd.facecrlist(newfacelist1);

                                newfacelist2 = new Face(ptpos, closestf.Vertex1, closestf.Vertex3, true, true, true, true);
                                newf2 = new SurfaceCmd.facecrlist(newfacelist2);

                                newfacelist3 = new Face(ptpos, closestf.Vertex3, closestf.Vertex2, true, true, true, true);
                                newf3 = new SurfaceCmd.facecrlist(newfacelist3);
                                surfacelist.Remove(closestf);
                                if (r12) surfacelist.Add(newf1);
                                if (r31) surfacelist.Add(newf2);
                                if (r23) surfacelist.Add(newf3);
                                // This second Remove only changes the list if another entry equal
                                // to closestf is still present.
                                surfacelist.Remove(closestf);
                            }
                            else if (!r23)
                            {
                                // Same neighbour split as above, keyed on the midpoint of edge
                                // V2-V3.
                                SurfaceCmd.facecrlist closestf = surfacelist.OrderBy(x => new[] { pm23.DistanceTo(CsUtil.mid(x.Vertex1, x.Vertex2)), pm23.DistanceTo(CsUtil.mid(x.Vertex3, x.Vertex2)), pm23.DistanceTo(CsUtil.mid(x.Vertex1, x.Vertex3)) }.Min()).First<SurfaceCmd.facecrlist>();
                                r12 = true; r23 = true; r31 = true;
                                if (BellaVan.CsUtil.Distance2d(ptpos, CsUtil.ClosestPoint(ptpos, closestf.Vertex1, closestf.Vertex2)) < 0.000001) r12 = false;
                                if (BellaVan.CsUtil.Distance2d(ptpos, CsUtil.ClosestPoint(ptpos, closestf.Vertex2, closestf.Vertex3)) < 0.000001) r23 = false;
                                if (BellaVan.CsUtil.Distance2d(ptpos, CsUtil.ClosestPoint(ptpos, closestf.Vertex3, closestf.Vertex1)) < 0.000001) r31 = false;

                                newfacelist1 = new Face(ptpos, closestf.Vertex1, closestf.Vertex2, true, true, true, true);
                                newf1 = new SurfaceCmd.facecrlist(newfacelist1);

                                newfacelist2 = new Face(ptpos, closestf.Vertex1, closestf.Vertex3, true, true, true, true);
                                newf2 = new SurfaceCmd.facecrlist(newfacelist2);

                                newfacelist3 = new Face(ptpos, closestf.Vertex3, closestf.Vertex2, true, true, true, true);
                                newf3 = new SurfaceCmd.facecrlist(newfacelist3);
                                surfacelist.Remove(closestf);
                                if (r12) surfacelist.Add(newf1);
                                if (r31) surfacelist.Add(newf2);
                                if (r23) surfacelist.Add(newf3);
                                surfacelist.Remove(closestf);
                            }
                            else
                            {
                                // Reached with r12 and r23 both true, so the flat edge is V3-V1
                                // and the lookup uses its midpoint.
                                SurfaceCmd.facecrlist closestf = surfacelist.OrderBy(x => new[] { pm31.DistanceTo(CsUtil.mid(x.Vertex1, x.Vertex2)), pm31.DistanceTo(CsUtil.mid(x.Vertex3, x.Vertex2)), pm31.DistanceTo(CsUtil.mid(x.Vertex1, x.Vertex3)) }.Min()).First<SurfaceCmd.facecrlist>();
                                r12 = true; r23 = true; r31 = true;
                                if (BellaVan.CsUtil.Distance2d(ptpos, CsUtil.ClosestPoint(ptpos, closestf.Vertex1, closestf.Vertex2)) < 0.000001) r12 = false;
                                if (BellaVan.CsUtil.Distance2d(ptpos, CsUtil.ClosestPoint(ptpos, closestf.Vertex2, closestf.Vertex3)) < 0.000001) r23 = false;
                                if (BellaVan.CsUtil.Distance2d(ptpos, CsUtil.ClosestPoint(ptpos, closestf.Vertex3, closestf.Vertex1)) < 0.000001) r31 = false;

                                newfacelist1 = new Face(ptpos, closestf.Vertex1, closestf.Vertex2, true, true, true, true);
                                newf1 = new SurfaceCmd.facecrlist(newfacelist1);

                                newfacelist2 = new Face(ptpos, closestf.Vertex1, closestf.Vertex3, true, true, true, true);
                                newf2 = new SurfaceCmd.facecrlist(newfacelist2);

                                newfacelist3 = new Face(ptpos, closestf.Vertex3, closestf.Vertex2, true, true, true, true);
                                newf3 = new SurfaceCmd.facecrlist(newfacelist3);
                                surfacelist.Remove(closestf);
                                if (r12) surfacelist.Add(newf1);
                                if (r31) surfacelist.Add(newf2);
                                if (r23) surfacelist.Add(newf3);
                                surfacelist.Remove(closestf);
                            }


                        }

                    }
                }
                // Committing only ends the read-only transaction; the surface changes live in
                // surfacelist.
                tr.Commit();
            } // end of tr1
              //2.- Save to Xrecord

            List<TypedValue> vts = new List<TypedValue>();
            foreach (SurfaceCmd.facecrlist fac in surfacelist)
            {
                vts.Add(new TypedValue(10, fac.Vertex1));
                vts.Add(new TypedValue(11, fac.Vertex2));
                vts.Add(new TypedValue(12, fac.Vertex3));
            }
            // This first write stores the surface with the inserted vertices before break-line
            // fitting, so that version stays stored if the fitting step throws.
            ResultBuffer res1 = new ResultBuffer(vts.ToArray());
            BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
            BellaVan.NOD.writeXRecord("ELRILOR_Surfaces", surfacename, res1);
            res1.Dispose();

            // Every selected polyline id is passed with tolerance 0.001; through ref, the fitting
            // can change or replace the list, and what it leaves is written next.
            FitSurfaceToBreaklines(ref surfacelist, plinesobjids.ToArray(), 0.001);
            vts = new List<TypedValue>();
            foreach (SurfaceCmd.facecrlist fac in surfacelist)
            {
                vts.Add(new TypedValue(10, fac.Vertex1));
                vts.Add(new TypedValue(11, fac.Vertex2));
                vts.Add(new TypedValue(12, fac.Vertex3));
            }
            res1 = new ResultBuffer(vts.ToArray());
            BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
            // updateXRecord targets the record written just above, and UpdateSurfaceInDrawing then
            // redraws the surface from the fitted list.
            BellaVan.NOD.updateXRecord("ELRILOR_Surfaces", surfacename, res1);
            res1.Dispose();
            UpdateSurfaceInDrawing(surfacename, surfacelist);

            loc.Dispose();
        }

        /// <summary>
        /// Detaching the handler stops the document manager from calling into the closed form or
        /// holding it through the event; the static flag on SurfaceCmd then no longer marks the
        /// dialog as active.
        /// </summary>
        private void SurfaceManager_FormClosed(object sender, FormClosedEventArgs e)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated -= DocumentManager_DocumentActivated;
            SurfaceCmd._surfManagerDialogActive = false;
        }

        /// <summary>
        /// Stores a copy of the selected surface with every vertex shifted by the entered value,
        /// leaving the original record unchanged.
        /// </summary>
        private void createOffsetedSurfaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;
            string surfacename = listBox1.SelectedItem.ToString();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            DocumentLock loc = doc.LockDocument();
            PromptDoubleOptions pdo = new PromptDoubleOptions("\nEnter offset value");
            PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK) { loc.Dispose(); return; }
            double offs = pdr.Value;
            // The offset is purely vertical; a negative value lowers the copy.
            Vector3d offsv = new Vector3d(0, 0, offs);
            List<SurfaceCmd.facecrlist> surfacelist = SurfaceCmd.GetSurfaceFromXRecord(surfacename);
            List<TypedValue> vts = new List<TypedValue>();
            foreach (SurfaceCmd.facecrlist fac in surfacelist)
            {
                vts.Add(new TypedValue(10, fac.Vertex1.Add(offsv)));
                vts.Add(new TypedValue(11, fac.Vertex2.Add(offsv)));
                vts.Add(new TypedValue(12, fac.Vertex3.Add(offsv)));
            }
            ResultBuffer res1 = new ResultBuffer(vts.ToArray());
            BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
            // The name embeds the offset with two decimals in the current culture, e.g. surface EG
            // and offset -1.5 give Offset[EG_by_-1.50]; offsets rounding to the same two decimals
            // map to the same record name.
            BellaVan.NOD.writeXRecord("ELRILOR_Surfaces", "Offset[" + surfacename + "_by_" + string.Format("{0:F2}", offs) + "]", res1);
            res1.Dispose();
            loc.Dispose();
            // Called after the copy is written and the lock released, so any listing it builds can
            // include the new record.
            PopulateList("");
        }

        /// <summary>
        /// Creates 3D faces for the selected surface through CreateSurface3dFaces with the entered
        /// elevation bounds, and puts them into a new anonymous group tagged with the surface name.
        /// </summary>
        private void createFilteredTriangleFacesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;
            string surfacename = listBox1.SelectedItem.ToString();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The maximum is asked first, then the minimum; cancelling either returns before the
            // document is locked.
            PromptDoubleOptions pdo = new PromptDoubleOptions("\nMax vertex elevation included");
            PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK) return;
            double maxz = pdr.Value;
            pdo = new PromptDoubleOptions("\nMin vertex elevation included");
            pdr = doc.Editor.GetDouble(pdo);
            if (pdr.Status != PromptStatus.OK) return;
            double minz = pdr.Value;

            DocumentLock loc = doc.LockDocument();
            ObjectIdCollection oids = SurfaceCmd.CreateSurface3dFaces(surfacename, maxz, minz);
            string groupname = "CS__Surface;Name=" + surfacename;
            using (Transaction tr1 = doc.Database.TransactionManager.StartTransaction())
            {
                DBDictionary gd = (DBDictionary)tr1.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                // The Group constructor's first argument is the description, so the name string
                // becomes the group description; SetAt with key * has AutoCAD give the group an
                // anonymous name.
                Dbg newgrp = new Dbg(groupname, true);
                gd.SetAt("*", newgrp);
                newgrp.Append(oids);
                string appname = "ELRILOR__Surface";
                // The application name must be in the RegApp table before xdata naming it is set,
                // or AutoCAD rejects the xdata.
                SurfaceCmd.AddRegAppTableRecord(appname);
                // Code 1001 names the application and code 1000 carries the surface name, so the
                // group can be matched to its surface by xdata.
                ResultBuffer grpxd = new ResultBuffer(new TypedValue(1001, appname), new TypedValue(1000, surfacename));
                newgrp.XData = grpxd;
                // Registering the new group with the transaction lets the commit keep it together
                // with its entities and xdata.
                tr1.AddNewlyCreatedDBObject(newgrp, true);
                tr1.Commit();
            }
            loc.Dispose();
        }
    }
}
