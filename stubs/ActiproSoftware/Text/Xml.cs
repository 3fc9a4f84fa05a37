// Stand-in for the XML context of the editor controls library (ActiproSoftware.Text.Languages.Xml), written from the
// callers in 011 (the Biml completion session, which continues completion after an attribute name).
namespace ActiproSoftware.Text.Languages.Xml
{
    /// <summary>
    /// Where in the XML the caret is.
    /// </summary>
    public enum XmlContextType
    {
        None,
        ElementName,
        ElementAttributeName,
        ElementAttributeValue,
        Text
    }

    /// <summary>
    /// The XML context of a completion session.
    /// </summary>
    public interface IXmlContext
    {
        XmlContextType Type { get; }
    }
}
