/*
 * Rebuilds a surface model swept along a 3D polyline path. A cross-section made of profile lines
 * is carried along a chosen vertex range, and each pair of successive sections is joined by two
 * triangular faces. One 3D polyline is also built for each stored displacement point. Displacement
 * polylines tied to the old group handle are erased first, and their stored offsets are reused to
 * rebuild them along the recalculated path. The faces go into a new anonymous group whose xdata
 * records the source polyline, the vertex range, the orientation and every profile line, and each
 * new displacement polyline points back to that group through its own xdata. All erasures and
 * creations happen in one transaction that is committed at the end.
 */
using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;

using System.Collections.Generic;
using System.Linq;
using BellaVan;
using RalveTro;
using acApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;


namespace LorraLix
{
    public partial class MyPlugin
    {
        // -----------------------------------------------------------------------------------------------------------------------------------
        // USO INTERNO ************************************************************************************
        public static void RecalculateFtlineModel(Handle plHand, Handle handGroup, int startVtx, int endVtx, int ori, List<Line> lineList)
        {
            Document doc = acApp.DocumentManager.MdiActiveDocument;
            // Stays true until the first vertex has been processed; it suppresses faces on the
            // first section, which has no previous section, and lets that vertex bypass the
            // duplicate-point skip.
            bool bNoPresent = true;
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // Open the current space for write
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                // Gathers the ObjectId of every face created, later appended to the new group.
                var oidLateral = new ObjectIdCollection();

                // Get the selected line
                var vtx = new List<Point3d>();
                bool bClosed = false;
                ObjectId idPl = BellaVan.BellaVan.GetIdFromHandleString(plHand.ToString());
                Polyline3d plin = (Polyline3d)tr.GetObject(idPl, OpenMode.ForRead);
                bClosed = plin.Closed;
                int i = 0;
                // The index i counts every vertex, so startVtx and endVtx are zero-based
                // inclusive; for example startVtx 1 and endVtx 3 on a five-vertex polyline keeps
                // vertices 1, 2 and 3.
                foreach (var OID in plin)
                {
                    PolylineVertex3d vertex = tr.GetObject(OID, OpenMode.ForRead) as PolylineVertex3d;
                    double dist = plin.GetDistAtPoint(vertex.Position);
                    if (i >= startVtx && i <= endVtx)
                        vtx.Add(vertex.Position);
                    i++;
                    vertex.Close();
                }
                // With ori -1 the sweep walks from endVtx back to startVtx, so the offset side
                // flips relative to the polyline's own direction.
                if (ori == -1) vtx.Reverse();

                // Create selection for displacement lines to erase them
                var filterNotBnd = new SelectionFilter(new TypedValue[]
                {
                    new TypedValue((int)DxfCode.Start, "POLYLINE"),
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine")
                });
                // Searches the whole drawing of the active document for POLYLINE entities carrying
                // this application's xdata.
                var dispLinPSR = doc.Editor.SelectAll(filterNotBnd);

                // Store displaced vertex - first an entire line only for those of polylines which displacements were selected for erasing
                var displVtxLine = new Dictionary<Point3d, Handle>();
                // A failed or empty selection leaves displVtxLine empty, so no displacement
                // polylines are rebuilt.
                if (dispLinPSR.Status == PromptStatus.OK && dispLinPSR.Value.Count > 0)
                {
                    foreach (var oid in dispLinPSR.Value.GetObjectIds())
                    {
                        Polyline3d pL = tr.GetObject(oid, OpenMode.ForWrite) as Polyline3d;

                        // Get handle only if belongs to selected PL and delete displacement line
                        var dataDspl = pL.GetXDataForApplication("ELRILOR_FeatureLine");
                        if (dataDspl == null) continue;
                        var data = dataDspl.AsArray();
                        if (data.Length == 0) continue;
                        // Only lines whose second xdata item is a handle equal to handGroup belong
                        // to this model; the third item is a point holding displacement X, Y and
                        // orientation in Z, as written at the end of this method. Matched lines
                        // must carry distinct points, since Dictionary.Add throws on a repeated
                        // key.
                        if (data.Length > 1 && data[1].TypeCode == (int)DxfCode.ExtendedDataHandle && (string)data[1].Value == handGroup.ToString())
                        {
                            displVtxLine.Add((Point3d)data[2].Value, pL.Handle);
                            pL.Erase();
                        }
                    }
                }

                // Displaced vertex along polyline path at line length distances (required in orientation of original polyline)
                List<Point3d> vDispl = displVtxLine.Select(s => s.Key).ToList();

                // Create two new faces for every line of every segment
                int ptCount = 0;
                // lMain holds, per index of lineList, the previous section's line; the copy only
                // sizes it, because every entry is replaced on the first vertex before any face is
                // built.
                List<Line> lMain = new List<Line>(lineList); //all the lines are stored in the LineList, including those not defining the FeatureLine path
                // One point list per displacement, each receiving one point per processed vertex.
                List<List<Point3d>> ptDispl = new List<List<Point3d>>(vDispl.Count);

                //Closing line - adjustment for polylines
                if (plin.Closed) vtx.Add(vtx.First());

                // Starting from the last vertex means the first pass compares against it, but
                // bNoPresent keeps the first vertex from being skipped even when a closed path
                // ends on it.
                Point3d plPtLast = vtx.Last();
                foreach (var pt in vtx)
                {
                    double locScaleFactor = 1;
                    // A vertex within 0.0001 of the previous processed vertex is skipped, yet
                    // ptCount still advances so it stays a valid index into vtx for neighbour
                    // lookups.
                    if (pt.DistanceTo(plPtLast) < 0.0001 && !bNoPresent)
                    {
                        ptCount++;
                        continue;
                    }

                    // Get displacement line vector
                    Vector3d vDir, vDir1, vDir2;
                    double angle;

                    if (!(ptCount == vtx.Count - 1))//Last not closing vertex
                    {
                        if (ptCount != 0) //Middle vertex
                        {
                            Point3d ptPrev = vtx[ptCount - 1];
                            vDir1 = ptPrev.GetVectorTo(pt).GetNormal();
                            vDir2 = pt.GetVectorTo(vtx[ptCount + 1]).GetNormal();
                            // Bisector of incoming and outgoing directions, flattened to XY, while
                            // the angle uses the full 3D directions. Example: east then north
                            // gives vDir1 (1,0,0), vDir2 (0,1,0), bisector along (1,1,0), angle
                            // 90°, cos 45° ≈ 0.7071, factor ≈ 1.414, so an offset of 2 becomes
                            // 2.83 and lies 2 from each segment.
                            vDir = new Vector3d(vDir1.X + vDir2.X, vDir1.Y + vDir2.Y, 0).GetNormal();
                            angle = vDir1.GetAngleTo(vDir2);
                            locScaleFactor = 1 / Math.Cos(0.5 * angle); //cosine of half the angle between two segments
                        }
                        else //(ptCount == 0) //First vertex
                        {
                            vDir = pt.GetVectorTo(vtx[ptCount + 1]).GetNormal();
                            if (!plin.Closed)
                            {
                                //If not closed take the horizontal direction of the initial segment for the vertex offset
                                vDir = new Vector3d(vDir.X, vDir.Y, 0).GetNormal();
                            }
                            else
                            {
                                // On a closed path the last entry of vtx is the appended copy of
                                // the first vertex, so Count-2 is the last real vertex; negating
                                // the vector towards it gives the incoming direction.
                                var direntang = pt.GetVectorTo(vtx[vtx.Count - 2]);
                                direntang = direntang.GetNormal();
                                vDir1 = direntang.Negate();
                                vDir2 = vDir;
                                var v = new Vector3d(vDir1.X + vDir2.X, vDir1.Y + vDir2.Y, 0);
                                vDir = v.GetNormal();
                                locScaleFactor = 1 / Math.Cos(0.5 * vDir1.GetAngleTo(vDir2));
                            }
                        }
                    }
                    else //Last closing vertex
                    {
                        Point3d ptPrev = vtx[ptCount - 1];
                        vDir = ptPrev.GetVectorTo(pt).GetNormal();
                        if (!plin.Closed)
                        {
                            //If not closed take the horizontal direction of the final segment for the vertex offset
                            vDir = new Vector3d(vDir.X, vDir.Y, 0).GetNormal();
                        }
                        else
                        {
                            //We already added first
                            var v1 = pt.GetVectorTo(vtx[1]);
                            vDir1 = v1.GetNormal();
                            vDir2 = vDir;
                            var v = new Vector3d(vDir1.X + vDir2.X, vDir1.Y + vDir2.Y, 0);
                            vDir = v.GetNormal();
                            locScaleFactor = 1 / Math.Cos(0.5 * vDir1.GetAngleTo(vDir2));
                        }

                    }

                    int j = 0;

                    // for polylines, the location specified in the user interface need to be adjusted in scale
                    foreach (var li in lineList)
                    {
                        // Only the sideways offset X gets the miter scale; the height Y is applied
                        // unchanged.
                        double colSt = li.StartPoint.X * locScaleFactor;
                        double rowSt = li.StartPoint.Y;
                        double colEn = li.EndPoint.X * locScaleFactor;
                        double rowEn = li.EndPoint.Y;

                        // Hardcoded calculation of displaced points for line - replace for every vertex
                        var p1a = pt.Add(vDir.RotateBy(-0.5 * Math.PI, Vector3d.ZAxis).MultiplyBy(colSt))
                            .Add(Vector3d.ZAxis.MultiplyBy(rowSt));
                        var p1b = pt.Add(vDir.RotateBy(-0.5 * Math.PI, Vector3d.ZAxis).MultiplyBy(colEn))
                            .Add(Vector3d.ZAxis.MultiplyBy(rowEn));

                        if (!bNoPresent)
                        {
                            //Create faces for lateral surfaces
                            Point3d p0a = lMain[j].StartPoint;
                            Point3d p0b = lMain[j].EndPoint;
                            // The two triangles (fourth corner repeating the third) split the quad
                            // p0a, p0b, p1b, p1a along the diagonal p0a–p1b; the false edge flags
                            // hide that shared diagonal in both faces.
                            var f = new Face(p0a, p0b, p1b, p1b, true, true, true, false)
                            {
                                Layer = lineList[j].Layer,
                                Color = lineList[j].Color
                            };

                            btr.AppendEntity(f);
                            tr.AddNewlyCreatedDBObject(f, true);
                            oidLateral.Add(f.ObjectId);

                            f = new Face(p1a, p1b, p0a, p0a, true, false, true, true)
                            {
                                Layer = lineList[j].Layer,
                                Color = lineList[j].Color
                            };

                            btr.AppendEntity(f);
                            tr.AddNewlyCreatedDBObject(f, true);
                            oidLateral.Add(f.ObjectId);
                        }

                        //Create lines for upper surface modification
                        lMain[j] = new Line(p1a, p1b);
                        j++;
                    }

                    for (var k = 0; k < vDispl.Count; k++)
                    {
                        Point3d pDispl = vDispl[k];

                        //Create a list for each displaced vertex
                        if (ptDispl.Count <= k) ptDispl.Add(new List<Point3d>());
                        List<Point3d> ptDis = ptDispl[k];

                        // Same perpendicular and miter scaling as the profile lines, giving one
                        // point per displacement at this vertex.
                        Point3d p1a = pt.Add(vDir.RotateBy(-0.5 * Math.PI, Vector3d.ZAxis).MultiplyBy(pDispl.X * locScaleFactor))
                            .Add(Vector3d.ZAxis.MultiplyBy(pDispl.Y));
                        ptDis.Add(p1a);
                    }

                    // From here on, later vertices build faces and are checked for duplicates.
                    bNoPresent = false;
                    plPtLast = pt; //for closed PlineComp, we only add one
                    ptCount++;
                }

                // create a group for the surfaces and associate it to the FeaturelinLine
                string gName = "CS__FeaturelineModel;";
                var groupDict = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                // gName is only the description; the dictionary key "*" makes AutoCAD assign a
                // unique anonymous group name, so repeated runs do not collide.
                var GVHModGroup = new Group(gName, true);
                groupDict.SetAt("*", GVHModGroup);
                GVHModGroup.Append(oidLateral);
                tr.AddNewlyCreatedDBObject(GVHModGroup, true);

                //Associate group to Featureline

                RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_FeaturelineSurface");
                var appName1 = "ELRILOR_FeaturelineSurface";

                ResultBuffer xData;
                var xDataList = new List<TypedValue>();
                xDataList.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appName1));
                xDataList.Add(new TypedValue((int)DxfCode.ExtendedDataHandle, plin.Handle));
                // Three integers are packed into one point: startVtx 2, endVtx 5, ori -1 is stored
                // as (2, 5, -1).
                xDataList.Add(new TypedValue((int)DxfCode.ExtendedDataWorldXCoordinate, new Point3d(startVtx, endVtx, ori)));
                // c = ori flips the sign of X: with ori -1, a profile line from (1.5, 0.2) to (3,
                // 0.2) on layer A with colour index 1 is stored as
                // "-1.500;0.200;-3.000;0.200;A;1".
                int c = ori;
                foreach (Line li in lineList)
                {
                    xDataList.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString,
                                                    String.Format("{0:F3};{1:F3};{2:F3};{3:F3};{4};{5}",
                                                        c * li.StartPoint.X, li.StartPoint.Y, c * li.EndPoint.X, li.EndPoint.Y, li.Layer, li.ColorIndex)));
                }
                xData = new ResultBuffer(xDataList.ToArray());
                GVHModGroup.XData = xData;
                xData.Dispose();


                // Finally, associate Featureline path
                var selFaces = new TypedValue[]
                {
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
                    new TypedValue((int)DxfCode.ExtendedDataHandle, GVHModGroup.Handle)
                };

                int verC = 0;
                // verC pairs each point list with the vDispl entry of the same index.
                foreach (var coordList in ptDispl)
                {
                    var plineOut = new Polyline3d(Poly3dType.SimplePoly, new Point3dCollection(coordList.ToArray()), false);
                    btr.AppendEntity(plineOut);
                    tr.AddNewlyCreatedDBObject(plineOut, true);

                    // Stores displacement and orientation
                    var xVert = new TypedValue[]
                    {
                        new TypedValue((int)DxfCode.ExtendedDataWorldXCoordinate, new Point3d(vDispl[verC].X, vDispl[verC].Y, ori))
                    };

                    // Record the exchange of handles between the erased and the new displacement line
                    Handle hFtLinTarget;
                    // The key is rebuilt with Z = ori, so it matches only an erased line stored
                    // with the current orientation; a stored (0.5, 1, 1) looked up with ori -1
                    // becomes (0.5, 1, -1) and no handle pair is recorded.
                    if (displVtxLine.TryGetValue((Point3d)xVert[0].Value, out hFtLinTarget))
                    {

                        // Records the erased line's handle followed by its replacement's handle.
                        CSModel._handExchange.Add(new Tuple<int, Handle, Handle>(0, hFtLinTarget, plineOut.Handle));
                    }
                    // Writes the layout read back on the next call: app name, group handle, then
                    // displacement point.
                    plineOut.XData = new ResultBuffer(
                            selFaces.Concat(xVert).ToArray()
                        );

                    verC++;

                }

                // An exception before this point discards every erasure and creation made in the
                // transaction.
                tr.Commit();
            }

            // Clears the pickfirst selection after the transaction has closed.
            doc.Editor.SetImpliedSelection(new ObjectId[0]);

        }


    }
}
