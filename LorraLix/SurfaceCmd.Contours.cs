/*
 * Implements the ISO command, which draws 3D contour lines across a set of 3DFACE entities. After
 * a license check and a settings dialog, the faces are gathered in one of six ways chosen by the
 * dialog's selecttype: by the layer or color of a picked face (over the whole drawing or within a
 * user selection), from a surface stored under ELRILOR_Surfaces, or by plain selection. The lowest
 * and highest vertex elevations set the first and last contour levels, which are passed to
 * isolines with the dialog's color, lineweight, smoothing and layer. The object ids isolines
 * returns are bundled into an anonymous group tagged with CECS__Isolines xdata that records the
 * elevation range and step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.GraphicsInterface;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Exception = System.Exception;
using Line = Autodesk.AutoCAD.DatabaseServices.Line;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using Surface = Autodesk.AutoCAD.DatabaseServices.Surface;
using BellaVan;

namespace LorraLix
{
    public partial class SurfaceCmd
    {
        // izolinije u 3D

        [CommandMethod("ISO")]
        public static void Contours()
        {
            // When the license check fails the command ends silently, before any dialog or prompt
            // appears.
            if (!LicenseManager.Instance.TestValid())
                return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // db is the working database and is only handed to isolines; every transaction in this
            // method starts from doc.Database instead.
            Autodesk.AutoCAD.DatabaseServices.Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

            ContoursDlg cdlg = new ContoursDlg();
            DialogResult dres = cdlg.ShowDialog();
            // Only Cancel stops the command; any other dialog result goes on, and the chosen
            // settings are read from cdlg further down.
            if (dres == DialogResult.Cancel) return;

            // dohvacanje povrsina (face-ova)
            List<Autodesk.AutoCAD.DatabaseServices.Face> selFaces = new List<Autodesk.AutoCAD.DatabaseServices.Face>();
            // The current PICKSTYLE value is written back however the selection ends; 0 turns
            // off group selection, so picks and window selections return single 3DFACE entities
            // rather than whole groups.
            object var = Application.GetSystemVariable("PICKSTYLE");
            Application.SetSystemVariable("PICKSTYLE", 0);
            // The try/finally covers only the gathering of faces, so every early return inside the
            // switch still passes through finally and PICKSTYLE is restored.
            try
            {
                // selecttype picks the source: 0 and 2 search the whole drawing with SelectAll, 1
                // and 3 apply the same filter to a user selection through GetSelection, 4 reads a
                // stored surface, and 5 takes any selected 3DFACE.
                switch (cdlg.selecttype)
                {
                    case 0: // pomocu picka layer filter
                        ResultBuffer layerpickfilter = new ResultBuffer();
                        PromptEntityOptions peo = new PromptEntityOptions("\nPick 3DFACE entity for LAYER filtering:");
                        // The reject message is set before AddAllowedClass, which the AutoCAD API
                        // requires once the allowed classes are restricted.
                        peo.SetRejectMessage("\nEntity of type 3DFACE must be picked!!");
                        // With exactMatch false, Face and any class derived from it are accepted;
                        // other entities are refused with the reject message and the prompt
                        // repeats.
                        peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Face), false);
                        PromptEntityResult per = ed.GetEntity(peo);
                        if (per.Status == PromptStatus.OK)
                        {
                            using (Transaction t = doc.Database.TransactionManager.StartTransaction())
                            {
                                // The picked face is opened only to read its layer name, which
                                // goes into the filter together with the entity type.
                                Autodesk.AutoCAD.DatabaseServices.Face f = (Autodesk.AutoCAD.DatabaseServices.Face)t.GetObject(per.ObjectId, OpenMode.ForRead);

                                // pomocu sledeceg filtera odabrati sve povrsine (3DFACE) u modelu
                                // koje se nalaze na istom layer-u kao i odabrana 3DFACE povrsina
                                layerpickfilter.Add(new TypedValue((int)DxfCode.Start, "3DFACE"));
                                layerpickfilter.Add(new TypedValue((int)DxfCode.LayerName, f.Layer));
                            }
                        }
                        else
                        {
                            // A cancelled pick ends the command: the empty buffer would give a filter
                            // with no conditions, taking entities of any type.
                            return;
                        }
                        // The filter is built from the buffer's TypedValue array before the buffer
                        // is disposed.
                        SelectionFilter layerpickcriteria = new SelectionFilter(layerpickfilter.AsArray());

                        layerpickfilter.Dispose();
                        // SelectAll applies the filter to the whole drawing without prompting, so
                        // every 3DFACE on that layer is taken, the picked one included.
                        PromptSelectionResult layerpickresult = ed.SelectAll(layerpickcriteria);
                        // Value is null when nothing matches the filter or the selection fails,
                        // and the check below turns that into an early return.
                        SelectionSet layerpickss = layerpickresult.Value;

                        // set empty ?
                        if (layerpickss == null) return;
                        ObjectId[] layerpickids = layerpickss.GetObjectIds();
                        using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = doc.Database.TransactionManager.StartTransaction())
                        {
                            foreach (ObjectId fid in layerpickids)
                            {
                                // The cast holds because the filter admits only 3DFACE entities;
                                // each face is opened for read only.
                                selFaces.Add((Autodesk.AutoCAD.DatabaseServices.Face)trans.GetObject(fid, OpenMode.ForRead));
                            }
                        }
                        break;
                    case 1: // pomocu picka layer filter
                        ResultBuffer layerpickfilter1 = new ResultBuffer();
                        PromptEntityOptions peo1 = new PromptEntityOptions("\nPick 3DFACE entity for LAYER filtering:");
                        peo1.SetRejectMessage("\nEntity of type 3DFACE must be picked!!");
                        peo1.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Face), false);
                        PromptEntityResult per1 = ed.GetEntity(peo1);
                        if (per1.Status == PromptStatus.OK)
                        {
                            using (Transaction t = doc.Database.TransactionManager.StartTransaction())
                            {
                                Autodesk.AutoCAD.DatabaseServices.Face f = (Autodesk.AutoCAD.DatabaseServices.Face)t.GetObject(per1.ObjectId, OpenMode.ForRead);

                                // pomocu sledeceg filtera odabrati povrsine (3DFACE)
                                // koje se nalaze na istom layer-u kao i odabrana 3DFACE povrsina
                                layerpickfilter1.Add(new TypedValue((int)DxfCode.Start, "3DFACE"));
                                layerpickfilter1.Add(new TypedValue((int)DxfCode.LayerName, f.Layer));
                            }
                        }
                        else
                        {
                            return;
                        }
                        SelectionFilter layerpickcriteria1 = new SelectionFilter(layerpickfilter1.AsArray());

                        layerpickfilter1.Dispose();
                        // Unlike case 0, GetSelection prompts the user, and the layer filter drops
                        // selected objects that are not 3DFACEs on the picked face's layer.
                        PromptSelectionResult layerpickresult1 = ed.GetSelection(layerpickcriteria1);
                        SelectionSet layerpickss1 = layerpickresult1.Value;

                        // set empty ?
                        if (layerpickss1 == null) return;
                        ObjectId[] layerpickids1 = layerpickss1.GetObjectIds();
                        using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = doc.Database.TransactionManager.StartTransaction())
                        {
                            foreach (ObjectId fid in layerpickids1)
                            {
                                selFaces.Add((Autodesk.AutoCAD.DatabaseServices.Face)trans.GetObject(fid, OpenMode.ForRead));
                            }
                        }
                        break;
                    case 2: // po koloru  - pick
                        // pomoću pika zgrabiti jednu povrsinu (3DFACE) u modelu
                        ResultBuffer colorpickfilter = new ResultBuffer();
                        PromptEntityOptions peo2 = new PromptEntityOptions("\nPick 3DFACE entity for COLOR filtering:");
                        peo2.SetRejectMessage("\nEntity of type 3DFACE must be picked!!");
                        peo2.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Face), false);
                        PromptEntityResult per2 = ed.GetEntity(peo2);
                        if (per2.Status == PromptStatus.OK)
                        {
                            using (Transaction t = doc.Database.TransactionManager.StartTransaction())
                            {
                                Autodesk.AutoCAD.DatabaseServices.Face f = (Autodesk.AutoCAD.DatabaseServices.Face)t.GetObject(per2.ObjectId, OpenMode.ForRead);

                                // pomocu filtera odabrati sve povrsine (3DFACE) u modelu
                                // koje imaju istu boju kao i odabrana 3DFACE povrsina
                                colorpickfilter.Add(new TypedValue((int)DxfCode.Start, "3DFACE"));
                                // ColorIndex is the face's ACI value; a face colored ByLayer or
                                // ByBlock has index 256 or 0, so the filter then matches faces
                                // with that same logical color rather than the color they display.
                                colorpickfilter.Add(new TypedValue((int)DxfCode.Color, f.ColorIndex));
                            }
                        }
                        else
                        {
                            return;
                        }
                        SelectionFilter colorpickCriteria = new SelectionFilter(colorpickfilter.AsArray());

                        colorpickfilter.Dispose();
                        // As in case 0, SelectAll searches the entire drawing without prompting.
                        PromptSelectionResult colorpickResult = ed.SelectAll(colorpickCriteria);
                        SelectionSet colorpickSS = colorpickResult.Value;

                        // set empty ?
                        if (colorpickSS == null) return;
                        ObjectId[] colorpickids = colorpickSS.GetObjectIds();
                        using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = doc.Database.TransactionManager.StartTransaction())
                        {
                            foreach (ObjectId fid in colorpickids)
                            {
                                selFaces.Add((Autodesk.AutoCAD.DatabaseServices.Face)trans.GetObject(fid, OpenMode.ForRead));
                            }
                        }
                        break;
                    case 3: // po koloru  - single
                        // pomoću pika zgrabiti jednu povrsinu (3DFACE) u modelu
                        ResultBuffer colorpickfilter1 = new ResultBuffer();
                        PromptEntityOptions peo3 = new PromptEntityOptions("\nPick 3DFACE entity for COLOR filtering:");
                        peo3.SetRejectMessage("\nEntity of type 3DFACE must be picked!!");
                        peo3.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Face), false);
                        PromptEntityResult per3 = ed.GetEntity(peo3);
                        if (per3.Status == PromptStatus.OK)
                        {
                            using (Transaction t = doc.Database.TransactionManager.StartTransaction())
                            {
                                Autodesk.AutoCAD.DatabaseServices.Face f = (Autodesk.AutoCAD.DatabaseServices.Face)t.GetObject(per3.ObjectId, OpenMode.ForRead);

                                // pomocu filtera odabrati povrsine (3DFACE)
                                // koje imaju istu boju kao i odabrana 3DFACE povrsina
                                colorpickfilter1.Add(new TypedValue((int)DxfCode.Start, "3DFACE"));
                                colorpickfilter1.Add(new TypedValue((int)DxfCode.Color, f.ColorIndex));
                            }
                        }
                        else
                        {
                            return;
                        }
                        SelectionFilter colorpickCriteria1 = new SelectionFilter(colorpickfilter1.AsArray());

                        colorpickfilter1.Dispose();
                        // Here the color filter is applied to a user selection instead of the
                        // whole drawing.
                        PromptSelectionResult colorpickResult1 = ed.GetSelection(colorpickCriteria1);
                        SelectionSet colorpickSS1 = colorpickResult1.Value;

                        // set empty ?
                        if (colorpickSS1 == null) return;
                        ObjectId[] colorpickids1 = colorpickSS1.GetObjectIds();
                        using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = doc.Database.TransactionManager.StartTransaction())
                        {
                            foreach (ObjectId fid in colorpickids1)
                            {
                                selFaces.Add((Autodesk.AutoCAD.DatabaseServices.Face)trans.GetObject(fid, OpenMode.ForRead));
                            }
                        }
                        break;
                    case 4: // pomocu xRecord-a
                        // izlist svih povrsina sacuvanih pod ELRILOR_Surfaces
                        List<string> sslist = BellaVan.NOD.ListaOsovina("ELRILOR_Surfaces");
                        // With no surfaces stored under ELRILOR_Surfaces there is nothing to offer,
                        // so the command ends.
                        if (sslist.Count == 0) return;

                        // selekcija povrsine pomocu dijaloga
                        SelectDesignItem pdlg = new SelectDesignItem("ELRILOR_Surfaces", false);
                        pdlg.Text = "Select surface";
                        // ShowModalDialog shows the form modally inside AutoCAD; the last argument
                        // keeps its size and position between uses.
                        DialogResult dres1 = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, pdlg, true);
                        // Any result but OK, including closing the form, ends the command.
                        if (dres1 != DialogResult.OK) return;

                        // strResult names the stored surface whose point records are read next.
                        string ossurface = pdlg.strResult;

                        // dohvatanje tacaka za koje se kreiraju povrsine
                        List<facecrlist> fcrlist = GetSurfaceFromXRecord(ossurface);
                        // Each stored record gives three vertices, used as the corners of a new
                        // Face with all four edges visible. These faces are built in memory and
                        // are not added to the database here; they serve as elevation sources for
                        // the contour calculation.
                        selFaces = fcrlist.Select(x => new { x, f = new Autodesk.AutoCAD.DatabaseServices.Face(x.Vertex1, x.Vertex2, x.Vertex3, true, true, true, true) })    // f kreira 3Dface na osnovu 3 tacke
                                .Select(c => c.f)
                                .ToList();
                        break;
                    case 5: // povrsine odabrane filterom
                        // pomoću filtera odabrati povrsine (3DFACE)
                        ResultBuffer allpickfilter = new ResultBuffer();
                        // Only the entity type is filtered, so any 3DFACE in the user's selection
                        // is kept whatever its layer or color.
                        allpickfilter.Add(new TypedValue((int)DxfCode.Start, "3DFACE"));

                        SelectionFilter allpickcriteria = new SelectionFilter(allpickfilter.AsArray());

                        allpickfilter.Dispose();
                        PromptSelectionResult allpickresult = ed.GetSelection(allpickcriteria);
                        SelectionSet allpickss = allpickresult.Value;

                        // set empty ?
                        if (allpickss == null) return;
                        ObjectId[] allpickids = allpickss.GetObjectIds();
                        using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = doc.Database.TransactionManager.StartTransaction())
                        {
                            foreach (ObjectId fid in allpickids)
                            {
                                selFaces.Add((Autodesk.AutoCAD.DatabaseServices.Face)trans.GetObject(fid, OpenMode.ForRead));
                            }
                        }
                        break;
                }
            }
            finally
            {
                // Runs on every exit from the switch, including the early returns, and writes back
                // the saved PICKSTYLE.
                Application.SetSystemVariable("PICKSTYLE", var);
            }
            short colindex = cdlg.colorindex;   // boja izolinija
            int highlight = cdlg.highlight;     // nacin prikaza
            double step = cdlg.step;            // korak izolinija
            bool splined = cdlg.splined;        // da li su izolinije glatke
            // With defLayer off, laya is the empty string, and that is what isolines receives.
            string laya = cdlg.defLayer ? cdlg.layer : "";         // koji layer će koristiti za izolinije

            // štampa koraka izolinija u komandnoj liniji
            ed.WriteMessage("\nContours step: {0:f3}", step);

            // sortiranje 3d povrsina po min i max visini
            List<Autodesk.AutoCAD.DatabaseServices.Face> heights = selFaces.OrderBy(face => new double[] { face.GetVertexAt(0).Z, face.GetVertexAt(1).Z, face.GetVertexAt(2).Z }.Min()).ToList();
            // heights orders faces by their lowest vertex Z and heights1 by their highest; only
            // the first face of heights and the last of heights1 are read for the range, and
            // heights is the list passed to isolines. Only vertices 0 to 2 are read.
            List<Autodesk.AutoCAD.DatabaseServices.Face> heights1 = selFaces.OrderBy(face => new double[] { face.GetVertexAt(0).Z, face.GetVertexAt(1).Z, face.GetVertexAt(2).Z }.Max()).ToList();

            // minimalna visina
            // dohvata se min visina prve povrsine u sortiranoj kolekciji
            double hmin = new double[] { heights[0].GetVertexAt(0).Z, heights[0].GetVertexAt(1).Z, heights[0].GetVertexAt(2).Z }.Min();

  
            // maksimalna visina
            Autodesk.AutoCAD.DatabaseServices.Face f3Max = heights1.Last();
            // Both lists must hold at least one face here, since heights[0] and Last() are read.
            // Example: if the highest face has corners at 40.1, 47.8 and 44.0, hmax is 47.8.
            double hmax = new double[] { f3Max.GetVertexAt(0).Z, f3Max.GetVertexAt(1).Z, f3Max.GetVertexAt(2).Z }.Max();


            // Both extremes are printed with three decimals before the contour levels are derived
            // from them.
            ed.WriteMessage("\nMin surface elevation = {0:f3}\tMax surface elevation = {1:f3}", hmin, hmax);
            // visina prve i poslednje izolinije
            double hfirst = (Math.Floor(hmin / step) + 1.0) * step;
            // The last contour is the multiple of step at or below hmax. With hmax =
            // 47.8 and step = 5, hlast = 9 * 5 = 45. With hmax = 45 exactly, hlast = 45.
            double hlast = Math.Floor(hmax / step) * step;
            // The first contour is the next multiple of step strictly above hmin: hmin = 12.3 with
            // step = 5 gives (2 + 1) * 5 = 15, and hmin = 10 exactly also gives 15, so no contour
            // lies at the exact minimum. With hmin = 11, hmax = 14 and step = 5, hfirst is 15 and
            // hlast is 10, so the range holds no multiple of step.
            ed.WriteMessage("\nFirst contour elevation = {0:f3}\tLast contour elevation = {1:f3}", hfirst, hlast);

            // ByLayer is the fallback whenever cdlg.lwt matches none of the strings below.
            LineWeight linew = LineWeight.ByLayer;
            // The dialog supplies the lineweight as display text; each case maps one text to its
            // enum value, so cdlg.lwt must match a case string exactly, spacing and decimals
            // included.
            switch (cdlg.lwt)
            {
                case "ByLayer": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.ByLayer; break;  //"ByLayer"
                case "Default": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.ByLwDefault; break;  //"Default"
                case "0.00 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight000; break;  // 000
                case "0.05 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight005; break;  // 005
                case "0.09 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight009; break;  // 009
                case "0.13 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight013; break;  // 013
                case "0.15 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight015; break;  // 015
                case "0.18 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight018; break;  // 018
                case "0.20 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight020; break;  // 020
                case "0.25 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight025; break;  // 025
                case "0.30 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight030; break;  // 030
                case "0.35 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight035; break;  // 035
                case "0.40 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight040; break;  // 040
                case "0.50 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight050; break;  // 050
                case "0.53 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight053; break;  // 053
                case "0.60 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight060; break;  // 060
                case "0.70 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight070; break;  // 070
                case "0.80 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight080; break;  // 080
                case "0.90 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight090; break;  // 090
                case "1.00 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight100; break;  // 100
                case "1.06 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight106; break;  // 106
                case "1.20 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight120; break;  // 120
                case "1.40 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight140; break;  // 140
                case "1.58 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight158; break;  // 158
                case "2.00 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight200; break;  // 200
                case "2.11 mm": linew = Autodesk.AutoCAD.DatabaseServices.LineWeight.LineWeight211; break;  // 211
            }

            // crtanje izolinija (3Dpolilinija) 
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
            // isolines receives the faces sorted by lowest elevation, the contour levels from
            // hfirst to hlast at the chosen step, and the display settings; the ObjectIdCollection
            // it returns is what the group collects below.
            ObjectIdCollection polyids = isolines(db, heights, step, hfirst, hlast, highlight, Color.FromColorIndex(ColorMethod.None, colindex),
                                                linew, splined, laya);
            // The wait cursor is reset once isolines returns.
            System.Windows.Forms.Cursor.Current = Cursors.Default;

            // xdata holds the application name (code 1001) and one string (code 1000) of the form
            // first-last/step; hfirst 15, hlast 45 and step 5 give 15.000-45.000/5.000.
            TypedValue[] xdata = new TypedValue[] 
                {
                    new Autodesk.AutoCAD.DatabaseServices.TypedValue(1001, "CECS__Isolines"),
                    new Autodesk.AutoCAD.DatabaseServices.TypedValue(1000, string.Format("{0:F3}-{1:F3}/{2:F3}", (double)hfirst, (double)hlast, (double)step)),
                };

            // registracija aplikacije 
            AddRegAppTableRecord("CECS__Isolines");

            // An open-close transaction opens the group dictionary for write and adds the new
            // group to the database.
            using (Transaction tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
            {
                DBDictionary gd = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                // The constructor's string is the group's description, recording step and
                // highlight, for example CS__Isolines;Step=5;Highlight=1; true makes the group
                // selectable.
                Group group = new Group("CS__Isolines;Step=" + step.ToString() + ";Highlight=" + highlight.ToString(), true);
                // The key "*" makes the dictionary assign a unique anonymous name, so repeated
                // runs add new groups instead of colliding on one name.
                gd.SetAt("*", group);
                // The contour entities are appended only after the group has been placed in the
                // dictionary.
                group.Append(polyids);
                // Setting xdata under CECS__Isolines needs that application name in the RegApp
                // table, which is why AddRegAppTableRecord is called before this transaction
                // starts.
                group.XData = new ResultBuffer(xdata);
                // The new group is handed to the transaction so the commit writes it to the
                // database.
                tr.AddNewlyCreatedDBObject(group, true);
                // Save the new objects to the database
                tr.Commit();
            }
        }
    }
}
