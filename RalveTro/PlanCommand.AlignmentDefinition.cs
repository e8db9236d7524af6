/*
 * Defines AutoCAD commands that build a horizontal alignment from drawing entities and export it
 * as LandXML. DEFINEALIGNMENT takes a seed entity, a beginning station and a selection, then
 * orders the selection through CSAlignment. It passes the result to
 * CSAlignment.WriteAlignmentToDict, whose non-empty return names the alignment, and runs a
 * tangency test. It then writes an XML file whose alignment body comes from
 * ExportAlignmentToLandXml. That exporter reads the stored records back, reopens each entity by
 * its handle inside one transaction, and emits Line, Curve or Spiral elements oriented by each
 * record's direction flag. ThreeArcCurveCalcParams locates where two groups' curves cross near a
 * point and feeds that crossing to an overload that computes three-arc geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.VisualStyles;
using System.Xml;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.Filters;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using BellaVan;
using Point3d = Autodesk.AutoCAD.Geometry.Point3d;
using Vector2d = Autodesk.AutoCAD.Geometry.Vector2d;


namespace RalveTro
{
	// This class is instantiated by AutoCAD for each document when
	// a command is called by the user the first time in the context
	// of a given document. In other words, non static data in this class
	// is implicitly per-document!
	public partial class PlanCommand
	{
		/// <summary>
		/// Collects, for every pair of entities from the two groups, the crossing nearest intPt,
		/// then keeps the overall nearest. That pair of curves and one point on each go to the
		/// lower overload along with r2.
		/// </summary>
		private static bool ThreeArcCurveCalcParams(Point3d intPt, Group g1, Group g2, double r2, out Point3d pt1,
			out Point3d pt4, out Point3d c1,  out Point3d c3, out Point3d pt2, out Point3d pt3, out Point3d c2 )
		{
			// Every output starts at the origin and stays there unless the inner overload sets it.
			// The result is false when the inner overload cannot place the curve.
			pt1=pt2=pt3=pt4=c1=c2=c3=Point3d.Origin;
			var ee = CSAlignment.GetGroupEntities(g1);
			var ei = CSAlignment.GetGroupEntities(g2);
			//Find nearest intersect to intPt
			List<Tuple<Point3d, Curve, Curve>> pl = new List<Tuple<Point3d, Curve, Curve>>();
			foreach (Entity e in ee)
			{
				foreach (Entity i in ei)
				{
					Point3dCollection ipts = new Point3dCollection();
					// OnBothOperands keeps only points lying on both entities themselves, not on
					// their extensions.
					e.IntersectWith(i, Intersect.OnBothOperands, ipts, IntPtr.Zero, IntPtr.Zero);
					if (ipts.Count != 0)
					{
						IEnumerable<Point3d> enumIpts = ipts.Cast<Point3d>();
						// A pair may cross several times, and only its crossing closest to intPt
						// is kept.
						Point3d iPt = enumIpts
							.OrderBy(x => x.Distance2d(intPt))
							.First();
						// Group entities must be curves, or these casts throw.
						pl.Add(new Tuple<Point3d, Curve, Curve>(iPt, (Curve) e, (Curve) i));
					}
				}
			}
			// With no crossings at all, r is null and false is returned.
			var r = pl.Count == 0 ? null : pl.OrderBy(x => x.Item1.Distance2d(intPt)).First();
			if (r == null) return false;
			var ipt = r.Item1;
			var c = r.Item2;
			var ctan = r.Item3;
			//Swap curves so that intPt is closer to c
			Point3d p1, p2;
			// The extended closest point to intPt is rotated 180 degrees about the crossing and
			// projected back onto c, giving a point on the far side. For example, on a line
			// through ipt, a point 5 units on one side becomes the point 5 units on the other.
			p1 = c.GetClosestPointTo(intPt, true);
			p1 = c.GetClosestPointTo(p1.RotateBy(Math.PI,Vector3d.ZAxis,ipt), true);
			
			// The same mirroring gives p2 on the second curve.
			p2 = ctan.GetClosestPointTo(intPt, true);
			p2 = ctan.GetClosestPointTo(p2.RotateBy(Math.PI,Vector3d.ZAxis,ipt), true);

			// The status from the overload is not inspected here, and only its success flag is
			// returned.
			if (!ThreeArcCurveCalcParams(c, ctan, p1, p2, r2, out pt1, out pt4, out c1, out c3, out pt2, out pt3, out c2, out short status)) return false;
			
			return true;
		}

		/// <summary>
		/// Shows the intersection dialog and, only when it closes with OK, resolves the four group
		/// names the form holds.
		/// </summary>
		[CommandMethod("INTERSECTIONDESIGN")]
		public static void IntersectionDesign()
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			RalveTro.IntersectionDesign IntDesForm = new RalveTro.IntersectionDesign();
			// A null owner is passed, and true keeps the dialog's size and position between
			// showings.
			System.Windows.Forms.DialogResult dRes = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, IntDesForm, true);
			if (dRes != System.Windows.Forms.DialogResult.OK) return;
			Group gLE1 = GetGroupForName(IntDesForm._LE1);
			Group gRE1 = GetGroupForName(IntDesForm._RE1);
			Group gLE2 = GetGroupForName(IntDesForm._LE2);
			Group gRE2 = GetGroupForName(IntDesForm._RE2);
		}

		//Export to landXml
		[CommandMethod("DEFINEALIGNMENT")]
		public static void DefHcl()
		{
			// An invalid license ends the command without any message.
			if (!LicenseManager.Instance.TestValid()) return;
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
			Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
			Database db = HostApplicationServices.WorkingDatabase;
			//O B J E C T   S E L E C T I O N
			PromptEntityOptions peo = new PromptEntityOptions("\nPick first alignment entity, closer to starting point");
			peo.SetRejectMessage("\nEntity must be LINE, LWPOLYLINE or ARC type!");
			// The true argument means exact class match, so subclasses of these types are
			// rejected.
			peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Line), true);
			peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Arc), true);
			peo.AddAllowedClass(typeof(Autodesk.AutoCAD.DatabaseServices.Polyline), true);
			PromptEntityResult per = ed.GetEntity(peo);
			if (per.Status != PromptStatus.OK)
				return;
			PromptDoubleOptions pdo = new PromptDoubleOptions("\nBeginning station:");
			// Pressing Enter accepts station 0.
			pdo.DefaultValue = 0;
			pdo.UseDefaultValue = true;
			PromptDoubleResult pdr = ed.GetDouble(pdo);
			if (pdr.Status != PromptStatus.OK)
				return;
			double staBeg = pdr.Value;
			// staEnd starts equal to staBeg and is advanced by OrderAlignment through ref, so
			// staEnd minus staBeg is the alignment length.
			double staEnd = staBeg;
			Point3d seedPoint = per.PickedPoint;
			Point3d inters = Point3d.Origin;
			Point3d insPt = Point3d.Origin;

			PromptSelectionOptions pso = new PromptSelectionOptions();
			// DXF code -4 brackets an OR group and code 0 tests the entity type, matching LINE,
			// LWPOLYLINE or ARC.
			TypedValue[] tvs = new TypedValue[]
			{
				new TypedValue(-4, "<OR"),
				new TypedValue(0, "LINE"),
				new TypedValue(0, "LWPOLYLINE"),
				new TypedValue(0, "ARC"),
				new TypedValue(-4, "OR>")
			};
			var psr = ed.SelectImplied();
			SelectionSet acSSet;
			// A pickfirst selection is used as is, without the type filter.
			if (psr.Value != null)
			{
				acSSet = psr.Value;
			}
			else
			{
				ed.WriteMessage("Select alignment entities, to define alignment...");
				psr = ed.GetSelection(new SelectionFilter(tvs));
				// If the prompted selection is cancelled or empty, the alignment falls back to the
				// seed entity alone.
				var r = psr.Status == PromptStatus.OK ? psr.Value : SelectionSet.FromObjectIds(new ObjectId[]{per.ObjectId});
				acSSet = r ;
			}
			
			ObjectIdCollection aridBlocks;
			// The seed entity and picked point tell OrderAlignment where the sequence starts.
			var finalArrSeq = CSAlignment.OrderAlignment(acSSet, per, db, seedPoint, out aridBlocks, ref staEnd);
			string retVal = CSAlignment.WriteAlignmentToDict(db, staBeg, aridBlocks, finalArrSeq, "Alignment_", true);
			//Tangency test
			if (retVal == "") return;
			List<Point3d> startPts = new List<Point3d>(); 
			var iso = CSAlignment.TestTangency(retVal, out startPts) ? "PASS!" : "FAIL!!!";
			// Placeholders follow argument order: with staBeg 100 and staEnd 350, Length prints
			// 250, Ending station 350 and Starting station 100.
			ed.WriteMessage("\nAlignment: "+retVal+"\nLength = {0}\nStarting station: {2}\nEnding station: {1}\nTangency test: {3}", staEnd - staBeg, staEnd, staBeg,iso);

			//Export alignment to XML
			//XML Document
			string fName = (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DWGPREFIX") + "Alignment_" + retVal + ".xml";
			XmlDocument doc1 = new XmlDocument();
			XmlNode node = doc1.CreateXmlDeclaration("1.0", "UTF-8", null);
			doc1.AppendChild(node);
			XmlNode lxml = doc1.AppendChild(doc1.CreateElement("LandXML"));
			XmlAttribute xmla = doc1.CreateAttribute("xmlns");
			xmla.Value = "http://www.landxml.org/schema/LandXML-1.1";
			lxml.Attributes.Append(xmla);
			xmla = doc1.CreateAttribute("xmlns:xsi");
			xmla.Value = "http://www.w3.org/2001/XMLSchema-instance";
			lxml.Attributes.Append(xmla);
			xmla = doc1.CreateAttribute("xsi:schemaLocation");
			xmla.Value = "http://www.landxml.org/schema/LandXML-1.1 http://www.landxml.org/schema/LandXML-1.1/LandXML-1.1.xsd";
			lxml.Attributes.Append(xmla);
			xmla = doc1.CreateAttribute("version");
			xmla.Value = "1.2";
			lxml.Attributes.Append(xmla);
			xmla = doc1.CreateAttribute("date");
			// Date and time use the current culture's short formats.
			xmla.Value = DateTime.Now.ToShortDateString();
			lxml.Attributes.Append(xmla);
			xmla = doc1.CreateAttribute("time");
			xmla.Value = DateTime.Now.ToShortTimeString();
			lxml.Attributes.Append(xmla);
			// Units are declared metric: meters, square meters and cubic meters.
			XmlNode unitsNode = lxml.AppendChild(doc1.CreateElement("Units"));
			lxml.AppendChild(unitsNode);
			XmlNode metric = unitsNode.AppendChild(doc1.CreateElement("Metric"));
			xmla = doc1.CreateAttribute("linearUnit");
			xmla.Value = "meter";
			metric.Attributes.Append(xmla);
			xmla = doc1.CreateAttribute("areaUnit");
			xmla.Value = "squareMeter";
			metric.Attributes.Append(xmla);
			xmla = doc1.CreateAttribute("volumeUnit");
			xmla.Value = "cubicMeter";
			metric.Attributes.Append(xmla);

			XmlNode project = lxml.AppendChild(doc1.CreateElement("Project"));
			xmla = doc1.CreateAttribute("name");
			// The project takes the document name.
			xmla.Value = doc.Name;
			project.Attributes.Append(xmla);

			XmlNode application = lxml.AppendChild(doc1.CreateElement("Application"));
			xmla = doc1.CreateAttribute("name");
			xmla.Value = "CECS";
			application.Attributes.Append(xmla);
			xmla = doc1.CreateAttribute("manufacturer");
			xmla.Value = "Contoso Design";
			application.Attributes.Append(xmla);
			xmla = doc1.CreateAttribute("manufacturerURL");
			xmla.Value = "http://www.contoso-design.example";
			application.Attributes.Append(xmla);
			xmla = doc1.CreateAttribute("desc");
			xmla.Value = "LandXML export of civil design data";
			application.Attributes.Append(xmla);
			xmla = doc1.CreateAttribute("version");
			xmla.Value = "3.0";
			application.Attributes.Append(xmla);

			List<string> hclRecords = new List<string>();
			// ExportAlignmentToLandXml appends one Alignment element under this container before
			// the whole document is saved.
			XmlNode alignments = lxml.AppendChild(doc1.CreateElement("Alignments"));
			ExportAlignmentToLandXml(retVal, retVal, alignments, doc1);
			doc1.Save(fName);
		}

		/// <summary>
		/// Each record from GetHclFromXrecord holds a hex handle, start station, end station and a
		/// direction flag where "F" means forward. ali selects the stored alignment and Name
		/// becomes the element's name attribute. At least one record is required, since the first
		/// and last are indexed directly.
		/// </summary>
		public static XmlNode ExportAlignmentToLandXml(string ali, string Name, XmlNode parent, XmlDocument xmlDoc)
		{
			Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

			XmlNode alig = parent.AppendChild(xmlDoc.CreateElement("Alignment"));
			XmlAttribute xmla = xmlDoc.CreateAttribute("name");
			xmla.Value = Name;
			alig.Attributes.Append(xmla);
			XmlNode coordGeom = alig.AppendChild(xmlDoc.CreateElement("CoordGeom"));
			List<string[]> hcl = PlanCommand.GetHclFromXrecord(ali);
			xmla = xmlDoc.CreateAttribute("staStart");
			xmla.Value = hcl[0][1];
			alig.Attributes.Append(xmla);
			xmla = xmlDoc.CreateAttribute("length");
			// Length is the last record's end station minus the first record's start station, for
			// example 512.3 - 0 = 512.3.
			xmla.Value = (double.Parse(hcl.Last()[2]) - double.Parse(hcl[0][1])).ToString();
			alig.Attributes.Append(xmla);

			// One transaction opens every entity for read and is committed after all elements are
			// written.
			using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
			{
				BlockTableRecord ms =
					(BlockTableRecord) tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForRead);
				foreach (string[] item in hcl)
				{
					string handleString = item[0];
					double staB = double.Parse(item[1]);
					double staE = double.Parse(item[2]);
					bool dir = item[3] == "F" ? true : false;
					
					// The stored handle is parsed as base 16, and the object id is looked up
					// without creating one.
					long num = Convert.ToInt64(handleString, 16);
					Handle eHandle = new Handle(num);
					ObjectId eId = doc.Database.GetObjectId(false, eHandle, 0);
					Entity ent= (Entity) tr.GetObject(
					   eId, OpenMode.ForRead);
					// Dispatch uses the exact runtime type name, so any other type adds no
					// element.
					switch (ent.GetType().ToString())
					{
						//Line
						case "Autodesk.AutoCAD.DatabaseServices.Line":
							
							Autodesk.AutoCAD.DatabaseServices.Line line = (Autodesk.AutoCAD.DatabaseServices.Line) ent;
							Point3d st = line.StartPoint;
							Point3d postSt = line.EndPoint;
							// For reverse records, start and end are swapped so the geometry runs
							// in alignment direction.
							if (!dir)
							{
								postSt = st;
								st = line.EndPoint;
							}

							XmlNode ln = coordGeom.AppendChild(xmlDoc.CreateElement("Line"));
							xmla = xmlDoc.CreateAttribute("length");
							xmla.Value = line.Length.ToString();
							ln.Attributes.Append(xmla);
							xmla = xmlDoc.CreateAttribute("dir");
							// CsUtil.angle's radians are written as degrees, for example pi/2
							// becomes 90.
							xmla.Value = (CsUtil.angle(st, postSt) * 180.0 / Math.PI).ToString();
							ln.Attributes.Append(xmla);
							//LandXML start
							XmlNode slng = ln.AppendChild(xmlDoc.CreateElement("Start"));
							slng.InnerText = st.ToStr();
							//LandXML end
							slng = ln.AppendChild(xmlDoc.CreateElement("End"));
							slng.InnerText = postSt.ToStr();

							break;
						case "Autodesk.AutoCAD.DatabaseServices.Arc":
							
							Arc arc = (Autodesk.AutoCAD.DatabaseServices.Arc) ent;
							st = arc.StartPoint;
							postSt = arc.EndPoint;
							if (!dir)
							{
								postSt = st;
								st = arc.EndPoint;
							}

							XmlNode arcN = coordGeom.AppendChild(xmlDoc.CreateElement("Curve"));
							xmla = xmlDoc.CreateAttribute("length");
							xmla.Value = arc.Length.ToString();
							arcN.Attributes.Append(xmla);
							xmla = xmlDoc.CreateAttribute("radius");
							xmla.Value = arc.Radius.ToString();
							arcN.Attributes.Append(xmla);
							xmla = xmlDoc.CreateAttribute("rot");
							// AutoCAD arcs run counter-clockwise from start to end, so a reversed
							// arc is written clockwise.
							xmla.Value = !dir ? "cw" : "ccw";
							arcN.Attributes.Append(xmla);
							XmlNode star = arcN.AppendChild(xmlDoc.CreateElement("Start"));
							star.InnerText = st.ToStr();
							XmlNode centr = arcN.AppendChild(xmlDoc.CreateElement("Center"));
							centr.InnerText = arc.Center.ToStr();
							XmlNode end = arcN.AppendChild(xmlDoc.CreateElement("End"));
							end.InnerText = postSt.ToStr();
							break;
						case "Autodesk.AutoCAD.DatabaseServices.Polyline":
							Polyline pol = (Autodesk.AutoCAD.DatabaseServices.Polyline) ent;
							// The spiral parameters come from the polyline's DUCKPLAN XData. A
							// polyline without that XData is skipped.
							if (pol.GetXDataForApplication("DUCKPLAN") == null) break;
							// The clothoid is rebuilt from the DUCKPLAN XData values and the start
							// point projected onto the plane z = 0.
							Clothoid cl = new Clothoid(pol.GetXDataForApplication("DUCKPLAN").AsArray(),
								pol.StartPoint.Convert2d(new Plane(0, 0, 1, 0)));

							st = pol.StartPoint;
							postSt = pol.EndPoint;
							if (!dir)
							{
								postSt = st;
								st = pol.EndPoint;
							}

							XmlNode spr = coordGeom.AppendChild(xmlDoc.CreateElement("Spiral"));
							xmla = xmlDoc.CreateAttribute("length");
							// Spiral length uses A squared = R times L, so A = 100 and R = 200
							// give 50. With R0 = 400 the partial length is 50 - 25 = 25.
							xmla.Value = cl.R0 == 0
								? (cl.A * cl.A / cl.R).ToString()
								: (cl.A * cl.A / cl.R - cl.A * cl.A / cl.R0).ToString();
							spr.Attributes.Append(xmla);
							xmla = xmlDoc.CreateAttribute("rot");
							// A positive A means clockwise, and reversing the traversal flips it.
							string rot = cl.A > 0 ? "cw" : "ccw";
							if (!dir)
							{
								rot = rot == "ccw" ? "cw" : "ccw";
							}

							xmla.Value = rot;
							spr.Attributes.Append(xmla);
							// R0 of zero is an infinite start radius, written "INF". Reversal
							// swaps the start and end radii.
							string radSt = cl.R0 == 0 ? "INF" : cl.R0.ToString();
							string radEnd = cl.R.ToString();
							if (!dir)
							{
								radSt = cl.R.ToString();
								radEnd = cl.R0 == 0 ? "INF" : cl.R0.ToString();
							}

							xmla = xmlDoc.CreateAttribute("radiusStart");
							xmla.Value = radSt;
							spr.Attributes.Append(xmla);
							xmla = xmlDoc.CreateAttribute("radiusEnd");
							xmla.Value = radEnd;
							spr.Attributes.Append(xmla);
							xmla = xmlDoc.CreateAttribute("spiType");
							xmla.Value = "clothoid";
							spr.Attributes.Append(xmla);
							XmlNode sts = spr.AppendChild(xmlDoc.CreateElement("Start"));
							sts.InnerText = st.ToStr();
							Point3d pI;
							// The PI is where the tangent at Ppk meets the line through Kpk
							// perpendicular to the Kpk-to-center direction, which is the tangent
							// at the end.
							Point2d ip = cl.Ppk;
							Point2d ii = cl.Ppk + cl.Tang;
							Point2d jj = cl.Kpk;
							Point2d jjj = cl.Center.RotateBy(Math.PI / 2.0, cl.Kpk);
							pI = CsUtil.inters2d(ip, ii, jj, jjj, false).Value;
							//if hClothoid has nonzero initial radius then make regular equation for x
							if (cl.R0 != 0)
							{
								//Step 2. Find angle beteen line start and pI
								double ang = CsUtil.angle(st, pI);
								double pIx;
								double pIy;
								// An auxiliary clothoid with the same A, running from infinite
								// radius down to R0, gives through Tauangle the tangent angle
								// already turned at R0. The start tangent is rotated by that
								// angle, with sign set by A, before being intersected again.
								Clothoid po = new Clothoid(cl.A, 0, cl.R0, Point2d.Origin, Vector2d.XAxis);
								pIx = po.X;
								pIy = po.Y;
								double tau = po.Tauangle;

								//Here too @ x is calculated according to A, where A > 0 , so need another +-(tauAngle) angle, depending on Direction
								//Step 4. Calculate angle for pI position from derivative of spiral at start point
								pI = cl.A < 0
									? CsUtil.inters2d(
										cl.Ppk,
										cl.Ppk + cl.Tang.RotateBy(tau),
										cl.Kpk,
										cl.Center.RotateBy(Math.PI / 2.0, cl.Kpk),
										false)
									.Value
									: CsUtil.inters2d(
										cl.Ppk,
										cl.Ppk + cl.Tang.RotateBy(-1 * tau),
										cl.Kpk,
										cl.Center.RotateBy(Math.PI / 2.0, cl.Kpk),
										false)
									.Value;
							}

							// The PI is written between Start and End.
							XmlNode pin = spr.AppendChild(xmlDoc.CreateElement("PI"));
							pin.InnerText = pI.ToStr();
							XmlNode ens = spr.AppendChild(xmlDoc.CreateElement("End"));
							ens.InnerText = postSt.ToStr();
							break;
					}
				}

				tr.Commit();
			}

			// The appended Alignment node is returned to the caller.
			return alig;
		}
	}
}
