/*
 * Draws a superelevation diagram from two stored profiles, and lets the user assign offset-line
 * groups to four edge roles. AddSuperelevationLines reads paired station/elevation points for an
 * edge profile and a centreline profile from the named object dictionary. It samples both every 5
 * units along the edge profile, turns each elevation difference into a percentage of a user-given
 * offset, and draws the result against a picked base line whose xdata gives the placement and
 * scale. GetEdgelineGroups sorts an alignment's offset groups by the Offset value in their
 * descriptions. It then asks the user to accept a default or pick a member line for LOPE, LIPE,
 * RIPE and ROPE, in that order.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using BellaVan;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Color = System.Drawing.Color;
using Variable = Autodesk.AutoCAD.ApplicationServices;

namespace RalveTro
{
	public partial class PlanCommand
	{
		/// <summary>
		/// Exits without drawing when the license check fails, when no profile is stored or when
		/// any prompt or dialog is not confirmed, so entities are created only after every input is
		/// gathered.
		/// </summary>
		[CommandMethod("ADDSUPELEVLINE")]
		public static void AddSuperelevationLines()
		{
			if (!BellaVan.LicenseManager.Instance.TestValid()) return;
			Document docActive = Variable.Core.Application.DocumentManager.MdiActiveDocument;
			List<string> lst = NOD.ListaOsovina("ELRILOR_Profiles");
			if (lst.Count == 0) return;
			SelectDesignItem sdi = new SelectDesignItem("ELRILOR_Profiles", "Select profile line for EDGE");
			sdi.BackColor = Color.LawnGreen;
			DialogResult dr = Application.ShowModalDialog(null, sdi, true);
			if (dr != DialogResult.OK) return;
			string osovina = sdi.strResult;
			// The xrecord holds points in consecutive pairs, and each pair is one profile segment
			// with X as station and Y as elevation.
			TypedValue[] xd = NOD.getXRecord("ELRILOR_Profiles", osovina).AsArray();


			List<Double[]> dyEDGE = new List<double[]>();
			// Each pass consumes two entries (the inner i++ plus the loop increment), giving
			// {startStation, startElev, endStation, endElev}; points (0,100) and (50,101) become
			// {0,100,50,101}.
			for (int i = 0; i < xd.Count(); i++)
			{
				TypedValue tv = xd[i];
				dyEDGE.Add(new double[] { ((Point3d)tv.Value).X, ((Point3d)tv.Value).Y, ((Point3d)xd[i + 1].Value).X, ((Point3d)xd[i + 1].Value).Y });
				i++;
			}

			sdi = new SelectDesignItem("ELRILOR_Profiles", "Select profile line for CL");
			sdi.BackColor = Color.Gray;
			dr = Application.ShowModalDialog(null, sdi, true);
			if (dr != DialogResult.OK) return;
			osovina = sdi.strResult;
			TypedValue[] xd1 = NOD.getXRecord("ELRILOR_Profiles", osovina).AsArray();

			// The offset is the divisor of the cross slope, so refusing zero keeps the percentage
			// finite.
			PromptDoubleOptions pdo = new PromptDoubleOptions("\nOffset value between EDGE and CL");
			pdo.AllowNegative = false; pdo.AllowZero = false;
			PromptDoubleResult pdr = docActive.Editor.GetDouble(pdo);
			if (pdr.Status != PromptStatus.OK) return;

			double dVAlus = pdr.Value;

			List<Double[]> dyCL = new List<double[]>();
			// Same pairing as for the edge profile, so both lists share one segment layout for the
			// station lookup.
			for (int i = 0; i < xd1.Count(); i++)
			{
				TypedValue tv = xd1[i];
				dyCL.Add(new double[] { ((Point3d)tv.Value).X, ((Point3d)tv.Value).Y, ((Point3d)xd1[i + 1].Value).X, ((Point3d)xd1[i + 1].Value).Y });
				i++;
			}

			List<Double[]> lstSELEV = new List<double[]>();
			// Stations run from the first edge segment's start up to, but not including, the last
			// segment's end, in steps of 5. A station is skipped when either profile returns no
			// elevation. For edge 101.2, CL 101.0 and offset 3.5, the slope is 100*0.2/3.5 ≈
			// 5.71%.
			for (double i = dyEDGE.First()[0]; i < dyEDGE.Last()[2]; i = i + 5.0)
			{
				double? dEDGEelev = BellaVan.BellaVan.GetTclElevationForStation(dyEDGE, i);
				double? dCLelev = BellaVan.BellaVan.GetTclElevationForStation(dyCL, i);
				if (dEDGEelev != null && dCLelev != null)
					lstSELEV.Add(new double[] { i, 100 * (dEDGEelev.Value - dCLelev.Value) / dVAlus });
			}

			PromptEntityOptions peo = new PromptEntityOptions("\nPick 0% base LINE in diagram");
			peo.SetRejectMessage("\nSelected entity MUST be LINE!!!");
			peo.AddAllowedClass(typeof(Line), true);
			PromptEntityResult per = docActive.Editor.GetEntity(peo);
			if (per.Status != PromptStatus.OK) return;
			ObjectId idBase = per.ObjectId;

			using (Transaction trans = docActive.Database.TransactionManager.StartTransaction())
			{
				BlockTableRecord btr = (BlockTableRecord)trans.GetObject(docActive.Database.CurrentSpaceId, OpenMode.ForWrite);
				Line lnBase = (Line)trans.GetObject(idBase, OpenMode.ForRead);
				string stLayer = "";
				double Hscale = 2;
				double dLeft = 0.0;
				Point3d ptStart = Point3d.Origin;
				// Xdata entry 1 gives the layer name, entry 2 the station at the diagram's left
				// end, and entry 4 a scale that is halved into Hscale. Values read before a
				// failure are kept and the rest keep their defaults (left 0, Hscale 2, origin
				// start); the error only goes to the console.
				try
				{
					stLayer = lnBase.GetXDataForApplication("ELRILOR_SuperelevationDiagram").AsArray()[1].Value.ToString();
					dLeft = double.Parse(lnBase.GetXDataForApplication("ELRILOR_SuperelevationDiagram").AsArray()[2].Value.ToString());
					Hscale = 0.5 * double.Parse(lnBase.GetXDataForApplication("ELRILOR_SuperelevationDiagram").AsArray()[4].Value.ToString());
					ptStart = lnBase.StartPoint;
				}
				catch (System.Exception ex) { Console.WriteLine(ex); }

				string regName = "ELRILOR_SuperelevationDiagram";
				AddRegAppTableRecord(regName);

				Polyline pl = new Polyline();
				int i = 0;
				Point3d ptOnUp = ptStart;
				List<DBText> lstDBT = new List<DBText>();
				foreach (Double[] dd in lstSELEV)
				{
					// X is the station minus dLeft and Y is 2*Hscale*percent, both measured from
					// the base line start. With Hscale 1, station 120, dLeft 100 and 2.5%, the
					// vertex lies at (+20, +5). Convert2d projects the point onto the XY plane.
					pl.AddVertexAt(i, ptOnUp.Add(Vector3d.XAxis.MultiplyBy(dd[0] - dLeft)).Add(Vector3d.YAxis.MultiplyBy(2 * Hscale * dd[1])).Convert2d(new Plane(0, 0, 1, 0)), 0, 0, 0);
					DBText dBText = new DBText()
					{ Justify = AttachmentPoint.BottomCenter,  Position = ptOnUp.Add(Vector3d.XAxis.MultiplyBy(dd[0]-dLeft)).Add(Vector3d.YAxis.MultiplyBy(2*Hscale *dd[1])) };
					// With bottom-center justification the text is placed by AlignmentPoint, so it
					// gets the same point as the vertex.
					dBText.AlignmentPoint = ptOnUp.Add(Vector3d.XAxis.MultiplyBy(dd[0]-dLeft)).Add(Vector3d.YAxis.MultiplyBy(2 * Hscale * dd[1]));
					dBText.TextString = string.Format("{0:F2}%", dd[1]); dBText.Height = Hscale;
					dBText.Rotation = 0;
					lstDBT.Add(dBText);
					i = i + 1;
				}
				// The polyline and all labels go into the current space within one transaction, so
				// they are committed together.
				btr.AppendEntity(pl);
				trans.AddNewlyCreatedDBObject(pl, true);

				foreach (DBText hDBText in lstDBT)
				{
					btr.AppendEntity(hDBText);
					trans.AddNewlyCreatedDBObject(hDBText, true);

				}

				trans.Commit();
			}
		}


		/// <summary>
		/// Returns false when fewer than two HCL_OFFSET groups exist, when a prompt ends other than
		/// by Enter or a pick (a cancelled LIPE prompt excepted), or when a picked curve belongs to
		/// none of the groups. Pressing Enter accepts the suggested group's name for that role.
		/// </summary>
		public static bool GetEdgelineGroups(string osovina, out string LOPE, out string LIPE, out string RIPE, out string ROPE)
		{
			Document docActive = Variable.Core.Application.DocumentManager.MdiActiveDocument; LOPE = ""; LIPE = ""; RIPE = ""; ROPE = "";
			List<Group> lstGrp = GetGroupsForAlignment(osovina, "HCL_OFFSET");

			if (lstGrp.Count < 2)
			{
				return false;
			}

			else
			{
				// Create dictionary of groups with double key for offset
				Dictionary<double, Group> dOffsetGroups = new Dictionary<double, Group>();
				foreach (Group acGroup in lstGrp)
				{
					try
					{
						// The description is read as semicolon-separated key=value entries. Groups
						// without an "Offset=" entry are left out silently; a duplicate offset or
						// an unparsable number raises an exception, which alerts the user and
						// leaves that group out.
						List<string> lsto = acGroup.Description.Split(';').ToList();
						int offdex = lsto.FindIndex(x => x.StartsWith("Offset="));
						if (offdex != -1)
							dOffsetGroups.Add(double.Parse(lsto[offdex].Split('=')[1]), acGroup);
					}
					catch (System.Exception ex)
					{
						Variable.Core.Application.ShowAlertDialog(acGroup.Description + " group could not be added\n" + ex.Message);
					}
				}
				//sort groups based on offset in ascending order
				List<Group> sortedGroups = (from offsetGroup in dOffsetGroups orderby offsetGroup.Key select offsetGroup.Value).ToList();
				// The lowest offset suggests LOPE and the highest suggests ROPE. LIPE and RIPE get
				// suggestions (second and third sorted) only when more than two groups remain, so
				// with exactly two they default to empty.
				Group lope = sortedGroups[0];
				Group lipe = sortedGroups.Count > 2 ? sortedGroups[1] : null; Group ripe = sortedGroups.Count > 2 ? sortedGroups[2] : null;
				Group rope = sortedGroups.Last();
				docActive.Editor.WriteMessage("{0} groups found!", lstGrp.Count);
				List<ObjectId> lstIds = new List<ObjectId>();
				foreach (Group acGroup in lstGrp)
				{
					// Highlighting shows the user every candidate group. lstIds is filled in the
					// same order as lstGrp, so an index found in lstIds also indexes lstGrp.
					acGroup.SetHighlight(true);
					lstIds.Add(acGroup.ObjectId);
				}
				Transaction docTransaction = docActive.Database.TransactionManager.StartTransaction();

				// PICKSTYLE 1 turns on group selection while picking. The previous value is saved
				// here and restored in finally.
				object pickstyle = Variable.Core.Application.GetSystemVariable("PICKSTYLE");
				Variable.Core.Application.SetSystemVariable("PICKSTYLE", 1);
				try
				{
				PromptEntityOptions acPrEntOpt = new PromptEntityOptions("\nPick LOPE offset line <" + lope.Name + ":" + lope.Description + ">");
				acPrEntOpt.AllowNone = true; acPrEntOpt.SetRejectMessage("\nPicked entity MUST be LINE, ARC or LWPOLYLINE!");
				acPrEntOpt.AddAllowedClass(typeof(Line), true); acPrEntOpt.AddAllowedClass(typeof(Arc), true); acPrEntOpt.AddAllowedClass(typeof(Polyline), true);
				PromptEntityResult acPrEntRes = docActive.Editor.GetEntity(acPrEntOpt);
				if (acPrEntRes.Status == PromptStatus.None) LOPE = lope.Name;
				else if (acPrEntRes.Status != PromptStatus.OK)
				{
					docTransaction.Dispose();
					return false;
				}
				else
				{
					Curve acEnt = (Curve)docTransaction.GetObject(acPrEntRes.ObjectId, OpenMode.ForRead);

					// Membership is tested by whether the picked curve has a group's ObjectId as a
					// persistent reactor, which is how group members are linked to their group.
					if (lstIds.FindIndex(x => acEnt.HasPersistentReactor(x)) == -1)
					{
						docActive.Editor.WriteMessage("\nSelected entity is no part of edgeline group!");
						return false;
					}
					else
					{
						docActive.Editor.WriteMessage("\nGroup: \"{0}\" - {1}", lstGrp[lstIds.FindIndex(x => acEnt.HasPersistentReactor(x))].Name, lstGrp[lstIds.FindIndex(x => acEnt.HasPersistentReactor(x))].Description);
					}
					LOPE = lstGrp[lstIds.FindIndex(x => acEnt.HasPersistentReactor(x))].Name;
				}
				// If the LIPE prompt ends with anything other than Enter or a pick, LIPE and RIPE
				// are both left empty, the RIPE prompt is skipped and processing moves on to ROPE.
				bool noVoid = false;
				acPrEntOpt = (lipe != null) ? new PromptEntityOptions("\nPick LIPE offset line <" + lipe.Name + ":" + lipe.Description + ">") : new PromptEntityOptions("\nPick LIPE offset line");
				acPrEntOpt.AllowNone = true; acPrEntOpt.SetRejectMessage("\nPicked entity MUST be LINE, ARC or LWPOLYLINE!");
				acPrEntOpt.AddAllowedClass(typeof(Line), true); acPrEntOpt.AddAllowedClass(typeof(Arc), true); acPrEntOpt.AddAllowedClass(typeof(Polyline), true);
				acPrEntRes = docActive.Editor.GetEntity(acPrEntOpt);
				if (acPrEntRes.Status == PromptStatus.None) LIPE = lipe != null ? lipe.Name : "";
				else if (acPrEntRes.Status != PromptStatus.OK)
				{ LIPE = ""; noVoid = true; }
				else
				{
					Entity acEnt = (Curve)docTransaction.GetObject(acPrEntRes.ObjectId, OpenMode.ForRead);
					if (lstIds.FindIndex(x => acEnt.HasPersistentReactor(x)) == -1)
					{
						docActive.Editor.WriteMessage("\nSelected entity is no part of edgeline group!");
						return false;
					}
					else
					{
						docActive.Editor.WriteMessage("\nGroup: \"{0}\" - {1}", lstGrp[lstIds.FindIndex(x => acEnt.HasPersistentReactor(x))].Name, lstGrp[lstIds.FindIndex(x => acEnt.HasPersistentReactor(x))].Description);
					}
					LIPE = lstGrp[lstIds.FindIndex(x => acEnt.HasPersistentReactor(x))].Name;
				}

				if (noVoid) RIPE = "";
				else
				{
					acPrEntOpt = (ripe != null) ? new PromptEntityOptions("\nPick RIPE offset line <" + ripe.Name + ":" + ripe.Description + ">") : new PromptEntityOptions("\nPick RIPE offset line");
					acPrEntOpt.AllowNone = true; acPrEntOpt.SetRejectMessage("\nPicked entity MUST be LINE, ARC or LWPOLYLINE!");
					acPrEntOpt.AddAllowedClass(typeof(Line), true); acPrEntOpt.AddAllowedClass(typeof(Arc), true); acPrEntOpt.AddAllowedClass(typeof(Polyline), true);
					acPrEntRes = docActive.Editor.GetEntity(acPrEntOpt);
					if (acPrEntRes.Status == PromptStatus.None) RIPE = ripe != null ? ripe.Name : "";
					else if (acPrEntRes.Status != PromptStatus.OK) return false;
					else
					{
						Entity acEnt = (Curve)docTransaction.GetObject(acPrEntRes.ObjectId, OpenMode.ForRead);
						if (lstIds.FindIndex(x => acEnt.HasPersistentReactor(x)) == -1)
						{
							docActive.Editor.WriteMessage("\nSelected entity is no part of edgeline group!");
							return false;
						}
						else
						{
							docActive.Editor.WriteMessage("\nGroup: \"{0}\" - {1}", lstGrp[lstIds.FindIndex(x => acEnt.HasPersistentReactor(x))].Name, lstGrp[lstIds.FindIndex(x => acEnt.HasPersistentReactor(x))].Description);
						}
						RIPE = lstGrp[lstIds.FindIndex(x => acEnt.HasPersistentReactor(x))].Name;
					}
				}


				// ROPE always has a suggestion because rope is the highest offset group, which is
				// the same group as LOPE when only one group parsed.
				acPrEntOpt = new PromptEntityOptions("\nPick ROPE offset line <" + rope.Name + ":" + rope.Description + ">");
				acPrEntOpt.AllowNone = true; acPrEntOpt.SetRejectMessage("\nPicked entity MUST be LINE, ARC or LWPOLYLINE!");
				acPrEntOpt.AddAllowedClass(typeof(Line), true); acPrEntOpt.AddAllowedClass(typeof(Arc), true); acPrEntOpt.AddAllowedClass(typeof(Polyline), true);
				acPrEntRes = docActive.Editor.GetEntity(acPrEntOpt);
				if (acPrEntRes.Status == PromptStatus.None) ROPE = rope.Name;
				else if (acPrEntRes.Status != PromptStatus.OK) return false;
				else
				{
					Entity acEnt = (Curve)docTransaction.GetObject(acPrEntRes.ObjectId, OpenMode.ForRead);
					if (lstIds.FindIndex(x => acEnt.HasPersistentReactor(x)) == -1)
					{
						docActive.Editor.WriteMessage("\nSelected entity is no part of edgeline group!");
						return false;
					}
					else
					{
						docActive.Editor.WriteMessage("\nGroup: \"{0}\" - {1}", lstGrp[lstIds.FindIndex(x => acEnt.HasPersistentReactor(x))].Name, lstGrp[lstIds.FindIndex(x => acEnt.HasPersistentReactor(x))].Description);
					}
					ROPE = lstGrp[lstIds.FindIndex(x => acEnt.HasPersistentReactor(x))].Name;
				}

				}
				finally
				{
					// Runs on every return inside try, so the pick style is restored and the
					// read-only transaction is disposed even when the method returns false.
					Variable.Core.Application.SetSystemVariable("PICKSTYLE", pickstyle);
					docTransaction.Dispose();
				}
			}
			return true;
		}

	}
}
