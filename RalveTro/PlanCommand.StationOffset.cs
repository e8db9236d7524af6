/*
 * Provides AutoCAD commands that label curve data for a picked chain of arcs and polylines, check
 * or edit an alignment's tangency, and report the station and offset of picked points against an
 * alignment. LABELCURVEDATA walks the picked elements in order, summing their angles and tracking
 * a start and an end tangent line, then passes the collected rows and the tangents' intersection
 * to CSAlignment.LabelCurveElements. STATIONOFFSET stores the alignment table in the static
 * _activehcl and the profile frame in _profOkvir before it attaches ed_PointMonitorStationOffset,
 * which reads both on every cursor move. The _StatOffsetMonitorActive flag guards against
 * attaching that handler twice. Text height and precision carry over between commands through the
 * USERR1 and USERI4 system variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Colors;

using BellaVan;
using LorraLix;
using RalveTro;

namespace RalveTro
{
    public partial class PlanCommand
    {
        #region AUTOCAD COMMANDS
        /// <summary>
        /// Entry point for LABELCURVEDATA: a label dialog, optional settings, a sequence of arc or
        /// polyline picks, then one call that labels everything collected.
        /// </summary>
        [CommandMethod("LABELCURVEDATA")]
        public static void LabelCurveData()
        {
            // A failed license check ends the command before any dialog or prompt.
            if (!LicenseManager.Instance.TestValid()) return;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            CurveDataLabelsDlg dlg = new CurveDataLabelsDlg();

            // Only Cancel ends the command here; any other result continues, and dlg._dataList is
            // read at the very end.
            System.Windows.Forms.DialogResult res = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, dlg, true);
            if (res == System.Windows.Forms.DialogResult.Cancel) return;

            // A USERR1 of zero falls back to a text height of 2.5, while USERI4 is used as it
            // stands.
            double userr1 = double.Parse(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("USERR1").ToString());
            int useri4 = int.Parse(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("USERI4").ToString());
            double tekst_visina = userr1 != 0 ? userr1 : 2.5;
            int preciznost = useri4;

            //Write Status
            ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", tekst_visina, preciznost);

            // Rows are added in pick order: each polyline adds three, each arc five, and three
            // summary rows follow the loop.
            List<Tuple<string, double>> curvedata = new List<Tuple<string, double>>();
            Point3d? Plocation = new Point3d?(Point3d.Origin);
            // Set when the first element is an arc, so the next polyline can decide which end of
            // that arc starts the chain.
            bool reset = false;
            PromptEntityOptions PromEntite = new PromptEntityOptions("\nPick entity");

            PromEntite.Keywords.Add("Settings");
            PromEntite.AppendKeywordsToMessage = true;
            PromEntite.SetRejectMessage("\nPlease select ARC or POLYLINE!!!");
            // The true flag requires an exact class match, which is why the loop below can cast
            // every pick to Curve and test exact types.
            PromEntite.AddAllowedClass(typeof(Arc), true);
            PromEntite.AddAllowedClass(typeof(Polyline), true);

            PromptEntityResult resEnt = doc.Editor.GetEntity(PromEntite);

            // Each Settings keyword asks for height and then precision, saves both to the system
            // variables and repeats the pick; cancelling either prompt ends the command without
            // drawing anything.
            while (resEnt.Status == PromptStatus.Keyword)
            {
                //PROMT SETTINGS WORD
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nText height");

                pdo.DefaultValue = tekst_visina;
                pdo.UseDefaultValue = true;
                pdo.AllowNegative = false;
                pdo.AllowZero = false;

                PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);

                if (pdr.Status != PromptStatus.OK) return;

                tekst_visina = pdr.Value;

                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("USERR1", tekst_visina);

                //get precision
                PromptIntegerOptions pio = new PromptIntegerOptions("\nDecimal precision");

                pio.DefaultValue = preciznost;
                pio.UseDefaultValue = true;
                pio.AllowNegative = false;

                PromptIntegerResult pir = doc.Editor.GetInteger(pio);

                if (pir.Status != PromptStatus.OK) return;

                preciznost = pir.Value;

                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("USERI4", preciznost);

                //Write Status
                ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", tekst_visina, preciznost);

                resEnt = doc.Editor.GetEntity(PromEntite);
            }

            #region START TRANSACTION

            // The lock covers the transaction and the labelling call, and is disposed on both exit
            // paths below.
            DocumentLock doclock = doc.LockDocument();

            // The transaction only reads curves and xdata and is never committed.
            using (Transaction mytrans = doc.Database.TransactionManager.StartTransaction())
            {
                // vect1/point1 describe the start tangent line and vect2/point2 the end tangent
                // line; with no picks these defaults are the X and Y axes through the origin,
                // which meet at the origin.
                Vector3d vect1 = Vector3d.XAxis;
                Vector3d vect2 = Vector3d.YAxis;

                Point3d point1 = Point3d.Origin;
                Point3d point2 = Point3d.Origin;

                // i counts processed picks, dangle sums the turning angle, and ptmp holds the
                // chaining point used to orient later arcs.
                int i = 0;
                double dangle = 0;
                Point3d ptmp = Point3d.Origin;

                while (resEnt.Status == PromptStatus.OK)
                {
                    ObjectId entId = resEnt.ObjectId;
                    Curve curve = (Curve)mytrans.GetObject(entId, OpenMode.ForRead);

                    if (curve.GetType() == typeof(Polyline))
                    {
                        ResultBuffer rb = curve.GetXDataForApplication("DUCKPLAN");
                        // When the chain began with an arc and this polyline ends within 0.001 of
                        // the arc end chosen as start, the arc's other end and its tangent become
                        // the start instead.
                        if (reset)
                        {
                            reset = false;

                            if (point1.DistanceTo(curve.EndPoint) < 0.001)
                            {
                                vect1 = vect2;
                                point1 = point2;
                            }
                        }

                        double a = 0;
                        double l1 = 0;
                        double l = 0;
                        double l2 = 0;
                        double t = 0;
                        double t1 = 0;

                        // Without DUCKPLAN xdata all six values stay zero, so the polyline adds
                        // zero rows and zero angle and does not move either tangent.
                        if (rb != null)
                        {
                            // Item 1 of the xdata is a Point3d packing a, r and l1 into X, Y and
                            // Z.
                            a = ((Point3d)rb.AsArray()[1].Value)[0];
                            double r = ((Point3d)rb.AsArray()[1].Value)[1];
                            bool rnz = r != 0 ? true : false;
                            l1 = ((Point3d)rb.AsArray()[1].Value)[2];
                            // Worked example: a=100, l1=200, r=400 gives l=10000/200=50,
                            // l2=10000/400=25, t=50/400=0.125 and t1=-625/20000=-0.03125, so Tau
                            // is 0.09375 and length 25; with r=0, l2 and t1 stay 0 and Tau is
                            // 0.125.
                            l = a * a / l1;
                            l2 = rnz ? a * a / r : 0;
                            t = l / (2 * l1);
                            t1 = rnz ? -1 * Math.Sign(a) * l2 * l2 / (2 * a * a) : 0;

                            // A first polyline supplies both tangents: item 2's vector at its
                            // start point, and that vector rotated by t at its end point,
                            // clockwise for positive a and counterclockwise for negative a.
                            if (i == 0)
                            {
                                vect1 = ((Point3d)rb.AsArray()[2].Value).GetAsVector();
                                point1 = curve.StartPoint;
                                ptmp = curve.EndPoint;
                                vect2 = vect1.RotateBy(-1 * Math.Sign(a) * t, Vector3d.ZAxis);
                                point2 = curve.EndPoint;
                            }
                            else
                            {
                                // A later polyline supplies only the end tangent, taking item 2's
                                // vector at its own start point.
                                vect2 = ((Point3d)rb.AsArray()[2].Value).GetAsVector();
                                point2 = curve.StartPoint;
                                ptmp = curve.StartPoint;
                            }
                        }

                        //preca
                        curvedata.Add(new Tuple<string, double>("A parameter", Math.Abs(a)));
                        // Tau and the summed angle use the net value t - |t1|, matching the worked
                        // example above.
                        curvedata.Add(new Tuple<string, double>("Tau", (t - Math.Abs(t1))));
                        curvedata.Add(new Tuple<string, double>("Length of transitional curve", (l - l2)));
                        dangle = dangle + (t - Math.Abs(t1));

                    }
                    else if (curve.GetType() == typeof(Arc))
                    {
                        // At i == 0 ptmp is still the origin, so unless the arc starts at the
                        // origin its end point becomes point1 and its start point becomes point2;
                        // the reset flag lets the following polyline swap them.
                        if (i == 0)
                        {
                            reset = true;
                            vect1 = ptmp.DistanceTo(curve.StartPoint) < 0.001 ? curve.GetFirstDerivative(curve.StartPoint) : curve.GetFirstDerivative(curve.EndPoint);
                            point1 = ptmp.DistanceTo(curve.StartPoint) < 0.001 ? curve.StartPoint : curve.EndPoint;

                            vect2 = ptmp.DistanceTo(curve.StartPoint) < 0.001 ? curve.GetFirstDerivative(curve.EndPoint) : curve.GetFirstDerivative(curve.StartPoint);
                            point2 = ptmp.DistanceTo(curve.StartPoint) < 0.001 ? curve.EndPoint : curve.StartPoint;
                        }
                        else
                        {
                            // For a later arc the end tangent is taken at the end away from ptmp;
                            // arcs never update ptmp, so it still refers to the last polyline.
                            vect2 = ptmp.DistanceTo(curve.StartPoint) < 0.001 ? curve.GetFirstDerivative(curve.EndPoint) : curve.GetFirstDerivative(curve.StartPoint);
                            point2 = ptmp.DistanceTo(curve.StartPoint) < 0.001 ? curve.EndPoint : curve.StartPoint;
                        }

                        double a = ((Arc)curve).Length;
                        // TotalAngle is in radians and is added unsigned to the turning angle.
                        dangle = dangle + ((Arc)curve).TotalAngle;

                        //preca
                        curvedata.Add(new Tuple<string, double>("Radius", ((Arc)curve).Radius));
                        curvedata.Add(new Tuple<string, double>("Theta", ((Arc)curve).TotalAngle));
                        curvedata.Add(new Tuple<string, double>("Length of circular curve", a));
                        curvedata.Add(new Tuple<string, double>("Cx", ((Arc)curve).Center.X));
                        curvedata.Add(new Tuple<string, double>("Cy", ((Arc)curve).Center.Y));
                    }

                    // Any non-OK result, such as Enter or Esc, ends the loop.
                    PromEntite.Message = "\nPick next entity";
                    resEnt = doc.Editor.GetEntity(PromEntite);
                    i = i + 1;
                }
                // Each tangent is given to inters2d as two points, the tangent point and that
                // point moved by its direction vector.
                Plocation = BellaVan.CsUtil.inters2d(point1, point1.Add(vect1), point2, point2.Add(vect2), false);
                if (Plocation == null)
                {
                    ed.WriteMessage("\nTangent lines do not intersect!\n");
                    doclock.Dispose();
                    return;
                }

                // The two rows both named "Tangent" are the distances from the start and from the
                // end tangent point to the intersection.
                curvedata.Add(new Tuple<string, double>("Turning angle", dangle));
                curvedata.Add(new Tuple<string, double>("Tangent", point1.DistanceTo(Plocation.Value)));
                curvedata.Add(new Tuple<string, double>("Tangent", point2.DistanceTo(Plocation.Value)));
            }
            #endregion

            // Plocation holds a value here; when inters2d finds no intersection, for example with
            // parallel tangents, the command has already ended.
            CSAlignment.LabelCurveElements(curvedata, dlg._dataList, Plocation.Value, "Standard", tekst_visina, preciznost, "", 0);

            // Releases the document lock after labelling on the success path.
            doclock.Dispose();
        }

        /// <summary>
        /// TESTTANGENCY runs without a license check and asks for an alignment only when none is
        /// passed in.
        /// </summary>
        [CommandMethod("TESTTANGENCY")]
        public static void HclTangTest(string osovina = "")
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = doc.Database;

            if (osovina == "" || osovina == null)
            {
                // Only OK from the selection dialog continues; strResult supplies the alignment
                // name.
                SelectDesignItem sdi = new SelectDesignItem("ELRILOR_Alignments", false);
                System.Windows.Forms.DialogResult res = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(sdi);
                if (res != System.Windows.Forms.DialogResult.OK) return;

                osovina = sdi.strResult;
            }

            List<string[]> datatable = GetHclFromXrecord(osovina);
            List<Point3d> discreps;
            // Returns false when tangency fails and fills discreps with the points of the
            // discrepancies.
            bool valid = CSAlignment.TestTangency(osovina, out discreps);

            if (!valid)
            {
                TransientManager tm = TransientManager.CurrentTransientManager;

                foreach (Point3d pt in discreps)
                {
                    // Each discrepancy is marked by a white transient circle of radius 5 drawing
                    // units lying in the XY plane.
                    Circle cir = new Circle(pt, Vector3d.ZAxis, 5);
                    cir.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(255, 255, 255);
                    SurfaceCmd._transientgraphics = new DBObjectCollection();
                    SurfaceCmd._transientgraphics.Add(cir);
                    tm.AddTransient(cir, TransientDrawingMode.Main, 128, new IntegerCollection());
                }

                tm.Dispose();

                ed.WriteMessage("\nTangency test FAILED!\nFound {0} discrepancies!\n", discreps.Count);
                // The list is numbered from 1, matching the count printed above.
                for (int i = 0; i < discreps.Count; i++)
                {
                    ed.WriteMessage("\n{0}: {1},{2}", i + 1, discreps[i].X, discreps[i].Y);
                }
            }
            else ed.WriteMessage("\nTangency test SUCCEDED!\n");
        }

        /// <summary>
        /// DYNAMICALIGNMENT asks for an alignment unless one is passed and builds its editable
        /// tangent polygon.
        /// </summary>
        [CommandMethod("DYNAMICALIGNMENT")]
        public static void DynamicHcl(string osovina = "")
        {
            if (!LicenseManager.Instance.TestValid()) return;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = doc.Database;

            if (osovina == "" || osovina == null)
            {
                SelectDesignItem sdi = new SelectDesignItem("ELRILOR_Alignments", false);
                System.Windows.Forms.DialogResult res = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(sdi);
                if (res != System.Windows.Forms.DialogResult.OK) return;

                osovina = sdi.strResult;
            }

            List<string[]> datatable = GetHclFromXrecord(osovina);

            // The lock is held only for the TangentPolygon call and is released by the using block
            // even if that call throws.
            using (doc.LockDocument()) CSAlignment.TangentPolygon(osovina, "Typical", true, true);


            ed.WriteMessage("\nUse tangent polygon's vertices to modify alignment geometry!");
        }

        /// <summary>
        /// STATIONOFFSET loops over point picks, printing each point's station and offset and
        /// optionally placing a multileader label, while the point monitor previews the result
        /// under the cursor.
        /// </summary>
        [CommandMethod("STATIONOFFSET")]
        public static void StationOffset(string Osovina = "")
        {
            if (!LicenseManager.Instance.TestValid()) return;

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = doc.Database;
           
            List<string[]> tablica_hcl = new List<string[]>();
            string ime_osovine = "";

            if (Osovina == "" || Osovina == null)
            {
                SelectDesignItem itemSelect = new SelectDesignItem("ELRILOR_Alignments", false);
                System.Windows.Forms.DialogResult tmpresult = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, itemSelect, true);
                ime_osovine = itemSelect.strResult;
                tablica_hcl = GetHclFromXrecord(itemSelect.strResult);
            }
            else
            {
                ime_osovine = Osovina;
                tablica_hcl = GetHclFromXrecord(ime_osovine);
            }

            // The lock is held only while the application name is registered; each label later
            // takes its own lock.
            DocumentLock doclock = doc.LockDocument();

            #region REGAPPTABLE
            string regname = "CECS_StationOffset";
            AddRegAppTableRecord(regname);

            // Every leader created below carries this xdata: the registered application name
            // followed by the alignment name.
            TypedValue[] tvs = new TypedValue[2] {
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, regname),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, ime_osovine)
                };
            #endregion REGAPPTABLE

            doclock.Dispose();

            //parse USER VARS
            double userr1 = double.Parse(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("USERR1").ToString());
            int useri4 = int.Parse(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("USERI4").ToString());
            // As in LABELCURVEDATA, a zero USERR1 falls back to 2.5.
            double tekst_visina = userr1 != 0 ? userr1 : 2.5;
            int preciznost = useri4;
            // These statics are read by the point monitor; _profOkvir is assigned only when a
            // profile exists and is left unchanged otherwise, and a non-Polyline result assigns
            // null.
            _activehcl = tablica_hcl;
            Entity tmpent = BellaVan.BellaVan.GetProfileForAlignment(ime_osovine);
            bool ispolveza = tmpent != null ? true : false;
            if (ispolveza) _profOkvir = tmpent as Polyline;

            //Write Status
            ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", tekst_visina, preciznost);

            #region PROMPT SETTINGS

            // Without the flag a second subscription would run the monitor twice on every cursor
            // move.
            if (!_StatOffsetMonitorActive)
            {
                doc.Editor.PointMonitor += new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                _StatOffsetMonitorActive = true;
            }

            PromptPointOptions opt = new PromptPointOptions("\nPick point");

            opt.Keywords.Add("Settings");
            opt.AppendKeywordsToMessage = true;
            // AllowNone lets Enter end the command from the point prompt.
            opt.AllowNone = true;

            PromptPointResult res = ed.GetPoint(opt);

            // Same settings loop as LABELCURVEDATA, except that height has no sign or zero limit;
            // a cancel detaches the monitor before returning.
            while (res.Status == PromptStatus.Keyword)
            {
                //PROMT SETTINGS WORD
                PromptDoubleOptions pdo = new PromptDoubleOptions("\nText height");

                pdo.DefaultValue = tekst_visina;
                pdo.UseDefaultValue = true;

                PromptDoubleResult pdr = doc.Editor.GetDouble(pdo);

                if (pdr.Status != PromptStatus.OK)
                {
                    ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                    _StatOffsetMonitorActive = false;
                    return;
                }

                tekst_visina = pdr.Value;

                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("USERR1", tekst_visina);

                PromptIntegerOptions pio = new PromptIntegerOptions("\nPrecision");

                pio.DefaultValue = preciznost;
                pio.UseDefaultValue = true;
                pio.AllowNegative = false;

                PromptIntegerResult pir = doc.Editor.GetInteger(pio);

                if (pir.Status != PromptStatus.OK)
                {
                    ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                    _StatOffsetMonitorActive = false;
                    return;
                }

                preciznost = pir.Value;

                Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("USERI4", preciznost);

                //Write Status
                ed.WriteMessage("\nText height: {0:F2}\tDecimal precision: {1}\n", tekst_visina, preciznost);

                res = ed.GetPoint(opt);
            }

            #endregion

            opt.AppendKeywordsToMessage = true;

            // Esc and Enter end the loop; every other status is handled as a pick.
            while (res.Status != PromptStatus.Cancel && res.Status != PromptStatus.None)
            {
                Point3d pt = res.Value;
                double stat = 0;
                double offset = 0;

                // Returns the matching point on the alignment, or null when none is found, and
                // fills stat and offset.
                Point3d? stpt = BellaVan.BellaVan.GetStationOffsetHcl(tablica_hcl, pt, out stat, out offset);

                if (stpt != null) ed.WriteMessage("\nStation: {0}   Offset: {1}", stat, offset);
                else ed.WriteMessage("\nNo valid point on alignment found!");

                // Removes the monitor's preview line so it does not stay on screen during the
                // label pick.
                SurfaceCmd.ClearTransientGraphics();

                if (stpt != null)
                {
                    try
                    {
                        // The monitor is detached while the label point is picked, so moving the
                        // cursor does not redraw station previews for the label position.
                        ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                        _StatOffsetMonitorActive = false;

                        PromptPointOptions opt2 = new PromptPointOptions("\nPick label location");
                        opt2.BasePoint = pt;
                        opt2.UseBasePoint = true;
                        opt2.UseDashedLine = true;

                        PromptPointResult res2 = ed.GetPoint(opt2);

                        // A cancelled label pick reattaches the monitor and starts the next point
                        // pick without creating a leader.
                        if (res2.Status != PromptStatus.OK)
                        {
                            // When the label pick is cancelled, the monitor is attached again and
                            // the next point is asked for before the loop continues.
                            if (!_StatOffsetMonitorActive)
                            {
                                doc.Editor.PointMonitor += new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                                _StatOffsetMonitorActive = true;
                            }
                            res = ed.GetPoint(opt);
                            continue;
                        }

                        // The label takes X and Y from the second pick and the elevation of the
                        // measured point.
                        Point3d labelpt = new Point3d(res2.Value.X, res2.Value.Y, pt.Z);

                        doclock = doc.LockDocument();

                        // An open-close transaction that is committed once the leader has been
                        // appended.
                        using (Transaction tr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartOpenCloseTransaction())
                        {
                            BlockTableRecord currentSpace = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);

                            // Create the Multileader and give it 2 points
                            // Setting the ContentType so that it has MText
                            MLeader mleader = new MLeader();

                            // Arrow size scales with the text, so a height of 2.5 gives an arrow
                            // of 1.5.
                            mleader.ArrowSize = 0.6 * tekst_visina;
                            // The leader line is created at the label point and then gets a first
                            // vertex at the measured point.
                            int lineIndex = mleader.AddLeaderLine(labelpt);
                            mleader.AddFirstVertex(lineIndex, pt);
                            mleader.ContentType = ContentType.MTextContent;
                            // Plane coefficients (0, 0, 1, -z) describe z = pt.Z, so the leader
                            // lies horizontally at the measured elevation.
                            mleader.SetPlane(new Plane(0, 0, 1, -1 * pt.Z)); // standard XY plane
                            mleader.EnableDogleg = true;
                            mleader.EnableLanding = true;

                            // Let's make this a bit more fun by adding some text content
                            MText mtext = new MText();
                            // Text reads station/offset: the station comes from realtostat, and
                            // with precision 2 an offset of -3.14159 becomes "-3.14".
                            mtext.Contents = BellaVan.CsUtil.realtostat(stat, preciznost) + "/" + string.Format("{0:F" + preciznost.ToString() + "}", offset);
                            mtext.TextHeight = tekst_visina;
                            mleader.MText = mtext;

                            //xdata
                            mleader.XData = new ResultBuffer(tvs);

                            // Add the MLEADER to the modelspace
                            currentSpace.AppendEntity(mleader);
                            // Registers the new leader with the transaction so the commit keeps it
                            // in the database.
                            tr.AddNewlyCreatedDBObject(mleader, true);

                            // Save the new objects to the database
                            tr.Commit();
                        }

                        doclock.Dispose();

                    }
                    catch (System.Exception e)
                    {
                        // A failure while labelling is shown in a message box and the loop goes on
                        // to the next pick.
                        System.Windows.Forms.MessageBox.Show(e.Message);
                    }
                }

                // Reattaches the monitor after a label was placed or when no station was found.
                if (!_StatOffsetMonitorActive)
                {
                    doc.Editor.PointMonitor += new PointMonitorEventHandler(ed_PointMonitorStationOffset);
                    _StatOffsetMonitorActive = true;
                }

                res = ed.GetPoint(opt);
            }

            // On normal exit the monitor is detached, the profile reference cleared and any
            // preview removed.
            ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
            _StatOffsetMonitorActive = false;
            _profOkvir = null;
            SurfaceCmd.ClearTransientGraphics();
        }
        #endregion AUTOCAD COMMANDS

        #region PointMonitors
        /// <summary>
        /// Point monitor handler: on each cursor move it shows station and offset as a tooltip and
        /// draws transient preview lines, using _activehcl and _profOkvir set by STATIONOFFSET.
        /// </summary>
        public static void ed_PointMonitorStationOffset(object sender, PointMonitorEventArgs e)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            SurfaceCmd.ClearTransientGraphics();

            Point3d pt = e.Context.ComputedPoint;

            List<string[]> tablica_hcl = _activehcl;
            double stat, offset;

            Point3d? stpt2 = BellaVan.BellaVan.GetStationOffsetHcl(tablica_hcl, pt, out stat, out offset);

            // The tooltip always shows five decimals, whatever precision the command uses.
            if (stpt2 != null) e.AppendToolTipText("\nStation: " + BellaVan.CsUtil.realtostat(stat, 5) + string.Format("\nOffset: {0:F5}", offset));

            SurfaceCmd.ClearTransientGraphics();

            if (stpt2 != null)
            {
                //add crtica
                try
                {
                    // A fresh collection per move holds this move's preview lines, so the next
                    // ClearTransientGraphics removes them.
                    SurfaceCmd._transientgraphics = new DBObjectCollection();
                    TransientManager tm = TransientManager.CurrentTransientManager;
                    // Preview line from the cursor to its matching point on the alignment.
                    Line cir = new Line(pt, stpt2.Value);
                    cir.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(255, 255, 255);
                    SurfaceCmd._transientgraphics.Add(cir);
                    tm.AddTransient(cir, TransientDrawingMode.Main, 128, new IntegerCollection());
                }
                catch (System.Exception ed)
                {
                    System.Windows.Forms.MessageBox.Show(ed.Message);
                }

                // linija na km poprecnog
                if (_profOkvir != null)
                {
                    // This transaction only reads, and the early return below still disposes it
                    // through the using block.
                    using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        if (_profOkvir.GetXDataForApplication("CECS_ProfileView") == null) return;
                        // Items 1 and 2 of the CECS_ProfileView xdata are read as strings and
                        // items 3 to 5 as doubles; only originx is used below.
                        TypedValue[] tvs = _profOkvir.GetXDataForApplication("CECS_ProfileView").AsArray();
                        string profgroup = tvs[1].Value.ToString();
                        string nameprof = tvs[2].Value.ToString();
                        double originx = (double)tvs[3].Value;
                        double originy = (double)tvs[4].Value;
                        double originz = (double)tvs[5].Value;

                        // The frame's extents give its lower-left corner and its height.
                        Extents3d exts = ((Polyline)tr.GetObject(_profOkvir.ObjectId, OpenMode.ForRead)).GeometricExtents;
                        Point3d stpoint = exts.MinPoint;
                        Point3d endpoint = exts.MaxPoint;

                        try
                        {
                            TransientManager tm = TransientManager.CurrentTransientManager;
                            // Draws a vertical line at x = minX + (stat - originx) across the
                            // frame's height; with minX 1000, originx 200 and stat 250 it lies at
                            // x = 1050.
                            Line cir = new Line(stpoint.Add(new Vector3d(stat - originx, 0, 0)), stpoint.Add(new Vector3d(stat - originx, endpoint.Y - stpoint.Y, 0)));
                            cir.Color = Autodesk.AutoCAD.Colors.Color.FromRgb(255, 255, 255);
                            SurfaceCmd._transientgraphics.Add(cir);
                            tm.AddTransient(cir, TransientDrawingMode.Main, 128, new IntegerCollection());
                        }
                        catch (System.Exception ed)
                        {
                            System.Windows.Forms.MessageBox.Show(ed.Message);
                        }
                    }
                }
            }
        }
        #endregion POINTMONITORS
    }
}
