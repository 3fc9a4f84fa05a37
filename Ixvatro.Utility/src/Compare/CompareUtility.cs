/*
 * Runs an XML string through a compiled XSLT transform in memory and returns the transformed
 * output as a string.
 */
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Ixvatro.Utility.Compare
{
    public static class CompareUtility
    {
        /// <summary>
        /// Runs the XML text through the transform and returns the transformed text.
        /// </summary>
        public static string ApplyXsltToString(string xml, XslCompiledTransform transform)
        {
            using (var stringReader = new StringReader(xml))
            using (var xmlReader = XmlReader.Create(stringReader))
            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter, transform.OutputSettings))
                {
                    transform.Transform(xmlReader, xmlWriter);
                }

                // The inner using block has already disposed xmlWriter, flushing its buffered
                // output into stringWriter; reading it before then could return truncated text.
                return stringWriter.ToString();
            }
        }
    }
}
