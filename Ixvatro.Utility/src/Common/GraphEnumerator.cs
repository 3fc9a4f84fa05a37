/*
 * Keeps the nodes still to visit in a linked list that is always read from the front. Depth first
 * pushes children onto the front, so the list works as a stack; breadth first appends them at the
 * back, so it works as a queue. MoveNext takes one node, queues its unseen children, then yields
 * the node only if it is TReturn and not an excluded root. Reset, also run by the constructor,
 * rebuilds all traversal state, so the walk can be repeated.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixvatro.Utility.Common
{
    /// <summary>
    /// Walks an object graph from a root, following each node's children as given by the children
    /// projector, and yields the nodes that are TReturn. Each node instance is visited once, so
    /// cycles end.
    /// </summary>
    public class GraphEnumerator<TFollow, TReturn> : MarshalByRefObject, IEnumerator<TReturn> where TReturn : TFollow
    {
        private readonly TFollow _root;
        private readonly GraphSearchAlgorithm _graphSearchAlgorithm;
        private readonly Func<TFollow, IEnumerable<TFollow>> _childrenProjector;
        private readonly bool _includeRoot;

        private LinkedList<TFollow> _pending;
        /// <summary>
        /// A node is marked when first queued, not when yielded, so a node reachable by several
        /// paths is queued only once.
        /// </summary>
        private HashSet<object> _visited;
        private TReturn _current;

        public GraphEnumerator(TFollow root, GraphSearchAlgorithm graphSearchAlgorithm, Func<TFollow, IEnumerable<TFollow>> childrenProjector, bool includeRoot)
        {
            _root = root;
            _graphSearchAlgorithm = graphSearchAlgorithm;
            _childrenProjector = childrenProjector;
            _includeRoot = includeRoot;
            Reset();
        }

        public TReturn Current
        {
            get { return _current; }
        }

        object IEnumerator.Current
        {
            get { return _current; }
        }

        public bool MoveNext()
        {
            while (_pending.Count > 0)
            {
                // Depth first takes the most recently found node, breadth first the oldest one.
                TFollow node = _pending.First.Value;
                _pending.RemoveFirst();

                // Children are expanded whether or not the node is yielded, so nodes that are not
                // TReturn, and the excluded root, still lead further into the graph.
                var children = _childrenProjector(node);
                if (children != null)
                {
                    var unvisited = new List<TFollow>();
                    foreach (TFollow child in children)
                    {
                        // Null children are dropped, and Add returns false for a node already
                        // seen, which is what ends cycles.
                        if (child != null && _visited.Add(child))
                        {
                            unvisited.Add(child);
                        }
                    }

                    if (_graphSearchAlgorithm == GraphSearchAlgorithm.BreadthFirst)
                    {
                        foreach (TFollow child in unvisited)
                        {
                            _pending.AddLast(child);
                        }
                    }
                    else
                    {
                        // Pushed in reverse so that the first child is visited first.
                        for (int i = unvisited.Count - 1; i >= 0; i--)
                        {
                            // With children A, B, C and pending [X], this loop adds C, then B,
                            // then A to the front, giving [A, B, C, X], so A comes out next.
                            _pending.AddFirst(unvisited[i]);
                        }
                    }
                }

                // ReferenceEquals means that only the root instance itself is skipped when
                // includeRoot is false.
                if ((_includeRoot || !ReferenceEquals(node, _root)) && node is TReturn)
                {
                    _current = (TReturn)node;
                    return true;
                }
            }

            // Once the list is exhausted, Current reverts to default and later calls keep
            // returning false until Reset.
            _current = default(TReturn);
            return false;
        }

        public void Reset()
        {
            _pending = new LinkedList<TFollow>();
            _visited = new HashSet<object>(ReferenceComparer.Instance);
            _current = default(TReturn);
            // A null root leaves nothing pending, so the first MoveNext returns false.
            if (_root != null)
            {
                _pending.AddFirst(_root);
                _visited.Add(_root);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Compares by reference, so nodes that override Equals are still told apart.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            bool IEqualityComparer<object>.Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                // Ignores any overridden GetHashCode, which keeps hashing consistent with the
                // reference equality above.
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
