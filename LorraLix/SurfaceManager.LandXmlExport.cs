/*
 * Handles the surface manager form's actions on TIN surfaces, each stored as a flat list of vertex
 * triples in an XRecord under the "ELRILOR_Surfaces" dictionary. It can merge two stored surfaces
 * into a new one, draw contour lines as a grouped set tagged with XData, and export a surface to a
 * LandXML file with numbered points and faces that carry neighbour indices. Most actions take the
 * surface name from the list box's selected item, and PopulateList refreshes that list after a
 * surface is created. Several menu and toolbar handlers only forward to other click handlers. The
 * remaining handlers shrink and fade the form when it loses activation and restore it when
 * reactivated, sharing _height and _changeSize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using System.Xml;
using BellaVan;
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace LorraLix
{
    public partial class SurfaceManager : System.Windows.Forms.Form
    {
        /// <summary>
        /// Merges the selected surface with the one picked in the overlap combo box and saves the
        /// result as a new named surface; it returns early if either selection is empty.
        /// </summary>
        private void combineSurfacesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;
            string sourcesurfacename = listBox1.SelectedItem.ToString();
            if (toolStripComboBoxOverlap.SelectedItem == null) return;
            string overlapsurfacename = toolStripComboBoxOverlap.SelectedItem.ToString();
            List<SurfaceCmd.facecrlist> FirstSurface = SurfaceCmd.GetSurfaceFromXRecord(sourcesurfacename);
            List<SurfaceCmd.facecrlist> SecondSurface = SurfaceCmd.GetSurfaceFromXRecord(overlapsurfacename);
            // The merge itself is done by SurfaceCmd.Overlap2Surfaces; this handler only reads
            // both inputs and stores the faces it returns.
            List<SurfaceCmd.facecrlist> CombinedSurface = SurfaceCmd.Overlap2Surfaces(FirstSurface, SecondSurface);
            List<TypedValue> Data = new List<TypedValue>();
            foreach (SurfaceCmd.facecrlist face in CombinedSurface)
            {
                // Each face is written as three consecutive points with group codes 10, 11 and 12.
                // ExportSurfaceToLandXml reads the record back in steps of three, so this per-face
                // order must be kept.
                Data.Add(new TypedValue(10, face.Vertex1));
                Data.Add(new TypedValue(11, face.Vertex2));
                Data.Add(new TypedValue(12, face.Vertex3));
            }
            ResultBuffer rb = new ResultBuffer(Data.ToArray());
            SelectDesignItem item = new SelectDesignItem("ELRILOR_Surfaces", true);
            item.Text = "Surface name:";
            // The name is read from the dialog on every outcome, but the record is written only
            // when the dialog returns OK.
            DialogResult result = Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(null, item, true);
            var itemname = item.strResult;
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                string name = itemname;
                // The dictionary is created if needed before writeXRecord runs, so the first saved
                // surface has a container to go into.
                BellaVan.NOD.CheckorCreateAppDictionary("ELRILOR_Surfaces");
                BellaVan.NOD.writeXRecord("ELRILOR_Surfaces", name, rb);
                rb.Dispose();
            }
            // The list is refreshed whether or not a surface was saved.
            PopulateList("");
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.Text = "Surface Manager: " + listBox1.SelectedItem.ToString();
        }

        /// <summary>
        /// Shows a wait cursor while the triangle faces are drawn, then restores the default
        /// cursor.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            showTriangleFacesToolStripMenuItem_Click(null, null);
            Cursor.Current = Cursors.Default;
        }

        private void encircleToolStripMenuItem_Click(object sender, EventArgs e)
        {
            borderToolStripMenuItem_Click_1(null, null);
        }

        private void createTINThroughTirangulationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SurfaceCmd.Btin();
            PopulateList("");
        }

        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            SurfaceCmd.Btin();
            PopulateList("");
        }

        /// <summary>
        /// Draws contour lines for the selected surface at the interval chosen in ContoursDlg, then
        /// gathers the new entities into one group that carries XData describing the contour range.
        /// </summary>
        private void createContoursIsolinesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The license check runs before the document is locked, so a failed check leaves
            // nothing to release.
            if (!BellaVan.LicenseManager.Instance.TestValid())
                return;
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = HostApplicationServices.WorkingDatabase;
            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // The document lock is needed because this form event writes to the drawing database.
            // It is released on the cancel path and otherwise in the finally block, so every later
            // exit unlocks the document.
            DocumentLock acLckDoc = doc.LockDocument();

            ContoursDlg dlg = new ContoursDlg();
            dlg.groupBox1.Visible = false;
            DialogResult res = dlg.ShowDialog();
            if (res == System.Windows.Forms.DialogResult.Cancel)
            {
                acLckDoc.Dispose();
                return;
            }

            try
            {
            List<Face> surface = new List<Face>();
            // PICKSTYLE is saved, set to 0 while the faces are built, and restored right after.
            var ss = Application.GetSystemVariable("PICKSTYLE");
            Application.SetSystemVariable("PICKSTYLE", 0);
            var name = listBox1.SelectedItem.ToString();
            List<SurfaceCmd.facecrlist> list = SurfaceCmd.GetSurfaceFromXRecord(name);
            // Each stored triple becomes an in-memory Face with all edge flags set to true; these
            // faces are never added to the database and only feed the elevation scan and the
            // contour routine.
            surface = list.Select(x => new { f = x, face = new Face(x.Vertex1, x.Vertex2, x.Vertex3, true, true, true, true) }).Select(c => c.face).ToList();
            Application.SetSystemVariable("PICKSTYLE", ss);

            // get contours parameters

            short colorindex = dlg.colorindex;
            int highlight = dlg.highlight;
            double step = dlg.step;
            bool splined = dlg.splined;
            // An empty layer name is passed when the dialog's default-layer option is off.
            string layer = dlg.defLayer ? dlg.layer : "";

            ed.WriteMessage("\nContours step: {0:f3}", step);

            // calculate min & max contour
            List<Face> surfl = surface.OrderBy(face => new[] { face.GetVertexAt(0).Z, face.GetVertexAt(1).Z, face.GetVertexAt(2).Z }.Min()).ToList();
            List<Face> surfh = surface.OrderBy(face => new[] { face.GetVertexAt(0).Z, face.GetVertexAt(1).Z, face.GetVertexAt(2).Z }.Max()).ToList();

            var minz = new[] { surfl.First().GetVertexAt(0).Z, surfl.First().GetVertexAt(1).Z, surfl.First().GetVertexAt(2).Z }.Min();
            var maxz = new[] { surfh.Last().GetVertexAt(0).Z, surfh.Last().GetVertexAt(1).Z, surfh.Last().GetVertexAt(2).Z }.Max();

            ed.WriteMessage("\nMin surface elevation = {0:f3}\tMax surface elevation = {1:f3}", minz, maxz);

            // The first contour is the next multiple of step strictly above minz, and the last is
            // the multiple at or below maxz. For example, minz 12.3, maxz 18.7 and step 0.5 give
            // 24.6 → 24 → 12.5 and 37.4 → 37 → 18.5. A minz of exactly 12.0 still starts at 12.5.
            // Floor rounds down, and step must be non-zero.
            var fCont = (Math.Floor(minz / step) + 1) * step;
            var lCont = Math.Floor(maxz / step) * step;

            ed.WriteMessage("\nFirst contour elevation = {0:f3}\tLast contour elevation = {1:f3}", fCont, lCont);

            Autodesk.AutoCAD.DatabaseServices.LineWeight lwt = LineWeight.ByLayer;
            // Maps the dialog's lineweight text to the enum value; any text not listed leaves the
            // initial ByLayer.
            switch (dlg.lwt)
            {
                case "ByLayer":
                    lwt = LineWeight.ByLayer;
                    break;
                case "Default":
                    lwt = LineWeight.ByLwDefault;
                    break;
                case "0.00 mm":
                    lwt = LineWeight.LineWeight000;
                    break;
                case "0.05 mm":
                    lwt = LineWeight.LineWeight005;
                    break;
                case "0.09 mm":
                    lwt = LineWeight.LineWeight009;
                    break;
                case "0.13 mm":
                    lwt = LineWeight.LineWeight013;
                    break;
                case "0.15 mm":
                    lwt = LineWeight.LineWeight015;
                    break;
                case "0.18 mm":
                    lwt = LineWeight.LineWeight018;
                    break;
                case "0.20 mm":
                    lwt = LineWeight.LineWeight020;
                    break;
                case "0.25 mm":
                    lwt = LineWeight.LineWeight025;
                    break;
                case "0.30 mm":
                    lwt = LineWeight.LineWeight030;
                    break;
                case "0.35 mm":
                    lwt = LineWeight.LineWeight035;
                    break;
                case "0.40 mm":
                    lwt = LineWeight.LineWeight040;
                    break;
                case "0.50 mm":
                    lwt = LineWeight.LineWeight050;
                    break;
                case "0.53 mm":
                    lwt = LineWeight.LineWeight053;
                    break;
                case "0.60 mm":
                    lwt = LineWeight.LineWeight060;
                    break;
                case "0.70 mm":
                    lwt = LineWeight.LineWeight070;
                    break;
                case "0.80 mm":
                    lwt = LineWeight.LineWeight080;
                    break;
                case "0.90 mm":
                    lwt = LineWeight.LineWeight090;
                    break;
                case "1.00 mm":
                    lwt = LineWeight.LineWeight100;
                    break;
                case "1.06 mm":
                    lwt = LineWeight.LineWeight106;
                    break;
                case "1.20 mm":
                    lwt = LineWeight.LineWeight120;
                    break;
                case "1.40 mm":
                    lwt = LineWeight.LineWeight140;
                    break;
                case "1.58 mm":
                    lwt = LineWeight.LineWeight158;
                    break;
                case "2.00 mm":
                    lwt = LineWeight.LineWeight200;
                    break;
                case "2.11 mm":
                    lwt = LineWeight.LineWeight211;
                    break;
            }

            // surfl, already sorted by lowest elevation, is passed with the contour range and
            // styling; the ObjectIds this returns are the entities placed in the group below.
            var isoids = SurfaceCmd.isolines(db, surfl, step, fCont, lCont, highlight, Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.None, colorindex), lwt, splined, layer);

            // The XData string records the range and step with three decimals; for example, a
            // first contour of 12.5, a last of 18.5 and a step of 0.5 give "12.500-18.500/0.500".
            TypedValue[] values = new TypedValue[]
            {
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, "CECS__Isolines"),
                new TypedValue((int)DxfCode.ExtendedDataAsciiString, string.Format("{0:F3}-{1:F3}/{2:F3}",fCont,lCont,step))
            };

            // The application name has to be in the RegApp table before XData that uses it is
            // assigned to an object, so this call must come before the group's XData is set.
            SurfaceCmd.AddRegAppTableRecord("CECS__Isolines");

            using (Transaction tr = doc.Database.TransactionManager.StartOpenCloseTransaction())
            {
                DBDictionary gd = (DBDictionary)tr.GetObject(doc.Database.GroupDictionaryId, OpenMode.ForWrite);
                // The group name encodes the step and highlight, for example
                // "CS__Isolines;Step=0.5;Highlight=5", and the group is created as selectable.
                Group group = new Group("CS__Isolines;Step=" + step.ToString() + ";Highlight=" + highlight.ToString(), true);
                // The "*" key asks the group dictionary for an anonymous entry. SetAt runs before
                // Append so that the group is already in the database when the contour ids are
                // added.
                gd.SetAt("*", group);
                group.Append(isoids);
                group.XData = new ResultBuffer(values);
                tr.AddNewlyCreatedDBObject(group, true);
                tr.Commit();
            }
            }
            finally
            {
                acLckDoc.Dispose();
            }
        }

        /// <summary>
        /// This handler and the next ones up to the rename item forward to other click handlers
        /// with null sender and arguments, so those targets must not depend on either value.
        /// </summary>
        private void surfaceReportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            convertToPointsToolStripMenuItem_Click(null, null);
        }

        private void displayTINToolStripMenuItem_Click(object sender, EventArgs e)
        {
            showTriangleFacesToolStripMenuItem_Click(null, null);

        }

        private void areaToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            areaToolStripMenuItem_Click(null, null);
        }

        private void deleteSurfaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            eraseToolStripMenuItem_Click(null, null);
        }

        private void renameToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            renameToolStripMenuItem_Click(null, null);
        }

        /// <summary>
        /// These pointer handlers on the form, its tool strip, menu strip and list box all call
        /// Focus, so the form takes focus as soon as the pointer is over any of them.
        /// </summary>
        private void SurfaceManager_MouseEnter(object sender, EventArgs e)
        {
            this.Focus();
        }

        private void SurfaceManager_MouseDown(object sender, MouseEventArgs e)
        {
            this.Focus();
        }

        private void SurfaceManager_MouseHover(object sender, EventArgs e)
        {
            this.Focus();
        }

        private void toolStrip1_MouseEnter(object sender, EventArgs e)
        {
            this.Focus();
        }

        private void listBox1_MouseEnter(object sender, EventArgs e)
        {
            this.Focus();
        }

        private void menuStrip1_MouseEnter(object sender, EventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Writes the selected surface to a LandXML file chosen by the user. It builds the whole
        /// XML tree in memory and saves it once at the end.
        /// </summary>
        private void exportToLandXMLToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem == null) return;
            var name = listBox1.SelectedItem.ToString();
            // The input string is built as "Surface:" followed by the name twice, separated by
            // colons; a surface named Pad gives "Surface:Pad:Pad".
            var input = "Surface:" + name + ":" + name;
            PromptSaveFileOptions op = new PromptSaveFileOptions("Save LandXML data");
            op.Filter = "LandXML data format file (*.xml)|*.xml";
            PromptFileNameResult fn = Application.DocumentManager.MdiActiveDocument.Editor.GetFileNameForSave(op);
            // Cancelling the save prompt returns before any XML is built.
            if (fn.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return;
            string file = fn.StringResult;
            Cursor.Current = Cursors.WaitCursor;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            XmlDocument xmlDoc = new XmlDocument();
            // The namespace and schema location are added as plain attributes on the LandXML root
            // element, after the UTF-8 declaration.
            XmlNode declarationNode = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDoc.AppendChild(declarationNode);
            XmlNode rootNode = xmlDoc.AppendChild(xmlDoc.CreateElement("LandXML"));
            XmlAttribute rootAttribute;
            rootAttribute = xmlDoc.CreateAttribute("xmlns");
            rootAttribute.Value = "http://www.landxml.org/schema/LandXML-1.1";
            rootNode.Attributes.Append(rootAttribute);
            rootAttribute = xmlDoc.CreateAttribute("xmlns:xsi");
            rootAttribute.Value = "http://www.w3.org/2001/XMLSchema-instance";
            rootNode.Attributes.Append(rootAttribute);
            rootAttribute = xmlDoc.CreateAttribute("xsi:schemaLocation");
            rootAttribute.Value = "http://www.landxml.org/schema/LandXML-1.1 http://www.landxml.org/schema/LandXML-1.1/LandXML-1.1.xsd";
            rootNode.Attributes.Append(rootAttribute);
            rootAttribute = xmlDoc.CreateAttribute("version");
            rootAttribute.Value = "1.2";
            rootNode.Attributes.Append(rootAttribute);
            rootAttribute = xmlDoc.CreateAttribute("date");
            // Date and time come from the local clock in the current culture's short formats.
            rootAttribute.Value = System.DateTime.Now.ToShortDateString();
            rootNode.Attributes.Append(rootAttribute);
            rootAttribute = xmlDoc.CreateAttribute("time");
            rootAttribute.Value = System.DateTime.Now.ToShortTimeString();
            rootNode.Attributes.Append(rootAttribute);
            // Units are written as fixed metric values, and no coordinates are converted, so
            // drawing units are written as metres.
            XmlNode unitNode = rootNode.AppendChild(xmlDoc.CreateElement("Units"));
            rootNode.AppendChild(unitNode);
            XmlNode metricNode = unitNode.AppendChild(xmlDoc.CreateElement("Metric"));
            XmlAttribute unitAttribute;
            unitAttribute = xmlDoc.CreateAttribute("linearUnit");
            unitAttribute.Value = "meter";
            metricNode.Attributes.Append(unitAttribute);
            unitAttribute = xmlDoc.CreateAttribute("areaUnit");
            unitAttribute.Value = "squareMeter";
            metricNode.Attributes.Append(unitAttribute);
            unitAttribute = xmlDoc.CreateAttribute("volumeUnit");
            unitAttribute.Value = "cubicMeter";
            metricNode.Attributes.Append(unitAttribute);
            XmlNode projectNode = rootNode.AppendChild(xmlDoc.CreateElement("Project"));
            XmlAttribute projectAttribute;
            projectAttribute = xmlDoc.CreateAttribute("name");
            // The project element is named after the active document's Name.
            projectAttribute.Value = doc.Name;
            projectNode.Attributes.Append(projectAttribute);
            // The Application element carries fixed metadata strings that do not depend on the
            // drawing.
            XmlNode appNode = rootNode.AppendChild(xmlDoc.CreateElement("Application"));
            XmlAttribute appAttribute;
            appAttribute = xmlDoc.CreateAttribute("name");
            appAttribute.Value = "CECS";
            appNode.Attributes.Append(appAttribute);
            appAttribute = xmlDoc.CreateAttribute("manufacturer");
            appAttribute.Value = "Northwind Engineering";
            appNode.Attributes.Append(appAttribute);
            appAttribute = xmlDoc.CreateAttribute("manufacturerURL");
            appAttribute.Value = "http://www.northwind-engineering.example";
            appNode.Attributes.Append(appAttribute);
            appAttribute = xmlDoc.CreateAttribute("desc");
            appAttribute.Value = "LandXML export of civil design data";
            appNode.Attributes.Append(appAttribute);
            appAttribute = xmlDoc.CreateAttribute("version");
            appAttribute.Value = "3.0";
            appNode.Attributes.Append(appAttribute);
            List<string> lines = new List<string>();
            // Substring(8) removes the eight-character "Surface:" prefix, so "Surface:Pad:Pad"
            // becomes "Pad:Pad". The list holds exactly this one entry, so one Surfaces element
            // with one Surface is written.
            var t = input.Substring(8);
            lines.Add(t);
            if (lines.Count > 0)
            {
                XmlNode parent = rootNode.AppendChild(xmlDoc.CreateElement("Surfaces"));
                foreach (var line in lines)
                {
                    // The first colon-separated part becomes the surface name and the second
                    // becomes the XRecord key; both equal the selected item here.
                    name = line.Split(':')[0];
                    var id = line.Split(':')[1];
                    XmlNode srfnode = ExportSurfaceToLandXml(id, name, parent, xmlDoc);
                }
            }
            // The file is written only after the whole tree is built.
            xmlDoc.Save(file);
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Appends one Surface element with a TIN definition to parent. It builds the Pnts list
        /// from the stored vertex triples and the Faces list with vertex ids and neighbour face
        /// numbers, and returns the new Surface node.
        /// </summary>
        static XmlNode ExportSurfaceToLandXml(string srf, string Name, XmlNode parent, XmlDocument xmlDoc)
        {
            XmlNode Node = parent.AppendChild(xmlDoc.CreateElement("Surface"));
            XmlAttribute Attribute;
            Attribute = xmlDoc.CreateAttribute("name");
            Attribute.Value = Name;
            Node.Attributes.Append(Attribute);
            XmlNode defNode = Node.AppendChild(xmlDoc.CreateElement("Definition"));
            XmlAttribute defAttribute;
            defAttribute = xmlDoc.CreateAttribute("surfType");
            defAttribute.Value = "TIN";
            defNode.Attributes.Append(defAttribute);
            XmlNode ptsNode = defNode.AppendChild(xmlDoc.CreateElement("Pnts"));
            XmlNode facesNode = defNode.AppendChild(xmlDoc.CreateElement("Faces"));
            TypedValue[] values;
            // The record is read as a flat array in which every three consecutive values are the
            // Point3d corners of one face, matching the layout the combine handler writes.
            values = BellaVan.NOD.getXRecord("ELRILOR_Surfaces", srf).AsArray();
            var points = new Dictionary<Point3d, int>();
            var pts1 = new List<Point3d>();
            int i = 1;
            // The first pass only gathers every corner of every face, including repeated ones.
            for (int j = 0; j < values.Length; j += 3)
            {
                var t1 = (Point3d)values[j].Value;
                var t2 = (Point3d)values[j + 1].Value;
                var t3 = (Point3d)values[j + 2].Value;
                pts1.Add(t1);
                pts1.Add(t2);
                pts1.Add(t3);
            }
            // Distinct removes repeated vertices so that corners shared by several faces get one
            // id. Ids are 1-based in order of first appearance; faces (A,B,C) and (B,D,C) give
            // A=1, B=2, C=3, D=4.
            pts1 = pts1.Distinct().ToList();
            i = 1;
            XmlNode pNode;
            foreach (var pt in pts1)
            {
                pNode = ptsNode.AppendChild(xmlDoc.CreateElement("P"));
                Attribute = xmlDoc.CreateAttribute("id");
                Attribute.Value = i.ToString();
                pNode.Attributes.Append(Attribute);
                // The point's text content comes from FendaDex.Point3dExtension.ToStr3d.
                pNode.InnerText = FendaDex.Point3dExtension.ToStr3d(pt);
                // points maps each vertex to its id, so faces can look up their corner ids later.
                // The list is already distinct, so Add meets no duplicate key here.
                points.Add(pt, i);
                i++;
            }
            // Edges are keyed by the value CsUtil.mid returns for their two end points. edgesdict
            // keeps the first face that produced each key, and dupdict keeps the second.
            var edgesdict = new Dictionary<Point3d, int>();
            var dupdict = new Dictionary<Point3d, int>();
            int k = 1;
            for (int j = 0; j < values.Length; j += 3)
            {
                var pt1 = (Point3d)values[j].Value;
                var pt2 = (Point3d)values[j + 1].Value;
                var pt3 = (Point3d)values[j + 2].Value;
                var e = 0;
                // Face numbers are 1-based: the triple at j = 0 is face 1, and the triple at j = 3
                // is face 2.
                var ind = j / 3 + 1;
                // A key not seen before is recorded with this face in edgesdict; a repeated key
                // goes to dupdict. A third face with the same key makes dupdict.Add throw, and
                // that exception is swallowed, so only the first two faces are kept for each key.
                if (!edgesdict.TryGetValue(CsUtil.mid(pt1, pt2), out e))
                {
                    edgesdict.Add(CsUtil.mid(pt1, pt2), ind);
                }
                else
                    try { dupdict.Add(CsUtil.mid(pt1, pt2), ind); } catch (System.Exception) { }
                if (!edgesdict.TryGetValue(CsUtil.mid(pt2, pt3), out e))
                {
                    edgesdict.Add(CsUtil.mid(pt2, pt3), ind);
                }
                else
                    try { dupdict.Add(CsUtil.mid(pt2, pt3), ind); } catch (System.Exception) { }
                if (!edgesdict.TryGetValue(CsUtil.mid(pt3, pt1), out e))
                {
                    edgesdict.Add(CsUtil.mid(pt3, pt1), ind);
                }
                else
                    try { dupdict.Add(CsUtil.mid(pt3, pt1), ind); } catch (System.Exception) { }
            }
            // The second pass finds each edge's neighbour. If dupdict holds this face, the
            // neighbour is the first face stored in edgesdict; if dupdict holds another face, that
            // face is the neighbour; if the key is not in dupdict, the edge belongs to one face
            // only and gets 0.
            for (int j = 0; j < values.Length; j += 3)
            {
                var pt1 = (Point3d)values[j].Value;
                var pt2 = (Point3d)values[j + 1].Value;
                var pt3 = (Point3d)values[j + 2].Value;
                var ind = j / 3 + 1;
                var f21 = 0;
                var f31 = 0;
                var f12 = 0;
                // Worked case: faces 1 and 2 share edge AB. Face 1 stored the key in edgesdict and
                // face 2 in dupdict, so for face 1 the dupdict value is 2, which differs from 1,
                // and 2 is written; for face 2 the value equals its own index, so edgesdict
                // supplies 1.
                if (dupdict.TryGetValue(CsUtil.mid(pt1, pt2), out f21))
                {
                    if (f21 == ind)
                        edgesdict.TryGetValue(CsUtil.mid(pt1, pt2), out f21);
                }
                else
                    f21 = 0;
                if (dupdict.TryGetValue(CsUtil.mid(pt2, pt3), out f31))
                {
                    if (f31 == ind)
                        edgesdict.TryGetValue(CsUtil.mid(pt2, pt3), out f31);
                }
                else
                    f31 = 0;
                if (dupdict.TryGetValue(CsUtil.mid(pt3, pt1), out f12))
                {
                    if (f12 == ind)
                        edgesdict.TryGetValue(CsUtil.mid(pt3, pt1), out f12);
                }
                else
                    f12 = 0;
                // Vertex ids are looked up in points; TryGetValue leaves 0 for a vertex that is
                // not found.
                int it1, it2, it3;
                points.TryGetValue(pt1, out it1);
                points.TryGetValue(pt2, out it2);
                points.TryGetValue(pt3, out it3);
                var fNode = facesNode.AppendChild(xmlDoc.CreateElement("F"));
                defAttribute = xmlDoc.CreateAttribute("n");
                // Neighbours are written in edge order 1-2, 2-3, 3-1, for example "2 0 0" when
                // only the first edge is shared.
                defAttribute.Value = f21.ToString() + " " + f31.ToString() + " " + f12.ToString();
                fNode.Attributes.Append(defAttribute);
                // The element's text holds the three 1-based vertex ids in stored corner order,
                // for example "2 4 3".
                fNode.InnerText = it1.ToString() + " " + it2.ToString() + " " + it3.ToString();
            }
            return Node;
        }

        /// <summary>
        /// _height remembers the full form height. It is updated on every resize except the one
        /// Deactivate triggers while _changeSize is false, and that skipped resize sets the flag
        /// back to true.
        /// </summary>
        private void SurfaceManager_SizeChanged(object sender, EventArgs e)
        {
            if (_changeSize)
            {
                _height = Size.Height;
            }
            else
                this._changeSize = true;
        }

        private void SurfaceManager_Activated(object sender, EventArgs e)
        {
            // Restores the remembered full height and full opacity when the form becomes active
            // again.
            this.Size = new System.Drawing.Size(this.Size.Width, _height);
            this.Opacity = 1;
        }

        /// <summary>
        /// Clearing _changeSize first keeps the shrink to 225 pixels from overwriting _height in
        /// the SizeChanged handler.
        /// </summary>
        private void SurfaceManager_Deactivate(object sender, EventArgs e)
        {
            this._changeSize = false;
            this.Size = new Size(this.Size.Width, 225);
            // Opacity is changed only while the form is not being disposed.
            if (!this.Disposing)
                this.Opacity = 0.35;
        }

        private void SurfaceManager_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Restores the full height so the form is left at its normal size when it closes.
            this.Size = new System.Drawing.Size(this.Size.Width, _height);
        }

        /// <summary>
        /// Disposes the designer components container when disposing managed resources, then lets
        /// the base form finish cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
