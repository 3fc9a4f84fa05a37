using System;
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Languages.Biml.Transformation;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// A task is an item of its container's dataflow graph (the control flow the diagram shows). A
    /// container takes dropped tasks and a data flow task dropped components; nothing is dropped onto
    /// any other task, and no task's anchors are laid out automatically.
    /// </summary>
    public abstract partial class AstTaskNode : IDataflowItem
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public virtual bool CanDropItemOfType(Type draggedItemType)
        {
            return false;
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool CanAutoLayoutMoveSinkAnchors
        {
            get { return false; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool CanAutoLayoutMoveSourceAnchors
        {
            get { return false; }
        }
    }

    public abstract partial class AstContainerTaskBaseNode
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override bool CanDropItemOfType(Type draggedItemType)
        {
            return typeof(AstTaskNode).IsAssignableFrom(draggedItemType);
        }
    }

    public partial class AstDataflowTaskNode
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override bool CanDropItemOfType(Type draggedItemType)
        {
            return typeof(AstTransformationNode).IsAssignableFrom(draggedItemType);
        }
    }
}
