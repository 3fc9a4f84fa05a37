using System;
using System.ComponentModel;

namespace Ixvatro.Languages.Biml.Transformation
{
    /// <summary>
    /// A component is an item of its dataflow graph (the SSIS emitter orders the components by
    /// it). Nothing is dropped onto a component, and its path anchors are not laid out
    /// automatically.
    /// </summary>
    public abstract partial class AstTransformationNode
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool CanDropItemOfType(Type draggedItemType)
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
}
