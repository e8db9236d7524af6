/*
 * Builds slope (daylight) lines from a 3D string of points out to a triangulated surface, and
 * provides a few geometry helpers. FindSlopePoints visits each string point and turns its corner
 * angle into an outward bisector direction. It compares the point's height with the surface to
 * choose the fill or cut table, then steps outward row by row through that table. Vector2Face
 * tests each step against candidate triangles, using a plane intersection and a TriArea
 * containment check. The PENETEDGE command draws a Line along the picked edge of each crossed
 * 3DFACE, and ArcToLines and CircleToLines split curves into chord Lines.
 */
using System.Linq;
using CsUtil = BellaVan.CsUtil;

namespace LorraLix
{
	public partial class CSModel
	{
		/// <summary>
		/// These fields are static, so every CSModel instance shares them for the life of the
		/// process.
		/// </summary>
		public static Autodesk.AutoCAD.DatabaseServices.Polyline3d _featureline = null;
		public static Autodesk.AutoCAD.DatabaseServices.Polyline3d _featureline2 = null;
		public static System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d> _vertices = new System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d>();
		public static System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d> _vertices2 = new System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d>();
		public static Autodesk.AutoCAD.DatabaseServices.ObjectId _refId = Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
		public static double _slopeLength = 100.0;
		public static double _fillSlope = 2.0;
		public static double _cutSlope = 2.0;
		public static System.Collections.Generic.List< System.Tuple<int, Autodesk.AutoCAD.DatabaseServices.Handle, Autodesk.AutoCAD.DatabaseServices.Handle> > _handExchange = new System.Collections.Generic.List< System.Tuple<int, Autodesk.AutoCAD.DatabaseServices.Handle, Autodesk.AutoCAD.DatabaseServices.Handle> >();

		/***********************SLOPES TO POINTS***********************/
		public static void FindSlopePoints(System.Collections.Generic.List<SurfaceCmd.facecrlist> surface, System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d> origin, bool closed, bool modifyslope, string ori, double[,] fill, double[,] cut, ref System.Collections.Generic.List<System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d>> slopeslist, double vOffset = 0.0)
		{
				// When there is no surface, fewer than two string points, or an empty fill or cut
				// table, nothing is computed and slopeslist is left as it was.
				if (surface.Count != 0 && origin.Count >= 2 && fill.Length != 0 && cut.Length != 0)
				{
					Autodesk.AutoCAD.Geometry.Point3d prosek = ProsekStringa(origin);
					// Faces are sorted ascending by x.r minus their distance from prosek. The
					// sorted result is a new list bound only to the local parameter, so the
					// caller's list keeps its order.
					surface = System.Linq.Enumerable.ToList(from x in surface orderby x.r - prosek.DistanceTo(x.c) select x);

					// The world XY plane lets AngleOnPlane measure plan angles and lets
					// Point3d(plane, ...) lift the 2D polar results back to Z = 0.
					Autodesk.AutoCAD.Geometry.Plane dummyplane = new Autodesk.AutoCAD.Geometry.Plane(0, 0, 1, 0);
					int origcount = 0;
					using (Autodesk.AutoCAD.Runtime.ProgressMeter pm = new Autodesk.AutoCAD.Runtime.ProgressMeter())
					{
						pm.Start("Slopes calculation...");
						pm.SetLimit(origin.Count);

						foreach (Autodesk.AutoCAD.Geometry.Point3d p in origin)
						{
							double rotang;
							Autodesk.AutoCAD.Geometry.Point3d onext;
							Autodesk.AutoCAD.Geometry.Point3d oprev;

							// At the ends of an open string, a phantom neighbour is placed 10
							// units along the extension of the end segment, so the turn there is
							// zero and the slope runs square to that segment. A closed string
							// wraps to the opposite end instead.
							if (origcount == 0)
							{
								onext = origin.ElementAt(origcount + 1);
								if (closed == false)
									oprev = new Autodesk.AutoCAD.Geometry.Point3d(dummyplane, CsUtil.polar(p, onext.GetVectorTo(p).AngleOnPlane(dummyplane), 10));
								else
									oprev = origin.Last();
							}
							else if (origcount == origin.Count - 1)
							{
								oprev = origin.ElementAt(origcount - 1);
								if (closed == false)
									onext = new Autodesk.AutoCAD.Geometry.Point3d(dummyplane, CsUtil.polar(p, oprev.GetVectorTo(p).AngleOnPlane(dummyplane), 10));
								else
									onext = origin.First();
							}
							else
							{
								onext = origin.ElementAt(origcount + 1);
								oprev = origin.ElementAt(origcount - 1);
							}

							// This is the plan turn angle at p, outgoing minus incoming. Each
							// angle lies in [0, 2π), so the difference can reach ±2π and is folded
							// below. Example: incoming 350°, outgoing 10° gives -340°, which folds
							// to +20°, a left turn.
							double angum = p.GetVectorTo(onext).AngleOnPlane(dummyplane) - oprev.GetVectorTo(p).AngleOnPlane(dummyplane);
							if (ori == "Right")
							{
								if (System.Math.Abs(angum) >= System.Math.PI)
								{
									angum = 2.0 * System.Math.PI - System.Math.Abs(angum);
									// The sign flips so that a raw difference above π, such as 10°
									// to 350° = +340°, becomes a right turn of -20°.
									if ((p.GetVectorTo(onext).AngleOnPlane(dummyplane) - oprev.GetVectorTo(p).AngleOnPlane(dummyplane)) > 0)
									{
										angum *= -1.0;
									}
								}

								// On the right side the direction is the incoming angle minus (90°
								// - turn/2), the bisector of both segment normals. Example:
								// incoming 0° with a 20° left turn gives -80°, halfway between
								// -90° and -70°.
								rotang = oprev.GetVectorTo(p).AngleOnPlane(dummyplane) - (System.Math.PI * 0.5 - 0.5 * angum);
							}
							else
							{
								if (System.Math.Abs(angum) >= System.Math.PI)
								{
									angum = 2.0 * System.Math.PI - System.Math.Abs(angum);
									if ((p.GetVectorTo(onext).AngleOnPlane(dummyplane) - oprev.GetVectorTo(p).AngleOnPlane(dummyplane)) > 0)
									{
										angum *= -1.0;
									}
								}

								// On the left side the direction is incoming + 90° + turn/2.
								// Example: incoming 0° with a 20° left turn gives 100°, between
								// 90° and 110°.
								rotang = oprev.GetVectorTo(p).AngleOnPlane(dummyplane) + (System.Math.PI * 0.5 + 0.5 * angum);
							}

							double cosmodi = 1.0;
							if (modifyslope)
							{
								// Horizontal runs are later divided by cos(turn/2), so the offset
								// measured square to each adjacent segment keeps the table value.
								// Example: a 60° turn gives cos 30° ≈ 0.866, and a run of 10
								// becomes about 11.55.
								cosmodi = System.Math.Cos(0.5 * angum);
							}

							// Only faces whose c lies within x.r of p's plan position are passed.
							// A null result sends control to the branch that tries fill and then
							// cut.
							Autodesk.AutoCAD.Geometry.Point3d? ss = SurfaceCmd.ponsrf(p, Enumerable.ToList(surface.Where(x => { SurfaceCmd.facecrlist fci = x; if (x.c.DistanceTo(new Autodesk.AutoCAD.Geometry.Point3d(p.X, p.Y, 0)) <= x.r) return true; else return false; })), true);
							if (ss.HasValue)
							{
								double deltaZ = p.Z - ss.Value.Z;
								Autodesk.AutoCAD.Geometry.Point3d? jp = null;
								// If |deltaZ| falls in the band [vOffset, vOffset + 0.00001), p is
								// taken as already on the offset surface and its slope is p alone.
								// With vOffset = 0, any |deltaZ| below 0.00001 qualifies.
								if (System.Math.Abs(deltaZ) < (vOffset + 0.00001) && System.Math.Abs(deltaZ) >= vOffset)
								{
									slopeslist.Add(new System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d>() { p });
								}
								else
								{
									// A point higher than vOffset above the surface uses the fill
									// table. Every other case outside the band, including points
									// below the surface, uses the cut table.
									if (deltaZ > vOffset)
									{
										int lopD = 0;
										Autodesk.AutoCAD.Geometry.Point3d pt = p;
										System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d> slopes = new System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d>() { p };
										// Each table row is one segment: column 0 is the
										// horizontal run, and Z changes by run / column 1.
										// Example: row {10, 2} moves 10 along rotang and 5 in Z.
										// The loop ends at the first surface hit or after the last
										// row.
										while (jp == null && fill.GetLength(0) > lopD)
										{
											double hslp = fill[lopD, 0];
											double vslp = fill[lopD, 1];
											Autodesk.AutoCAD.Geometry.Point3d ptout = new Autodesk.AutoCAD.Geometry.Point3d(dummyplane, CsUtil.polar(pt, rotang, hslp / cosmodi));
											ptout = new Autodesk.AutoCAD.Geometry.Point3d(ptout.X, ptout.Y, pt.Z + hslp / vslp);

											// Faces are kept when their plan distance from pt
											// minus x.r is less than the segment's 3D length. This
											// is a coarse pre-filter that Vector2Face narrows
											// again.
											jp = CSModel.Vector2Face(pt, ptout, Enumerable.ToList(surface.Where(x => { SurfaceCmd.facecrlist fci = x; if (x.c.DistanceTo(new Autodesk.AutoCAD.Geometry.Point3d(pt.X, pt.Y, 0)) - x.r < pt.DistanceTo(ptout)) return true; else return false; })));

											if (jp != null)
											{
												// A hit ends the chain at the intersection point. It
												// does not move pt, because the loop stops next.
												slopes.Add(jp.Value);
											}
											else
											{
												pt = ptout;
												slopes.Add(pt);
											}
											lopD++;
										}
										// The list is added even when no row reached the surface;
										// it then ends at the last segment end.
										slopeslist.Add(slopes);
									}
									else
									{
										int lopD = 0;
										Autodesk.AutoCAD.Geometry.Point3d pt = p;
										System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d> slopes = new System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d>() { p };
										while (jp == null && cut.GetLength(0) > lopD)
										{
											double hslp = cut[lopD, 0];
											double vslp = cut[lopD, 1];
											Autodesk.AutoCAD.Geometry.Point3d ptout = new Autodesk.AutoCAD.Geometry.Point3d(dummyplane, CsUtil.polar(pt, rotang, hslp / cosmodi));
											ptout = new Autodesk.AutoCAD.Geometry.Point3d(ptout.X, ptout.Y, pt.Z + hslp / vslp);

											jp = CSModel.Vector2Face(pt, ptout, Enumerable.ToList(surface.Where(x => { SurfaceCmd.facecrlist fci = x; if (fci.c.DistanceTo(new Autodesk.AutoCAD.Geometry.Point3d(pt.X, pt.Y, 0)) - x.r < pt.DistanceTo(ptout)) return true; else return false; })));

											if (jp != null)
											{
												slopes.Add(jp.Value);
											}
											else
											{
												pt = ptout;
												slopes.Add(pt);
											}
											lopD++;
										}
										slopeslist.Add(slopes);
									}
								}
							}
							else
							{
								// With no surface found under p, fill is tried first and cut
								// second. The first table that reaches the surface wins, and if
								// neither does, the slope is p alone.
								Autodesk.AutoCAD.Geometry.Point3d? jp = null;
								int lopD = 0;
								Autodesk.AutoCAD.Geometry.Point3d pt = p;
								System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d> slopes = new System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d>() { p };
								while (jp == null && fill.GetLength(0) > lopD)
								{
									double hslp = fill[lopD, 0];
									double vslp = fill[lopD, 1];
									Autodesk.AutoCAD.Geometry.Point3d ptout = new Autodesk.AutoCAD.Geometry.Point3d(dummyplane, CsUtil.polar(pt, rotang, hslp / cosmodi));
									ptout = new Autodesk.AutoCAD.Geometry.Point3d(ptout.X, ptout.Y, pt.Z + hslp / vslp);

									jp = CSModel.Vector2Face(pt, ptout, Enumerable.ToList(surface.Where(x => { SurfaceCmd.facecrlist fci = x; if (x.c.DistanceTo(new Autodesk.AutoCAD.Geometry.Point3d(pt.X, pt.Y, 0)) - x.r < pt.DistanceTo(ptout)) return true; else return false; })));

									if (jp != null)
									{
										slopes.Add(jp.Value);
									}
									else
									{
										pt = ptout;
										slopes.Add(pt);
									}
									lopD++;
								}
								if (jp != null)
								{
									slopeslist.Add(slopes);
								}
								else
								{
									// This reset makes the cut attempt start again from p,
									// discarding the failed fill chain.
									jp = null;
									lopD = 0;
									pt = p;
									slopes = new System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d>() { p };
									while (jp == null && cut.GetLength(0) > lopD)
									{
										double hslp = cut[lopD, 0];
										double vslp = cut[lopD, 1];
										Autodesk.AutoCAD.Geometry.Point3d ptout = new Autodesk.AutoCAD.Geometry.Point3d(dummyplane, CsUtil.polar(pt, rotang, hslp / cosmodi));
										ptout = new Autodesk.AutoCAD.Geometry.Point3d(ptout.X, ptout.Y, pt.Z + hslp / vslp);

										jp = CSModel.Vector2Face(pt, ptout, Enumerable.ToList(surface.Where(x => { SurfaceCmd.facecrlist fci = x; if (x.c.DistanceTo(new Autodesk.AutoCAD.Geometry.Point3d(pt.X, pt.Y, 0)) - x.r < pt.DistanceTo(ptout)) return true; else return false; })));

										if (jp != null)
										{
											slopes.Add(jp.Value);
										}
										else
										{
											pt = ptout;
											slopes.Add(pt);
										}
										lopD++;
									}
									if (jp != null)
									{
										slopeslist.Add(slopes);
									}
									else
									{
										slopeslist.Add(new System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d>() { p });
									}
								}
							}
							// origcount drives the neighbour lookups above, so it must advance
							// exactly once per point.
							origcount++;
							pm.MeterProgress();
						}
						if (closed == true)
						{
							// For a closed string the first slope list is appended again, the same
							// list object, so the result closes on itself.
							slopeslist.Add(slopeslist.First());
						}
						pm.Stop();
					}
				}
		}

		/// <summary>
		/// Returns the intersection of segment origin→target with the nearest triangle to origin,
		/// or null when no triangle in faces is crossed.
		/// </summary>
		public static Autodesk.AutoCAD.Geometry.Point3d? Vector2Face(Autodesk.AutoCAD.Geometry.Point3d origin, Autodesk.AutoCAD.Geometry.Point3d target, System.Collections.Generic.List<SurfaceCmd.facecrlist> faces)
		{
			Autodesk.AutoCAD.Geometry.Point3d? rez = null;

			System.Collections.Generic.List<SurfaceCmd.facecrlist> nfaces = new System.Collections.Generic.List<SurfaceCmd.facecrlist>(faces);
			// Faces are kept when the plan distance from origin to c, minus r, is below the plan
			// length of the segment. PLINQ may reorder them, but the nearest-hit choice below does
			// not depend on order except for ties.
			nfaces = nfaces.AsParallel()
			.Where(fcr => origin.DistanceTo(new Autodesk.AutoCAD.Geometry.Point3d(fcr.c.X, fcr.c.Y, origin.Z)) - fcr.r < origin.DistanceTo(new Autodesk.AutoCAD.Geometry.Point3d(target.X, target.Y, origin.Z)))
			.Select(fcr => { return fcr; })
			.ToList();

			foreach (SurfaceCmd.facecrlist f in nfaces)
			{
				Autodesk.AutoCAD.Geometry.Vector3d dd = origin.GetVectorTo(target);
				Autodesk.AutoCAD.Geometry.Vector3d p1p2 = f.t1.GetVectorTo(f.t2);
				Autodesk.AutoCAD.Geometry.Vector3d p1p3 = f.t1.GetVectorTo(f.t3);
				// (A, B, C) is the cross product p1p2 × p1p3, the triangle's plane normal. D
				// places the plane Ax + By + Cz + D = 0 through t1.
				double A = p1p2.Y * p1p3.Z - p1p2.Z * p1p3.Y;
				double B = p1p2.Z * p1p3.X - p1p2.X * p1p3.Z;
				double C = p1p2.X * p1p3.Y - p1p2.Y * p1p3.X;
				double D = -1.0 * (A * f.t1.X + B * f.t1.Y + C * f.t1.Z);

				Autodesk.AutoCAD.Geometry.Point3d ptInt;
				// When the segment has X extent, the line is parameterised by X, and y0 holds the
				// X coordinate of the plane crossing. Y and Z then follow from the slopes
				// dd.Y/dd.X and dd.Z/dd.X.
				if (System.Math.Abs(dd.X) > 0.00001)
				{
					double y0 = -1.0 * (D + B * origin.Y + C * origin.Z + -1.0 * B * origin.X * dd.Y / dd.X + -1.0 * C * origin.X * dd.Z / dd.X) / (A + B * dd.Y / dd.X + C * dd.Z / dd.X);

					ptInt = new Autodesk.AutoCAD.Geometry.Point3d(y0, origin.Y + (dd.Y / dd.X) * (y0 - origin.X), origin.Z + (dd.Z / dd.X) * (y0 - origin.X));
				}
				else if (System.Math.Abs(dd.Y) > 0.00001)
				{
					// When the segment has no X extent, the line is parameterised by Y, and x0
					// holds the Y coordinate of the crossing.
					double x0 = -1.0 * (D + A * origin.X + C * origin.Z + -1.0 * C * origin.Y * dd.Z / dd.Y) / (B + C * dd.Z / dd.Y);

					ptInt = new Autodesk.AutoCAD.Geometry.Point3d(origin.X, x0, origin.Z + (dd.Z / dd.Y) * (x0 - origin.Y));
				}
				else
				{
					// A purely vertical segment meets the plane at origin's plan position, so only
					// Z is solved from the plane equation.
					double z0 = -1.0 * (D + A * origin.X + B * origin.Y) / C;

					ptInt = new Autodesk.AutoCAD.Geometry.Point3d(origin.X, origin.Y, z0);
				}

				// The crossing lies on the infinite line. This bounding-box test keeps it only
				// when it falls between origin and target.
				if (ptInt.X <= System.Math.Max(origin.X, target.X) && ptInt.X >= System.Math.Min(origin.X, target.X) && ptInt.Y <= System.Math.Max(origin.Y, target.Y) && ptInt.Y >= System.Math.Min(origin.Y, target.Y) && ptInt.Z <= System.Math.Max(origin.Z, target.Z) && ptInt.Z >= System.Math.Min(origin.Z, target.Z))
				{
					// A point inside the triangle or on its edge splits it into three
					// sub-triangles whose areas add back to the whole, within 0.0001. A point
					// outside gives a larger sum.
					if (System.Math.Abs(CSModel.TriArea(f.t1, f.t2, f.t3) - (CSModel.TriArea(ptInt, f.t2, f.t3) + CSModel.TriArea(ptInt, f.t1, f.t3) + CSModel.TriArea(ptInt, f.t2, f.t1))) < 0.0001)
					{
						if (rez == null)
							rez = ptInt;
						// Of all valid hits, the one closest to origin is kept.
						if (origin.DistanceTo(ptInt) < origin.DistanceTo(rez.Value))
							rez = ptInt;
					}
				}
			}

			return rez;
		}

		/// <summary>
		/// Command that asks for a point on a triangle edge and draws a Line along the nearest edge
		/// of each 3DFACE found there.
		/// </summary>
		[Autodesk.AutoCAD.Runtime.CommandMethod("PENETEDGE")]
		public void FaceEdgeExtendPenetrate()
		{
			Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

			Autodesk.AutoCAD.EditorInput.PromptPointOptions optDist = new Autodesk.AutoCAD.EditorInput.PromptPointOptions("\nPick triangle edge");

			object oldOs = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("OSMODE");
			object oldPs = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("PICKSTYLE");
			Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("PICKSTYLE", 0);
			// OSMODE 512 is the Nearest object snap, so the pick lands on geometry. PICKSTYLE 0
			// stops group selection during the fence.
			Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", 512);
			Autodesk.AutoCAD.EditorInput.PromptPointResult resH = doc.Editor.GetPoint(optDist);
			if (resH.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
			{
				// On cancel, both system variables are restored before returning.
				Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", oldOs);
				Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("PICKSTYLE", oldPs);
				return;
			}
			Autodesk.AutoCAD.Geometry.Point3d pt = resH.Value;
			Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("OSMODE", oldOs);

			Autodesk.AutoCAD.Geometry.Point3dCollection ptC = new Autodesk.AutoCAD.Geometry.Point3dCollection();
			// A fence from (+0.001, +0.001) to (-0.001, -0.001) around pt selects 3DFACE entities
			// whose edges pass through the picked point.
			ptC.Add(pt.Add(new Autodesk.AutoCAD.Geometry.Vector3d(0.001, 0.001, 0.0)));
			ptC.Add(pt.Add(new Autodesk.AutoCAD.Geometry.Vector3d(-0.001, -0.001, 0.0)));

			Autodesk.AutoCAD.EditorInput.PromptSelectionResult selH = doc.Editor.SelectFence(ptC, new Autodesk.AutoCAD.EditorInput.SelectionFilter(new Autodesk.AutoCAD.DatabaseServices.TypedValue[] { new Autodesk.AutoCAD.DatabaseServices.TypedValue((int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Start, "3DFACE") }));
			// PICKSTYLE is restored right after the selection, and OSMODE was restored before it,
			// so both are back before any early return.
			Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("PICKSTYLE", oldPs);
			if (selH.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
				return;
			Autodesk.AutoCAD.DatabaseServices.ObjectId[] ids = selH.Value.GetObjectIds();

			using (Autodesk.AutoCAD.DatabaseServices.Transaction tr = doc.Database.TransactionManager.StartTransaction())
			{
				Autodesk.AutoCAD.DatabaseServices.BlockTableRecord btr = (Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
				foreach (Autodesk.AutoCAD.DatabaseServices.ObjectId id in ids)
				{
					// Only vertices 0 to 2 are read, so the face is handled as a triangle.
					Autodesk.AutoCAD.DatabaseServices.Face fc = (Autodesk.AutoCAD.DatabaseServices.Face)tr.GetObject(id, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForWrite);
					Autodesk.AutoCAD.Geometry.Point3d p1 = fc.GetVertexAt(0);
					Autodesk.AutoCAD.Geometry.Point3d p2 = fc.GetVertexAt(1);
					Autodesk.AutoCAD.Geometry.Point3d p3 = fc.GetVertexAt(2);
					Autodesk.AutoCAD.DatabaseServices.Line ed = new Autodesk.AutoCAD.DatabaseServices.Line();
					// Plan distances from pt to the ClosestPoint results on edges p1p2, p2p3 and
					// p1p3 are compared, and the smallest picks the edge. The face itself is left
					// unchanged, and a new Line is added to the current space.
					if (BellaVan.CsUtil.Distance2d(CsUtil.ClosestPoint(pt, p1, p2), pt) < BellaVan.CsUtil.Distance2d(CsUtil.ClosestPoint(pt, p2, p3), pt))
					{
						ed = (BellaVan.CsUtil.Distance2d(CsUtil.ClosestPoint(pt, p1, p2), pt) < BellaVan.CsUtil.Distance2d(CsUtil.ClosestPoint(pt, p1, p3), pt)) ? new Autodesk.AutoCAD.DatabaseServices.Line(p1, p2) : new Autodesk.AutoCAD.DatabaseServices.Line(p3, p1);
					}
					else
					{
						ed = (BellaVan.CsUtil.Distance2d(CsUtil.ClosestPoint(pt, p2, p3), pt) < BellaVan.CsUtil.Distance2d(CsUtil.ClosestPoint(pt, p1, p3), pt)) ? new Autodesk.AutoCAD.DatabaseServices.Line(p2, p3) : new Autodesk.AutoCAD.DatabaseServices.Line(p3, p1);
					}
					btr.AppendEntity(ed);
					tr.AddNewlyCreatedDBObject(ed, true);
				}
				// Without Commit, the appended Lines would be discarded when the transaction is
				// disposed.
				tr.Commit();
			}
		}

		/// <summary>
		/// Heron's formula on the three side lengths. For nearly collinear points, rounding can
		/// push the product slightly below zero, and Sqrt then returns NaN.
		/// </summary>
		public static double TriArea(Autodesk.AutoCAD.Geometry.Point3d t1, Autodesk.AutoCAD.Geometry.Point3d t2, Autodesk.AutoCAD.Geometry.Point3d t3)
		{
			double a = t1.DistanceTo(t2), b = t1.DistanceTo(t3), c = t2.DistanceTo(t3);
			double s = 0.5 * (a + b + c);
			return System.Math.Sqrt(s * (s - a) * (s - b) * (s - c));
		}

		/// <summary>
		/// The default step is -π/12. A negative step is an angle (15° per chord by default), a
		/// positive step is a target chord length along the arc, and zero returns null.
		/// </summary>
		public static Autodesk.AutoCAD.DatabaseServices.Line[] ArcToLines(Autodesk.AutoCAD.DatabaseServices.Arc arc, double step = -0.2617993877991494)
		{
			Autodesk.AutoCAD.Geometry.Point3d lp = arc.StartPoint;
			double ang = arc.TotalAngle;
			int num = 0;
			if (step == 0)
				return null;
			if (step < 0)
			{
				// Example: a 90° arc with the default step gives ceiling(1.5708 / 0.2618) = 6
				// chords. step is then reused as the arc length per chord, because GetPointAtDist
				// measures along the curve.
				num = (int)System.Math.Ceiling(System.Math.Abs(ang) / System.Math.Abs(step));
				step = arc.Length / num;
			}
			else
			{
				// Example: arc length 10 with step 3 gives ceiling(3.33) = 4 chords, each spanning
				// 2.5 of arc.
				num = (int)System.Math.Ceiling(arc.Length / step);
				step = arc.Length / num;
			}
			Autodesk.AutoCAD.DatabaseServices.Line[] arcpts = new Autodesk.AutoCAD.DatabaseServices.Line[num];
			for (int i = 1; i <= num; i++)
			{
				Autodesk.AutoCAD.DatabaseServices.Line le = new Autodesk.AutoCAD.DatabaseServices.Line(lp, arc.GetPointAtDist(i * step));
				le.Layer = arc.Layer;
				le.Color = arc.Color;
				arcpts[i - 1] = le;
				// The next chord starts where this one ended, so the chords join end to end and
				// the last one finishes at the arc's end.
				lp = arc.GetPointAtDist(i * step);
			}

			return arcpts;
		}

		/// <summary>
		/// The step works as in ArcToLines, except that both modes end as an angle per chord,
		/// because points are found by rotation rather than distance along the curve.
		/// </summary>
		public static Autodesk.AutoCAD.DatabaseServices.Line[] CircleToLines(Autodesk.AutoCAD.DatabaseServices.Circle circ, double step = -0.2617993877991494)
		{
			Autodesk.AutoCAD.Geometry.Point3d ct = circ.Center;
			double rd = circ.Radius;
			int num = 0;
			if (step == 0)
				return null;
			if (step < 0)
			{
				num = (int)System.Math.Ceiling(2 * System.Math.PI / System.Math.Abs(step));
				step = 2 * System.Math.PI / num;
			}
			else
			{
				// Example: circumference 31.4 with step 5 gives ceiling(6.28) = 7 chords of 2π/7
				// radians each.
				num = (int)System.Math.Ceiling(circ.Circumference / step);
				step = 2 * System.Math.PI / num;
			}
			Autodesk.AutoCAD.DatabaseServices.Line[] arcpts = new Autodesk.AutoCAD.DatabaseServices.Line[num];
			// Chords start at the centre offset by the radius along world X, and each point is
			// rotated about the world Z axis through the centre.
			Autodesk.AutoCAD.Geometry.Point3d lp = ct.Add(new Autodesk.AutoCAD.Geometry.Vector3d(1, 0, 0).MultiplyBy(rd));
			for (int i = 1; i <= num; i++)
			{
				Autodesk.AutoCAD.Geometry.Point3d cp = lp.RotateBy(step, Autodesk.AutoCAD.Geometry.Vector3d.ZAxis, ct);
				Autodesk.AutoCAD.DatabaseServices.Line le = new Autodesk.AutoCAD.DatabaseServices.Line(lp, cp);
				le.Layer = circ.Layer;
				le.Color = circ.Color;
				arcpts[i - 1] = le;
				lp = cp;
			}
			return arcpts;
		}
	}

}
