using Ixvatro.Utility.Files;

namespace Ixvatro.Utility.Xml
{
    /// <summary>
    /// An object model item that knows where it sits in its source XML.
    /// </summary>
    public interface IXObjectMappingProvider
    {
        XmlMapping XmlMapping { get; }

        IXObjectMappingProvider ParentXObjectMappingProvider { get; }

        IFlowFile FlowFile { get; }
    }
}
