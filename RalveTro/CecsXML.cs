/*
 * Defines the CecsXmlDataType kinds and works with XML documents: it loads a base document from a
 * static location and copies an XML tree into Windows Forms tree nodes. BaseCecsXMLDoc must be set
 * before WriteElement is called. addTreeNode walks the XML recursively and adds one tree node for
 * each child. It labels leaves with their value or name and can append attributes.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

namespace RalveTro
{
    class CecsXML
    {
        public enum CecsXmlDataType
        {
            Hcl, Tcl, Vcl, Sta, Sec, Sct, Srf, Str, Tmp, Tmc, Sup, Stf, Fil, Cut, Custom
        }

        /// <summary>
        /// Path or URI passed to XmlDocument.Load, read on every WriteElement call, so it must be
        /// set first.
        /// </summary>
        public static string BaseCecsXMLDoc;
        
        public bool WriteElement(string targetElement, CecsXmlDataType sekcija, List<XmlElement> dataList)
        {
            XmlDocument xmlDocIn = new XmlDocument();

            // Load throws if the location cannot be read or the XML is malformed, so true is
            // returned only after a successful load.
            xmlDocIn.Load(BaseCecsXMLDoc);
            XmlElement xmlRoot = xmlDocIn.DocumentElement;
            XmlAttributeCollection xac = xmlRoot.Attributes;
            return true;
        }

        private void addTreeNode(XmlNode xmlNode, TreeNode treeNode, bool attdisp)
        {
            XmlNode newXmlNode;
            TreeNode newTreeNode;
            XmlNodeList nodeList;

            if (attdisp)
            {
                if (xmlNode.Attributes != null)
                {
                    // Each attribute is appended as a "name: value" pair after five leading spaces
                    // and is followed by three spaces; id="5" adds "     id: 5   ".
                    string atts = "     ";
                    foreach (XmlAttribute at in xmlNode.Attributes)
                    {
                        atts = atts + at.Name + ": " + at.Value + "   ";
                    }
                    treeNode.Text = treeNode.Text + atts;
                }
            }
            
            if (xmlNode.HasChildNodes)
            {
                nodeList = xmlNode.ChildNodes;
                for (int i = 0; i <= nodeList.Count - 1; i++)
                {
                    newXmlNode = xmlNode.ChildNodes[i];
                    TreeNode tmpTreeNode = new TreeNode();

                    switch (newXmlNode.Name)
                    {
                        case "Hcl":
                            tmpTreeNode = new TreeNode(newXmlNode.Name);
                            treeNode.Nodes.Add(tmpTreeNode);
                            break;
                        case "Tcl":
                            tmpTreeNode = new TreeNode(newXmlNode.Name);
                            treeNode.Nodes.Add(tmpTreeNode);
                            break;
                        case "Vcl":
                            tmpTreeNode = new TreeNode(newXmlNode.Name);
                            treeNode.Nodes.Add(tmpTreeNode);
                            break;
                        case "Sta":
                            tmpTreeNode = new TreeNode(newXmlNode.Name);
                            treeNode.Nodes.Add(tmpTreeNode);
                            break;
                        default:
                            treeNode.Nodes.Add(new TreeNode(newXmlNode.Name));
                            break;
                    }
                    
                    // Reads back the node just added by its index, so this relies on treeNode
                    // having no children before the loop; otherwise Nodes[i] would point at an
                    // earlier node.
                    newTreeNode = treeNode.Nodes[i];
                    
                    addTreeNode(newXmlNode, newTreeNode, attdisp);
                }
            }
            else
            {
                // Leaves such as text nodes show their Value, replacing any text set so far;
                // childless elements have no Value and fall back to their name.
                if (xmlNode.Value != null)
                    treeNode.Text = xmlNode.Value;
                else
                    treeNode.Text = xmlNode.Name;

                if (attdisp)
                {
                    if (xmlNode.Attributes != null)
                    {
                        string atts = "     ";
                        foreach (XmlAttribute at in xmlNode.Attributes)
                        {
                            atts = atts + at.Name + ": " + at.Value + "   ";
                        }
                        treeNode.Text = treeNode.Text + atts;
                    }
                }
                
            }
        }

    }
    
}
