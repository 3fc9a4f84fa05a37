/*
 * Opens the document at a path and returns a bool result.
 */
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Providers
{
    public interface IDocumentHandlingProvider
    {
        bool OpenDocument(string path);
    }
}
