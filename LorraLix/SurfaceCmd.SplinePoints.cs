/*
 * Lets the user pick two 3DFACE entities and then any number of points. For each point it adds a
 * DBPoint at the point's X and Y, with a Z blended from the Z values that Pontri returns for the
 * point on the two faces. Before the loop, each face is reduced to the edge nearest its pick
 * point. Inside the loop, the point's plan distance to those two edges sets the blend, so a point
 * on one face's chosen edge takes that face's Z. Each point is written in its own committed
 * transaction, and the loop stops at the first prompt that does not return OK.
 */
using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using BellaVan;

namespace LorraLix {
    public partial class SurfaceCmd {
        [CommandMethod("SPLINEPTS")]
        public void PointsOnSpline() {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			Database acCurDb = HostApplicationServices.WorkingDatabase;
			Editor acDocEd = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
			PromptEntityOptions prOp = new PromptEntityOptions("\nPick triangle for FIRST plane definition");
            prOp.SetRejectMessage("\nSelected entity MUST be 3DFACE!\n");
            // The true argument accepts only the exact Face class, so the casts after Clone are to
            // the type that was picked.
            prOp.AddAllowedClass(typeof(Face), true);
            PromptEntityResult prRes = acDoc.Editor.GetEntity(prOp);
            // Cancelling either pick ends the command before any transaction starts.
            if (prRes.Status != PromptStatus.OK) return;

            // The pick point is kept to find which edge of this face the user clicked near.
            Point3d prPt1 = prRes.PickedPoint;
            ObjectId id1 = prRes.ObjectId;
                        
            prOp = new PromptEntityOptions("\nPick triangle for SECOND plane definition");
            prOp.SetRejectMessage("\nSelected entity MUST be 3DFACE!\n");
            prOp.AddAllowedClass(typeof(Face), true);
            prRes = acDoc.Editor.GetEntity(prOp);
            if (prRes.Status != PromptStatus.OK) return;

            Point3d prPt2 = prRes.PickedPoint;
            ObjectId id2 = prRes.ObjectId;

            Face tri1;
            Face tri2;
            // The faces are copied and the transaction is disposed without a commit. The copies'
            // vertices are used later, after it has ended.
            using (Transaction tr = acDoc.Database.TransactionManager.StartTransaction()) {
                tri1 = (Face)tr.GetObject(id1, OpenMode.ForRead).Clone();
                tri2 = (Face)tr.GetObject(id2, OpenMode.ForRead).Clone();
            }

            // Each distance runs from the pick point to the point inters2d returns for the edge
            // and a line through the pick point whose direction is the edge direction rotated 90
            // degrees about Z, which is the foot of the perpendicular in plan.
            double dist1_0 = CsUtil.Distance2d(prPt1, (CsUtil.inters2d(tri1.GetVertexAt(0), tri1.GetVertexAt(1), prPt1, prPt1.Add(tri1.GetVertexAt(0).GetVectorTo(tri1.GetVertexAt(1)).RotateBy(Math.PI / 2, Vector3d.ZAxis)), false).Value));
            double dist1_1 = CsUtil.Distance2d(prPt1, (CsUtil.inters2d(tri1.GetVertexAt(1), tri1.GetVertexAt(2), prPt1, prPt1.Add(tri1.GetVertexAt(1).GetVectorTo(tri1.GetVertexAt(2)).RotateBy(Math.PI / 2, Vector3d.ZAxis)), false).Value));
            double dist1_2 = CsUtil.Distance2d(prPt1, (CsUtil.inters2d(tri1.GetVertexAt(0), tri1.GetVertexAt(2), prPt1, prPt1.Add(tri1.GetVertexAt(0).GetVectorTo(tri1.GetVertexAt(2)).RotateBy(Math.PI / 2, Vector3d.ZAxis)), false).Value));
            double dist2_0 = CsUtil.Distance2d(prPt2, (CsUtil.inters2d(tri2.GetVertexAt(0), tri2.GetVertexAt(1), prPt2, prPt2.Add(tri2.GetVertexAt(0).GetVectorTo(tri2.GetVertexAt(1)).RotateBy(Math.PI / 2, Vector3d.ZAxis)), false).Value));
            double dist2_1 = CsUtil.Distance2d(prPt2, (CsUtil.inters2d(tri2.GetVertexAt(1), tri2.GetVertexAt(2), prPt2, prPt2.Add(tri2.GetVertexAt(1).GetVectorTo(tri2.GetVertexAt(2)).RotateBy(Math.PI / 2, Vector3d.ZAxis)), false).Value));
            double dist2_2 = CsUtil.Distance2d(prPt2, (CsUtil.inters2d(tri2.GetVertexAt(0), tri2.GetVertexAt(2), prPt2, prPt2.Add(tri2.GetVertexAt(0).GetVectorTo(tri2.GetVertexAt(2)).RotateBy(Math.PI / 2, Vector3d.ZAxis)), false).Value));

            Line lin1;
            Line lin2;
            // The strict comparisons take the edge with the smallest distance. If two distances
            // tie for the minimum, neither test holds and the edge from vertex 2 to vertex 0 is
            // used.
            if (dist1_0 < dist1_1 && dist1_0 < dist1_2) {
                lin1 = new Line(tri1.GetVertexAt(0), tri1.GetVertexAt(1));
            } else if (dist1_1 < dist1_0 && dist1_1 < dist1_2) {
                lin1 = new Line(tri1.GetVertexAt(1), tri1.GetVertexAt(2));
            } else {
                lin1 = new Line(tri1.GetVertexAt(2), tri1.GetVertexAt(0));
            }

            // The same nearest-edge rule is applied to the second face.
            if (dist2_0 < dist2_1 && dist2_0 < dist2_2) {
                lin2 = new Line(tri2.GetVertexAt(0), tri2.GetVertexAt(1));
            } else if (dist2_1 < dist2_0 && dist2_1 < dist2_2) {
                lin2 = new Line(tri2.GetVertexAt(1), tri2.GetVertexAt(2));
            } else {
                lin2 = new Line(tri2.GetVertexAt(2), tri2.GetVertexAt(0));
            }

            PromptPointOptions ptOp = new PromptPointOptions("\nPick point");
            // With AllowNone set, pressing Enter returns None rather than OK, which ends the loop
            // below.
            ptOp.AllowNone = true;
            PromptPointResult ptRes = acDoc.Editor.GetPoint(ptOp);
            while (ptRes.Status == PromptStatus.OK) {

                Point3d ptPt = ptRes.Value;

                Point3d? prj1 = Pontri(ptPt, tri1, false);
                Point3d? prj2 = Pontri(ptPt, tri2, false);
                // This uses the same perpendicular construction as the edge choice, now from the
                // picked point to each face's chosen edge.
                double dist1 = CsUtil.Distance2d(ptPt, (CsUtil.inters2d(lin1.StartPoint, lin1.EndPoint, ptPt, ptPt.Add(lin1.StartPoint.GetVectorTo(lin1.EndPoint).RotateBy(Math.PI / 2, Vector3d.ZAxis)), false).Value));
                double dist2 = CsUtil.Distance2d(ptPt, (CsUtil.inters2d(lin2.StartPoint, lin2.EndPoint, ptPt, ptPt.Add(lin2.StartPoint.GetVectorTo(lin2.EndPoint).RotateBy(Math.PI / 2, Vector3d.ZAxis)), false).Value));
                // The weights cross over: face 1's Z is multiplied by the weight of the distance
                // to edge 2, so the nearer edge's face dominates. For example, dist1 = 1 and dist2
                // = 2 give wgh1 = 1 and wgh2 ≈ 2.93, so Z ≈ (2.93·Z1 + Z2) / 3.93, about three
                // quarters of the way to Z1.
                double wgh1 = Math.Pow(dist1, 1.55);
                double wgh2 = Math.Pow(dist2, 1.55);

                // If either Pontri call returns no value, only a message is written and no DBPoint
                // is added.
                if (prj1.HasValue && prj2.HasValue) {
                    Point3d pt = new Point3d(ptPt.X, ptPt.Y, (prj1.Value.Z * wgh2 + prj2.Value.Z * wgh1) / (wgh1 + wgh2));
                    acDocEd.WriteMessage("\nPoint: {0:F3}, {1:F3}, {2:F3}", pt.X, pt.Y, pt.Z);

                    using (Transaction tr = acDoc.Database.TransactionManager.StartTransaction()) {
                        // CurrentSpaceId opens whichever space is active. Committing here keeps
                        // the point even if a later prompt is cancelled.
                        BlockTableRecord btr = (BlockTableRecord)tr.GetObject(acDoc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        DBPoint dp = new DBPoint(pt);
                        btr.AppendEntity(dp);
                        tr.AddNewlyCreatedDBObject(dp, true);
                        tr.Commit();
                    }
                }
                else acDocEd.WriteMessage("\nNo projection!");

                // The prompt repeats with the same options; any status other than OK, such as
                // Enter or Esc, leaves the loop.
                ptRes = acDoc.Editor.GetPoint(ptOp);
            }
        }
    }
}
