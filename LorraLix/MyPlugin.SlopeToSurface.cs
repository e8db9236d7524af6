/*
 * Rebuilds the earthwork slope beside part of a 3D feature line, and refreshes saved feature-line
 * model groups. RecalculateSlopeToSurface parses the fill and cut pairs and asks CSModel for slope
 * point groups down to a named surface. In one open-close transaction it then draws the toe
 * polyline, a strip of triangular 3D faces between each pair of neighbouring groups, tick lines
 * and cross slope lines, and tags them with extended data linking back to the source polyline and
 * the face group. UpdateFtlineModelGroups finds model groups whose stored handle is the old
 * feature line, erases their faces and group, and passes the stored range, side and sections to
 * RecalculateFtlineModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using BellaVan;
using RalveTro;

namespace LorraLix
{
    #region Commands

    public partial class MyPlugin : IExtensionApplication
    {
        /// <summary>
        /// Regenerates slope faces for vertices startVtx to endVtx, inclusive and counted in vertex
        /// order, of the Polyline3d with handle plHand. Side 1 selects "Right" and any other value
        /// "Left". Each fills and cuts entry must look like "a:b", with both parts readable by
        /// double.Parse in the current culture. Each array needs at least one entry, or the Remove
        /// of the trailing separator below throws.
        /// </summary>
        public static void RecalculateSlopeToSurface(
            Handle plHand,
            int startVtx,
            int endVtx,
            int side,
            string[] fills,
            string[] cuts,
            string srfName)
        {
            Document activeDoc = Application.DocumentManager.MdiActiveDocument;
            // raw holds the fill pairs and scv the cut pairs, one row per string: column 0 is the
            // text before the first colon and column 1 the text after it.
            double[,] raw = new double[fills.Length, 2], scv = new double[cuts.Length, 2];
            string fillString = "", cutString = "";

            int count = 0;
            foreach (string s in fills)
            {
                fillString += s + ";";
                // For "1.5:2" the row becomes {1.5, 2}. Text after a second colon is ignored, and
                // an entry with no colon throws at index 1.
                raw[count, 0] = double.Parse(s.Split(':')[0]);
                raw[count, 1] = double.Parse(s.Split(':')[1]);
                count++;
            }

            // Drops the final ';', so fills ["1:2", "1.5:3"] become "1:2;1.5:3", the form stored
            // after "F:" in the face group's extended data.
            fillString = fillString.Remove(fillString.Length - 1, 1);
            count = 0;
            foreach (string s in cuts)
            {
                cutString += s + ";";
                scv[count, 0] = double.Parse(s.Split(':')[0]);
                scv[count, 1] = double.Parse(s.Split(':')[1]);
                count++;
            }

            // The same trimming for the cut list, which is stored after "C:".
            cutString = cutString.Remove(cutString.Length - 1, 1);

            //Updating earthwork model
            List<Point3d> pointsForUpdating = new List<Point3d>();
            bool isClosed = false;
            using (Transaction transaction = activeDoc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr =
                    transaction.GetObject(activeDoc.Database.CurrentSpaceId, OpenMode.ForRead) as
                        BlockTableRecord;
                ObjectId objId = BellaVan.BellaVan.GetIdFromHandleString(plHand.ToString());
                Polyline3d polyline = transaction.GetObject(objId, OpenMode.ForRead) as Polyline3d;
                isClosed = polyline.Closed;
                int ctr = 0;
                // Vertex ids are enumerated in order, so ctr is the vertex index. With startVtx 2
                // and endVtx 4, the third, fourth and fifth vertex positions are kept.
                foreach (ObjectId item in polyline)
                {
                    PolylineVertex3d pVert =
                        transaction.GetObject(item, OpenMode.ForRead) as PolylineVertex3d;
                    double distance = polyline.GetDistAtPoint(pVert.Position);
                    if (ctr >= startVtx &&
                        ctr <= endVtx)
                    {
                        pointsForUpdating.Add(pVert.Position);
                    }

                    ctr++;
                    pVert.Close();
                }

                // Only reads happen here. pointsForUpdating holds Point3d values, which are
                // structs, so they stay usable after the transaction ends.
                transaction.Commit();
            }

            // Loads the stored triangles of the surface named srfName. They feed both the
            // zero-slope point step and the slope search.
            List<SurfaceCmd.facecrlist> srfc = SurfaceCmd.GetSurfaceFromXRecord(srfName);

            // The list is passed by ref, so it may be extended or replaced before the slope search
            // reads it.
            CSModel.AddZeroSlopePoints(ref pointsForUpdating, srfc);

            string sideStr = side == 1 ? "Right" : "Left";
            List<List<Point3d>> groups = new List<List<Point3d>>();
            // groups is filled by ref with one point list per slope profile. The code below takes
            // each list's last point as its toe and walks the profiles index by index from 0.
            CSModel.FindSlopePoints(srfc, pointsForUpdating, false, true, sideStr, raw, scv, ref groups);

            // Everything drawn from here on goes through this single open-close transaction.
            Transaction trans = activeDoc.Database.TransactionManager.StartOpenCloseTransaction();
            using (ProgressMeter pm = new ProgressMeter())
            {
                pm.Start("Contructing slopes...");
                // The meter advances once per stitched pair, so n groups move it n-1 times.
                pm.SetLimit(groups.Count);

                using (trans)
                {
                    BlockTableRecord btr =
                        trans.GetObject(
                            activeDoc.Database.CurrentSpaceId,
                            OpenMode.ForWrite) as
                            BlockTableRecord;

                    // listList[i] collects the cross lines at profile index i + 1 from every pair
                    // of groups. The capacity, the larger of the fill and cut row counts, is only
                    // a sizing hint.
                    List<List<Line>> listList =
                        new List<List<Line>>(Math.Max(raw.GetLength(0), scv.GetLength(0)));

                    List<Line> bazniSlojevi = new List<Line>();
                    List<Point3d> pointList = new List<Point3d>();
                    List<Face> slpFaces = new List<Face>();
                    ObjectIdCollection faceIds = new ObjectIdCollection();
                    ObjectIdCollection idCollLines = new ObjectIdCollection();
                    Point3dCollection firstVtxCollection = new Point3dCollection();

                    count = 0;
                    // The last point of every group, in group order, becomes a vertex of the toe
                    // polyline.
                    foreach (var mlist in groups)
                    {
                        Point3d firstPoint = mlist.Last();
                        firstVtxCollection.Add(firstPoint);

                        count++;
                    }

                    // The toe polyline is open and is built before the strip loop consumes groups.
                    // Its id is kept so it can be reopened for writing when its extended data is
                    // set.
                    Polyline3d plizi = new Polyline3d(Poly3dType.SimplePoly, firstVtxCollection, false);
                    ObjectId plid = btr.AppendEntity(plizi);
                    trans.AddNewlyCreatedDBObject(plizi, true);

                    // Each pass stitches groups[0] to groups[1] and then drops groups[0]. So n
                    // groups give n-1 strips, and one group is left afterwards.
                    while (groups.Count > 1)
                    {
                        List<Point3d> first = groups[0], second = groups[1];
                        pointList.Add(first.Last());

                        // The strip has max-1 segments. Where one profile is shorter, its last
                        // point becomes the fan apex for the rest of the longer profile.
                        int max = Math.Max(first.Count, second.Count);
                        int i = 0;
                        while (i + 1 < max)
                        {
                            // Example: first with 4 points and second with 2 gives i = 0, 1, 2. At
                            // i = 0 both have index 1, so two triangles are made. At i = 1 and 2
                            // the next branch fans first[1..3] to second[1].
                            if (i + 1 < first.Count &&
                                i + 1 < second.Count)
                            {
                                Point3d fMin = first[i], fMax = first[i + 1], sMin = second[i], sMax = second[i + 1];
                                // The three-point Face repeats the third point as the fourth
                                // vertex. The flags hide the edge fMax–sMin here and in the
                                // companion triangle below, so the shared diagonal of the quad is
                                // not drawn.
                                Face shpFace = new Face(
                                    fMin,
                                    fMax,
                                    sMin, true,
                                    false,
                                    true, true);

                                // Colour index 32 marks a segment whose next point is higher along
                                // this profile; a level or lower segment gets 74.
                                shpFace.ColorIndex = fMax.Z > fMin.Z ? 32 : 74;
                                btr.AppendEntity(shpFace);
                                trans.AddNewlyCreatedDBObject(shpFace, true);
                                faceIds.Add(shpFace.ObjectId);
                                slpFaces.Add(shpFace);

                                shpFace = new Face(
                                    sMin,
                                    sMax,
                                    fMax, true, true,
                                    true,
                                    false);

                                // The second triangle is coloured by the second profile's own
                                // rise, so the two halves of a quad can differ.
                                shpFace.ColorIndex = sMax.Z > sMin.Z ? 32 : 74;
                                btr.AppendEntity(shpFace);
                                trans.AddNewlyCreatedDBObject(shpFace, true);
                                faceIds.Add(shpFace.ObjectId);
                                slpFaces.Add(shpFace);
                            }
                            else if (i + 1 < first.Count)
                            {
                                var fMin = first[i];
                                var fMax = first[i + 1];
                                var sminfmin = second.Last();
                                var sMin = sminfmin;
                                Face shpFace = new Face(
                                    fMin,
                                    fMax,
                                    sMin, true,
                                    true, true,
                                    true);
                                shpFace.ColorIndex = fMax.Z > fMin.Z ? 32 : 74;

                                btr.AppendEntity(shpFace);
                                trans.AddNewlyCreatedDBObject(shpFace, true);
                                faceIds.Add(shpFace.ObjectId);
                                slpFaces.Add(shpFace);
                            }
                            else
                            {
                                // The first profile has run out. Its last point is the apex, and
                                // second[i]–second[i+1] forms the base, coloured by the second
                                // profile's rise.
                                var smaxminf = first.Last();
                                var sMax = smaxminf;
                                var sMin = second[i];
                                var sMax1 = second[i + 1];

                                Face shpFace = new Face(
                                    sMin,
                                    sMax1,
                                    smaxminf,
                                    true, true,
                                    true,
                                    true);

                                shpFace.ColorIndex = sMax1.Z > sMin.Z ? 32 : 74;

                                btr.AppendEntity(shpFace);
                                trans.AddNewlyCreatedDBObject(shpFace, true);
                                faceIds.Add(shpFace.ObjectId);
                                slpFaces.Add(shpFace);
                            }


                            i++;
                        }


                        // A second pass over the same index range builds the cross line and ticks
                        // between the two profiles at each index.
                        i = 0;
                        var isFirst = true;
                        var db = activeDoc.Database;
                        // offset, dist and lineWidth are passed unchanged to CSModel.Tikovi on
                        // every call.
                        int offset = 7;
                        int dist = 1000;
                        double lineWidth = 0.2;

                        while (i + 1 < max)
                        {
                            List<Line> currentList;
                            // The first pair creates the list for each index, and later pairs
                            // append to the list at the same index. Each entry ends with one line
                            // per pair that reaches that depth.
                            if (listList.Count > i)
                            {
                                currentList = listList[i];
                            }
                            else
                            {
                                currentList = new List<Line>();
                                listList.Add(currentList);
                            }

                            if (i == 0)
                            {
                                // bazniSlojevi receives the line joining the two profiles' index-0
                                // points, once per pair.
                                var bl = new Line(first[0], second[0]);
                                bazniSlojevi.Add(bl);
                            }

                            if (i + 1 < first.Count &&
                                i + 1 < second.Count)
                            {
                                var start1 = first[i + 1];
                                var end1 = second[i + 1];
                                if (isFirst)
                                {
                                    var start2 = first[i];
                                    var end2 = second[i];
                                    // Tikovi takes the end points by ref and adds tick line ids to
                                    // idCollLines. The line appended next uses the points as
                                    // Tikovi leaves them.
                                    CSModel.Tikovi(offset, db, btr, ref start1, ref end1, ref start2, ref end2, dist,
                                        lineWidth,
                                        ref idCollLines);
                                }

                                currentList.Add(new Line(start1, end1));
                            }
                            else if (i + 1 < first.Count)
                            {
                                var start1 = first[i + 1];
                                var end1 = second.Last();
                                if (isFirst)
                                {
                                    var start2 = first[i];
                                    var end2 = end1;
                                    // The second profile has no point at i + 1, so second.Last()
                                    // fills both end slots, and the ref arguments go in a
                                    // different order than in the paired case.
                                    CSModel.
                                        Tikovi(offset, db, btr, ref start1, ref end2, ref start2, ref end1, dist,
                                            lineWidth,
                                            ref idCollLines);
                                }

                                currentList.Add(new Line(start1, end1));
                            }
                            else
                            {
                                // When the first profile is shorter, its last point is the fixed
                                // start of every remaining cross line.
                                var start1 = first.Last();
                                var end1 = second[i + 1];
                                if (isFirst)
                                {
                                    var start2 = start1;
                                    var end2 = second[i];

                                    CSModel.
                                        Tikovi(offset, db, btr, ref start2, ref end1, ref start1, ref end2, dist,
                                            lineWidth,
                                            ref idCollLines);
                                }

                                currentList.Add(new Line(start1, end1));
                            }

                            listList[i] = currentList;
                            i++;
                        }

                        // Dropping the head makes the old second group the next pass's first, so
                        // each inner group is stitched to both neighbours.
                        groups.RemoveAt(0);
                        pm.MeterProgress();
                    }

                    trans.Commit();

                    // model stays the zero handle when no faces were made. It is still written
                    // into the toe line and the tick group's extended data.
                    var model = new Handle(0);
                    if (faceIds.Count > 0)
                    {
                        // The application name must be registered before extended data under it
                        // can be attached to the group.
                        PlanCommand.AddRegAppTableRecord("ELRILOR_FeaturelineSurface");
                        var fltDesc = "ELRILOR_FeaturelineSurface";
                        //Face group
                        List<TypedValue> tvslp = new List<TypedValue>();
                        tvslp.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, fltDesc));
                        tvslp.Add(new TypedValue((int)DxfCode.ExtendedDataHandle, plHand));
                        // The vertex range and side are packed into one point: X = startVtx, Y =
                        // endVtx, Z = side. UpdateFtlineModelGroups reads the point at index 2
                        // back the same way.
                        tvslp.Add(new TypedValue((int)DxfCode.ExtendedDataXCoordinate,
                            new Point3d(startVtx, endVtx, side)));
                        tvslp.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, "F:" + fillString));
                        tvslp.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, "C:" + cutString));

                        tvslp.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString,
                            srfName));

                        var desSlp = $"CS__SlopeSurface;Surface={srfName};Side={sideStr}";
                        DBDictionary groupsSlp =
                            (DBDictionary)trans.GetObject(activeDoc.Database.GroupDictionaryId, OpenMode.ForWrite);
                        // The group is created selectable. Key "*" makes the dictionary give it an
                        // anonymous unique name, and the description carries the surface and side.
                        Group groupFaceSlp = new Group(desSlp, true);
                        ObjectId entIdLocalSlp = groupsSlp.SetAt("*", groupFaceSlp);
                        groupFaceSlp.Append(faceIds);

                        groupFaceSlp.XData = new ResultBuffer(tvslp.ToArray());

                        trans.AddNewlyCreatedDBObject(groupFaceSlp, true);
                        trans.Commit();
                        // The face group's handle becomes the link written into the toe line and
                        // the tick group.
                        model = ((DBObject)groupFaceSlp).Handle;
                    }

                    // FindSlopePoints must have produced at least one group for index 0 to exist
                    // here.
                    pointList.Add(groups[0].Last());

                    //Style the toe line
                    plizi = trans.GetObject(plid, OpenMode.ForWrite) as Polyline3d;
                    // The toe line records the source polyline handle, the role "SlopeToeLine" and
                    // the face group handle.
                    var tvsl = new TypedValue[]
                    {
                        new TypedValue((int)DxfCode.ExtendedDataRegAppName,
                            "ELRILOR_FeatureLine"),
                        new TypedValue((int)DxfCode.ExtendedDataHandle,
                            plHand),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString,
                            "SlopeToeLine"),
                        new TypedValue((int)DxfCode.ExtendedDataHandle,
                            model)
                    };

                    ResultBuffer rbsl = new ResultBuffer(tvsl);
                    plizi.XData = rbsl;

                    //Joining ticks into group
                    PlanCommand.AddRegAppTableRecord("ELRILOR_SlopeTickLines");

                    // The tick group stores only the face group handle, which ties the ticks to
                    // their slope surface.
                    var typedValues2 = new TypedValue[]
                    {
                        new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_SlopeTickLines"),
                        new TypedValue((int)DxfCode.ExtendedDataHandle, model)
                    };


                    var desL = "CS__SlopeTicks";

                    DBDictionary groups1 =
                        (DBDictionary)trans.GetObject(activeDoc.Database.GroupDictionaryId, OpenMode.ForWrite);
                    Group groupLines = new Group(desL, true);
                    // Key "*" again gives the tick group an anonymous unique name.
                    groups1.SetAt("*", groupLines);
                    groupLines.Append(idCollLines);
                    groupLines.XData = new ResultBuffer(typedValues2);
                    trans.AddNewlyCreatedDBObject(groupLines, true);
                    trans.Commit();


                    PlanCommand.AddRegAppTableRecord("ELRILOR_FeatureLine");
                    // SurfaceCmd.GroupPoly3D turns each index's cross lines into 3D polylines.
                    // They are tagged "SlopeLine" with the source handle and added to the current
                    // space.
                    foreach (List<Line> el in listList)
                    {
                        btr = trans.GetObject(
                            activeDoc.Database.CurrentSpaceId, OpenMode.ForWrite) as
                            BlockTableRecord;
                        var list = SurfaceCmd.GroupPoly3D(el);

                        var xdata = new TypedValue[]
                        {
                            new TypedValue((int)DxfCode.ExtendedDataRegAppName,
                                "ELRILOR_FeatureLine"),
                            new TypedValue((int)DxfCode.ExtendedDataHandle,
                                plHand),
                            new TypedValue((int)DxfCode.ExtendedDataAsciiString,
                                "SlopeLine")
                        };

                        foreach (Polyline3d polyline3d in list)
                        {
                            // A new ResultBuffer is built for each polyline from the shared
                            // TypedValue array.
                            polyline3d.XData = new ResultBuffer(xdata);
                            btr.AppendEntity(polyline3d);

                            trans.AddNewlyCreatedDBObject(polyline3d, true);
                        }
                    }

                    trans.Commit();
                }

                pm.Stop();
            }
        }

        /// <summary>
        /// Replaces every feature-line model group whose stored handle equals hOld. Its faces and
        /// the group are erased, then RecalculateFtlineModel runs with hNew, the old group's
        /// handle, the stored range and side, and the stored section lines. If no candidate group
        /// exists, it returns before committing.
        /// </summary>
        public static void UpdateFtlineModelGroups(Handle hOld, Handle hNew)
        {
            //Update of the group 
            Document activeDoc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction trans = activeDoc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr =
                    trans.GetObject(activeDoc.Database.CurrentSpaceId, OpenMode.ForRead) as
                        BlockTableRecord;

                DBDictionary groupsDict =
                    (DBDictionary)trans.GetObject(activeDoc.Database.GroupDictionaryId, OpenMode.ForRead);

                List<Group> oldGroups = new List<Group>();
                foreach (DBDictionaryEntry item in groupsDict)
                {
                    string key = item.Key;
                    ObjectId val = item.Value;
                    Group gentry = trans.GetObject(val, OpenMode.ForRead) as Group;
                    string name = gentry.Name;
                    string desc = gentry.Description;
                    // The first filter keeps groups whose description starts with "CS__" and that
                    // carry "ELRILOR_FeaturelineSurface" extended data. The loop below narrows
                    // this further.
                    if (!desc.StartsWith("CS__"))
                    {
                        continue;
                    }

                    ResultBuffer mxd = gentry.GetXDataForApplication("ELRILOR_FeaturelineSurface");
                    if (mxd == null)
                    {
                        continue;
                    }

                    oldGroups.Add(gentry);
                }

                if (oldGroups.Count == 0)
                {
                    return;
                }

                foreach (Group oldgrp in oldGroups)
                {
                    ResultBuffer mxd =
                        oldgrp.GetXDataForApplication("ELRILOR_FeaturelineSurface");
                    if (mxd == null)
                    {
                        continue;
                    }

                    TypedValue[] arr = mxd.AsArray();

                    if (arr.Length == 0)
                    {
                        continue;
                    }

                    // Only descriptions starting with "CS__FeaturelineModel;" are rebuilt. Slope
                    // groups described "CS__SlopeSurface;" are skipped here.
                    if (!oldgrp.Description.StartsWith("CS__FeaturelineModel;"))
                    {
                        continue;
                    }

                    // When no handle entry exists, Find returns a default TypedValue whose Value
                    // is null, and that group is skipped.
                    TypedValue tval = arr.ToList().Find(x => x.TypeCode == (int)DxfCode.ExtendedDataHandle);
                    if (tval.Value == null)
                    {
                        continue;
                    }

                    int index = arr.ToList().IndexOf(tval);

                    // Handle entries come back as hexadecimal text, so "2A3" parses to 675 before
                    // it is compared with hOld.
                    Handle hOldVal = new Handle(Convert.ToInt64(tval.Value.ToString(), 16));

                    //Different feature line
                    if (hOldVal != hOld)
                    {
                        continue;
                    }

                    // Index 2 holds the range-and-side point. Convert.ToInt16 rounds to the
                    // nearest integer and throws above 32767; a point (3, 12, 1) gives from 3, to
                    // 12 and side 1.
                    int fromVal = Convert.ToInt16(((Point3d)arr[2].Value).X);
                    int toVal = Convert.ToInt16(((Point3d)arr[2].Value).Y);
                    int sideVal = Convert.ToInt16(((Point3d)arr[2].Value).Z);
                    List<Line> sections = new List<Line>();
                    // Every entry from index 3 on must be a string "x1;y1;x2;y2;layer;color". It
                    // is rebuilt as an in-memory Line at elevation zero, and any other shape of
                    // entry throws.
                    for (int i = 3; i < arr.Length; i++)
                    {
                        string str = (string)arr[i].Value;
                        string[] sppoints = str.Split(';');
                        sections.Add(new Line
                        {
                            StartPoint = new Point3d(double.Parse(sppoints[0]), double.Parse(sppoints[1]), 0),
                            EndPoint = new Point3d(double.Parse(sppoints[2]), double.Parse(sppoints[3]), 0),
                            Layer = sppoints[4],
                            ColorIndex = int.Parse(sppoints[5])
                        });
                    }

                    ObjectIdCollection objList = new ObjectIdCollection();
                    List<Entity> ents = RalveTro.CSAlignment.GetGroupEntities(oldgrp).ToList();
                    Handle hG = oldgrp.Handle;

                    // Every group member must be a Face. Each is reopened for write, its id is
                    // recorded, and it is erased.
                    foreach (Entity ent in ents)
                    {
                        Face e = trans.GetObject(ent.ObjectId, OpenMode.ForWrite) as Face;
                        objList.Add(e.ObjectId);
                        e.Erase(true);
                    }

                    Group grpFtlineSlope = trans.GetObject(oldgrp.ObjectId, OpenMode.ForWrite) as Group;
                    // The erased members are removed from the group before the group itself is
                    // erased.
                    grpFtlineSlope.Remove(objList);
                    grpFtlineSlope.Erase(true);

                    // The rebuild runs for the new feature line, hNew. hG is the handle of the
                    // group just erased.
                    RecalculateFtlineModel(hNew, hG, fromVal, toVal, sideVal, sections);
                }

                // The erasures of all matched groups take effect together when this commit runs.
                trans.Commit();
            }
        }
    }

    #endregion
}
