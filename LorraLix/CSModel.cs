/*
 * Provides AutoCAD commands that work on 3DFACE triangles in the current space: removing duplicate
 * faces, stacking copies at Z offsets, tracing a 3D polyline along the open edges of a
 * triangulation, and drawing boundary polylines around a set of faces. Each command uses the
 * pickset if one exists. Otherwise it prompts for 3DFACEs or, in Quick3DPoly, collects them all,
 * and it then does its drawing work in one transaction committed at the end. Quick3DPoly fills the
 * static vertex list and feature polyline before trimming at a picked point, so those statics keep
 * the values of the last run. CanvasOverSurfaces reads two surfaces, each either from a stored
 * record chosen in a dialog or from faces picked on screen.
 */
namespace LorraLix {
  using System;
  using System.Collections.Generic;
  using System.Windows.Forms;
  using System.Linq;
  using Autodesk.AutoCAD.ApplicationServices;
  using Autodesk.AutoCAD.DatabaseServices;
  using Autodesk.AutoCAD.EditorInput;
  using Autodesk.AutoCAD.Geometry;
  using Autodesk.AutoCAD.Runtime;
  using BellaVan;

  public partial class CSModel
	{
    #region QuickPoly 
    /// <summary>
    /// Static, so one value is shared by every instance and survives between command runs.
    /// </summary>
    public static Point3d? _start;
    public static Face _baseFace;

    /// <summary>
    /// Erases 3DFACEs whose first three vertices coincide, within 0.0001 and in any order, with
    /// those of a face already kept earlier in the selection; the first face met is the one kept.
    /// </summary>
    [CommandMethod("TRIOVERKILL", CommandFlags.UsePickSet)]
    public void TrianglesOverkill()
    {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

      SelectionSet ss;
      // A pickset present at launch (allowed by UsePickSet) is used as is, without the 3DFACE
      // filter; only without one is the user prompted, and a cancelled prompt ends the command.
      if (doc.Editor.SelectImplied().Value != null)
      {
        ss = doc.Editor.SelectImplied().Value;
      }
      else
      {
        PromptSelectionResult res =
         doc.Editor.GetSelection(new PromptSelectionOptions(),
          new SelectionFilter(
            new TypedValue[] { new TypedValue((int)DxfCode.Start, "3DFACE") }));
        if (res.Status != PromptStatus.OK)
          return;

        ss = res.Value;
      }

      List<ObjectId> _selObj = ss.GetObjectIds().ToList();

      if (ss.Count == 0) return;
      List<Point3d[]> vertices = new List<Point3d[]>();
      List<ObjectId> erasedObj = new List<ObjectId>();

      using (Transaction Tx = doc.Database.TransactionManager.StartTransaction())
      {
        BlockTableRecord btr =
          (BlockTableRecord)Tx.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
        foreach (ObjectId id in _selObj)
        {
          Entity ent = (Entity)Tx.GetObject(id, OpenMode.ForWrite);
          // Exact type test, needed because an unfiltered pickset may hold other entities;
          // anything that is not a Face is skipped and left untouched.
          if (ent.GetType() != typeof(Face)) continue;
          Face face = ent as Face;

          //vertex 1
          Point3d pt1 = face.GetVertexAt(0);
          //vertex 2
          Point3d pt2 = face.GetVertexAt(1);
          //vertex 3
          Point3d pt3 = face.GetVertexAt(2);

          if (vertices.Count == 0)
          {
            vertices.Add(new Point3d[] { pt1, pt2, pt3 });
          }
          else
          {
            // Sorting puts kept triangles nearest to pt1 first so a match tends to come early; the
            // loop below still scans every entry until one matches.
            List<Point3d[]> orderedByDistance = vertices
              .OrderBy(x => Math.Min(
                Math.Min(pt1.DistanceTo(x[0]), pt1.DistanceTo(x[1])),
                pt1.DistanceTo(x[2])))
              .ToList();
            bool skip = false;
            for (int i = 0; i < orderedByDistance.Count; i++)
            {

              Point3d[] coll = orderedByDistance[i];

              // A match needs each of the three vertices to lie within 0.0001 of some vertex of
              // the kept triangle, regardless of order: kept (0,0,0),(1,0,0),(0,1,0) matches
              // (1,0,0),(0,1,0),(0,0,0). The fourth vertex is never compared.
              if ((pt1.DistanceTo(coll[0]) < 0.0001 ||
                pt1.DistanceTo(coll[1]) < 0.0001 ||
                pt1.DistanceTo(coll[2]) < 0.0001) &&
                (pt2.DistanceTo(coll[0]) < 0.0001 ||
                pt2.DistanceTo(coll[1]) < 0.0001 ||
                pt2.DistanceTo(coll[2]) < 0.0001) &&
                (pt3.DistanceTo(coll[0]) < 0.0001 ||
                pt3.DistanceTo(coll[1]) < 0.0001 ||
                pt3.DistanceTo(coll[2]) < 0.0001))
              {
                skip = true;
                break;
              }
            }

            if (skip)
            {
              erasedObj.Add(ent.ObjectId);
              // Erased faces are not added to vertices, so later faces are compared only against
              // kept ones.
              ent.Erase(true);
            }
            else
            {
              vertices.Add(new Point3d[] { pt1, pt2, pt3 });
            }
          }
        }

        Tx.Commit();
      }
      doc.Editor.WriteMessage("\n{0} faces erased!", erasedObj.Count);
    }

    /// <summary>
    /// Copies each selected 3DFACE upward by cumulative Z offsets entered by the user, making one
    /// new face per offset with colour indices 1, 2, 3 and so on, while the source faces stay
    /// unchanged.
    /// </summary>
    [CommandMethod("TRIOFFSET", CommandFlags.UsePickSet)]
    public static void TrianglesOffset()
    {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

      SelectionSet ss;
      if (doc.Editor.SelectImplied().Value != null)
      {
        ss = doc.Editor.SelectImplied().Value;
      }
      else
      {
        PromptSelectionResult res =
         doc.Editor.GetSelection(new PromptSelectionOptions(),
          new SelectionFilter(
            new TypedValue[] { new TypedValue((int)DxfCode.Start, "3DFACE") }));
        if (res.Status != PromptStatus.OK)
          return;

        ss = res.Value;
      }

      List<ObjectId> _selObj = ss.GetObjectIds().ToList();

      if (ss.Count == 0) return;

      List<double> zOffsets= new List<double>();

      //Process offsets
      PromptDoubleOptions pdo = new PromptDoubleOptions("\nZ-axis offset");
      PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);
      // The first offset is required; cancelling or pressing Enter here creates nothing.
      if (pdr.Status != PromptStatus.OK) return;
      double zOffset = pdr.Value;
      zOffsets.Add(zOffset);

      // Further offsets are optional: with AllowNone, Enter returns a non-OK status that ends the
      // loop, and faces are then created with the offsets gathered so far.
      pdo.AllowNone = true;
      pdo.Message = "Offset (ENTER to finish)";

      pdr = doc.Editor.GetDouble(pdo);
      while (pdr.Status == PromptStatus.OK)
      {
        zOffset = pdr.Value;
        zOffsets.Add(zOffset);
        pdr = doc.Editor.GetDouble(pdo);
      }


      using (Transaction Tx = doc.Database.TransactionManager.StartTransaction())
      {
        BlockTableRecord btr =
          (BlockTableRecord)Tx.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
        
        string appName = "CECS_LayerWorks";
        RalveTro.PlanCommand.AddRegAppTableRecord(appName);

        foreach (ObjectId id in _selObj)
        {
          Entity ent = (Entity)Tx.GetObject(id, OpenMode.ForWrite);
          if (ent.GetType() != typeof(Face)) continue;
        
          // tmpZ and the colour index restart for each source face, so every face gets the same
          // stack.
          double tmpZ = 0.0;
          Face baseFace = ent as Face;
          int faceColorIndex = 1;
          foreach (double zOff in zOffsets)
          {
            // Offsets accumulate: with inputs 1 and 2 the copies sit at +1 and +3 from the source
            // face, not at +1 and +2.
            tmpZ += zOff;
            Face newFace = new Face();
            // All four vertices are copied, so a face whose fourth vertex repeats the third stays
            // a triangle.
            newFace.SetVertexAt(0, baseFace.GetVertexAt(0));
            newFace.SetVertexAt(1, baseFace.GetVertexAt(1));
            newFace.SetVertexAt(2, baseFace.GetVertexAt(2));
            newFace.SetVertexAt(3, baseFace.GetVertexAt(3));
            newFace.TransformBy(Matrix3d.Displacement(new Vector3d(0.0, 0.0, tmpZ)));
            newFace.ColorIndex = faceColorIndex;

            ObjectId faceId = btr.AppendEntity(newFace);
            Tx.AddNewlyCreatedDBObject(newFace, true);

            faceColorIndex++;

          }
      
        }

        Tx.Commit();
      }
    }

    /// <summary>
    /// Gathers two triangle surfaces, a base and an embedding one, each from a stored entry under
    /// ELRILOR_Surfaces chosen in a dialog or, if the dialog is not confirmed, from 3DFACEs picked
    /// in the drawing.
    /// </summary>
    public void CanvasOverSurfaces()
    {
      Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
      
      List<SurfaceCmd.facecrlist> baseFace_adjaccency = new List<SurfaceCmd.facecrlist>();
      List<SurfaceCmd.facecrlist> embeddingSurface_adjaccency = new List<SurfaceCmd.facecrlist>();

      List<string> xrecordsHandleList = NOD.ListaOsovina("ELRILOR_Surfaces");

      // Without any stored surfaces the method returns before asking for anything.
      if (xrecordsHandleList.Count == 0) return;

      SelectDesignItem frm = new SelectDesignItem("ELRILOR_Surfaces", false);
      frm.Text = "Select base surface";
      DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(frm);
      // OK loads the surface stored under the chosen entry; closing the dialog any other way falls
      // back to picking 3DFACEs on screen.
      if (dr == DialogResult.OK)
      {
        baseFace_adjaccency = SurfaceCmd.GetSurfaceFromXRecord(frm.strResult);
      }
      else
      {
        acDoc.Editor.WriteMessage("\nSelect triangles on drawing...");
        var tv =
        new ResultBuffer(
          new TypedValue((int)DxfCode.Start, "3DFACE")
        );
        // The buffer is needed only to build the filter, so it is disposed right after.
        SelectionFilter f = new SelectionFilter(tv.AsArray());
        tv.Dispose();
        PromptSelectionResult psr =
            acDoc.Editor.GetSelection(f);
        SelectionSet acSelSet = psr.Value;
        baseFace_adjaccency = SurfaceCmd.Facecrlists(acDoc, acSelSet, true);
      }


      frm = new SelectDesignItem("ELRILOR_Surfaces", false);
      frm.Text = "Select embedding surface";
      dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(frm);
      if (dr == DialogResult.OK)
      {
        embeddingSurface_adjaccency = SurfaceCmd.GetSurfaceFromXRecord(frm.strResult);
      }
      else
      {
        acDoc.Editor.WriteMessage("\nSelect triangles on drawing...");
        var tv =
        new ResultBuffer(
          new TypedValue((int)DxfCode.Start, "3DFACE")
        );
        SelectionFilter f = new SelectionFilter(tv.AsArray());
        tv.Dispose();
        PromptSelectionResult psr =
            acDoc.Editor.GetSelection(f);
        SelectionSet acSelSet = psr.Value;
        embeddingSurface_adjaccency = SurfaceCmd.Facecrlists(acDoc, acSelSet, true);
      }

    }

    /// <summary>
    /// Collects winding line from start-point 
    /// </summary>
    [CommandMethod("Q3DPOLY", CommandFlags.UsePickSet)]
    public static void Quick3DPoly()
    {
      //Create start point
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

      // The two picked points set the start and the first direction of the walk and become its
      // first two vertices.
      PromptPointOptions ppo = new PromptPointOptions("\nPick point");
      PromptPointResult ppr = doc.Editor.GetPoint(ppo);
      if (ppr.Status != PromptStatus.OK) return;
      Point3d first = ppr.Value;

      ppo = new PromptPointOptions("\nPick second point");
      ppr = doc.Editor.GetPoint(ppo);
      if (ppr.Status != PromptStatus.OK) return;
      Point3d nextPt = ppr.Value;

      _vertices.Clear();
      _vertices.Add(first); _vertices.Add(nextPt);

      SelectionSet ss;
      if (doc.Editor.SelectImplied().Value != null)
      {
        ss = doc.Editor.SelectImplied().Value;
      }
      else
      {
        // Without a pickset every 3DFACE in the drawing is taken, with no prompt.
        ss = doc.Editor
             .SelectAll(
                new SelectionFilter(
                    new TypedValue[] { new TypedValue((int)DxfCode.Start, "3DFACE") })).Value;
      }



      if (ss == null || ss.Count == 0) return;


      List<SurfaceCmd.facecrlist> s = SurfaceCmd.Facecrlists(doc, ss, false);

      List<SurfaceCmd.facecrlist> fs;
      // Walks from vertex to vertex across the triangulation, comparing points in plan (2D) with a
      // 0.0001 tolerance, until no way on is found, the walk closes on its start, or 250 vertices
      // are reached.
      do
      {
        // Faces touching the current point in plan; none means the walk has left the faces and
        // stops.
        fs = s.Where(x => CsUtil.Distance2d(nextPt, x.t1) < 0.0001 ||
          CsUtil.Distance2d(nextPt, x.t2) < 0.0001 ||
          CsUtil.Distance2d(nextPt, x.t3) < 0.0001).ToList();

        if (fs.Count == 0)
        {
          break;
        }

        List<Vector3d> vecs = new List<Vector3d>();

        int index = 0;
        // For each touching face the two edges leaving nextPt are toggled in vecs: a direction
        // seen once is added, seen again is removed. Edges shared by two neighbouring faces cancel
        // and only single-face edges, the open border, remain. Example: faces (P,Q,R) and (P,R,S)
        // around P leave P->Q and P->S, while P->R cancels.
        foreach (SurfaceCmd.facecrlist fcr in fs)
        {
          if (CsUtil.Distance2d(fcr.t1, nextPt) < 0.0001)
          {
            index = vecs.FindIndex(x => x == nextPt.GetVectorTo(fcr.t2));
            if (index == -1)
            {
              vecs.Add(nextPt.GetVectorTo(fcr.t2));
            }
            else
            {
              vecs.RemoveAt(index);
            }

            index = vecs.FindIndex(x => x == nextPt.GetVectorTo(fcr.t3));

            if (index == -1)
            {
              vecs.Add(nextPt.GetVectorTo(fcr.t3));
            }
            else
            {
              vecs.RemoveAt(index);
            }
          }
          else if (CsUtil.Distance2d(fcr.t2, nextPt) < 0.0001)
          {
            index = vecs.FindIndex(x => x == nextPt.GetVectorTo(fcr.t1));
            if (index == -1)
            {
              vecs.Add(nextPt.GetVectorTo(fcr.t1));
            }
            else
            {
              vecs.RemoveAt(index);
            }

            index = vecs.FindIndex(x => x == nextPt.GetVectorTo(fcr.t3));
            if (index == -1)
            {
              vecs.Add(nextPt.GetVectorTo(fcr.t3));
            }
            else
            {
              vecs.RemoveAt(index);
            }
          }
          else
          {
            index = vecs.FindIndex(x => x == nextPt.GetVectorTo(fcr.t2));
            if (index == -1)
            {
              vecs.Add(nextPt.GetVectorTo(fcr.t2));
            }
            else
            {
              vecs.RemoveAt(index);
            }
            index = vecs.FindIndex(x => x == nextPt.GetVectorTo(fcr.t1));
            if (index == -1)
            {
              vecs.Add(nextPt.GetVectorTo(fcr.t1));
            }
            else
            {
              vecs.RemoveAt(index);
            }
          }
        }

        if (vecs.Count != 0)
        {
          // Candidates are sorted by plan distance of their end from the previous vertex and the
          // farthest is taken, so the walk does not turn back along the edge it just came from.
          vecs = vecs.OrderBy(x => CsUtil.Distance2d(nextPt.Add(x), _vertices[_vertices.Count - 2])).ToList();

          nextPt = nextPt.Add(vecs.Last());
          _vertices.Add(nextPt);
        }
        else
        {
          // Point3d.Origin is the stop marker tested by the while condition.
          nextPt = Point3d.Origin;
        }

        // Reaching the first vertex again closes the loop: the repeated point is dropped and the
        // walk stops.
        if (CsUtil.Distance2d(nextPt, _vertices.First()) < 0.0001)
        {
          _vertices.RemoveAt(_vertices.Count - 1);
          nextPt = Point3d.Origin;
        }
      }
      while (nextPt != Point3d.Origin && _vertices.Count < 250);

      if (_vertices.Count < 2) return;

      // The full walk is built as an in-memory polyline, not added to the database, used only to
      // measure distances for trimming.
      _featureline = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(_vertices.ToArray()), false);
      ppo = new PromptPointOptions("\nSet ending point");
      ppr = doc.Editor.GetPoint(ppo);
      if (ppr.Status != PromptStatus.OK) return;
      
      doc.Editor.PointMonitor += Editor_PointMonitor;
      Point3d end_point = ppr.Value;
      doc.Editor.PointMonitor -= Editor_PointMonitor;

      List<Point3d> vrts = new List<Point3d>();
      foreach (Point3d pt in _vertices)
      {
        // Keeps each vertex whose distance along the walk does not exceed that of the walk point
        // closest to the picked end; with vertices at 0, 5, 12 and 20 and the end projecting at
        // 13, the first three are kept, so the result ends at the last vertex before the pick, not
        // at the pick.
        if (_featureline.GetDistAtPoint(
                      _featureline.GetClosestPointTo(end_point, false)
                    ) >= _featureline.GetDistAtPoint(pt))
        {
          vrts.Add(pt);
        }
      }

      using (Transaction Tx = doc.Database.TransactionManager.StartTransaction())
      {
        BlockTableRecord btr =
          (BlockTableRecord)Tx.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
        Polyline3d trimmedPoly = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(vrts.ToArray()), false);
        
        // The space is opened for read and upgraded only when the trimmed polyline is appended.
        btr.UpgradeOpen();
        btr.AppendEntity(trimmedPoly);
        Tx.AddNewlyCreatedDBObject(trimmedPoly, true);
        Tx.Commit();
      }
    }

    /// <summary>
    /// Draws 3D boundary polylines around the selected faces, then reports the number of islands
    /// kept and the summed plan area of all islands.
    /// </summary>
    [CommandMethod("CREATEBOUNDARY", CommandFlags.UsePickSet)]
    public static void CreateBoundaryAroundFaces()
    {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

      SelectionSet ss;
      if (doc.Editor.SelectImplied().Value != null)
      {
        ss = doc.Editor.SelectImplied().Value;
      }
      else
      {
        PromptSelectionResult res =
         doc.Editor.GetSelection(new PromptSelectionOptions(),
          new SelectionFilter(
            new TypedValue[] { new TypedValue((int)DxfCode.Start, "3DFACE") }));
        if (res.Status != PromptStatus.OK)
          return;

        ss = res.Value;
      }

      List<ObjectId> _selObj = ss.GetObjectIds().ToList();

      if (ss.Count == 0) return;

      using (Transaction Tx = doc.Database.TransactionManager.StartTransaction())
			{
				BlockTableRecord btr =
					(BlockTableRecord)Tx.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

        List<Polyline> plines = new List<Polyline>();
        List<Face> faces = new List<Face>();

        foreach (ObjectId id in _selObj)
        {
          Entity ent = (Entity)Tx.GetObject(id, OpenMode.ForRead);
          if (ent.GetType() == typeof(Face))
            faces.Add((Face)ent);
        }
			
        // GetSurfaceBorders2 returns 3D borders and, through plines, 2D ones; the code pairs them
        // by position, so item i of plines decides whether item i of prlns is drawn.
        List<Polyline3d> prlns = SurfaceManager.GetSurfaceBorders2(faces, out plines);

        double area = .0;
        int index = 0;
        List<int> forErase = new List<int>();
        foreach (Polyline pln in plines)
        {
          Polyline p = pln;
          // Area is summed before the size test, so rejected islands still count toward the total.
          area += p.Area;
          // Islands under 0.00001 in area or with fewer than three vertices are marked by index
          // and not drawn.
          if (p.Area < 0.00001 || p.NumberOfVertices < 3)
            forErase.Add(index);
          index++;
        }
        index = 0;
        foreach (Polyline3d pl in prlns)
        {
          if (!forErase.Contains(index))
          {
            Polyline3d p = pl;

            btr.AppendEntity(p);
            Tx.AddNewlyCreatedDBObject(p, true);
          }
          index++;
        }
        Tx.Commit();
        // The island count excludes the marked ones, while the area includes them.
        doc.Editor.WriteMessage("Islands: {0}, Summary area = {1:f2}", plines.Count - forErase.Count, area);
      }
    }
    #endregion

  }

}
