/*
 * Holds a graph's nodes in an observable hash set that also records the graph it belongs to; the
 * second constructor fills the set from an existing sequence of nodes.
 */
#region Using Directives

using System;
using System.Collections;

using System.Collections.Generic;

using Ixvatro.Utility.Collections;

#endregion

namespace Ixvatro.Utility.Graph
{
    public class GraphNodeCollection<T> : ObservableHashSet<GraphNode<T>>
    {
        #region Public Properties

        /// <summary>
        /// Set once by the constructor and not checked there, so it can be null.
        /// </summary>
        public Graph<T> Graph
        {
            get;
            private set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphNodeCollection{T}"/> class.
        /// </summary>
        public GraphNodeCollection(Graph<T> graph)
        {
            Graph = graph;
        }

        public GraphNodeCollection(Graph<T> graph, IEnumerable<GraphNode<T>> collection)
            : this(graph)
        {
            // A null sequence throws before any node is added; Graph has already been set by the
            // chained constructor.
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            foreach (GraphNode<T> node in collection)
            {
                this.Add(node);
            }
        }
        #endregion
    }
}
