/*
 * Slices a triangulated surface into contour polylines at a fixed elevation step and adds them to
 * the current space as one group. Isolines reads the triangles stored under a surface name and
 * asks the user for step, highlight interval, color, lineweight, spline and layer settings. It
 * works out the first and last contour elevations and hands isolines the faces sorted by lowest
 * vertex. isolines intersects each elevation plane with those faces, collects the segments per
 * level, splits them into highlighted and normal contours, joins them through GroupPoly and writes
 * the entities in one transaction. The returned ids are then grouped and tagged with extended data
 * recording the range and step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using CsUtil = BellaVan.CsUtil;

namespace LorraLix
{
  public partial class SurfaceCmd
  {
    /// <summary>
    /// Expects lista sorted ascending by each face's lowest vertex Z, because the inner scan stops
    /// early on that order. It removes faces from lista once the elevation rises above them, so the
    /// caller's list is consumed. Returns the ids of every appended entity, normal contours first
    /// and then highlighted ones.
    /// </summary>
    public static ObjectIdCollection isolines(Database db, List<Face> lista, double step, double minelev,
                                              double maxelev, int highlight, Color col, LineWeight highlwt,
                                              bool spline, string layer)
    {
      Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
      Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
      ObjectIdCollection coll = new ObjectIdCollection();

      // Normal contours take the database's current entity color and lineweight, not values read
      // from a layer.
      Color colLayer = db.Cecolor;
      LineWeight lwLayer = db.Celweight;

      double elevation = minelev;
      // Interval between highlighted contours: with step 0.5 and highlight 5 it is 2.5, so every
      // fifth contour is highlighted.
      double highstep = highlight * step;
      int startFace = 0;

      ResultBuffer rb = new ResultBuffer();
      List<ObjectId> idlist = new List<ObjectId>();

      bool ishighlight = false;
      System.Collections.Generic.List<List<Line>> polys = new List<List<Line>>();
      System.Collections.Generic.List<List<Line>> hpolys = new List<List<Line>>();

      // Elevation grows by repeated addition, so step must be positive for the loop to advance,
      // and the values drift slightly from exact multiples.
      while (elevation <= maxelev)
      {
        // A level is highlighted when its remainder against highstep lies within half a step of 0
        // or of highstep, which absorbs drift. With step 0.5 and highstep 2.5, 12.5 % 2.5 = 0 is
        // highlighted. 10.5 gives 0.5, neither below 0.25 nor above 2.25, so it is normal. A
        // drifted 9.9999999 gives about 2.4999999, above 2.25, so it is still highlighted.
        if (Math.Abs(elevation % highstep) < (0.5 * step) || Math.Abs(elevation % highstep) > (highstep - 0.5 * step))
        {
          ishighlight = true;
        }
        else
        {
          ishighlight = false;
        }

        int pos = startFace;
        System.Collections.Generic.List<Line> lines = new List<Line>();

        while (pos < lista.Count)
        {
          Face f = lista.ElementAt(pos);
          Point3d pa = f.GetVertexAt(0);
          Point3d pb = f.GetVertexAt(1);
          Point3d pc = f.GetVertexAt(2);

          // A face wholly below this level is below every later level too, so it is dropped for
          // good. pos is not advanced because RemoveAt shifts the next face into that slot.
          if (elevation > new[] { pa.Z, pb.Z, pc.Z }.Max())
          {
            lista.RemoveAt(pos);
            continue;
          }

          // Because the list is sorted by lowest Z, once one face starts above this level all
          // remaining faces do too, so jumping pos to Count ends the scan.
          if (elevation < new[] { pa.Z, pb.Z, pc.Z }.Min())
          {
            pos = lista.Count;
            continue;
          }

          Point3d p1 = new Point3d(0, 0, 0);
          Point3d p2 = new Point3d(0, 0, 0);
          Point3d p3 = new Point3d(0, 0, 0);
          // numInt records which edges the plane crosses, adding 1 for ab, 2 for bc and 3 for ca.
          // The sum names the pair: 3 is ab+bc, 4 is ab+ca, 5 is bc+ca and 6 is all three.
          int numInt = 0;

          if (elevation >= Math.Min(pa.Z, pb.Z) && elevation <= Math.Max(pa.Z, pb.Z))
          {
            // Linear interpolation along the edge: with pa.Z 10, pb.Z 14 and elevation 12, r is
            // 0.5, so the point lies midway between a and b in XY.
            double r = (elevation - pa.Z) / (pb.Z - pa.Z);
            double xx = pa.X + r * (pb.X - pa.X);
            double yy = pa.Y + r * (pb.Y - pa.Y);
            p1 = new Point3d(xx, yy, elevation);
            numInt++;
          }

          if (elevation >= Math.Min(pb.Z, pc.Z) && elevation <= Math.Max(pb.Z, pc.Z))
          {
            double r = (elevation - pb.Z) / (pc.Z - pb.Z);
            double xx = pb.X + r * (pc.X - pb.X);
            double yy = pb.Y + r * (pc.Y - pb.Y);
            p2 = new Point3d(xx, yy, elevation);
            numInt += 2;
          }

          if (elevation >= Math.Min(pc.Z, pa.Z) && elevation <= Math.Max(pc.Z, pa.Z))
          {
            double r = (elevation - pc.Z) / (pa.Z - pc.Z);
            double xx = pc.X + r * (pa.X - pc.X);
            double yy = pc.Y + r * (pa.Y - pc.Y);
            p3 = new Point3d(xx, yy, elevation);
            numInt += 3;
          }

          Line ll = new Line();
          switch (numInt)
          {
            case 3:
              ll.StartPoint = p1;
              ll.EndPoint = p2;
              break;

            case 4:
              ll.StartPoint = p1;
              ll.EndPoint = p3;
              break;

            case 5:
              ll.StartPoint = p3;
              ll.EndPoint = p2;
              break;

            // All three edges match when the plane passes through a vertex, so two of the points
            // coincide. The branches pick a pair with distinct points, falling back to p1 and p3.
            case 6:
              if (CsUtil.distance(p1, p2) > 0)
              {
                ll.StartPoint = p1;
                ll.EndPoint = p2;
              }
              else if (CsUtil.distance(p2, p3) > 0)
              {
                ll.StartPoint = p3;
                ll.EndPoint = p2;
              }
              else
              {
                ll.StartPoint = p1;
                ll.EndPoint = p3;
              }

              break;
          }

          // Segments under 0.00001 long are dropped. This removes a Line whose end points were
          // never set, and a level that only touches one vertex, such as a lowest vertex exactly
          // at the elevation.
          if (ll.Length > 0.00001) lines.Add(ll);
          ++pos;
        }

        if (lines.Count != 0)
        {
          // Each level's segments stay together in one list so GroupPoly joins them into polylines
          // for that level alone; levels with no segments are skipped.
          if (ishighlight) hpolys.Add(lines);
          else polys.Add(lines);
        }

        elevation += step;
      }

      using (Transaction transaction = db.TransactionManager.StartOpenCloseTransaction())
      {
        // Contours go to whichever space is current in the database.
        BlockTableRecord btr = (BlockTableRecord)transaction.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
        List<Polyline> pls = new List<Polyline>();
        List<Polyline> hpls = new List<Polyline>();
        Polyline plc;

        // GroupPoly runs in the foreach body on the calling thread; without AsOrdered the lists
        // may arrive in any order.
        foreach (var iso in hpolys.AsParallel())
        {
          hpls.AddRange(GroupPoly(iso));
        }

        foreach (var iso in polys.AsParallel())
        {
          pls.AddRange(GroupPoly(iso));
        }

        foreach (Polyline pl in pls)
        {
          if (pl == null) continue;
          Entity plo;
          if (spline)
          {
            Polyline2d pl2d = pl.ConvertTo(false);
            pl2d.LineWeight = lwLayer;
            // If SplineFit throws an AutoCAD exception, the unfitted 2D polyline is kept and still
            // added.
            try
            {
              pl2d.SplineFit();
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
            }

            plo = pl2d;
          }
          else
          {
            // Without spline, a normal contour keeps whatever lineweight GroupPoly gave it; only
            // the 2D polyline branch sets the current lineweight.
            plo = pl;
          }

          // An empty layer string leaves each entity's layer unchanged.
          if (layer != "") plo.Layer = layer;
          plo.Color = colLayer;
          btr.AppendEntity(plo);
          transaction.AddNewlyCreatedDBObject(plo, true);
          coll.Add(plo.ObjectId);
        }

        // Highlighted contours get the dialog color and the highlight lineweight in both branches.
        foreach (Polyline pl in hpls)
        {
          if (pl == null) continue;
          Entity plo;
          if (spline)
          {
            Polyline2d pl2d = pl.ConvertTo(false);
            pl2d.LineWeight = highlwt;
            try
            {
              pl2d.SplineFit();
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
            }

            plo = pl2d;
          }
          else
          {
            plo = pl;
            pl.LineWeight = highlwt;
          }

          if (layer != "") plo.Layer = layer;
          plo.Color = col;
          btr.AppendEntity(plo);
          transaction.AddNewlyCreatedDBObject(plo, true);
          coll.Add(plo.ObjectId);
        }

        transaction.Commit();
      }

      return coll;
    }

    /// <summary>
    /// Command entry for a named surface. It returns quietly on a failed license test or a
    /// cancelled dialog, and holds the document lock for the rest of the run.
    /// </summary>
    public static void Isolines(string srfName)
    {
      if (!BellaVan.LicenseManager.Instance.TestValid()) return;

      Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
      Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
      Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;

      using DocumentLock docLock = doc.LockDocument();
      ContoursDlg dlg = new ContoursDlg();
      dlg.groupBox1.Visible = false;
      System.Windows.Forms.DialogResult res = dlg.ShowDialog();
      if (res == System.Windows.Forms.DialogResult.Cancel)
      {
        return;
      }

      List<Face> faces = new List<Face>();

      // PICKSTYLE is set to 0 while the surface is read and restored right after.
      var keyOut = Application.GetSystemVariable("PICKSTYLE");
      Application.SetSystemVariable("PICKSTYLE", 0);

      List<facecrlist> surface = GetSurfaceFromXRecord(srfName);
      // Each stored triangle becomes a Face with all four edge flags set to visible.
      faces = surface.Select(x => new { x, c = new Face(x.Vertex1, x.Vertex2, x.Vertex3, true, true, true, true), }).Select(c => c.c)
                     .ToList();
      Application.SetSystemVariable("PICKSTYLE", keyOut);

      short index = dlg.colorindex;
      int highlight = dlg.highlight;
      double step = dlg.step;
      bool spline = dlg.splined;
      string layer = (dlg.defLayer) ? dlg.layer : "";

      ed.WriteMessage("\nContours step: {0:f3}", step);

      // facesmin is sorted by lowest vertex, the order isolines needs; facesmax serves only to
      // find the highest vertex. An empty surface makes facesmin[0] throw.
      var facesmin = faces.OrderBy(face => new[]
        {
          face.GetVertexAt(0).Z, face.GetVertexAt(1).Z, face.GetVertexAt(2).Z
        }.Min())
                          .ToList();
      var facesmax = faces.OrderBy(face => new[]
        {
          face.GetVertexAt(0).Z, face.GetVertexAt(1).Z, face.GetVertexAt(2).Z
        }.Max())
                          .ToList();
      double minelev = new[]
        {
          facesmin[0].GetVertexAt(0).Z, facesmin[0].GetVertexAt(1).Z, facesmin[0].GetVertexAt(2).Z
        }.Min();
      double maxelev = new[]
        {
          facesmax.Last().GetVertexAt(0).Z, facesmax.Last().GetVertexAt(1).Z, facesmax.Last().GetVertexAt(2).Z
        }.Max();
      ed.WriteMessage("\nMin surface elevation = {0:f3}\tMax surface elevation = {1:f3}", minelev, maxelev);

      // This gives the first multiple of step strictly above the minimum. For example, 12.3 / 0.5
      // = 24.6 rounds down to 24, plus 1 gives 25, times 0.5 gives 12.5. A minimum of exactly 12.0
      // also yields 12.5, and a minimum of -12.3 yields -12.0.
      double minelev2 = (Math.Floor(minelev / step) + 1) * step;
      // This gives the last multiple at or below the maximum. For example, 47.8 / 0.5 = 95.6
      // rounds down to 95, giving 47.5.
      double maxelev2 = Math.Floor(maxelev / step) * step;
      ed.WriteMessage("\nFirst contour elevation = {0:f3}\tLast contour elevation = {1:f3}", minelev2, maxelev2);

      // A label that matches none of these cases keeps ByLayer.
      LineWeight lwt = LineWeight.ByLayer;
      switch (dlg.lwt)
      {
        case "ByLayer":
          lwt = LineWeight.ByLayer;
          break;
        case "Default":
          lwt = LineWeight.ByLineWeightDefault;
          break;
        case "0.00 mm":
          lwt = LineWeight.LineWeight000;
          break;
        case "0.05 mm":
          lwt = LineWeight.LineWeight005;
          break;
        case "0.09 mm":
          lwt = LineWeight.LineWeight009;
          break;
        case "0.13 mm":
          lwt = LineWeight.LineWeight013;
          break;
        case "0.15 mm":
          lwt = LineWeight.LineWeight015;
          break;
        case "0.18 mm":
          lwt = LineWeight.LineWeight018;
          break;
        case "0.20 mm":
          lwt = LineWeight.LineWeight020;
          break;
        case "0.25 mm":
          lwt = LineWeight.LineWeight025;
          break;
        case "0.30 mm":
          lwt = LineWeight.LineWeight030;
          break;
        case "0.35 mm":
          lwt = LineWeight.LineWeight035;
          break;
        case "0.40 mm":
          lwt = LineWeight.LineWeight040;
          break;
        case "0.50 mm":
          lwt = LineWeight.LineWeight050;
          break;
        case "0.53 mm":
          lwt = LineWeight.LineWeight053;
          break;
        case "0.60 mm":
          lwt = LineWeight.LineWeight060;
          break;
        case "0.70 mm":
          lwt = LineWeight.LineWeight070;
          break;
        case "0.80 mm":
          lwt = LineWeight.LineWeight080;
          break;
        case "0.90 mm":
          lwt = LineWeight.LineWeight090;
          break;
        case "1.00 mm":
          lwt = LineWeight.LineWeight100;
          break;
        case "1.06 mm":
          lwt = LineWeight.LineWeight106;
          break;
        case "1.20 mm":
          lwt = LineWeight.LineWeight120;
          break;
        case "1.40 mm":
          lwt = LineWeight.LineWeight140;
          break;
        case "1.58 mm":
          lwt = LineWeight.LineWeight158;
          break;
        case "2.00 mm":
          lwt = LineWeight.LineWeight200;
          break;
        case "2.11 mm":
          lwt = LineWeight.LineWeight211;
          break;
      }

      // The dialog color index is used only for highlighted contours; normal ones take the current
      // color inside isolines.
      var coll = isolines(db, facesmin, step, minelev2, maxelev2, highlight,
                          Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.None, index), lwt, spline,
                          layer);

      // The extended data stores the range and step as text, such as 12.500-47.500/0.500 for the
      // examples above. The application name is passed to AddRegAppTableRecord before the group
      // receives it.
      TypedValue[] resbuf =
      {
        new TypedValue((int)DxfCode.ExtendedDataRegAppName, "CECS__Isolines"),
        new TypedValue((int)DxfCode.ExtendedDataAsciiString,
                       String.Format("{0:F3}-{1:F3}/{2:F3}", minelev2, maxelev2, step))
      };
      AddRegAppTableRecord("CECS__Isolines");

      using (Transaction transaction = doc.Database.TransactionManager.StartOpenCloseTransaction())
      {
        DBDictionary gd = (DBDictionary)transaction.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);

        // The constructor's first argument is the group description, recording step and highlight.
        // SetAt with "*" stores the group under an anonymous name, so repeated runs do not
        // collide.
        Group acGroup = new Group("CS__Isolines;Step=" + step.ToString() + ";Highlight=" + highlight.ToString(), true);
        gd.SetAt("*", acGroup);
        acGroup.Append(coll);
        acGroup.XData = new ResultBuffer(resbuf);

        transaction.AddNewlyCreatedDBObject(acGroup, true);
        transaction.Commit();
      }
    }
  }
}
