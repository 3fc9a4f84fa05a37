/*
 * Builds a tree of contents and a breadcrumb as strings for any target object, in either language
 * or non-language form.
 */
using Ixvatro.Flow.FlowFramework.Model;
namespace Ixvatro.Flow.FlowFramework.Documentation
{
    public interface ITreeOfContentsProvider
    {
        string EmitTreeOfContents(object targetItem, bool isLanguage);

        string EmitBreadcrumb(object targetItem, bool isLanguage);
    }
}
