/*
 * Adds an AutoCAD command that labels the vertical gap between two profile lines at each station
 * of a chosen section lines set, plus a helper that turns a profile alignment group into one
 * polyline. The command reads text height and precision from USERR1 and USERI4 and lets the user
 * change them through a keyword. It then takes two picked entities and their groups and, for each
 * station, interpolates each group's Y at the station's drawing X. It divides the difference by
 * the view's vertical scale and writes rotated text tagged with the profile view handle.
 * ProfAlignPolygon sorts the group's segments by midpoint X, joins consecutive lines at their
 * intersections, and appends the resulting polyline tagged under CECS_DynamicVcl with the profile
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.ApplicationServices;
using BellaVan;
using System.Windows.Forms;
using static Autodesk.AutoCAD.DatabaseServices.DBObject;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace ELRILOR
{
    public partial class CSProfile
    {
        /// <summary>
        /// Command LBLPROFDELTA. It prompts for two profile lines and a section lines set, then
        /// writes one label per station inside a single transaction that is committed at the end.
        /// </summary>
        [CommandMethod("LBLPROFDELTA")]
        public static void LabelProfile2TerrainDeltaElevations()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acEditor = acDoc.Editor;

            string curAlignmentName=string.Empty;
            double xOffset = 0.0, yOffset = 0, scalex=0.0,scaleFactor=0.0,scaley=0.0;Point3d curDWGInsertionPoint;
            // Of the values GetProfileView returns, only the alignment name, xOffset, scaley, the
            // insertion point and the view handle are read later in this method.
            Handle viewId = GetProfileView(out curAlignmentName, out xOffset, out yOffset,out scalex ,out scaleFactor, out scaley, out curDWGInsertionPoint, null);
            string str2 = "CECS_ProfileLabel";
            // The application must be registered before any label can carry XData under it.
            AddRegAppTableRecord(str2);
            // 0x3e9 is DXF group 1001, the registered application name, which must lead the XData.
            // It is followed by the profile view handle.
            TypedValue[] values = new TypedValue[] { new TypedValue(0x3e9, str2), new TypedValue((int)DxfCode.ExtendedDataHandle, viewId) };


            double num = double.Parse(Application.GetSystemVariable("USERR1").ToString());
            int num2 = int.Parse(Application.GetSystemVariable("USERI4").ToString());
            // A USERR1 of 0 falls back to a 2.5 height. USERI4 is used as-is, so 0 gives labels
            // with no decimals.
            double H = (num != 0.0) ? num : 2.5;
            int decimalPrecision = num2;
            ObjectId id = BellaVan.BellaVan.RegisterBlockDef("ProfileLabel", Application.GetSystemVariable("DWGPREFIX").ToString());
            BlockTableRecord record = null;
            acEditor.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", new object[] { H, decimalPrecision });
            PromptEntityOptions peo = new PromptEntityOptions("\nSelect first profile line:");
            peo.SetRejectMessage("Selected entity MUST be LINE or LWPOLYLINE! Try again!");
            peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Line), true); // true to allow subclasses
            peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline), true); // true to allow subclasses

            ((PromptOptions)peo).Keywords.Add("SEttings");
            PromptEntityResult results = acEditor.GetEntity(peo);
            // Each time the keyword is chosen, new height and precision values are asked for and
            // saved to the system variables, so the next run starts with them. Then the pick is
            // asked for again. Cancelling any of these prompts ends the command.
            while (results.Status == PromptStatus.Keyword)
            {
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nText height");
                pdo.DefaultValue = H;
                pdo.UseDefaultValue = true;
                PromptDoubleResult resultd = acEditor.GetDouble(pdo);
                if (resultd.Status != PromptStatus.OK)
                    return;                     // ok or cancel
                H = resultd.Value;
                Application.SetSystemVariable("USERR1", H);
                PromptIntegerOptions pio2 = new PromptIntegerOptions("\nPrecision");
                pio2.DefaultValue = decimalPrecision;
                pio2.UseDefaultValue = true;
                pio2.AllowNegative = false;
                PromptIntegerResult resulti = acEditor.GetInteger(pio2);
                if (resulti.Status != PromptStatus.OK)
                    return;                     // ok or cancel
                decimalPrecision = resulti.Value;
                Application.SetSystemVariable("USERI4", decimalPrecision);
                acEditor.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", new object[] { H, decimalPrecision });
                // The options are rebuilt so the next pick again offers the Settings keyword.
                peo = new PromptEntityOptions("\nSelect first profile line:");
                peo.SetRejectMessage("Selected entity MUST be LINE or LWPOLYLINE! Try again!");
                peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Line), true); // true to allow subclasses
                peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline), true); // true to allow subclasses

                ((PromptOptions)peo).Keywords.Add("SEttings");
                results = acEditor.GetEntity(peo);
            }
            if (results.Status != PromptStatus.OK)
                return;                     // ok or cancel
            ObjectId objectId = results.ObjectId;
            // All entities of the picked entity's group are sampled later, not only the picked
            // entity itself.
            Group firstProfLineGroup = RalveTro.PlanCommand.GetGroupForObjectId(objectId);
            peo = new PromptEntityOptions("\nSelect second profile line:");
            ((PromptOptions)peo).Keywords.Clear();
            peo.SetRejectMessage("Selected entity MUST be LINE or LWPOLYLINE! Try again!");
            peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Line), true); // true to allow subclasses
            peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline), true); // true to allow subclasses
            results = acEditor.GetEntity(peo);
            if (results.Status != PromptStatus.OK)
                return;                     // ok or cancel
            objectId = results.ObjectId;
            Group secondProfLineGroup = RalveTro.PlanCommand.GetGroupForObjectId(objectId);

            ObjectId sectionSetId = results.ObjectId;
            // The dialog returns the name of a stored section lines set in strResult. Any result
            // other than OK ends the command.
            SelectDesignItem SelSetDlg = new SelectDesignItem("ELRILOR_SectionLinesSet", false);
            DialogResult dlgResult = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(SelSetDlg);
            if (dlgResult != DialogResult.OK)
                return;
            // The xrecord holds the set's alignment name at index 0, a section type at index 1 and
            // a surface id at index 2.
            TypedValue[] sectionSetData = BellaVan.NOD.getXRecord("ELRILOR_SectionLinesSet", SelSetDlg.strResult).AsArray();
            List<double> sectionList = BellaVan.BellaVan.SectionsSetPoints(SelSetDlg.strResult);
            string sectionsAlignment = sectionSetData[0].Value.ToString();
            // A mismatch only shows an alert; labelling still goes on.
            if (sectionsAlignment != curAlignmentName)
                Application.ShowAlertDialog("Selected section lines set doesn't match working profile's alignment!!!");
            string surfaceId = sectionSetData[2].Value.ToString();
            int sectionType = int.Parse(sectionSetData[1].Value.ToString());
            using (Transaction tr = acDoc.Database.TransactionManager.StartTransaction())
            {
                // Get the BlockTable of the drwg. file
                BlockTable acBlkTbl;
                acBlkTbl = tr.GetObject(acDoc.Database.BlockTableId, OpenMode.ForRead) as BlockTable;
                // Open the ModelSpace
                BlockTableRecord acBlkTblRec;
                acBlkTblRec = tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                Entity[] firstProfLines = RalveTro.CSAlignment.GetGroupEntities(firstProfLineGroup); Entity[] secondProfLines = RalveTro.CSAlignment.GetGroupEntities(secondProfLineGroup);
                foreach (double ds in sectionList)
                {
                    // Turns a station into drawing X. For example, insertion X 1000, station 150
                    // and xOffset 100 give X 1050.
                    double profile1Offest = curDWGInsertionPoint.X + ds - xOffset ;
                    double elevation1 = 0.0, elevation2 = 0.0; Point3d point = Point3d.Origin;
                    double slope;
                    // Each segment's ends are ordered left to right, and the segment whose
                    // half-open range [start, end) holds the X is used. A station on a shared
                    // vertex therefore goes to the right-hand segment. Setting i to Length leaves
                    // the loop at the first match, and elevation1 stays 0 if nothing matches.
                    for (int i=0;i < firstProfLines.Length;i++)
                    {
                        Autodesk.AutoCAD.DatabaseServices.Curve curve = (firstProfLines[i]) as Autodesk.AutoCAD.DatabaseServices.Curve;
                        Point3d startPoint = curve.StartPoint;
                        Point3d endPoint = curve.EndPoint;
                        if(startPoint.X > endPoint.X)
                        {
                            Point3d tempPoint = startPoint;
                            startPoint=endPoint;
                            endPoint=tempPoint;
                        }
                        if (firstProfLines[i].GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line))
                        {
                            // A vertical Line gives an infinite or NaN slope, but its X range is
                            // empty, so it is never matched.
                            slope = (endPoint.Y-startPoint.Y)/(endPoint.X-startPoint.X);
                            if ((startPoint.X <= profile1Offest) && (endPoint.X > profile1Offest))
                            {
                                // Linear interpolation. For example, start (100,50), end (200,60)
                                // and X 150 give slope 0.1 and elevation 55.
                                elevation1 = startPoint.Y + ((profile1Offest - startPoint.X) * slope);
                                i = firstProfLines.Length;
                            }
                        }
                        else
                        {
                            if ((startPoint.X <= profile1Offest) && (endPoint.X > profile1Offest))
                            {
                                Autodesk.AutoCAD.DatabaseServices.Polyline poly = (Autodesk.AutoCAD.DatabaseServices.Polyline)(firstProfLines[i]);
                                // The station's fraction of the way between the end X values is
                                // applied to the polyline length. X at 25% of the span takes the
                                // point at 25% of Length.
                                elevation1 = poly.GetPointAtDist((profile1Offest - startPoint.X)*poly.Length/(endPoint.X - startPoint.X)).Y;
                                i = firstProfLines.Length;
                            }
                        }
                    }
                    // Same search over the second group, using the same drawing X and writing
                    // elevation2.
                    for          (int i = 0; i < secondProfLines.Length; i++)
                    {
                        Autodesk.AutoCAD.DatabaseServices.Curve curve = (secondProfLines[i]) as Autodesk.AutoCAD.DatabaseServices.Curve ;
                        Point3d startPoint = curve.StartPoint;
                        Point3d endPoint = curve.EndPoint;
                        if (startPoint.X > endPoint.X)
                        {
                            Point3d tempPoint = startPoint;
                            startPoint = endPoint;
                            endPoint = tempPoint;
                        }
                        if (secondProfLines[i].GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line))
                        {
                            slope = (endPoint.Y - startPoint.Y) / (endPoint.X - startPoint.X);
                            if ((startPoint.X <= profile1Offest) && (endPoint.X > profile1Offest))
                            {
                                elevation2 = startPoint.Y + ((profile1Offest - startPoint.X) * slope);
                                i = secondProfLines.Length;
                            }

                        }
                        else
                        {
                            if ((startPoint.X <= profile1Offest) && (endPoint.X > profile1Offest))
                            {
                                Autodesk.AutoCAD.DatabaseServices.Polyline poly = (Autodesk.AutoCAD.DatabaseServices.Polyline)(secondProfLines[i]);
                                elevation2 = poly.GetPointAtDist((profile1Offest - startPoint.X) * poly.Length / (endPoint.X - startPoint.X)).Y;
                                i = secondProfLines.Length;
                            }
                        }
                        // This runs on every pass, matched or not. After the loop, point sits at
                        // the station X and at elevation2, which is 0 if no segment matched.
                        point = new Point3d(profile1Offest, elevation2, 0);
                    }
                    // Only skipped when point was never reassigned (empty second group) or when it
                    // lands exactly on (0,0,0). An unmatched station is still labelled at Y 0.
                    if (point == Point3d.Origin) continue;
                    // The drawing-unit gap is divided by scaley. For example, 55 and 50 with
                    // scaley 10 give 0.5. The result is positive when the first line is higher.
                    double dz = (elevation1 - elevation2) / scaley;
                    DBText text = new DBText();
                    text.Position = point;
                    // With the 90° rotation below, MiddleLeft text runs upward from the point and
                    // MiddleRight text runs downward. The sign of dz therefore decides which side
                    // of the second line the label sits on.
                    text.Justify = dz < 0.0 ? AttachmentPoint.MiddleLeft : AttachmentPoint.MiddleRight;
                    // For any justification other than Left, AutoCAD places the text by
                    // AlignmentPoint, so it is set to the same point as Position.
                    text.AlignmentPoint = point;
                    text.Height = H;
                    text.Rotation = 0.5*Math.PI; // .5π
                    // Builds a format such as "{0:F2}" from the precision. With precision 2,
                    // -0.456 becomes "-0.46".
                    text.TextString = string.Format("{0:F" + decimalPrecision.ToString() + "}", dz);
                    // Every label carries the profile view handle under the CECS_ProfileLabel
                    // application, which was registered first. An application must be registered
                    // before its XData can be stored.
                    text.XData = new ResultBuffer(values);
                    // AddNewlyCreatedDBObject hands the new text to the transaction, so it is kept
                    // when the transaction commits.
                    ObjectId newId = acBlkTblRec.AppendEntity(text);
                    tr.AddNewlyCreatedDBObject(text, true);
                }
                // Save the changes and dispose of the transaction
                tr.Commit();
            }
        }



        /// <summary>
        /// Builds one polyline through a profile alignment group's line segments and appends it to
        /// the current space. It returns null when the description lacks the
        /// CS__ProfileViewAlignment prefix, when a member is neither a Line nor a Polyline, or when
        /// no parent profile or its CECS_ProfileView XData is found. The document lock is released
        /// by hand before each return.
        /// </summary>
        public static Polyline ProfAlignPolygon(Group nivGroup, bool dynamic = true)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            DocumentLock docLock = doc.LockDocument();
            Plane z0 = new Plane(0, 0, 1, 0);
            Polyline result = new Polyline();

            Entity[] groupEntities = RalveTro.CSAlignment.GetGroupEntities(nivGroup);
            string profixName = string.Empty;
            // The profile name is whatever follows the "CS__ProfileViewAlignment;Name=" prefix in
            // the group description.
            if (!nivGroup.Description.StartsWith("CS__ProfileViewAlignment;Name="))
            {
                doc.Editor.WriteMessage("\nNo valid profile alignment group selected!");
                docLock.Dispose();
                return null;
            }
            profixName = nivGroup.Description.Substring("CS__ProfileViewAlignment;Name=".Length);

            List<double[]> NIVVcls = BellaVan.BellaVan.GetVclFromProfileName(profixName);

            List<Tuple<Point3d, Entity>> tuples = new List<Tuple<Point3d, Entity>>();
            Polyline parentProfile = null;
            foreach (Autodesk.AutoCAD.DatabaseServices.Entity ent in groupEntities)
            {
                Point3d point;
                // A Line's midpoint is used as its sort key.
                if (ent.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line))
                {
                    Autodesk.AutoCAD.DatabaseServices.Line line = (Autodesk.AutoCAD.DatabaseServices.Line)ent;
                    point = line.mid();
                    // The parent profile is looked up only when the first entity in group order is
                    // a Line. If that entity is a Polyline, parentProfile stays null and the
                    // method returns null further down.
                    if (ent == groupEntities.First())
                    {
                        parentProfile = (Polyline)BellaVan.BellaVan.GetProfileForPoint(point, false);
                    }
                }
                else if (ent.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Polyline))
                {
                    Autodesk.AutoCAD.DatabaseServices.Polyline poly = (Autodesk.AutoCAD.DatabaseServices.Polyline)ent;
                    // Half the length gives the midpoint along the polyline.
                    point = poly.GetPointAtDist(poly.Length * .5);  // Middle point on polyline                    
                }
                else
                {
                    docLock.Dispose();
                    return null;
                }
                tuples.Add(new Tuple<Point3d, Entity>(point, ent));
            }
            // Sorting by midpoint X orders the segments left to right, whatever direction each one
            // was drawn in.
            List<Entity> sortedList = tuples.OrderBy(x => x.Item1.X).Select(x => x.Item2).ToList();    // Sorting the segments by their middle point
            List<Point3d> trimmedPoints = new List<Point3d>();
            Point3d iLast = Point3d.Origin;
            Point3d jLast = Point3d.Origin;

            foreach (Entity ent in sortedList)
            {
                // Polylines take part in sorting but add no points.
                if (ent.GetType() != typeof(Autodesk.AutoCAD.DatabaseServices.Line))
                    continue;
                Autodesk.AutoCAD.DatabaseServices.Line profileInter = (Autodesk.AutoCAD.DatabaseServices.Line)ent;
                Point3d iPoint = ((Autodesk.AutoCAD.DatabaseServices.Curve)profileInter).StartPoint;
                Point3d jPoint = ((Autodesk.AutoCAD.DatabaseServices.Curve)profileInter).EndPoint;
                // The first Line contributes its left endpoint.
                if (trimmedPoints.Count == 0)
                {
                    if (((Autodesk.AutoCAD.DatabaseServices.Curve)profileInter).StartPoint.X < ((Autodesk.AutoCAD.DatabaseServices.Curve)profileInter).EndPoint.X)
                    {
                        trimmedPoints.Add(((Autodesk.AutoCAD.DatabaseServices.Curve)profileInter).StartPoint);
                    }
                    else
                    {
                        trimmedPoints.Add(((Autodesk.AutoCAD.DatabaseServices.Curve)profileInter).EndPoint);
                    }
                }
                else
                {
                    // Each later Line contributes the point where it meets the previous Line, as
                    // computed by CsUtil.inters2d from both segments' ends.
                    trimmedPoints.Add(CsUtil.inters2d(iLast, jLast, iPoint, jPoint, false).Value);
                }
                // The right endpoint is added only when the last sorted entity is a Line. Three
                // lines give four points: the left end, two intersections and the right end. A
                // single line gives its two ends.
                if (ent == sortedList.Last())
                {
                    if (((Autodesk.AutoCAD.DatabaseServices.Curve)profileInter).StartPoint.X > ((Autodesk.AutoCAD.DatabaseServices.Curve)profileInter).EndPoint.X)
                    {
                        trimmedPoints.Add(((Autodesk.AutoCAD.DatabaseServices.Curve)profileInter).StartPoint);
                    }
                    else
                    {
                        trimmedPoints.Add(((Autodesk.AutoCAD.DatabaseServices.Curve)profileInter).EndPoint);
                    }
                }
                // The current line's ends are kept so the next line can be intersected with it.
                iLast = iPoint; jLast = jPoint;
            }
            if (parentProfile == null)
            {
                doc.Editor.WriteMessage("\nNo parent profile view found!!!\n");
                docLock.Dispose();
                return null;
            }
            // A parent profile found without XData under CECS_ProfileView is treated the same as
            // no parent.
            ResultBuffer xdataBuffer = parentProfile.GetXDataForApplication("CECS_ProfileView");
            // Without CECS_ProfileView XData on the parent, nothing is written.
            if (xdataBuffer == null)
            {
                doc.Editor.WriteMessage("\nNo parent profile view found!!!\n");
                docLock.Dispose();
                return null;
            }
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // Get the current space (ModelSpace or Paperspace)
                BlockTableRecord acBlkTblRec = tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                TypedValue[] profileviewinfo = parentProfile.GetXDataForApplication("CECS_ProfileView").AsArray();
                double deltaY = double.Parse(profileviewinfo[5].Value.ToString());
                double maxStation = double.Parse(profileviewinfo[4].Value.ToString());
                double minStation = double.Parse(profileviewinfo[3].Value.ToString());
                string appName = "CECS_DynamicVcl";
                // CECS_DynamicVcl is registered before the ResultBuffer that uses it is attached
                // to the new polyline.
                RalveTro.PlanCommand.AddRegAppTableRecord(appName);
                // The new polyline is tagged under CECS_DynamicVcl with the profile name,
                // which is registered just before.
                ResultBuffer rb = new ResultBuffer(
                 new TypedValue((int)DxfCode.ExtendedDataRegAppName, appName),
                 new TypedValue((int)DxfCode.ExtendedDataAsciiString, profixName));
                Polyline profilPoly = new Polyline();
                int i = 1;
                // First() throws when the group held no Line, because trimmedPoints is then empty.
                // The vertices go in at consecutive indices in sorted order, all with zero bulge
                // and width.
                profilPoly.AddVertexAt(0, trimmedPoints.First().Point2D(), 0, 0, 0);
                foreach (Autodesk.AutoCAD.Geometry.Point3d pton in trimmedPoints.Skip(1))
                {
                    profilPoly.AddVertexAt(i, pton.Point2D(), 0, 0, 0);
                    i++;
                }
                // XData is set before the polyline is appended, so it is saved together with the
                // entity on commit.
                profilPoly.XData = rb;
                ObjectId id = acBlkTblRec.AppendEntity(profilPoly);
                tr.AddNewlyCreatedDBObject(profilPoly, true);
                // The caller gets the appended polyline object. It is also null on every early
                // exit above.
                result = profilPoly;
                tr.Commit();
            }
            docLock.Dispose();
            return result;
        }
    }
}
