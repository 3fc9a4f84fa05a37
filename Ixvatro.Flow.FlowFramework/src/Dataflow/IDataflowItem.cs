using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility;
using Ixvatro.Utility.Extensions;
using System;
namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    /// <summary>
    /// Defines properties, methods and events that an item must implement to be be able to be used as an ancestor of a DataflowTask.
    /// </summary>
    /// <seealso cref="Ixvatro.Flow.FlowFramework.Dataflow.DataflowTask"/>
    /// <seealso cref="Ixvatro.Flow.FlowFramework.Dataflow.DataflowTaskToKey"/>
    /// <seealso cref="Ixvatro.Flow.FlowFramework.Dataflow.DataflowToSource"/>
    /// <seealso cref="Ixvatro.Flow.FlowFramework.Dataflow.DataflowTransformToKey"/>
    /// <seealso cref="Ixvatro.Flow.FlowFramework.Dataflow.DataflowTransformFromKey"/>
    /// <seealso cref="Ixvatro.Flow.FlowFramework.Dataflow.DataflowFromForeignKey"/>
    /// <seealso cref="Ixvatro.Flow.FlowFramework.Dataflow.DataflowToForeignKey"/>
    public interface IDataflowItem
    {
        /// <summary>
        /// Tells whether an item of the given type may be dropped onto this item. Each implementer
        /// decides per type.
        /// </summary>
        bool CanDropItemOfType(Type draggedItemType);
        
        /// <summary>
        /// Determines whether or not this Dataflow item (DataflowTask or DataflowTransform) supports users trying to move the downstream or sink Anchors of connectors (DataflowToSource or DataflowFromForeignKey) to be auto-layout out of this item when it is moved the design surface.  In order to DataflowTasks to directly target this they must also implement <see cref="IReferenceableItem"/> because this logic matches by the item's Name, therefore any item where this value returns <c>true</c> must also implement <see cref="IReferenceableItem"/> and the names must match.  An item of this type will never have auto-layout source connections (DataflowTransformToKey or DataflowToForeignKey) dragged off of it.
        /// </summary>
        bool CanAutoLayoutMoveSinkAnchors { get; }
        
        /// <summary>
        /// Determines whether or not this Dataflow item (DataflowTask or DataflowTransform) supports users trying to move the downstream or sink Anchors of connectors (DataflowToSource or DataflowFromForeignKey) to be auto-layout out of this item when it is moved the design surface.  In order to DataflowTasks to directly target this they must also implement <see cref="IReferenceableItem"/> because this logic matches by the item's Name, therefore any item where this value returns <c>true</c> must also implement <see cref="IReferenceableItem"/> and the names must match.  An item of this type will never have auto-layout sink connections (DataflowToSource or DataflowFromForeignKey) dragged off of it.
        /// </summary>
        bool CanAutoLayoutMoveSourceAnchors { get; }
    }
}
