#region Using Directives


#endregion
namespace Ixvatro.Utility.Graph.DefaultManagement
{
    public class DefaultGraphEdgeBuilder<T> : IGraphEdgeBuilder<T>
    {
        /// <summary>
        /// Adds an edge to collection and sets its graph.  Does not search for duplicates.
        /// </summary>
        /// <param name="graph">Graph.</param>
        /// <param name="edge">Graph edge.</param>
        public GraphEdge<T> AddEdge(Graph<T> graph, GraphEdge<T> edge)
        {
            // A null graph throws NullReferenceException here. The same edge instance is handed
            // back to the caller.
            graph.Edges.Add(edge);
            return edge;
        }
    }
}
