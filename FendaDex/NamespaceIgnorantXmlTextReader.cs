using System.IO;
using System.Xml;

namespace FendaDex
{
    /// <summary>
    /// Reads every element and attribute as if it had no namespace, so the LandXmlElems model
    /// binds whichever LandXML schema version (1.0, 1.1, 1.2) a file declares.
    /// </summary>
    public class NamespaceIgnorantXmlTextReader : XmlTextReader
    {
        public NamespaceIgnorantXmlTextReader(Stream stream) : base(stream) { }

        public override string NamespaceURI
        {
            get { return ""; }
        }
    }
}
