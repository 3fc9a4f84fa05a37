/*
 * Supplies every node and edge operation for graphs of tuple-sequence basic blocks. Each operation
 * object is created once in the constructor and exposed through a property that only this class
 * can set.
 */
namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs
{
	#region Using Directives

	using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
	using Ixvatro.Utility.Graph;
	using Ixvatro.Utility.Graph.DefaultManagement;

    #endregion

	public class TupleGraphManager : IGraphManager<BasicBlock<TupleSequence>>
	{
        public IGraphNodeBuilder<BasicBlock<TupleSequence>> GraphNodeBuilder { get; private set; }

        public IGraphNodeRemover<BasicBlock<TupleSequence>> GraphNodeRemover { get; private set; }

        public IGraphNodeReparenter<BasicBlock<TupleSequence>> GraphNodeReparenter { get; private set; }

	    public IGraphEdgeBuilder<BasicBlock<TupleSequence>> GraphEdgeBuilder { get; private set; }

        public IGraphEdgeRemover<BasicBlock<TupleSequence>> GraphEdgeRemover { get; private set; }

        public IGraphEdgeRelocator<BasicBlock<TupleSequence>> GraphEdgeRelocator { get; private set; }

	    public TupleGraphManager()
		{
            // Only node creation is specialised, so added nodes become tuple dataflow nodes.
            // Removal, reparenting and all edge operations use the library defaults for the same
            // block type.
            GraphNodeBuilder = new TupleGraphNodeBuilder();
            GraphNodeRemover = new DefaultGraphNodeRemover<BasicBlock<TupleSequence>>();
            GraphNodeReparenter = new DefaultGraphNodeReparenter<BasicBlock<TupleSequence>>();

            GraphEdgeBuilder = new DefaultGraphEdgeBuilder<BasicBlock<TupleSequence>>();
            GraphEdgeRemover = new DefaultGraphEdgeRemover<BasicBlock<TupleSequence>>();
            GraphEdgeRelocator = new DefaultGraphEdgeRelocator<BasicBlock<TupleSequence>>();
        }
	}
}
