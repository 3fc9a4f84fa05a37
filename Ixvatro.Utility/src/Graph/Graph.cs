using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// A directed graph of items. Every structural change goes through the handlers of the graph
    /// manager, which add to or remove from Nodes and Edges; the graph follows those collections and
    /// keeps the nodes' edges and anchors, RootNodes, LeafNodes and the dominance sets up to date.
    /// </summary>
    public class Graph<T>
    {
        public IGraphManager<T> GraphManager { get; private set; }

        public GraphNodeCollection<T> Nodes { get; private set; }

        public GraphEdgeCollection<T> Edges { get; private set; }

        /// <summary>The view models of this graph's items (set by the graph view model that shows it).</summary>
        public System.Collections.IEnumerable SubGraphViewModels { get; set; }

        /// <summary>
        /// The nodes without incoming edges.
        /// </summary>
        public GraphNodeCollection<T> RootNodes { get; private set; }

        /// <summary>
        /// The nodes without outgoing edges.
        /// </summary>
        public GraphNodeCollection<T> LeafNodes { get; private set; }

        /// <summary>
        /// When false, AddNode for an item that already has a node does not add another one.
        /// </summary>
        public bool PermitDuplicateNodeItems { get; set; }

        /// <summary>
        /// When duplicates are not permitted: true makes AddNode of a present item throw, false
        /// makes it return the node already there.
        /// </summary>
        public bool ErrorOnDuplicateNodeAddAttempt { get; set; }

        public Graph(IGraphManager<T> graphManager)
        {
            if (graphManager == null)
            {
                throw new ArgumentNullException("graphManager");
            }

            GraphManager = graphManager;
            PermitDuplicateNodeItems = true;
            ErrorOnDuplicateNodeAddAttempt = true;

            Nodes = new GraphNodeCollection<T>(this);
            Edges = new GraphEdgeCollection<T>(this);
            RootNodes = new GraphNodeCollection<T>(this);
            LeafNodes = new GraphNodeCollection<T>(this);

            Nodes.CollectionChanged += Nodes_CollectionChanged;
            Edges.CollectionChanged += Edges_CollectionChanged;
        }

        #region Structural Changes

        public GraphNode<T> AddNode(T item)
        {
            if (!PermitDuplicateNodeItems)
            {
                var existingNode = FindNode(item);
                if (existingNode != null)
                {
                    if (ErrorOnDuplicateNodeAddAttempt)
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The graph already has a node for {0}.", item));
                    }

                    return existingNode;
                }
            }

            return GraphManager.GraphNodeBuilder.AddNode(this, item);
        }

        /// <summary>
        /// Removes the node's edges and then the node.
        /// </summary>
        public bool RemoveNode(GraphNode<T> node)
        {
            if (node == null)
            {
                return false;
            }

            foreach (var edge in node.IncomingEdges.Concat(node.OutgoingEdges).ToList())
            {
                RemoveEdge(edge);
            }

            return GraphManager.GraphNodeRemover.RemoveNode(this, node);
        }

        public GraphNode<T> ReparentNode(Graph<T> targetGraph, GraphNode<T> node)
        {
            return GraphManager.GraphNodeReparenter.ReparentNode(targetGraph, node);
        }

        /// <summary>
        /// The first node holding item, or null.
        /// </summary>
        public GraphNode<T> FindNode(T item)
        {
            return Nodes.FirstOrDefault(node => EqualityComparer<T>.Default.Equals(node.Item, item));
        }

        public GraphEdge<T> AddEdge(GraphEdge<T> edge)
        {
            return GraphManager.GraphEdgeBuilder.AddEdge(this, edge);
        }

        public GraphEdge<T> AddEdge(GraphNode<T> sourceNode, GraphNode<T> sinkNode, string label, object sourceData, object sinkData)
        {
            return AddEdge(new GraphEdge<T>(sourceNode, sinkNode, label, sourceData, sinkData));
        }

        public GraphEdge<T> AddEdge(GraphNode<T> sourceNode, GraphNode<T> sinkNode)
        {
            return AddEdge(sourceNode, sinkNode, null, null, null);
        }

        /// <summary>
        /// The first edge from sourceNode to sinkNode, or null.
        /// </summary>
        public GraphEdge<T> FindEdge(GraphNode<T> sourceNode, GraphNode<T> sinkNode)
        {
            return Edges.FirstOrDefault(edge => edge.Source == sourceNode && edge.Sink == sinkNode);
        }

        public GraphEdge<T> AddEdge(T sourceItem, T sinkItem)
        {
            return AddEdge(sourceItem, sinkItem, null, null, null, -1);
        }

        public GraphEdge<T> AddEdge(T sourceItem, T sinkItem, string label, object sourceData, object sinkData)
        {
            return AddEdge(sourceItem, sinkItem, label, sourceData, sinkData, -1);
        }

        /// <summary>
        /// Adds an edge between the nodes of the two items, adding a node for an item that has
        /// none. The sink anchor goes to position hintSinkIndex among the sink node's anchors, or to
        /// the end when the index is out of range.
        /// </summary>
        public GraphEdge<T> AddEdge(T sourceItem, T sinkItem, string label, object sourceData, object sinkData, int hintSinkIndex)
        {
            var sourceNode = FindNode(sourceItem) ?? AddNode(sourceItem);
            var sinkNode = FindNode(sinkItem) ?? AddNode(sinkItem);
            var edge = new GraphEdge<T>(sourceNode, sinkNode, label, sourceData, sinkData) { HintSinkIndex = hintSinkIndex };
            return AddEdge(edge);
        }

        public bool RemoveEdge(GraphEdge<T> edge)
        {
            return GraphManager.GraphEdgeRemover.RemoveEdge(this, edge);
        }

        public void RelocateEdge(GraphEdge<T> edge, GraphNode<T> newSourceNode, GraphNode<T> newSinkNode, string newLabel, object newSourceData, object newSinkData)
        {
            GraphManager.GraphEdgeRelocator.RelocateEdge(this, edge, newSourceNode, newSinkNode, newLabel, newSourceData, newSinkData);
        }

        #endregion

        #region Following Nodes and Edges

        private void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateStructure();
        }

        private void Edges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (GraphEdge<T> edge in e.OldItems)
                {
                    OnEdgeRemoved(edge);
                }
            }

            if (e.NewItems != null)
            {
                foreach (GraphEdge<T> edge in e.NewItems)
                {
                    OnEdgeAdded(edge);
                }
            }

            UpdateStructure();
        }

        private static void OnEdgeAdded(GraphEdge<T> edge)
        {
            edge.Source.OutgoingEdges.Add(edge);
            edge.Sink.IncomingEdges.Add(edge);

            edge.SourceAnchor = new GraphEdgeSourceAnchor { Item = edge.SourceData };
            edge.Source.EdgeSourceAnchors.Add(edge.SourceAnchor);
            NotifyIndexChanged(edge.Source.EdgeSourceAnchors);

            edge.SinkAnchor = new GraphEdgeSinkAnchor { Item = edge.SinkData };
            var sinkAnchors = edge.Sink.EdgeSinkAnchors;
            if (edge.HintSinkIndex >= 0 && edge.HintSinkIndex < sinkAnchors.Count)
            {
                sinkAnchors.Insert(edge.HintSinkIndex, edge.SinkAnchor);
            }
            else
            {
                sinkAnchors.Add(edge.SinkAnchor);
            }

            NotifyIndexChanged(sinkAnchors);
        }

        private static void OnEdgeRemoved(GraphEdge<T> edge)
        {
            edge.Source.OutgoingEdges.Remove(edge);
            edge.Sink.IncomingEdges.Remove(edge);

            if (edge.Source.EdgeSourceAnchors.Remove(edge.SourceAnchor))
            {
                NotifyIndexChanged(edge.Source.EdgeSourceAnchors);
            }

            if (edge.Sink.EdgeSinkAnchors.Remove(edge.SinkAnchor))
            {
                NotifyIndexChanged(edge.Sink.EdgeSinkAnchors);
            }
        }

        /// <summary>
        /// An insert or removal moves the anchors after it, so each anchor of the list is told.
        /// </summary>
        private static void NotifyIndexChanged<TAnchor>(IEnumerable<TAnchor> anchors) where TAnchor : GraphEdgeAnchor
        {
            foreach (var anchor in anchors.ToList())
            {
                anchor.NotifyIndexChanged();
            }
        }

        #endregion

        #region Roots, Leaves and Dominance

        private void UpdateStructure()
        {
            var nodes = Nodes.ToList();

            SyncSet(RootNodes, nodes.Where(node => node.IsRootNode));
            SyncSet(LeafNodes, nodes.Where(node => node.IsLeafNode));

            UpdateDominance(nodes);
        }

        /// <summary>
        /// Computes the dominators of every node reachable from a root by the iterative data-flow
        /// method: Dom(root) = {root}, Dom(n) = {n} + the intersection of Dom(p) over the
        /// predecessors p of n. A node no root reaches has no dominators.
        /// </summary>
        private static void UpdateDominance(List<GraphNode<T>> nodes)
        {
            var reachable = new HashSet<GraphNode<T>>();
            var pending = new Stack<GraphNode<T>>(nodes.Where(node => node.IsRootNode));
            while (pending.Count > 0)
            {
                var node = pending.Pop();
                if (reachable.Add(node))
                {
                    foreach (var successor in node.ImmediateSuccessors)
                    {
                        pending.Push(successor);
                    }
                }
            }

            var dominators = new Dictionary<GraphNode<T>, HashSet<GraphNode<T>>>();
            foreach (var node in nodes)
            {
                dominators[node] = node.IsRootNode || !reachable.Contains(node)
                    ? new HashSet<GraphNode<T>> { node }
                    : new HashSet<GraphNode<T>>(reachable);
            }

            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (var node in nodes)
                {
                    if (node.IsRootNode || !reachable.Contains(node))
                    {
                        continue;
                    }

                    HashSet<GraphNode<T>> newDominators = null;
                    foreach (var predecessor in node.ImmediatePredecessors.Where(reachable.Contains))
                    {
                        if (newDominators == null)
                        {
                            newDominators = new HashSet<GraphNode<T>>(dominators[predecessor]);
                        }
                        else
                        {
                            newDominators.IntersectWith(dominators[predecessor]);
                        }
                    }

                    newDominators = newDominators ?? new HashSet<GraphNode<T>>();
                    newDominators.Add(node);

                    if (!newDominators.SetEquals(dominators[node]))
                    {
                        dominators[node] = newDominators;
                        changed = true;
                    }
                }
            }

            // The immediate dominator is the strict dominator that all the others dominate too.
            var immediateDominators = new Dictionary<GraphNode<T>, GraphNode<T>>();
            foreach (var node in nodes)
            {
                var strictDominators = dominators[node].Where(dominator => dominator != node).ToList();
                immediateDominators[node] = strictDominators.FirstOrDefault(dominator => dominators[dominator].Count == strictDominators.Count);
            }

            // A join node lies in the frontier of every node on the way up the dominator tree from
            // each of its predecessors to its immediate dominator.
            var frontierOf = nodes.ToDictionary(node => node, node => new HashSet<GraphNode<T>>());
            foreach (var node in nodes.Where(reachable.Contains))
            {
                var predecessors = node.ImmediatePredecessors.Where(reachable.Contains).ToList();
                if (predecessors.Count < 2)
                {
                    continue;
                }

                foreach (var predecessor in predecessors)
                {
                    for (var runner = predecessor; runner != null && runner != immediateDominators[node]; runner = immediateDominators[runner])
                    {
                        frontierOf[node].Add(runner);
                    }
                }
            }

            foreach (var node in nodes)
            {
                node.ImmediatelyDominatedBy = immediateDominators[node];
                SyncSet(node.DominatedBy, dominators[node].Where(dominator => dominator != node));
                SyncSet(node.DominanceFrontierOf, frontierOf[node]);
            }
        }

        /// <summary>
        /// Changes set to hold exactly the given items, raising one event per item that leaves or
        /// joins.
        /// </summary>
        private static void SyncSet<TItem>(ObservableHashSet<TItem> set, IEnumerable<TItem> items)
        {
            var target = new HashSet<TItem>(items);
            foreach (var item in set.Where(item => !target.Contains(item)).ToList())
            {
                set.Remove(item);
            }

            foreach (var item in target)
            {
                set.Add(item);
            }
        }

        #endregion
    }
}
