using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Providers;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Xml;
namespace Ixvatro.Flow.FlowFramework.Model
{
    /// <summary>
    /// BuildScopedName takes the name as an argument, so a scoped name can be built for a name not
    /// yet assigned.
    /// </summary>
    public interface INamedNode 
        : IFrameworkItem
    {
        /// <summary>
        /// Builds a path by using the name of the File this node is in and the scoped name.
        /// </summary>
        /// <param name="name">Name of this node.</param>
        /// <returns>The file path for this node.</returns>
        string BuildScopedName(string name);
    }
}
