/*
 * Supplies a graph manager whose six handlers, for adding, removing and reparenting nodes and for
 * adding, removing and relocating edges, are the Default implementations the constructor creates;
 * Graph routes each structural change through these properties.
 */
namespace Ixvatro.Utility.Graph.DefaultManagement
{
    /// <summary>
    /// The default handler of every structural change.
    /// </summary>
    public class DefaultGraphManager<T> : IGraphManager<T>
    {
        /// <summary>
        /// The setters are private, so the handlers cannot be swapped after construction.
        /// </summary>
        public IGraphNodeBuilder<T> GraphNodeBuilder { get; private set; }

        public IGraphNodeRemover<T> GraphNodeRemover { get; private set; }

        public IGraphNodeReparenter<T> GraphNodeReparenter { get; private set; }

        public IGraphEdgeBuilder<T> GraphEdgeBuilder { get; private set; }

        public IGraphEdgeRemover<T> GraphEdgeRemover { get; private set; }

        public IGraphEdgeRelocator<T> GraphEdgeRelocator { get; private set; }

        public DefaultGraphManager()
        {
            GraphNodeBuilder = new DefaultGraphNodeBuilder<T>();
            GraphNodeRemover = new DefaultGraphNodeRemover<T>();
            GraphNodeReparenter = new DefaultGraphNodeReparenter<T>();

            GraphEdgeBuilder = new DefaultGraphEdgeBuilder<T>();
            GraphEdgeRemover = new DefaultGraphEdgeRemover<T>();
            GraphEdgeRelocator = new DefaultGraphEdgeRelocator<T>();
        }
    }
}
