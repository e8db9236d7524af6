/*
 * Draws a curvature diagram band for a horizontal alignment beneath a profile and adds every new
 * object to a group. It reads the profile's labeling parameters and loads the alignment's element
 * rows from an xrecord. It then resolves each row's handle to an entity and maps each element onto
 * a baseline: lines stay on the baseline, arcs become horizontal steps offset by their radius, and
 * spiral polylines become sloped segments between their end radii. Each element gets labels for
 * length, radius or spiral parameter and end chainage, and the segments are joined into one
 * polyline. A second transaction appends everything drawn to the group named by the labeling
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

//own libraries
using BellaVan;

// References library from AutoCad directory
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace ELRILOR
{
    public partial class CSProfile
    {
        /// <summary>
        /// Draws nothing and returns selgroup as the call below set it when
        /// GetProfileLabelingParams returns true, and returns null when the alignment has no rows.
        /// Because osovina is passed on as an out argument, the caller's value is always replaced
        /// by the one the call produces. precision sets the decimals of every label and the length
        /// of the chainage text.
        /// </summary>
        public static Group LabelProfileCurvatureDiagram(ObjectId OId, String osovina, int precision)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Double textheight, hdist, rozmer, tempdist, tempangle, hdist1, hdist2;

            Point3d tacka, tacka2;
            String gid, tempheight;
            Group selgroup;

            // From their use below: hdist and hdist1 are the start and end chainages of the drawn
            // range, tacka anchors the band, rozmer is the band height, textheight is the text
            // height and tempheight is the text style name.
            if (GetProfileLabelingParams(OId, doc, out selgroup, out textheight, out rozmer, out tempheight, out tacka, out hdist, out tempdist, out tempangle, out hdist2, out hdist1, out tacka2, out osovina) == false)
            {

                Double razmer, epicent;
                List<string[]> horizontala;
                ObjectIdCollection odc;
                List<bool> desno;
                List<Double> radiusi;

                Double pocetokx, krajx;
                Point3d pocetokt;

                List<Entity> entiteti;
                Line liniavert;
                ObjectIdCollection objectCollection;

                razmer = textheight * 2.0;
                // epicent is the largest ordinate offset, which goes to the smallest arc radius.
                // For example, rozmer 22 gives 10, so the diagram stays within rozmer/2 of the
                // baseline.
                epicent = rozmer / 2.2;
                if (razmer >= epicent) razmer = epicent / 5.0;

                // Each row is a string array: handle in hex at [0], start chainage at [1], end
                // chainage at [2], and the "F" flag at [3]. Rows are expected in chainage order.
                horizontala = RalveTro.PlanCommand.GetHclFromXrecord(osovina);
                // A missing alignment ends the command before any transaction starts, so nothing
                // is drawn or grouped.
                if (horizontala == null)
                {
                    doc.Editor.WriteMessage("\nAlignment {0} not found!", osovina);
                    return null;
                }
                odc = new ObjectIdCollection();
                desno = new List<Boolean>();
                radiusi = new List<Double>();
                // odc is filled in row order, so the n-th id in odc belongs to row n of
                // horizontala. The drawing loop relies on this pairing through its bbbb index.
                for (int i = 0; i < horizontala.Count; i++)
                {
                    string[] tempi = horizontala[i];
                    gid = tempi[0];
                    Boolean daliii = (tempi[3] == "F") ? true : false;

                    // The hex handle text is converted to a long, wrapped in a Handle, and
                    // resolved to an ObjectId without creating one if it is absent. A malformed
                    // hex string throws here.
                    var idid = Convert.ToInt64(gid, 16);
                    var handh = new Handle(idid);
                    var idid2 = doc.Database.GetObjectId(false, handh, 0);

                    odc.Add(idid2);
                    desno.Add(daliii);

                }
                // Chainage maps 1:1 onto X from pocetokt. For example, with pocetokx 100, an
                // element ending at 250 is drawn 150 units right of pocetokt.
                pocetokx = hdist;
                krajx = hdist1;
                // pocetokt is the baseline origin, half the band height below tacka, and ordinates
                // are measured from it.
                pocetokt = tacka + Vector3d.YAxis.MultiplyBy(-0.5 * rozmer);

                entiteti = new List<Entity>();
                // The baseline spans the range length krajx - pocetokx and stays at index 0 of
                // entiteti. After the loop it is appended on its own and removed before the
                // polyline is built.
                liniavert = new Line(pocetokt, pocetokt + Vector3d.XAxis.MultiplyBy(krajx - pocetokx)); liniavert.ColorIndex = 7; entiteti.Add(liniavert);
                objectCollection = new ObjectIdCollection();
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord curSpace = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    TextStyleTable temetbl = (TextStyleTable)tr.GetObject(doc.Database.TextStyleTableId, OpenMode.ForRead);

                    // The text style is looked up by the name in tempheight, and every label below
                    // uses it.
                    ObjectId stilid = temetbl[tempheight];
                    #region prebaraj Radiusi
                    Double minRad, maxRad;
                    // Only Arc elements supply radii. Spiral end radii from xdata are not included
                    // in minRad or maxRad.
                    foreach (ObjectId oid in odc)
                    {
                        Entity entt = (Entity)tr.GetObject(oid, OpenMode.ForRead, false);
                        if (entt.GetType() == typeof(Arc))
                        {
                            Arc luk = (Arc)entt;
                            radiusi.Add(luk.Radius);
                        }
                    }

                    // maxRad holds the span of radii, not the largest one. For example, radii 300,
                    // 600 and 900 give minRad 300 and maxRad 600. When all radii are equal, for
                    // example 400, the span is forced to 0.01 so the ordinate division has a
                    // nonzero divisor. With no arcs, both values stay 0.
                    minRad = 0.0;
                    maxRad = 0.0;
                    if (radiusi.Count > 0)
                    {
                        radiusi = radiusi.OrderBy(x => x).ToList();
                        minRad = radiusi[0];
                        Double tempp = radiusi.Last();
                        if (tempp == minRad)
                            tempp = minRad + 0.01;
                        maxRad = tempp - minRad;
                    }
                    #endregion
                    // bbbb is the row index that stays paired with the current id from odc. Every
                    // path through the loop body, skips included, advances it exactly once.
                    Int32 bbbb = 0;
                    Double Lpocetok, Lkraj;
                    foreach (ObjectId oid in odc)
                    {
                        // Elements that end before the drawn range starts are skipped.
                        if (Double.Parse(horizontala[bbbb][2]) < pocetokx)
                        {
                            bbbb++;
                            continue;
                        }
                        // Elements that start after the drawn range ends are skipped, and bbbb
                        // is advanced.
                        if (Double.Parse(horizontala[bbbb][1]) > krajx)
                        {
                            bbbb++;
                            continue;
                        }
                        Lpocetok = 0.0;
                        Lkraj = 0.0;
                        // Lpocetok and Lkraj are the lengths to trim off an element that crosses
                        // the range start or end. For example, an element from 90 to 130 with the
                        // range starting at 100 gives Lpocetok = 10.
                        if (Double.Parse(horizontala[bbbb][1]) < pocetokx && Double.Parse(horizontala[bbbb][2]) > pocetokx) Lpocetok = pocetokx - Double.Parse(horizontala[bbbb][1]);
                        if (Double.Parse(horizontala[bbbb][1]) < krajx && Double.Parse(horizontala[bbbb][2]) > krajx) Lkraj = Double.Parse(horizontala[bbbb][2]) - krajx;

                        // The type checks compare exact types, so derived types match none of the
                        // branches. An entity of any other type only advances bbbb.
                        Entity entt = (Entity)tr.GetObject(oid, OpenMode.ForRead, false);
                        if (entt.GetType() == typeof(Line))
                        {
                            #region Line
                            Line xlinija = (Line)entt;
                            // The segment runs on the baseline from the trimmed start to the
                            // trimmed end. For example, an element from 90 to 130 with pocetokx
                            // 100 and Lpocetok 10 runs from x 0 to 30.
                            liniavert = new Line(pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][1]) + Lpocetok - pocetokx),
                                pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][2]) - Lkraj - pocetokx));
                            liniavert.ColorIndex = 1;

                            entiteti.Add(liniavert);

                            DBText krajLinija = new DBText();
                            krajLinija.TextStyleId = stilid;
                            krajLinija.Position = CsUtil.mid(liniavert.StartPoint, liniavert.EndPoint);
                            krajLinija.Justify = AttachmentPoint.BaseCenter;
                            krajLinija.AlignmentPoint = krajLinija.Position;
                            // The format string is built as "F" plus precision. For example,
                            // precision 2 with a trimmed length of 12.345 prints L=12.35.
                            krajLinija.TextString = String.Format("L={0:F" + precision.ToString() + "}", Double.Parse(horizontala[bbbb][2]) - Double.Parse(horizontala[bbbb][1]) - Lpocetok - Lkraj);
                            krajLinija.Height = (textheight);
                            curSpace.AppendEntity(krajLinija);
                            tr.AddNewlyCreatedDBObject(krajLinija, true);
                            objectCollection.Add(krajLinija.ObjectId);

                            Point3d pointKraj = liniavert.EndPoint;
                            krajLinija = new DBText();
                            krajLinija.ColorIndex = 7;
                            krajLinija.TextStyleId = stilid;
                            krajLinija.Position = pointKraj;
                            // Rotating by π/2 with MiddleRight justification makes the chainage
                            // text run downward from the segment end, below the baseline.
                            krajLinija.Rotation = Math.PI / 2;
                            krajLinija.Justify = AttachmentPoint.MiddleRight;
                            krajLinija.AlignmentPoint = krajLinija.Position;
                            String rc_string = CsUtil.realtostat(Double.Parse(horizontala[bbbb][2]), precision);
                            // Only the last precision + 5 characters of the realtostat string are
                            // kept, for example 7 characters when precision is 2.
                            krajLinija.TextString = rc_string.Substring(rc_string.Length - precision - 5);
                            krajLinija.Height = textheight;
                            curSpace.AppendEntity(krajLinija);
                            tr.AddNewlyCreatedDBObject(krajLinija, true);
                            // At π/2 rotation the text's Y extent is its length. That length is
                            // measured at the default width and then squeezed so it fits within
                            // 0.48·rozmer, never widened past 1. For example, rozmer 20 and a
                            // length of 12 give 9.6/12 = 0.8.
                            krajLinija.WidthFactor = Math.Min(1.0, 0.48 * rozmer / (krajLinija.GeometricExtents.MaxPoint.Y - krajLinija.GeometricExtents.MinPoint.Y));
                            objectCollection.Add(krajLinija.ObjectId);
                            #endregion
                        }
                        else if (entt.GetType() == typeof(Polyline))
                        {
                            #region Polyline
                            Polyline polin = (Polyline)entt;
                            // An F row sets pozdesno to 1. Otherwise pozdesno is -1. The ordinate
                            // side of the spiral is the sign of xP times pozdesno.
                            Boolean daltoa = (horizontala[bbbb][3] == "F") ? true : false;
                            Int32 pozdesno = 1;
                            Double pocetnaLejzi = Double.Parse(horizontala[bbbb][1]);
                            if (daltoa == false)
                            {
                                pozdesno = -1;
                                pocetnaLejzi = Double.Parse(horizontala[bbbb][2]);
                            }

                            // Spiral parameters come from DUCKPLAN xdata. A polyline without it is
                            // skipped, and bbbb is advanced so later rows stay paired with their
                            // elements.
                            ResultBuffer retBuf = entt.GetXDataForApplication("DUCKPLAN");
                            if(retBuf == null)
                            {
                                bbbb++;
                                continue;
                            }
                            TypedValue[] aArr = retBuf.AsArray();
                            retBuf.Dispose();
                            // Element 1 of the DUCKPLAN xdata holds a point whose X is the signed
                            // spiral parameter and whose Y and Z are end radii. Each coordinate is
                            // passed through ToString and Double.Parse under the current culture.
                            Point3d point = (Point3d)aArr[1].Value;
                            Double xP = Double.Parse(point[0].ToString());
                            point = (Point3d)aArr[1].Value;
                            Double yP = Double.Parse(point[1].ToString());
                            point = (Point3d)aArr[1].Value;
                            Double zP = Double.Parse(point[2].ToString());

                            if (daltoa == true)
                            {
                                Double krivinata = Math.Sign(xP) * pozdesno * (epicent - 2 * textheight * ((zP - minRad) / maxRad));
                                Double krivinataPocetok = krivinata * Lpocetok / (Double.Parse(horizontala[bbbb][2]) - Double.Parse(horizontala[bbbb][1]));
                                Double krivinataKraj = krivinata - krivinata * Lkraj / (Double.Parse(horizontala[bbbb][2]) - Double.Parse(horizontala[bbbb][1]));
                                // For an F row the segment rises from the yP radius ordinate at
                                // its start, or from the baseline when yP is 0, to the zP radius
                                // ordinate at its end. Trimming moves only the X of the ends, and
                                // the ordinates stay those of the full element.
                                if (yP == 0)
                                    liniavert = new Line(pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][1]) + Lpocetok - pocetokx),
                                                        pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][2]) - Lkraj - pocetokx) + Vector3d.YAxis.MultiplyBy(Math.Sign(xP) * pozdesno * (epicent - 2 * textheight * ((zP - minRad) / maxRad))));
                                else
                                    liniavert = new Line(pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][1]) + Lpocetok - pocetokx) + Vector3d.YAxis.MultiplyBy(Math.Sign(xP) * pozdesno * (epicent - 2 * textheight * ((yP - minRad) / maxRad))),
                                                        pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][2]) - Lkraj - pocetokx) + Vector3d.YAxis.MultiplyBy(Math.Sign(xP) * pozdesno * (epicent - 2 * textheight * ((zP - minRad) / maxRad))));

                                DBText nameKM = new DBText();
                                nameKM.TextStyleId = stilid;
                                nameKM.Position = liniavert.EndPoint;
                                // The A= label is anchored at the segment end. It is justified
                                // TopRight for a positive xP and BottomRight otherwise.
                                nameKM.Justify = (Math.Sign(xP) > 0) ? AttachmentPoint.TopRight : AttachmentPoint.BottomRight;
                                // AngleOnPlane against the world XY plane gives the segment's
                                // direction angle from the X axis, so the label lies along the
                                // slope.
                                nameKM.Rotation = liniavert.StartPoint.GetVectorTo(liniavert.EndPoint).AngleOnPlane(new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1)));
                                nameKM.AlignmentPoint = nameKM.Position;
                                nameKM.TextString = String.Format("A={0:F" + precision.ToString() + "}", Math.Abs(xP));
                                nameKM.Height = (textheight);
                                curSpace.AppendEntity(nameKM);
                                tr.AddNewlyCreatedDBObject(nameKM, true);
                                objectCollection.Add(nameKM.ObjectId);
                            }
                            else
                            {
                                Double krivinata = Math.Sign(xP) * pozdesno * (epicent - 2 * textheight * ((zP - minRad) / maxRad));
                                Double krivinataPocetok = krivinata - krivinata * Lpocetok / (Double.Parse(horizontala[bbbb][2]) - Double.Parse(horizontala[bbbb][1]));
                                Double krivinataKraj = krivinata * Lkraj / (Double.Parse(horizontala[bbbb][2]) - Double.Parse(horizontala[bbbb][1]));
                                // For a non-F row the direction reverses: the segment starts at
                                // the zP ordinate and ends at the yP ordinate, or on the baseline
                                // when yP is 0.
                                if (yP == 0)
                                    liniavert = new Line(pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][1]) + Lpocetok - pocetokx) + Vector3d.YAxis.MultiplyBy(Math.Sign(xP) * pozdesno * (epicent - 2 * textheight * ((zP - minRad) / maxRad))),
                                                    pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][2]) - Lkraj - pocetokx));
                                else
                                    liniavert = new Line(pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][1]) + Lpocetok - pocetokx) + Vector3d.YAxis.MultiplyBy(Math.Sign(xP) * pozdesno * (epicent - 2 * textheight * ((zP - minRad) / maxRad))),
                                                        pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][2]) - Lkraj - pocetokx) + Vector3d.YAxis.MultiplyBy(Math.Sign(xP) * pozdesno * (epicent - 2 * textheight * ((yP - minRad) / maxRad))));

                                DBText nameKM = new DBText();
                                nameKM.TextStyleId = stilid;
                                // Here the A= label is anchored at the segment start instead, with
                                // left justification.
                                nameKM.Position = liniavert.StartPoint;
                                nameKM.Justify = (Math.Sign(xP) < 0) ? AttachmentPoint.TopLeft : AttachmentPoint.BottomLeft;
                                nameKM.Rotation = liniavert.StartPoint.GetVectorTo(liniavert.EndPoint).AngleOnPlane(new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1)));
                                nameKM.AlignmentPoint = nameKM.Position;
                                nameKM.TextString = String.Format("A={0:F" + precision.ToString() + "}", Math.Abs(xP));
                                nameKM.Height = (textheight);
                                curSpace.AppendEntity(nameKM);
                                tr.AddNewlyCreatedDBObject(nameKM, true);
                                objectCollection.Add(nameKM.ObjectId);

                            }
                            liniavert.ColorIndex = 1;
                            entiteti.Add(liniavert);

                            DBText labelLLen = new DBText();
                            labelLLen.TextStyleId = stilid;
                            // The X is the middle of the trimmed extent, halfway between start +
                            // Lpocetok and end - Lkraj.
                            labelLLen.Position = pocetokt + Vector3d.XAxis.MultiplyBy(0.5 * (Double.Parse(horizontala[bbbb][2]) + Lpocetok + Double.Parse(horizontala[bbbb][1]) - Lkraj) - pocetokx);
                            // The product of pozdesno and the sign of xP is positive when the
                            // segment lies above the baseline. The length label is then hung
                            // 0.1·textheight below with TopCenter. Otherwise it sits
                            // 0.1·textheight above with BaseCenter, so it ends up on the side
                            // opposite the curve. An xP of 0 counts as below.
                            if ((pozdesno * Math.Sign(xP) <= 0))
                                labelLLen.Position = labelLLen.Position + Vector3d.YAxis.MultiplyBy(0.1 * textheight);
                            else
                                labelLLen.Position = labelLLen.Position + Vector3d.YAxis.MultiplyBy(-0.1 * textheight);
                            labelLLen.Justify = ((pozdesno * Math.Sign(xP) > 0)) ? AttachmentPoint.TopCenter : AttachmentPoint.BaseCenter;
                            labelLLen.AlignmentPoint = labelLLen.Position;
                            labelLLen.TextString = String.Format("L={0:F" + precision.ToString() + "}", Double.Parse(horizontala[bbbb][2]) - Double.Parse(horizontala[bbbb][1]) - Lpocetok - Lkraj);
                            labelLLen.Height = (textheight);
                            curSpace.AppendEntity(labelLLen);
                            tr.AddNewlyCreatedDBObject(labelLLen, true);
                            objectCollection.Add(labelLLen.ObjectId);

                            // The end chainage text stands on the baseline at the trimmed end. Its
                            // justification makes it run away from the side the spiral segment
                            // lies on.
                            Point3d pointKraj = pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][2]) - Lkraj - pocetokx);
                            labelLLen = new DBText();
                            labelLLen.ColorIndex = 7;
                            labelLLen.TextStyleId = stilid;
                            labelLLen.Position = pointKraj;
                            labelLLen.Rotation = Math.PI / 2;
                            labelLLen.Justify = ((pozdesno * Math.Sign(xP) > 0)) ? AttachmentPoint.MiddleRight : AttachmentPoint.MiddleLeft;
                            labelLLen.AlignmentPoint = labelLLen.Position;
                            String rc_string = CsUtil.realtostat(Double.Parse(horizontala[bbbb][2]), precision);
                            labelLLen.TextString = rc_string.Substring(rc_string.Length - precision - 5);
                            labelLLen.Height = textheight;
                            curSpace.AppendEntity(labelLLen);
                            tr.AddNewlyCreatedDBObject(labelLLen, true);
                            // The width is squeezed as for lines, so the rotated chainage text
                            // fits within 0.48·rozmer.
                            labelLLen.WidthFactor = Math.Min(1.0, 0.48 * rozmer / (labelLLen.GeometricExtents.MaxPoint.Y - labelLLen.GeometricExtents.MinPoint.Y));

                            objectCollection.Add(labelLLen.ObjectId);
                            #endregion
                        }
                        else if (entt.GetType() == typeof(Arc)) //!!!!!!!!!!!!!!!!! Arc !!!!!!!!!!!!!!!!
                        {
                            #region Arc
                            Arc luk = (Arc)entt;
                            Boolean daltoa = (horizontala[bbbb][3] == "F") ? true : false;

                            // For arcs an F row puts the step below the baseline (pozdesno -1) and
                            // any other row puts it above. This is the reverse of the spiral
                            // convention, where xP's sign also takes part.
                            Int32 pozdesno = -1;
                            if (daltoa == false) pozdesno = 1;

                            Double rad = luk.Radius;
                            // The step is horizontal at offset epicent - 2·textheight·(rad -
                            // minRad)/maxRad. For example, epicent 10, textheight 2, rad 600,
                            // minRad 300 and maxRad 600 give 10 - 2·0.5 = 9. So the smallest
                            // radius is drawn furthest out and the largest radius 2·textheight
                            // closer in.
                            liniavert = new Line(pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][1]) + Lpocetok - pocetokx) + Vector3d.YAxis.MultiplyBy(pozdesno * (epicent - 2 * textheight * ((rad - minRad) / maxRad))),
                                pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][2]) - Lkraj - pocetokx) + Vector3d.YAxis.MultiplyBy(pozdesno * (epicent - 2 * textheight * ((rad - minRad) / maxRad))));
                            liniavert.ColorIndex = 1;
                            entiteti.Add(liniavert);

                            DBText nameKM = new DBText();
                            nameKM.TextStyleId = stilid;
                            nameKM.Position = CsUtil.mid(liniavert.StartPoint, liniavert.EndPoint);
                            nameKM.Justify = !daltoa ? AttachmentPoint.TopCenter : AttachmentPoint.BaseCenter;
                            // Because the text is not left-justified, AlignmentPoint rather than
                            // Position places it. The R= label sits 0.1·textheight from the step
                            // on the side facing the baseline.
                            if (daltoa == true)
                                nameKM.AlignmentPoint = pocetokt + Vector3d.XAxis.MultiplyBy(0.5 * (Double.Parse(horizontala[bbbb][2]) - Lkraj + Double.Parse(horizontala[bbbb][1]) + Lpocetok) - pocetokx) + Vector3d.YAxis.MultiplyBy(pozdesno * (epicent - 2 * textheight * ((rad - minRad) / maxRad))) + Vector3d.YAxis.MultiplyBy(0.1 * textheight);
                            else
                                nameKM.AlignmentPoint = pocetokt + Vector3d.XAxis.MultiplyBy(0.5 * (Double.Parse(horizontala[bbbb][2]) - Lkraj + Double.Parse(horizontala[bbbb][1]) + Lpocetok) - pocetokx) + Vector3d.YAxis.MultiplyBy(pozdesno * (epicent - 2 * textheight * ((rad - minRad) / maxRad))) + Vector3d.YAxis.MultiplyBy(-0.1 * textheight);
                            nameKM.TextString = String.Format("R={0:F" + precision.ToString() + "}", rad);
                            nameKM.Height = (textheight);
                            curSpace.AppendEntity(nameKM);
                            tr.AddNewlyCreatedDBObject(nameKM, true);
                            objectCollection.Add(nameKM.ObjectId);

                            nameKM = new DBText();
                            nameKM.TextStyleId = stilid;
                            // The L= label is centred on the baseline under the trimmed step and
                            // placed on the side away from the step. Its value is the element's
                            // full length, end minus start.
                            nameKM.Position = CsUtil.mid(pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][1]) + Lpocetok - pocetokx), pocetokt + Vector3d.XAxis.MultiplyBy(Double.Parse(horizontala[bbbb][2]) - Lkraj - pocetokx));
                            nameKM.Justify = !daltoa ? AttachmentPoint.TopCenter : AttachmentPoint.BaseCenter;
                            if (daltoa == true)
                                nameKM.AlignmentPoint = nameKM.Position + Vector3d.YAxis.MultiplyBy(0.1 * textheight);
                            else
                                nameKM.AlignmentPoint = nameKM.Position + Vector3d.YAxis.MultiplyBy(-0.1 * textheight);
                            nameKM.TextString = String.Format("L={0:F" + precision.ToString() + "}", Double.Parse(horizontala[bbbb][2]) - Double.Parse(horizontala[bbbb][1]));
                            nameKM.Height = (textheight);
                            curSpace.AppendEntity(nameKM);
                            tr.AddNewlyCreatedDBObject(nameKM, true);
                            objectCollection.Add(nameKM.ObjectId);

                            Point3d pointKraj = liniavert.EndPoint;
                            // The step's end point is moved down to the baseline Y so the chainage
                            // text stands on the baseline, not on the step.
                            pointKraj = new Point3d(pointKraj.X, pocetokt.Y, 0);
                            nameKM = new DBText();
                            nameKM.ColorIndex = 7;
                            nameKM.TextStyleId = stilid;
                            nameKM.Position = pointKraj;
                            nameKM.Rotation = Math.PI / 2;
                            // The justification sends the rotated chainage text away from the
                            // step's side: downward for steps above and upward for steps below.
                            nameKM.Justify = !daltoa ? AttachmentPoint.MiddleRight : AttachmentPoint.MiddleLeft;
                            nameKM.AlignmentPoint = nameKM.Position;
                            String rc_string = CsUtil.realtostat(Double.Parse(horizontala[bbbb][2]), precision);
                            nameKM.TextString = rc_string.Substring(rc_string.Length - precision - 5);
                            nameKM.Height = textheight;
                            curSpace.AppendEntity(nameKM);
                            tr.AddNewlyCreatedDBObject(nameKM, true);
                            nameKM.WidthFactor = Math.Min(1.0, 0.48 * rozmer / (nameKM.GeometricExtents.MaxPoint.Y - nameKM.GeometricExtents.MinPoint.Y));
                            objectCollection.Add(nameKM.ObjectId);
                            #endregion

                        }
                        // Every processed element advances the row index here, keeping it paired
                        // with the next id in odc.
                        bbbb++;
                    }

                    // The baseline is the only line from entiteti added to the drawing. The
                    // element lines serve only as vertex sources for the polyline below.
                    liniavert = (Line)entiteti[0];
                    curSpace.AppendEntity(liniavert);
                    tr.AddNewlyCreatedDBObject(liniavert, true);
                    objectCollection.Add(liniavert.ObjectId);

                    // Removing the baseline makes the polyline start at the first element segment.
                    entiteti.RemoveAt(0);

                    // The colour-240 polyline threads all element segments in order, projected
                    // onto the world XY plane.
                    Polyline polliniavert = new Polyline();
                    polliniavert.ColorIndex = 240;
                    polliniavert.AddVertexAt(0, ((Line)entiteti[0]).StartPoint.Convert2d(new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1))), 0, 0, 0);
                    Point3d pret = ((Line)entiteti[0]).StartPoint;
                    Int32 row = 1;
                    foreach (Entity entt in entiteti)
                    {
                        // A gap over 0.001 between one segment's end and the next one's start adds
                        // an extra vertex, which draws a vertical jump. For example, a line ending
                        // at (50, 0) followed by an arc step starting at (50, 9) adds a vertex at
                        // (50, 9).
                        if (pret.DistanceTo(((Line)entt).StartPoint) > 0.001)
                        {
                            polliniavert.AddVertexAt(row, ((Line)entt).StartPoint.Convert2d(new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1))), 0, 0, 0);
                            row++;
                        }
                        polliniavert.AddVertexAt(row, ((Line)entt).EndPoint.Convert2d(new Plane(new Point3d(0, 0, 0), new Vector3d(0, 0, 1))), 0, 0, 0);
                        row++;
                        pret = ((Line)entt).EndPoint;
                    }
                    curSpace.AppendEntity(polliniavert);
                    tr.AddNewlyCreatedDBObject(polliniavert, true);
                    objectCollection.Add(polliniavert.ObjectId);
                    // Committing here makes the new objects permanent before the separate group
                    // transaction references their ids.
                    tr.Commit();
                }
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockTableRecord curSpace = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
                    DBDictionary gd = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                    // The group must already be in the group dictionary under selgroup's name. All
                    // labels, the baseline and the polyline are appended to it.
                    Group gr = (Group)tr.GetObject(gd.GetAt(selgroup.Name), OpenMode.ForWrite);
                    gr.Append(objectCollection);

                    tr.Commit();
                }
            }
            // The same selgroup is returned whether or not the diagram was drawn.
            return selgroup;
        }
    }
}
