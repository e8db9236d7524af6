/*
 * Provides two AutoCAD commands for a clothoid transition between a line and an arc. FREETSC asks
 * for a fixed element and a floating element of the other type and stores their geometry in static
 * fields. It then runs a point prompt with ed_PointMonitorFreeTSC attached, so each cursor move
 * shifts the floating element, estimates the parameter A with CloUpitT and redraws the spiral and
 * trimmed element as transient graphics. When the point is accepted, ConstructTSC rebuilds that
 * geometry with the last A, draws the clothoid into the drawing and trims the arc and line.
 * CLOPARAM? only reports an A estimated by CloUpit or CloUpitT.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using HE = Autodesk.AutoCAD.ApplicationServices;
using acad = Autodesk.AutoCAD.Windows;
using ads = Autodesk.AutoCAD;
using ADSD = Autodesk.AutoCAD.DatabaseServices;
using asdk = Autodesk.AutoCAD;
using GraphicsInterface = Autodesk.AutoCAD.GraphicsInterface;
using Utils = Autodesk.AutoCAD.Internal.Utils;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using BellaVan;

namespace RalveTro
{
	public partial class PlanCommand
	{
	/// <summary>
	/// Every return before the interactive point is accepted leaves the drawing unchanged; the arc
	/// and line are written only after that prompt succeeds.
	/// </summary>
	[CommandMethod("FREETSC", CommandFlags.Modal)]
	public static void FreePrelazniceLukPravac()
	{
		if (!LicenseManager.Instance.TestValid()) return;
		Document acDoc = HE.Core.Application.DocumentManager.MdiActiveDocument;
		Editor ed = HE.Core.Application.DocumentManager.MdiActiveDocument.Editor;
		Database acCurDb = HostApplicationServices.WorkingDatabase;

		_selectFirstFixArc = "\nSelect fix element (ARC or LINE):";

		PromptEntityOptions peo = new PromptEntityOptions(_selectFirstFixArc);
		peo.SetRejectMessage("\nYou have to select ARC or LINE entity!");
		// Both types are allowed for the first pick; the second prompt reuses these options after
		// removing the type just picked, so only the other type is accepted.
		peo.AddAllowedClass(typeof(Arc), true);
		peo.AddAllowedClass(typeof(Line), true);
		peo.AllowNone = false;
		PromptEntityResult peoresult = ed.GetEntity(peo);
		if (peoresult.Status != PromptStatus.OK) return;

		bool floatingarc = false;
		Entity ent1;
		Entity ent2;
		Point3d fixpoint;
		Point3d floatpoint;
		using (Transaction tm = acDoc.TransactionManager.StartTransaction())
		{
			ent1 = (Entity)tm.GetObject(peoresult.ObjectId, OpenMode.ForRead);
			fixpoint = peoresult.PickedPoint;
			string message = (ent1.GetType() == typeof(Arc)) ? "LINE" : "ARC";//if previous is arc, then this mst be line and vice versa
			// An Arc picked first removes Arc and leaves only Line allowed, and vice versa;
			// floatingarc is true when the fixed element is the line, so the arc is the one that
			// moves.
			Type typeofsecond = (ent1.GetType() == typeof(Arc)) ? typeof(Arc) : typeof(Line);
			floatingarc = ent1.GetType() == typeof(Line);

			peo.Message = "\nSelect floating element (" + message + ")";
			peo.SetRejectMessage("\nYou have to select " + message + " entity!");
			peo.RemoveAllowedClass(typeofsecond);

			peoresult = ed.GetEntity(peo);
			if (peoresult.Status != PromptStatus.OK) return;

			ent2 = (Entity)tm.GetObject(peoresult.ObjectId, OpenMode.ForRead);
			floatpoint = peoresult.PickedPoint;

			tm.Dispose();
		}

		Arc arc;
		Line line;
		if (floatingarc)
		{
			arc = (Arc)ent2;
			line = (Line)ent1;
		}
		else
		{
			arc = (Arc)ent1;
			line = (Line)ent2;
			// When the arc is fixed, the pick on the line is taken instead, so fixpoint, and later
			// P, always holds the point picked on the line; it decides on which side of the foot
			// point the spiral starts.
			fixpoint = floatpoint;
		}
		Point3d p1 = line.StartPoint;
		Point3d p2 = line.EndPoint;
		Point3d centar = arc.Center;
		double poluprecnik = arc.Radius;
		// teme is where the line meets a perpendicular drawn through the arc centre, 100 units
		// long, i.e. the point of the line nearest the centre.
		Point3d teme = CsUtil.inters2d(p1, p2, centar, new Point3d(horplane, CsUtil.polar(centar, CsUtil.angle(p1, p2) + Math.PI / 2, 100)), false).Value;

		PromptDoubleOptions pdo = new PromptDoubleOptions("\nA clothoid parameter step value");
		pdo.AllowZero = false;
		pdo.AllowNegative = false;
		PromptDoubleResult pdr = ed.GetDouble(pdo);
		if (pdr.Status != PromptStatus.OK) return;
		// The prompt rejects zero and negative input, so STEP is positive, which the monitor
		// relies on when it rounds A to a multiple of it.
		STEP = pdr.Value;

		// The point monitor reads these static fields on every cursor move and writes A1 and C2
		// back, so they must be set before the handler is attached; only the monitor replaces A1
		// after it is reset to 0 here.
		A1 = 0;
		R1 = poluprecnik;
		ARC1 = arc;
		P1 = p1;
		P2 = p2;
		TEME = teme;
		P = fixpoint;
		FLOATING = floatingarc;

		Application.StatusBar.Panes.Add(pane);

		// Undo recording is switched off while dragging; the handler is detached, transients are
		// cleared, undo is restored and the pane is removed before the status check, so a
		// cancelled prompt leaves nothing behind.
		Utils.DisableUndoRecording(acDoc.Database, true);
		ed.PointMonitor += new PointMonitorEventHandler(ed_PointMonitorFreeTSC);//delegat
		PromptPointResult mynezavisno = ed.GetPoint("Define tangent-spiral-curve interactively...");
		ed.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorFreeTSC);

		ClearTransientGraphics();
		Utils.DisableUndoRecording(acDoc.Database, false);

		Application.StatusBar.Panes.Remove(pane);

		if (mynezavisno.Status != PromptStatus.OK) return;

		// C2 is the arc centre from the last monitored cursor position; the line is reset to P1
		// and P2, the endpoints read before dragging.
		using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
		{
			arc = (Arc)tr.GetObject(arc.ObjectId, OpenMode.ForWrite);
			arc.Center = C2;
			line = (Line)tr.GetObject(line.ObjectId, OpenMode.ForWrite);
			line.StartPoint = P1;
			line.EndPoint = P2;
			tr.Commit();
		}

		DocumentLock docLock = acDoc.LockDocument();

		// A1 is the last value shown in the tooltip, so the final spiral matches the preview the
		// user accepted.
		ConstructTSC(floatingarc, A1, ent2, ent1, fixpoint, floatpoint);

		docLock.Dispose();
	}

		/// <summary>
		/// Runs on every cursor move during the FREETSC point prompt; apart from A1 and C2, which
		/// it overwrites for the command to use after the prompt, it only reads shared state and
		/// redraws transients.
		/// </summary>
		private static void ed_PointMonitorFreeTSC(object sender, PointMonitorEventArgs e)//delegat
        {

            Document acDoc = HE.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = HE.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database acCurDb = HostApplicationServices.WorkingDatabase;

            DocumentLock docLock = acDoc.LockDocument();

            Point3d tekuceintlc = e.Context.ComputedPoint;

            // vec1 is the cursor's offset from the foot point TEME.
            Vector3d vec1 = TEME.GetVectorTo(tekuceintlc);

            Point3d arccenter = ARC1.Center;
            Point3d p1 = P1;
            Point3d p2 = P2;

            if (FLOATING)
            {
                arccenter = ARC1.Center.Add(vec1);
            }
            else
            {
                p1 = P1.Add(arccenter.GetVectorTo(TEME).GetNormal().MultiplyBy(vec1.Length));
                p2 = P2.Add(arccenter.GetVectorTo(TEME).GetNormal().MultiplyBy(vec1.Length));
            }

            Arc tempArc = new Arc(arccenter, R1, ARC1.StartAngle, ARC1.EndAngle);
            Line tempLine = new Line(p1, p2);

            double poluprecnik = R1;
            double estimovano = CloUpitT(tempArc, tempLine);
            // A is rounded down to a multiple of STEP but never below one STEP; an estimate of
            // 123.7 with STEP 10 gives 120, and an estimate of 4 gives 10.
            double A = Math.Max(STEP, Math.Floor(estimovano / STEP) * STEP);

            A = Math.Min(A, 3.0 * poluprecnik);//valjda je dovoljno velika IZNAD 3 RADIJUSA NEMA SMISLA

            A1 = A;

            C2 = arccenter;
            Point3d inters = CsUtil.inters2d(p1, p2, arccenter, new Point3d(horplane, CsUtil.polar(arccenter, CsUtil.angle(p1, p2) + Math.PI / 2, 100)), false).Value;

            // L is the spiral length A²/R; with A = 120 and R = 300 it shows 48.
            e.AppendToolTipText(String.Format("A={0:F2}, L={1:F2}", A, A * A / poluprecnik));

            PlanCommand.pane.Text = String.Format("A={0:F2}, L={1:F2}", A, A * A / poluprecnik);

            CalculateClothidParams(A, poluprecnik, 0, out double gk, out double C, out double tk, out double lambda, out double l, out double r, out double ds);

            Point3d c1 = arccenter;
            var c2 = new Point3d(0, 0, 0);

            if (FLOATING)
            {
                // The arc centre is placed R + ds from the foot point, on the side away from the
                // line, so the gap between line and circle equals ds.
                c1 = new Point3d(horplane, CsUtil.polar(inters, CsUtil.angle(inters, c1), poluprecnik + ds));
                // M and N lie lambda from the foot point along the line toward each endpoint; the
                // one nearer P becomes the spiral start c2, and inters becomes the opposite
                // endpoint, so c2-to-inters points along the line toward the foot point.
                var M = new Point3d(horplane, CsUtil.polar(inters, CsUtil.angle(CsUtil.mid(tempLine), p1), lambda));
                var N = new Point3d(horplane, CsUtil.polar(inters, CsUtil.angle(CsUtil.mid(tempLine), p2), lambda));

                if (P.DistanceTo(M) < P.DistanceTo(N))
                {
                    c2 = M;
                    inters = p2;
                }
                else
                {
                    c2 = N;
                    inters = p1;
                }
            }
            else
            {
                //assuming circle is FIXED and not floating(coming from connecteofun)
                var nrmvec = c1.GetVectorTo(inters).GetNormal();
                // fix shifts the line along the centre-to-foot direction by the difference between
                // R + ds and its current distance, leaving it exactly R + ds from the fixed
                // centre.
                var fix = nrmvec.MultiplyBy(poluprecnik + ds - inters.DistanceTo(c1));
                p1 = p1.Add(fix);
                p2 = p2.Add(fix);
                inters = inters.Add(fix);
                var M = new Point3d(horplane, CsUtil.polar(inters, CsUtil.angle(CsUtil.mid(p1, p2), p1), lambda));
                var N = new Point3d(horplane, CsUtil.polar(inters, CsUtil.angle(CsUtil.mid(p1, p2), p2), lambda));

                if (P.DistanceTo(M) < P.DistanceTo(N))
                {
                    c2 = M;
                    inters = p2;
                }
                else
                {
                    c2 = N;
                    inters = p1;
                }
            }

            // The short returned by CsUtil.LevoDesno is multiplied into A to choose which way the
            // clothoid turns; the clothoid starts at c2 heading along c2-to-inters.
            short sign=CsUtil.LevoDesno(c2, inters, c1);

            Clothoid pom = new Clothoid(sign * A, 0, poluprecnik, CsUtil.Point2D(c2).ToArray(), CsUtil.Point2D(c2.GetVectorTo(inters)).ToArray());

            // The previous cursor position's drawables are cleared before new ones are made, so
            // only one preview shows at a time.
            ClearTransientGraphics();

            _transientgraphics = new List<GraphicsInterface.Drawable>();
            GraphicsInterface.TransientManager tm = GraphicsInterface.TransientManager.CurrentTransientManager;
            var vpenmap = 128;
            if (FLOATING)
            {
                Arc secArc;
                if (A > 0)
                {
                    // The preview arc runs from the angle of pom.Kpk seen from c1 to the original
                    // end angle, showing the part of the arc left after the spiral.
                    secArc = new Arc(c1, R1, c1.GetVectorTo(new Point3d(horplane, pom.Kpk)).AngleOnPlane(horplane), ARC1.EndAngle);
                }
                else
                {
                    secArc = new Arc(c1, R1, ARC1.StartAngle, c1.GetVectorTo(new Point3d(horplane, pom.Kpk)).AngleOnPlane(horplane));
                }
                secArc.Center = c1;
                pom.klotoida.ColorIndex = 1;
                secArc.ColorIndex = 51;
                _transientgraphics.Add(pom.klotoida);
                _transientgraphics.Add(secArc);
                tm.AddTransient(pom.klotoida, GraphicsInterface.TransientDrawingMode.DirectTopmost, vpenmap, new IntegerCollection());
                tm.AddTransient(secArc, GraphicsInterface.TransientDrawingMode.Main, vpenmap, new IntegerCollection());
            }
            else
            {
                Line secLine;
                // inters now equals one endpoint, so this keeps the segment from c2 to the
                // endpoint on c2's own side, the part of the line before the spiral.
                if (p1.DistanceTo(inters) < p2.DistanceTo(inters))
                {
                    secLine = new Line(c2, p2);
                }
                else
                {
                    secLine = new Line(p1, c2);
                }
                pom.klotoida.ColorIndex = 1;
                secLine.ColorIndex = 51;
                _transientgraphics.Add(pom.klotoida);
                _transientgraphics.Add(secLine);
                tm.AddTransient(pom.klotoida, GraphicsInterface.TransientDrawingMode.DirectTopmost, vpenmap, new IntegerCollection());
                tm.AddTransient(secLine, GraphicsInterface.TransientDrawingMode.Main, vpenmap, new IntegerCollection());
            }

            docLock.Dispose();
        }

	/// <summary>
	/// Repeats the construction the monitor previewed, from the entities' geometry and a given
	/// parameter a, then adds the clothoid to the database and moves and trims the arc and line to
	/// meet it. It overwrites the static TEME with the chosen far endpoint of the line.
	/// </summary>
	private static void ConstructTSC(bool floatingarc, double a, Entity ent2, Entity ent1, Point3d p1, Point3d p2)
	{
		Document acDoc = HE.Core.Application.DocumentManager.MdiActiveDocument;
		Editor ed = HE.Core.Application.DocumentManager.MdiActiveDocument.Editor;
		Database acCurDb = HostApplicationServices.WorkingDatabase;

		Arc arc;
		Line line;
		if (floatingarc)
		{
			arc = (Arc)ent2;
			line = (Line)ent1;
		}
		else
		{
			arc = (Arc)ent1;
			line = (Line)ent2;
			// As in FREETSC, p1 is made the point picked on the line before it chooses between m
			// and n.
			p1 = p2;
		}
		Point3d ep1 = line.StartPoint;
		Point3d ep2 = line.EndPoint;
		Point3d centar = arc.Center;
		double poluprecnik = arc.Radius;
		Point3d teme = CsUtil.inters2d(ep1, ep2, centar, new Point3d(horplane, CsUtil.polar(centar, CsUtil.angle(ep1, ep2) + Math.PI / 2, 100)), false).Value;
		CalculateClothidParams(a, poluprecnik, 0, out double gk, out double C, out double tk, out double lambda, out double l, out double r, out double ds);
		Point3d c2;
		if (floatingarc)
		{
			centar = new Point3d(horplane, CsUtil.polar(teme, CsUtil.angle(teme, centar), poluprecnik + ds));
			Point3d m = new Point3d(horplane, CsUtil.polar(teme, CsUtil.angle(CsUtil.mid(line), ep1), lambda));
			Point3d n = new Point3d(horplane, CsUtil.polar(teme, CsUtil.angle(CsUtil.mid(line), ep2), lambda));

			if (p1.DistanceTo(m) < p1.DistanceTo(n))
			{
				c2 = m;
				TEME = ep2;
			}
			else
			{
				c2 = n;
				TEME = ep1;
			}
		}
		else
		{
			var nrmvec = centar.GetVectorTo(teme).GetNormal();
			var fix = nrmvec.MultiplyBy(poluprecnik + ds - teme.DistanceTo(centar));

			ep1 = ep1.Add(fix);
			ep2 = ep2.Add(fix);
			teme = teme.Add(fix);

			Point3d m = new Point3d(horplane, CsUtil.polar(teme, CsUtil.angle(CsUtil.mid(ep1, ep2), ep1), lambda));
			Point3d n = new Point3d(horplane, CsUtil.polar(teme, CsUtil.angle(CsUtil.mid(ep1, ep2), ep2), lambda));

			if (p1.DistanceTo(m) < p1.DistanceTo(n))
			{
				c2 = m;
				TEME = ep2;
			}
			else
			{
				c2 = n;
				TEME = ep1;
			}
		}

		// The sign both orients the clothoid and decides below which end of the arc is trimmed.
		short sign = CsUtil.LevoDesno(c2, TEME, centar);

		Clothoid DiSA = new Clothoid(sign * a, 0, poluprecnik, CsUtil.Point2D(c2).ToArray(), CsUtil.Point2D(c2.GetVectorTo(TEME)).ToArray());

		// The clothoid is drawn first because the trim angles below are taken from
		// DiSA.klotoida.EndPoint.
		DiSA.Draw(acCurDb, true);

		using (Transaction tr = acDoc.TransactionManager.StartTransaction())
		{
			arc = (Arc)tr.GetObject(arc.ObjectId, OpenMode.ForWrite);
			arc.Center = centar;
			// For a negative sign the arc's start angle moves to the spiral end, otherwise its end
			// angle, so the arc begins or ends where the clothoid ends.
			if (sign < 0)
			{
				arc.StartAngle = centar.GetVectorTo(DiSA.klotoida.EndPoint).AngleOnPlane(horplane);
			}
			else
			{
				arc.EndAngle = centar.GetVectorTo(DiSA.klotoida.EndPoint).AngleOnPlane(horplane);
			}
			line = (Line)tr.GetObject(line.ObjectId, OpenMode.ForWrite);
			// TEME is one endpoint, so the line is cut back to run from c2 to the endpoint on c2's
			// side.
			if (ep1.DistanceTo(TEME) < ep2.DistanceTo(TEME))
			{
				line.StartPoint = c2;
				line.EndPoint = ep2;
			}
			else
			{
				line.StartPoint = ep1;
				line.EndPoint = c2;
			}
			tr.Commit();
		}
	}

	/// <summary>
	/// Only reports a parameter and changes nothing in the drawing; the first pick must be an arc,
	/// then Line is added to the allowed classes, so the second may be an arc or a line.
	/// </summary>
	[CommandMethod("CLOPARAM?")]
		public static void ClothoidParameterInquery()
		{
			Document acDoc = HE.Core.Application.DocumentManager.MdiActiveDocument;
			PromptEntityOptions peo = new PromptEntityOptions("\nSelect first (ARC) entity:");
			peo.SetRejectMessage("\nEntity must be ARC!");
			peo.AddAllowedClass(typeof(ADSD.Arc), true);
			Entity ent;
			Entity ent2;
			PromptEntityResult peoresult = acDoc.Editor.GetEntity(peo);
			using (Transaction tm = acDoc.Database.TransactionManager.StartTransaction())
			{
				if (peoresult.Status != PromptStatus.OK) return;
				ent = (Entity)tm.GetObject(peoresult.ObjectId, OpenMode.ForRead);

				peo.Message="\nSelect second (ARC of LINE) entity:";
				peo.SetRejectMessage("\nEntity must be ARC or LINE!");
				peo.AddAllowedClass(typeof(ADSD.Line), true);

				peoresult = acDoc.Editor.GetEntity(peo);
				if (peoresult.Status != PromptStatus.OK) return;
				ent2 = (Entity)tm.GetObject(peoresult.ObjectId, OpenMode.ForRead);
			}

			// Two arcs use CloUpit; an arc and a line use CloUpitT, with length A²/R from the
			// first arc's radius.
			if(ent2.GetType()==typeof(ADSD.Arc))
			{
				double size = CloUpit((ADSD.Arc)ent, (ADSD.Arc)ent2);
				acDoc.Editor.WriteMessage("\nA={0}", size);
			}
			else
			{
				double size = CloUpitT((ADSD.Arc)ent, (ADSD.Line)ent2);
				acDoc.Editor.WriteMessage("\nA={0}   L= {1}", size, size*size/((ADSD.Arc)ent).Radius);
			}
			return;
		}

		/// <summary>
		/// Entity overloading
		/// </summary>
		/// <param name="arc1"></param>
		/// <param name="arc2"></param>
		/// <returns></returns>
		private static double CloUpit(ADSD.Arc arc1, ADSD.Arc arc2)
		{
			double idjedovani = 0;
			double rk1 = arc1.Radius;
			Point3d ck1 = arc1.Center;
			double rk2 = arc2.Radius;
			Point3d ck2 = arc2.Center;

			//temporarly assuming that this (ELRILOR-A) method performs connection of two ARCS
			double l = CsUtil.distance(CsUtil.Point2D(ck1), CsUtil.Point2D(ck2)) - rk1 - rk2;

			//define if we have internal or external position
			bool TYPEE = l > 0;
			// l is the gap between the circles; TYPEE holds when they are apart, TYPEI when one
			// lies wholly inside the other, and overlapping or touching circles return 0.
			bool TYPEI = Math.Max(rk1, rk2) > Math.Min(rk1, rk2) + CsUtil.distance(CsUtil.Point2D(ck1), CsUtil.Point2D(ck2));

			if (!TYPEE && !TYPEI) return 0;
			//Estimate parameter A
			double Rp = rk1 * rk2 / (rk1 + rk2);//poluprecnik temenog kruga
			// With l = 16 and Rp = 81, l^0.25 = 2 and Rp^0.75 = 27, so the starting A is 2.213 ×
			// 54 ≈ 119.5.
			double A = 2.213*(Math.Pow(l,0.25)) * Math.Pow(Rp, 0.75);//initial estimated value of A


			double alfa = 0;
			double xA = 500;
			if (TYPEI)
			{
				// For a circle inside another, l becomes |r1 - r2| minus the centre distance, and
				// Rp divides by |r1 - r2|.
				l = Math.Abs(rk1 - rk2) - ck1.DistanceTo(ck2);
				Rp = rk1 * rk2 / (Math.Abs(rk1 - rk2));
				A = 2.213 * (Math.Pow(l, 0.25)) * Math.Pow(Rp,0.75);
			}

			double glk1, C1, tk1, delta1, l1, r1, ds1;
			double glk2, C2, tk2, delta2, l2, r2, ds2;
			int i = 0;
			// The loop ends when the correction falls to 1e-6 or after 5000 passes, whichever
			// comes first, with no signal of non-convergence.
			while (Math.Abs(xA) > 1e-6 && i < 5000)
			{
				if (TYPEE)//External connection
				{
					CalculateClothidParams(A, rk1, 0, out glk1, out C1, out tk1, out delta1, out l1, out r1, out ds1);
					CalculateClothidParams(A, rk2, 0, out glk2, out C2, out tk2, out delta2, out l2, out r2, out ds2);
				}
				else//Internal connection
				{
					CalculateClothidParams(A, rk1, 0, out glk1, out C1, out tk1, out delta1, out l1, out r1, out ds1);
					CalculateClothidParams(A, rk2, 0, out glk2, out C2, out tk2, out delta2, out l2, out r2, out ds2);
				}

				if (TYPEE)
				{
					// (l1 + l2) / cos(alfa) equals the length of the vector (l1 + l2, delta1 +
					// delta2), and rk1 + rk2 + l is the centre distance, so xA is the centre
					// distance minus the clothoids' combined span, added straight to A.
					alfa = Math.Atan2(Math.Abs(delta1 + delta2), Math.Abs(l1 + l2));
					xA = (rk1 + rk2 + l) - (l1 + l2) / Math.Cos(alfa);
					A = A + xA;
				}
				else
				{
					alfa = Math.Atan2(Math.Abs(delta1 - delta2), Math.Abs(l1 - l2));

					// cc is the smaller of two distances: between the points rk1 from (delta1, l1)
					// and rk2 from (delta2, l2), both stepped along the line joining them, then
					// both stepped the opposite way; the residual is l minus cc.
					var aa = new Point2d(delta1, l1); var bb = new Point2d(delta2, l2); var cc = Math.Min(CsUtil.distance(CsUtil.polar(aa, CsUtil.angle(aa, bb), rk1), CsUtil.polar(bb, CsUtil.angle(aa, bb), rk2)), CsUtil.distance(CsUtil.polar(aa, CsUtil.angle(bb, aa), rk1), CsUtil.polar(bb, CsUtil.angle(bb, aa), rk2)));
					xA = l - cc;
					A = A + xA;
				}

				i++;
			}
			idjedovani=A;
			// A was already advanced by the last xA, so subtracting it returns the A whose
			// residual the final pass computed.
			return (idjedovani-xA);
		}

		/// <summary>
		/// Between Line and Arc entities overleading.
		/// </summary>
		/// <param name="arc">Arc Entity</param>
		/// <param name="line">Line Entity</param>
		/// <returns></returns>
		private static double CloUpitT(ADSD.Arc arc, ADSD.Line line)
		{
			Document acDoc = HE.Core.Application.DocumentManager.MdiActiveDocument;

			double idjedovani = 0;
			double rk = arc.Radius;
			Point3d ck = arc.Center;
			// The closest point is taken on the line extended past its endpoints, giving the foot
			// of the perpendicular from the centre.
			Point3d tacka = line.GetClosestPointTo(ck, true);

			// A centre lying on the line gives 0.
			if (ck.DistanceTo(tacka) <= 1e-8) return 0;

			// l is the gap from circle to line, negative when the line cuts the circle; A starts
			// at the radius.
			double l = ck.DistanceTo(tacka) - rk;

			//Estimate parameter A

			double A = rk;//initial estimated value of A
			double xA = 500;
			int i = 0;


			while (Math.Abs(xA) > 1e-6 && i < 5000)
			{
				CalculateClothidParams(A, rk, 0, out double glk1, out double C1, out double tk1, out double delta1, out double l1, out double r1, out double ds1);
				// The shift ds1 is driven toward the gap l; with l = 2 and ds1 = 1.5, A rises by
				// 0.25 on this pass.
				xA = l - ds1;

				A = A + 0.5 * xA;//This 0.5 seems to work fine, some is slowly some to fastly approaching

				i++;
			}

			// Unlike CloUpit, this returns A after the last correction, and returns it even if the
			// 5000 passes run out first.
			return (idjedovani=A);
		}
	}
}
