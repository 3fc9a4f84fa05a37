/*
 * Returns a name string for a given framework item.
 */
using Ixvatro.Flow.FlowFramework.Model;

namespace Ixvatro.Flow.FlowFramework.Providers
{
    public interface INameProvider
    {
        string GetName(IFrameworkItem frameworkItem);
    }
}
