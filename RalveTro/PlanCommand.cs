/*
 * Implements the TANG command, which picks an existing arc or polyline and draws a new line or arc
 * tangent to it at a chosen point. The command clones the picked entity into the shared static
 * _ent. While the user moves the cursor, Editor_TangentPointMonitor reads that clone to preview
 * the tangent as a transient infinite line. For polylines carrying DUCKPLAN xdata, which are
 * treated as clothoids, the preview also shows the circle of curvature and its radius. After a
 * second pick sets the length or end angle, _ent is replaced by the new line or arc, which is
 * appended to the current space.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using BellaVan;

namespace RalveTro
{
    public partial class PlanCommand
    {
       /// <summary>
       /// Holds a clone of the picked element while the point monitor runs; TangentOnElement then
       /// overwrites it with the entity it creates.
       /// </summary>
       public static Entity _ent;
        /// <summary>
        /// Of these shared values, the code shown assigns only P.
        /// </summary>
        public static double A1, A2, RAD, GAMA, RATIO, STEP, R1, R2;
        public static Point3d TEME, P1, P2, C2, P;
        public static Line TANGENTA1, TANGENTA2;
        public static Arc ARC1, ARC2;
        private static string _selectFirstFixArc;

        #region naredbe Tangent na element 
        [CommandMethod("TANG", CommandFlags.Modal)]
        public static void TangentOnElement()
        {
            // Without a valid licence the command ends silently, before any prompt.
            if (!LicenseManager.Instance.TestValid()) return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;

            PromptEntityOptions peo = new PromptEntityOptions("\nSelect alignment element (ARC or CLOTHOID)");
            peo.SetRejectMessage("\nARC or POLYLINE entity not selected!");
            // The true argument requests an exact class match, so only Arc and Polyline objects
            // themselves are accepted.
            peo.AddAllowedClass(typeof(Arc), true);
            peo.AddAllowedClass(typeof(Polyline), true);
            peo.AllowNone = false;
            PromptEntityResult per = ed.GetEntity(peo);

            if (per.Status != PromptStatus.OK) return;
            Point3d ptarc = Point3d.Origin;
            Point3d ptline = Point3d.Origin;

            Entity ent;
            using (Transaction trx = doc.TransactionManager.StartTransaction())
            {
                // The clone stays usable after the read-only transaction closes, so the point
                // monitor can query it on every cursor move.
                ent = (Entity)trx.GetObject(per.ObjectId, OpenMode.ForRead).Clone();
            }
            _ent = ent;

            PromptPointOptions pointOptions = new PromptPointOptions("\nPick point");

            Application.StatusBar.Panes.Add(pane);

            // The monitor is attached only for this one GetPoint prompt and detached right after
            // it, whatever the prompt returns.
            doc.Editor.PointMonitor += new PointMonitorEventHandler(Editor_TangentPointMonitor);
            PromptPointResult pr = doc.Editor.GetPoint(pointOptions);
            doc.Editor.PointMonitor -= new PointMonitorEventHandler(Editor_TangentPointMonitor);

            Application.StatusBar.Panes.Remove(pane);

            if (pr.Status != PromptStatus.OK)
            {
                ClearTransientGraphics();
                return;
            }
            Point3d selP = pr.Value;
            ClearTransientGraphics();
            Line line;
            Arc arc;
            Point3d P1 = Point3d.Origin;
            Point2d C = Point2d.Origin;
            double R0 = 0;
            string type = "Line";
            if (_ent.GetType() == typeof(Arc))
            {
                arc = (Arc)_ent;
                P1 = arc.GetClosestPointTo(selP, false);
                // Rotating the center 90 degrees about P1 gives a point along the tangent; for
                // center (0,0) and P1 (10,0), Cn is (10,-10), straight down, perpendicular to the
                // radius.
                Point3d Cn = arc.Center.RotateBy(Math.PI / 2, Vector3d.ZAxis, P1);
                Vector3d vector = P1.GetVectorTo(Cn);
                vector = vector.GetNormal();
                // ptline and ptarc lie 25 units on either side of P1 along the tangent; later they
                // serve only as the two candidate directions.
                ptline = P1.Add(vector.MultiplyBy(25));
                vector = P1.GetVectorTo(Cn);
                vector = vector.GetNormal();
                ptarc = P1.Add(vector.MultiplyBy(-25));
            }
            else
            {
                if(_ent.GetXDataForApplication("DUCKPLAN") == null)
                {
                    // A polyline without DUCKPLAN xdata takes its tangent direction from the first
                    // derivative at the closest point.
                    Polyline polyline = (Polyline)_ent;
                    P1 = polyline.GetClosestPointTo(selP, false);
                    Vector3d deriv = polyline.GetFirstDerivative(P1);
                    Vector3d vector = deriv.GetNormal();
                    ptline = P1.Add(vector.MultiplyBy(25));
                    vector = deriv.GetNormal();
                    ptarc = P1.Add(vector.MultiplyBy(-25));
                }
                else
                {
                    // Only clothoid polylines offer the Arc choice; every other element always
                    // produces a line.
                    PromptKeywordOptions pko = new PromptKeywordOptions("\nChoose element to construct");
                    pko.Keywords.Add("Line");//0
                    pko.Keywords.Add("Arc");//1
                    pko.AppendKeywordsToMessage = true;

                    PromptResult pres = doc.Editor.GetKeywords(pko);
                    if (pres.Status != PromptStatus.OK)
                        return;
                    type = pres.StringResult;

                    Polyline csPolyline = (Polyline)_ent;
                    TypedValue[] tvs = csPolyline.GetXDataForApplication("DUCKPLAN").AsArray();
                    // The clothoid is rebuilt from its xdata, with the polyline start projected
                    // onto the XY plane as its origin.
                    Clothoid clot = new Clothoid(tvs, csPolyline.StartPoint.Convert2d(new Autodesk.AutoCAD.Geometry.Plane(0, 0, 1, 0)));
                    Point3d cnTemp = new Point3d(new Autodesk.AutoCAD.Geometry.Plane(0, 0, 1, 0), clot.Centar);
                    Line linet = new Line(cnTemp, selP);
                    Point3dCollection ptcol = new Point3dCollection();
                    // ExtendArgument lengthens the ray from the clothoid's Centar through the
                    // pick, so it meets the curve even when the pick lies short of it.
                    csPolyline.IntersectWith(linet, Intersect.ExtendArgument, ptcol, IntPtr.Zero, IntPtr.Zero);
                    if(ptcol.Count==0)
                    {
                        // If the ray misses the curve, the nearer polyline endpoint is used
                        // instead.
                        P1 = selP.DistanceTo(csPolyline.EndPoint) < selP.DistanceTo(csPolyline.StartPoint) ? csPolyline.EndPoint : csPolyline.StartPoint;
                    }
                    else
                    {
                        P1 = ptcol[0];
                    }
                    // R0 is the clothoid radius at P1; it becomes the radius of any arc built
                    // below.
                    R0 = clot.GetRadiusAt(P1);//new Radius
                    Vector3d vector3D = clot.GetVectorAt(P1);
                    vector3D = vector3D.GetNormal();
                    ptline = P1.Add(vector3D.MultiplyBy(25));
                    vector3D = clot.GetVectorAt(P1);
                    vector3D = vector3D.GetNormal();
                    ptarc = P1.Add(vector3D.MultiplyBy(-25));

                    // This copy keeps the original parameters but ends at radius R0; its Center
                    // serves as the center of the arc of radius R0.
                    Clothoid clot1 = new Clothoid(clot.A, clot.R0, R0, clot.Ppk, clot.Tang);
                    C = clot1.Center;
                    if (type=="Arc")
                    {
                        PromptDoubleOptions pdo = new PromptDoubleOptions("\nEnter radius value ");
                        pdo.DefaultValue = R0;
                        pdo.UseDefaultValue = true;
                        pdo.AllowZero = false;
                        pdo.AllowNegative = false;

                        PromptDoubleResult pdes = ed.GetDouble(pdo);
                        if (pdes.Status != PromptStatus.OK)
                            return;
                        double newR0 = pdes.Value;

                        // Only a radius larger than the one at P1 is applied. It moves P1 to the
                        // clothoid point with that radius and recomputes the center. Any other
                        // value leaves P1 and R0 as picked.
                        if (newR0 != R0)
                        {
                            if (newR0 > R0)
                            {
                                R0 = newR0;//new Radius
                                Point2d pcf0R = clot.GetPointAt(R0);
                                P1 = new Point3d(pcf0R.X, pcf0R.Y, 0);

                                Clothoid clot1f = new Clothoid(clot.A, clot.R0, R0, clot.Ppk, clot.Tang);
                                C = clot1f.Center;
                            }
                        }
                    }
                }
            }

            // The shared P records where the constructed element starts.
            P = P1;            //starting point of radius line

            pointOptions = new PromptPointOptions("\nPick side-length");
            pointOptions.BasePoint = P1;
            pointOptions.UseBasePoint = true;
            // The rubber band is anchored at P1, and no monitor is attached, so this pick shows no
            // tangent preview.
            pr = doc.Editor.GetPoint(pointOptions);
            if (pr.Status != PromptStatus.OK)
            {
                ClearTransientGraphics();
                return;
            }
            Point3d selP1 = pr.Value;
            ClearTransientGraphics();
            // For a line, this distance is its length; for an arc, selP1 sets only the end angle,
            // and the radius stays R0.
            double distance = P1.DistanceTo(selP1);
            if (type == "Line")
            {
                // The line follows whichever tangent direction is nearer the second pick, with
                // ties going to ptarc. For P1 (0,0), ptline (25,0), ptarc (-25,0) and a pick at
                // (10,3), it runs toward +x with length about 10.44.
                if (selP1.DistanceTo(ptarc) <= selP1.DistanceTo(ptline))
                {
                    Vector3d vector = P1.GetVectorTo(ptarc);
                    vector = vector.GetNormal();
                    ptarc = P1.Add(vector.MultiplyBy(distance));
                }
                else
                {
                    Vector3d vector = P1.GetVectorTo(ptline);
                    vector = vector.GetNormal();
                    ptarc = P1.Add(vector.MultiplyBy(distance));
                }
                line = new Line(P1, ptarc);
                _ent = line;
            }
            else
            {
                Point3d cntemp = new Point3d(C.X, C.Y, 0);
                // AutoCAD arcs run counterclockwise from the start angle to the end angle, so the
                // start is the point from which the counterclockwise sweep to the other is shorter.
                if ((CsUtil.angle(cntemp, P1) - CsUtil.angle(cntemp, selP1) + 2 * Math.PI) % (2 * Math.PI) < Math.PI)
                {
                    ptarc = selP1;
                    ptline = P1;
                }
                else
                {
                    ptarc = P1;
                    ptline = selP1;
                }
                arc = new Arc(cntemp, R0, CsUtil.angle(cntemp, ptarc), CsUtil.angle(cntemp, ptline));
                _ent = arc;
            }
            // The document is locked while the new entity is written to the current space, model
            // or paper, whichever is active.
            DocumentLock dl = doc.LockDocument();
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btrec = (BlockTableRecord)trans.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                btrec.AppendEntity(_ent);
                // Registering the new entity with the transaction lets Commit make it a
                // database-resident object.
                trans.AddNewlyCreatedDBObject(_ent, true);
                trans.Commit();
            }
            dl.Dispose();
        }
        private static void Editor_TangentPointMonitor(object sender, PointMonitorEventArgs e)
        {
            // Runs on every cursor move during the first point prompt and rebuilds the whole
            // preview from _ent and the computed cursor point.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;
            DocumentLock dl = doc.LockDocument();

            Point3d pt = e.Context.ComputedPoint;
            // The previous preview is erased before drawing, so only the drawables for the current
            // cursor position remain.
            ClearTransientGraphics();
            // Every drawable added below goes into this list, so it can be removed again on the
            // next move or when the command ends.
            _transientgraphics = new List<Drawable>();

            TransientManager transientManager = TransientManager.CurrentTransientManager;
            // This value is passed to AddTransient as its sub-drawing-mode argument; the visible
            // colours come from each entity's ColorIndex.
            int colorindex = 128;

            Point3d ptarc = Point3d.Origin;
            Point3d ptline = Point3d.Origin;
            // The tangent points are found in the same way as in TangentOnElement, but here from
            // the live cursor point.
            if (_ent.GetType() == typeof(Arc))
            {
                Arc arc = (Arc)_ent;
                Point3d P1 = arc.GetClosestPointTo(pt, false);
                Point3d Cn = arc.Center.RotateBy(Math.PI / 2, Vector3d.ZAxis, P1);
                Vector3d vector = P1.GetVectorTo(Cn);
                vector = vector.GetNormal();
                ptline = P1.Add(vector.MultiplyBy(25));
                vector = P1.GetVectorTo(Cn);
                vector = vector.GetNormal();
                ptarc = P1.Add(vector.MultiplyBy(-25));
            }
            else
            {
                if (_ent.GetXDataForApplication("DUCKPLAN") == null)
                {
                    Polyline polyline = (Polyline)_ent;

                    Point3d P2 = polyline.GetClosestPointTo(pt, false);
                    Vector3d deriv = polyline.GetFirstDerivative(P2);
                    Vector3d vector = deriv.GetNormal();
                    ptline = P2.Add(vector.MultiplyBy(25));
                    vector = deriv.GetNormal();
                    ptarc = P2.Add(vector.MultiplyBy(-25));
                }
                else
                {
                    Polyline csPolyline = (Polyline)_ent;
                    TypedValue[] tvs = csPolyline.GetXDataForApplication("DUCKPLAN").AsArray();
                    Clothoid clot = new Clothoid(tvs, csPolyline.StartPoint.Convert2d(new Autodesk.AutoCAD.Geometry.Plane(0, 0, 1, 0)));
                    Point3d cnTemp = new Point3d(new Autodesk.AutoCAD.Geometry.Plane(0, 0, 1, 0), clot.Centar);
                    Line linet = new Line(cnTemp, pt);
                    Point3dCollection ptcol = new Point3dCollection();
                    csPolyline.IntersectWith(linet, Intersect.ExtendArgument, ptcol, IntPtr.Zero, IntPtr.Zero);

                    Point3d P2;
                    if (ptcol.Count == 0)
                    {
                        P2 = pt.DistanceTo(csPolyline.EndPoint) < pt.DistanceTo(csPolyline.StartPoint) ? csPolyline.EndPoint : csPolyline.StartPoint;
                    }
                    else
                    {
                        P2 = ptcol[0];
                    }

                    double R0 = clot.GetRadiusAt(P2);//new Radius
                    Vector3d vector3D = clot.GetVectorAt(P2);
                    vector3D = vector3D.GetNormal();
                    ptline = P2.Add(vector3D.MultiplyBy(25));
                    vector3D = clot.GetVectorAt(P2);
                    vector3D = vector3D.GetNormal();
                    ptarc = P2.Add(vector3D.MultiplyBy(-25));

                    Clothoid clot1 = new Clothoid(clot.A, clot.R0, R0, clot.Ppk, clot.Tang);
                    Point2d C = clot1.Center;

                    // For clothoids, the preview adds the circle of curvature at the hovered
                    // point, using the same center and radius an Arc choice would start from.
                    Circle central = new Circle(new Point3d(C.X, C.Y, 0), Vector3d.ZAxis, R0);
                    central.ColorIndex = 2;
                    _transientgraphics.Add(central);
                    transientManager.AddTransient(central, TransientDrawingMode.Main, colorindex, new IntegerCollection());

                    // The radius appears with three decimals, for example R=250.000, both in the
                    // cursor tooltip and in the status-bar pane.
                    e.AppendToolTipText(string.Format("R={0:F3}", R0));
                    pane.Text = string.Format("R={0:F3}", R0);
                }

            }
            // An infinite line through the two 25-unit tangent points previews the tangent
            // direction across the whole view.
            Xline xline = new Xline();
            xline.BasePoint = ptline;
            xline.SecondPoint = ptarc;
            xline.ColorIndex = 7;
            _transientgraphics.Add(xline);
            transientManager.AddTransient(xline, TransientDrawingMode.Main, colorindex, new IntegerCollection());
            dl.Dispose();
        }
        #endregion
    }
}
