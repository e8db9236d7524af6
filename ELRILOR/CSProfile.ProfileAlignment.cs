/*
 * Maps profile data between station/elevation values and drawing coordinates, where drawing X is
 * the station offset from a view's start point and drawing Y is the height above a base elevation
 * times a vertical scale. DrawProfileLines clips station/elevation segments to a window, draws the
 * remaining parts as lines in the caller's transaction and groups them. The DEFPROFALI command
 * reads a chain of tangent lines and tagged vertical-curve polylines inside a tagged profile view
 * back into station/elevation/Rv vertices. It groups those entities and stores the vertices in a
 * named dictionary under the view's code. The APPLYELEVS2FTLINE command moves each vertex of a
 * chosen polyline vertically onto the first selected line, arc or polyline whose end points span
 * that vertex's X.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using System.Collections.Generic;
using System;
using BellaVan;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Internal;
using System.Windows.Forms;

namespace ELRILOR
{
    public partial class CSProfile
    {
        /// <summary>
        /// Each array in prof is {station1, elevation1, station2, elevation2}, and vegzag scales
        /// elevations. Every drawn segment, clipped where needed, is appended to prof2, and each
        /// new line's id is added to oIdColltcl. Every id in oIdColltcl, including any the caller
        /// put there beforehand, goes into the returned group. groupDic comes back opened for write
        /// in trans, and the caller must commit trans.
        /// </summary>
        public static Group DrawProfileLines(out DBDictionary groupDic, Point3d startPt, List<double[]> prof, double stastart, double staend, double ymin, double ymax, double vegzag, BlockTableRecord ms, Transaction trans, List<double[]> prof2, ObjectIdCollection oIdColltcl, string tcl, bool truncName = false)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            foreach (double[] z in prof)
            {
                // The fully-inside test checks z[0] against the start and z[2] against the end, so
                // it expects the left point first; a segment stored right-to-left goes to the
                // clipping branch.
                if (z[0] >= stastart && z[2] <= staend && Math.Min(z[1], z[3]) >= ymin && Math.Max(z[1], z[3]) <= ymax)//egyenes, ami belefér mindenben
                {
                    // Example: station 150, elevation 104 with stastart 100, ymin 100 and vegzag
                    // 10 lands at startPt + (50, 40).
                    Point3d p1 = startPt.Add(Vector3d.XAxis.MultiplyBy(z[0] - stastart)).Add(Vector3d.YAxis.MultiplyBy(vegzag * (z[1] - ymin)));
                    Point3d p2 = startPt.Add(Vector3d.XAxis.MultiplyBy(z[2] - stastart)).Add(Vector3d.YAxis.MultiplyBy(vegzag * (z[3] - ymin)));

                    Line L = new Line(p1, p2);
                    ms.AppendEntity(L);
                    trans.AddNewlyCreatedDBObject(L, true);
                    // The unclipped array itself is stored here, while the clipping branch stores
                    // a new array.
                    prof2.Add(z);
                    oIdColltcl.Add(L.ObjectId);
                }
                else if (Math.Min(z[0], z[2]) <= staend && Math.Max(z[0], z[2]) >= stastart && Math.Min(z[1], z[3]) <= ymax && Math.Max(z[1], z[3]) >= ymin)
                {
                    //adatok param kivétele
                    double z0 = z[0];
                    // Partial overlap means the segment's station range and height range both
                    // overlap the window. The coordinates are copied so the clipping does not
                    // modify prof.
                    double z1 = z[1];
                    double z2 = z[2];
                    double z3 = z[3];

                    //meredekség
                    Vector3d diff = new Point3d(z0, z1, 0).GetVectorTo(new Point3d(z2, z3, 0));

                    //kiindulópont y korrekciója
                    z0 = Math.Max(z0, stastart);
                    //y értéke...
                    if (diff.X == 0) //ha soros az x-szel...
                    {
                        // A vertical segment has no slope to interpolate, so its start height is
                        // only clamped into ymin..ymax.
                        if (z1 > ymax) z1 = ymax;
                        if (z1 < ymin) z1 = ymin;
                    }
                    else //ha nem párhuzamos
                    {
                        // Moves back from the end point along diff to x = z0. Example:
                        // (0,10)-(100,30) clipped to stations 20..80 and heights 0..25 gives diff
                        // (100,20) and z1 = 30 - 20*80/100 = 14.
                        z1 = new Point3d(z2, z3, 0).Add(diff.MultiplyBy(-1 * (z2 - z0) / diff.X))[1];   //annyival kell eltolni az y tengely mentén, ami a xdiffből kijön...
                        //ha nagyobb mint a felső peremérték, akkor ki kell számolni az x értékét a plafonnal
                        if (z1 > ymax)
                        {
                            z1 = ymax;
                            // Once the height is clamped to the ceiling, the start X is moved to
                            // where the line reaches that height, so the clipped point stays on
                            // the original line.
                            z0 = new Point3d(z2, z3, 0).Add(diff.MultiplyBy(-1 * (z3 - z1) / diff.Y))[0];
                        }
                        if (z1 < ymin)
                        {
                            z1 = ymin;
                            z0 = new Point3d(z2, z3, 0).Add(diff.MultiplyBy(-1 * (z3 - z1) / diff.Y))[0];
                        }
                    }

                    //végpont y korrekciója
                    diff = new Point3d(z0, z1, 0).GetVectorTo(new Point3d(z2, z3, 0));
                    // diff now runs from the clipped start, which lies on the same line, so the
                    // end interpolation below keeps the original slope.
                    z2 = Math.Min(z2, staend);
                    //y értéke...
                    if (diff.X == 0) //ha soros az x-szel...
                    {
                        if (z3 > ymax) z3 = ymax;
                        if (z3 < ymin) z3 = ymin;
                    }
                    else //ha nem párhuzamos
                    {
                        // Continuing the example: diff (80,16) and z2 = 80 give z3 = 14 + 16*60/80
                        // = 26, which exceeds 25.
                        z3 = new Point3d(z0, z1, 0).Add(diff.MultiplyBy((z2 - z0) / diff.X))[1];   //annyival kell eltolni az y tengely mentén, ami a xdiffből kijön...
                        //ha nagyobb mint a felső peremérték, akkor ki kell számolni az x értékét a plafonnal
                        if (z3 > ymax)
                        {
                            z3 = ymax;
                            // For the example, z3 becomes 25 and z2 = 20 + 80*(11/16) = 75, so the
                            // drawn part is (20,14)-(75,25).
                            z2 = new Point3d(z0, z1, 0).Add(diff.MultiplyBy((z3 - z1) / diff.Y))[0];
                        }
                        if (z3 < ymin)
                        {
                            z3 = ymin;
                            z2 = new Point3d(z0, z1, 0).Add(diff.MultiplyBy((z3 - z1) / diff.Y))[0];
                        }
                    }

                    //belerakása accad-be
                    Point3d p1 = startPt.Add(Vector3d.XAxis.MultiplyBy(z0 - stastart)).Add(Vector3d.YAxis.MultiplyBy(vegzag * (z1 - ymin)));
                    Point3d p2 = startPt.Add(Vector3d.XAxis.MultiplyBy(z2 - stastart)).Add(Vector3d.YAxis.MultiplyBy(vegzag * (z3 - ymin)));

                    Line L = new Line(p1, p2);
                    ms.AppendEntity(L);
                    trans.AddNewlyCreatedDBObject(L, true);
                    oIdColltcl.Add(L.ObjectId);

                    // Only the clipped coordinates are kept; prof itself is left unchanged.
                    prof2.Add(new double[] { z0, z1, z2, z3 });
                }
            }
            // This string is passed as the group's description, the first Group constructor
            // argument, not as its name; truncName reduces it to tcl alone.
            string s = "CS__ProfileViewSurfaceLine;Name=" + tcl;
            if (truncName) s = tcl; //csak név
            groupDic = (DBDictionary)trans.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
            Group g = new Group(s, true);
            // Adding the group under the key "*" makes the dictionary give it an anonymous name,
            // so repeated calls do not collide.
            groupDic.SetAt("*", g);
            g.Append(oIdColltcl);
            trans.AddNewlyCreatedDBObject(g, true);
            return g;
        }

        [CommandMethod("DEFPROFALI")]
        public static void DefineProfileAlignment()
        {
            Document acdoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acdb = acdoc.Database;
            Editor ed = acdoc.Editor;

            PromptEntityOptions optionsapolyline = new PromptEntityOptions("\nSelect profile view:");
            optionsapolyline.SetRejectMessage("Selected entity MUST be polyline! Try again!");
            optionsapolyline.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult resultpoly = acdoc.Editor.GetEntity(optionsapolyline);
            // A cancelled or invalid pick ends the command before any transaction is started.
            if (resultpoly.Status != PromptStatus.OK) return;
            ObjectId strPolyId = resultpoly.ObjectId;
            //profview name kigyűjtése

            string alcode = "";
            double angle, ypos, ymin; Point3d startp; List<Curve> algne = new List<Curve>();
            Line strteritmeny;
            Polyline profviewpoly;
            using (Transaction attr1 = acdoc.Database.TransactionManager.StartTransaction())
            {

                profviewpoly = (Polyline)attr1.GetObject(strPolyId, OpenMode.ForRead);
                //ellen hogy csak profiewpoly kerüljön be
                if (profviewpoly.GetXDataForApplication("CECS_ProfileView") == null) return;
                TypedValue[] tvsz = profviewpoly.GetXDataForApplication("CECS_ProfileView").AsArray();
                // The code at index 1 becomes the key under which the alignment vertices are
                // stored.
                alcode = tvsz[1].Value.ToString();
                angle = (double)tvsz[3].Value;
                ypos = (double)tvsz[4].Value;
                ymin = (double)tvsz[5].Value;
                startp = profviewpoly.StartPoint;

                PromptEntityOptions optionsaLine = new PromptEntityOptions("\nSelect first profile alignment element:");
                optionsaLine.SetRejectMessage("\n LINE entity not selected!");
                optionsaLine.AddAllowedClass(typeof(Line), true);
                optionsaLine.AllowNone = false;
                PromptEntityResult resultLine = ed.GetEntity(optionsaLine);
                if (resultLine.Status != PromptStatus.OK) return;
                ObjectId strLineId = resultLine.ObjectId;
                strteritmeny = (Line)attr1.GetObject(strLineId, OpenMode.ForRead);

                PromptSelectionOptions oppo = new PromptSelectionOptions();
                TypedValue[] filterlist = new TypedValue[] {
                    new TypedValue((int)DxfCode.Operator, "<OR"),
                    new TypedValue((int)DxfCode.Start,"LINE"),
                    new TypedValue((int)DxfCode.Start,"LWPOLYLINE"),
                new TypedValue((int)DxfCode.Operator, "OR>"),};
                // A pickfirst selection made before the command is used as it is, so the prompt
                // and the LINE/LWPOLYLINE filter are skipped.
                PromptSelectionResult prSel = ed.SelectImplied();

                SelectionSet acSSet;
                if (prSel.Value != null)
                    acSSet = prSel.Value;
                else
                {
                    // Request for objects to be selected in the drawing area
                    SelectionFilter filter = new SelectionFilter(filterlist);
                    ed.WriteMessage("Select profile alignment entities...");
                    PromptSelectionResult acSSPrompt
                      = ed.GetSelection(filter);
                    // If the selection prompt is cancelled, the set holds only the first line,
                    // which the loop below drops, so the alignment is built from that single
                    // tangent.
                    acSSet = acSSPrompt.Status != PromptStatus.OK
                      ? SelectionSet.FromObjectIds(new ObjectId[] { resultLine.ObjectId })
                      : acSSPrompt.Value;
                }
                // Loop through the objects in the selection set
                foreach (ObjectId objId in acSSet.GetObjectIds())
                {
                    Curve entItem = (Curve)attr1.GetObject(objId, OpenMode.ForRead);
                    // The first line is passed separately and added again by the overload, so it
                    // is kept out of the rest list to avoid a duplicate tangent.
                    if (entItem.ObjectId != strLineId)
                    {
                        algne.Add(entItem);
                    }
                }
                attr1.Dispose();
            }
            // Returns one {station, elevation, Rv} array per vertex and the new group through grp.
            List<double[]> st_spec_elements = DefineProfileAlignment(strteritmeny, algne, profviewpoly, out Group grp);
            List<TypedValue> adatok = new List<TypedValue>();
            foreach (double[] asd in st_spec_elements)
            {
                // Each vertex is packed into a single point value (station, elevation, Rv) under
                // the XCoordinate code.
                adatok.Add(new TypedValue((int)DxfCode.XCoordinate, new Point3d(asd[0], asd[1], asd[2])));
            }
            // The string returned by DictManager is appended to the group description right after
            // "Name=".
            string s = BellaVan.NOD.DictManager("ELRILOR_ProfileAlignments", alcode, adatok.ToArray());
            using (Transaction nodtr = acdoc.Database.TransactionManager.StartTransaction())
            {
                // The group is reopened here because the overload committed and closed its own
                // transaction.
                Group gr = (Group)nodtr.GetObject(grp.ObjectId, OpenMode.ForWrite);
                gr.Description += s;
                nodtr.Commit();
            }
        }

        /// <summary>
        /// Joins the tangents (first and the lines of rest) and the DUCKPROF vertical curves of rest
        /// into one profile alignment of the view. Returns its {station, elevation, Rv} vertices from
        /// left to right (Rv 0 where two tangents meet without a curve) and groups the entities as
        /// "CS__ProfileViewAlignment;Name=", the caller appending the name.
        /// </summary>
        public static List<double[]> DefineProfileAlignment(Line first, List<Curve> rest, Polyline view, out Group grp)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // XData indices 3, 4 and 5 are read as the view's start station, base elevation and
            // vertical scale, matching the conversion in the return statement.
            TypedValue[] tv = view.GetXDataForApplication("CECS_ProfileView").AsArray();
            double s0 = (double)tv[3].Value, h0 = (double)tv[4].Value, vscale = (double)tv[5].Value;
            // Sorting by the sum of the end X values orders tangents by their midpoints, so
            // neighbours in the list are taken as neighbours in the profile.
            List<Line> tangents = rest.OfType<Line>().Append(first).OrderBy(l => l.StartPoint.X + l.EndPoint.X).ToList();
            List<Polyline> curves = rest.OfType<Polyline>().Where(p => p.GetXDataForApplication("DUCKPROF") != null).ToList();
            // The alignment starts at the left end of the leftmost tangent, whichever way that
            // line was drawn.
            List<Point3d> pts = new List<Point3d> { tangents[0].StartPoint.X < tangents[0].EndPoint.X ? tangents[0].StartPoint : tangents[0].EndPoint };
            List<double> rvs = new List<double> { 0 };
            ObjectIdCollection ids = new ObjectIdCollection { tangents[0].ObjectId };
            for (int i = 1; i < tangents.Count; i++)
            {
                // The vertex between two neighbouring tangents is their 2D intersection, so the
                // tangents need not actually meet in the drawing.
                Point3d ip = CsUtil.inters2d(tangents[i - 1].StartPoint, tangents[i - 1].EndPoint, tangents[i].StartPoint, tangents[i].EndPoint).Value;
                // The curve between the two tangents is the one whose stored intersection point is ip.
                Polyline c = curves.FirstOrDefault(p => CsUtil.Distance2d((Point3d)p.GetXDataForApplication("DUCKPROF").AsArray()[5].Value, ip) < 0.001);
                pts.Add(ip);
                // Rv is read as text from DUCKPROF index 1 and parsed. When no curve's stored
                // point lies within 0.001 of the intersection, Rv is 0, marking a plain break.
                rvs.Add(c == null ? 0 : double.Parse(c.GetXDataForApplication("DUCKPROF").AsArray()[1].Value.ToString()));
                // Ids are collected left to right as tangent, curve, tangent, so the group keeps
                // the alignment order.
                if (c != null) ids.Add(c.ObjectId);
                ids.Add(tangents[i].ObjectId);
            }
            Line last = tangents[tangents.Count - 1];
            // The alignment ends at the right end of the rightmost tangent, so pts and rvs always
            // have tangents.Count + 1 entries.
            pts.Add(last.StartPoint.X > last.EndPoint.X ? last.StartPoint : last.EndPoint);
            rvs.Add(0);
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                DBDictionary groupDic = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                // The description ends in "Name=" with nothing after it; DEFPROFALI appends the
                // dictionary result later.
                grp = new Group("CS__ProfileViewAlignment;Name=", true);
                groupDic.SetAt("*", grp);
                grp.Append(ids);
                tr.AddNewlyCreatedDBObject(grp, true);
                tr.Commit();
            }
            // Example: view start (1000,500), start station 200, base 100, scale 10 and point
            // (1150,620) give station 350 and elevation 112.
            return pts.Select((p, i) => new double[] { p.X - view.StartPoint.X + s0, (p.Y - view.StartPoint.Y) / vscale + h0, rvs[i] }).ToList();
        }

        [CommandMethod("APPLYELEVS2FTLINE")]
        public static void Pline2ProfileLines()
        {
            //parameterek beolvasása
            Document tasl = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = tasl.Database;
            Editor ed = tasl.Editor;

            using (Transaction tr = tasl.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(tasl.Database.CurrentSpaceId, OpenMode.ForRead);
                PromptEntityOptions optionsLine = new PromptEntityOptions("\nSelect profile featureline:");
                optionsLine.SetRejectMessage("\n LWPOLYLINE entity not selected!");
                optionsLine.AddAllowedClass(typeof(Polyline), true);
                optionsLine.AllowNone = false;
                PromptEntityResult resultLine = ed.GetEntity(optionsLine);
                // Cancelling the pick discards the transaction, so nothing is changed.
                if (resultLine.Status != PromptStatus.OK) { tr.Dispose(); return; }

                ObjectId strLineId = resultLine.ObjectId;
                // The polyline is opened for write because its vertices are moved in place.
                Polyline strLine = (Polyline)tr.GetObject(strLineId, OpenMode.ForWrite);

                SelectionFilter filter = new SelectionFilter(new TypedValue[]{
                    new TypedValue((int)DxfCode.Operator, "<OR"),
                    new TypedValue((int)DxfCode.Start,"LINE"),
                    new TypedValue((int)DxfCode.Start,"ARC"),
                    new TypedValue((int)DxfCode.Start,"LWPOLYLINE"),
                new TypedValue((int)DxfCode.Operator, "OR>")});
                tasl.Editor.WriteMessage("\nSelect entities for elevation targets...");
                // Request for objects to be selected in the drawing area
                PromptSelectionOptions pso = new PromptSelectionOptions();
                pso.MessageForAdding = "\nAdd lines/arcs.polylines to selection";
                PromptSelectionResult prSel = tasl.Editor.GetSelection(pso, filter);
                // Returning before Commit lets the using block discard the transaction, so the
                // polyline stays as it was.
                if (prSel.Status != PromptStatus.OK) return;
                ObjectId[] ids = prSel.Value.GetObjectIds();
                Point3d pLand = Point3d.Origin;

                for (int i = 0; i < strLine.NumberOfVertices; i++)
                {
                    double x = strLine.GetPoint2dAt(i).X;
                    bool found = false;
                    foreach (ObjectId objId in ids)
                    {
                        Curve entItem = (Curve)tr.GetObject(objId, OpenMode.ForRead);
                        // Only the end points' X values are tested, so an arc counts by its
                        // chord's X span. The first matching entity in selection order wins.
                        if (Math.Min(entItem.StartPoint.X, entItem.EndPoint.X) <= x && Math.Max(entItem.StartPoint.X, entItem.EndPoint.X) >= x)
                        {
                            Point3dCollection p3dc = new Point3dCollection();
                            // The vertical helper line is 100 units long, but ExtendArgument
                            // treats it as infinite, so targets both above and below the vertex
                            // are found.
                            entItem.IntersectWith(new Line(strLine.GetPoint3dAt(i), strLine.GetPoint3dAt(i).Add(new Vector3d(0, 100, 0))), Intersect.ExtendArgument, p3dc, IntPtr.Zero, IntPtr.Zero);
                            // Only the first intersection is used; an arc or polyline crossing the
                            // vertical more than once gives whichever point comes first in the
                            // collection.
                            pLand = p3dc[0];
                            found = true;
                            break;
                        }
                    }
                    // Only the vertex position changes; vertices with no spanning target stay
                    // where they are.
                    if (found) strLine.SetPointAt(i, new Point2d(pLand.X, pLand.Y));
                }

                tr.Commit();
            }
        }

    }
}
