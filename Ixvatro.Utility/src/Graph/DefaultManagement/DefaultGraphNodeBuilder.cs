/*
 * Wraps an item in a new node bound to the graph, adds it to the node collection and returns it.
 */
#region Using Directives


#endregion
namespace Ixvatro.Utility.Graph.DefaultManagement
{
    public class DefaultGraphNodeBuilder<T> : IGraphNodeBuilder<T>
    {

        public GraphNode<T> AddNode(Graph<T> graph, T item)
        {
            GraphNode<T> node = new GraphNode<T>(graph, item);
            graph.Nodes.Add(node);
            return node;
        }
    }
}
