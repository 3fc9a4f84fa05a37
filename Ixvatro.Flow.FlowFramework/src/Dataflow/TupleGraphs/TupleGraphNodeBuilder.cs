/*
 * Creates tuple dataflow nodes for basic blocks of tuple sequences and registers them in their
 * graph.
 */
namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs
{
	#region Using Directives

	using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
	using Ixvatro.Utility.Graph;

    #endregion

    public class TupleGraphNodeBuilder : IGraphNodeBuilder<BasicBlock<TupleSequence>>
    {
        #region Overrides of IGraphNodeBuilder<BasicBlock<TupleSequence>>

        public GraphNode<BasicBlock<TupleSequence>> AddNode(Graph<BasicBlock<TupleSequence>> graph, BasicBlock<TupleSequence> item)
        {
            var node = new TupleDataflowGraphNode(graph, item);
            // The node is added here before being returned, so callers must not add it again.
            graph.Nodes.Add(node);
            return node;
        }

        #endregion
    }
}
