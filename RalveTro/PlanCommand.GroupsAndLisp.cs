/*
 * Provides AutoCAD commands and AutoLISP functions for several jobs: freezing chosen layers in the
 * viewports of chosen layouts, finding drawing groups by member, name or alignment, switching
 * point-monitor and modify handlers on and off, and returning alignment, profile, superelevation
 * and layer data to LISP as result buffers. The group helpers open and commit their own
 * transactions, yet return objects opened there, so each caller wraps the call in an outer
 * transaction and reads the result inside it. The tooltip flag in BellaVan.BellaVan is shared:
 * CecsToolTip flips it and CleanPointMonitor reads it to decide whether to re-attach the CDD
 * monitor. Commands that show dialogs read the chosen items back from the dialog objects after OK.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Internal;

using BellaVan;
using LorraLix;
using System.Runtime.CompilerServices;
using static Mono.Options.Option;
using Label = System.Windows.Forms.Label;
using Polyline = Autodesk.AutoCAD.DatabaseServices.Polyline;
using System.ComponentModel.Design;
#endregion

namespace RalveTro
{
	public partial class PlanCommand
	{
		/// <summary>
		/// Plane coefficients (0, 0, 1, 0) describe the plane z = 0, the horizontal XY plane.
		/// </summary>
		public static PlanarEntity horplane = new Plane(0d, 0d, 1d, 0d);
		public static bool FLOATING = true;
		public static double _ratio = 1d;
		public static Pane pane = new Pane();
		public static List<Drawable> _transientgraphics = null;
		public static List<Drawable> _slideLineList = null;
		public static double W = 0d;
		public static double Rmin = 0d;
		public static double Ipmin = 2.5;
		public static double Ipmax = 7d;
		public static List<string[]> _activehcl = new List<string[]>();
		public static Polyline _profOkvir = null;
		public static bool _StatOffsetMonitorActive = false;
		public static ObjectIdCollection _objIdCollection = new ObjectIdCollection();

		//*****************************************
		//	CECS Layer
		//*****************************************
		[CommandMethod("VPLAYFREEZE")]
		public static void FreezeLayersInViewport()
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			Autodesk.AutoCAD.DatabaseServices.Database dbase = doc.Database;
			Editor ed = doc.Editor;

			// The licence check runs before LAYOUTCREATEVIEWPORT is touched, so an early return
			// here leaves nothing to restore.
			if (BellaVan.LicenseManager.Instance.TestValid() == false)
				return;

			// LAYOUTCREATEVIEWPORT is set to 0 so that making each layout current later does not
			// add a default viewport to a layout that has none. The previous value is put back at the
			// end, and when the dialog is cancelled.
			object sysvar_state = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("LAYOUTCREATEVIEWPORT");
			Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("LAYOUTCREATEVIEWPORT", 0);

			List<string> Layouts = new List<string>();
			List<string> Layers = new List<string>();
			// This first pass only gathers the names shown in the dialog: every layer in the layer
			// table and every layout in the layout dictionary.
			using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = doc.Database.TransactionManager.StartTransaction())
			{
				DBDictionary layoutDic = trans.GetObject(doc.Database.LayoutDictionaryId, OpenMode.ForRead, false) as DBDictionary;
				ObjectIdCollection idsToRemove = new ObjectIdCollection();

				LayerTable lt = trans.GetObject(dbase.LayerTableId, OpenMode.ForRead) as LayerTable;
				foreach (ObjectId oid in lt)
				{
					LayerTableRecord ltr = trans.GetObject(oid, OpenMode.ForRead) as LayerTableRecord;
					Layers.Add(ltr.Name);
				}
				

				foreach (DBDictionaryEntry entry in layoutDic)
				{
					ObjectId layId = entry.Value;
					Layout lay = trans.GetObject(layId, OpenMode.ForRead) as Layout;
					ObjectIdCollection viewportIds = lay.GetViewports();
					foreach (ObjectId id in viewportIds)
					{
						Autodesk.AutoCAD.DatabaseServices.Viewport vp = trans.GetObject(id, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Viewport;
						vp.FreezeLayersInViewport(idsToRemove.GetEnumerator());
					}
					Layouts.Add(lay.LayoutName);
				}

				trans.Commit();
			}
			// Only the layer names are sorted; layouts stay in layout dictionary order.
			Layers.Sort();
			// After OK the dialog's _layouts and _layers hold the chosen names, and the second
			// transaction works from those names, not from ids.
			LayoutsLayers fl = new LayoutsLayers(Layouts, Layers);
			DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, fl, true);
			if (dr != DialogResult.OK)
			{
				Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("LAYOUTCREATEVIEWPORT", sysvar_state);
				return;
			}
		

			// This second pass maps the chosen layer names to layer ids, then freezes exactly
			// those layers in every viewport of each chosen layout.
			using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = doc.Database.TransactionManager.StartTransaction())
			{
				DBDictionary layoutDic = trans.GetObject(doc.Database.LayoutDictionaryId, OpenMode.ForRead, false) as DBDictionary;
				ObjectIdCollection idsToRemove = new ObjectIdCollection();

				

				LayerTable lt = trans.GetObject(dbase.LayerTableId, OpenMode.ForRead) as LayerTable;
				foreach (ObjectId oid in lt)
				{
					LayerTableRecord ltr = trans.GetObject(oid, OpenMode.ForRead) as LayerTableRecord;
					if (fl._layers.Contains(ltr.Name))
					{
						idsToRemove.Add(oid);
					}
				}

				foreach (DBDictionaryEntry entry in layoutDic)
				{
					ObjectId layId = entry.Value;
					Layout lay = trans.GetObject(layId, OpenMode.ForRead) as Layout;
					// Layouts that were not chosen are skipped, so their viewports keep their
					// current freeze state.
					if (!fl._layouts.Contains(lay.LayoutName))
						continue;

					Autodesk.AutoCAD.DatabaseServices.LayoutManager.Current.CurrentLayout = lay.LayoutName;
					
					ObjectIdCollection viewportIds = lay.GetViewports();
					foreach (ObjectId id in viewportIds)
					{
						Autodesk.AutoCAD.DatabaseServices.Viewport vp = trans.GetObject(id, OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.Viewport;
						vp.FreezeLayersInViewport(idsToRemove.GetEnumerator());
					}
				}

				trans.Commit();
			}
			// Reached only after the second transaction commits; the cancel path restores the
			// variable on its own.
			Autodesk.AutoCAD.ApplicationServices.Core.Application.SetSystemVariable("LAYOUTCREATEVIEWPORT", sysvar_state);
		}
		// LUDACLO
		[CommandMethod("ludaclo")]
		public void ClothoidJiggerCommand()
		{
			var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
			var ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

			// Start a transaction
			using (var tr = db.TransactionManager.StartTransaction())
			{
				// Select the base curve
				PromptEntityOptions peoCurve = new PromptEntityOptions("\nPick pline:");
				PromptEntityResult perCurve = ed.GetEntity(peoCurve);
				// Returning here leaves the using block without Commit, so the transaction is
				// aborted and nothing is changed.
				if (perCurve.Status != PromptStatus.OK)
					return;
				// The curve is opened for write in this transaction, and the same transaction is
				// handed to the jig, so whatever the jig changes is kept or lost with it.
				Entity baseCurve = (Entity)tr.GetObject(perCurve.ObjectId, OpenMode.ForWrite);

				ClothoidJig jig = new ClothoidJig(db, tr, baseCurve);

				// Execute the jig
				if (ClothoidJig.Jig())
				{
					
					
					
					ed.WriteMessage("\nJeeee2!");
				}

				// Commit the transaction
				tr.Commit();
			}
		}
		[CommandMethod("FINDGROUP?")]
		public static void FindGroup()
		{
			var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			var db = doc.Database;
			var ed = doc.Editor;

			// Prompt for a single object
			PromptEntityResult per;

			// Select an entity if one is not provided
			per = ed.GetEntity("\nSelect the entity to find the group");

			if (per.Status != PromptStatus.OK)
				return;

			// This outer transaction keeps the group returned by GetGroupForObjectId readable
			// while its Name is printed.
			using (var trans = db.TransactionManager.StartTransaction())
			{
				Group objGrp = GetGroupForObjectId(per.ObjectId);

				if (objGrp != null)
					ed.WriteMessage("Entity is part of " + objGrp.Name + " group\n");
				else
					ed.WriteMessage("Entity is Not part of any group\n");
				trans.Commit();
			}
		}

		// Returns the reference to the group if the given object is a part of any group. 
		// Returns null otherwise.
		public static Group GetGroupForObjectId(ObjectId oId)
		{
			var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			var db = doc.Database;
			var ed = doc.Editor;
			// The placeholder is always replaced, by the found group or by null at the end.
			Group objGrp = new Group();
			using (var trans = db.TransactionManager.StartTransaction())
			{
				// The cast assumes the id belongs to an entity; any other object type throws
				// InvalidCastException.
				Entity entity = (Entity)trans.GetObject(oId, OpenMode.ForRead);

				// Get the persistent reactor Ids and 
				// check whether any of them is a group Id
				ObjectIdCollection PersReactorIds = entity.GetPersistentReactorIds();
				bool groupfound = false;
				// A group lists itself as a persistent reactor on each member, which is how
				// membership is found. Other reactor objects are opened and ignored, and because
				// the loop does not stop, an entity in several groups returns the last group in
				// reactor order.
				foreach (ObjectId objId in PersReactorIds)
				{
					DBObject curObj = trans.GetObject(objId, OpenMode.ForRead);
					if (curObj is Group)
					{
						objGrp = curObj as Group;
						groupfound = true;
					}
				}

				// The entity is not a part of any group
				if (!groupfound)
				{
					objGrp = null;
				}

				trans.Commit();
			}

			// The returned Group was opened in the transaction above. It stays open only while a
			// transaction of the caller, around this call, is still open; callers read it inside one.
			return objGrp;
		}

		[CommandMethod("LISTGROUPS?")]
		public static void ListGroups()
		{
			var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			var db = doc.Database;
			var ed = doc.Editor;

			SelectDesignItem sei = new SelectDesignItem("ELRILOR_Alignments", false);
			
			DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, sei, true);
			if (dr != DialogResult.OK) return;

			string alignmentName = sei.strResult;

			// Same outer-transaction pattern as FindGroup, so the returned groups' names,
			// descriptions and xdata can be read.
			using (var trans = db.TransactionManager.StartTransaction())
			{
				// Passing "*" turns off the pave-edge filter, so every group whose description
				// contains the alignment name is listed.
				List<Group> grpList = GetGroupsForAlignment(alignmentName,"*");

				foreach (Group actGroup in grpList)
				{
					ed.WriteMessage("\nName: " + actGroup.Name + " Desc: " + actGroup.Description );
					// Only the ELRILOR_FeatureLine xdata is printed here. Groups without that xdata still
					// get their name and description listed.
					ResultBuffer rb = actGroup.GetXDataForApplication("ELRILOR_FeatureLine");

					if (rb != null)
					{
						TypedValue[] args = rb.AsArray();
						foreach (TypedValue arg in args)
						{
							// Each xdata item prints as its DXF type code and value; the
							// null-conditional keeps a null value from throwing.
							ed.WriteMessage("\n\tKey: " + arg.TypeCode.ToString() + " Value: " + arg.Value?.ToString() );

						}
					}
				
				}
				trans.Commit();
			}
			
		}

		// Returns the groups whose description contains the alignment name,
		// filtered by pave edge type unless the type is empty or "*"
		public static List<Group> GetGroupsForAlignment(string aliName,string type)
		{
			var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			var db = doc.Database;
			var ed = doc.Editor;
			List<Group> list = new List<Group>();
			using (var trans = db.TransactionManager.StartTransaction())
			{
				// Open the Group dictionary for read
				DBDictionary grpDic =
					(DBDictionary)trans.GetObject(
									db.GroupDictionaryId,
									OpenMode.ForRead);

				// Step through the Dbdictionary if it has any entries
				foreach (DBDictionaryEntry entry in grpDic)
				{
					string grpName = entry.Key;
					var grpId = entry.Value;
					Group grp = (Group)trans.GetObject(grpId, OpenMode.ForRead);
					string name = grp.Name;
					string desc = grp.Description;
					// This is a substring test, so alignment "A1" also matches a description that
					// holds "A10". An empty aliName matches every group, because Contains("") is
					// true.
					if (desc.Contains(aliName))
					{
						if (type != "" && type != "*")
						{
							ResultBuffer rb = grp.GetXDataForApplication("CS_PaveEdge");
							if (rb != null)
							{


								TypedValue[] args = rb.AsArray();
								// Keeps the group when any string item (DXF code 1000) in its
								// CS_PaveEdge xdata equals type exactly. The application-name item
								// has code 1001, so it never matches. Groups with no such xdata
								// are left out.
								if (args.ToList().FindIndex(x => x.TypeCode == 1000 && x.Value.ToString() == type) != -1)
								{
									list.Add(grp);
								}
							}

						}
						else
						{
							list.Add(grp);
						}

					}
				}

				// The returned groups were opened in this transaction. They stay open only while a
				// transaction of the caller, around this call, is still open; callers read them inside one.
				grpDic.Dispose();
				
				trans.Commit();
			}
			return list;
		}

		/// <summary>
		/// Looks a group up by exact, case-sensitive match on Group.Name and returns null when none
		/// matches. Returning from inside the using block disposes the transaction without Commit;
		/// only reads were made, so nothing is lost. The returned group is readable only while a
		/// transaction of the caller is open around this call.
		/// </summary>
		public static Group GetGroupForName(string Name)
		{
			var doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			var db = doc.Database;
			var ed = doc.Editor;
			using (var trans = db.TransactionManager.StartTransaction())
			{
				// Open the Group dictionary for read
				DBDictionary grpDic =
					(DBDictionary)trans.GetObject(
									db.GroupDictionaryId,
									OpenMode.ForRead);

				// Step through the Dbdictionary if it has any entries
				foreach(DBDictionaryEntry entry in grpDic)
				{
					string grpName = entry.Key;
					var grpId = entry.Value;
					Group grp = (Group)trans.GetObject(grpId, OpenMode.ForRead);
					string name = grp.Name;
					string desc = grp.Description;
					if (name == Name)
						return grp;
					// Groups whose name does not match are disposed at once; only the returned one
					// stays open.
					grp.Dispose();
								
				}

				

				trans.Commit();
			}
			return null;
		}
		public void CleanPointMonitor()
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

			// Detaches the station/offset monitor, then restores the CDD tooltip monitor only when
			// the tooltip flag that CecsToolTip toggles is on.
			doc.Editor.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);

			if (BellaVan.BellaVan._ToolTip)
				doc.Editor.PointMonitor += new PointMonitorEventHandler(AppExtension.ed_PointMonitorCDD);
			
		}
		public void AddSOPointMonitor()
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

			// Each call adds one more subscription; CleanPointMonitor or the PM- command removes
			// it again.
			doc.Editor.PointMonitor += new PointMonitorEventHandler(ed_PointMonitorStationOffset);

		}
		[CommandMethod("PM-")]
		public void CleanSOPointMonitor()
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

			doc.Editor.PointMonitor -= new PointMonitorEventHandler(ed_PointMonitorStationOffset);
		}
		[CommandMethod("COUNTMODIFYSTACK")]
		public void CountModifyEntities()
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

			doc.Editor.WriteMessage("\n {0} objects in modified entites stack!\n", AppExtension.objIds4Change.Count);
		}
		// dynamics
		[CommandMethod("CECSDYNAMIC")]
		public void TurnOnOffDynamic()
		{
			// Flips the flag first, then reports its new value.
			AppExtension._Dynamic = !AppExtension._Dynamic;
			Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			doc.Editor.WriteMessage("\nCECS DYNAMICS TURNED: ");

			if (!AppExtension._Dynamic)
				doc.Editor.WriteMessage("OFF\n");
			else 
				doc.Editor.WriteMessage("ON\n");
		}
		
		[LispFunction("SelectHCL")]
		public ResultBuffer SelectHCLFromDrawing(ResultBuffer args)
		{
			SelectDesignItem sei = new SelectDesignItem("ELRILOR_Alignments", false);
			string txt1 = "Select alignment";
			sei.Text = txt1;
			DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, sei, true);
			// Returning null hands nil back to the LISP caller when the dialog is cancelled.
			if (dr != DialogResult.OK) return null;
			string alignmentName = sei.strResult;
			List<string[]> listOfHCLData = GetHclFromXrecord(alignmentName);
			// Reads index 1 of the first row and index 2 of the last row. An empty list throws
			// ArgumentOutOfRangeException here, and text that is not a number throws
			// FormatException.
			double minS = double.Parse(listOfHCLData[0][1]);
			double maxS = double.Parse((listOfHCLData.Last())[2]);
			ResultBuffer rB = new ResultBuffer();

			// Codes 5016 and 5017 open and close a LISP list and 5005 marks a string, so each row
			// becomes its own sublist. For example, rows {"a","b","c"} and {"d","e","f"} return
			// (("a" "b" "c") ("d" "e" "f")).
			foreach (string[] tempArr in listOfHCLData)
			{
				rB.Add(new TypedValue(5016));
				foreach (string st in tempArr)
				{

					rB.Add(new TypedValue(5005, st));
				}
				rB.Add(new TypedValue(5017));
			}

			return rB;
		}

		


		[LispFunction("SelectProfile")]
		public ResultBuffer SelectProfileFromDrawing(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
		{

			SelectDesignItem sei = new SelectDesignItem("ELRILOR_ProfileAlignments", false);
			string txt1 = "Select profile alignment";
			sei.Text = txt1;
			DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, sei, true);
			if (dr != DialogResult.OK) return null;
			string profileName = sei.strResult;
			List<Double[]> listOfVCLData = BellaVan.BellaVan.GetVclFromProfileName(profileName);

			ResultBuffer rB = new ResultBuffer();

			// Each row's first three values become one point (code 1010), so the result is a flat
			// list of points in row order. Every row needs at least three entries.
			foreach (double[] tempArr in listOfVCLData)
			{
				Point3d tempPt = new Point3d(tempArr[0],tempArr[1],tempArr[2]);
				
				rB.Add(new TypedValue(1010,tempPt));

			}

			return rB;
		}

		[LispFunction("SelectSuperelevation")]
		public ResultBuffer SelectSuperelevationFromDrawing(ResultBuffer args)
		{
			SelectDesignItem sei = new SelectDesignItem("CECS_SuperelevationPattern", false);
			string txt1 = "Select superelevation pattern";
			sei.Text = txt1;
			DialogResult dr = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, sei, true);
			if (dr != DialogResult.OK) return null;
			string superName = sei.strResult;
			TypedValue[] tvArr = NOD.getXRecord("CECS_SuperelevationPattern", superName).AsArray();
			List<double> lstS = new List<double>(); //lista stationi uz ispunu
			List<double[]> lNeg = new List<double[]>();
			List<double[]> lPoz = new List<double[]>();
			// Every xrecord value is cast to Point3d, so any non-point item throws
			// InvalidCastException. Points are split by the sign of Z: Z < 0 goes to the first
			// group, Z > 0 to the second, and Z == 0 is dropped.
			foreach (TypedValue x in tvArr)
			{
				if (((Point3d)x.Value).Z < 0)
				{
					lNeg.Add(new double[] { ((Point3d)x.Value).X, ((Point3d)x.Value).Y });
					lstS.Add(((Point3d)x.Value).X);
				}
			}
			foreach (TypedValue x in tvArr)
			{
				if (((Point3d)x.Value).Z > 0)
				{
					lPoz.Add(new double[] { ((Point3d)x.Value).X, ((Point3d)x.Value).Y });
					lstS.Add(((Point3d)x.Value).X);
				}
			}
			// The result is two sublists, negative-Z points first, each point rebuilt as (X, Y, 0)
			// in xrecord order. For example, (0,2,-1), (50,3,1) and (100,-2,-1) give ((0 2 0) (100
			// -2 0)) ((50 3 0)).
			ResultBuffer rB = new ResultBuffer();
			rB.Add(new TypedValue(5016));
			foreach (double[] tempArr in lNeg)
			{
				Point3d tempPt = new Point3d(tempArr[0], tempArr[1],0);

				rB.Add(new TypedValue(1010, tempPt));

			}
            rB.Add(new TypedValue(5017));
            rB.Add(new TypedValue(5016));
            foreach (double[] tempArr in lPoz)
			{
				Point3d tempPt = new Point3d(tempArr[0], tempArr[1], 0);

				rB.Add(new TypedValue(1010, tempPt));

			}
            rB.Add(new TypedValue(5017));
            return rB;
		}
		[LispFunction("SelectLayers")]
		public ResultBuffer SelectLayers(ResultBuffer args)
		{


			Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			// The lock covers the modeless dialog, the prompts and the transaction below, and is
			// released just before returning.
			DocumentLock docLock = doc.LockDocument();
			ListaDlg lDlg = new ListaDlg();
			Autodesk.AutoCAD.ApplicationServices.Application.ShowModelessDialog(lDlg);
			Utils.SetFocusToDwgView();

			List<string> layers = new List<string>();
			// The first LISP argument, if any, is the text of the first prompt; with no arguments
			// that prompt is empty. Later prompts use the fixed message set in the loop.
			string txt1 = args!=null ? args.AsArray()[0].Value.ToString() : "";

			using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
			{
				PromptEntityOptions peo = new PromptEntityOptions(txt1);
				PromptEntityResult per = doc.Editor.GetEntity(peo);






				// Picking goes on until any status other than OK, such as Esc or an empty pick.
				// Each pick adds its entity's layer name, with no check for duplicates, so two
				// picks on layer "X" put "X" into the list twice.
				while (per.Status == PromptStatus.OK)
				{
					ObjectId AcPlLoopObjId = per.ObjectId;
					Entity AcPlLoopEnt =
						(Entity)tr.GetObject(
							AcPlLoopObjId,
							OpenMode.ForRead);

					lDlg.listBox1.Items.Add(AcPlLoopEnt.Layer);
					doc.Editor.WriteMessage("\nAdded \"" + AcPlLoopEnt.Layer + "\" layer");
					peo.Message = "\nPick entity for layers filter";

					per = doc.Editor.GetEntity(peo);
				}

				// The returned names are read back from the dialog's list box, in the order they
				// were added.
				foreach (object pod in lDlg.listBox1.Items)
				{ 
					layers.Add((string)pod);
				
				}




				tr.Commit();
			}
			lDlg.Close();
		



            ResultBuffer rB = new ResultBuffer();

			foreach (string layer in layers)
			{


				// Each layer name becomes one string item (code 1000), so LISP receives a flat
				// list of names.
				rB.Add(new TypedValue(1000, layer));

			}
			docLock.Dispose();

			return rB;

		}
		[LispFunction("CecsToolTip")]
		public ResultBuffer CecsToolTip(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			DocumentLock docLock = doc.LockDocument();

			BellaVan.BellaVan._ToolTip = !BellaVan.BellaVan._ToolTip;
			// The new state goes back to LISP as a 16-bit integer (code 1070): 1 when the tooltip
			// is now on, 0 when it is off.
			var _return = BellaVan.BellaVan._ToolTip ? 1 : 0;

			if (BellaVan.BellaVan._ToolTip)
			{
				doc.Editor.PointMonitor += new PointMonitorEventHandler(AppExtension.ed_PointMonitorCDD);
			}
			else doc.Editor.PointMonitor -= new PointMonitorEventHandler(AppExtension.ed_PointMonitorCDD);


			docLock.Dispose();
			ResultBuffer rB = new ResultBuffer();
			rB.Add(new TypedValue(1070,_return));
			return rB;
		}
		[CommandMethod("OBJMODIFY")]
		public void AttachObjectModifiedHandler()
		{
			Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

			// AppExtension.db_ObjectModified is static, so removing it before adding it means
			// running OBJMODIFY twice still leaves a single handler attached.
			doc.Database.ObjectModified -= new ObjectEventHandler(AppExtension.db_ObjectModified);
			doc.Database.ObjectModified += new ObjectEventHandler(AppExtension.db_ObjectModified);

		}

	}
}
