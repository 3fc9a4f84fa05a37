/*
 * Holds a piece of XML text and converts it between escaped and raw forms using plain string
 * replacements.
 */
using System.Xml.Linq;
using System.Security;

namespace Ixvatro.Utility.Xml
{
    public class UnencodedXml
    {
        public string Xml { get; private set; }

        public UnencodedXml(string xml)
        {
            this.Xml = xml;
        }

        public UnencodedXml(string xml, bool isUnencodedXml)
        {
            // When isUnencodedXml is false, the input is escaped with SecurityElement.Escape,
            // which turns &, <, >, double quotes and single quotes into entities.
            this.Xml = isUnencodedXml ? xml : SecurityElement.Escape(xml);
        }

        public UnencodedXml(XElement element)
        {
            this.Xml = element.ToString();
        }

        /// <summary>
        /// The ampersand is replaced first so the entities added afterwards are not escaped again:
        /// a&lt;b becomes a&amp;lt;b, not a&amp;amp;lt;b. Carriage returns and line feeds become
        /// character references. EscapeXmlAttribute produces the same output.
        /// </summary>
        public static string EscapeXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }

            return xml
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;")
                .Replace("\r", "&#xD;")
                .Replace("\n", "&#xA;");
        }

        public static string EscapeXmlAttribute(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }

            return xml
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;")
                .Replace("\r", "&#xD;")
                .Replace("\n", "&#xA;");
        }

        /// <summary>
        /// Same as EscapeXml except that carriage returns and line feeds are left as they are.
        /// </summary>
        public static string EscapeXmlText(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }

            return xml
                .Replace("&", "&amp;")
                .Replace("<", "&lt;")
                .Replace(">", "&gt;")
                .Replace("\"", "&quot;")
                .Replace("'", "&apos;");
        }

        public static string UnescapeXml(string xml)
        {
            // "&amp;" is unescaped last, so "&amp;lt;" becomes "&lt;" and not "<". A null input
            // throws.
            return xml.Replace("&#xD;", "\r").Replace("&#xA;", "\n").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }

        public string UnescapedValue
        {
            get
            {
                return UnescapeXml(Xml);
            }
        }

        /// <summary>
        /// Escapes Xml on every read. Xml that is already escaped gets escaped again, so &amp;lt;
        /// becomes &amp;amp;lt;.
        /// </summary>
        public string EscapedValue
        {
            get
            {
                return EscapeXml(Xml);
            }
        }

        public override string ToString()
        {
            return Xml;
        }
    }
}
