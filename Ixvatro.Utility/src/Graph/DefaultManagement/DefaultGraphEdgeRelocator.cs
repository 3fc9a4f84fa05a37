/*
 * Relocates an edge by removing it from the graph, then adding a new edge with the given nodes,
 * label and end data.
 */
namespace Ixvatro.Utility.Graph.DefaultManagement
{
	public class DefaultGraphEdgeRelocator<T> : IGraphEdgeRelocator<T>
	{
		public void RelocateEdge(Graph<T> graph, GraphEdge<T> edge, GraphNode<T> newSourceNode, GraphNode<T> newSinkNode, string newLabel, object newSourceData, object newSinkData)
		{
			graph.RemoveEdge(edge);
			graph.AddEdge(newSourceNode, newSinkNode, newLabel, newSourceData, newSinkData);
		}
	}
}
