/*
 * A referenceable item that keeps a VulcanCollection of referenceable items imported into its
 * scope.
 */
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Utility;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Extensions;
using Ixvatro.Utility.Xml;
namespace Ixvatro.Flow.FlowFramework.Model
{
    public interface IScopeBoundary
        : IReferenceableItem
    {
        VulcanCollection<IReferenceableItem> ImportedScopeChildren { get; }
    }
}
