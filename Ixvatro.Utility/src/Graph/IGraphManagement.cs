namespace Ixvatro.Utility.Graph
{
    /// <summary>
    /// Creates a node for an item and adds it to the graph.
    /// </summary>
    public interface IGraphNodeBuilder<T>
    {
        GraphNode<T> AddNode(Graph<T> graph, T item);
    }

    /// <summary>
    /// Removes a node from the graph; false when it was not there.
    /// </summary>
    public interface IGraphNodeRemover<T>
    {
        bool RemoveNode(Graph<T> graph, GraphNode<T> node);
    }

    /// <summary>
    /// Moves a node from its own graph to another one.
    /// </summary>
    public interface IGraphNodeReparenter<T>
    {
        GraphNode<T> ReparentNode(Graph<T> targetGraph, GraphNode<T> node);
    }

    /// <summary>
    /// Adds an edge to the graph.
    /// </summary>
    public interface IGraphEdgeBuilder<T>
    {
        GraphEdge<T> AddEdge(Graph<T> graph, GraphEdge<T> edge);
    }

    /// <summary>
    /// Removes an edge from the graph; false when it was not there.
    /// </summary>
    public interface IGraphEdgeRemover<T>
    {
        bool RemoveEdge(Graph<T> graph, GraphEdge<T> edge);
    }

    /// <summary>
    /// Gives an edge new end nodes, label and data.
    /// </summary>
    public interface IGraphEdgeRelocator<T>
    {
        void RelocateEdge(Graph<T> graph, GraphEdge<T> edge, GraphNode<T> newSourceNode, GraphNode<T> newSinkNode, string newLabel, object newSourceData, object newSinkData);
    }

    /// <summary>
    /// The set of handlers a <see cref="Graph{T}"/> uses for every structural change.
    /// </summary>
    public interface IGraphManager<T>
    {
        IGraphNodeBuilder<T> GraphNodeBuilder { get; }

        IGraphNodeRemover<T> GraphNodeRemover { get; }

        IGraphNodeReparenter<T> GraphNodeReparenter { get; }

        IGraphEdgeBuilder<T> GraphEdgeBuilder { get; }

        IGraphEdgeRemover<T> GraphEdgeRemover { get; }

        IGraphEdgeRelocator<T> GraphEdgeRelocator { get; }
    }
}
