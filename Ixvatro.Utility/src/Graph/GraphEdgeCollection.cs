/*
 * A hash set of edges that remembers the graph it belongs to; the second constructor sends each
 * given edge through the set's own Add.
 */
using System;
using System.Collections.Generic;
using Ixvatro.Utility.Collections;

namespace Ixvatro.Utility.Graph
{
    public class GraphEdgeCollection<T> : ObservableHashSet<GraphEdge<T>>
    {
        public Graph<T> Graph { get; private set; }

        public GraphEdgeCollection(Graph<T> graph)
        {
            Graph = graph;
        }

        public GraphEdgeCollection(Graph<T> graph, IEnumerable<GraphEdge<T>> collection) : this(graph)
        {
            // A null sequence throws before any edge is added.
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            foreach (var item in collection)
            {
                Add(item);
            }
        }
    }
}
