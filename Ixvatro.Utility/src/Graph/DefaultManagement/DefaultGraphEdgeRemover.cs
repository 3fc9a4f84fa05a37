/*
 * Removes an edge from the graph's edge collection; a null edge returns false at once, otherwise
 * the collection's Remove result is returned.
 */
#region Using Directives

using System.Collections.Generic;

#endregion
namespace Ixvatro.Utility.Graph.DefaultManagement
{
    public class DefaultGraphEdgeRemover<T> : IGraphEdgeRemover<T>
    {
        public bool RemoveEdge(Graph<T> graph, GraphEdge<T> edge)
        {
            if (edge == null)
            {
                return false;
            }

            return graph.Edges.Remove(edge);
        }
    }
}
