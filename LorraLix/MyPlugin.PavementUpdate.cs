/*
 * Rebuilds a pavement model group from the definition stored on it. The command finds the group,
 * reads the names of its alignment, profile, superelevation pattern and texture from the group's
 * xdata, and erases the group's faces and the feature lines tagged with the model name. It then
 * regenerates the faces through CSModel.CreatePaveModel and appends them to the same group.
 * CSModel._handExchange is shared state: onUpdatePavement clears it and fills it with (class,
 * handle, handle) tuples, and the later passes read it to rewrite handle references in feature
 * line and surface-group xdata. UpdateFeaturelineHandles and UpdateGroupHandles each open their
 * own transaction on the active document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;
using BellaVan;
using RalveTro;

namespace LorraLix
{
	public partial class MyPlugin: IExtensionApplication
	{
		/// <summary>
		/// When name is null or empty, the user picks an entity and chooses one of its
		/// CS__PavementModel groups. Otherwise the first group of the first object in the pickfirst
		/// selection is used, and the argument's value is not read further. Either way _name ends
		/// up holding the model name, which is later matched against feature line xdata.
		/// </summary>
		public void onUpdatePavement(string name = "")
		{
			if (!LicenseManager.Instance.TestValid()) return;
			Document doc = AcApp.DocumentManager.MdiActiveDocument;
			Group modelGr;
			if (name == "" || name == null)
			{
				PromptEntityOptions peOpts = new PromptEntityOptions("\nSelect pavement-model entities group");
				PromptEntityResult peRes = doc.Editor.GetEntity(peOpts);
				if (peRes.Status != PromptStatus.OK) return;
				var objectId = peRes.ObjectId;

				var groupsList = BellaVan.BellaVan.GetGroupsForObjectId(objectId).ToList();
				// Group descriptions are semicolon-separated: a pavement model has
				// "CS__PavementModel" first and a key=value item second, whose value is listed, so
				// "CS__PavementModel;X=Road1" shows Road1.
				IEnumerable<string[]> namesList = groupsList.Select(x => x.Description.Split(';'));
				var dlg = new ListaDlg();
				dlg.ControlBox = false;
				dlg.listBox1.Items.Clear();
				foreach (var item in namesList)
				{
					if (item?[0] == "CS__PavementModel")
					{
						dlg.listBox1.Items.Add(item[1].Split('=')[1]);
					}
				}
				// An entity that belongs to no pavement model group ends the command without a
				// message.
				if (dlg.listBox1.Items.Count == 0) return;
				dlg.listBox1.SelectedIndex = 0;
				// Only a double-click sets _name; closing the dialog otherwise leaves _name empty,
				// so no group matches and the command ends.
				_name = null;
				dlg.listBox1.DoubleClick += (object s, EventArgs ea) => { _name = dlg.listBox1.SelectedItem.ToString(); dlg.Close(); };
				DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dlg);
				// The chosen name is matched against the same description layout; with duplicate
				// names the first group in groupsList wins, and a null _name matches nothing.
				modelGr = groupsList.Find(x => { var p = x.Description.Split(';'); return p[0] == "CS__PavementModel" && p[1].Split('=')[1] == _name; });
				if (modelGr == null) return;
			}
			else
			{
				// The first selected object's first group is taken and its description is parsed
				// with the same layout as above.
				modelGr = BellaVan.BellaVan.GetGroupsForObjectId(doc.Editor.SelectImplied().Value.GetObjectIds()[0])[0];
				_name = modelGr.Description.Split(';')[1].Split('=')[1];

			}
			doc.Editor.WriteMessage("\nUpdating pavement model!");
			// Entry 0 of the returned buffer is the application name, so entries 1 to 4 are the
			// four stored names.
			var def = modelGr.GetXDataForApplication("CECS_ModelSurface").AsArray();
			string hclName = def[1].Value.ToString();
			string profileName = def[2].Value.ToString();
			string szName = def[3].Value.ToString();
			string texName = def[4].Value.ToString();
			
			var hcl = RalveTro.PlanCommand.GetHclFromXrecord(hclName);
			var vcl = BellaVan.BellaVan.GetVclFromProfileName(profileName);
			
			// The pattern holds Point3d values whose Z sign picks the side: Z below zero goes to
			// profile2s, Z above zero goes to profile3s, and Z of zero goes to neither. For
			// example, (3.5, -0.02, -1) becomes {3.5, -0.02} in profile2s.
			var szPat = BellaVan.NOD.getXRecord("CECS_SuperelevationPattern", szName).AsArray();

			var profile2s = new List<double[]>();
			var profile3s = new List<double[]>();
			foreach (var item in szPat)
			{
				if (((Point3d)item.Value).Z < 0)
				{
					profile2s.Add(new double[] { ((Point3d)item.Value).X, ((Point3d)item.Value).Y });
				}
			}
			foreach (var item in szPat)
			{
				if (((Point3d)item.Value).Z > 0)
				{
					profile3s.Add(new double[] { ((Point3d)item.Value).X, ((Point3d)item.Value).Y });
				}
			}

			var pickstyle = AcApp.GetSystemVariable("PICKSTYLE");
			// Lock the document
			using (doc.LockDocument())
			{
				// Every group member is cast to Face below, so a member of any other type throws
				// before anything is erased.
				var ents = RalveTro.CSAlignment.GetGroupEntities(modelGr).ToList();
				using (ProgressMeter pm = new ProgressMeter())
				{
					pm.Start("Updating pavement model geometry...");
					pm.SetLimit(ents.Count);
					using (var t = doc.Database.TransactionManager.StartTransaction())
					{
						var prof2 = new List<double[]>();
						var prof3 = new List<double[]>();
						var lastSta = -999999.0;
						ObjectIdCollection deletedPolys = new ObjectIdCollection();
						List<double> staXsList = new List<double>();
						List<Face> tsides = new List<Face>();

						// hcl[0][1] is parsed as a double in the current culture and passed as
						// both of two arguments to CreatePaveModel.
						double xsGra = double.Parse(hcl[0][1]);
						foreach (var item in ents)
						{
							var face = (Face)t.GetObject(item.ObjectId, OpenMode.ForWrite);
							tsides.Add(face);
						}

						var ptLst = new List<Point3d[]>();
						// The stations are sorted later, so the order returned here does not
						// matter.
						staXsList = CSModel.CollectStationsForCorridor(hclName, profileName, szName, 5);

						var layer = "";
						int layerColor = 1;
						// Each face's first two vertices are kept before it is erased. Layer and
						// color end with the last face's values and are reused for the new faces;
						// an empty group leaves the layer "" and the color 1.
						foreach (var face in tsides)
						{
							layer = face.Layer;
							layerColor = face.ColorIndex;
							var pt1 = face.GetVertexAt(0);
							Point3d pt2 = face.GetVertexAt(1);
							var pt3 = face.GetVertexAt(2);
							ptLst.Add(new Point3d[] { pt1, pt2 });

							deletedPolys.Add(face.ObjectId);
							face.Erase();
						}

						// deleting polys
						Group gr = (Group)t.GetObject(modelGr.ObjectId, OpenMode.ForWrite);
						// Erased faces are also removed from the group so it holds only the faces
						// appended after regeneration.
						gr.Remove(deletedPolys);

						//update edgeslines recorded in featurelines
						SelectionFilter flFilter = new SelectionFilter(new TypedValue[] {
							new TypedValue((int)DxfCode.Start, "POLYLINE"),
							new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
						});
						// Only 3D polylines carrying ELRILOR_FeatureLine xdata are scanned. Those
						// whose item 1 equals _name are erased, and their class (item 2) and
						// handle are recorded with the same handle in both slots. Clearing first
						// limits the list to this run.
						PromptSelectionResult psr = doc.Editor.SelectAll(flFilter);
						CSModel._handExchange.Clear();
						if (psr.Status == PromptStatus.OK && psr.Value.Count > 0)
						{
							foreach (ObjectId item in psr.Value.GetObjectIds())
							{
								Polyline3d flLine = (Polyline3d)t.GetObject(item, OpenMode.ForWrite);
								ResultBuffer rb = flLine.GetXDataForApplication("ELRILOR_FeatureLine");
								if (rb == null)
								{
									continue;
								}
								var rbArr = rb.AsArray();
								if(rbArr.Length == 0)
								{
									continue;
								}
								if (rbArr[1].Value.ToString() == _name)
								{
									var curHnd = flLine.Handle;
									var curCls = Int32.Parse(rbArr[2].Value.ToString());
									CSModel._handExchange.Add(new Tuple<int, Handle, Handle>(curCls, curHnd, curHnd));
									flLine.Erase();
								}
							}
						}

						var staXsLstSorted = staXsList.OrderBy(x => x).ToList();
						var leftInnerOS = new List<double[]>();
						var leftInnerXY = new List<double[]>();
						var rightInnerOS = new List<double[]>();
						var rightInnerXY = new List<double[]>();

						string _LOPE = "";
						string _LIPE = "";
						string _RIPE = "";
						string _ROPE = "";

						// Edge lines are used only when the alignment has at least two HCL_OFFSET
						// groups. Otherwise prof2 and rightInnerXY are still empty here, so all
						// four lists come out empty.
						var iGroups = RalveTro.PlanCommand.GetGroupsForAlignment(hclName, "HCL_OFFSET");
						if (iGroups.Count >= 2)
						{
							EdgeLines el = new EdgeLines(hclName);
							DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, el, true);

							// On Cancel, offsets come from the old faces: vertex 0 goes to
							// rightInnerXY and vertex 1 goes to prof2 as {station, offset}. Each
							// list is then split by sign, with negative going left and positive
							// going right, while zero offsets are dropped.
							if (dr == DialogResult.Cancel)
							{
								double sta = 0.0, os = 0.0;
								foreach (var item in ptLst)
								{
									var sOs = BellaVan.BellaVan.GetStationOffsetHcl(hcl, item[0], out sta, out os);
									rightInnerXY.Add(new double[] { sta, os });
									sOs = BellaVan.BellaVan.GetStationOffsetHcl(hcl, item[1], out sta, out os);
									prof2.Add(new double[] { sta, os });

									pm.MeterProgress();
								}
								leftInnerOS = prof2.Where(x => x[1] < 0).OrderBy(x => x[0]).Distinct().ToList();
								rightInnerOS = prof2.Where(x => x[1] > 0).OrderBy(x => x[0]).Distinct().ToList();
								leftInnerXY = rightInnerXY.Where(x => x[1] < 0).OrderBy(x => x[0]).Distinct().ToList();
								rightInnerXY = rightInnerXY.Where(x => x[1] > 0).OrderBy(x => x[0]).Distinct().ToList();

							}
							else
							{
								// A name with no matching group gives a null entity list, which is
								// passed on to FindOffsetsForEdges as is.
								_LOPE = el._LOPE;
								_LIPE = el._LIPE;
								_RIPE = el._RIPE;
								_ROPE = el._ROPE;

								var LOPElist = RalveTro.PlanCommand.GetGroupForName(_LOPE) != null ? RalveTro.CSAlignment.GetGroupEntities(RalveTro.PlanCommand.GetGroupForName(_LOPE)) : null;

								var ROPElist = RalveTro.PlanCommand.GetGroupForName(_ROPE) != null ? RalveTro.CSAlignment.GetGroupEntities(RalveTro.PlanCommand.GetGroupForName(_ROPE)) : null;

								var LIPElist = RalveTro.PlanCommand.GetGroupForName(_LIPE) != null ? RalveTro.CSAlignment.GetGroupEntities(RalveTro.PlanCommand.GetGroupForName(_LIPE)) : null;

								var RIPElist = RalveTro.PlanCommand.GetGroupForName(_RIPE) != null ? RalveTro.CSAlignment.GetGroupEntities(RalveTro.PlanCommand.GetGroupForName(_RIPE)) : null;

								Vector3d dir = new Vector3d();
								// For each sorted station, the centerline point at offset 0 is
								// found; if that fails, the lookup is retried 0.001 earlier, which
								// covers a station at the alignment's end. If both fail, pt.Value
								// throws. Side -1 is left and +1 is right; offs[0] goes to the XY
								// list and offs[1] to the OS list.
								foreach (var item in staXsLstSorted)
								{
									Point3d? pt = BellaVan.BellaVan.FindPtByStationOffset(hcl, item, 0.0, ref dir);
									if (pt == null)
										pt = BellaVan.BellaVan.FindPtByStationOffset(hcl, item - 0.001, 0.0, ref dir);
									var offs = CSAlignment.FindOffsetsForEdges(pt.Value, dir, -1, LOPElist, LIPElist);
									leftInnerOS.Add(new double[] { item, offs[1] });
									leftInnerXY.Add(new double[] { item, offs[0] });

									offs = CSAlignment.FindOffsetsForEdges(pt.Value, dir, +1, ROPElist, RIPElist);
									rightInnerOS.Add(new double[] { item, offs[1] });
									rightInnerXY.Add(new double[] { item, offs[0] });
									pm.MeterProgress();
								}
							}
						}
						else
						{
							leftInnerOS = prof2.Where(x => x[1] < 0).OrderBy(x => x[0]).Distinct().ToList();
							rightInnerOS = prof2.Where(x => x[1] > 0).OrderBy(x => x[0]).Distinct().ToList();
							leftInnerXY = rightInnerXY.Where(x => x[1] < 0).OrderBy(x => x[0]).Distinct().ToList();
							rightInnerXY = rightInnerXY.Where(x => x[1] > 0).OrderBy(x => x[0]).Distinct().ToList();
						}

						// Erasing and creating happen in one transaction, so an exception before
						// Commit discards both the erasures and the new faces.
						ObjectIdCollection idsCol =
							CSModel.CreatePaveModel(hclName, staXsLstSorted, hcl, vcl, xsGra, xsGra, profile2s, profile3s,
							leftInnerOS, leftInnerXY, rightInnerOS, rightInnerXY, texName, layer, layerColor);

						//add polys to modelgroup
						gr.Append(idsCol);
						t.Commit();
					}
					pm.Stop();
				}
				// The loop runs over a fixed copy while UpdateFtlineModelGroups is called; the
				// second loop reads the live list.
				var cnt = CSModel._handExchange.Count;
				var hndBackup = new Tuple<int, Handle, Handle>[cnt];
				CSModel._handExchange.CopyTo(hndBackup);
				foreach (var hndPair in hndBackup)
				{
					UpdateFtlineModelGroups(hndPair.Item2, hndPair.Item3);
				}
				foreach (var hndPair in CSModel._handExchange)
				{
					UpdateSlopeGroups(hndPair.Item2, hndPair.Item3);
				}
				// Rewrites the handle references held in other feature lines once the slope groups are
				// rebuilt: UpdateSlopeGroups finds the old slope lines by the old handle.
				UpdateFeaturelineHandles();
			}
			doc.Editor.SetImpliedSelection(new ObjectId[0]);
		}
		/// <summary>
		/// Scans every feature line once per tuple in _handExchange. The first extended-data handle
		/// in a line's xdata is parsed as hex (for example "2A3" is 675); if it equals an old
		/// handle in the list, it is replaced by that tuple's second handle and the whole buffer is
		/// written back. Only the first handle item of each line is considered.
		/// </summary>
		public static void UpdateFeaturelineHandles()
		{
			Document doc = AcApp.DocumentManager.MdiActiveDocument;
			using (var t = doc.Database.TransactionManager.StartTransaction())
			{
				var modelSpace = (BlockTableRecord)t.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
				foreach (var hndPair in CSModel._handExchange)
				{
					var oldHnd = hndPair.Item2;
					var newHnd = hndPair.Item3;
					SelectionFilter flFilter = new SelectionFilter(new TypedValue[] {
						new TypedValue((int)DxfCode.Start, "POLYLINE"),
						new TypedValue((int)DxfCode.ExtendedDataRegAppName, "ELRILOR_FeatureLine"),
					});
					PromptSelectionResult psr = doc.Editor.SelectAll(flFilter);
					if (psr.Status == PromptStatus.OK && psr.Value.Count > 0)
					{
						foreach (ObjectId item in psr.Value.GetObjectIds())
						{
							Polyline3d flLine = (Polyline3d)t.GetObject(item, OpenMode.ForWrite);
							ResultBuffer rb = flLine.GetXDataForApplication("ELRILOR_FeatureLine");
							if (rb == null)
							{
								continue;
							}
							var rbArr = rb.AsArray();
							if (rbArr.Length == 0)
							{
								continue;
							}
							// TypedValue is a struct, so when no handle item exists Find returns a
							// default value whose Value is null, and the line is skipped.
							var matchedPair = rbArr.ToList().Find(x => x.TypeCode == (short)DxfCode.ExtendedDataHandle);
							if (matchedPair.Value == null)
							{
								continue;
							}
							var matchedIndex = rbArr.ToList().IndexOf(matchedPair);

							var tHand = new Handle(Convert.ToInt64(matchedPair.Value.ToString(), 16));
							var tup = CSModel._handExchange.FindIndex(x => x.Item2 == tHand);
							if (tup == -1) continue;
							matchedPair = new TypedValue((int)DxfCode.ExtendedDataHandle, CSModel._handExchange[tup].Item3);
							rbArr[matchedIndex] = matchedPair;
							flLine.XData = new ResultBuffer(rbArr.ToArray());
						}
					}
				}
				t.Commit();
			}

		}
		/// <summary>
		/// Applies the same handle rewrite as UpdateFeaturelineHandles to groups whose description
		/// starts with "CS__" and that carry ELRILOR_FeaturelineSurface xdata. The matching groups
		/// are gathered first, then scanned once per tuple in _handExchange.
		/// </summary>
		public static void UpdateGroupHandles()
		{
			Document doc = AcApp.DocumentManager.MdiActiveDocument;
			using (var t = doc.Database.TransactionManager.StartTransaction())
			{
				var modelSpace = (BlockTableRecord)t.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
				var gdict = (DBDictionary)t.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForRead);
				List<Group> gSurfaces = new List<Group>();
				foreach (DBDictionaryEntry item in gdict)
				{
					var gName = item.Key;
					var gId = item.Value;
					var groupe = (Group)t.GetObject(gId, OpenMode.ForRead);
					var name = groupe.Name;
					var desc = groupe.Description;
					if (!desc.StartsWith("CS__"))
						continue;
					ResultBuffer rb = groupe.GetXDataForApplication("ELRILOR_FeaturelineSurface");
					if (rb == null)
					{
						continue;
					}
					gSurfaces.Add(groupe);
				}
				// Each pass replaces only the first handle item of a group's xdata, and only when
				// that handle appears as an old handle in the list.
				foreach (var hndPair in CSModel._handExchange)
				{
					var oldHnd = hndPair.Item2;
					var newHnd = hndPair.Item3;
					if (gSurfaces.Count > 0)
					{
						foreach (var item in gSurfaces)
						{
							ResultBuffer rb = item.GetXDataForApplication("ELRILOR_FeaturelineSurface");
							if (rb == null)
							{
								continue;
							}
							var rbArr = rb.AsArray();
							if (rbArr.Length == 0)
							{
								continue;
							}
							var matchedPair = rbArr.ToList().Find(x => x.TypeCode == (short)DxfCode.ExtendedDataHandle);
							if (matchedPair.Value == null)
							{
								continue;
							}
							var matchedIndex = rbArr.ToList().IndexOf(matchedPair);

							var tHand = new Handle(Convert.ToInt64(matchedPair.Value.ToString(), 16));
							var tup = CSModel._handExchange.FindIndex(x => x.Item2 == tHand);
							if (tup == -1) continue;
							matchedPair = new TypedValue((int)DxfCode.ExtendedDataHandle, CSModel._handExchange[tup].Item3);
							rbArr[matchedIndex] = matchedPair;
							item.XData = new ResultBuffer(rbArr.ToArray());
						}
					}
				}

				t.Commit();
			}

		}
	}

}
