/*
 * Joins two AutoCAD arcs with clothoid transitions, either as a reverse curve when the arcs'
 * circles lie apart or as a compound curve when one circle lies inside the other. The FREEREVCURVE
 * command asks for a fixed arc, a floating arc, a base point and a step value, then stores them in
 * static fields that ed_PointMonitorFreeRev reads while the user picks a point. It then passes the
 * A1, A2 and C2 values left after that pick to ConstructSOKriva. ConstructSOKriva classifies the
 * arc pair, places the floating arc's center, draws the clothoids and trims both arcs in separate
 * transactions.
 */
using System;

using Autodesk.AutoCAD;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.GraphicsInterface;

using BellaVan;

namespace RalveTro
{
	public partial class PlanCommand
	{
		/// <summary>
		/// Construct REV or COMPOUND Horizontal Curve between two ARC's 
		/// using clothoid parameters.
		/// </summary>
		/// <param name="arc1">First FIXED arc</param>
		/// <param name="arc2">Second Floating arc</param>
		/// <param name="a1">Parameter for first clothoid</param>
		/// <param name="a2">Parameter for second clothoid</param>
		/// <param name="p1">First FIXED arc base point</param>
		/// <param name="c2">Center of second floating arc</param>
		private static void ConstructSOKriva(Arc arc1, Arc arc2, double a1, double a2, Point3d p1, Point3d c2)
		{
			Database db = HostApplicationServices.WorkingDatabase;
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;
			Point3d tp1, tp2, th, th1, th2, c1;
			double R1 = arc1.Radius;
			Point3d Ocg1 = arc1.Center;
			double R2 = arc2.Radius;
			Point3d Ocg2 = arc2.Center;
			double Pc, kp1, kp2, dL, L1, Xc, Yc;
			// Each call fills the offsets for one arc with the clothoid parameter it was given.
			// Xc, Yc, dL and L1 belong to the first arc, and the "est" copies belong to the second
			// arc.
			CalculateClothidParams(a1, R1, 0.0, out Pc, out kp1, out kp2, out Xc, out Yc, out L1, out dL);
			double Pcest, kp1est, kp2est, dLest, L1est, Xcest, Ycest;
			CalculateClothidParams(a2, R2, 0.0, out Pcest, out kp1est, out kp2est, out Xcest, out Ycest,
				out L1est, out dLest);

			// Gap between the two circles. For example, centers 100 apart with R1=30 and R2=40
			// give 30 > 0, so this is a reverse curve.
			double tangenta = CsUtil.distance(CsUtil.Point2D(Ocg1), CsUtil.Point2D(Ocg2)) - R1 - R2;
			bool mvc = (tangenta > 0.0);
			// True when the larger circle contains the smaller one. For example, R1=50, R2=20 and
			// centers 10 apart give 50 > 30. This test and mvc can never both hold, because d >
			// R1+R2 means max < min + d.
			bool mkc = ((Math.Max(R1, R2) > (Math.Min(R1, R2) + CsUtil.distance(CsUtil.Point2D(Ocg1), CsUtil.Point2D(Ocg2)))));
			double vect = 0;
			if (mvc)
			{
				// Angle off the center line for the reverse case. tangenta is recomputed here as
				// the gap the two clothoids need, replacing the gap measured from the drawing.
				vect = Math.Atan2(Xc + Xcest, (Yc + Ycest));
				tangenta = ((R1 + dL)/Math.Cos(vect) - R1) + ((R2 + dLest)/Math.Cos(vect) - R2);
				ed.WriteMessage("\nREVERSE curve construction!");
			}
			if (mkc)
			{
				vect = Math.Atan2(Math.Abs(Xc - Xcest), Math.Abs(Yc - Ycest));
				// The angle is mirrored when the smaller circle's clothoid offset is the larger
				// one, so it measures from the correct side.
				if (R2 < R1 && Ycest > Yc) { vect = Math.PI - vect; }
				if (R2 > R1 && Ycest < Yc) { vect = Math.PI - vect; }
				tangenta = Math.Abs(R2 - R1) - Math.Sqrt(Math.Pow(Xc - Xcest, 2) + Math.Pow(Yc - Ycest, 2));
				ed.WriteMessage("\nCOMPOUND curve construction!");
			}
			// If neither test holds, nothing is drawn or modified.
			if (!(mvc || mkc))
			{
				ed.WriteMessage("\nSelected ARCs does not meet the criteria for reverse nor compund curve!\n");
				return;
			}

			// Required distance between the centers. A reverse curve uses R1+R2+gap, and a
			// compound curve uses |R1-R2|-gap.
			double dh = ((mvc) ? (R1 + R2 + tangenta) : (Math.Abs(R1 - R2) - tangenta));

			// An origin c2 means no center was supplied. In both branches the second center is
			// then slid along the line from arc1's center until it is dh away.
			if (c2 == Point3d.Origin)
			{
					Vector3d v;
					if (mvc)
					{
						v = arc1.Center.GetVectorTo(arc2.Center);
						v = v.GetNormal();
						c2 = arc1.Center.Add(v.MultiplyBy(dh));
					}
					else
					{
						v = arc1.Center.GetVectorTo(arc2.Center);
						v = v.GetNormal();
						c2 = arc1.Center.Add(v.MultiplyBy(dh));
					}
			}

			tp1 = new Point3d();
			tp2 = new Point3d();
			th = new Point3d();
			th1 = new Point3d();
			th2 = new Point3d();
			c1 = new Point3d();
			if (mvc)
			{
				// The two candidate tangent directions lie at ±vect around the center line. The
				// candidate nearer the picked point p1 is kept, and its offset point is taken at
				// radius R1+dL.
				Point2d tt1 = CsUtil.polar(arc1.Center, CsUtil.angle(arc1.Center, c2) + vect, R1);
				Point2d tt2 = CsUtil.polar(arc1.Center, CsUtil.angle(arc1.Center, c2) - vect, R1);
				Point2d tt3 = CsUtil.polar(arc1.Center, CsUtil.angle(arc1.Center, p1), R1);
				tp1 = ((CsUtil.distance(tt1, tt3) < CsUtil.distance(tt2, tt3)) ? new Point3d(horplane, CsUtil.polar(arc1.Center, CsUtil.angle(arc1.Center, c2) + vect, R1 + dL)) : new Point3d(horplane, CsUtil.polar(arc1.Center, CsUtil.angle(arc1.Center, c2) - vect, R1 + dL)));
				c1 = new Point3d(horplane, CsUtil.polar(tp1, CsUtil.angle(tp1, new Point3d(horplane, CsUtil.polar(arc1.Center, CsUtil.angle(arc1.Center, c2), 0.5 * arc1.Center.DistanceTo(c2)))), R1 + R2));
				// The same choice is made around the second center, this time judged against c1.
				tt1 = CsUtil.polar(c2, CsUtil.angle(c2, arc1.Center) + vect, R2);
				tt2 = CsUtil.polar(c2, CsUtil.angle(c2, arc1.Center) - vect, R2);
				tt3 = CsUtil.polar(c2, CsUtil.angle(c2, c1), R2);
				tp2 = ((CsUtil.distance(tt1, tt3) < CsUtil.distance(tt2, tt3)) ? new Point3d(horplane, CsUtil.polar(c2, CsUtil.angle(c2, arc1.Center) + vect, R2 + dLest)) : new Point3d(horplane, CsUtil.polar(c2, CsUtil.angle(c2, arc1.Center) - vect, R2 + dLest)));
				// th is the shared start of both clothoids, Xc along the line from tp1 toward tp2.
				th = new Point3d(horplane, CsUtil.polar(tp1, CsUtil.angle(tp1, tp2), Xc));

				// LevoDesno's sign decides which way the clothoids bend. Both parameters are
				// negated together, and their signs later choose which arc end gets trimmed.
				if (CsUtil.LevoDesno(th, tp1, arc1.Center) < 0)
				{
					a1 *= -1;
					a2 *= -1;
				}

				// Each clothoid runs from th toward its tangent point. GetPointAt with the radius
				// gives the junction where the arc is trimmed.
				Clothoid cl = new Clothoid(a1, 0.0, R1, CsUtil.Point2D(th), CsUtil.Point2D(th.GetVectorTo(tp1)));
				cl.Draw(db, true);
				th1 = new Point3d(horplane, cl.GetPointAt(R1));
				cl = new Clothoid(a2, 0.0, R2, CsUtil.Point2D(th), CsUtil.Point2D(th.GetVectorTo(tp2)));
				cl.Draw(db, true);
				th2 = new Point3d(horplane, cl.GetPointAt(R2));
			}
			else
			{
				Point3d dz;
				Point3d zd;
				// This branch assumes arc1 has the larger radius, so the arcs, L1, centers,
				// offsets and radii are swapped. After the swap, Ocg1 holds c2 and c2 holds the
				// old Ocg1.
				if (R1 < R2)
				{
					Arc tempArc = arc1;
					arc1 = arc2;
					arc2 = tempArc;
					double temp = L1;
					L1 = L1est;
					L1est = temp;
					Point3d tempP3d = Ocg1;
					Ocg1 = c2;
					c2 = tempP3d;
					temp = Xc;
					Xc = Xcest;
					Xcest = temp;
					temp = Yc;
					Yc = Ycest;
					Ycest = temp;
					temp = R1;
					R1 = R2;
					R2 = temp;
				}
				// The side of vect is chosen by comparing which candidate, shifted by L1, lies
				// nearer the point on the large circle in p1's direction.
				if (CsUtil.distance(CsUtil.polar(Ocg1, CsUtil.angle(Ocg1, c2) + vect - L1, R1),
					CsUtil.polar(Ocg1, CsUtil.angle(Ocg1, p1), R1)) <= CsUtil.distance(
					CsUtil.polar(Ocg1, CsUtil.angle(Ocg1, c2) - vect + L1, R1),
				CsUtil.polar(Ocg1, CsUtil.angle(Ocg1, p1), R1)))
				{
					dz = new Point3d(horplane, CsUtil.polar(Ocg1, CsUtil.angle(Ocg1, c2) + vect, Yc));
					zd = new Point3d(horplane, CsUtil.polar(c2, CsUtil.angle(Ocg1, c2) + vect, Ycest));
				}
				else
				{
					dz = new Point3d(horplane, CsUtil.polar(Ocg1, CsUtil.angle(Ocg1, c2) - vect, Yc));
					zd = new Point3d(horplane, CsUtil.polar(c2, CsUtil.angle(Ocg1, c2) - vect, Ycest));
				}
				// th is placed Xc from dz, pointing away from zd.
				th = new Point3d(horplane, CsUtil.polar(dz, CsUtil.angle(zd, dz), Xc));

				if (CsUtil.LevoDesno(th, zd, arc1.Center) < 0)
				{
					a1 *= -1;
					a2 *= -1;
				}

				// A single clothoid from radius R1 to R2 joins the circles, and its ends are the
				// two trim points.
				Clothoid cl = new Clothoid(a1, R1, R2, CsUtil.Point2D(th), CsUtil.Point2D(th.GetVectorTo(zd)));
				cl.Draw(true);
				th1 = cl.klotoida.StartPoint;
				th2 = cl.klotoida.EndPoint;
				// a1 is negated so the trim below moves the opposite end of arc1 from arc2.
				a1 *= -1;
			}


			// A negative a1 moves arc1's start angle to th1, and any other value moves its end
			// angle. The center is also rewritten to Ocg1.
			if (a1 < 0)
			{
				using (Transaction tr0 = db.TransactionManager.StartTransaction())
				{
					arc1 = (Arc)tr0.GetObject(arc1.ObjectId, OpenMode.ForWrite, false);
					arc1.Center = Ocg1;
					arc1.StartAngle = arc1.Center.GetVectorTo(th1).AngleOnPlane(horplane);
					tr0.Commit();
				}
			}
			else
			{
				using (Transaction tr0 = db.TransactionManager.StartTransaction())
				{
					arc1 = (Arc)tr0.GetObject(arc1.ObjectId, OpenMode.ForWrite, false);
					arc1.Center = Ocg1;
					arc1.EndAngle = arc1.Center.GetVectorTo(th1).AngleOnPlane(horplane);
					tr0.Commit();
				}
			}

			// The floating arc is moved to c2 and trimmed at th2 by the same sign rule, using a2.
			if (a2 < 0)
			{
				using (Transaction tr1 = db.TransactionManager.StartTransaction())
				{
					arc2 = (Arc)tr1.GetObject(arc2.ObjectId, OpenMode.ForWrite, false);
					arc2.Center = c2;
					arc2.StartAngle = c2.GetVectorTo(th2).AngleOnPlane(horplane);
					tr1.Commit();
				}
			}
			else
			{
				using (Transaction tr1 = db.TransactionManager.StartTransaction())
				{
					arc2 = (Arc)tr1.GetObject(arc2.ObjectId, OpenMode.ForWrite, false);
					arc2.Center = c2;
					arc2.EndAngle = c2.GetVectorTo(th2).AngleOnPlane(horplane);
					tr1.Commit();
				}
			}
		}

        [CommandMethod("FREEREVCURVE", CommandFlags.Modal)]
		public static void FreeSiOkrivina()
		{
			// The command stops silently when the license check fails.
			if (!LicenseManager.Instance.TestValid())
			{
				return;
			}
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
			Database db = HostApplicationServices.WorkingDatabase;

			_selectFirstFixArc = "\nSelect first \"FIX\" arc:";
			PromptEntityOptions peo2 = new PromptEntityOptions(_selectFirstFixArc);

			peo2.SetRejectMessage("\nYou have to select ARC entity!");
			peo2.AddAllowedClass(typeof(Arc), true);
			peo2.AllowNone = false;

			PromptEntityResult entResult = ed.GetEntity(peo2);
			// Exit if the user presses ESC or cancels the command
			if (entResult.Status != PromptStatus.OK) return;

			Point3d p1;
			Entity ent1, ent2;
			using (Transaction trans = doc.TransactionManager.StartTransaction())
			{
				ent1 = (Entity) trans.GetObject(entResult.ObjectId, OpenMode.ForRead, false);
				// The picked point is used later to decide which side of the center line the
				// transition goes on.
				p1 = entResult.PickedPoint;

				peo2.Message = "\nSelect second \"FLOATING\" arc:";
				entResult = ed.GetEntity(peo2);
				if (entResult.Status != PromptStatus.OK) return;
				ent2 = (Entity) trans.GetObject(entResult.ObjectId, OpenMode.ForRead, false);
				trans.Dispose();
			}

			Arc arc1 = (Arc) ent1;
			double r1 = arc1.Radius;
			Point3d Ocg1 = arc1.Center;
			Arc arc2 = (Arc) ent2;
			double r2 = arc2.Radius;
			Point3d Ocg2 = arc2.Center;

			// The same classification as in ConstructSOKriva is run here, so an unusable pair ends
			// the command before the interactive prompts.
			double tangenta = CsUtil.distance(CsUtil.Point2D(Ocg1), CsUtil.Point2D(Ocg2)) - r1 - r2;
			bool mvc = (tangenta > 0.0);
			bool mkc = ((Math.Max(r1, r2) > (Math.Min(r1, r2) + CsUtil.distance(CsUtil.Point2D(Ocg1), CsUtil.Point2D(Ocg2)))));
			if (!(mvc || mkc))
			{
				ed.WriteMessage("\nSelected ARCs does not meet the criteria for reverse nor compund curve!\n");
				return;
			}

			// The rubber band runs from arc1's center, and the picked point is stored in TEME for
			// the point monitor.
			PromptPointOptions ppo1 = new PromptPointOptions("\nDefine base point of second ARC movement");
			ppo1.UseBasePoint = true;
			ppo1.BasePoint = arc1.Center;
			ppo1.UseDashedLine = true;

			PromptPointResult entResult1 = ed.GetPoint(ppo1);
			if (entResult1.Status != PromptStatus.OK) return;

			PromptDoubleOptions pio = new PromptDoubleOptions("\nA clothoid parameter step value");
			PromptDoubleResult entresult3 = ed.GetDouble(pio);
			if (entresult3.Status != PromptStatus.OK) return;
			// The step is stored and both parameters are reset to 0 before the interactive phase
			// begins.
			STEP = entresult3.Value;
			A1 = 0;
			A2 = 0;

			// These static fields are the state that ed_PointMonitorFreeRev works from during the
			// next prompt.
			R1 = arc1.Radius;
			R2 = arc2.Radius;
			ARC1 = arc1;
			ARC2 = arc2;
			P1 = p1;
			TEME = entResult1.Value;

			// The pane, disabled undo recording and point monitor are active only for the
			// interactive prompt. They are undone before the status check, so a cancel still
			// restores them.
			Application.StatusBar.Panes.Add(pane);
			Utils.DisableUndoRecording(doc.Database, true);
			ed.PointMonitor += ed_PointMonitorFreeRev;
			if (mvc)
			{
				entResult1 = ed.GetPoint("Define reverse curve interactively...");
			}
			else
			{
				entResult1 = ed.GetPoint("Define compound curve interactively...");
			}
			ed.PointMonitor -= ed_PointMonitorFreeRev;
			ClearTransientGraphics();
			Utils.DisableUndoRecording(doc.Database, false);
			Application.StatusBar.Panes.Remove(pane);
			if (entResult1.Status != PromptStatus.OK) return;

			// Lock the document
			// Prevents the "eLockViolation" error
			DocumentLock docLock = doc.LockDocument();

			// C2 and A1/A2 come from the interactive phase. The lock is released once the arcs are
			// rebuilt.
			ConstructSOKriva(arc1, arc2, A1, A2, p1, C2);
			docLock.Dispose();
		}
	}
}
