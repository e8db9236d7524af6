/*
 * Draws vertical curves between two sloping LINE tangents in a profile drawing whose Y is
 * stretched by a vertical-to-horizontal multiplier (vegzag), as 51-vertex polylines. Both commands
 * take vegzag from GetProfileView or, when its value is 0, ask the user for it, and then have two
 * tangents picked. VERTCURVE repeats for as many pairs as are picked and uses the radius typed.
 * FITVERTCURVE draws one curve and first proposes the radius that FindVerticalRadiusValue derives
 * from a picked through point. VerticalCurve builds the polyline and its extended data from clones
 * of the tangents, and the command then trims each tangent back to the curve inside a
 * locked-document transaction.
 */
using System;
using System.Linq.Expressions;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using LorraLix;
using CsUtil = BellaVan.CsUtil;

namespace ELRILOR
{
    public partial class CSProfile
    {
        public static Line TANG1;
        public static Line TANG2;
        public static double VEGZAG;

        #region Commands

        #region AddVerticalCurve Command
        /// <summary>
        /// Each round reads two lines and a radius, draws the curve, trims the lines and then asks
        /// for the next first tangent. The command ends when that prompt returns anything but OK.
        /// Cancelling the second tangent or the radius ends the whole command, and the pair in
        /// progress is left unchanged.
        /// </summary>
        [CommandMethod("VERTCURVE")]
        public static void DrawVerticalCurve(Entity ent = null)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            string viewName = "";
            double viewLength;
            double viewHeight;
            double left;
            double bottom;
            double vegzag;
            Point3d lowerLeft;

            // The entity passed in is handed to GetProfileView; vegzag comes from it unless its
            // value is 0, in which case the user types the multiplier.
            if (GetProfileView(out viewName, out viewLength, out viewHeight, out left, out bottom, out vegzag, out lowerLeft, ent).Value == 0)
            {
                //ask for vegzag override
                PromptDoubleOptions doubleFactor = new PromptDoubleOptions("\nVertical to horizontal scale multiplier");
                PromptDoubleResult result = doc.Editor.GetDouble(doubleFactor);
                if (result.Status != PromptStatus.OK)
                    return;
                vegzag = result.Value;
            }

            PromptEntityOptions promptEntOptions = new PromptEntityOptions("\nSelect first (left) tangent:");
            promptEntOptions.SetRejectMessage("\n LINE entity not selected!");
            promptEntOptions.AddAllowedClass(typeof(Line), true);

            PromptEntityResult promptEntResult = ed.GetEntity(promptEntOptions);
            while (promptEntResult.Status == PromptStatus.OK)
            {
                Point3d bp1 = new Point3d();
                using (Transaction trans1 = doc.TransactionManager.StartTransaction())
                {
                    Entity entity1 = trans1.GetObject(promptEntResult.ObjectId, OpenMode.ForRead) as Entity;
                    bp1 = promptEntResult.PickedPoint;
                    promptEntOptions.Message = "\nSelect second (right) tangent:";
                    promptEntResult = ed.GetEntity(promptEntOptions);
                    if (promptEntResult.Status != PromptStatus.OK)
                        return;
                    Entity entity2 = trans1.GetObject(promptEntResult.ObjectId, OpenMode.ForRead) as Entity;
                    Point3d bp2 = promptEntResult.PickedPoint;
                    // VerticalCurve works on clones, so the geometry is computed without opening
                    // the drawing's lines for write; only the database lines are changed later.
                    Line v1 = entity1.Clone() as Line;
                    Line v2 = entity2.Clone() as Line;
                    trans1.Dispose();

                    PromptDoubleOptions rv = new PromptDoubleOptions("\nVertical curve radii Rv:");
                    // Negative radii are accepted; the sign is carried into VerticalCurve's
                    // square-law offsets and into the distance to the point the vertices are
                    // pushed toward.
                    rv.AllowNegative = true;

                    PromptDoubleResult rvResult = ed.GetDouble(rv);
                    if (rvResult.Status != PromptStatus.OK)
                        return;
                    double rvValue = rvResult.Value;

                    // The document is locked for the write transaction and unlocked after the
                    // commit.
                    DocumentLock documentLock = doc.LockDocument();

                    Polyline pLine = VerticalCurve(v1, v2, rvValue, vegzag);

                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        // Open the current space block table record for write
                        BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                        // The first tangent's end with the larger X is moved to the curve start,
                        // and the second tangent's end with the smaller X to the curve end, so
                        // lines drawn in either direction are trimmed on the side facing the
                        // curve.
                        Line l1 = (Line)tr.GetObject(entity1.ObjectId, OpenMode.ForWrite);
                        if (l1.StartPoint.X < l1.EndPoint.X)
                            l1.EndPoint = pLine.StartPoint;
                        else
                            l1.StartPoint = pLine.StartPoint;

                        Line l2 = (Line)tr.GetObject(entity2.ObjectId, OpenMode.ForWrite);
                        if (l2.StartPoint.X < l2.EndPoint.X)
                            l2.StartPoint = pLine.EndPoint;
                        else
                            l2.EndPoint = pLine.EndPoint;

                        btr.AppendEntity(pLine);
                        tr.AddNewlyCreatedDBObject(pLine, true);
                        tr.Commit();
                    }

                    documentLock.Dispose();
                }

                promptEntOptions.Message = "\nSelect first (left) tangent:";
                promptEntResult = ed.GetEntity(promptEntOptions);
            }
        }

        /// <summary>
        /// Works in drawing coordinates: grades are divided by vegzag to get true slopes, and
        /// lengths along a direction are converted with disveg. The 51 vertices are the start point
        /// p1, 25 points along the left tangent toward ip, and 25 along the right tangent ending at
        /// p2. Each point is pushed off its tangent toward p3 by a square-law amount.
        /// </summary>
        public static Polyline VerticalCurve(Line l1, Line l2, double rv, double vegzag)
        {
            Polyline pLine = new Polyline(51);

            Point3d pt1;
            Point3d pt2;
            // Endpoints are ordered by X so pt1 and pt3 are the left ends and the slope divisions
            // below use a positive run.
            if (l1.StartPoint.X > l1.EndPoint.X)
            {
                pt1 = l1.EndPoint;
                pt2 = l1.StartPoint;
            }
            else
            {
                pt1 = l1.StartPoint;
                pt2 = l1.EndPoint;
            }

            Point3d pt3;
            Point3d pt4;
            if (l2.StartPoint.X > l2.EndPoint.X)
            {
                pt3 = l2.EndPoint;
                pt4 = l2.StartPoint;
            }
            else
            {
                pt3 = l2.StartPoint;
                pt4 = l2.EndPoint;
            }

            // Example: with vegzag 10, a drawn rise of 2 over a run of 100 is a drawn slope of
            // 0.02 but a true grade of 0.002; chi is the true grade change, positive where the
            // grade increases from left to right.
            double m1 = (pt2.Y - pt1.Y) / (pt2.X - pt1.X);
            m1 /= vegzag;
            double m2 = (pt4.Y - pt3.Y) / (pt4.X - pt3.X);
            m2 /= vegzag;
            double chi = m2 - m1;

            Point3d ip = CsUtil.inters2d(pt1, pt2, pt3, pt4, false).Value;

            // yv is the horizontal distance from ip to each curve end, Rv·|chi|/2, and c is
            // yv·chi/4, which keeps chi's sign. Example: Rv 2000 and chi 0.04 give yv 40 and c
            // 0.4; chi -0.04 gives c -0.4.
            double yv = rv * Math.Abs(chi) * 0.5;
            double c = yv * chi * 0.25;

            // The curve ends p1 and p2 are found by intersecting each tangent with a vertical line
            // through the point yv to the left or right of ip.
            Vector3d directionLeft = Vector3d.XAxis;
            directionLeft = directionLeft.Negate();
            Point3d p1l = ip.Add(directionLeft.MultiplyBy(yv));
            Vector3d directionRight = Vector3d.XAxis;
            Point3d p1r = ip.Add(directionRight.MultiplyBy(yv));

            Point3d p1 = CsUtil.inters2d(pt1, pt2, p1l, p1l + Vector3d.YAxis, false).Value;
            Point3d p2 = CsUtil.inters2d(pt3, pt4, p1r, p1r + Vector3d.YAxis, false).Value;

            double ing = Math.Atan(vegzag * Math.Tan(CsUtil.angle(p1, ip) + Math.PI / 2));
            double ejj = Math.Atan(vegzag * Math.Tan(CsUtil.angle(p2, ip) + Math.PI / 2));

            // pm is the midpoint of chord p1–p2, and p3 lies on the ray from ip through pm at the
            // distance disveg gives for c + Rv and that ray's angle.
            Vector3d direction = p1.GetVectorTo(p2);
            direction = direction.GetNormal();
            Point3d pm = p1.Add(direction.MultiplyBy(0.5 * p1.DistanceTo(p2)));
            direction = ip.GetVectorTo(pm);
            direction = direction.GetNormal();

            Point3d p3 = ip.Add(direction.MultiplyBy(disveg(c + rv, CsUtil.angle(ip, pm), vegzag)));

            int i = 1;
            // step splits the drawn length p1→ip into 25 parts; i runs from 1 to 25, so the last
            // point is taken at ip itself, and these points fill vertices 1 to 25 after p1 at
            // index 0.
            double step = p1.DistanceTo(ip) / 25;
            // The Plane built from coefficients 0, 0, 1, 0 is z = 0, so Convert2d keeps each
            // point's X and Y.
            pLine.AddVertexAt(0, p1.Convert2d(new Plane((double)0, 0, 1, 0)), 0.0, 0.0, 0.0);
            for (int j = 0; j < 25; j++)
            {
                double lp = i * step;
                double dp = disveg(lp, CsUtil.angle(p1, ip), 0);
                // dk = dp²/(2Rv) is the offset from the tangent at distance dp from the curve
                // start; for Rv 2000 and dp 20, dk is 0.1. disveg with vegzag then turns it into a
                // drawn length along the direction toward p3.
                double dk = dp * dp / (2 * rv);
                direction = p1.GetVectorTo(ip);
                direction = direction.GetNormal();
                Point3d p = p1.Add(direction.MultiplyBy(lp));
                double fik = CsUtil.angle(p, p3);
                direction = p.GetVectorTo(p3);
                direction = direction.GetNormal();
                p = p.Add(direction.MultiplyBy(disveg(dk, fik, vegzag)));
                pLine.AddVertexAt(i, p.Convert2d(new Plane((double)0, 0, 1, 0)), 0.0, 0.0, 0.0);
                i++;
            }

            step = p2.DistanceTo(ip) / 25;
            // The right side counts i down from 24 to 0, measuring from p2 toward ip, so vertices
            // 26 to 50 run from near ip out to p2 in left-to-right order. The point at ip is not
            // added twice, and the 51 vertices match the capacity given to the polyline.
            i = 24;
            for (int j = 0; j < 25; j++)
            {
                double lp = i * step;
                double dp = disveg(lp, CsUtil.angle(p2, ip), 0);
                double dk = dp * dp / (2 * rv);
                direction = p2.GetVectorTo(ip);
                direction = direction.GetNormal();
                Point3d p = p2.Add(direction.MultiplyBy(lp));
                double fik = CsUtil.angle(p, p3);
                direction = p.GetVectorTo(p3);
                direction = direction.GetNormal();
                p = p.Add(direction.MultiplyBy(disveg(dk, fik, vegzag)));
                pLine.AddVertexAt(26 + j, p.Convert2d(new Plane((double)0, 0, 1, 0)), 0.0, 0.0, 0.0);
                i--;
            }

            // The name is passed to AddRegAppTableRecord before the XData is set; the radius, yv,
            // chi and c are stored as strings and ip as a world point.
            string regAppName = "DUCKPROF";
            AddRegAppTableRecord(regAppName);

            ResultBuffer rb =
            new ResultBuffer(
              new TypedValue((int)DxfCode.ExtendedDataRegAppName, regAppName),
              new TypedValue((int)DxfCode.ExtendedDataAsciiString, rv.ToString()),
              new TypedValue((int)DxfCode.ExtendedDataAsciiString, yv.ToString()),
              new TypedValue((int)DxfCode.ExtendedDataAsciiString, chi.ToString()),
              new TypedValue((int)DxfCode.ExtendedDataAsciiString, c.ToString()),
              new TypedValue((int)DxfCode.ExtendedDataWorldXCoordinate, ip)
            );
            pLine.XData = rb;

            Polyline pLineNote = new Polyline(3);
            pLineNote.AddVertexAt(0, CsUtil.mid(pLine.StartPoint, ip).Convert2d(new Plane((double)0, 0, 1, 0)), 0, 0, 0);
            pLineNote.AddVertexAt(1, ip.Convert2d(new Plane((double)0, 0, 1, 0)), 0, 0, 0);
            pLineNote.AddVertexAt(2, CsUtil.mid(pLine.EndPoint, ip).Convert2d(new Plane((double)0, 0, 1, 0)), 0, 0, 0);

            return pLine;
        }
        #endregion

        #region FitVerticalCurve Command
        /// <summary>
        /// Handles a single pair of tangents. The radius computed from a point picked on the wanted
        /// curve is printed and offered as the default at the radius prompt, so pressing Enter
        /// accepts it. A cancelled prompt ends the command with no changes.
        /// </summary>
        [CommandMethod("FITVERTCURVE")]
        public static void FitVerticalCurve(Entity ent = null)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            string viewName = "";
            double viewLength;
            double viewHeight;
            double left;
            double bottom;
            double vegzag;
            Point3d lowerLeft;

            if (GetProfileView(out viewName, out viewLength, out viewHeight, out left, out bottom, out vegzag, out lowerLeft, ent).Value == 0)
            {
                //ask for vegzag override
                PromptDoubleOptions doubleFactor = new PromptDoubleOptions("\nVertical to horizontal scale multiplier");
                PromptDoubleResult result = doc.Editor.GetDouble(doubleFactor);
                if (result.Status != PromptStatus.OK)
                    return;
                vegzag = result.Value;
            }

            PromptEntityOptions promptEntOptions = new PromptEntityOptions("\nSelect first (left) tangent:");
            promptEntOptions.SetRejectMessage("\n LINE entity not selected!");
            promptEntOptions.AddAllowedClass(typeof(Line), true);
            promptEntOptions.AllowNone = false;

            PromptEntityResult promptEntResult = ed.GetEntity(promptEntOptions);
            if (promptEntResult.Status != PromptStatus.OK)
                return;

            Point3d bp1;
            Point3d bp2;
            Entity entity1;
            Entity entity2;
            Line v1;
            Line v2;
            using (Transaction trans1 = doc.TransactionManager.StartTransaction())
            {
                entity1 = trans1.GetObject(promptEntResult.ObjectId, OpenMode.ForRead) as Entity;
                bp1 = promptEntResult.PickedPoint;
                promptEntOptions.Message = "\nSelect second (right) tangent:";
                promptEntResult = ed.GetEntity(promptEntOptions);
                if (promptEntResult.Status != PromptStatus.OK)
                    return;
                entity2 = trans1.GetObject(promptEntResult.ObjectId, OpenMode.ForRead) as Entity;
                bp2 = promptEntResult.PickedPoint;
                v1 = entity1.Clone() as Line;
                v2 = entity2.Clone() as Line;
            }

            PromptPointOptions passPoint = new PromptPointOptions("\nPick through point");
            // The point prompt's rubber band starts at the point CsUtil.inters returns for the two
            // tangent lines.
            passPoint.BasePoint = CsUtil.inters(v1.StartPoint, v1.EndPoint, v2.StartPoint, v2.EndPoint, false).Value;
            passPoint.UseBasePoint = true;
            PromptPointResult passPointResult = ed.GetPoint(passPoint);
            if (passPointResult.Status != PromptStatus.OK)
                return;
            double rv = FindVerticalRadiusValue(v1, v2, passPointResult.Value, vegzag);
            ed.WriteMessage("\nVertical curve through picked point: Rv={0:F3}", rv);

            PromptDoubleOptions rvp = new PromptDoubleOptions("\nVertical curve radii Rv:");
            rvp.DefaultValue = rv;
            rvp.UseDefaultValue = true;
            rvp.AllowNegative = true;

            PromptDoubleResult rvResult = ed.GetDouble(rvp);
            if (rvResult.Status != PromptStatus.OK)
                return;
            rv = rvResult.Value;

            Polyline pLine = VerticalCurve(v1, v2, rv, vegzag);

            DocumentLock documentLock = doc.LockDocument();

            using (Transaction tr = doc.TransactionManager.StartTransaction())
            {
                // Open the current space block table record for write
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);

                Line l1 = (Line)tr.GetObject(entity1.ObjectId, OpenMode.ForWrite);
                if (l1.StartPoint.X < l1.EndPoint.X)
                    l1.EndPoint = pLine.StartPoint;
                else
                    l1.StartPoint = pLine.StartPoint;

                Line l2 = (Line)tr.GetObject(entity2.ObjectId, OpenMode.ForWrite);
                if (l2.StartPoint.X < l2.EndPoint.X)
                    l2.StartPoint = pLine.EndPoint;
                else
                    l2.EndPoint = pLine.EndPoint;

                btr.AppendEntity(pLine);
                tr.AddNewlyCreatedDBObject(pLine, true);
                tr.Commit();
            }

            documentLock.Dispose();
        }

        /// <summary>
        /// Finds the radius of a curve that passes through fitPt. l is fitPt's true vertical offset
        /// from the tangent on its side of ip, and el is the horizontal distance from ip to fitPt's
        /// station. A curve of radius R lies x²/(2R) off its tangent at distance x from its start,
        /// and it starts R·|chi|/2 before ip. The loop searches for a distance c that satisfies
        /// both and returns the matching radius, which is held in yv here.
        /// </summary>
        public static double FindVerticalRadiusValue(Line l1, Line l2, Point3d fitPt, double vegzag)
        {
            double yv = 0;

            Point3d pt1;
            Point3d pt2;
            if (l1.StartPoint.X > l1.EndPoint.X)
            {
                pt1 = l1.EndPoint;
                pt2 = l1.StartPoint;
            }
            else
            {
                pt1 = l1.StartPoint;
                pt2 = l1.EndPoint;
            }

            Point3d pt3;
            Point3d pt4;
            if (l2.StartPoint.X > l2.EndPoint.X)
            {
                pt3 = l2.EndPoint;
                pt4 = l2.StartPoint;
            }
            else
            {
                pt3 = l2.StartPoint;
                pt4 = l2.EndPoint;
            }

            double m1 = (pt2.Y - pt1.Y) / (pt2.X - pt1.X);
            m1 /= vegzag;
            double m2 = (pt4.Y - pt3.Y) / (pt4.X - pt3.X);
            m2 /= vegzag;
            double chi = m2 - m1;

            Point3d ip = CsUtil.inters2d(pt1, pt2, pt3, pt4, false).Value;

            Point3d fipVip;
            // Points left of ip are measured against the left tangent, and all others against the
            // right tangent, along a vertical line through fitPt.
            if (fitPt.X < ip.X)
                fipVip = CsUtil.inters2d(pt1, pt2, fitPt, fitPt.Add(Vector3d.YAxis.MultiplyBy(100)), false).Value;
            else
                fipVip = CsUtil.inters2d(pt3, pt4, fitPt, fitPt.Add(Vector3d.YAxis.MultiplyBy(100)), false).Value;

            double l = fitPt.DistanceTo(fipVip) / vegzag;
            double el = Math.Abs(ip.X - fipVip.X);

            // The first guess treats l as the mid offset, c = 4l/|chi|. yv = c²/(2l) is the radius
            // that gives offset l at distance c, p1 is that curve's half-length, and tv is the
            // distance from the curve start to fitPt's station. With this guess tv = c - el, so
            // the mismatch nagyt = c - tv starts at el. Example: l 0.1, chi 0.04 and el 3 give c
            // 10, yv 500, p1 10, tv 7 and nagyt 3.
            double c = 4 * l / Math.Abs(chi);

            yv = c * c / (2 * l);
            double p1 = yv * Math.Abs(chi) * 0.5;
            double tv = p1 - el;
            double nagyt = c - tv;
            double chiAr = chi;
            // Each pass shrinks chiAr by a factor of 0.99999, raising c by about 0.001%. p1 still
            // uses the real chi and grows with c², while c grows only linearly, so nagyt falls
            // until it is at most 0.00001. A pick with el at or below that limit skips the loop,
            // and the number of passes grows with el.
            while (nagyt > 0.00001)
            {
                chiAr *= 0.99999;

                c = 4 * l / Math.Abs(chiAr);

                yv = c * c / (2 * l);
                p1 = yv * Math.Abs(chi) * 0.5;
                tv = p1 - el;
                nagyt = c - tv;
            }

            return yv;
        }

        #endregion

        #endregion
    }
}
