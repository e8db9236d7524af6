using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices;

namespace FendaDex
{
    public partial class MyCommands
    {
        /// <summary>
        /// Writes the checked "Kind:label:key" entries of the export dialog to a LandXML file, with
        /// the header PlanCommand's alignment export writes. Surfaces and alignments go under
        /// Surfaces and Alignments; a profile, profile alignment or superelevation goes into the
        /// exported alignment whose label starts its label, named by the rest of it (the import
        /// stores them as "alignment.name"), and is left out when there is none. Point groups
        /// have no exporter and are left out.
        /// </summary>
        public static void ExportLandXmlData(List<string> selection, string path)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlNode Add(XmlNode parent, string name, params string[] attributes)
            {
                XmlNode node = parent.AppendChild(xmlDoc.CreateElement(name));
                for (int i = 0; i < attributes.Length; i += 2)
                {
                    XmlAttribute xmla = xmlDoc.CreateAttribute(attributes[i]);
                    xmla.Value = attributes[i + 1];
                    node.Attributes.Append(xmla);
                }
                return node;
            }
            XmlNode lxml = Add(xmlDoc, "LandXML", "xmlns", "http://www.landxml.org/schema/LandXML-1.1",
                "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance",
                "xsi:schemaLocation", "http://www.landxml.org/schema/LandXML-1.1 http://www.landxml.org/schema/LandXML-1.1/LandXML-1.1.xsd",
                "version", "1.2", "date", System.DateTime.Now.ToShortDateString(), "time", System.DateTime.Now.ToShortTimeString());
            Add(Add(lxml, "Units"), "Metric", "linearUnit", "meter", "areaUnit", "squareMeter", "volumeUnit", "cubicMeter");
            Add(lxml, "Project", "name", doc.Name);
            Add(lxml, "Application", "name", "CECS", "manufacturer", "Contoso Design", "manufacturerURL", "http://www.contoso-design.example",
                "desc", "LandXML export of civil design data", "version", "3.0");

            List<string[]> entries = selection.Select(s => s.Split(':')).ToList();
            XmlNode surfaces = entries.Any(e => e[0] == "Surface") ? Add(lxml, "Surfaces") : null;
            XmlNode alignments = entries.Any(e => e[0] == "Alignment") ? Add(lxml, "Alignments") : null;
            Dictionary<string, XmlNode> aligned = new Dictionary<string, XmlNode>();
            foreach (string[] e in entries)
            {
                if (e[0] == "Surface") ExportSurfaceToLandXml(e[2], e[1], surfaces, xmlDoc);
                if (e[0] == "Alignment") aligned[e[1]] = ExportAlignmentToLandXml(e[2], e[1], alignments, xmlDoc);
            }
            foreach (string[] e in entries)
            {
                string owner = aligned.Keys.Where(a => e[1].StartsWith(a)).OrderByDescending(a => a.Length).FirstOrDefault();
                if (owner == null) continue;
                string name = e[1].Substring(owner.Length).TrimStart('.');
                if (e[0] == "Profile") ExportTerrainlineToLandXml(e[2], name, aligned[owner], xmlDoc);
                if (e[0] == "ProfileAlignment") ExportProfileAlignmentToLandXml(e[2], name, aligned[owner], xmlDoc);
                if (e[0] == "Superelevation") ExportSuperelevationToLandXml(e[2], name, aligned[owner], xmlDoc);
            }
            xmlDoc.Save(path);
        }
    }
}
