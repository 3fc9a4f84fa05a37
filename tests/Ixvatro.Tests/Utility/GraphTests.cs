/*
 * Builds small graphs with the default manager and checks dominators, frontiers, roots and leaves,
 * and how they change when an edge moves to a new source.
 */
using Ixvatro.Utility.Graph;
using Ixvatro.Utility.Graph.DefaultManagement;
using Xunit;

namespace Ixvatro.Tests.Utility
{
    public class GraphTests
    {
        [Fact]
        public void DiamondJoinIsDominatedByTheForkAndInTheFrontierOfBothBranches()
        {
            // A diamond: a forks to b and c, which join at d, so d's only dominator is a.
            var graph = new Graph<string>(new DefaultGraphManager<string>());
            graph.AddEdge("a", "b");
            graph.AddEdge("a", "c");
            graph.AddEdge("b", "d");
            graph.AddEdge("c", "d");

            var a = graph.FindNode("a");
            var d = graph.FindNode("d");
            Assert.Same(a, d.ImmediatelyDominatedBy);
            Assert.Equal(new[] { a }, d.DominatedBy);
            Assert.Contains(graph.FindNode("b"), d.DominanceFrontierOf);
            Assert.Contains(graph.FindNode("c"), d.DominanceFrontierOf);
            Assert.Equal(new[] { a }, graph.RootNodes);
            Assert.Equal(new[] { d }, graph.LeafNodes);
        }

        [Fact]
        public void RelocatingAnEdgeMovesItsAnchorsAndUpdatesTheRoots()
        {
            var graph = new Graph<string>(new DefaultGraphManager<string>());
            var edge = graph.AddEdge("a", "b", null, "out", "in");
            var c = graph.AddNode("c");

            // The edge now runs from c to b with the same anchor names, leaving a with no edges.
            graph.RelocateEdge(edge, c, edge.Sink, null, "out", "in");

            Assert.Empty(graph.FindNode("a").EdgeSourceAnchors);
            Assert.Single(c.EdgeSourceAnchors);
            Assert.Equal("in", graph.FindNode("b").EdgeSinkAnchors[0].Item);
            // With no edges left, a counts as both a root and a leaf.
            Assert.True(graph.FindNode("a").IsRootNode && graph.FindNode("a").IsLeafNode);
            Assert.Same(c, graph.FindNode("b").ImmediatelyDominatedBy);
        }
    }
}
