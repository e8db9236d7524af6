/*
 * Builds a 3D pavement surface in the current drawing from a horizontal alignment, a vertical
 * profile and an optional superelevation pattern picked in a dialog. The station range is clipped
 * to where the alignment and profile overlap. When both outer edge groups are not named and fixed
 * width is off, the work goes to ModelCLOnly. Otherwise it assembles a sorted, thinned station
 * list and computes four edge points per station from edge offsets, profile elevation and cross
 * slopes. It then creates triangle faces between consecutive stations, 3D polylines along each
 * edge and an anonymous group with XData, all in one transaction. The command returns early if the
 * license check, the dialog or any prompt fails.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Text;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;

using System.Windows.Forms;

using AcAp = Autodesk.AutoCAD.ApplicationServices.Application;


namespace LorraLix
{
	public partial class CSModel
	{
		[CommandMethod("modelMANAGER")]
		static public void Model3dManager()
		{
			// Licence gate: when the check fails the command ends before any dialog opens.
			if(!BellaVan.LicenseManager.Instance.TestValid())
				return;

			Document doc = Autodesk
			               .AutoCAD
			               .ApplicationServices
			               .Core
			               .Application
			               .DocumentManager
			               .MdiActiveDocument;

			double startSta;
			double endSta;
			// The two range values start as wide bounds, so each later Math.Max or Math.Min
			// narrows them to the overlap of the alignment and the profile.
			double minRouteSta = -9.99999e6;
			double maxRouteSta = 9.99999e6;
			// Default step; in the edge branch it is replaced by form._step.
			double sw = 2.0;
			// Open darg'n'drop form
			ModelDlg form = new ModelDlg();
			DialogResult dlg = AcAp.ShowModalDialog(form);

			if (dlg != DialogResult.OK)
				return;

			// OSA get from xdata and determine minRoute sta and maxRoute sta
			string osa = form._osovina;
			// The first row's column 1 gives the alignment start station and the last row's column
			// 2 its end. Double.Parse throws on non-numeric text, and an empty list fails at
			// hfa[0].
			List<string[]> hfa = RalveTro.PlanCommand.GetHclFromXrecord(osa);
			minRouteSta = Math.Max(minRouteSta,Double.Parse(hfa[0][1]));
			maxRouteSta = Math.Min(maxRouteSta,Double.Parse(hfa.Last()[2]));
			// list of stations horizontal alignment
			List<double> osaHorSta = BellaVan.BellaVan.AlignmentKeyPoints(osa);

			// NIV get from xdata and determine minRoute sta and maxRoute sta
			string niv = form._niveleta;
			List<double> osaProKey = BellaVan.BellaVan.ProfileAlignmentKeyPoints(niv);
			List<double[]> alignmentProfile = new List<double[]>();
			// Each profile record is a Point3d whose X is used here as the station. The whole list
			// is later passed to GetElevationForStation.
			TypedValue[] pv = BellaVan.NOD.getXRecord("ELRILOR_ProfileAlignments", niv).AsArray();
			foreach (TypedValue t in pv)
			{
				alignmentProfile.Add(
					new double[]
					{((Point3d)t.Value).X, ((Point3d)t.Value).Y, ((Point3d)t.Value).Z}
				);
			}
			// Takes the first and last stored points as the profile's station limits, so this
			// relies on the record being in ascending station order.
			minRouteSta = Math.Max(minRouteSta,alignmentProfile[0][0]);
			maxRouteSta = Math.Min(maxRouteSta,alignmentProfile.Last()[0]);

			//SCHEMA
			string patternName = form._shema;


			// additional profile breaklines
			List<double> profileBreaks = form._stacionaze!="" ? BellaVan.BellaVan.StationsSetPoints(form._stacionaze) : new List<double>();

			// parabolyc superelevation transition definition
			List<double[]> sPatternLeft = new List<double[]>();
			List<double[]> sPatternRight = new List<double[]>();
			// Without a pattern name, a flat default is built with Y 0.0 at both ends of the
			// clipped range for each side (Z -1 left, Z +1 right).
			if(patternName!=null)
			    pv = BellaVan.NOD.getXRecord("CECS_SuperelevationPattern", patternName).AsArray();
			else
			    pv = new TypedValue[]
			        {
			        new TypedValue(1010, new Point3d(minRouteSta, 0.0, -1.0)),
			        new TypedValue(1010, new Point3d(maxRouteSta, 0.0, -1.0)),
			        new TypedValue(1010, new Point3d(minRouteSta, 0.0, +1.0)),
			        new TypedValue(1010, new Point3d(maxRouteSta, 0.0, +1.0))
			        };

			List<double> addStations = new List<double>();
			// The sign of Z picks the side: negative goes to the left list and positive (next
			// loop) to the right. Points with Z equal to 0 are dropped. Each transition station is
			// also queued so the model gets a vertex there.
			foreach (TypedValue spp in pv)
			{
				if(((Point3d)spp.Value).Z<0.0)
				{
					sPatternLeft.Add(new double[]
					                 {((Point3d)spp.Value).X, ((Point3d)spp.Value).Y});
					addStations.Add(((Point3d)spp.Value).X);
				}

			}

			foreach (TypedValue spp in pv)
			{
				if(((Point3d)spp.Value).Z>0.0)
				{
					sPatternRight.Add(new double[]
					                  {((Point3d)spp.Value).X, ((Point3d)spp.Value).Y});
					addStations.Add(((Point3d)spp.Value).X);
				}
			}

			// END SUPERELEVATION PATTERN

			// CL OFFSETS match
			string loo = form._LOPE;
			string riol = form._LIPE;
			string rior = form._RIPE;
			string ror = form._ROPE;

			Group gLoo, gRor, gRil, gRir;
			// -1 models only the left side, 1 only the right, 0 both; later tested as lr<1 and
			// lr>-1.
			short lr=0; // oba, lijevi ili desni
			gLoo  = gRor = gRil = gRir = null;

			// The side prompt appears only when both inner edge groups are named; otherwise lr
			// stays 0 and both sides are modeled.
			if(riol!="" && rior!="")
			{
				PromptKeywordOptions pKeyOpts =
					new PromptKeywordOptions("\nModel carriageways? ");
				pKeyOpts.Keywords.Add("Left");
				pKeyOpts.Keywords.Add("Right");
				pKeyOpts.Keywords.Add("Both");
				pKeyOpts.Keywords.Default = "Both";
				pKeyOpts.AppendKeywordsToMessage = true;
				PromptResult pKeyRes = doc.Editor.GetKeywords(pKeyOpts);
				if (pKeyRes.Status != PromptStatus.OK)
					return;
				string LRO = pKeyRes.StringResult;
				if(LRO=="Left")
					lr=-1;
				else if(LRO=="Right")
					lr=1;
				// get groups for gutter edge offsets
				gRil = RalveTro.PlanCommand.GetGroupForName(riol);
				gRir = RalveTro.PlanCommand.GetGroupForName(rior);
			}
			// The full model below runs only when both outer edges are named or fixed width is on.
			if((loo=="" || ror=="") && !form._fix)
			{
				ModelCLOnly(hfa,alignmentProfile,osaHorSta,osaProKey,profileBreaks,minRouteSta,maxRouteSta,form._step);
			}
			else
			{
				// ok u su definirani rubovi

				bool fix = form._fix;
				double vertexProfileMaxWidth = form._fixW;

				gLoo = RalveTro.PlanCommand.GetGroupForName(loo);
				gRor = RalveTro.PlanCommand.GetGroupForName(ror);
				// In fix mode no group entities are read, because offsets then come from the fixed
				// width. Inner edge arrays stay null when their group is unnamed.
				Entity[] loEntities = fix ? null : RalveTro.CSAlignment.GetGroupEntities(gLoo);
				Entity[] rilEntities = (riol!="" && !fix) ? RalveTro.CSAlignment.GetGroupEntities(gRil) : null;
				Entity[] rirEntities = (rior!="" && !fix) ? RalveTro.CSAlignment.GetGroupEntities(gRir) : null;
				Entity[] ropEntities = fix ? null : RalveTro.CSAlignment.GetGroupEntities(gRor);

				Vector3d vec;

				// TIN
				// calculate 2 and 1 elevations
				Dictionary<double, Point3d[]> tr = new Dictionary<double, Point3d[]>();

				// Defaults are the clipped range, but typed values are used as given for the later
				// filtering.
				PromptDoubleOptions pNumOpt = new PromptDoubleOptions("\nStarting station:");
				pNumOpt.DefaultValue = minRouteSta;
				pNumOpt.UseDefaultValue = true;
				PromptDoubleResult pNumRes = doc.Editor.GetDouble(pNumOpt);
				if (pNumRes.Status != PromptStatus.OK)
					return;
				// get double value and set it as default minStation
				startSta = pNumRes.Value;

				pNumOpt.Message = "\nEnding station:";
				pNumOpt.DefaultValue = maxRouteSta;
				pNumOpt.UseDefaultValue = true;
				pNumRes = doc.Editor.GetDouble(pNumOpt);
				if (pNumRes.Status != PromptStatus.OK)
					return;
				endSta = pNumRes.Value;

				sw = form._step;
				// The app name must be registered before XData using it is attached to faces.
				RalveTro.PlanCommand.AddRegAppTableRecord("CECS_ModelSurface");

				// sve stacionaze za koje moras napraviti sta nivelete
				List<double> allStations = new List<double>();
				allStations.AddRange(osaHorSta);
				allStations.AddRange(osaProKey);
				allStations.AddRange(addStations);
				allStations.AddRange(profileBreaks);
				// Sorting before Distinct keeps the merged key stations ascending; Distinct
				// removes only exactly equal values.
				allStations.Sort();
				allStations = allStations.Distinct().ToList();

				double sti = startSta;
				double ste = endSta;

				// An off-grid start is kept as its own station and the regular grid starts at the
				// next multiple. Example: start 103.5, step 5 gives sti = 100+5 = 105, and end 247
				// gives ste = 245.
				if(startSta%sw>=0.00001)
				{
					allStations.Add(startSta);
					sti = Math.Floor(startSta/sw) * sw + sw;
				}
				if(endSta%sw>=0.00001)
				{
					allStations.Add(endSta);
					ste = Math.Floor(endSta/sw) * sw;
				}
				double swi = sw;
				// The step is narrowed by the first value GetElementDataForStation returns: below
				// 30 it is at most 1, below 60 at most 2, below 100 at most 3, below 160 at most
				// 4. Above 160 or exactly 0 it uses the requested step.
				for (double ixst = sti; ixst <= ste; ixst += sw)
				{
					double[] rangeValues = BellaVan.BellaVan.GetElementDataForStation(hfa,ixst);
					if(rangeValues[0]<30)
						sw = Math.Min(swi,1.0);
					else if(rangeValues[0]<60)
						sw = Math.Min(swi,2.0);
					else if(rangeValues[0]<100)
						sw = Math.Min(swi,3.0);
					else if(rangeValues[0]<160)
						sw = Math.Min(swi,4.0);
					else if(rangeValues[0]>160)
						sw = swi;
					if(rangeValues[0]==0)
						sw = swi;
					// Shortens one step so the next station lands on a multiple of the new step.
					// Example: ixst 105, sw 2 gives 107%2=1, so sw becomes 106-105 = 1 and the
					// next station is 106. The next pass recomputes sw from swi.
					if((ixst+sw)%sw != 0.0)
					{
						sw = Math.Floor((ixst+sw)/sw) * sw-ixst;
					}

					allStations.Add(ixst);
				}

				// Drops anything outside the requested range, including key stations, and sorts
				// again because startSta and endSta were appended unsorted.
				allStations = allStations.Where(
					x=>x>=startSta && x<=endSta
				).OrderBy(x=>x).ToList();
				// With no stations left, nothing is created.
				if (allStations.Count == 0)
					return;

				// Removes stations closer than 0.25 to the last kept one, but keeps any station
				// equal to the final one. Example: 100, 100.1, 100.3 keeps 100 and 100.3.
				double stlast = allStations[0];
				double stThres = 0.25;
				List<double> allStationsThres
					= new List<double>(allStations);
				foreach (double st in allStations.Skip(1))
				{
					if((st-stlast)<stThres && st!=allStations.Last())
					{
						allStationsThres.Remove(st);
					}
					else
					{
						stlast = st;
					}
				}
				allStations = new List<double>(allStationsThres);

				// get consturction material for surface!----------------------
				PromptStringOptions pStrOpt =
					new PromptStringOptions("\nPavement top surface material:");
				// A cancelled prompt gives an empty material, which still appears in names and
				// XData.
				PromptResult pStrRes = doc.Editor.GetString(pStrOpt);
				string mat =
					(pStrRes.Status != PromptStatus.OK) ? "" : pStrRes.StringResult;

				// Material tag attached to every face.
				TypedValue[] sjd2 =new TypedValue[2]{
					new TypedValue((int)DxfCode.ExtendedDataRegAppName, "CECS_ModelSurface"),
					new TypedValue((int)DxfCode.ExtendedDataAsciiString, "MATERIAL:"+mat)};


				CECSSection.OffsetElevation dlgOffsetElevation = new CECSSection.OffsetElevation();
				dlgOffsetElevation.groupBox1.Text = "3D Model constant diff's values:";
				dlgOffsetElevation.Enabled = true;

				// ask user for offset to alignment and elevation

				DialogResult dlgOffset = AcAp.ShowModalDialog(dlgOffsetElevation);

				// Both values are read even if the dialog is cancelled. Cancelling only disables
				// the offset; dElevation is still added.
				double dElevation = dlgOffsetElevation._elevation;
				double offset = dlgOffsetElevation._offset;
				bool offsetEnbl = dlgOffsetElevation._offsetEnabled;

				if(dlgOffset!=DialogResult.OK)
					offsetEnbl = false;

				using (ProgressMeter pm1 = new ProgressMeter())
				{
					pm1.Start("Calculating pavement 3d model");
					// Starting 10 below the first station guarantees it is kept. Later stations
					// within 0.0001 of the previous kept one, such as duplicates of startSta or
					// endSta, are skipped, so station keys stay unique for tr.
					double lastStaComp = allStations[0]-10.0;
					List<double> allStaCheck = new List<double>();
					foreach (var staToCheck in allStations)
					{
						if(staToCheck-lastStaComp<0.0001)
							continue;
						allStaCheck.Add(staToCheck);
						lastStaComp = staToCheck;
					}
					pm1.SetLimit(allStaCheck.Count);

					foreach (var s in allStaCheck)
					{
						// calculate points ltrt
						// alignment for station
						Vector3d vector = new Vector3d();
						// Stations with no alignment point or no profile elevation get no entry in
						// tr, so the faces span straight over them.
						Point3d? maybePoint = BellaVan.BellaVan.FindPtByStationOffset(hfa, s, 0.0, ref vector);
						if (maybePoint.HasValue)
						{
							// elevation
							double? maybeElev = BellaVan.BellaVan.GetElevationForStation(alignmentProfile,s);
							if(maybeElev.HasValue)
							{
								// terrain elevation
								double terrainElevation = maybeElev.Value + dElevation;
								Point3d ptCenterAxis = maybePoint.Value;
								// Each array is [inner, outer] offset. In fix mode the left side
								// runs from 0 to minus the width and the right from 0 to plus the
								// width.
								double[] offsetsLO = fix ? new double[]{0.0, -1.0*vertexProfileMaxWidth} :
									RalveTro.CSAlignment.
										FindOffsetsForEdges(ptCenterAxis,vector.GetNormal(),(short)-1,loEntities,rilEntities);
								double[] offsetsRO = fix ? new double[]{0.0, vertexProfileMaxWidth} :
									RalveTro.CSAlignment.
										FindOffsetsForEdges(ptCenterAxis,vector.GetNormal(),(short)+1,ropEntities,rirEntities);

								double slpPercentLeft = 0.0;
								double slpPercentRight = 0.0;
								double[] slpPercLR =
									BellaVan.BellaVan.SuperelevationForStation(s, sPatternLeft, sPatternRight);

								slpPercentLeft = slpPercLR[0];
								slpPercentRight = slpPercLR[1];

								ptCenterAxis =
									new Point3d(ptCenterAxis.X,ptCenterAxis.Y,terrainElevation);
								vec = vector.GetNormal();
								// Rotating the tangent by -90° about Z points it to the right of
								// travel, e.g. (1,0,0) becomes (0,-1,0), so negative offsets lie
								// to the left.
								vec = vec.RotateBy(-0.5*Math.PI, Vector3d.ZAxis);
								Point3d pt1L = ptCenterAxis.Add(vec.MultiplyBy(offsetsLO[0]));
								// With the offset on, the inner point is raised by the slope over
								// the distance from dFrom. Example: inner -3.5, offset 1.0, slope
								// 2.5 gives +0.025*4.5 = 0.1125. With it off, dFrom equals the
								// inner offset and the point keeps axis elevation.
								double dFrom = -1.0*offset==offsetsLO[0] ? 0.0 : offset;
								if(!offsetEnbl)
									dFrom = offsetsLO[0];
								pt1L = new Point3d(pt1L.X,pt1L.Y,pt1L.Z+slpPercentLeft*0.01*(dFrom-offsetsLO[0]));

								vec = vector.GetNormal();
								vec = vec.RotateBy(-0.5*Math.PI, Vector3d.ZAxis);
								Point3d pt2L = ptCenterAxis.Add(vec.MultiplyBy(offsetsLO[1]));
								// The outer Z follows from the inner Z over the edge width.
								// Example: inner -3.5, outer -7.0, slope 2.5 gives -0.025*(-3.5) =
								// +0.0875.
								pt2L = new Point3d(pt2L.X, pt2L.Y, pt1L.Z+slpPercentLeft*-0.01*(offsetsLO[1]-offsetsLO[0]));

								vec = vector.GetNormal();
								vec = vec.RotateBy(-0.5*Math.PI, Vector3d.ZAxis);
								Point3d pt1R = ptCenterAxis.Add(vec.MultiplyBy(offsetsRO[0]));
								// The right side compares offset to the inner offset without
								// negating it, unlike the left side.
								dFrom = offset==offsetsRO[0] ? 0.0 : offset;
								if(!offsetEnbl)
									dFrom = offsetsRO[0];
								pt1R = new Point3d(pt1R.X, pt1R.Y, pt1R.Z+slpPercentRight*0.01*(dFrom-offsetsRO[0]));

								vec = vector.GetNormal();
								vec = vec.RotateBy(-0.5*Math.PI, Vector3d.ZAxis);
								Point3d pt2R = ptCenterAxis.Add(vec.MultiplyBy(offsetsRO[1]));
								pt2R = new Point3d(pt2R.X, pt2R.Y, pt1R.Z+slpPercentRight*-0.01*(offsetsRO[1]-offsetsRO[0]));

								tr.Add(s,new Point3d[]{pt1L,pt2L,pt1R,pt2R});
							}
						}
						pm1.MeterProgress();
					}
					pm1.Stop();
				}

				// combine points

				List<Point3d[]> m3d = tr.OrderBy(x=>x.Key).Select(x=>new Point3d[]
				                   {
				                   	x.Value[0],x.Value[1],x.Value[2],x.Value[3]
				                   }
				                  ).ToList();

				// Per-edge point strings: index 1 outer left, 0 inner left, 3 outer right, 2 inner
				// right.
				List<Point3d> orLeft = m3d.Select(x=>x[1]).ToList();
				List<Point3d> ilLeft = m3d.Select(x=>x[0]).ToList();
				List<Point3d> orRight = m3d.Select(x=>x[3]).ToList();
				List<Point3d> ilRight = m3d.Select(x=>x[2]).ToList();

				using (Transaction tr1 = doc.Database.TransactionManager.StartTransaction())
				{
					BlockTableRecord btr =
						doc.Database.CurrentSpaceId.GetObject(OpenMode.ForWrite) as BlockTableRecord;
					ObjectIdCollection faceSeed =
						new ObjectIdCollection();

					Point3d p00 = Point3d.Origin;
					Point3d p01 = Point3d.Origin;
					Point3d p10 = Point3d.Origin;
					Point3d p11 = Point3d.Origin;
					// Faces need a previous station, so the first station only fills p00–p11.
					bool first = true;
					foreach (Point3d[] f in m3d)
					{
						Point3d pt0 = f[0];
						Point3d pt1 = f[1];

						Point3d pt2 = f[2];
						Point3d pt3 = f[3];

						// create PFace mesh/surface
						if(!first)
						{
							// For each side, two triangles join the previous and current
							// cross-sections; repeating the last vertex makes each Face a
							// triangle. A face is appended only when SurfaceCmd.TriArea of the
							// points passed exceeds 0.000001.
							if(lr<1)
							{
								// first Left
								Face faceLL = new Face(p00, p01, pt0, pt0, true, false, true, true);
								faceLL.XData = new ResultBuffer(sjd2);
								if(SurfaceCmd.TriArea(p00,p01,pt0,false)>0.000001)
								{
									btr.AppendEntity(faceLL);
									tr1.AddNewlyCreatedDBObject(faceLL, true);
									faceSeed.Add(faceLL.ObjectId);
								}

								Face faceOL = new Face(pt0, pt1, p01, p01, true, true, true, false);
								faceOL.XData = new ResultBuffer(sjd2);
								if(SurfaceCmd.TriArea(pt0,pt1,p00,false)>0.000001)
								{
									btr.AppendEntity(faceOL);
									tr1.AddNewlyCreatedDBObject(faceOL, true);
									faceSeed.Add(faceOL.ObjectId);
								}
							}
							if(lr>-1)
							{
								// now Right
								Face faceLL = new Face(p10, p11, pt2, pt2, true, false, true, true);
								faceLL.XData = new ResultBuffer(sjd2);
								if(SurfaceCmd.TriArea(p10,p11,pt2,false)>0.000001)
								{
									btr.AppendEntity(faceLL);
									tr1.AddNewlyCreatedDBObject(faceLL, true);
									faceSeed.Add(faceLL.ObjectId);
								}

								Face faceOL = new Face(pt2, pt3, p11, p11, true, true, true, false);
								faceOL.XData = new ResultBuffer(sjd2);
								if(SurfaceCmd.TriArea(pt2,pt3,p11,false)>0.000001)
								{
									btr.AppendEntity(faceOL);
									tr1.AddNewlyCreatedDBObject(faceOL, true);
									faceSeed.Add(faceOL.ObjectId);
								}
							}
						}

						// The current section becomes the previous one for the next strip.
						p00 = pt0;
						p01 = pt1;

						p10 = pt2;
						p11 = pt3;

						first = false;
					}

					// features lines
					// 3 features lines on TOP
					RalveTro.PlanCommand.AddRegAppTableRecord("ELRILOR_FeatureLine");
					// Feature line XData stores alignment and material plus a side code: -2 outer
					// left, -1 inner left, 1 inner right, 2 outer right. sjd2 is rebuilt before
					// each polyline.
					sjd2 =new TypedValue[]{
						new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
						new TypedValue((int)DxfCode.ExtendedDataAsciiString, osa + "." + mat),
						new TypedValue(1070, -2)};
					if(lr<1)
					{
						Polyline3d plinel2L = new Polyline3d(Poly3dType.SimplePoly,
						                                     new Point3dCollection(orLeft.ToArray()), false);
						btr.AppendEntity(plinel2L);
						tr1.AddNewlyCreatedDBObject(plinel2L, true);
						// XData is set after the entity joins the transaction; the app name was
						// registered just above.
						plinel2L.XData = new ResultBuffer(sjd2);

						sjd2 =new TypedValue[]{
							new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
							new TypedValue((int)DxfCode.ExtendedDataAsciiString, osa + "." + mat),
							new TypedValue(1070, -1)};
						// LEFT SIDE
						Polyline3d plinel1L = new Polyline3d(Poly3dType.SimplePoly,
						                                     new Point3dCollection(ilLeft.ToArray()), false);
						btr.AppendEntity(plinel1L);
						tr1.AddNewlyCreatedDBObject(plinel1L, true);
						plinel1L.XData = new ResultBuffer(sjd2);
					}
					// same for RIGHT SIDE
					if(lr>-1)
					{
						sjd2 =new TypedValue[]{
							new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
							new TypedValue((int)DxfCode.ExtendedDataAsciiString, osa + "." + mat),
							new TypedValue(1070, 1)};

						Polyline3d plinel1R = new Polyline3d(Poly3dType.SimplePoly,
						                                     new Point3dCollection(ilRight.ToArray()), false);
						btr.AppendEntity(plinel1R);
						tr1.AddNewlyCreatedDBObject(plinel1R, true);
						plinel1R.XData = new ResultBuffer(sjd2);

						sjd2 =new TypedValue[]{
							new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
							new TypedValue((int)DxfCode.ExtendedDataAsciiString, osa + "." + mat),
							new TypedValue(1070, 2)};
						Polyline3d plinel2R = new Polyline3d(Poly3dType.SimplePoly,
						                                     new Point3dCollection(orRight.ToArray()), false);
						btr.AppendEntity(plinel2R);
						tr1.AddNewlyCreatedDBObject(plinel2R, true);
						plinel2R.XData = new ResultBuffer(sjd2);

					}

					// add group (surface)
					string grname = osa+"."+mat;
					// The "*" key makes the group anonymous, and the built string is passed as the
					// Group constructor's first argument. Only faces go in the group, not the
					// feature lines.
					string name = "CS__PavementModel;Name=" + grname;
					DBDictionary groupDict =
						tr1.GetObject(doc.Database.GroupDictionaryId,OpenMode.ForWrite) as DBDictionary;
					Group pavementModelGroup = new Group(name, true);
					groupDict.SetAt("*", pavementModelGroup);
					pavementModelGroup.Append(faceSeed);
					// Groups of more than 100000 faces are made non-selectable.
					if(faceSeed.Count > 100000)
						pavementModelGroup.Selectable = false;
					tr1.AddNewlyCreatedDBObject(pavementModelGroup, true);

					string appName = "CECS_ModelSurface";
					// The surface group records the alignment, profile, pattern and material names
					// under the registered app name.
					ResultBuffer rb = new ResultBuffer(
						new TypedValue((int)DxfCode.ExtendedDataRegAppName, appName),
						new TypedValue((int)DxfCode.ExtendedDataAsciiString, osa),
						new TypedValue((int)DxfCode.ExtendedDataAsciiString, niv),
						new TypedValue((int)DxfCode.ExtendedDataAsciiString, patternName),
						new TypedValue((int)DxfCode.ExtendedDataAsciiString, mat)
						);
					pavementModelGroup.XData = rb;
					rb.Dispose();

					// Nothing created above is kept unless this commit runs.
					tr1.Commit();
				}
			}
		}
	}
}
