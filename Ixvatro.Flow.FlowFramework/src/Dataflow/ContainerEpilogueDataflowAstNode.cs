/*
 * Wraps a container dataflow item in a separate graph node that only keeps a reference back to
 * that container. It answers every capability query with false, so nothing can be dropped onto it
 * and auto-layout may not move its sink or source anchors.
 */
using System;
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;

namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    public class ContainerEpilogueDataflowAstNode : IDataflowItem
    {
        /// <summary>
        /// Set once by the constructor and kept exactly as passed, including null.
        /// </summary>
        public IDataflowItem ContainerDataflowAstNode { get; private set; }

        public ContainerEpilogueDataflowAstNode(IDataflowItem containerDataflowAstNode)
        {
            this.ContainerDataflowAstNode = containerDataflowAstNode;
        }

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
