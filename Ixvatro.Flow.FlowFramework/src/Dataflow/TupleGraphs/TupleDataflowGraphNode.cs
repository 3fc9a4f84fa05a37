/*
 * Keeps node-level summaries of a basic block of tuple sequences: which identifiers the block
 * defines and uses, which definition of each identifier reaches the end of the block, and the
 * external definitions merged from its sequences. The node subscribes to change events on the
 * block's list, on each sequence's LastIdentifierDefinition, UsedIdentifiers and
 * ExternalDefinitions, and on its own DominatedBy set, so these summaries follow every later
 * change. When a sequence gains a definition, the sequences after it are asked, in order, to patch
 * their uses until one reports success. When a dominating node's definitions change, uses in this
 * node are patched again from the nearest definition found by walking up the immediate-dominator
 * chain. The phi provider's inline sequence is put at index 0 before any sequence is registered.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow.TupleProviders;
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Graph;
using System.Collections.Specialized;

namespace Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs
{
  public class TupleDataflowGraphNode : GraphNode<BasicBlock<TupleSequence>>
  {
    /// <summary>
    /// Union of identifiers defined by the block's sequences; an identifier leaves this set only
    /// when no registered sequence defines it any more.
    /// </summary>
    public ObservableHashSet<Identifier> DefinedIdentifiers { get; private set; }
    /// <summary>
    /// Identifier to the set of sequences that define it, used like a reference count; a key exists
    /// exactly while the identifier is in DefinedIdentifiers.
    /// </summary>
    private readonly Dictionary<Identifier, HashSet<TupleSequence>> _definedIdentifierTupleProviderMapping;

    /// <summary>
    /// Union of identifiers used by the block's sequences; an identifier leaves this set when its
    /// sequence set in the mapping below becomes empty.
    /// </summary>
    public ObservableHashSet<Identifier> UsedIdentifiers { get; private set; }
    /// <summary>
    /// Identifier to the set of sequences that use it; an entry whose set became empty is kept, so
    /// a later use adds to it without re-creating it.
    /// </summary>
    private readonly Dictionary<Identifier, HashSet<TupleSequence>> _usedIdentifierTupleProviderMapping;

    /// <summary>
    /// Reverse lookup from a sequence's own LastIdentifierDefinition dictionary to that sequence,
    /// so the change handler can recover the sequence from the event sender.
    /// </summary>
    private Dictionary<ObservableDictionary<Identifier, Definition>, TupleSequence> _definedIdentifierCollectionToTupleSequenceMapping;
    /// <summary>
    /// Reverse lookup from a sequence's UsedIdentifiers set to that sequence, for the same purpose
    /// in the used-identifier handler.
    /// </summary>
    private Dictionary<ObservableHashSet<Identifier>, TupleSequence> _usedIdentifierCollectionToTupleSequenceMapping;
    /// <summary>
    /// For each defined identifier, the defining sequence with the highest index in Item;
    /// LastIdentifierDefinition holds that sequence's definition for the identifier.
    /// </summary>
    private Dictionary<Identifier, TupleSequence> _lastIdentifierDefiningTupleSequence;

    public PhiTupleProvider PhiTupleProvider { get; private set; }

    /// <summary>
    /// Per identifier, the definition that reaches the end of this block; dominated nodes subscribe
    /// to its changes and patch their own uses from it.
    /// </summary>
    public ObservableDictionary<Identifier, Definition> LastIdentifierDefinition { get; private set; }

    /// <summary>
    /// Per identifier, the union of the external definition sets reported by this block's
    /// sequences.
    /// </summary>
    public ObservableDictionary<Identifier, ObservableHashSet<Definition>> ExternalDefinitions { get; private set; }

    public TupleDataflowGraphNode(Graph<BasicBlock<TupleSequence>> graph, BasicBlock<TupleSequence> item) :
      base(graph, item)
    {
      DefinedIdentifiers = new ObservableHashSet<Identifier>();
      _definedIdentifierTupleProviderMapping = new Dictionary<Identifier, HashSet<TupleSequence>>();

      UsedIdentifiers = new ObservableHashSet<Identifier>();
      _usedIdentifierTupleProviderMapping = new Dictionary<Identifier, HashSet<TupleSequence>>();

      _definedIdentifierCollectionToTupleSequenceMapping = new Dictionary<ObservableDictionary<Identifier, Definition>, TupleSequence>();
      _usedIdentifierCollectionToTupleSequenceMapping = new Dictionary<ObservableHashSet<Identifier>, TupleSequence>();

      PhiTupleProvider = new PhiTupleProvider(this);
      _lastIdentifierDefiningTupleSequence = new Dictionary<Identifier, TupleSequence>();

      LastIdentifierDefinition = new ObservableDictionary<Identifier, Definition>();

      ExternalDefinitions = new ObservableDictionary<Identifier, ObservableHashSet<Definition>>();

      // The insert happens before Item_CollectionChanged is subscribed, so it does not reach that
      // handler here.
      Item.Insert(0, PhiTupleProvider.InlineTupleSequence);
      foreach (TupleSequence tupleSequence in item)
      {
        OnAddTupleSequence(tupleSequence);
      }
      // Subscribed only after the initial registration, so the loop above and the handler never
      // register the same sequence twice.
      Item.CollectionChanged += Item_CollectionChanged;
      DominatedBy.CollectionChanged += DominatedBy_CollectionChanged;
    }

    /// <summary>
    /// Old items are handled before new ones, so a replacement first drops the outgoing sequence's
    /// counts and then adds those of the incoming one.
    /// </summary>
    private void Item_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems != null)
      {
        foreach (TupleSequence tupleSequence in e.OldItems)
        {
          OnRemoveTupleSequence(tupleSequence);
        }
      }

      if (e.NewItems != null)
      {
        foreach (TupleSequence tupleSequence in e.NewItems)
        {
          OnAddTupleSequence(tupleSequence);
        }
      }
    }

    /// <summary>
    /// Called when a TupleSequence is added.
    /// </summary>
    /// <param name="tupleSequence">the added TupleSequence</param>
    protected void OnAddTupleSequence(TupleSequence tupleSequence)
    {
      // Back-reference to this node; OnRemoveTupleSequence sets it to null.
      tupleSequence.TupleDataflowGraphNode = this;

      // iterate over defined identifiers and add appropriately.
      foreach (Identifier identifier in tupleSequence.DefinedIdentifiers)
      {
        OnAddDefinedIdentifier(identifier, tupleSequence);
      }
      foreach (var identifierDefinitionsPair in tupleSequence.ExternalDefinitions)
      {
        OnAddExternalDefinitions(identifierDefinitionsPair.Key, identifierDefinitionsPair.Value);
      }

      // Registered before later changes can fire, because
      // TupleSequenceLastIdentifierDefinition_CollectionChanged looks the sender up here by
      // indexer and would throw on a missing key.
      _definedIdentifierCollectionToTupleSequenceMapping[tupleSequence.LastIdentifierDefinition] = tupleSequence;
      tupleSequence.LastIdentifierDefinition.CollectionChanged += TupleSequenceLastIdentifierDefinition_CollectionChanged;
      tupleSequence.ExternalDefinitions.CollectionChanged += TupleSequenceExternalDefinitions_CollectionChanged;

      // iterate over used identifiers and add appropriately
      foreach (Identifier usedIdentifier in tupleSequence.UsedIdentifiers)
      {
        OnAddUsedIdentifier(usedIdentifier, tupleSequence);
      }
      // The set's current contents were counted by the loop above; this subscription covers only
      // later additions and removals.
      tupleSequence.UsedIdentifiers.CollectionChanged += TupleSequenceUsedIdentifiers_CollectionChanged;
      _usedIdentifierCollectionToTupleSequenceMapping[tupleSequence.UsedIdentifiers] = tupleSequence;
    }

    /// <summary>
    /// Called when a TupleSequence is removed.
    /// </summary>
    /// <param name="tupleSequence">the removed TupleSequence</param>
    protected void OnRemoveTupleSequence(TupleSequence tupleSequence)
    {
      // iterate over defined identifiers and remove appropriately.
      foreach (Identifier identifier in tupleSequence.DefinedIdentifiers)
      {
        // Unregistration mirrors OnAddTupleSequence, removing the sequence's contributions and
        // unsubscribing from each of its collections.
        OnRemoveDefinedIdentifier(identifier, tupleSequence);
      }
      foreach (var identifierDefinitionsPair in tupleSequence.ExternalDefinitions)
      {
        OnRemoveExternalDefinitions(identifierDefinitionsPair.Key, identifierDefinitionsPair.Value);
      }
      _definedIdentifierCollectionToTupleSequenceMapping.Remove(tupleSequence.LastIdentifierDefinition);
      tupleSequence.LastIdentifierDefinition.CollectionChanged -= TupleSequenceLastIdentifierDefinition_CollectionChanged;
      tupleSequence.ExternalDefinitions.CollectionChanged -= TupleSequenceExternalDefinitions_CollectionChanged;

      // iterate over used identifiers and remove appropriately
      foreach (Identifier usedIdentifier in tupleSequence.UsedIdentifiers)
      {
        OnRemoveUsedIdentifier(usedIdentifier, tupleSequence);
      }
      tupleSequence.UsedIdentifiers.CollectionChanged -= TupleSequenceUsedIdentifiers_CollectionChanged;
      _usedIdentifierCollectionToTupleSequenceMapping.Remove(tupleSequence.UsedIdentifiers);

      tupleSequence.TupleDataflowGraphNode = null;
    }

    /// <summary>
    /// Each entry in OldItems and NewItems is a key/value pair; only the key is passed on, and the
    /// definition is read again from the sequence when it is added.
    /// </summary>
    private void TupleSequenceLastIdentifierDefinition_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      var lastIdentifierDefinition = sender as ObservableDictionary<Identifier, Definition>;
      TupleSequence tupleSequence = _definedIdentifierCollectionToTupleSequenceMapping[lastIdentifierDefinition];
      if (e.OldItems != null)
      {
        foreach (KeyValuePair<Identifier, Definition> kvp in e.OldItems)
        {
          OnRemoveDefinedIdentifier(kvp.Key, tupleSequence);
        }
      }

      if (e.NewItems != null)
      {
        foreach (KeyValuePair<Identifier, Definition> kvp in e.NewItems)
        {
          OnAddDefinedIdentifier(kvp.Key, tupleSequence);
        }
      }
    }

    /// <summary>
    /// Called when a new identifier is defined.
    /// </summary>
    /// <param name="identifier"></param>
    protected void OnAddDefinedIdentifier(Identifier identifier, TupleSequence tupleSequence)
    {
      // Update identifier-tuple mapping
      if (!_definedIdentifierTupleProviderMapping.ContainsKey(identifier))
      {
        // The first sequence to define an identifier becomes its last defining sequence by
        // default, so the index comparison below has something to compare against.
        _definedIdentifierTupleProviderMapping.Add(identifier, new HashSet<TupleSequence>());
        _lastIdentifierDefiningTupleSequence.Add(identifier, tupleSequence);
        LastIdentifierDefinition.Add(identifier, tupleSequence.LastIdentifierDefinition[identifier]);
      }
      _definedIdentifierTupleProviderMapping[identifier].Add(tupleSequence);

      int insertionIndex = Item.IndexOf(tupleSequence);
      // The newer sequence wins only with a strictly greater index. For example, with the
      // identifier defined at index 1, a definition added at index 3 takes over (3 > 1), while one
      // added at index 0 leaves index 1 as last.
      if (insertionIndex > Item.IndexOf(_lastIdentifierDefiningTupleSequence[identifier]))
      {
        _lastIdentifierDefiningTupleSequence[identifier] = tupleSequence;
        LastIdentifierDefinition[identifier] = tupleSequence.LastIdentifierDefinition[identifier];
      }

      // Update identifier definitions.
      DefinedIdentifiers.Add(identifier);

      // Need to patch statements (if any) after this one.
      Definition def = tupleSequence.LastIdentifierDefinition[identifier];

      // Walks the later sequences in order and stops at the first one whose PatchDefinition
      // returns true, so sequences after that one are not offered this definition.
      for (int i = insertionIndex + 1; i < Item.Count; ++i)
      {
        if (Item[i].PatchDefinition(def))
        {
          break;
        }
      }
    }

    /// <summary>
    /// Called when an identifier is no longer defined in the specified tuple sequence.
    /// </summary>
    /// <param name="identifier"></param>
    protected void OnRemoveDefinedIdentifier(Identifier identifier, TupleSequence tupleSequence)
    {
      // Update identifier-tuple mapping
      if (_definedIdentifierTupleProviderMapping.ContainsKey(identifier))
      {
        // Removing the sequence's share decides below whether the identifier is still defined
        // anywhere in the block.
        _definedIdentifierTupleProviderMapping[identifier].Remove(tupleSequence);

        // if no more sequences define a particular identifier, we remove it from our list of defined identifiers (and our mapping)
        if (_definedIdentifierTupleProviderMapping[identifier].Count == 0)
        {
          // The last defining sequence is gone, so the identifier is dropped from all four
          // structures; LastIdentifierDefinition's change event reaches dominated nodes.
          _definedIdentifierTupleProviderMapping.Remove(identifier);
          _lastIdentifierDefiningTupleSequence.Remove(identifier);
          LastIdentifierDefinition.Remove(identifier);
          DefinedIdentifiers.Remove(identifier);
        }
        else
        {
          // The remaining defining sequences are rescanned for the highest index. For example,
          // with definitions at indices 1 and 3, removing the one at 3 leaves index 1, and its
          // definition becomes the block's last one.
          int largestIndex = -1;
          TupleSequence nextLastIdentifierDefiningTupleSequence = null;
          foreach (TupleSequence lastIdentifierDefininingTupleSequence in _definedIdentifierTupleProviderMapping[identifier])
          {
            int index = Item.IndexOf(lastIdentifierDefininingTupleSequence);
            if (index > largestIndex)
            {
              nextLastIdentifierDefiningTupleSequence = lastIdentifierDefininingTupleSequence;
              largestIndex = index;
            }
          }
          _lastIdentifierDefiningTupleSequence[identifier] = nextLastIdentifierDefiningTupleSequence;
          LastIdentifierDefinition[identifier] = nextLastIdentifierDefiningTupleSequence.LastIdentifierDefinition[identifier];
        }

        // shouldn't have to do any patching, because the sequence must not be reachable from this
      }
    }

    /// <summary>
    /// Same pattern as the definition handler: the sender set is mapped back to its sequence,
    /// removals are handled first, then additions.
    /// </summary>
    private void TupleSequenceUsedIdentifiers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      ObservableHashSet<Identifier> usedIdentifiers = sender as ObservableHashSet<Identifier>;
      TupleSequence tupleSequence = _usedIdentifierCollectionToTupleSequenceMapping[usedIdentifiers];
      if (e.OldItems != null)
      {
        foreach (Identifier identifier in e.OldItems)
        {
          OnRemoveUsedIdentifier(identifier, tupleSequence);
        }
      }

      if (e.NewItems != null)
      {
        foreach (Identifier identifier in e.NewItems)
        {
          OnAddUsedIdentifier(identifier, tupleSequence);
        }
      }
    }

    /// <summary>
    /// Called when a new identifier is used.
    /// </summary>
    /// <param name="identifier"></param>
    protected void OnAddUsedIdentifier(Identifier identifier, TupleSequence tupleSequence)
    {
      // Update identifier-tuple mapping
      if (!_usedIdentifierTupleProviderMapping.ContainsKey(identifier))
      {
        // First use of this identifier in the block creates its sequence set.
        _usedIdentifierTupleProviderMapping.Add(identifier, new HashSet<TupleSequence>());
      }
      _usedIdentifierTupleProviderMapping[identifier].Add(tupleSequence);

      // Update used identifier list
      UsedIdentifiers.Add(identifier);
    }

    /// <summary>
    /// Called when an identifier is no longer used in the specified tuple sequence.
    /// </summary>
    /// <param name="identifier"></param>
    /// <param name="tupleSequence"></param>
    protected void OnRemoveUsedIdentifier(Identifier identifier, TupleSequence tupleSequence)
    {
      // Update identifier-tuple mapping
      if (_usedIdentifierTupleProviderMapping.ContainsKey(identifier))
      {
        // Only when no sequence uses the identifier any more is it removed from UsedIdentifiers.
        _usedIdentifierTupleProviderMapping[identifier].Remove(tupleSequence);

        // if no more sequences use a particular identifier, we remove it from our list of used identifiers
        if (_usedIdentifierTupleProviderMapping[identifier].Count == 0)
        {
          UsedIdentifiers.Remove(identifier);
        }
      }
    }

    /// <summary>
    /// DominatedBy comes from the base graph node; each dominator added or removed changes which
    /// outside definitions this node's uses can see.
    /// </summary>
    private void DominatedBy_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems != null)
      {
        foreach (TupleDataflowGraphNode tupleDataflowGraphNode in e.OldItems)
        {
          OnRemoveDominatedBy(tupleDataflowGraphNode);
        }
      }

      if (e.NewItems != null)
      {
        foreach (TupleDataflowGraphNode tupleDataflowGraphNode in e.NewItems)
        {
          OnAddDominatedBy(tupleDataflowGraphNode);
        }
      }
    }

    /// <summary>
    /// Called when a dominating node is added.
    /// </summary>
    /// <param name="tupleDataflowGraphNode">the added dominating node</param>
    protected void OnAddDominatedBy(TupleDataflowGraphNode tupleDataflowGraphNode)
    {
      // iterate over defined identifiers and add appropriately.
      foreach (Identifier identifier in tupleDataflowGraphNode.DefinedIdentifiers)
      {
        // Each identifier the dominator defines may change the definition that reaches uses in
        // this node.
        OnAddDominatedByDefinedIdentifier(identifier);
      }

      // Listening to the dominator's LastIdentifierDefinition means later definition changes in
      // that node are passed on here.
      tupleDataflowGraphNode.LastIdentifierDefinition.CollectionChanged += DominatedByLastIdentifierDefinition_CollectionChanged;
    }

    /// <summary>
    /// Called when a dominating node is removed.
    /// </summary>
    /// <param name="tupleDataflowGraphNode">the removed dominating node</param>
    protected void OnRemoveDominatedBy(TupleDataflowGraphNode tupleDataflowGraphNode)
    {
      // iterate over defined identifiers and remove appropriately.
      foreach (Identifier identifier in tupleDataflowGraphNode.DefinedIdentifiers)
      {
        OnRemoveDominatedByDefinedIdentifier(identifier);
      }

      // Patching for the removed dominator's identifiers happens before unsubscribing, while its
      // DefinedIdentifiers can still be read.
      tupleDataflowGraphNode.LastIdentifierDefinition.CollectionChanged -= DominatedByLastIdentifierDefinition_CollectionChanged;
    }

    /// <summary>
    /// Keys from removed and added entries of a dominator's LastIdentifierDefinition are treated
    /// the same way as identifiers of a removed or added dominator.
    /// </summary>
    private void DominatedByLastIdentifierDefinition_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems != null)
      {
        foreach (KeyValuePair<Identifier, Definition> lastIdentifierDefinition in e.OldItems)
        {
          OnRemoveDominatedByDefinedIdentifier(lastIdentifierDefinition.Key);
        }
      }

      if (e.NewItems != null)
      {
        foreach (KeyValuePair<Identifier, Definition> lastIdentifierDefinition in e.NewItems)
        {
          OnAddDominatedByDefinedIdentifier(lastIdentifierDefinition.Key);
        }
      }
    }

    /// <summary>
    /// Called when a new identifier is defined.
    /// </summary>
    /// <param name="identifier"></param>
    protected void OnAddDominatedByDefinedIdentifier(Identifier identifier)
    {
      // Only identifiers this block uses need patching; any others are ignored.
      if (UsedIdentifiers.Contains(identifier))
      {
        PatchIdentifierUses(identifier);
      }
    }

    protected void OnRemoveDominatedByDefinedIdentifier(Identifier identifier)
    {
      // After a dominating definition disappears, uses are patched again with whatever definition
      // is now found further up the chain; if none is found, nothing is patched.
      if (UsedIdentifiers.Contains(identifier))
      {
        PatchIdentifierUses(identifier);
      }
    }

    /// <summary>
    /// Sequences are offered the definition from index 0 onward, starting with the phi sequence,
    /// and the walk stops at the first PatchDefinition that returns true.
    /// </summary>
    private void PatchIdentifierUses(Identifier identifier)
    {
      Definition definition = FindPreviousNodeIdentifierDefinition(identifier);
      if (definition != null)
      {
        foreach (TupleSequence tupleSequence in Item)
        {
          if (tupleSequence.PatchDefinition(definition))
          {
            break;
          }
        }
      }
    }

    /// <summary>
    /// Find's the nearest definition to the given identifier.  The search is begun from the given requesting tuple sequence.
    /// </summary>
    /// <param name="identifier"></param>
    /// <param name="requestingTupleSequence"></param>
    public Definition FindPreviousIdentifierDefinition(Identifier identifier, TupleSequence requestingTupleSequence)
    {
      // Searches backward from the sequence just before the requester. For example, a requester at
      // index 3 checks indices 2, 1 and 0, returns the first match's last definition, and
      // otherwise falls back to the dominator chain.
      for (int i = Item.IndexOf(requestingTupleSequence) - 1; i >= 0; --i)
      {
        TupleSequence tupleSequence = Item[i];
        if (tupleSequence.DefinedIdentifiers.Contains(identifier))
        {
          return tupleSequence.LastIdentifierDefinition[identifier];
        }
      }
      return FindPreviousNodeIdentifierDefinition(identifier);
    }

    /// <summary>
    /// Find's the nearest definition of an identifier (beginning from the previous dominating node).  This definition is usually the one used
    /// to patch used identifiers within this node.
    /// </summary>
    /// <param name="identifier">the Identifier to find</param>
    public Definition FindPreviousNodeIdentifierDefinition(Identifier identifier)
    {
      // Each step moves to the immediate dominator; the loop ends when it reaches a node that is
      // null or not a TupleDataflowGraphNode, and the closest dominator whose end-of-block
      // definitions contain the identifier wins.
      for (TupleDataflowGraphNode tupleDataflowGraphNode = ImmediatelyDominatedBy as TupleDataflowGraphNode;
        tupleDataflowGraphNode != null; tupleDataflowGraphNode = tupleDataflowGraphNode.ImmediatelyDominatedBy as TupleDataflowGraphNode)
      {
        if (tupleDataflowGraphNode.LastIdentifierDefinition.ContainsKey(identifier))
        {
          return tupleDataflowGraphNode.LastIdentifierDefinition[identifier];
        }
      }

      // No dominating node defines the identifier; callers treat null as nothing to patch with.
      return null;
    }

    /// <summary>
    /// Each entry holds a whole definition set for an identifier, which is merged into or
    /// subtracted from the node's set for that identifier.
    /// </summary>
    private void TupleSequenceExternalDefinitions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems != null)
      {
        foreach (KeyValuePair<Identifier, ObservableHashSet<Definition>> identifierDefinitionsPair in e.OldItems)
        {
          OnRemoveExternalDefinitions(identifierDefinitionsPair.Key, identifierDefinitionsPair.Value);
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
    /// Called when an external identifier is available to the node.
    /// </summary>
    /// <param name="identifier"></param>
    protected void OnAddExternalDefinitions(Identifier identifier, ObservableHashSet<Definition> definitions)
    {
      // The node's set is created the first time any sequence reports external definitions for the
      // identifier.
      if (!ExternalDefinitions.ContainsKey(identifier))
      {
        ExternalDefinitions.Add(identifier, new ObservableHashSet<Definition>());
      }

      // UnionWith merges in place, so several sequences can contribute definitions to the same
      // identifier.
      ExternalDefinitions[identifier].UnionWith(definitions);
    }

    /// <summary>
    /// Called when an external identifier is no longer available to the node.
    /// </summary>
    /// <param name="identifier"></param>
    protected void OnRemoveExternalDefinitions(Identifier identifier, ObservableHashSet<Definition> definitions)
    {
      if (ExternalDefinitions.ContainsKey(identifier))
      {
        // ExceptWith removes the given definitions in place; the identifier's key remains even if
        // its set becomes empty.
        ExternalDefinitions[identifier].ExceptWith(definitions);
      }
    }
  }
}
