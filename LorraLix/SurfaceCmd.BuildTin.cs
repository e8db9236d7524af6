/*
 * Brings survey point data into the drawing and builds triangulated surfaces from it. INSERTPOINTS
 * reads a coordinate file and places one tagged block reference per point. BUILDTIN gathers points
 * from a file or from selected entities and passes them to Triangulation. It then keeps only faces
 * inside the reported X range and either stores them as a named xrecord in the ELRILOR_Surfaces
 * dictionary or draws them as 3D faces at once. A stored surface is read back by
 * GetSurfaceFromXRecord, which both CreateSurface3dFaces overloads use, so a surface must be
 * written under its name before faces can be drawn from it.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using DatabaseServices = Autodesk.AutoCAD.DatabaseServices;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.Windows;

using ELRILOR;
using BellaVan;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows.Forms;

namespace LorraLix
{
    public partial class SurfaceCmd
    {
        [CommandMethod("INSERTPOINTS")]
        public void InsertPoints()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The dialog supplies the file format and the single delimiter that ReadDATFile uses
            // below.
            ELRILOR.COGOPointData dlgCPD = new ELRILOR.COGOPointData();

            DialogResult dlgResult = ApplicationServices.Application.ShowModalDialog(null,dlgCPD,true);

            PromptOpenFileOptions fileOptions = new PromptOpenFileOptions("Select file with points coordinate data");
            fileOptions.Filter = "All point data file formats (*.dat,*.txt,*.csv,*.xyz) |*.dat;*.txt;*.csv;*.xyz|Point data file (*.dat) |*.dat";
            PromptFileNameResult fileResult = doc.Editor.GetFileNameForOpen(fileOptions);
            if (fileResult.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Cancel)
                return;

            // Each tuple carries the point's name in Item1, its coordinates in Item2 and its
            // description in Item3; Item1 and Item3 feed the NUM and DESC attributes.
            List<Tuple<String, Point3d, string>> ptList = ReadDATFile(fileResult.StringResult, dlgCPD._format, new string[] { dlgCPD._delimiter });

            doc.Editor.WriteMessage("\n{0} points found in selected file!", ptList.Count);

            PromptIntegerOptions prNumOptions = new PromptIntegerOptions("\nDecimal precision");
            // USERI4 holds the default precision, so the system variable must hold an integer
            // string or Int32.Parse throws before any prompt appears.
            prNumOptions.DefaultValue = Int32.Parse(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("USERI4").ToString());
            PromptIntegerResult prNumResult = doc.Editor.GetInteger(prNumOptions);

            if (prNumResult.Status != PromptStatus.OK)
                return;

            // An XData application name must be in the RegApp table before any entity carries it,
            // so this runs before the transaction that writes XData.
            AddRegAppTableRecord("ELRILOR_COGOPoints");

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {

                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                // The drawing's folder from DWGPREFIX is passed along with the block name; the
                // returned id is used both to read the definition and to create every reference.
                ObjectId oid = BellaVan.BellaVan.RegisterBlockDef("ptsblk", Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DWGPREFIX").ToString());
                BlockTableRecord blkTabRec = (BlockTableRecord)tr.GetObject(oid, OpenMode.ForRead);

                using (ProgressMeter progrMtr = new ProgressMeter())
                {
                    progrMtr.Start("Inserting points from " + fileResult.StringResult + " file!");
                    progrMtr.SetLimit(ptList.Count);
                    foreach (Tuple<String, Point3d, string> pt in ptList)
                    {

                        // Each point becomes one reference at the file's coordinates, scaled to a
                        // tenth, with no unit scaling applied on insertion.
                        BlockReference br = new BlockReference(pt.Item2, oid);
                        br.BlockUnit = UnitsValue.Undefined;
                        br.ScaleFactors = new Scale3d(0.1);
                        // The XData keeps the point name and a copy of its position under the
                        // registered application name, so the point can be found again from the
                        // entity alone.
                        br.XData = new ResultBuffer(
                                        new TypedValue(1001, "ELRILOR_COGOPoints"),
                                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, pt.Item1),
                                        new TypedValue((int)DxfCode.ExtendedDataXCoordinate, pt.Item2)
                                                   );

                        btr.AppendEntity(br);
                        // The reference must be in the current space and known to the transaction
                        // before attributes can be appended to it.
                        tr.AddNewlyCreatedDBObject(br, true);

                        if (blkTabRec.HasAttributeDefinitions)
                        {
                            // For every reference, each AttributeDefinition in the block gets a
                            // matching AttributeReference placed through the reference's
                            // transform.
                            foreach (ObjectId id in blkTabRec)
                            {
                                DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                                if (obj.GetType() == typeof(AttributeDefinition))
                                {
                                    AttributeReference ar = new AttributeReference();
                                    ar.SetAttributeFromBlock((AttributeDefinition)obj, br.BlockTransform);


                                    // Tags are compared case-sensitively, and any other tag keeps
                                    // the default text copied from the definition. With precision
                                    // 2 the format becomes "{0:F2}", so Z = 12.3456 shows as
                                    // "12.35".
                                    if (ar.Tag == "ELEV") { ar.TextString = String.Format("{0:F" + prNumResult.Value.ToString() + "}", pt.Item2.Z); }
                                    else if (ar.Tag == "NUM") { ar.TextString = pt.Item1; }
                                    else if (ar.Tag == "DESC") { ar.TextString = pt.Item3; }
                                    ObjectId id1 = br.AttributeCollection.AppendAttribute(ar);
                                    tr.AddNewlyCreatedDBObject(ar, true);


                                }
                            }
                        }

                        progrMtr.MeterProgress();
                    }
                    progrMtr.Stop();
                }
                tr.Commit();
            }
        }

        [CommandMethod("BUILDTIN")]
        public static void Btin()
        {
            // An invalid license ends the command without a message.
            if (!BellaVan.LicenseManager.Instance.TestValid()) return;

            double xmin, xmax;

            Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;


            BtinDlg btinDlg = new BtinDlg();
            var dr = btinDlg.ShowDialog();
            if (dr == DialogResult.Cancel) return;

            // Only points whose Z lies within [min, max] inclusive are kept from selected
            // entities; file points bypass this test.
            double minz = btinDlg.min;
            double maxz = btinDlg.max;

            List<Point3d> ptList = new List<Point3d>();

            if (btinDlg.datfile)
            {
                PromptOpenFileOptions fileOptions = new PromptOpenFileOptions("Select file with points coordinate data");
                fileOptions.Filter = "All point data file formats (*.dat,*.txt,*.csv,*.xyz) |*.dat;*.txt;*.csv;*.xyz|Point data file (*.dat) |*.dat";
                PromptFileNameResult fileResult = ed.GetFileNameForOpen(fileOptions);
                if (fileResult.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Cancel)
                    return;

                // A file line may be split on a space, comma, semicolon or tab, unlike
                // INSERTPOINTS, which uses a single delimiter from its dialog.
                List<Tuple<String, Point3d, string>> ptdatList = ReadDATFile(fileResult.StringResult, btinDlg._format, new string[] { " ", ",", ";", "\t" });


                foreach (Tuple<String, Point3d, string> pt in ptdatList)
                {
                    ptList.Add(pt.Item2);
                }
            }
            else
            {
                // The dialog's filter string is matched against the entity type name (DXF code 0),
                // so only those types can be picked.
                TypedValue[] filList = new TypedValue[1] { new TypedValue((int)DxfCode.Start, btinDlg.filter) };

                PromptSelectionOptions selEntOpt = new PromptSelectionOptions();
                selEntOpt.MessageForAdding = "Select entities for triangulation";
                PromptSelectionResult selEntRes = ed.GetSelection(selEntOpt, new SelectionFilter(filList));

                if (selEntRes.Status == PromptStatus.Cancel || selEntRes.Status == PromptStatus.Error || selEntRes.Status == PromptStatus.None) return;

                // Extract the selection set.
                //
                SelectionSet set = selEntRes.Value;
                int ss = set.Count;
                ObjectId[] idArray = set.GetObjectIds();
                int index = 0;

                // Open the selection set for read
                //
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Entity ent;
                    // Step through selection set
                    //
                    foreach (ObjectId id in idArray)
                    {
                        // Open object for read
                        //
                        ent = (Entity)tr.GetObject(id, OpenMode.ForRead, false);
                        string entType = ent.GetType().ToString();
                        // The switch compares the exact runtime type name, so only DBPoint,
                        // BlockReference and Polyline3d contribute; any other selected type is
                        // ignored.
                        switch (entType)
                        {
                            case "Autodesk.AutoCAD.DatabaseServices.DBPoint":
                                DBPoint pt = ent as DBPoint;
                                Point3d ptp = pt.Position;
                                if (ptp.Z >= minz && ptp.Z <= maxz) ptList.Add(ptp);
                                break;

                            case "Autodesk.AutoCAD.DatabaseServices.BlockReference":
                                BlockReference br = ent as BlockReference;
                                Point3d brp = br.Position;
                                if (brp.Z >= minz && brp.Z <= maxz) ptList.Add(brp);
                                break;

                            case "Autodesk.AutoCAD.DatabaseServices.Polyline3d":
                                Polyline3d pl3d = ent as Polyline3d;
                                Point3dCollection plptCol = new Point3dCollection();
                                // The polyline's grip points are collected, and each one within
                                // the elevation range is added as a separate point.
                                pl3d.GetGripPoints(plptCol, new IntegerCollection(), new IntegerCollection());
                                for (int i = 0; i < plptCol.Count; i++)
                                {
                                    Point3d plp = plptCol[i];
                                    if (plp.Z >= minz && plp.Z <= maxz) ptList.Add(plp);
                                }
                                break;

                            default:
                                break;
                        }
                    }
                }


            }
            List<facecrlist> trng;
            // Triangulation returns the faces together with xmin and xmax, which the next step
            // uses to trim the result.
            Triangulation(ptList, out xmin, out xmax, out trng, true);

            // A face survives only when all three vertex X values lie strictly between xmin and
            // xmax. With xmin = 0 and xmax = 100, a face with a vertex at X = 0 is dropped.
            var trng_cut = from face in trng where face.Vertex1.X > xmin && face.Vertex2.X > xmin && face.Vertex3.X > xmin && face.Vertex1.X < xmax && face.Vertex2.X < xmax && face.Vertex3.X < xmax select face;
            trng = trng_cut.ToList();

            // The name stays empty unless the dialog returns OK; an empty name makes
            // CreateSurface3dFaces return an empty collection later on.
            string sName = "";
            SelectDesignItem selDsgnItem = new SelectDesignItem("ELRILOR_Surfaces", true);
            selDsgnItem.Text = "Surface name:";
            DialogResult dlgResult = ApplicationServices.Application.ShowModalDialog(null, selDsgnItem, true);

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // The lock is held from here through the prompts and writes below and is released on
            // both exits.
            DocumentLock dl = doc.LockDocument();

            if (dlgResult == DialogResult.OK)
            {
                sName = selDsgnItem.strResult;

                List<TypedValue> tvl = new List<TypedValue>();
                // Each face adds three points in order with codes 10, 11 and 12.
                // GetSurfaceFromXRecord reads them back purely by position, three at a time.
                foreach (facecrlist FaceCoors in trng)
                {
                    tvl.Add(new TypedValue((int)DxfCode.XCoordinate, FaceCoors.Vertex1));
                    tvl.Add(new TypedValue(11, FaceCoors.Vertex2));
                    tvl.Add(new TypedValue(12, FaceCoors.Vertex3));
                }
                ResultBuffer srfxrb = new ResultBuffer(tvl.ToArray());

                // The dictionary is checked or created before the xrecord is written under the
                // surface name.
                BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
                BellaVan.NOD.writeXRecord("ELRILOR_Surfaces", sName, srfxrb);

                srfxrb.Dispose();
            }
            else
            {
                // Open the database for write
                //
                Transaction tr = db.TransactionManager.StartOpenCloseTransaction();

                using (ProgressMeter progrMtr = new ProgressMeter())
                {
                    progrMtr.Start("Adding 3DFACEs");
                    progrMtr.SetLimit(trng.Count);
                    using (tr)
                    {

                        BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                        foreach (facecrlist face in trng)
                        {
                            // The four flags set the face's edge visibility, and all of them are
                            // set to true.
                            Face fc = new Face(face.Vertex1, face.Vertex2, face.Vertex3, true, true, true, true);
                            btr.AppendEntity(fc);
                            tr.AddNewlyCreatedDBObject(fc, true);
                            progrMtr.MeterProgress();
                        }
                        tr.Commit();

                    }
                    progrMtr.Stop();
                }
            }

            // The prompt defaults to No. Any status other than OK releases the lock and ends the
            // command.
            PromptKeywordOptions pkOpts = new PromptKeywordOptions("\nCreate 3dfaces from triangulation?");
            pkOpts.AppendKeywordsToMessage = true;

            pkOpts.Keywords.Add("Yes");
            pkOpts.Keywords.Add("No");
            pkOpts.Keywords.Default = "No";
            PromptResult pkRes = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.GetKeywords(pkOpts);

            if (pkRes.Status != PromptStatus.OK)
            {
                dl.Dispose();
                return;
            }

            if (pkRes.StringResult == "Yes")
            {
                // Faces are rebuilt from the stored xrecord rather than from trng, so this depends
                // on the surface having been saved under sName above.
                ObjectIdCollection srfFaceIds = CreateSurface3dFaces(sName);

                // The text "CS__Surface;Name=" plus the surface name becomes the group's
                // description.
                string gname = "CS__Surface;Name=" + sName;

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    DBDictionary gdict = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForWrite);
                    DatabaseServices.Group g = new DatabaseServices.Group(gname, true);
                    // Adding under "*" makes the group dictionary give the group an anonymous
                    // name, so repeated runs do not collide on a key.
                    gdict.SetAt("*", g);
                    g.Append(srfFaceIds);

                    string AppName = "ELRILOR__Surface";
                    AddRegAppTableRecord(AppName);
                    ResultBuffer rb = new ResultBuffer(
                                        new TypedValue(1001, AppName),
                                        new TypedValue(1000, sName)
                                    );
                    // The group is tagged with XData that repeats the surface name under the
                    // ELRILOR__Surface application name.
                    g.XData = rb;

                    tr.AddNewlyCreatedDBObject(g, true);

                    tr.Commit();
                }
            }

            dl.Dispose();
        }

        public static ObjectIdCollection CreateSurface3dFaces(string srfName)
        {
            ObjectIdCollection srfFaceIds = new ObjectIdCollection();
            // An empty name returns an empty collection without opening the database.
            if (srfName == "") return srfFaceIds;

            Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            // The stored triangles are drawn in their saved order, and each new face's id is
            // collected for the caller.
            List<facecrlist> trng = GetSurfaceFromXRecord(srfName);

            // Open the database for write
            //
            Transaction tr = db.TransactionManager.StartOpenCloseTransaction();

            using (ProgressMeter progrMtr = new ProgressMeter())
            {
                progrMtr.Start("Adding 3DFACEs from " + srfName + " surface!");
                progrMtr.SetLimit(trng.Count);
                using (tr)
                {

                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    foreach (facecrlist face in trng)
                    {
                        Face fc = new Face(face.Vertex1, face.Vertex2, face.Vertex3, true, true, true, true);
                        btr.AppendEntity(fc);
                        tr.AddNewlyCreatedDBObject(fc, true);
                        srfFaceIds.Add(fc.ObjectId);
                        progrMtr.MeterProgress();
                    }
                    tr.Commit();

                }
                progrMtr.Stop();
            }

            return srfFaceIds;
        }

        public static ObjectIdCollection CreateSurface3dFaces(string srfName, double max, double min)
        {
            ObjectIdCollection srfFaceIds = new ObjectIdCollection();
            if (srfName == "") return srfFaceIds;

            Database db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

            List<facecrlist> trngOri = GetSurfaceFromXRecord(srfName);
            // A surface with no stored faces returns an empty collection before any splitting is
            // done.
            if (trngOri.Count == 0) return srfFaceIds;

            List<CutEdge> secEdg;
            List<facecrlist> trngT;
            // The faces are passed through DivideSurfaceByElev at max, and that result is passed
            // again at min; only the second result is drawn. The cut edges are not used here.
            trngT = DivideSurfaceByElev(trngOri, max, out secEdg);
            List<facecrlist> trng = DivideSurfaceByElev(trngT, min, out secEdg);


            // Open the database for write
            //
            Transaction tr = db.TransactionManager.StartOpenCloseTransaction();

            using (ProgressMeter progrMtr = new ProgressMeter())
            {
                progrMtr.Start("Adding 3DFACEs from " + srfName + " surface!");
                progrMtr.SetLimit(trngOri.Count);
                using (tr)
                {

                    BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    foreach (facecrlist face in trng)
                    {
                        // A face is drawn only when all three vertex Z values lie within [min,
                        // max] inclusive. With min = 10 and max = 20, Z values 10, 15 and 20 pass,
                        // but 9.99 fails.
                        if ((face.Vertex1.Z <= max && face.Vertex1.Z >= min) &&
                            (face.Vertex2.Z <= max && face.Vertex2.Z >= min) &&
                            (face.Vertex3.Z <= max && face.Vertex3.Z >= min))
                        {
                            Face fc = new Face(face.Vertex1, face.Vertex2, face.Vertex3, true, true, true, true);
                            btr.AppendEntity(fc);
                            tr.AddNewlyCreatedDBObject(fc, true);
                            srfFaceIds.Add(fc.ObjectId);
                        }
                        progrMtr.MeterProgress();
                    }
                    tr.Commit();

                }
                progrMtr.Stop();
            }

            return srfFaceIds;
        }

        public static List<facecrlist> GetSurfaceFromXRecord(string srfName)
        {
            // The xrecord is read as a flat array of points, three per face, so its length must be
            // a multiple of three for the loop to stay in range.
            Autodesk.AutoCAD.DatabaseServices.TypedValue[] typVal = BellaVan.NOD.getXRecord("ELRILOR_Surfaces", srfName).AsArray();
            // These coefficients give the plane z = 0, which turns the 2D points from CsUtil.polar
            // back into 3D points.
            Plane p = new Plane(0.0, 0.0, 1.0, 0);

            List<facecrlist> trng = new List<facecrlist>();
            for (int i = 0; i < typVal.Length; i++)
            {
                Point3d v1 = (Point3d)typVal[i].Value;
                // Together with the loop's own increment, these two steps advance i by three per
                // face.
                i = i + 1;

                Point3d v2 = (Point3d)typVal[i].Value;
                i = i + 1;

                Point3d v3 = (Point3d)typVal[i].Value;

                facecrlist fc = new facecrlist();
                fc.Vertex1 = v1;
                fc.Vertex2 = v2;
                fc.Vertex3 = v3;

                // The midpoints of edges v1-v2 and v1-v3 are flattened to Z = 0 as the start
                // points of the two perpendicular bisectors.
                Point3d midp = new Point3d((0.5 * (v1.X + v2.X)), (0.5 * (v1.Y + v2.Y)), 0);
                Point3d midp1 = new Point3d((0.5 * (v1.X + v3.X)), (0.5 * (v1.Y + v3.Y)), 0);

                // A second point is placed 100 units from each midpoint at the edge angle plus 90
                // degrees, so each pair of points defines one bisector line.
                Point3d np = new Point3d(p, CsUtil.polar(midp, CsUtil.angle(v1, v2) + (Math.PI / 2.0), 100.0));
                Point3d np1 = new Point3d(p, CsUtil.polar(midp1, CsUtil.angle(v1, v3) + (Math.PI / 2.0), 100.0));

                // The bisectors meet at the circumcenter. For v1 (0,0), v2 (2,0) and v3 (0,2), the
                // bisectors x = 1 and y = 1 meet at (1,1). When no intersection comes back, the
                // center falls back to midp.
                fc.Center = CsUtil.inters2d(midp, np, midp1, np1) ?? midp;
                // The radius is measured from v1 to the center; in the example with all Z at 0,
                // this is about 1.414.
                fc.Radius = CsUtil.distance(v1, fc.Center);

                trng.Add(fc);
            }

            return trng;
        }
    }
}
