/*
 * Removes a node from its current graph and adds its item to the target graph, returning the new
 * node.
 */
#region Using Directives


#endregion
namespace Ixvatro.Utility.Graph.DefaultManagement
{
    public class DefaultGraphNodeReparenter<T> : IGraphNodeReparenter<T>
    {
        public GraphNode<T> ReparentNode(Graph<T> targetGraph, GraphNode<T> node)
        {
            if (node != null && node.Graph != null)
            {
                node.Graph.RemoveNode(node);
                if (targetGraph != null)
                {
                    return targetGraph.AddNode(node.Item);
                }
            }

            // Also reached with a null target, after the node has already been removed from its
            // old graph.
            return null;
        }

    }
}
