using System.Xml.Linq;

namespace Ixvatro.Utility.Files
{
    /// <summary>
    /// A source file whose XML document object model items map back to.
    /// </summary>
    public interface IFlowFile
    {
        bool HasTemplate { get; }

        bool SupportIncrementalXmlEmission { get; }

        bool IsUnloadedForEditing { get; }

        void LoadForEditing();

        XDocument XDocument { get; }
    }
}
