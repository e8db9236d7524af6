using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using BellaVan;
using Autodesk.AutoCAD.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RalveTro
{
    public partial class CSAlignment
    {
        private int _elementcount;
        private int _length;
        private double _designSpeed;
        private ObjectIdCollection _hclIds;

        public int ElementCount { get { return _elementcount; } }
        public double Length { get { return _length; } }
        public double StationStart { get; set; }
        public double StationEnd { get; set; }
        public double designSpeed { get { return _designSpeed; } }
        public ObjectIdCollection hclIds { get { return _hclIds; } }
                                                            


        /// <summary>
        /// This constructor from a plan element array.
        /// </summary>
        /// <param name="elements">Array of PlanElemens</param>
        /// <param name="startsta">Start station of the alignment</param>
        public CSAlignment(Entity[] elements, double startsta, Point3d startPoint)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            StationStart = startsta;

            _hclIds = new ObjectIdCollection();

            foreach (Entity element in elements)
            {
                 hclIds.Add(element.ObjectId);
            }
            double stacionaza = 0;
            // The first entity in elements is the seed. An empty array throws at hclIds[0].
            List<string[]> hcl = CSAlignment.OrderAlignment(hclIds, hclIds[0], acCurDb, startPoint, out ObjectIdCollection oidColl, ref stacionaza);
            _elementcount = hcl.Count;
            _length = (int)stacionaza;
            StationEnd = startsta + stacionaza;
        }


        public static List<string[]> OrderAlignment(ObjectIdCollection hclIds, ObjectId oId, Database db, Point3d p1, out ObjectIdCollection oidColl, ref double stacionaza)
        {
            List<ObjectId> oidColl2 = hclIds.Cast<ObjectId>().ToList();

            // The seed curve is taken out of the candidate list, so it cannot be linked to itself
            // again.
            if (oidColl2.Exists(x => x == oId)) oidColl2.Remove(oId);

            List<string[]> hcl = new List<string[]>();
            oidColl = new ObjectIdCollection();

            using (Transaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                //Initialize variables
                Curve cur = (Curve)tr.GetObject(oId, OpenMode.ForRead);
                double clotoide = 0;
                if (cur.GetType() == typeof(Polyline))
                {
                    ResultBuffer rb = cur.XData;
                    if (rb != null)
                    {
                        var array = rb.AsArray();
                        Point3d point = (Point3d)array[1].Value;
                        if (point.Y == 0)
                        {
                            // With Y zero, the transition length is X squared over Z. For example,
                            // X = 60 and Z = 200 give 3600 / 200 = 18. When Z is zero the division
                            // gives infinity or NaN, not an exception.
                            clotoide = point.X * point.X / point.Z;
                        }
                        else
                        {
                            // With both Y and Z set, the length is X²/Z − X²/Y. For example, X =
                            // 60, Z = 200 and Y = 400 give 18 − 9 = 9.
                            clotoide = point.X * point.X / point.Z - point.X * point.X / point.Y;
                        }
                        rb.Dispose();
                    }
                }
                Point3d sP = cur.StartPoint;
                Point3d eP = cur.EndPoint;
                short d = 1;
                Point3d ePoint;
                // The end of the first curve nearest the picked point is taken as the start of the
                // alignment. If the point is equally far from both ends, the curve is read
                // reversed, with d = 0.
                if (p1.DistanceTo(sP) < p1.DistanceTo(eP))
                {
                    ePoint = eP;  //In this case there is no need to modify the polyline
                }
                else
                {
                    ePoint = sP;
                    d = 0;   //Reverse directions
                }
                //Save if the entity is clothoid or not
                double igual = clotoide != 0 ? clotoide : cur.GetDistanceAtParameter(cur.EndParam) - cur.GetDistanceAtParameter(cur.StartParam);
                double radio = 0;
                double cl1 = 0, cl2 = 0;
                Vector3d dirVec;
                Vector3d curvAxis;
                if (cur.GetType() == typeof(Arc))
                {
                    radio = ((Arc)cur).Radius;
                    // The radius is negated only when the arc runs forward (d = 1), so its sign
                    // follows the direction of travel.
                    if (d == 1) radio *= -1;
                }
                else if (cur.GetType() == typeof(Polyline))
                {
                    ResultBuffer rb = cur.XData;
                    if (rb != null)
                    {
                        var array = rb.AsArray();
                        Point3d point = (Point3d)array[1].Value;
                        cl1 = point.X;
                        cl2 = point.Y;
                        radio = point.Z;
                        dirVec = ((Point3d)array[2].Value).GetAsVector();
                        rb.Dispose();
                    }
                }
                
                // Each row holds the handle, the length, the direction flag (1 forward, 0
                // reversed) and the direction-change flag. The first element's flag is always
                // true.
                hcl.Add(new string[] { cur.Handle.Value.ToString(), igual.ToString(), d.ToString(), true.ToString() });
                oidColl.Add(oId);
                dirVec = cur.GetFirstDerivative(ePoint);
                curvAxis = dirVec.GetNormal();
                //End of the first entity
                stacionaza += igual;

                // Two endpoints closer than 0.001 drawing units count as joined; a chain stops at
                // the first gap wider than this.
                double con = 0.001;         // If the distance between entities is bigger than the con (m.) the alignment is finished.
                bool positiveVector = true;
                bool moreElements = true;
                // Each pass of the while loop links at most one curve. The loop stops when a full
                // pass finds nothing within con of ePoint. Curves that never touch the chain stay
                // in oidColl2 and are left out of the result.
                while (moreElements)
                {
                    moreElements = false;

                    for (int k = 0; k < oidColl2.Count; k++)
                    {
                        oId = oidColl2[k];
                        cur = (Curve)tr.GetObject(oId, OpenMode.ForRead);
                        clotoide = 0;
                        if (cur.GetType() == typeof(Polyline))
                        {
                            ResultBuffer rb = cur.XData;
                            if (rb != null)
                            {
                                var array = rb.AsArray();
                                Point3d point = (Point3d)array[1].Value;
                                if (point.Y == 0)
                                {
                                    clotoide = point.X * point.X / point.Z;
                                }
                                else
                                {
                                    clotoide = point.X * point.X / point.Z - point.X * point.X / point.Y;
                                }
                            }
                            rb?.Dispose();
                        }
                        sP = cur.StartPoint;
                        eP = cur.EndPoint;
                        // Same rule as for the first element: the XData transition value wins,
                        // unless it is 0.
                        igual = clotoide != 0 ? clotoide : cur.GetDistanceAtParameter(cur.EndParam) - cur.GetDistanceAtParameter(cur.StartParam);

                        if (ePoint.DistanceTo(sP) < con || ePoint.DistanceTo(eP) < con)
                        {
                            moreElements = true;
                            oidColl2.Remove(oId);
                            stacionaza += igual;
                            // ePoint moves to whichever end of this curve did not touch the
                            // previous end. This becomes the point the next curve must meet.
                            ePoint = ePoint.DistanceTo(sP) < con ? eP : sP; //In case the start of the element if further from the end of the previous than the end I should save the inverse, modifying the polyline drwawing order (d:0)
                            d = 1;
                            // d is worked out from the new ePoint. If ePoint is nearer the start
                            // point, the curve was walked from end to start and is recorded
                            // reversed.
                            if (ePoint.DistanceTo(sP) < ePoint.DistanceTo(eP)) d = 0;
                            //If in the intersection point that the line meets this entity the geometry changes dramatically, the direction of alignment has been changed (positive) (an input for reversing the alignment)
                            if (curvAxis == (cur.GetFirstDerivative(ePoint).GetNormal()) || curvAxis == (cur.GetFirstDerivative(ePoint).GetNormal().Negate())) positiveVector = false;

                            hcl.Add(new string[] { cur.Handle.Value.ToString(), igual.ToString(), d.ToString(), positiveVector.ToString() });
                            oidColl.Add(oId);
                            dirVec = cur.GetFirstDerivative(ePoint);
                            curvAxis = dirVec.GetNormal();
                            // Setting k past the end ends this pass right after a match, so the
                            // next search starts again at index 0 from the new end point. Where
                            // several unused curves touch that end, the one earliest in the list
                            // wins.
                            k = oidColl2.Count;     //This line is for finishing the loop if there are more of one line touching the actual. In this case it always start by the first entity in the ObjectIds collection.
                        }
                    }
                }

                tr.Commit();
            }
            return hcl;
        }

        public static List<string[]> OrderAlignment(SelectionSet ss, PromptEntityResult per, Database db, Point3d p1, out ObjectIdCollection oidColl, ref double stacionaza)
        {
            List<ObjectId> oidColl2 = ss.GetObjectIds().ToList();

            // The seed curve is taken out of the candidate list, so it cannot be linked to itself
            // again.
            if (oidColl2.Exists(x => x == per.ObjectId)) oidColl2.Remove(per.ObjectId);

            List<string[]> hcl = new List<string[]>();
            oidColl = new ObjectIdCollection();

            using (Transaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                //Initialize variables
                Curve cur = (Curve)tr.GetObject(per.ObjectId, OpenMode.ForRead);
                double clotoide = 0;
                if (cur.GetType() == typeof(Polyline))
                {
                    ResultBuffer rb = cur.GetXDataForApplication("DUCKPLAN");
                    if (rb != null)
                    {
                        var array = rb.AsArray();
                        Point3d point = (Point3d)array[1].Value;
                        if (point.Y == 0)
                        {
                            clotoide = point.X * point.X / point.Z;
                        }
                        else
                        {
                            clotoide = point.X * point.X / point.Z - point.X * point.X / point.Y;
                        }
                        rb.Dispose();
                    }
                    else
                    {
                        // A polyline seed with no DUCKPLAN XData ends the method here. It returns
                        // an empty list and an empty oidColl, and stacionaza is unchanged.
                        return hcl;     //No está bien acabado. En caso de que algún entidad de la polilínea no tenga registro de las secciones no me vale para nada.
                    }
                }
                Point3d sP = cur.StartPoint;
                Point3d eP = cur.EndPoint;
                short d = 1;
                Point3d ePoint;
                if (p1.DistanceTo(sP) < p1.DistanceTo(eP))
                {
                    ePoint = eP;  //In this case there is no need to modify the polyline
                }
                else
                {
                    ePoint = sP;
                    d = 0;   //Reverse directions
                }
                //Save if the entity is clothoid or not
                double igual = clotoide != 0 ? clotoide : cur.GetDistanceAtParameter(cur.EndParam) - cur.GetDistanceAtParameter(cur.StartParam);
                double radio = 0;
                double cl1 = 0, cl2 = 0;
                Vector3d dirVec;
                if (cur.GetType() == typeof(Arc))
                {
                    radio = ((Arc)cur).Radius;
                    if (d == 1)  radio *= -1;
                }
                else
                if (cur.GetType() == typeof(Polyline))
                {
                    ResultBuffer rb = cur.GetXDataForApplication("DUCKPLAN");
                    if (rb != null)
                    {
                        var array = rb.AsArray();
                        Point3d point = (Point3d)array[1].Value;
                        cl1 = point.X;
                        cl2 = point.Y;
                        radio = point.Z;
                        // Here the direction is stored as a point and turned into a vector. The
                        // other overload casts the value straight to Vector3d.
                        dirVec = ((Point3d)array[2].Value).GetAsVector();
                        rb.Dispose();
                    }
                }
                
                hcl.Add(new string[] { cur.Handle.Value.ToString(), igual.ToString(), d.ToString(), true.ToString() }); 
                oidColl.Add(per.ObjectId);
                Vector3d curvAxis = cur.GetFirstDerivative(ePoint).GetNormal();
                //End of the first entity
                stacionaza += igual;

                double con = 0.001;         // If the distance between entities is bigger than the con (m.) the alignment is finished.
                bool positiveVector = true;
                bool moreElements = true;
                while (moreElements)
                {
                    moreElements = false;

                    for (int k = 0; k < oidColl2.Count; k++)
                    {
                        ObjectId oId = oidColl2[k];
                        cur = (Curve)tr.GetObject(oId, OpenMode.ForRead);
                        clotoide = 0;
                        if (cur.GetType() == typeof(Polyline))
                        {
                            ResultBuffer rb = cur.GetXDataForApplication("DUCKPLAN");
                            if (rb != null)
                            {
                                var array = rb.AsArray();
                                Point3d point = (Point3d)array[1].Value;
                                if (point.Y == 0)
                                {
                                    clotoide = point.X * point.X / point.Z;
                                }
                                else
                                {
                                    clotoide = point.X * point.X / point.Z - point.X * point.X / point.Y;
                                }
                                rb.Dispose();
                            }
                            else
                            {
                                // A candidate polyline with no DUCKPLAN XData is skipped for this
                                // pass. It stays in oidColl2 and is looked at again on later
                                // passes.
                                continue;
                            }
                        }
                        sP = cur.StartPoint;
                        eP = cur.EndPoint;
                        // Same rule as for the first element: the XData transition value wins,
                        // unless it is 0.
                        igual = clotoide != 0 ? clotoide : cur.GetDistanceAtParameter(cur.EndParam) - cur.GetDistanceAtParameter(cur.StartParam);
                        if (ePoint.DistanceTo(sP) < con || ePoint.DistanceTo(eP) < con)  //Checking the next entity
                        {
                            moreElements = true;
                            oidColl2.Remove(oId);

                            stacionaza = stacionaza + igual;
                            ePoint = ePoint.DistanceTo(sP) < con ? eP : sP; //In case the start of the element if further from the end of the previous than the end I should save the inverse, modifying the polyline drwawing order (d:0)
                            d = 1;
                            if (ePoint.DistanceTo(sP) < ePoint.DistanceTo(eP)) d = 0;
                            //If in the intersection point that the line meets this entity the geometry changes dramatically, the direction of alignment has been changed (positive) (an input for reversing the alignment)
                           if (curvAxis == (cur.GetFirstDerivative(ePoint).GetNormal()) || curvAxis == (cur.GetFirstDerivative(ePoint).GetNormal().Negate())) positiveVector = false;

                            hcl.Add(new string[] { cur.Handle.Value.ToString(), igual.ToString(), d.ToString(), positiveVector.ToString() });
                            oidColl.Add(oId);
                            curvAxis = cur.GetFirstDerivative(ePoint).GetNormal();
                            // Setting k past the end ends this pass right after a match, so the
                            // next search starts again at index 0 from the new end point. Where
                            // several unused curves touch that end, the one earliest in the list
                            // wins.
                            k = oidColl2.Count;     //This line is for finishing the loop if there are more of one line touching the actual. In this case it always start by the first entity in the ObjectIds collection.
                        }
                    }
                }

                tr.Commit();
            }
            return hcl;
        }

        public static string WriteAlignmentToDict(Database db, double staStart, ObjectIdCollection oidColl, List<string[]> hcl, string name = "Alignment_", bool askForName = true)
        {
            // An empty ordering writes nothing and returns an empty name. A caller can use this to
            // tell that no alignment was stored.
            if (hcl.Count == 0) return string.Empty;
            
            using (Transaction tr = db.TransactionManager.StartOpenCloseTransaction())
            {
                NOD.CheckorCreateAppDictionary("ELRILOR_Alignments");
                ResultBuffer rb = new ResultBuffer();
                rb.Add(new TypedValue((int)DxfCode.Text, name));
                rb.Add(new TypedValue((int)DxfCode.Real, staStart));
                double start = staStart;
                int k = 0;
                foreach (ObjectId oId in oidColl)
                {
                    Curve cur = (Curve)tr.GetObject(oId, OpenMode.ForRead);    // A las entidades no le hago nada, solo escribo en el registro de Alignment
                    rb.Add(new TypedValue((int)DxfCode.Handle, cur.Handle));
                    cur.Close();
                    rb.Add(new TypedValue((int)DxfCode.Real, start));
                    // Stations build up from staStart. For example, staStart 100 with lengths 50
                    // and 30 gives the ranges 100–150 and 150–180. hcl and oidColl have to be in
                    // the same order and the same count, because row k is read for each id.
                    start += Convert.ToDouble(hcl[k][1]);
                    rb.Add(new TypedValue((int)DxfCode.Real, start));
                    // Group code 280 stores the direction flag read from the row as an integer.
                    rb.Add(new TypedValue(280, Convert.ToInt16(hcl[k][2])));
                    k++;
                }

                if (askForName)
                {
                    DialogResult dr;
                    // The dialog may change name through ref. The group name and the XData below
                    // use this possibly updated name.
                    dr = BellaVan.NOD.DictManager("ELRILOR_Alignments", name, rb.AsArray(), out name);
                    // A cancelled dialog stores nothing: the caller takes the empty name for that.
                    if (dr != DialogResult.OK) return string.Empty;
                }
                else
                {
                    // Undo recording is switched off only around the silent update, so that write
                    // does not go on the undo stack.
                    Utils.DisableUndoRecording(db, true);
                    BellaVan.NOD.updateXRecord("ELRILOR_Alignments", name, rb);
                    Utils.DisableUndoRecording(db, false);
                }
                
                rb.Dispose();

                //Add all the elemnts to the alignment group
                string groupname = "CS__Alignment;Name=" + name;    // Asign different names to all the user alignment groups

                DBDictionary acGoupDic = (DBDictionary)tr.GetObject(db.GroupDictionaryId,
                                                              OpenMode.ForWrite);
                //Add the new group to the dictionary 
                Group acGroup = new Group(groupname, true);      // Set new for Alignment (if it is S) or Platform Main (if it is P)
                                                                 // I convert it in a Group becaue a BlockTable is already a group

                acGoupDic.SetAt("*", acGroup);
                acGroup.Append(oidColl);
                tr.AddNewlyCreatedDBObject(acGroup, true);

                string appname = "CS_Alignment";
                string Extname = "CENTERLINE";
                // The application has to be registered before XData under appname can be attached
                // to the group.
                PlanCommand.AddRegAppTableRecord(appname);
                ResultBuffer resBuf = new ResultBuffer(new TypedValue(1001, appname),
                                                       new TypedValue(1000, Extname),
                                                       new TypedValue(1000, name));  
                acGroup.XData = resBuf;
                resBuf.Dispose();
                tr.Commit();
            }
            return name;    // Con esta función primero compruebo que no hay ningún alignment con este nombre para corregirlo en el caller.
        }
    }
}
