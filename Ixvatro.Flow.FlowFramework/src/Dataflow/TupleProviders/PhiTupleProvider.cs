/*
 * Maintains the phi tuples of one graph node. For every identifier defined in a node listed in the
 * node's DominanceFrontierOf collection, it keeps one Phi tuple in the inline sequence. That
 * tuple's right-hand side holds one use per distinct definition reached by walking the dominator
 * chain from each immediate predecessor. The constructor seeds these tuples and subscribes to
 * change events of DominanceFrontierOf and of each listed node's LastIdentifierDefinition, so
 * later edits flow through AddDefinedIdentifier and RemoveDefinedIdentifier. Both rebuild operands
 * with DominatorSearch, and a phi tuple left with no operands is dropped.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs;
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;

namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders
{
    /// <summary>
    /// Prime interface for the dominance frontier of a particular TupleDataflowGraphNode (aka Basic Block).
    /// Provides Phi function field names for the Phi functions of this basic block.
    /// Instanced in the basic block's Inline Tuple Sequence to provide implicit Phi functions created along the Dominance Frontier.
    /// </summary>
    public class PhiTupleProvider : TupleProvider
    {
        #region TupleDataflowGraphNode Reference

        /// <summary>
        /// The node whose DominanceFrontierOf and ImmediatePredecessors drive phi placement; it is
        /// set once in the constructor.
        /// </summary>
        public TupleDataflowGraphNode TupleDataflowGraphNode { get; private set; }

        #endregion
        #region Backing Fields

        /// <summary>
        /// One phi tuple per identifier; every tuple here is also in InlineTupleSequence, and the
        /// two are always added to and removed from together.
        /// </summary>
        private readonly Dictionary<Identifier, Tuple> _identifierPhiTuples;

        #endregion
        #region Constructors

        public PhiTupleProvider(TupleDataflowGraphNode tupleDataflowGraphNode)
        {
            _identifierPhiTuples = new Dictionary<Identifier, Tuple>();

            // Replaces the plain inline sequence made by the base constructor, so phi tuples live
            // in a PhiTupleSequence; this must happen before the loops below, which add to it.
            InlineTupleSequence = new PhiTupleSequence();

            TupleDataflowGraphNode = tupleDataflowGraphNode;

            // An identifier defined in several listed nodes still gets one phi tuple, because
            // AddDefinedIdentifier reuses an existing entry and only refreshes its operands.
            foreach (TupleDataflowGraphNode dominanceFrontierNode in TupleDataflowGraphNode.DominanceFrontierOf)
            {
                foreach (Identifier identifier in dominanceFrontierNode.DefinedIdentifiers)
                {
                    AddDefinedIdentifier(identifier);
                }

                // Subscribing per listed node keeps the phi set in step when that node gains or
                // loses a last definition.
                dominanceFrontierNode.LastIdentifierDefinition.CollectionChanged += DominanceFrontierOfDefinedIdentifiersCollectionChanged;
            }

            // Subscribed after seeding, so nodes already listed are handled above and only later
            // changes arrive through the handler.
            TupleDataflowGraphNode.DominanceFrontierOf.CollectionChanged += DominanceFrontierOfCollectionChanged;
        }

        #endregion
        #region TupleProvider Members

        /// <summary>
        /// The phi tuples of this node, held in its inline sequence.
        /// </summary>
        public override TupleSequence Tuple
        {
            get { return InlineTupleSequence; }
        }

        #endregion
        #region Event Handling

        /// <summary>
        /// Old items are handled before new ones, so a replace event first detaches the outgoing
        /// node and drops its identifiers, then seeds and subscribes the incoming node.
        /// </summary>
        private void DominanceFrontierOfCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TupleDataflowGraphNode dominanceFrontierNode in e.OldItems)
                {
                    // Unsubscribing first stops further events from a node that is no longer
                    // listed.
                    dominanceFrontierNode.LastIdentifierDefinition.CollectionChanged -= DominanceFrontierOfDefinedIdentifiersCollectionChanged;

                    foreach (Identifier identifier in dominanceFrontierNode.DefinedIdentifiers)
                    {
                        RemoveDefinedIdentifier(identifier);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (TupleDataflowGraphNode dominanceFrontierNode in e.NewItems)
                {
                    foreach (Identifier identifier in dominanceFrontierNode.DefinedIdentifiers)
                    {
                        AddDefinedIdentifier(identifier);
                    }

                    dominanceFrontierNode.LastIdentifierDefinition.CollectionChanged += DominanceFrontierOfDefinedIdentifiersCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Items here are identifier/definition pairs; only the key is used, because the operand
        /// search reads definitions afresh from the dominator chain.
        /// </summary>
        private void DominanceFrontierOfDefinedIdentifiersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (KeyValuePair<Identifier, Definition> identifier in e.OldItems)
                {
                    RemoveDefinedIdentifier(identifier.Key);
                }
            }

            if (e.NewItems != null)
            {
                foreach (KeyValuePair<Identifier, Definition> identifier in e.NewItems)
                {
                    AddDefinedIdentifier(identifier.Key);
                }
            }
        }

        #region Dominance Frontier Search

        /// <summary>
        /// Creates the phi tuple on first sight, then always recomputes its operands, so a repeat
        /// call for the same identifier only refreshes. Example: if no predecessor's dominator
        /// chain holds a definition of x, the tuple created here is removed again before returning.
        /// </summary>
        private void AddDefinedIdentifier(Identifier identifier)
        {
            if (!_identifierPhiTuples.ContainsKey(identifier))
            {
                Tuple newTuple = new Tuple(Opcode.Phi);
                // The phi defines the identifier itself; its operands are filled in by
                // DominatorSearch below.
                newTuple.LeftHandSide.Add(new Definition(identifier));

                _identifierPhiTuples.Add(identifier, newTuple);
                InlineTupleSequence.Add(newTuple);
            }

            DominatorSearch(identifier);

            Tuple phiTuple = _identifierPhiTuples[identifier];
            if (phiTuple.RightHandSide.Count == 0)
            {
                _identifierPhiTuples.Remove(identifier);
                InlineTupleSequence.Remove(phiTuple);
            }
        }

        /// <summary>
        /// Does nothing for an identifier without a phi tuple. While the node still lists frontier
        /// nodes, operands are recomputed and the tuple survives only if any remain; with an empty
        /// list the tuple is removed outright.
        /// </summary>
        private void RemoveDefinedIdentifier(Identifier identifier)
        {
            if (_identifierPhiTuples.ContainsKey(identifier))
            {
                Tuple phiTuple = _identifierPhiTuples[identifier];
                if (TupleDataflowGraphNode.DominanceFrontierOf.Count > 0)
                {
                    DominatorSearch(identifier);
                    if (phiTuple.RightHandSide.Count == 0)
                    {
                        _identifierPhiTuples.Remove(identifier);
                        InlineTupleSequence.Remove(phiTuple);
                    }
                }
                else
                {
                    _identifierPhiTuples.Remove(identifier);
                    InlineTupleSequence.Remove(phiTuple);
                }
            }
        }

        /// <summary>
        /// Rebuilds the operand list from scratch: it clears the list, then asks each immediate
        /// predecessor for the definition reached up its dominator chain. A predecessor with no
        /// definition adds nothing, and a definition already present is not added twice. Example:
        /// predecessors P1 and P2, both dominated by block B, which holds the only last definition
        /// of x, yield a single use bound to B's definition.
        /// </summary>
        private void DominatorSearch(Identifier identifier)
        {
            Tuple phiTuple = _identifierPhiTuples[identifier];

            // Iterates over a copy because removal changes the list being walked.
            foreach (Use temp in new List<Use>(phiTuple.RightHandSide))
            {
                phiTuple.RightHandSide.Remove(temp);
            }

            foreach (TupleDataflowGraphNode predecessorNode in TupleDataflowGraphNode.ImmediatePredecessors)
            {
                Definition newDefinition = FindDominanceFrontierOfIdentifierDefinition(predecessorNode, identifier);

                if (newDefinition != null && !phiTuple.RightHandSide.Any(item => item.Definition == newDefinition))
                {
                    // Binding through the Definition setter also registers the use in that
                    // definition's reference set.
                    phiTuple.RightHandSide.Add(new Use(identifier) { Definition = newDefinition });
                }
            }
        }

        /// <summary>
        /// Checks the encompassing convergence graph for the definition of the identifier.
        /// </summary>
        public Definition FindDominanceFrontierOfIdentifierDefinition(TupleDataflowGraphNode startNode, Identifier identifier)
        {
            // Walks up the immediate-dominator chain from startNode, stopping at the root.
            // The first node holding a last definition for
            // the identifier wins; null if none does.
            for (TupleDataflowGraphNode node = startNode; node != null; node = node.ImmediatelyDominatedBy as TupleDataflowGraphNode)
            {
                // Only a node's last definition of the identifier counts. A dominator that isn't a
                // TupleDataflowGraphNode also ends the walk, because the cast gives null.
                if (node.LastIdentifierDefinition.ContainsKey(identifier))
                {
                    return node.LastIdentifierDefinition[identifier];
                }
            }

            return null;
        }

        #endregion

        #endregion
    }
}
