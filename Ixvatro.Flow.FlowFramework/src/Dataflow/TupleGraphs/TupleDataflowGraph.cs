/*
 * Builds a tuple graph with the same shape as a flattened dataflow graph: each dataflow node
 * becomes a basic block filled from its tuple provider, then each dataflow edge is copied between
 * the matching blocks. Each block node's external definitions are merged into the graph-wide
 * ExternalDefinitions map, first as they stand and then through change notifications. Additions
 * union into one shared set per identifier, and removals subtract from it. Edges are added only
 * after every node exists, because the edge loop looks up both endpoints in the node map.
 */
namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs
{
	#region Using Directives

	using System.Collections.Generic;
	using System.Collections.Specialized;
	using Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders;
	using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
	using Ixvatro.Utility.Collections;
	using Ixvatro.Utility.Graph;

    #endregion

    /// <summary>
    /// The tuple graph of a flattened dataflow graph: one basic block per dataflow item, holding
    /// the prologue, inline and epilogue sequences of the item's tuple provider, with the
    /// dataflow edges between the blocks. ExternalDefinitions gathers the external definitions
    /// of every node.
    /// </summary>
    public class TupleDataflowGraph : Graph<BasicBlock<TupleSequence>>
    {
        public FlattenedDataflowGraph AstDataflowGraph { get; private set; }

        public ObservableDictionary<Identifier, ObservableHashSet<Definition>> ExternalDefinitions { get; private set; }

        /// <summary>
        /// Maps each dataflow node to the block node built for it; the edge loop uses it to
        /// translate the endpoints of each dataflow edge.
        /// </summary>
        private readonly Dictionary<GraphNode<IDataflowItem>, GraphNode<BasicBlock<TupleSequence>>> _astNodeToTupleNode;

        /// <summary>
        /// Items without a registered tuple provider get an empty block, so the graph keeps the
        /// shape of the dataflow graph.
        /// </summary>
        public TupleDataflowGraph(FlattenedDataflowGraph astDataflowGraph, TupleProviderManager tupleProviderManager)
            : base(new TupleGraphManager())
        {
            AstDataflowGraph = astDataflowGraph;
            ExternalDefinitions = new ObservableDictionary<Identifier, ObservableHashSet<Definition>>();
            _astNodeToTupleNode = new Dictionary<GraphNode<IDataflowItem>, GraphNode<BasicBlock<TupleSequence>>>();

            foreach (GraphNode<IDataflowItem> astNode in astDataflowGraph.Nodes)
            {
                var block = new BasicBlock<TupleSequence>();
                TupleProvider tupleProvider = GetTupleProvider(tupleProviderManager, astNode.Item);
                if (tupleProvider != null)
                {
                    // The block holds the three sequences in this order: prologue, inline,
                    // epilogue.
                    block.Add(tupleProvider.PrologueTupleSequence);
                    block.Add(tupleProvider.InlineTupleSequence);
                    block.Add(tupleProvider.EpilogueTupleSequence);
                }

                // The cast throws InvalidCastException if AddNode returns a node of another type.
                var tupleNode = (TupleDataflowGraphNode)AddNode(block);
                _astNodeToTupleNode.Add(astNode, tupleNode);

                // The node's existing definitions are merged before subscribing, since the handler
                // only reports later changes.
                foreach (var identifierDefinitionsPair in tupleNode.ExternalDefinitions)
                {
                    OnAddExternalDefinitions(identifierDefinitionsPair.Key, identifierDefinitionsPair.Value);
                }
                tupleNode.ExternalDefinitions.CollectionChanged += NodeExternalDefinitions_CollectionChanged;
            }

            foreach (GraphEdge<IDataflowItem> astEdge in astDataflowGraph.Edges)
            {
                // An edge whose source or sink is not in astDataflowGraph.Nodes throws
                // KeyNotFoundException here.
                AddEdge(_astNodeToTupleNode[astEdge.Source], _astNodeToTupleNode[astEdge.Sink], null, null, null);
            }
        }

        private static TupleProvider GetTupleProvider(TupleProviderManager tupleProviderManager, IDataflowItem dataflowItem)
        {
            // The manager throws KeyNotFoundException for an item without a usable provider.
            try
            {
                return tupleProviderManager[dataflowItem];
            }
            catch (KeyNotFoundException)
            {
                // Only KeyNotFoundException is caught; any other exception from the indexer
                // propagates out of the constructor.
                return null;
            }
        }

        private void NodeExternalDefinitions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (KeyValuePair<Identifier, ObservableHashSet<Definition>> identifierDefinitionsPair in e.OldItems)
                {
                    // Removed definitions are subtracted from the merged set, but the identifier
                    // key stays even when its set becomes empty.
                    if (ExternalDefinitions.ContainsKey(identifierDefinitionsPair.Key))
                    {
                        ExternalDefinitions[identifierDefinitionsPair.Key].ExceptWith(identifierDefinitionsPair.Value);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (KeyValuePair<Identifier, ObservableHashSet<Definition>> identifierDefinitionsPair in e.NewItems)
                {
                    OnAddExternalDefinitions(identifierDefinitionsPair.Key, identifierDefinitionsPair.Value);
                }
            }
        }

        /// <summary>
        /// The set is created on the first sight of an identifier, then unioned, so duplicates
        /// collapse. Example: node A adds x → {d1} and node B adds x → {d1, d2}, giving
        /// ExternalDefinitions[x] = {d1, d2}.
        /// </summary>
        private void OnAddExternalDefinitions(Identifier identifier, ObservableHashSet<Definition> definitions)
        {
            if (!ExternalDefinitions.ContainsKey(identifier))
            {
                ExternalDefinitions.Add(identifier, new ObservableHashSet<Definition>());
            }

            ExternalDefinitions[identifier].UnionWith(definitions);
        }
    }
}
