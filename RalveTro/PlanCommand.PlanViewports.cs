/*
 * Two AutoCAD commands that work on one alignment picked in a dialog, whose rows are read from an
 * xrecord by GetHclFromXrecord. FINDSTATIONOFFSET turns station/offset pairs, typed one at a time
 * or read from a .stf file, into plan points with FindPtByStationOffset. It labels each point with
 * an MLeader that carries XData under the CECS_StationOffset regapp. planVPORTS walks the
 * alignment in steps of a quarter of the corridor width and grows each window until the corridor
 * bends away from a straight chord or the window gets too tall or too long. It then draws one
 * closed rectangle per window, tagged with the alignment id and its start and end stations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Acap = Autodesk.AutoCAD.ApplicationServices.Application;

using static BellaVan.CsUtil;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using BellaVan;

namespace RalveTro
{
    public partial class PlanCommand
    {
        [CommandMethod("FINDSTATIONOFFSET")]
        public static void FindStationOffset()
        {
            // The command ends silently when the license check fails, before any prompt or dialog.
            if (!LicenseManager.Instance.TestValid()) return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.EditorInput.Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;

            #region Select design item of interest
            SelectDesignItem sdi = new SelectDesignItem("ELRILOR_Alignments", false);
            System.Windows.Forms.DialogResult dr = Acap.ShowModalDialog(sdi);
            // Each alignment row is a string array; planVPORTS reads index 1 of the first row as
            // the start station and index 2 of the last row as the end station.
            List<string[]> alignment = GetHclFromXrecord(sdi.strResult);
            #endregion

            #region Mark the found point with text in drawing

            DocumentLock docLock;
            TypedValue[] tTypedVal;
            // The document is locked because registering a regapp writes to the regapp table. The
            // XData values built here are shared by every leader this command creates: the regapp
            // name followed by the alignment id string.
            using (docLock = doc.LockDocument())
            {
                // register Regapp for find entities
                string regApp = "CECS_StationOffset";
                AddRegAppTableRecord(regApp);
                tTypedVal = new TypedValue[2] {
                    new TypedValue((int)DxfCode.ExtendedDataRegAppName, regApp),
                    new TypedValue((int)DxfCode.ExtendedDataAsciiString, sdi.strResult)
                };
            }
            #endregion


            double txth; int prec;
            // Text height and precision are kept between runs in the USERR1 and USERI4 system
            // variables. A stored height of zero falls back to 2.5, while a precision of zero is
            // used as is.
            txth = double.Parse(Application.GetSystemVariable("USERR1").ToString());
            prec = int.Parse(Application.GetSystemVariable("USERI4").ToString());
            txth = txth != 0 ? txth : 2.5;

            ed.WriteMessage($"\nText height: {txth:F2}\tDecimal precision: {prec}\n");

            // Besides a number, the Station prompt accepts the Settings and File keywords.
            PromptDoubleOptions pdro = new PromptDoubleOptions("\nStation");
            pdro.Keywords.Add("Settings"); pdro.Keywords.Add("File");
            pdro.AppendKeywordsToMessage = true;
            pdro.AllowNone = false;
            PromptDoubleResult pdrr = ed.GetDouble(pdro);
            // Each Settings pass asks for height and precision, with the current values as
            // defaults, and writes them back to the system variables before asking for the station
            // again. Cancelling either settings prompt ends the whole command.
            while (pdrr.Status == PromptStatus.Keyword && pdrr.StringResult == "Settings")
            {
                PromptDoubleOptions pdro1 = new PromptDoubleOptions("\nText height");
                pdro1.DefaultValue = txth;
                pdro1.UseDefaultValue = true;
                PromptDoubleResult pdrr1 = doc.Editor.GetDouble(pdro1);
                if (pdrr1.Status != PromptStatus.OK) return;
                txth = pdrr1.Value;
                Application.SetSystemVariable("USERR1", txth);

                PromptIntegerOptions pio = new PromptIntegerOptions("\nPrecision");
                pio.DefaultValue = prec;
                pio.UseDefaultValue = true;
                pio.AllowNegative = false;

                PromptIntegerResult pir = doc.Editor.GetInteger(pio);
                if (pir.Status != PromptStatus.OK) return;
                prec = pir.Value;
                Application.SetSystemVariable("USERI4", prec);
                ed.WriteMessage($"\nText height: {txth:F2}\tDecimal precision: {prec}\n");

                pdrr = ed.GetDouble(pdro);
            }
            // From here on the keyword list is no longer shown in the prompt text, although the
            // keywords stay registered on the options object.
            pdro.AppendKeywordsToMessage = false;

            if (pdrr.Status == PromptStatus.Keyword && pdrr.StringResult == "File")
            {
                PromptOpenFileOptions pofo = new PromptOpenFileOptions("Select STATIONS-OFFSET-ELEVATION data file:");
                pofo.Filter = "Stations/offset/elevation data file (*.stf)|*.stf";
                PromptFileNameResult pfnr = ed.GetFileNameForOpen(pofo);
                if (pfnr.Status != PromptStatus.OK) return;
                string filename = pfnr.StringResult;
                // Each array read from the file is used as station at index 0 and offset at index
                // 1.
                List<double[]> arr = LorraLix.SurfaceCmd.ReadSTFFile(filename);

                using (docLock = doc.LockDocument())
                {
                    // All labels from the file go through one transaction with a single commit at
                    // the end.
                    using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        Vector3d stationNormal = new Vector3d();
                        foreach (double[] f in arr)
                        {
                            Point3d? pt = BellaVan.BellaVan.FindPtByStationOffset(alignment, f[0], f[1], ref stationNormal);
                            // Pairs that cannot be placed on the alignment are skipped without any
                            // message.
                            if (pt == null)
                            {
                                continue;
                            }
                            Point3d start = pt.Value;
                            // Leader geometry scales with text height. With txth 2.5 the label
                            // point sits at start plus (20, -12.5), the leader line ends a further
                            // 25 to the right, and the arrow size is 1.0.
                            Point3d end = start + new Vector3d(8 * txth, -5 * txth, 0);
                            MLeader ml = new MLeader();
                            ml.ArrowSize = 0.4 * txth;
                            int i = ml.AddLeaderLine(end + new Vector3d(10 * txth, 0, 0));
                            ml.AddFirstVertex(i, start);
                            ml.ContentType = ContentType.MTextContent;
                            MText mtext = new MText();
                            // The label reads station/offset. The inner interpolation builds a
                            // format such as "{0:F2}" when prec is 2, so an offset of 3.456 prints
                            // as 3.46.
                            mtext.Contents = $"{BellaVan.CsUtil.realtostat(f[0], prec)}/{string.Format($"{{0:F{prec}}}", f[1])}";
                            mtext.TextHeight = txth;
                            ml.MText = mtext;

                            // Tag entity with regapp
                            ml.XData = new ResultBuffer(tTypedVal);

                            btr.AppendEntity(ml);
                            tr.AddNewlyCreatedDBObject(ml, true);
                        }
                        tr.Commit();
                    }
                }
            }
            else
            {
                // In the interactive loop pdrr first holds the station and then the offset,
                // because the same options object is reused with only its message changed.
                double start;
                while (pdrr.Status != PromptStatus.Cancel)
                {
                    start = pdrr.Value;
                    pdro.Message = "\nOffset";
                    // The Offset prompt reuses pdro, so every exit path below resets its message
                    // to "\nStation" before asking again.
                    pdro.DefaultValue = 0;

                    pdrr = ed.GetDouble(pdro);
                    double offset = pdrr.Value;
                    Vector3d stationNormal = new Vector3d();
                    Point3d? sp = BellaVan.BellaVan.FindPtByStationOffset(alignment, start, offset, ref stationNormal);
                    if (sp != null)
                    {
                        ed.WriteMessage("\nX: {0}\tY: {1}", sp.Value.X, sp.Value.Y);

                        Point3d wpt = (Point3d)sp;
                        try
                        {
                            PromptPointOptions po = new PromptPointOptions("\nPick label location");
                            // A dashed rubber band from the computed point helps the user pick
                            // where the label goes.
                            po.BasePoint = wpt;
                            po.UseBasePoint = true;
                            po.UseDashedLine = true;
                            PromptPointResult pr = ed.GetPoint(po);
                            // If no label location is given, no leader is made and the loop moves
                            // straight on to the next station.
                            if (pr.Status != PromptStatus.OK)
                            {
                                pdro.Message = "\nStation";
                                pdrr = ed.GetDouble(pdro);
                                continue;
                            }

                            Point3d txtLoc = pr.Value;

                            // Each label is committed in its own transaction, so labels made
                            // earlier stay in the drawing even if a later one fails.
                            using (var tr = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartOpenCloseTransaction())
                            {
                                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                                MLeader ml = new MLeader();
                                ml.ArrowSize = 0.4 * txth;
                                // The arrow points at the computed alignment point, and the leader
                                // line ends 10 text heights to the right of the picked location.
                                int i = ml.AddLeaderLine(txtLoc + new Vector3d(10 * txth, 0, 0));
                                ml.AddFirstVertex(i, wpt);
                                ml.ContentType = ContentType.MTextContent;
                                MText mtext = new MText();
                                mtext.Contents = $"{BellaVan.CsUtil.realtostat(start, prec)}/{string.Format($"{{0:F{prec}}}", offset)}";
                                mtext.TextHeight = txth;
                                ml.MText = mtext;

                                // Tag entity with regapp
                                ml.XData = new ResultBuffer(tTypedVal);

                                btr.AppendEntity(ml);
                                tr.AddNewlyCreatedDBObject(ml, true);
                                tr.Commit();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // Any error is shown in a message box, and the loop carries on with
                            // the next Station prompt.
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                    }
                    pdro.Message = "\nStation";
                    pdrr = ed.GetDouble(pdro);
                }
            }
        }

        [CommandMethod("planVPORTS")]
        public static void AlignmentViewports()
        {
            if (!LicenseManager.Instance.TestValid()) return;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.EditorInput.Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = HostApplicationServices.WorkingDatabase;

            #region Select design item of interest
            SelectDesignItem sdi = new SelectDesignItem("ELRILOR_Alignments", false);
            System.Windows.Forms.DialogResult dr = Acap.ShowModalDialog(sdi);
            List<string[]> alignment = GetHclFromXrecord(sdi.strResult);
            #endregion



            PromptDoubleOptions pdro = new PromptDoubleOptions("\nViewport height");
            PromptDoubleResult pdrr = doc.Editor.GetDouble(pdro);
            if (pdrr.Status != PromptStatus.OK) return;
            double vph = pdrr.Value;

            pdro = new PromptDoubleOptions("\nViewport length");
            pdrr = doc.Editor.GetDouble(pdro);
            if (pdrr.Status != PromptStatus.OK) return;
            double vpl = pdrr.Value;

            pdro = new PromptDoubleOptions("\nCorridor width around alignment to display (Left+Right)");
            // A zero corridor width is refused because the step length used below is a quarter of
            // it.
            pdro.AllowZero = false;
            pdrr = doc.Editor.GetDouble(pdro);
            if (pdrr.Status != PromptStatus.OK) return;
            double cw = pdrr.Value;

            pdro = new PromptDoubleOptions("\nViewports overlapping value");
            pdrr = doc.Editor.GetDouble(pdro);
            if (pdrr.Status != PromptStatus.OK) return;
            double ov = pdrr.Value;

            double bhcp = double.Parse(alignment.First()[1]);
            double ehcp = double.Parse(alignment.Last()[2]);

            double cs = bhcp;
            List<Tuple<double, Line>> viewports = new List<Tuple<double, Line>>();
            Vector3d stationNormal = new Vector3d();
            bool isLastVP = false;

            // The station step is a quarter of the corridor width; for example, a width of 40
            // gives a step of 10.
            double st = 0.25 * cw;
            // Each outer pass builds one viewport window starting at station cs. The pass that
            // reaches the end of the alignment is the last one.
            while (cs < ehcp && isLastVP == false)
            {
                Point3d? currSP = BellaVan.BellaVan.FindPtByStationOffset(alignment, cs, 0, ref stationNormal);
                List<Point3d> leftPts = new List<Point3d>();
                List<Point3d> rightPts = new List<Point3d>();
                // The point at offset +0.5·cw is collected in leftPts and the one at -0.5·cw in
                // rightPts. These lists feed the side tests against the chord below.
                Point3d? currR = BellaVan.BellaVan.FindPtByStationOffset(alignment, cs, 0.5 * cw, ref stationNormal);
                leftPts.Add((Point3d)currR);
                Point3d? currL = BellaVan.BellaVan.FindPtByStationOffset(alignment, cs, -0.5 * cw, ref stationNormal);
                rightPts.Add((Point3d)currL);
                // The chord start is moved back by the overlap value, opposite to stationNormal as
                // left by the previous FindPtByStationOffset call.
                Point3d? prevSP = currSP.Value + stationNormal.GetNormal().Negate().MultiplyBy(ov);
                bool gotVpl = false;
                // runLength starts at two steps and grows by one step on every inner pass. With cw
                // 40 and vpl 100 it goes 20, 30, …, 100, so at most 8 steps (80 stations) make up
                // one window.
                double runLength = 2 * st;
                Point3d? endSP = prevSP;
                double Ls = 0;
                double Rs = 0;

                while (!gotVpl)
                {
                    cs += st;
                    // Stepping past the end clamps the station to 0.5 before the end and marks
                    // this window as the last one.
                    if (cs > ehcp)
                    {
                        cs = ehcp - 0.5;
                        gotVpl = true;
                        isLastVP = true;
                    }
                    endSP = BellaVan.BellaVan.FindPtByStationOffset(alignment, cs, 0, ref stationNormal);
                    if (isLastVP)
                    {
                        // The last window's chord end is pushed 10 units further along
                        // stationNormal.
                        endSP = endSP.Value + stationNormal.GetNormal().MultiplyBy(10);
                    }
                    currR = BellaVan.BellaVan.FindPtByStationOffset(alignment, cs, 0.5 * cw, ref stationNormal);
                    currL = BellaVan.BellaVan.FindPtByStationOffset(alignment, cs, -0.5 * cw, ref stationNormal);

                    Line l = new Line(prevSP.Value, endSP.Value);
                    Point3d mid = CsUtil.mid(l);
                    double lc;
                    // lc is the largest distance, measured to the chord extended as an infinite
                    // line, among collected leftPts points on the positive LevoDesno side of the
                    // chord. It is 0 when no point lies on that side.
                    var ptsOnLeft = leftPts.Where(x => CsUtil.LevoDesno(l.StartPoint, l.EndPoint, x) > 0).OrderByDescending(x => l.GetClosestPointTo(x, true).DistanceTo(x)).ToArray();
                    if (ptsOnLeft.Length == 0) lc = 0;
                    else lc = l.GetClosestPointTo(ptsOnLeft.First(), true).DistanceTo(ptsOnLeft.First());
                    Ls = lc;

                    // The midpoint lies 0.5·L from either end of the chord, so a projection more
                    // than 0.65·L away from it falls beyond a chord end by over 0.15·L. Such a
                    // point means the alignment has turned back, and the window closes.
                    ptsOnLeft = leftPts.Where(x => l.GetClosestPointTo(x, true).DistanceTo(mid) > 0.65 * l.Length).ToArray();
                    if (ptsOnLeft.Length > 0) gotVpl = true;

                    var ptsOnRight = rightPts.Where(x => CsUtil.LevoDesno(l.StartPoint, l.EndPoint, x) < 0).OrderByDescending(x => l.GetClosestPointTo(x, true).DistanceTo(x)).ToArray();
                    double rc;
                    if (ptsOnRight.Length == 0) rc = 0;
                    else rc = l.GetClosestPointTo(ptsOnRight.First(), true).DistanceTo(ptsOnRight.First());
                    Rs = rc;
                    ptsOnRight = rightPts.Where(x => l.GetClosestPointTo(x, true).DistanceTo(mid) > 0.65 * l.Length).ToArray();
                    if (ptsOnRight.Length > 0) gotVpl = true;

                    // The window also closes once the combined spread to both sides exceeds the
                    // viewport height.
                    if (lc + rc > vph) gotVpl = true;

                    // Edge points are only collected while the window keeps growing, so the tests
                    // always use points from earlier stations.
                    if (!gotVpl)
                    {
                        rightPts.Add((Point3d)currL);
                        leftPts.Add((Point3d)currR);
                    }

                    runLength += st;
                    if (runLength >= vpl) gotVpl = true;
                }
                // d moves the rectangle sideways to balance both sides of the chord; for example,
                // Rs 12 and Ls 4 give a shift of 4.
                double d = 0.5 * (Rs - Ls);
                viewports.Add(new Tuple<double, Line>(d, new Line(prevSP.Value, endSP.Value)));
            }

            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                // The regapp must be registered before any polyline gets XData under that name.
                PlanCommand.AddRegAppTableRecord("ELRILOR_LayoutViewports");
                // Tag entity with regapp
                foreach (var item in viewports)
                {
                    double offset = item.Item1;
                    Line mainLine = item.Item2;
                    Point3d pb = mainLine.StartPoint;
                    Point3d pe = mainLine.EndPoint;

                    // A chord shorter than half the viewport length is stretched along its own
                    // direction to that length; with vpl 100, a 30-unit chord becomes 50.
                    if (pb.DistanceTo(pe) < 0.5 * vpl)
                    {
                        Vector3d v = pb.GetVectorTo(pe);
                        v = v.GetNormal();
                        pe = pb + v.MultiplyBy(0.5 * vpl);
                    }

                    Vector3d ft = pb.GetVectorTo(pe);
                    ft = ft.RotateBy(Math.PI / 2, Vector3d.ZAxis);
                    ft = ft.GetNormal();
                    // Both chord ends are shifted by d along the chord direction turned 90°
                    // counter-clockwise, giving the rectangle's centre line from fm to fe.
                    Point3d fm = pb + ft.MultiplyBy(offset);
                    ft = pb.GetVectorTo(pe);
                    ft = ft.RotateBy(Math.PI / 2, Vector3d.ZAxis);
                    ft = ft.GetNormal();
                    Point3d fe = pe + ft.MultiplyBy(offset);

                    double vpBeg = 0.0;
                    double vpEnd = 0.0;
                    // The stations of the chord ends come from GetStationOffsetHcl. A null result
                    // falls back to the alignment's start or end station.
                    var tpl = BellaVan.BellaVan.GetStationOffsetHcl(alignment, pb, out vpBeg, out _);
                    vpBeg = tpl != null ? vpBeg : bhcp;
                    tpl = BellaVan.BellaVan.GetStationOffsetHcl(alignment, pe, out vpEnd, out _);
                    vpEnd = tpl != null ? vpEnd : ehcp;
                    // The first and last windows are pinned to the exact alignment start and end.
                    // The comparison is by reference, which matches because Item2 is the same Line
                    // instance held in the list.
                    if (mainLine == viewports.First().Item2) vpBeg = bhcp;
                    if (mainLine == viewports.Last().Item2) vpEnd = ehcp;


                    ft = fm.GetVectorTo(fe);
                    ft = ft.RotateBy(Math.PI / 2, Vector3d.ZAxis);
                    ft = ft.GetNormal();
                    // The corners run pc1, pc2, pc3, pc4 around the centre line: two at half the
                    // viewport height to one side and two at half the height to the other. The
                    // rectangle is as long as the chord and vph tall.
                    Point3d pc1 = fm.Add(ft.MultiplyBy(-0.5 * vph));
                    Point3d pc2 = pc1.Add(fm.GetVectorTo(fe));
                    ft = fm.GetVectorTo(fe);
                    ft = ft.RotateBy(Math.PI / 2, Vector3d.ZAxis);
                    ft = ft.GetNormal();
                    Point3d pc3 = fe.Add(ft.MultiplyBy(0.5 * vph));
                    ft = fm.GetVectorTo(fe);
                    ft = ft.RotateBy(Math.PI / 2, Vector3d.ZAxis);
                    ft = ft.GetNormal();
                    Point3d pc4 = fm.Add(ft.MultiplyBy(0.5 * vph));

                    Polyline mpoly = new Polyline();
                    mpoly.AddVertexAt(0, new Point2d(pc1.X, pc1.Y), 0.0, 0.0, 0.0);
                    mpoly.AddVertexAt(1, new Point2d(pc2.X, pc2.Y), 0.0, 0.0, 0.0);
                    mpoly.AddVertexAt(2, new Point2d(pc3.X, pc3.Y), 0.0, 0.0, 0.0);
                    mpoly.AddVertexAt(3, new Point2d(pc4.X, pc4.Y), 0.0, 0.0, 0.0);
                    mpoly.Closed = true;
                    // The XData holds the regapp, the alignment id, and a point whose X and Y
                    // carry the window's start and end stations, with Z left at 0.
                    mpoly.XData = new ResultBuffer(
                        new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_LayoutViewports"),
                        new TypedValue((int)DxfCode.ExtendedDataAsciiString, sdi.strResult),    // alignment id
                        new TypedValue((int)DxfCode.ExtendedDataXCoordinate, new Point3d(vpBeg, vpEnd, 0)) // start | end
                    );
                    btr.AppendEntity(mpoly);
                    tr.AddNewlyCreatedDBObject(mpoly, true);
                }

                // All rectangles are committed together in one transaction.
                tr.Commit();
            }

        }

    }
}
