/*
 * Callback signature that emits output for one framework item, using the given documenter
 * configuration.
 */
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Providers;

namespace Ixvatro.Flow.FlowFramework.Documentation
{
    public delegate void EmitDelegate(DocumenterConfiguration documenterConfiguration, IFrameworkItem frameworkItem);
}
