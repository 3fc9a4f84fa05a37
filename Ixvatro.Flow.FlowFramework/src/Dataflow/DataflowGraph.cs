/*
 * Provides an abstract graph of dataflow items that is itself a dataflow item, so one graph can
 * sit inside another. Its drop and auto-layout capabilities are passed through to RootContainer,
 * which subclasses assign. While RootContainer is null, every query answers false.
 * ContainerGraphMappings starts empty and is keyed by container item. Disposing clears
 * RootContainer, after which all three capabilities report false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.Graph;

namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    public abstract class DataflowGraph : Graph<IDataflowItem>, IDataflowItem, IDisposable
    {
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public IDataflowItem RootContainer { get; protected set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Dictionary<IDataflowItem, DataflowGraph> ContainerGraphMappings { get; private set; }

        protected DataflowGraph(IGraphManager<IDataflowItem> dataflowGraphManager) : base(dataflowGraphManager)
        {
            // Both duplicate-node flags of the base graph are switched off here, before any node
            // is added.
            this.PermitDuplicateNodeItems = false;
            this.ErrorOnDuplicateNodeAddAttempt = false;
            this.ContainerGraphMappings = new Dictionary<IDataflowItem, DataflowGraph>();

        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool CanDropItemOfType(Type draggedItemType)
        {
            return this.RootContainer != null && this.RootContainer.CanDropItemOfType(draggedItemType);
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool CanAutoLayoutMoveSinkAnchors
        {
            get { return this.RootContainer != null && this.RootContainer.CanAutoLayoutMoveSinkAnchors; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool CanAutoLayoutMoveSourceAnchors
        {
            get { return this.RootContainer != null && this.RootContainer.CanAutoLayoutMoveSourceAnchors; }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the root reference is dropped. The mappings dictionary is left as it is.
                this.RootContainer = null;
            }
        }
    }
}
