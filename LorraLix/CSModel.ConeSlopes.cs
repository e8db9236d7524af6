/*
 * Builds a conical slope surface that runs from a picked apex out to an existing terrain. The
 * terrain comes either from a surface stored in the drawing's named-object data or from 3DFACE
 * entities selected on screen. The user then picks an apex and the start and end points of a
 * counter-clockwise sweep. Rays fanned across the sweep carry a grade interpolated between the
 * start and end grades, and each ray is intersected with the terrain faces. The hit points become
 * a 3D polyline tagged with XData and, optionally, a fan of 3D faces around the apex.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using BellaVan;
using RalveTro;
using LorraLix;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using static LorraLix.SurfaceCmd;


namespace LorraLix
{
    public partial class CSModel
    {
        #region ConeSlopes

        [CommandMethod("CONESLOPES2SURFACE")]
        public void ConeSlopes2Terrain()
        {
            // When the license check fails, the command returns silently before any prompt is
            // shown.
            if (!LicenseManager.Instance.TestValid()) return;
            Database DB = HostApplicationServices.WorkingDatabase;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            List<facecrlist> faces = new List<facecrlist>();

            List<string> items = BellaVan.NOD.ListaOsovina("ELRILOR_Surfaces");
            // With no stored surfaces the command ends here, so on-screen 3DFACE selection is
            // reachable only when at least one stored surface exists.
            if (items.Count == 0) return;

            SelectDesignItem sg = new SelectDesignItem("ELRILOR_Surfaces", false);
            sg.Text = "Select surface";
            DialogResult result = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, sg, true);

            // Any dialog result other than OK, including cancel, falls back to picking 3DFACE
            // entities on screen.
            if (result == DialogResult.OK)
            {
                faces = GetSurfaceFromXRecord(sg.strResult);
            }
            else
            {
                doc.Editor.WriteMessage("\nSelect triangles on drawing...");
                ResultBuffer rb = new ResultBuffer();
                // The filter limits the selection to 3DFACE entities.
                rb.Add(new TypedValue((int)DxfCode.Start, "3DFACE"));
                SelectionFilter sf = new SelectionFilter(rb.AsArray());
                rb.Dispose();
                PromptSelectionResult psr = doc.Editor.GetSelection(sf);
                SelectionSet ss = psr.Value;
                // A cancelled or empty selection leaves the value null and ends the command.
                if (ss == null) return;
                faces = Facecrlists(doc, ss, true);
            }

            PromptPointOptions ppo = new PromptPointOptions("\nPick apex point for conical slope");
            PromptPointResult ppr = doc.Editor.GetPoint(ppo);
            if (ppr.Status != PromptStatus.OK) return;
            Point3d pp = ppr.Value;
            ppo = new PromptPointOptions("\nCCW CONVENTION ACTIVE!!!\nStarting point for conical slope");
            ppr = doc.Editor.GetPoint(ppo);
            if (ppr.Status != PromptStatus.OK) return;
            Point3d sp = ppr.Value;
            ppo = new PromptPointOptions("\nEnding point for conical slope");
            ppr = doc.Editor.GetPoint(ppo);
            if (ppr.Status != PromptStatus.OK) return;
            Point3d ep = ppr.Value;

            // Grades are measured from the apex to each picked point and are later interpolated
            // across the sweep. The two angles fix where the sweep starts and how far it turns.
            double c1 = CsUtil.grade3d(pp, sp);
            double c2 = CsUtil.grade3d(pp, ep);
            double radiart1 = CsUtil.angle(pp, sp);
            double radiart2 = CsUtil.angle(pp, ep);
            // The sweep is the normalized angle from the start direction to the end direction,
            // matching the counter-clockwise convention announced in the prompt.
            double radiart3 = CsUtil.NormalizeAngle(radiart2 - radiart1);
            // Sweep is split into 15-degree sectors (PI/12), truncated to whole steps. A 90-degree
            // sweep gives 6 steps and 7 rays. A sweep under 15 degrees still uses 1 step.
            double steps = Math.Max(1, (int)(radiart3 / (Math.PI / 12)));
            // Each ray is cast to three times the sum of the apex-to-start and apex-to-end
            // distances, so it reaches well past both picked points before the terrain is
            // searched.
            double d = 3 * (CsUtil.distance(pp, sp, false) + CsUtil.distance(pp, ep, false));
            
            PromptKeywordOptions pko = new PromptKeywordOptions("\nChoose output");
            pko.Keywords.Add("3dFaces");
            pko.Keywords.Add("3dPolylines");
            pko.AppendKeywordsToMessage = true;
            PromptResult pr1 = doc.Editor.GetKeywords(pko);
            if (pr1.Status != PromptStatus.OK) return;
            string says1 = pr1.StringResult;

            using (Transaction ta = DB.TransactionManager.StartOpenCloseTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)ta.GetObject(DB.CurrentSpaceId, OpenMode.ForWrite);

                List<Point3d> literalist = new List<Point3d>();
                List<Face> listface = new List<Face>();
                ObjectIdCollection coll = new ObjectIdCollection();

                // Runs steps + 1 times so both the start and end directions get a ray. For
                // example, with c1 = 0.5, c2 = 1.0 and steps = 6, at i = 3 the grade is 0.75 and
                // the ray ends d away at height pp.Z + 0.75 * d.
                for (int i = 0; i <= steps; i++)
                {
                    double c = c1 + ((double)i / steps * (c2 - c1));
                    Point2d tes = CsUtil.polar(pp, radiart1 + (i * (radiart3 / steps)), d);
                    Point3d dd = new Point3d(tes.X, tes.Y, pp.Z + (c * d));
                    Point3d? vb = Vector2Face(pp, dd, faces);
                    // A ray that misses every face contributes the apex itself, so the list always
                    // holds one point per ray and neighbouring entries stay aligned.
                    if (vb.HasValue) literalist.Add(vb.Value); else literalist.Add(pp);
                }


                if (says1 == "3dFaces")
                {
                    Point3d bc = literalist[0];
                    // Each face joins the apex with two neighbouring ray points, and bc carries
                    // the previous point forward, giving steps faces for steps + 1 points.
                    foreach (Point3d pppp in literalist.Skip(1))
                    {
                        Face ff = new Face(pp, bc, pppp, true, true, true, true);
                        btr.AppendEntity(ff);
                        ta.AddNewlyCreatedDBObject(ff, true);
                        coll.Add(ff.ObjectId);
                        listface.Add(ff);
                        
                        bc = pppp;
                    }
                }


                // The polyline is built in both output modes. The application name is registered
                // before any XData that references it is attached.
                PlanCommand.AddRegAppTableRecord("ELRILOR_FeatureLine");
                Polyline3d poly = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(literalist.ToArray()), false);
                btr.AppendEntity(poly);

#pragma warning disable CS0618 // Type or member is obsolete
                // The handle is read after the polyline is appended to the database.
                TypedValue[] acXtdataAlign11 = new TypedValue[3]
                    {
                        new TypedValue((int) DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
                        new TypedValue((int) DxfCode.ExtendedDataAsciiString, "SlopeLine"),
                            new TypedValue((int) DxfCode.ExtendedDataHandle, poly.Handle)
                    };
#pragma warning restore CS0618 // Type or member is obsolete

                // The XData marks the polyline as a SlopeLine and stores the polyline's own
                // handle.
                poly.XData = new ResultBuffer(acXtdataAlign11);

                ta.AddNewlyCreatedDBObject(poly, true);

                // Commit writes every appended entity. Leaving the using block without it would
                // discard them.
                ta.Commit();
            }
        }

        #endregion
    }
}
