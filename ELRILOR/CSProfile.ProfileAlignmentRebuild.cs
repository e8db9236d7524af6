/*
 * Rebuilds and labels vertical profile alignments drawn inside AutoCAD profile views.
 * RecalculateProfileAlignment converts an edited tangent polyline from drawing coordinates to
 * station and elevation pairs, and stores them with the curve radii read from the old drawn
 * geometry. It then erases that geometry and draws a fresh copy through AddProfileAlignment, which
 * maps the stored pairs back into the view. LabelProfileLevels reads the label band and view
 * settings through GetProfileLabelingParams, samples the chosen profile line at a fixed station
 * step, and writes elevation texts, ticks and optional height bars. Both directions of conversion
 * rely on the view polyline's CECS_ProfileView xdata, with base station, base elevation and
 * vertical scale at indices 3, 4 and 5.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using BellaVan;
using System.Collections.Generic;
using System.Linq;
using ELRILOR;
using Autodesk.AutoCAD.Internal;

namespace ELRILOR
{
    public partial class CSProfile
    {
        #region

        /// <summary>
        /// Returns the [station, elevation, Rv] vertices it stored, or null when no profile view
        /// carrying CECS_ProfileView xdata is found. The tangent polyline needs at least three
        /// vertices; with fewer, the vertex loop never runs and the returned list is empty.
        /// </summary>
        public static List<double[]> RecalculateProfileAlignment(string niveleta, Polyline tanpol, bool RvChange = false)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            List<double[]> interelements = BellaVan.BellaVan.GetVclFromProfileName(niveleta);

            // The view is looked up at the midpoint of the first tangent segment, so that segment
            // must lie inside the view.
            Entity profil = BellaVan.BellaVan.GetProfileForPoint(CsUtil.mid(tanpol.GetPoint3dAt(0), tanpol.GetPoint3dAt(1)), false);
            if (profil == null)
            {
                doc.Editor.WriteMessage("\nNo parent profile view found!!!\n");
                return null;
            }
            if (profil.GetXDataForApplication("CECS_ProfileView") == null)
            {
                doc.Editor.WriteMessage("\nNo parent profile view found!!!\n");
                return null;
            }
            TypedValue[] xdata = profil.GetXDataForApplication("CECS_ProfileView").AsArray();
            double vscale = Double.Parse(xdata[5].Value.ToString()); //haratv aranyossaga
            double h0 = Double.Parse(xdata[4].Value.ToString()); //base magassag
            double s0 = Double.Parse(xdata[3].Value.ToString()); //base tav
            Group FoG = BellaVan.BellaVan.GetGroupForDesc("CS__ProfileViewAlignment;Name=" + niveleta);
            Entity[] FoGEntities = RalveTro.CSAlignment.GetGroupEntities(FoG);

            List<double[]> interelements2 = new List<double[]>();
            ObjectIdCollection delids = new ObjectIdCollection();
            using (Transaction tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
            {
                #region
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                ObjectIdCollection cuids = new ObjectIdCollection();
                string lay = "0"; int lay_col = 0;
                List<Tuple<int, double>> UpQuota = new List<Tuple<int, double>>();
                int Pno = 0;
                // Every member of the alignment group is erased, and the layer and colour of the
                // last member are reused for the new geometry. Pno grows for each non-polyline
                // member, so each DUCKPROF polyline is tagged with the number of such members seen
                // before it.
                foreach (Entity ent in FoGEntities)
                {
                    cuids.Add(ent.ObjectId);
                    Entity ent2 = (Entity)tr.GetObject(ent.ObjectId, OpenMode.ForWrite);
                    if (ent2.GetType() == typeof(Polyline))
                    {
                        if (((Polyline)ent2).GetXDataForApplication("DUCKPROF") != null)
                        {
                            double upC = Double.Parse(((Polyline)ent2).GetXDataForApplication("DUCKPROF").AsArray()[1].Value.ToString());
                            UpQuota.Add(new Tuple<int, double>(Pno, upC));
                        }
                    }
                    else
                    {
                        Pno++;
                    }
                    lay = ent2.Layer;
                    lay_col = ent2.ColorIndex;
                    ent2.Erase();
                }

                Group grp = (Group)tr.GetObject(FoG.ObjectId, OpenMode.ForWrite);
                // The erased ids are also removed from the group, so afterwards it holds only the
                // geometry appended below.
                grp.Remove(cuids); //GROUP SAFE DELETE ALL

                for (int ii = 1; ii < tanpol.NumberOfVertices - 1; ii++)
                {
                    // Pno counts the non-polyline members seen before each DUCKPROF polyline, so
                    // the curve at interior vertex ii was recorded at count ii; a break with no
                    // curve keeps Rv 0.
                    double upConstant = UpQuota.Find(x => x.Item1 == ii)?.Item2 ?? 0;
                    // Converts drawing coordinates to station and elevation: the X offset from the
                    // view start plus the base station, and the Y offset divided by the vertical
                    // scale plus the base elevation. Example: view start (1000, 2000), s0 100, h0
                    // 50, vscale 10; vertex (1030, 2025) becomes station 130, elevation 52.5.
                    double Pk1x = tanpol.GetPoint2dAt(ii - 1).X - ((Polyline)profil).StartPoint.X + s0;
                    double Pk1y = (tanpol.GetPoint2dAt(ii - 1).Y - ((Polyline)profil).StartPoint.Y) / vscale + h0;
                    double Pkx = tanpol.GetPoint2dAt(ii).X - ((Polyline)profil).StartPoint.X + s0;
                    double Pky = (tanpol.GetPoint2dAt(ii).Y - ((Polyline)profil).StartPoint.Y) / vscale + h0;
                    double Pk2x = tanpol.GetPoint2dAt(ii + 1).X - ((Polyline)profil).StartPoint.X + s0;
                    double Pk2y = (tanpol.GetPoint2dAt(ii + 1).Y - ((Polyline)profil).StartPoint.Y) / vscale + h0;
                    // The two end vertices are added once each, with Rv 0, on the first and last
                    // passes; only interior vertices carry a radius.
                    if (ii == 1)
                    {
                        interelements2.Add(new double[] { Pk1x, Pk1y, 0 });
                    }
                    interelements2.Add(new double[] { Pkx, Pky, upConstant });
                    if (ii == tanpol.NumberOfVertices - 2)
                    {
                        interelements2.Add(new double[] { Pk2x, Pk2y, 0 });
                    }
                }

                List<TypedValue> UpData = new List<TypedValue>();
                foreach (double[] dd in interelements2)
                {
                    // Each vertex is stored as one point whose X, Y and Z hold station, elevation
                    // and Rv.
                    UpData.Add(new TypedValue((int)DxfCode.XCoordinate, new Point3d(dd[0], dd[1], dd[2])));
                }
                // Undo recording is switched off only around the record write and is switched back
                // on right after it.
                Autodesk.AutoCAD.Internal.Utils.DisableUndoRecording(doc.Database, true);
                BellaVan.NOD.updateXRecord("ELRILOR_ProfileAlignments", niveleta, new ResultBuffer(UpData.ToArray()));

                Autodesk.AutoCAD.Internal.Utils.DisableUndoRecording(doc.Database, false);


                // The returned curves are not yet in the drawing; here they go into the current
                // space with the layer and colour taken from the erased members.
                List<Curve> addedCurves = AddProfileAlignment(niveleta, (Polyline)profil);

                foreach (Curve curve in addedCurves)
                {
                    if (curve.GetType() == typeof(Line))
                    {
                        Line newC = (Line)curve;
                        newC.Layer = lay;
                        newC.ColorIndex = lay_col;
                        btr.AppendEntity(newC);
                        tr.AddNewlyCreatedDBObject(newC, true);
                        delids.Add(newC.ObjectId);
                    }
                    else
                    {
                        Polyline newC = (Polyline)curve;
                        newC.Layer = lay;
                        newC.ColorIndex = lay_col;
                        btr.AppendEntity(newC);
                        tr.AddNewlyCreatedDBObject(newC, true);
                        delids.Add(newC.ObjectId);
                    }

                }
                tr.Commit();

                #endregion
            }
            // The new entities are committed in the first transaction and appended to the same
            // group in a second one, so the group ends up holding the rebuilt geometry in place of
            // the old.
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                Group grp = (Group)tr.GetObject(FoG.ObjectId, OpenMode.ForWrite);
                grp.Append(delids);

                tr.Commit();
            }

            doc.Editor.WriteMessage("\nProfile alignment geometry modified...");
            doc.TransactionManager.FlushGraphics();

            return interelements2;
        }

        /// <summary>
        /// Builds (not yet in the drawing) the stored profile alignment in the view, left to right:
        /// the tangent lines between its vertices and, at each vertex with Rv, the DUCKPROF
        /// vertical curve, the tangents trimmed to it.
        /// </summary>
        public static List<Curve> AddProfileAlignment(string niveleta, Polyline view)
        {
            TypedValue[] xdata = view.GetXDataForApplication("CECS_ProfileView").AsArray();
            double s0 = Convert.ToDouble(xdata[3].Value), h0 = Convert.ToDouble(xdata[4].Value), vscale = Convert.ToDouble(xdata[5].Value);
            List<double[]> vcl = BellaVan.BellaVan.GetVclFromProfileName(niveleta);
            List<Line> lines = new List<Line>();
            // Maps each stored pair back into the view: X is the view start X plus (station − s0),
            // and Y is the view start Y plus (elevation − h0) × vscale. With the example above,
            // (130, 52.5) returns to (1030, 2025). Fewer than two pairs give no lines and an empty
            // result.
            for (int i = 1; i < vcl.Count; i++)
                lines.Add(new Line(view.StartPoint + new Vector3d(vcl[i - 1][0] - s0, (vcl[i - 1][1] - h0) * vscale, 0),
                    view.StartPoint + new Vector3d(vcl[i][0] - s0, (vcl[i][1] - h0) * vscale, 0)));
            List<Curve> result = new List<Curve>();
            for (int i = 0; i < lines.Count; i++)
            {
                // The first and last pairs never get a curve, because a curve needs a line on each
                // side. lines[i-1] is already in the result, but it is trimmed through the same
                // reference.
                if (i > 0 && vcl[i][2] != 0)
                {
                    Polyline curve = VerticalCurve(lines[i - 1], lines[i], vcl[i][2], vscale);
                    lines[i - 1].EndPoint = curve.StartPoint;
                    lines[i].StartPoint = curve.EndPoint;
                    result.Add(curve);
                }
                result.Add(lines[i]);
            }
            return result;
        }

        /// <summary>
        /// Returns false when both xdata records are found and every out value is filled. Returns
        /// true when either record is missing, leaving the defaults set below. The label group's
        /// xdata holds the view polyline's handle, the text height, the band height and the text
        /// style; the view's xdata holds the axis name, start station, base elevation and vertical
        /// scale.
        /// </summary>
        private static bool GetProfileLabelingParams(ObjectId OId, Document doc, out Group grupa,
            out double thei, out double band, out string tstyle, out Point3d startBand, out double stastart,
           out double ymin, out double ymax, out double vegzag,
            out double staend, out Point3d startPt, out string osovina)
        {
            thei = 2.0;
            band = 10.0;
            tstyle = "";
            startBand = Point3d.Origin;
            stastart = 0;
            ymin = 0;
            ymax = 0;
            vegzag = 10;
            staend = 0;
            startPt = Point3d.Origin;
            osovina = "";

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                Entity pLine = (Entity)tr.GetObject(OId, OpenMode.ForRead);
                grupa = RalveTro.PlanCommand.GetGroupForObjectId(OId);
                if (grupa.GetXDataForApplication("ELRILOR_ProfileViewLabel") == null) return true;
                TypedValue[] xdata = grupa.GetXDataForApplication("ELRILOR_ProfileViewLabel").AsArray();
                // The stored handle is a hexadecimal string, parsed in base 16 and then resolved
                // to the view polyline's object id.
                Handle heig = new Handle(Convert.ToInt64((string)xdata[1].Value, 16));
                string vert = xdata[2].Value.ToString();
                // These direct casts require the xdata values to be stored as reals; any other
                // type throws InvalidCastException.
                thei = (double)xdata[3].Value;
                band = (double)xdata[4].Value;
                tstyle = xdata[5].Value.ToString();
                TextStyleTable tst = (TextStyleTable)tr.GetObject(doc.Database.TextStyleTableId, OpenMode.ForRead);
                // Falls back to the Standard text style when the stored style is not defined in
                // the drawing.
                if (!tst.Has(tstyle))
                    tstyle = "Standard";

                Polyline pavse = (Polyline)tr.GetObject(doc.Database.GetObjectId(false, heig, 0), OpenMode.ForRead);

                // The band starts at the view's left edge but at the height of the entity passed
                // in.
                startBand = new Point3d(pavse.StartPoint.X, ((Polyline)pLine).StartPoint.Y, 0);

                if (pavse.GetXDataForApplication("CECS_ProfileView") == null) return true;
                xdata = pavse.GetXDataForApplication("CECS_ProfileView").AsArray();
                osovina = xdata[1].Value.ToString();

                string nevek = xdata[2].Value.ToString();
                stastart = (double)xdata[3].Value;
                ymin = (double)xdata[4].Value;
                vegzag = (double)xdata[5].Value;
                // The end station and top elevation come from the view's extents. With start
                // station 100, a width of 250 and a height of 80 at vertical scale 10, staend is
                // 350 and ymax is ymin + 8.
                staend = stastart + (pavse.GeometricExtents.MaxPoint.X - pavse.GeometricExtents.MinPoint.X);
                ymax = ymin + (pavse.GeometricExtents.MaxPoint.Y - pavse.GeometricExtents.MinPoint.Y) / vegzag;


                // The transaction is only read from and is disposed without a commit.
                startPt = pavse.StartPoint;
            }

            return false;
        }

        /// <summary>
        /// Labels a profile line with elevations, at stations hstep apart and with precision
        /// decimals, inside the band recorded on the group of OId. Returns that group; nothing is
        /// drawn when the labeling parameters are incomplete or the line prompt is not accepted.
        /// </summary>
        public static Group LabelProfileLevels(ObjectId OId, double hstep, int precision)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            double StartMetric, EndMetric, y0, ymax, v_scale, y_step, vertsc;
            Point3d basePt, startPt;
            Handle heig;
            string vert, hori;
            Group grupa, htbar;
            ObjectId pavalign;
            // The out values become the text height (vertsc), band height (y_step), text style
            // (vert), band start point, start and end station, base elevation, vertical scale,
            // view start point and axis name.
            if (GetProfileLabelingParams(OId, doc, out grupa,
             out vertsc, out y_step, out vert, out basePt, out StartMetric,
             out y0, out ymax, out v_scale, out EndMetric, out startPt, out hori) == false)
            {
                PromptEntityOptions polOpt = new PromptEntityOptions("\nSelect profile line to label:");
                polOpt.SetRejectMessage("Selected entity MUST be LINE or LWPOLYLINE! Try again!");
                polOpt.AddAllowedClass(typeof(Line), true);
                polOpt.AddAllowedClass(typeof(Polyline), true);
                PromptEntityResult polyRes = doc.Editor.GetEntity(polOpt);
                if (polyRes.Status == PromptStatus.OK)
                {
                    pavalign = polyRes.ObjectId;
                    htbar = RalveTro.PlanCommand.GetGroupForObjectId(pavalign);

                    PromptKeywordOptions pko = new PromptKeywordOptions("\nDraw height bars?");
                    pko.Keywords.Add("Yes");
                    pko.Keywords.Add("No");
                    pko.AppendKeywordsToMessage = true;

                    PromptResult pr2 = doc.Editor.GetKeywords(pko);
                    // Any answer other than Yes, including a cancelled prompt, leaves the height
                    // bars off.
                    bool drawbars = (pr2.StringResult == "Yes");

                    LabelProfileAlignment(OId, htbar, precision);

                    List<double[]> plElems = new List<double[]>();

                    // Each segment is kept as [start station, start elevation, end station, end
                    // elevation]. Lines are ordered so that their start station is the smaller
                    // one.
                    foreach (Entity plElem in RalveTro.CSAlignment.GetGroupEntities(htbar).ToList()) //0-S0,1-H0,2-Sk,3-Hk
                    {
                        if (plElem.GetType() == typeof(Line))
                        {
                            if (((Line)plElem).StartPoint.X < ((Line)plElem).EndPoint.X)
                            {
                                plElems.Add(new double[]{((Line)plElem).StartPoint.X - startPt.X + StartMetric,
                        (((Line)plElem).StartPoint.Y - startPt.Y) / v_scale + y0,
                        ((Line)plElem).EndPoint.X - startPt.X + StartMetric,
                        (((Line)plElem).EndPoint.Y - startPt.Y) / v_scale + y0 });
                            }
                            else
                            {
                                plElems.Add(new double[]{((Line)plElem).EndPoint.X - startPt.X + StartMetric,
                        (((Line)plElem).EndPoint.Y - startPt.Y) / v_scale + y0,
                        ((Line)plElem).StartPoint.X - startPt.X + StartMetric,
                        (((Line)plElem).StartPoint.Y - startPt.Y) / v_scale + y0 });
                            }
                        }
                        else if (plElem.GetType() == typeof(Polyline))
                        {
                            // Polylines are split into straight chords between consecutive
                            // vertices, in vertex order. Bulges are not read, so arc members are
                            // sampled along their chords.
                            Polyline pol = (Polyline)plElem;
                            Point2d s0 = pol.GetPoint2dAt(0);
                            for (int i = 1; i < pol.NumberOfVertices; i++)
                            {
                                Point2d s1 = pol.GetPoint2dAt(i);
                                plElems.Add(new double[]{s0.X - startPt.X + StartMetric,
                        (s0.Y - startPt.Y) / v_scale + y0,
                        s1.X - startPt.X + StartMetric,
                        (s1.Y - startPt.Y) / v_scale + y0 });
                                s0 = s1;
                            }
                        }

                    }


                    Plane plane = new Plane(0, 0, 1, 0);
                    AddRegAppTableRecord("ELRILOR_ProfileViewLabel");


                    ObjectIdCollection tobedel = new ObjectIdCollection();

                    ObjectIdCollection tobebox = new ObjectIdCollection();

                    #region

                    using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        TextStyleTable tst = (TextStyleTable)tr.GetObject(doc.Database.TextStyleTableId, OpenMode.ForRead);
                        ObjectId txtStyleId = tst[vert];
                        // The band start point is moved down one band height, and each tick rises
                        // from there through the band.
                        basePt = basePt.Add(Vector3d.YAxis.MultiplyBy(-1.0 * y_step));
                        List<double> nowList = new List<double>();
                        nowList.Add(StartMetric);
                        // The stations are the start station, each multiple of hstep after it up
                        // to floor(EndMetric), and the end station minus 0.0001. Example:
                        // StartMetric 103.5, EndMetric 187.2 and hstep 20 give 103.5, 120, 140,
                        // 160, 180 and 187.1999.
                        for (var ii = hstep + Math.Floor(StartMetric / hstep) * hstep; ii <= (int)Math.Floor(EndMetric); ii += hstep)
                        {
                            nowList.Add(ii);
                        }

                        // The small offset keeps the end station inside the half-open test x[0] <=
                        // val < x[2] used below, so the last segment still matches it.
                        nowList.Add(EndMetric - 0.0001);
                        nowList = nowList.Distinct().ToList();
                        foreach (var val in nowList)
                        {
                            // The first segment that covers the station is used; a station outside
                            // every segment gets no label.
                            double[][] relevants = plElems.Where(x => x[0] <= val && val < x[2]).ToArray();
                            if (relevants.Length == 0) continue;
                            // Linear interpolation along the segment, with the run clamped to at
                            // least 1e-10 so a zero-length chord cannot divide by zero. Example:
                            // segment (100, 50) to (140, 54) at station 120 gives slope 0.1 and
                            // elevation 52.
                            double relapot_m = (relevants[0][3] - relevants[0][1]) / Math.Max(relevants[0][2] - relevants[0][0], 1e-10);
                            double nowH = relevants[0][1] + (val - relevants[0][0]) * relapot_m;

                            Point3d NewPt = basePt.Add(Vector3d.XAxis.MultiplyBy(val - StartMetric));

                            Line newLine = new Line(NewPt, NewPt.Add(Vector3d.YAxis.MultiplyBy(y_step)));
                            btr.AppendEntity(newLine);
                            tr.AddNewlyCreatedDBObject(newLine, true);
                            tobedel.Add(newLine.ObjectId);

                            if (drawbars)
                            {
                                // Each bar rises from the view's base line by (nowH − y0) ×
                                // v_scale drawing units. At base elevation 50, vertical scale 10
                                // and elevation 52.5, it is 25 units tall.
                                Point3d StartNewPt = startPt.Add(Vector3d.XAxis.MultiplyBy(val - StartMetric));

                                newLine = new Line(StartNewPt, StartNewPt.Add(Vector3d.YAxis.MultiplyBy((nowH - y0) * v_scale)));
                                btr.AppendEntity(newLine);
                                tr.AddNewlyCreatedDBObject(newLine, true);
                                tobebox.Add(newLine.ObjectId);
                            }

                            DBText ac = new DBText();
                            ac.TextStyleId = txtStyleId;
                            ac.Height = vertsc;
                            ac.Justify = AttachmentPoint.BottomCenter;
                            // The text is rotated to read upward and is centred in the band,
                            // shifted left by a tenth of the text height so it sits beside the
                            // tick.
                            ac.Position = NewPt.Add(Vector3d.YAxis.MultiplyBy(0.5 * y_step)).Add(Vector3d.XAxis.MultiplyBy(-0.1 * vertsc));
                            ac.Rotation = Math.PI / 2;
                            ac.AlignmentPoint = ac.Position;
                            ac.TextString = string.Format("{0:F" + precision.ToString() + "}", nowH);
                            btr.AppendEntity(ac);
                            tr.AddNewlyCreatedDBObject(ac, true);
                            // The width factor is computed after the text is in the database, from
                            // its extents, and can only shrink the text. With a band of 10 and a
                            // text extent of 12 it becomes 0.75, so the text spans about nine
                            // units of the band.
                            ac.WidthFactor = Math.Min(1, 0.9 * y_step / (ac.GeometricExtents.MaxPoint.Y - ac.GeometricExtents.MinPoint.Y));
                            tobedel.Add(ac.ObjectId);
                        }

                        tr.Commit();
                    }

                    using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    {
                        BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                        DBDictionary grd = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);


                        // The label group is reopened by name from the group dictionary so that
                        // the new ticks and texts can be appended to it.
                        Group myGroup = (Group)tr.GetObject(grd.GetAt(grupa.Name), OpenMode.ForWrite);

                        myGroup.Append(tobedel);
                        if (tobebox.Count != 0)
                        {
                            // Bars go into a new anonymous group, added under the "*" key and
                            // described as CS__ProfileViewHeightBars. It is created only when at
                            // least one bar was drawn.
                            Group htBar = new Group("CS__ProfileViewHeightBars", true);
                            grd.SetAt("*", htBar);

                            htBar.Append(tobebox);
                            tr.AddNewlyCreatedDBObject(htBar, true);

                        }

                        tr.Commit();




                    }


                    #endregion


                    return grupa;
                }
            }

            return grupa;
        }
        #endregion

    }
}
