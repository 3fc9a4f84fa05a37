/*
 * Walks a small string graph with GraphEnumerable, depth first and breadth first, with ChildrenOf
 * reading each node's children from the Children table.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Utility.Common;
using Xunit;

namespace Ixvatro.Tests.Utility
{
    public class GraphEnumerableTests
    {
        /// <summary>
        /// a lists r among its children, a cycle back to the start that neither walk may follow
        /// twice.
        /// </summary>
        private static readonly Dictionary<string, string[]> Children = new Dictionary<string, string[]>
        {
            { "r", new[] { "a", "b" } },
            { "a", new[] { "a1", "r" } },
            { "b", new[] { "b1" } },
        };

        private static IEnumerable<string> ChildrenOf(string node)
        {
            return Children.ContainsKey(node) ? Children[node] : new string[0];
        }

        [Fact]
        public void DepthFirstVisitsEachNodeOnceBeforeItsSiblings()
        {
            // false leaves the start node r out, so the walk yields only the four nodes below it.
            var nodes = new GraphEnumerable<string, string>("r", GraphSearchAlgorithm.DepthFirst, ChildrenOf, false).ToArray();

            Assert.Equal(new[] { "a", "a1", "b", "b1" }, nodes);
        }

        [Fact]
        public void BreadthFirstVisitsLevelByLevel()
        {
            var nodes = new GraphEnumerable<string, string>("r", GraphSearchAlgorithm.BreadthFirst, ChildrenOf, true).ToArray();

            Assert.Equal(new[] { "r", "a", "b", "a1", "b1" }, nodes);
        }
    }
}
