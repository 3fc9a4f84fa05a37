using Ixvatro.Flow.FlowFramework.Model;
using System;
using Int64 = System.Int64;
namespace Ixvatro.Flow.FlowFramework.Engine
{
    /// <summary>
    /// Under NoSideEffects, a change does not update dependent values such as ScopedName or
    /// ancestor name indexes. This is faster, but those values can drift from the change.
    /// </summary>
    public enum AstSideEffectMode
    {
        /// <summary>
        /// Property and collection changes do not trigger other property or collection changes.
        /// Fastest and simplest.
        /// </summary>
        NoSideEffects,
        /// <summary>
        /// Ensures that property and collection changes maintain a correct object graph
        /// e.g. changing the Name property correctly updates the ScopedName  
        /// of the item as well as any children) and the name indexes of any ancestors.    
        /// </summary>
        ConsistencySideEffects
    }
}
