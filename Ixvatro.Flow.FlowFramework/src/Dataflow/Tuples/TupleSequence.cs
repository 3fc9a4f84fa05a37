/*
 * An ordered tuple list that keeps its own def-use index current as tuples, definitions and uses
 * come and go. It subscribes to its own CollectionChanged and to each member tuple's left- and
 * right-hand sides. From those events it maintains per-identifier sets of defining and using
 * tuples, DefinedIdentifiers, UsedIdentifiers, LastIdentifierDefinition and ExternalDefinitions.
 * Each use is bound to the nearest definition before its tuple via GetReplacementDefinition, which
 * falls back to the attached graph node when the sequence has none. Removing a definition rebinds
 * its readers the same way, and adding one moves readers in other sequences from the previous last
 * definition to the new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Graph;
using TupleDataflowGraphNode = Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs.TupleDataflowGraphNode;

namespace Ixvatro.Flow.FlowFramework.Dataflow.Tuples
{
    public class TupleSequence : VulcanCollection<Tuple>
    {
	    private TupleDataflowGraphNode _tupleDataflowGraphNode;
        /// <summary>
        /// Maps each identifier to the tuples here that define it; an identifier stays in
        /// DefinedIdentifiers and LastIdentifierDefinition only while its set is non-empty.
        /// </summary>
        private readonly Dictionary<Identifier, HashSet<Tuple>> _definedIdentifierTupleMapping;
        /// <summary>
        /// Maps each identifier to the tuples that use it; when a set empties, the identifier
        /// leaves UsedIdentifiers, though its empty entry stays here.
        /// </summary>
        private readonly Dictionary<Identifier, HashSet<Tuple>> _usedIdentifierTupleMapping;

	    /// <summary>
	    /// Graph node consulted by FindPredecessorDefinition when no tuple here defines an
	    /// identifier; while it is null, such uses are bound to null.
	    /// </summary>
	    public TupleDataflowGraphNode TupleDataflowGraphNode
	    {
		    get { return _tupleDataflowGraphNode; }
		    set
		    {
			    if (_tupleDataflowGraphNode != value)
			    {
				    _tupleDataflowGraphNode = value;
			    }
		    }
	    }

        public ObservableHashSet<Identifier> DefinedIdentifiers { get; private set; }
        public ObservableHashSet<Identifier> UsedIdentifiers { get; private set; }

        /// <summary>
        /// Definitions flagged IsExternal, grouped by identifier; the flag is read when a
        /// definition is registered, so setting it later has no effect here.
        /// </summary>
        public ObservableDictionary<Identifier, ObservableHashSet<Definition>> ExternalDefinitions { get; private set; }

        /// <summary>
        /// Holds the definition most recently registered for each identifier, or, after a backward
        /// scan from the end, the latest one by position.
        /// </summary>
        public ObservableDictionary<Identifier, Definition> LastIdentifierDefinition { get; private set; } 

        public TupleSequence()
        {
            DefinedIdentifiers = new ObservableHashSet<Identifier>();
           
            _definedIdentifierTupleMapping = new Dictionary<Identifier, HashSet<Tuple>>();

            UsedIdentifiers = new ObservableHashSet<Identifier>();
            _usedIdentifierTupleMapping = new Dictionary<Identifier, HashSet<Tuple>>();

            ExternalDefinitions = new ObservableDictionary<Identifier, ObservableHashSet<Definition>>();

            LastIdentifierDefinition = new ObservableDictionary<Identifier, Definition>();  


            // All bookkeeping is driven by this event, so tuples must be added and removed through
            // the collection for the index to stay correct.
            CollectionChanged += TupleSequenceCollectionChanged;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            foreach (Tuple tuple in this)
            {
                builder.AppendLine(tuple.ToString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Walks tuples in order, binding every use of the definition's identifier to it, and stops
        /// after the first tuple that also defines that identifier; that tuple's own uses are bound
        /// too, since they are visited first. Returns true only if such a defining tuple was
        /// reached before the end of the sequence.
        /// </summary>
        public bool PatchDefinition(Definition definition)
        {
            bool patched = false;

            Identifier identifier = definition.Identifier;
            foreach (Tuple tuple in this)
            {
                foreach (Use use in tuple.RightHandSide)
                {
                    if (use.Identifier.Equals(identifier))
                    {
                        use.Definition = definition;
                    }
                }

                if (tuple.LeftHandSide.Any(item => item.Identifier.Equals(identifier)))
                {
                    patched = true;
                    break;
                }
            }

            return patched;
        }

        private void TupleSequenceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals are processed first; OldStartingIndex gives the removed tuple's former
            // position, from which readers of its definitions are rebound.
            if (e.OldItems != null) { foreach (Tuple tuple in e.OldItems) { OnRemoveTuple(tuple, e.OldStartingIndex); } }
            if (e.NewItems != null) { foreach (Tuple tuple in e.NewItems) { OnAddTuple(tuple); } }
        }

        protected void OnAddTuple(Tuple tuple)
        {
            // The tuple's uses resolve against every tuple before its position in the sequence.
            foreach (Use use in tuple.RightHandSide)
            {
                OnAddTupleUse(tuple, use, IndexOf(tuple));
            }

            tuple.RightHandSide.CollectionChanged += TupleRightHandSideCollectionChanged;


            // Definitions come after uses, so registering them leaves this tuple's own definition
            // as the last one.
            foreach (Definition definition in tuple.LeftHandSide)
            {
                OnAddTupleDefinition(tuple, definition);
            }

            tuple.LeftHandSide.CollectionChanged += TupleLeftHandSideCollectionChanged;
        }

        /// <summary>
        /// Definitions go first so that uses elsewhere rebind to an earlier definition; then this
        /// tuple's own uses are unregistered and unbound.
        /// </summary>
        protected void OnRemoveTuple(Tuple tuple, int indexOfTuple)
        {
            foreach (Definition definition in tuple.LeftHandSide)
            {
                OnRemoveTupleDefinition(tuple, definition, indexOfTuple);
            }

            tuple.LeftHandSide.CollectionChanged -= TupleLeftHandSideCollectionChanged;

            foreach (Use use in tuple.RightHandSide)
            {
                OnRemoveTupleUse(tuple, use);
            }

            tuple.RightHandSide.CollectionChanged -= TupleRightHandSideCollectionChanged;
        }

        #region Definitions

        private void TupleLeftHandSideCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Here the tuple is still in the sequence, so IndexOf gives its position and the
            // rebinding scan starts just before it.
            if (e.OldItems != null) { foreach (Definition definition in e.OldItems) { OnRemoveTupleDefinition(definition.Tuple, definition, IndexOf(definition.Tuple)); } }
            if (e.NewItems != null) { foreach (Definition definition in e.NewItems) { OnAddTupleDefinition(definition.Tuple, definition); } }
        }

        protected void OnAddTupleDefinition(Tuple tuple, Definition definition)
        {
            // Readers of the previous last definition whose tuples lie outside this sequence are
            // moved to the new one, while uses inside keep their positional binding; the reference
            // set is copied because each rebinding removes an entry from it.
            if (LastIdentifierDefinition.ContainsKey(definition.Identifier))
            {
                foreach (DefinitionReference reference in new List<DefinitionReference>(LastIdentifierDefinition[definition.Identifier].DefinitionReferences))
                {
                    if (!Contains(reference.Use.Tuple))
                    {
                        reference.Use.Definition = definition;
                    }
                }
            }

           
            // The new definition becomes the last one for its identifier regardless of the tuple's
            // position.
            LastIdentifierDefinition[definition.Identifier] = definition;  

            if (!_definedIdentifierTupleMapping.ContainsKey(definition.Identifier))
            {
                _definedIdentifierTupleMapping.Add(definition.Identifier, new HashSet<Tuple>());
            }
            _definedIdentifierTupleMapping[definition.Identifier].Add(tuple);

            DefinedIdentifiers.Add(definition.Identifier);

            // Only definitions flagged IsExternal are recorded; others pass through unchanged.
            OnAddExternalDefinition(definition);
        }

        protected void OnRemoveTupleDefinition(Tuple tuple, Definition definition, int indexOfTuple)
        {
            if (_definedIdentifierTupleMapping.ContainsKey(definition.Identifier))
            {
                _definedIdentifierTupleMapping[definition.Identifier].Remove(tuple);

                // With no defining tuple left, the identifier is dropped from all definition
                // tracking.
                if (_definedIdentifierTupleMapping[definition.Identifier].Count == 0)
                {
                    LastIdentifierDefinition.Remove(definition.Identifier);
                    _definedIdentifierTupleMapping.Remove(definition.Identifier);
                    DefinedIdentifiers.Remove(definition.Identifier);

                    OnRemoveExternalDefinition(definition);
                }
                else
                {
                    // The result is discarded: scanning from Count is done for its side effect of
                    // recording the latest remaining definition in LastIdentifierDefinition.
                    GetReplacementDefinition(definition.Identifier, Count);
                }

                // Example: x is defined at positions 1 and 3, and tuple 3 is removed with
                // indexOfTuple 3. The scan from 3 finds position 1, and every use that read the
                // removed definition is rebound to it.
                Definition replacement = GetReplacementDefinition(definition.Identifier, indexOfTuple);
                // Copied because each rebinding removes an entry from the set being walked.
                foreach (DefinitionReference reference in new List<DefinitionReference>(definition.DefinitionReferences))
                {
                    reference.Use.Definition = replacement;
                }
            }
        }

        #endregion
        #region Uses

        private void TupleRightHandSideCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) { foreach (Use use in e.OldItems) { OnRemoveTupleUse(use.Tuple, use); } }
            // If use.Tuple isn't in this sequence, IndexOf gives -1, the backward scan is empty
            // and only the graph node lookup applies.
            if (e.NewItems != null) { foreach (Use use in e.NewItems) { OnAddTupleUse(use.Tuple, use, IndexOf(use.Tuple)); } }
        }

        /// <summary>
        /// Records the use in the identifier indexes without binding it to a definition;
        /// OnAddTupleUse builds on this.
        /// </summary>
        protected virtual void NoUpdateOnAddTupleUse(Tuple tuple, Use use, int indexOfTuple)
        {
            if (!_usedIdentifierTupleMapping.ContainsKey(use.Identifier))
            {
                _usedIdentifierTupleMapping.Add(use.Identifier, new HashSet<Tuple>());
            }
            _usedIdentifierTupleMapping[use.Identifier].Add(tuple);

            UsedIdentifiers.Add(use.Identifier);
        }

        protected virtual void OnAddTupleUse(Tuple tuple, Use use, int indexOfTuple)
        {
            NoUpdateOnAddTupleUse(tuple, use, indexOfTuple);
            
            // Binds to the nearest definition before the tuple's position, or to one from the
            // graph node when none exists here.
            use.Definition = this.GetReplacementDefinition(use.Identifier, indexOfTuple);
        }

        protected void NoUpdateOnRemoveTupleUse(Tuple tuple, Use use)
        {
            if (_usedIdentifierTupleMapping.ContainsKey(use.Identifier))
            {
                _usedIdentifierTupleMapping[use.Identifier].Remove(tuple);

                if (_usedIdentifierTupleMapping[use.Identifier].Count == 0)
                {
                    UsedIdentifiers.Remove(use.Identifier);
                }
            }
        }

        protected virtual void OnRemoveTupleUse(Tuple tuple, Use use)
        {
            NoUpdateOnRemoveTupleUse(tuple, use);
            // Clearing the definition also removes this use from the old definition's reference
            // set.
            use.Definition = null;
        }

        #endregion

        #region EXTERNAL DEFINITIONS

        protected void OnAddExternalDefinition(Definition definition)
        {
            if (definition.IsExternal)
            {
                if (!ExternalDefinitions.ContainsKey(definition.Identifier))
                {
                    ExternalDefinitions.Add(definition.Identifier, new ObservableHashSet<Definition>());
                }

                ExternalDefinitions[definition.Identifier].Add(definition);
            }
        }

        /// <summary>
        /// Removes the definition from its identifier's set but keeps the set itself, even when it
        /// becomes empty.
        /// </summary>
        protected void OnRemoveExternalDefinition(Definition definition)
        {
            if (ExternalDefinitions.ContainsKey(definition.Identifier))
            {
                ExternalDefinitions[definition.Identifier].Remove(definition);
            }
        }

        #endregion

        /// <summary>
        /// Scans backwards from just before indexOfTuple; the first defining tuple wins and is
        /// recorded in LastIdentifierDefinition when the scan starts at the end of the sequence.
        /// Example: with x defined at positions 1 and 3,
        /// index 5 yields position 3 and index 2 yields position 1.
        /// </summary>
        private Definition GetReplacementDefinition(Identifier identifier, int indexOfTuple)
        {
            Definition definition = null;
            for (int i = indexOfTuple - 1; i >= 0; i--)
            {
                // Within one tuple the first matching left-hand definition is taken; the inner
                // break only leaves that tuple, so the check below ends the outer scan.
                foreach (Definition temp in this[i].LeftHandSide)
                {
                    if (temp.Identifier.Equals(identifier))
                    {
                        definition = temp;

                        if (indexOfTuple >= Count)
                        {
                            LastIdentifierDefinition[identifier] = temp;
                        }

                        break;
                    }
                }

                if (definition != null)
                {
                    break;
                }
            }

            // No tuple before indexOfTuple defines the identifier, so the answer comes from the
            // graph node, or stays null when no node is attached.
            if (definition == null)
            {
                definition = this.FindPredecessorDefinition(identifier);
            }

            return definition;
        }

        private Definition FindPredecessorDefinition(Identifier identifier)
        {
            Definition definition = null;
            if (this.TupleDataflowGraphNode != null)
            {
                definition = this.TupleDataflowGraphNode.FindPreviousIdentifierDefinition(identifier, this);
            }

            return definition;
        }
    }
}
