/*
 * An enumerable view of a graph reached from Root. Each GetEnumerator call builds a new
 * GraphEnumerator from the stored root, search order, child projector and root flag, so every
 * enumeration starts over. Nodes are followed as TFollow and yielded as TReturn.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixvatro.Utility.Common
{
    /// <summary>
    /// MarshalByRefObject lets callers in another application domain use this object through a
    /// proxy rather than a copy.
    /// </summary>
    public class GraphEnumerable<TFollow, TReturn> : MarshalByRefObject, IEnumerable<TReturn> where TReturn : TFollow
    {
        public TFollow Root { get; private set; }
        public GraphSearchAlgorithm GraphSearchAlgorithm { get; private set; }
        public Func<TFollow, IEnumerable<TFollow>> ChildrenProjector { get; private set; }
        public bool IncludeRoot { get; private set; }

        public IEnumerator<TReturn> GetEnumerator()
        {
            return new GraphEnumerator<TFollow, TReturn>(Root, GraphSearchAlgorithm, ChildrenProjector, IncludeRoot);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The defaults are depth-first search, children taken from
        /// CommonUtility.AllPropertyChildren, and the root included.
        /// </summary>
        public GraphEnumerable(TFollow root)
            : this(root, GraphSearchAlgorithm.DepthFirstSearch,
            item => CommonUtility.AllPropertyChildren<TFollow>(item))
        { }

        public GraphEnumerable(TFollow root, GraphSearchAlgorithm graphSearchAlgorithm)
            : this(root, graphSearchAlgorithm,
            item => CommonUtility.AllPropertyChildren<TFollow>(item))
        { }

        public GraphEnumerable(TFollow root, GraphSearchAlgorithm graphSearchAlgorithm,
            Func<TFollow, IEnumerable<TFollow>> childrenProjector)
            : this(root, graphSearchAlgorithm, childrenProjector, true)
        { }

        public GraphEnumerable(TFollow root, GraphSearchAlgorithm graphSearchAlgorithm,
            Func<TFollow, IEnumerable<TFollow>> childrenProjector, bool includeRoot)            
        {
            this.Root = root;
            this.GraphSearchAlgorithm = graphSearchAlgorithm;
            this.ChildrenProjector = childrenProjector;
            this.IncludeRoot = includeRoot;
        }
    }
}
