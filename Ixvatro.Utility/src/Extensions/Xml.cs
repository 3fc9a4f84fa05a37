/*
 * Converts between LINQ to XML nodes and XmlDocument or XmlNode by streaming one through a reader
 * into the other.
 */
using System.Xml;
using System.Xml.Linq;

namespace Ixvatro.Utility.Extensions
{
    public static class Xml
    {
        public static XmlDocument ToXmlDocument(this XNode xNode)
        {
            XmlDocument xmlDocument = new XmlDocument();
            using (XmlReader xmlReader = xNode.CreateReader())
            {
                xmlDocument.Load(xmlReader);
            }
            return xmlDocument;
        }

        public static XDocument ToXDocument(this XmlNode xmlDocument)
        {
            using (XmlNodeReader nodeReader = new XmlNodeReader(xmlDocument))
            {
                // MoveToContent skips leading declarations, comments and whitespace, so loading
                // starts at the first content node.
                nodeReader.MoveToContent();
                return XDocument.Load(nodeReader);
            }
        }

        public static XElement ToXElement(this XmlNode xmlElement)
        {
            using (XmlNodeReader nodeReader = new XmlNodeReader(xmlElement))
            {
                // XElement.Load needs the reader positioned on an element, which MoveToContent
                // provides for an element node.
                nodeReader.MoveToContent();
                return XElement.Load(nodeReader);
            }
        }
    }
}
