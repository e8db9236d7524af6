/*
 * Builds a KML document in memory with XmlDocument and saves it as doc.kml inside a package folder
 * derived from a drawing file path. The constructor stores that path, and WriteKMLData builds the
 * whole tree in one pass: the kml root with its namespace declarations, an Alignments folder, a
 * Document holding named line, polygon and icon styles plus one icon style per file in the
 * package's files subfolder, an alignment placemark, and an Accidents folder. Just before saving,
 * the method prompts in the active AutoCAD document's editor; cancelling there drops the tree and
 * nothing is written.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BellaVan
{
    class KMLHandler
    {
        /// <summary>
        /// Only the directory and the name without extension are read from this path, so for
        /// C:\proj\road.dwg every location used below sits under C:\proj\roadpkg.
        /// </summary>
        public string _fileName { get; set; }
        public KMLHandler(string fname)
        {
            _fileName = fname;
        }
        /// <summary>
        /// Nothing touches disk until the final Save, so an exception thrown while the tree is
        /// being built leaves no doc.kml behind.
        /// </summary>
        public void WriteKMLData(List<Entity>ents)
        {
            XmlDocument doc = new XmlDocument();

            // The declaration is appended before the root element so that it is written first;
            // XmlDocument allows only one root element, and the declaration does not count as one.
            XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(docNode);

            // Besides the default KML 2.2 namespace, the root declares gx, kml and atom prefixes,
            // but every element created below is unprefixed.
            XmlNode kmlNode = doc.AppendChild(doc.CreateElement("kml"));
            XmlAttribute attr = doc.CreateAttribute("xmlns");
            attr.Value = "http://www.opengis.net/kml/2.2";
            kmlNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("xmlns:gx");
            attr.Value = "http://www.google.com/kml/ext/2.2";
            kmlNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("xmlns:kml");
            attr.Value = "http://www.opengis.net/kml/2.2";
            kmlNode.Attributes.Append(attr);

            attr = doc.CreateAttribute("xmlns:atom");
            attr.Value = "http://www.w3.org/2005/Atom";
            kmlNode.Attributes.Append(attr);

            // This Alignments folder holds only its name; it, the Document and the later Accidents
            // folder are siblings directly under kml.
            XmlNode folderNode = kmlNode.AppendChild(doc.CreateElement("Folder"));
            XmlNode name = folderNode.AppendChild(doc.CreateElement("name"));
            name.InnerText = "Alignments";

            XmlNode documentNode = kmlNode.AppendChild(doc.CreateElement("Document"));
            name = documentNode.AppendChild(doc.CreateElement("name"));
            name.InnerText = "XXX roadway";

            #region Style

            // Each Style gets an id that a placemark can reference as "#id" through styleUrl, as
            // the alignment placemark does with #styleAlignment. KML colors are aabbggrr hex, so
            // FF0000FF means alpha FF, blue 00, green 00, red FF: opaque red. Width is the line
            // width in pixels.
            XmlNode style = documentNode.AppendChild(doc.CreateElement("Style"));
            attr = doc.CreateAttribute("id");
            attr.Value = "styleAlignment";
            style.Attributes.Append(attr);
            XmlNode lineStyle = style.AppendChild(doc.CreateElement("LineStyle"));
            XmlNode color = lineStyle.AppendChild(doc.CreateElement("color"));
            color.InnerText = "FF0000FF";
            XmlNode width = lineStyle.AppendChild(doc.CreateElement("width"));
            width.InnerText = "5";

            style = documentNode.AppendChild(doc.CreateElement("Style"));
            attr = doc.CreateAttribute("id");
            attr.Value = "styleRoadEdge";
            style.Attributes.Append(attr);
            lineStyle = style.AppendChild(doc.CreateElement("LineStyle"));
            color = lineStyle.AppendChild(doc.CreateElement("color"));
            // By the same aabbggrr order, FF7896F0 is opaque with blue 78, green 96 and red F0.
            color.InnerText = "FF7896F0";
            width = lineStyle.AppendChild(doc.CreateElement("width"));
            width.InnerText = "5";

            style = documentNode.AppendChild(doc.CreateElement("Style"));
            attr = doc.CreateAttribute("id");
            attr.Value = "stylePropust";
            style.Attributes.Append(attr);
            lineStyle = style.AppendChild(doc.CreateElement("LineStyle"));
            color = lineStyle.AppendChild(doc.CreateElement("color"));
            color.InnerText = "FF781414";
            width = lineStyle.AppendChild(doc.CreateElement("width"));
            width.InnerText = "7";

            style = documentNode.AppendChild(doc.CreateElement("Style"));
            attr = doc.CreateAttribute("id");
            attr.Value = "styleKanal";
            style.Attributes.Append(attr);
            lineStyle = style.AppendChild(doc.CreateElement("LineStyle"));
            color = lineStyle.AppendChild(doc.CreateElement("color"));
            color.InnerText = "FFF09614";
            width = lineStyle.AppendChild(doc.CreateElement("width"));
            width.InnerText = "5";

            style = documentNode.AppendChild(doc.CreateElement("Style"));
            attr = doc.CreateAttribute("id");
            attr.Value = "styleMost";
            style.Attributes.Append(attr);
            lineStyle = style.AppendChild(doc.CreateElement("LineStyle"));
            color = lineStyle.AppendChild(doc.CreateElement("color"));
            color.InnerText = "FF14F0FF";
            width = lineStyle.AppendChild(doc.CreateElement("width"));
            width.InnerText = "7";

            style = documentNode.AppendChild(doc.CreateElement("Style"));
            attr = doc.CreateAttribute("id");
            attr.Value = "styleBankina";
            style.Attributes.Append(attr);
            lineStyle = style.AppendChild(doc.CreateElement("LineStyle"));
            color = lineStyle.AppendChild(doc.CreateElement("color"));
            color.InnerText = "FF143C14";
            width = lineStyle.AppendChild(doc.CreateElement("width"));
            width.InnerText = "6";

            style = documentNode.AppendChild(doc.CreateElement("Style"));
            attr = doc.CreateAttribute("id");
            attr.Value = "styleNasip";
            style.Attributes.Append(attr);
            lineStyle = style.AppendChild(doc.CreateElement("LineStyle"));
            color = lineStyle.AppendChild(doc.CreateElement("color"));
            color.InnerText = "FF147846";
            width = lineStyle.AppendChild(doc.CreateElement("width"));
            width.InnerText = "4";

            style = documentNode.AppendChild(doc.CreateElement("Style"));
            attr = doc.CreateAttribute("id");
            attr.Value = "styleOgrada";
            style.Attributes.Append(attr);
            lineStyle = style.AppendChild(doc.CreateElement("LineStyle"));
            color = lineStyle.AppendChild(doc.CreateElement("color"));
            color.InnerText = "FFF0F0F0";
            width = lineStyle.AppendChild(doc.CreateElement("width"));
            width.InnerText = "4";

            style = documentNode.AppendChild(doc.CreateElement("Style"));
            attr = doc.CreateAttribute("id");
            attr.Value = "stylePrilaz";
            style.Attributes.Append(attr);
            lineStyle = style.AppendChild(doc.CreateElement("LineStyle"));
            color = lineStyle.AppendChild(doc.CreateElement("color"));
            color.InnerText = "FF147CFF";
            width = lineStyle.AppendChild(doc.CreateElement("width"));
            width.InnerText = "6";

            // Pavement is styled as a polygon fill rather than a line: 41DCDCDC has alpha 0x41 (65
            // of 255, about a quarter opaque) over light grey, and colorMode normal keeps that
            // fixed color instead of a random one.
            style = documentNode.AppendChild(doc.CreateElement("Style"));
            attr = doc.CreateAttribute("id");
            attr.Value = "stylePavement";
            style.Attributes.Append(attr);
            XmlNode polyStyle = style.AppendChild(doc.CreateElement("PolyStyle"));
            XmlNode color2 = polyStyle.AppendChild(doc.CreateElement("color"));
            color2.InnerText = "41DCDCDC";
            XmlNode colorMode = polyStyle.AppendChild(doc.CreateElement("colorMode"));
            colorMode.InnerText = "normal";

            // An icon style with scale 1 and its own label color, written in the same aabbggrr
            // order as the line colors.
            style = documentNode.AppendChild(doc.CreateElement("Style"));
            attr = doc.CreateAttribute("id");
            attr.Value = "styleVSS";
            style.Attributes.Append(attr);
            XmlNode iconStyle = style.AppendChild(doc.CreateElement("IconStyle"));
            XmlNode iconStyleScale = iconStyle.AppendChild(doc.CreateElement("scale"));
            iconStyleScale.InnerText = "1";
            XmlNode labelStyle = style.AppendChild(doc.CreateElement("LabelStyle"));
            XmlNode labelStyleColor = labelStyle.AppendChild(doc.CreateElement("color"));
            labelStyleColor.InnerText = "522478FF";

            //styles for photos
            foreach (var picture in System.IO.Directory.GetFiles(Path.GetDirectoryName(_fileName) + "\\" + Path.GetFileNameWithoutExtension(_fileName) + "pkg" + "\\" + "files"))
            {
                // The files come from <drawing folder>\<drawing name>pkg\files; Directory.GetFiles
                // throws DirectoryNotFoundException if that folder is missing, and it guarantees
                // no order. Each id drops the first five characters of the file name: photo123.jpg
                // gives photo123, then 123, so the id is style123. A name of exactly five
                // characters yields plain style, and a shorter name makes Substring throw
                // ArgumentOutOfRangeException. Two files that differ only in extension produce two
                // styles with the same id.
                string str = Path.GetFileNameWithoutExtension(picture);
                style = documentNode.AppendChild(doc.CreateElement("Style"));
                attr = doc.CreateAttribute("id");
                attr.Value = "style" + str.Substring(5);
                style.Attributes.Append(attr);
                iconStyle = style.AppendChild(doc.CreateElement("IconStyle"));
                iconStyleScale = iconStyle.AppendChild(doc.CreateElement("scale"));
                iconStyleScale.InnerText = "1";
                labelStyle = style.AppendChild(doc.CreateElement("LabelStyle"));
                labelStyleColor = labelStyle.AppendChild(doc.CreateElement("color"));
                labelStyleColor.InnerText = "FF250025";
            }
            #endregion

            // The placemark is appended after all the styles, and its styleUrl points to the first
            // style by its id with a leading #.
            XmlNode placemark = documentNode.AppendChild(doc.CreateElement("Placemark"));
            name = placemark.AppendChild(doc.CreateElement("name"));
            name.InnerText = "Osovina deonice: XXX";
            XmlNode styleUrl = placemark.AppendChild(doc.CreateElement("styleUrl"));
            styleUrl.InnerText = "#styleAlignment";

            //Accidents
            folderNode = kmlNode.AppendChild(doc.CreateElement("Folder"));
            // A second top-level folder, added after Document and containing only its name.
            name = folderNode.AppendChild(doc.CreateElement("name"));
            name.InnerText = "Accidents";

            // The prompt appears on the command line of whichever drawing is active when this
            // runs. Any status other than OK, such as pressing Esc, returns here, so the finished
            // tree is discarded without saving.
            PromptStringOptions opts = new PromptStringOptions("\nName:");
            PromptResult res = Application.DocumentManager.MdiActiveDocument.Editor.GetString(opts);
            if (res.Status != PromptStatus.OK)
                return;


            //Save the new document to disk
            string filePath = Path.GetDirectoryName(_fileName) + "\\"  + Path.GetFileNameWithoutExtension(_fileName) + "pkg" +  "\\" + "\\" + "doc.kml";
            // The target is the same pkg folder whose files subfolder was scanned above, so that
            // folder already exists whenever the scan succeeded; Save overwrites any existing
            // doc.kml there.
            doc.Save(filePath);
        }

    }
}
