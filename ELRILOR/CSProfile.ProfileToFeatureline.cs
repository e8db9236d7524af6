using System;
using System.Collections.Generic;

using System.Linq;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;


namespace ELRILOR
{
    /// <summary>
    /// 
    /// This is the class implements the command by sampling the values in the associated profile of a selected grade line 
    /// with values of the Offsets into a target feature line with the same objectID.
    /// The Offsets are calculated by the use of external selected or loaded featureline or by the use of point offsets.
    /// 
    /// </summary>
    public partial class CSProfile
    {
        /// <summary>
        /// This function schanges the featureline vertices, which is assigned to the selected profile.
        /// The featureline is selected in object class and its height values are exchanged with the height values
        /// from the associated selected profile.
        /// The situation includes two cases for the original featureline is linked with OFFSET or the original featureline is linked with an assigned grade line.
        /// On both cases the current profile height values are assigned to the origianl featureline.
        /// </summary>
        /// <param name="selected">The default value is false and this means that the user selection must be rendered
        /// on the difference zhe selected featureline is selected with the use of the internal function select profile view.
        /// On the value of true selected, the featureline is selected by the use of the global selection in ELRILOR.</param>
        [Autodesk.AutoCAD.Runtime.CommandMethod("PROFILE2FTLINE")]
        public static void Profile2FeatureLine(bool selected = false)
        {
            var doc = AcAp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            ObjectId obId = ObjectId.Null;
            DocumentLock l = null;
            if (!selected)
            {
                var opts = new PromptEntityOptions("\nSelect profile view:");
                opts.SetRejectMessage("Selected entity MUST be polyline! Try again!");
                opts.AddAllowedClass(typeof(Polyline), true);
                var res = doc.Editor.GetEntity(opts);
                if (res.Status != PromptStatus.OK) return;
                obId = res.ObjectId;
            }
            else
            {
                // The document lock is taken before the implied selection is read; only the first
                // selected object is used.
                l = doc.LockDocument();
                var selSet = ed.SelectImplied();
                obId = selSet.Value.GetObjectIds()[0];
            }

            var recordName = "";
            // zscale defaults to 1 and is replaced by the value stored in the XData.
            double startChainage = 0, startHeight = 0, startSlope = 0, endSlope = 0, zscale = 1, vscale = 0;

            Point3d xferAxisStart;
            Polyline pline;
            Polyline3d fline;
            List<Curve> curveList = new List<Curve>();

            using (l)
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                pline = (Polyline)tr.GetObject(obId, OpenMode.ForRead);

                // Define the PROFILE VIEW flag in the base if the profile is assigned with profileview                
                // Define the PROFILE flag in the else branch if the profile is simple profile 
                // The PROFILE VIEW gives the name of the Profile view, which is assigned with the profile, 
                // which is selected in the previous step
                // The resulting graph in the followng transaction is the group of vertices of the original profile
                if (pline.GetXDataForApplication("CECS_ProfileView") == null)
                {
                    if (pline.GetXDataForApplication("ELRILOR_SimpleProfile") != null)
                    {
                        var pdata = pline.GetXDataForApplication("ELRILOR_SimpleProfile").AsArray();
                        var fid = BellaVan.BellaVan.GetIdFromHandleString(pdata[1].Value.ToString());
                        // The self-profile line's data names its frame: the frame is taken as picked.
                        if (tr.GetObject(fid, OpenMode.ForRead) is Polyline frame)
                        {
                            pline = frame;
                            pdata = pline.GetXDataForApplication("ELRILOR_SimpleProfile").AsArray();
                            fid = BellaVan.BellaVan.GetIdFromHandleString(pdata[1].Value.ToString());
                        }
                        fline = (Polyline3d)tr.GetObject(fid, OpenMode.ForWrite);
                        // XData index 2 holds the base height and index 3 the vertical scale, both
                        // stored as text and parsed here.
                        vscale = double.Parse(pdata[2].Value.ToString());
                        zscale = double.Parse(pdata[3].Value.ToString());

                        List<PolylineVertex3d> upperVertices = new List<PolylineVertex3d>();

                        // This cycle add the featurlines vertices
                        foreach (var fobid in fline)
                        {
                            PolylineVertex3d vtx = tr.GetObject(fobid, OpenMode.ForWrite) as PolylineVertex3d;
                            upperVertices.Add(vtx);
                            vtx.Close();
                        }

                        // Set the profile selection set in the selection box,
                        // which is 
                        //      - crossing-window
                        //      - the DXF code is Polyline
                        // Generate the objecto Ids object pls
                        var feed = doc.Editor.SelectCrossingWindow(pline.GeometricExtents.MaxPoint, pline.GeometricExtents.MinPoint, new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Start, "LWPOLYLINE") }));
                        var pls = feed.Value;
                        // Nothing was found in the window, so no vertex is changed and nothing is
                        // committed.
                        if (pls == null) return;

                        // Generate the Object IDs set objIds
                        var objIds = pls.GetObjectIds();
                        List<double> plsZlist = new List<double>();

                        foreach (var id in objIds)
                        {
                            var plProf = (Polyline)tr.GetObject(id, OpenMode.ForRead, false);
                            if (plProf.GetXDataForApplication("ELRILOR_SimpleProfile") != null)
                            {
                                var bdata = plProf.GetXDataForApplication("ELRILOR_SimpleProfile").AsArray();
                                // Only the profile polyline whose XData points back to the
                                // selected polyline's handle is used, and the first match ends the
                                // search, so the heights come from one polyline only.
                                if (bdata[1].Value.ToString() == pline.Handle.ToString())
                                {
                                    for (int i = 0; i < plProf.NumberOfVertices; i++)
                                    {
                                        // Converts the drawn Y back to a height: vscale is the
                                        // base height and zscale the vertical exaggeration,
                                        // measured from the bottom of the selected polyline's
                                        // extents. Example: vscale 100, Y 250, extents min Y 200,
                                        // zscale 10 gives 100 + 50 / 10 = 105.
                                        plsZlist.Add(vscale + (plProf.GetPoint3dAt(i).Y - pline.GeometricExtents.MinPoint.Y) / zscale);
                                    }
                                    break;
                                }
                            }
                        }
                        var xdoc = fline.GetXDataForApplication("ELRILOR_Featureline");
                        var pfldata = xdoc?.AsArray();
                        if (pfldata != null)
                        {
                            if (pfldata[1].Value.ToString() == "Grade")
                            {
                                var fllId = BellaVan.BellaVan.GetIdFromHandleString(pfldata[2].Value.ToString());
                                var gradePl = (Polyline3d)tr.GetObject(fllId, OpenMode.ForRead);
                                var gradeAxis = (double)pfldata[3].Value;
                                List<PolylineVertex3d> lowerVertices = new List<PolylineVertex3d>();
                                foreach (var lfobId in gradePl)
                                {
                                    PolylineVertex3d vtx = tr.GetObject(lfobId, OpenMode.ForWrite) as PolylineVertex3d;
                                    lowerVertices.Add(vtx);
                                    vtx.Close();
                                }
                                // Profile heights are paired with featureline vertices by index,
                                // in the same order as the vertices were collected above.
                                for (int i = 0; i < plsZlist.Count && i < upperVertices.Count; i++)
                                {
                                    var profHeight = plsZlist[i];
                                    var position = upperVertices[i].Position;
                                    // For a grade line the closest point is taken in the plan view
                                    // (projected along Z), so the heights of the two lines do not
                                    // influence the match.
                                    var closestPoint = gradePl.GetClosestPointTo(position, Vector3d.ZAxis, false);
                                    // The nearest existing vertex of the lower line to that
                                    // closest point is the anchor of the slope; the closest point
                                    // itself is not used as the anchor.
                                    var vendor = lowerVertices.OrderBy(x => x.Position.DistanceTo(closestPoint)).First().Position;
                                    var vectorVendor = vendor.GetVectorTo(position);
                                    // vj scales the vector from the nearest lower vertex to the
                                    // current vertex so that its Z lands on the profile height.
                                    // Example: vendor Z 100, vertex Z 102, profile height 103
                                    // gives vj = 3 / 2 = 1.5, so the vertex also moves 1.5 times
                                    // as far out in plan, keeping the slope to the grade line.
                                    double vj = (profHeight - vendor.Z) / (position.Z - vendor.Z);
                                    if (i < upperVertices.Count && position.Z != vendor.Z)
                                    {
                                        upperVertices[i].Position = vendor.Add(vectorVendor.MultiplyBy(vj));
                                    }
                                }
                            }
                            else if (pfldata[1].Value.ToString() == "Offset")
                            {
                                var lineId = BellaVan.BellaVan.GetIdFromHandleString(pfldata[2].Value.ToString());
                                var lowerLine = (Polyline3d)tr.GetObject(lineId, OpenMode.ForRead);
                                var slopeVector = (Point3d)pfldata[3].Value; //vector or offsets
                                var hr = slopeVector.X;
                                var hh = slopeVector.Z;
                                var h = hh / hr;
                                bool global = false;
                                ObjectId globalSlope = new ObjectId();
                                // An XData list longer than four entries marks a linked global
                                // slope; in that case only Z is replaced and the plan position is
                                // kept.
                                if (pfldata.Length > 4) //has global slope
                                {
                                    global = true;
                                    h = slopeVector.Y;
                                    globalSlope = BellaVan.BellaVan.GetIdFromHandleString(pfldata[4].Value.ToString());
                                    var globalLine = (Polyline3d)tr.GetObject(globalSlope, OpenMode.ForRead);
                                }

                                List<PolylineVertex3d> lowerVertices = new List<PolylineVertex3d>();
                                foreach (var lfobId in lowerLine)
                                {
                                    PolylineVertex3d vtx = tr.GetObject(lfobId, OpenMode.ForWrite) as PolylineVertex3d;
                                    lowerVertices.Add(vtx);
                                    vtx.Close();
                                }
                                for (int i = 0; i < plsZlist.Count && i < upperVertices.Count; i++)
                                {
                                    var profHeight = plsZlist[i];
                                    var position = upperVertices[i].Position;
                                    // Unlike the grade case, the offset line is matched by true 3D
                                    // distance.
                                    var closestPoint = lowerLine.GetClosestPointTo(position, false);
                                    var vendor = lowerVertices.OrderBy(x => x.Position.DistanceTo(closestPoint)).First().Position;
                                    var vectorVendor = vendor.GetVectorTo(position);
                                    double vj = (profHeight - vendor.Z) / (position.Z - vendor.Z);
                                    if (i < upperVertices.Count)
                                    {
                                        if (!global)
                                        {
                                            upperVertices[i].Position = vendor.Add(vectorVendor.MultiplyBy(vj));

                                        }
                                        else
                                        {
                                            // With a global slope the vertex stays in place in
                                            // plan and just takes the profile height.
                                            upperVertices[i].Position = new Point3d(upperVertices[i].Position.X, upperVertices[i].Position.Y, profHeight);
                                        }
                                    }
                                }
                            }
                        }

                        // This pass runs after the Grade or Offset adjustment and overwrites only
                        // Z with the profile height, so the plan position from that adjustment is
                        // kept while the height always equals the profile value. Vertices beyond
                        // the number of profile heights keep their Z.
                        int qi = 0;

                        // Assign the linked profile Z points to the profile view targets
                        foreach (var fobid in fline)
                        {
                            PolylineVertex3d vtx = tr.GetObject(fobid, OpenMode.ForWrite, false) as PolylineVertex3d;
                            var p2V = vtx.Position;
                            if (plsZlist.Count > qi)
                            {
                                vtx.Position = new Point3d(p2V.X, p2V.Y, plsZlist[qi]);
                            }
                            qi++;
                            vtx.Close();
                        }

                        tr.Commit();
                        doc.Editor.WriteMessage("\nFeatureline " + fline.Handle.ToString() + " updated!\n");

                        return;
                    }
                    // A polyline with neither profile XData is left alone and the transaction is
                    // disposed without commit.
                    tr.Dispose();

                    return;
                }
                else
                {
                    // This part is the body, where is the Profile View is handled
                    var profileViewData = pline.GetXDataForApplication("CECS_ProfileView").AsArray();

                    // Index 1 names the xrecord, indices 3 to 5 hold the start chainage, start
                    // height and vertical scale of the view; the view's start point is the height
                    // reference.
                    recordName = profileViewData[1].Value.ToString();
                    startChainage = (double)profileViewData[3].Value;
                    startHeight = (double)profileViewData[4].Value;
                    zscale = (double)profileViewData[5].Value;
                    xferAxisStart = pline.StartPoint;

                    // Read the data stored in the named xrecord
                    var res1 = RalveTro.PlanCommand.GetHclFromXrecord(recordName);

                    // Extract the profile view targets
                    var opts2 = new PromptEntityOptions("\nSelect profile featureline:");
                    opts2.SetRejectMessage("\n LWPOLYLINE entity not selected!");
                    opts2.AddAllowedClass(typeof(Polyline), true);
                    opts2.AllowNone = false;
                    var res2 = ed.GetEntity(opts2);
                    if (res2.Status != PromptStatus.OK) { tr.Dispose(); return; }
                    var polyId = res2.ObjectId;

                    // Open the selected profile polyline
                    Polyline originProfile = (Polyline)tr.GetObject(polyId, OpenMode.ForRead);

                    // Read the featureline data attached to the profile polyline
                    var pdata = originProfile.GetXDataForApplication("ELRILOR_Featureline");
                    // From here on profileViewData holds the featureline XData of the picked
                    // profile polyline, so indices 1 to 4 are read as featureline data (type,
                    // linked line handle, slope data, optional global slope handle) and no longer
                    // as profile view data.
                    if (pdata != null) profileViewData = pdata.AsArray();

                    var oldPolylineId = BellaVan.BellaVan.GetIdFromHandleString(profileViewData[2].Value.ToString());


                    // Shortcut - select target featureline

                    var opts3 = new PromptEntityOptions("\nSelect target featureline");

                    opts3.Keywords.Add("Use origin featureline");
                    opts3.AppendKeywordsToMessage = true;
                    opts3.SetRejectMessage("\n POLYLINE entity not selected!");
                    opts3.AddAllowedClass(typeof(Polyline3d), true);
                    opts3.AllowNone = false;
                    var res3 = ed.GetEntity(opts3);
                    if (res3.Status != PromptStatus.OK && res3.Status != PromptStatus.Keyword) { tr.Dispose(); return; }

                    // Choosing the keyword instead of picking an entity falls back to the
                    // featureline referenced by the profile polyline's data.
                    var polyline3dId = (res3.Status == PromptStatus.OK) ? res3.ObjectId : oldPolylineId;
                    Polyline3d targetProfile = (Polyline3d)tr.GetObject(polyline3dId, OpenMode.ForWrite);

                    // Read the featureline data of the target featureline
                    pdata = targetProfile.GetXDataForApplication("ELRILOR_Featureline");
                    // The target featureline's own XData takes precedence over the data read from
                    // the profile polyline, so a target picked directly is adjusted by its own
                    // link.
                    if (pdata != null) profileViewData = pdata.AsArray();

                    var vertices3d = new List<PolylineVertex3d>();

                    // Assign the profile vertices to the vertices 3d list
                    foreach (var fobid in targetProfile)
                    {
                        PolylineVertex3d vtx = tr.GetObject(fobid, OpenMode.ForWrite) as PolylineVertex3d;
                        vertices3d.Add(vtx);
                    }

                    // This how the to be changed profile is checkoued in differnce cases
                    // In the first case the "Grade" line is evaluated

                    if (profileViewData[1].Value.ToString() == "Grade")
                    {
                        // Get the ID of the grade featureline
                        var fllId = BellaVan.BellaVan.GetIdFromHandleString(profileViewData[2].Value.ToString());
                        var gradePl = (Polyline3d)tr.GetObject(fllId, OpenMode.ForRead);
                        var gradeAxis = (double)profileViewData[3].Value;
                        List<PolylineVertex3d> lowerVertices = new List<PolylineVertex3d>();
                        foreach (var lfobId in gradePl)
                        {
                            PolylineVertex3d vtx = tr.GetObject(lfobId, OpenMode.ForWrite) as PolylineVertex3d;
                            lowerVertices.Add(vtx);
                            vtx.Close();
                        }
                        // Profile vertices and featureline vertices are paired by index, so both
                        // must run in the same direction and order; the loop stops at the shorter
                        // of the two.
                        for (int i = 0; i < originProfile.NumberOfVertices && i < vertices3d.Count; i++)
                        {
                            // Height from the profile view: the view's start point Y marks
                            // startHeight, and zscale is the vertical exaggeration. Example: Y
                            // 1250, start Y 1200, zscale 10, startHeight 80 gives 50 / 10 + 80 =
                            // 85.
                            var profHeight = (originProfile.GetPoint2dAt(i).Y - xferAxisStart.Y) / zscale + startHeight;
                            var position = vertices3d[i].Position;
                            var closestPoint = gradePl.GetClosestPointTo(position, Vector3d.ZAxis, false);
                            var vendor = lowerVertices.OrderBy(x => x.Position.DistanceTo(closestPoint)).First().Position;
                            var vectorVendor = vendor.GetVectorTo(position);
                            double vj = (profHeight - vendor.Z) / (position.Z - vendor.Z);
                            if (i < vertices3d.Count)
                            {
                                vertices3d[i].Position = vendor.Add(vectorVendor.MultiplyBy(vj));
                            }
                        }
                    }
                    else if (profileViewData[1].Value.ToString() == "Offset")
                    {
                        var lineId = BellaVan.BellaVan.GetIdFromHandleString(profileViewData[2].Value.ToString());
                        var lowerLine = (Polyline3d)tr.GetObject(lineId, OpenMode.ForRead);
                        var slopeVector = (Point3d)profileViewData[3].Value; //vector or offsets
                        var hr = slopeVector.X;
                        var hh = slopeVector.Z;
                        var h = hh / hr;
                        bool global = false;
                        ObjectId globalSlope = new ObjectId();
                        if (profileViewData.Length > 4) //has global slope
                        {
                            global = true;
                            h = slopeVector.Y;
                            globalSlope = BellaVan.BellaVan.GetIdFromHandleString(profileViewData[4].Value.ToString());
                            var globalLine = (Polyline3d)tr.GetObject(globalSlope, OpenMode.ForRead);
                        }

                        List<PolylineVertex3d> lowerVertices = new List<PolylineVertex3d>();
                        foreach (var lfobId in lowerLine)
                        {
                            PolylineVertex3d vtx = tr.GetObject(lfobId, OpenMode.ForRead) as PolylineVertex3d;
                            lowerVertices.Add(vtx);
                            vtx.Close();
                        }
                        for (int i = 0; i < originProfile.NumberOfVertices && i < vertices3d.Count; i++)
                        {
                            var profHeight = (originProfile.GetPoint2dAt(i).Y - xferAxisStart.Y) / zscale + startHeight;
                            var position = vertices3d[i].Position;
                            var closestPoint = lowerLine.GetClosestPointTo(position, false);
                            var vendor = lowerVertices.OrderBy(x => x.Position.DistanceTo(closestPoint)).First().Position;
                            var vectorVendor = vendor.GetVectorTo(position);
                            double vj = (profHeight - vendor.Z) / (position.Z - vendor.Z);
                            if (i < vertices3d.Count)
                            {
                                if (!global)
                                {
                                    vertices3d[i].Position = vendor.Add(vectorVendor.MultiplyBy(vj));

                                }
                                else
                                {
                                    vertices3d[i].Position = new Point3d(vertices3d[i].Position.X, vertices3d[i].Position.Y, profHeight);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A featureline with neither a Grade nor an Offset link only gets its Z
                        // replaced, vertex by vertex in order; extra profile vertices are ignored.
                        for (int i = 0; i < originProfile.NumberOfVertices; i++)
                        {
                            var profHeight = (originProfile.GetPoint2dAt(i).Y - xferAxisStart.Y) / zscale + startHeight;
                            if (i < vertices3d.Count)
                            {
                                vertices3d[i].Position = new Point3d(vertices3d[i].Position.X, vertices3d[i].Position.Y, profHeight);
                            }
                        }
                    }

                    // At this point the linked reference line is updated with the changed profile
                    targetProfile.RecordGraphicsModified(true);
                    tr.Commit();
                }
            }

        }
    }
}
