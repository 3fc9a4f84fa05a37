using Ixvatro.Flow.FlowFramework.Engine;

namespace Ixvatro.Flow.FlowFramework.Model
{
    /// <summary>
    /// Identifies an item that has a friendly type name and friendly name.
    /// </summary>
    public interface IReferencingItem
    {
        /// <summary>
        /// Both members are get-only, so they are read-only to callers.
        /// </summary>
        string ReferencedItemName { get; }
        
        string ReferencedItemFriendlyTypeName { get; }
    }
}
