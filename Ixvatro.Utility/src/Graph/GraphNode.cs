using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// A node holding one item. Its edges, anchors and dominance sets are kept up to date by its
    /// graph as nodes and edges come and go.
    /// </summary>
    public class GraphNode<T>
    {
        public Graph<T> Graph { get; private set; }

        public T Item { get; private set; }

        public ObservableHashSet<GraphEdge<T>> IncomingEdges { get; private set; }

        public ObservableHashSet<GraphEdge<T>> OutgoingEdges { get; private set; }

        public ObservableCollection<GraphEdgeSinkAnchor> EdgeSinkAnchors { get; private set; }

        public ObservableCollection<GraphEdgeSourceAnchor> EdgeSourceAnchors { get; private set; }

        /// <summary>
        /// The other nodes that every path from a root to this node passes through.
        /// </summary>
        public ObservableHashSet<GraphNode<T>> DominatedBy { get; private set; }

        /// <summary>
        /// The closest node of DominatedBy; null for a root.
        /// </summary>
        public GraphNode<T> ImmediatelyDominatedBy { get; internal set; }

        /// <summary>
        /// The nodes in whose dominance frontier this node lies: each reaches a predecessor of this
        /// node without dominating this node strictly.
        /// </summary>
        public ObservableHashSet<GraphNode<T>> DominanceFrontierOf { get; private set; }

        public IEnumerable<GraphNode<T>> ImmediatePredecessors
        {
            get { return IncomingEdges.Select(edge => edge.Source).Distinct(); }
        }

        public IEnumerable<GraphNode<T>> ImmediateSuccessors
        {
            get { return OutgoingEdges.Select(edge => edge.Sink).Distinct(); }
        }

        public bool IsRootNode
        {
            get { return IncomingEdges.Count == 0; }
        }

        public bool IsLeafNode
        {
            get { return OutgoingEdges.Count == 0; }
        }

        public GraphNode(Graph<T> graph, T item)
        {
            Graph = graph;
            Item = item;
            IncomingEdges = new ObservableHashSet<GraphEdge<T>>();
            OutgoingEdges = new ObservableHashSet<GraphEdge<T>>();
            EdgeSinkAnchors = new ObservableCollection<GraphEdgeSinkAnchor>();
            EdgeSourceAnchors = new ObservableCollection<GraphEdgeSourceAnchor>();
            DominatedBy = new ObservableHashSet<GraphNode<T>>();
            DominanceFrontierOf = new ObservableHashSet<GraphNode<T>>();
        }

        public override string ToString()
        {
            return Item == null ? string.Empty : Item.ToString();
        }
    }
}
