/*
 * Supplies the label, relative documentation and icon paths, icon HTML, summary and link for a
 * framework item in generated documentation. One overload of GetRelativeDocumentationPath also
 * takes a startingFromRoot flag.
 */
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Documentation
{
    public interface ILabelProvider
    {
        string GetLabel(IFrameworkItem frameworkItem);

        string GetRelativeDocumentationPath(IFrameworkItem frameworkItem);

        string GetRelativeDocumentationPath(IFrameworkItem frameworkItem, bool startingFromRoot);

        string GetRelativeIconPath(IFrameworkItem frameworkItem);

        string GetIconHtml(IFrameworkItem frameworkItem);

        string GetDocumentationSummary(IFrameworkItem referencingItem);

        string GetDocumentationLink(IFrameworkItem frameworkItem);
    }
}
