/*
 * Builds one graph from a dataflow graph whose nodes may themselves hold dataflow graphs, inlining
 * each nested graph between a prologue node and an epilogue node made from its RootContainer. Each
 * source node maps to a GraphNodePair: a plain node to its single copy twice, a nested graph to
 * its prologue and epilogue. Source edges are redrawn from the source end's Sink to the target
 * end's Source, the prologue links to each nested root and each nested leaf links to the epilogue.
 * Every graph reached is subscribed to, so node, edge, root and leaf changes in any of them are
 * mirrored until disposal.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
using Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Graph;

namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    public class FlattenedDataflowGraph : DataflowGraph
    {
        /// <summary>
        /// Every graph currently subscribed to, kept so Dispose can unsubscribe from each one.
        /// </summary>
        private readonly List<DataflowGraph> _dataflowGraphs;
        /// <summary>
        /// Prologue and epilogue pair for each inlined graph's RootContainer, used to wire that
        /// graph's roots and leaves.
        /// </summary>
        private readonly Dictionary<IDataflowItem, GraphNodePair> _containerToPair;
        /// <summary>
        /// Pair standing for each source node. Edges and root or leaf links are looked up here, so
        /// a node must be added before any edge or link that touches it.
        /// </summary>
        private readonly Dictionary<GraphNode<IDataflowItem>, GraphNodePair> _sourceNodeToPair;

        /// <summary>
        /// The graph this one was flattened from.
        /// </summary>
        public DataflowGraph SourceGraph { get; private set; }

        public FlattenedDataflowGraph(DataflowGraph dataflowGraph)
            : base(new Ixvatro.Utility.Graph.DefaultManagement.DefaultGraphManager<IDataflowItem>())
        {
            this.PermitDuplicateNodeItems = false;
            this.ErrorOnDuplicateNodeAddAttempt = false;
            
            this._containerToPair = new Dictionary<IDataflowItem, GraphNodePair>();
            this._sourceNodeToPair = new Dictionary<GraphNode<IDataflowItem>, GraphNodePair>();
            this._dataflowGraphs = new List<DataflowGraph>();
            this.SourceGraph = dataflowGraph;
            
            // The top-level graph is added with no prologue or epilogue, so its roots and leaves
            // get no extra links on the first pass.
            this.OnAddDataflowGraph(dataflowGraph, null, null);
        }

        /// <summary>
        /// Copies nodes before edges because OnAddDataflowGraphEdge reads both ends from
        /// _sourceNodeToPair, whose indexer throws for a missing key. Inside the node loop each
        /// node is paired before its own root or leaf link is drawn, for the same reason.
        /// </summary>
        private void OnAddDataflowGraph(DataflowGraph dataflowGraph, GraphNode<IDataflowItem> prefix, GraphNode<IDataflowItem> suffix)
        {
            foreach (GraphNode<IDataflowItem> graphNode in dataflowGraph.Nodes)
            {
                this.OnAddDataflowGraphNode(graphNode);

                // prefix and suffix only mark the graph as nested here; the links themselves use
                // the pair stored in _containerToPair.
                if (graphNode.IsRootNode && prefix != null)
                {
                    this.OnAddRootNode(dataflowGraph, graphNode);
                }

                if (graphNode.IsLeafNode && suffix != null)
                {
                    this.OnAddLeafNode(dataflowGraph, graphNode);
                }
            }
            dataflowGraph.Nodes.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Nodes_CollectionChanged);
            dataflowGraph.RootNodes.CollectionChanged += new NotifyCollectionChangedEventHandler(this.RootNodes_CollectionChanged);
            dataflowGraph.LeafNodes.CollectionChanged += new NotifyCollectionChangedEventHandler(this.LeafNodes_CollectionChanged);

            foreach (GraphEdge<IDataflowItem> graphEdge in dataflowGraph.Edges)
            {
                this.OnAddDataflowGraphEdge(graphEdge);
            }
            dataflowGraph.Edges.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Edges_CollectionChanged);

            this._dataflowGraphs.Add(dataflowGraph);
        }

        private void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) foreach (GraphNode<IDataflowItem> graphNode in e.OldItems) { this.OnRemoveDataflowGraphNode(graphNode); }
            if (e.NewItems != null) foreach (GraphNode<IDataflowItem> graphNode in e.NewItems) { this.OnAddDataflowGraphNode(graphNode); }
        }

        private void Edges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) foreach (GraphEdge<IDataflowItem> graphEdge in e.OldItems) { this.OnRemoveDataflowGraphEdge(graphEdge); }
            if (e.NewItems != null) foreach (GraphEdge<IDataflowItem> graphEdge in e.NewItems) { this.OnAddDataflowGraphEdge(graphEdge); }
        }

        private void RootNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // One handler serves every source graph, so the graph that changed is found through
            // the sender collection's Graph.
            DataflowGraph dataflowGraph = (sender as GraphNodeCollection<IDataflowItem>).Graph as DataflowGraph;
            if (e.OldItems != null) foreach (GraphNode<IDataflowItem> graphNode in e.OldItems) { this.OnRemoveRootNode(dataflowGraph, graphNode); }
            if (e.NewItems != null) foreach (GraphNode<IDataflowItem> graphNode in e.NewItems) { this.OnAddRootNode(dataflowGraph, graphNode); }
        }

        private void LeafNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DataflowGraph dataflowGraph = (sender as GraphNodeCollection<IDataflowItem>).Graph as DataflowGraph;
            if (e.OldItems != null) foreach (GraphNode<IDataflowItem> graphNode in e.OldItems) { this.OnRemoveLeafNode(dataflowGraph, graphNode); }
            if (e.NewItems != null) foreach (GraphNode<IDataflowItem> graphNode in e.NewItems) { this.OnAddLeafNode(dataflowGraph, graphNode); }
        }

        /// <summary>
        /// Removes the copies of a nested graph's nodes, recursing into graphs nested in it, then
        /// stops watching it.
        /// </summary>
        private void OnRemoveDataflowGraph(DataflowGraph dataflowGraph)
        {
            foreach (GraphNode<IDataflowItem> graphNode in dataflowGraph.Nodes)
            {
                this.OnRemoveDataflowGraphNode(graphNode);
            }
            dataflowGraph.Nodes.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.Nodes_CollectionChanged);
            dataflowGraph.RootNodes.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.RootNodes_CollectionChanged);
            dataflowGraph.LeafNodes.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.LeafNodes_CollectionChanged);

            dataflowGraph.Edges.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.Edges_CollectionChanged);
            this._dataflowGraphs.Remove(dataflowGraph);
        }

        private void OnAddDataflowGraphNode(GraphNode<IDataflowItem> dataflowGraphNode)
        {
            GraphNodePair graphNodePair;
            DataflowGraph dataflowGraph = dataflowGraphNode.Item as DataflowGraph;

            // Only a node whose item is a DataflowGraph with a RootContainer is inlined; any other
            // node, including a graph without one, is copied as it is.
            if (dataflowGraph != null && dataflowGraph.RootContainer != null)
            {
                GraphNode<IDataflowItem> containerStart = this.AddNode(new ContainerPrologueDataflowAstNode(dataflowGraph.RootContainer));
                GraphNode<IDataflowItem> containerEnd = this.AddNode(new ContainerEpilogueDataflowAstNode(dataflowGraph.RootContainer));
                graphNodePair = new GraphNodePair(containerStart, containerEnd);
                // Stored before the recursive call, since OnAddRootNode and OnAddLeafNode find the
                // pair through this dictionary while the nested graph is being added.
                this._containerToPair[dataflowGraph.RootContainer] = graphNodePair;

                this.OnAddDataflowGraph(dataflowGraph, containerStart, containerEnd);
            }
            else
            {
                GraphNode<IDataflowItem> node = this.AddNode(dataflowGraphNode.Item);
                // Both ends are the same node, so edges into and out of a plain node meet at its
                // one copy.
                graphNodePair = new GraphNodePair(node, node);
            }
            this._sourceNodeToPair[dataflowGraphNode] = graphNodePair;
        }

        private void OnRemoveDataflowGraphNode(GraphNode<IDataflowItem> dataflowGraphNode)
        {
            DataflowGraph dataflowGraph = dataflowGraphNode.Item as DataflowGraph;
            // A nested-graph node with no recorded pair falls through to the plain branch and is
            // removed by its item.
            if (dataflowGraph != null && dataflowGraph.RootContainer != null && this._sourceNodeToPair.ContainsKey(dataflowGraphNode))
            {
                GraphNodePair graphNodePair = this._sourceNodeToPair[dataflowGraphNode];
                
                this.RemoveNode(graphNodePair.Source);
                this.RemoveNode(graphNodePair.Sink);

                this._containerToPair.Remove(dataflowGraph.RootContainer);
                this._sourceNodeToPair.Remove(dataflowGraphNode);

                this.OnRemoveDataflowGraph(dataflowGraph);
            }
            else
            {
                this.RemoveNode(this.FindNode(dataflowGraphNode.Item));
            }
        }

        private void OnAddDataflowGraphEdge(GraphEdge<IDataflowItem> dataflowGraphEdge)
        {
            GraphNodePair sourcePair = this._sourceNodeToPair[dataflowGraphEdge.Source];
            GraphNodePair sinkPair = this._sourceNodeToPair[dataflowGraphEdge.Sink];

            // Example: a source edge from a nested graph A to a plain node n becomes an edge from
            // A's epilogue to n's copy; label and end data are carried over.
            this.AddEdge(new GraphEdge<IDataflowItem>(sourcePair.Sink, sinkPair.Source, dataflowGraphEdge.Label, dataflowGraphEdge.SourceData, dataflowGraphEdge.SinkData));
        }

        private void OnRemoveDataflowGraphEdge(GraphEdge<IDataflowItem> dataflowGraphEdge)
        {
            GraphNodePair sourcePair = this._sourceNodeToPair[dataflowGraphEdge.Source];
            GraphNodePair sinkPair = this._sourceNodeToPair[dataflowGraphEdge.Sink];

            // The copy is found again by its two ends rather than by the source edge.
            this.RemoveEdge(this.FindEdge(sourcePair.Sink, sinkPair.Source));
        }

        private void OnAddRootNode(DataflowGraph dataflowGraph, GraphNode<IDataflowItem> rootNode)
        {
            // A graph whose RootContainer has no stored pair gets no root link.
            if (dataflowGraph.RootContainer != null && this._containerToPair.ContainsKey(dataflowGraph.RootContainer))
            {
                GraphNodePair graphNodePair = this._containerToPair[dataflowGraph.RootContainer];
                GraphNodePair childNodePair = this._sourceNodeToPair[rootNode];
                // The prologue precedes every root of the nested graph.
                this.AddEdge(graphNodePair.Source, childNodePair.Source);
            }
        }

        private void OnRemoveRootNode(DataflowGraph dataflowGraph, GraphNode<IDataflowItem> rootNode)
        {
            if (dataflowGraph.RootContainer != null && this._containerToPair.ContainsKey(dataflowGraph.RootContainer))
            {
                GraphNodePair graphNodePair = this._containerToPair[dataflowGraph.RootContainer];
                GraphNodePair childNodePair = this._sourceNodeToPair[rootNode];
                this.RemoveEdge(this.FindEdge(graphNodePair.Source, childNodePair.Source));
            }
        }

        private void OnAddLeafNode(DataflowGraph dataflowGraph, GraphNode<IDataflowItem> leafNode)
        {
            if (dataflowGraph.RootContainer != null && this._containerToPair.ContainsKey(dataflowGraph.RootContainer))
            {
                GraphNodePair graphNodePair = this._containerToPair[dataflowGraph.RootContainer];
                GraphNodePair childNodePair = this._sourceNodeToPair[leafNode];
                // Every leaf of the nested graph feeds the epilogue.
                this.AddEdge(childNodePair.Sink, graphNodePair.Sink);
            }
        }

        private void OnRemoveLeafNode(DataflowGraph dataflowGraph, GraphNode<IDataflowItem> leafNode)
        {
            if (dataflowGraph.RootContainer != null && this._containerToPair.ContainsKey(dataflowGraph.RootContainer))
            {
                GraphNodePair graphNodePair = this._containerToPair[dataflowGraph.RootContainer];
                GraphNodePair childNodePair = this._sourceNodeToPair[leafNode];
                this.RemoveEdge(this.FindEdge(childNodePair.Sink, graphNodePair.Sink));
            }
        }

        /// <summary>
        /// Unsubscribes only when disposing is true, after base.Dispose has run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            
            if (disposing)
            {
                foreach (DataflowGraph dataflowGraph in this._dataflowGraphs)
                {
                    dataflowGraph.Nodes.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.Nodes_CollectionChanged);
                    dataflowGraph.RootNodes.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.RootNodes_CollectionChanged);
                    dataflowGraph.LeafNodes.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.LeafNodes_CollectionChanged);
                    dataflowGraph.Edges.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.Edges_CollectionChanged);
                }
            }
        }
    }

    /// <summary>
    /// Entry and exit nodes standing for one source node in the flattened graph: incoming edges
    /// attach to Source and outgoing ones leave from Sink.
    /// </summary>
    public class GraphNodePair
    {
        public GraphNode<IDataflowItem> Source { get; private set; }
        public GraphNode<IDataflowItem> Sink { get; private set; }

        public GraphNodePair(GraphNode<IDataflowItem> source, GraphNode<IDataflowItem> sink)
        {
            this.Source = source;
            this.Sink = sink;
        }
    }
}
