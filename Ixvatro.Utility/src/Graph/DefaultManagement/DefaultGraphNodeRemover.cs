/*
 * Removes a node from the graph's node collection; a null node returns false at once, otherwise
 * the collection's Remove result is returned.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace Ixvatro.Utility.Graph.DefaultManagement
{
    public class DefaultGraphNodeRemover<T> : IGraphNodeRemover<T>
    {
        public bool RemoveNode(Graph<T> graph, GraphNode<T> node)
        {
            if (node == null)
            {
                return false;
            }

            return graph.Nodes.Remove(node);
        }

    }
}
