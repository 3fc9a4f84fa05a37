/*
 * Keeps a graph of dataflow items that holds only the definitions reaching a set of target
 * identifier names, and keeps it current as names or tuples change. Adding a name pulls in the
 * external definitions the tuple graph lists for it. Each definition adds its tuple's origin item
 * as a node, then OnAddUse and CreateNewEdge draw an edge from the definition behind each of its
 * inputs, recursing until the whole chain of inputs is in. Removal runs the same path backwards
 * and drops a definition once no use in the slice maps to it. Definitions without a dataflow item
 * cannot be nodes, so their users are bridged straight to the definitions behind them.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Ixvatro.Flow.FlowFramework.Dataflow.Tuples;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Graph;

namespace Ixvatro.Flow.FlowFramework.Dataflow
{
    public class DataflowSlice : DataflowGraph
    {
        /// <summary>
        /// Read once in the constructor with as, so it is null when the AST graph's SourceGraph is
        /// not a DataflowGraph; nothing else in this class reads it.
        /// </summary>
        public DataflowGraph SourceDataflowGraph { get; private set; }
        /// <summary>
        /// Supplies the external definitions looked up for each target name; the tuples reached
        /// from them are then watched directly through their own collections.
        /// </summary>
        public Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs.TupleDataflowGraph TupleDataflowGraph { get; private set; }
        /// <summary>
        /// Edits to this set drive the slice through the CollectionChanged subscription made in the
        /// constructor; it starts empty, so nothing is added until a name is.
        /// </summary>
        public ObservableHashSet<string> TargetIdentifierNames { get; private set; }

        /// <summary>
        /// Definitions of each tuple that are in the slice. A key exists exactly while the tuple's
        /// LeftHandSide and RightHandSide are subscribed to, and its set empties before the key is
        /// removed.
        /// </summary>
        private readonly Dictionary<Tuple, HashSet<Definition>> _tupleDefinitionMappings;
        /// <summary>
        /// Uses that produced an edge to each definition, or that read it when it has no dataflow
        /// item. When a set empties, the definition leaves the slice.
        /// </summary>
        private readonly Dictionary<Definition, HashSet<Use>> _definitionUseMappings;
        /// <summary>
        /// Edges drawn for each use, so removing the use removes exactly the edges it caused; a use
        /// bridged past item-less definitions can own several.
        /// </summary>
        private readonly Dictionary<Use, HashSet<GraphEdge<IDataflowItem>>> _useEdgeMappings;
        /// <summary>
        /// Uses parked under an item-less definition that got its first use before the definition
        /// itself was added; OnAddDefinition wires them to the definitions behind it and drops the
        /// entry.
        /// </summary>
        private readonly Dictionary<Definition, HashSet<Use>> _unmappedPhiDefinitionUsers;

        public DataflowSlice(Ixvatro.Flow.FlowFramework.Dataflow.TupleGraphs.TupleDataflowGraph tupleDataflowGraph)
            : base(new Ixvatro.Utility.Graph.DefaultManagement.DefaultGraphManager<IDataflowItem>())
        {
            this.PermitDuplicateNodeItems = false;
            this.ErrorOnDuplicateNodeAddAttempt = false;

            this._tupleDefinitionMappings = new Dictionary<Tuple, HashSet<Definition>>();
            this._definitionUseMappings = new Dictionary<Definition, HashSet<Use>>();
            this._useEdgeMappings = new Dictionary<Use, HashSet<GraphEdge<IDataflowItem>>>();
            this._unmappedPhiDefinitionUsers = new Dictionary<Definition, HashSet<Use>>();

            this.TupleDataflowGraph = tupleDataflowGraph;
            this.SourceDataflowGraph = this.TupleDataflowGraph.AstDataflowGraph.SourceGraph as DataflowGraph;
            this.TargetIdentifierNames = new ObservableHashSet<string>();
            this.TargetIdentifierNames.CollectionChanged += new NotifyCollectionChangedEventHandler(this.TargetIdentifierNames_CollectionChanged);
        }

        private void TargetIdentifierNames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Old items are handled before new ones, so a replace first removes the old name's
            // definitions and then adds the new name's.
            if (e.OldItems != null) foreach (string s in e.OldItems) { this.OnRemoveTargetIdentifierName(s); } 
            if (e.NewItems != null) foreach (string s in e.NewItems) { this.OnAddTargetIdentifierName(s); } 
        }

        protected void OnAddTargetIdentifierName(string targetIdentifierName)
        {
            Identifier targetIdentifierNameIdentifier = new Tuples.Identifier(targetIdentifierName);
            // A name with no external definitions changes nothing.
            if (this.TupleDataflowGraph.ExternalDefinitions.ContainsKey(targetIdentifierNameIdentifier))
            {
                foreach (Definition definition in this.TupleDataflowGraph.ExternalDefinitions[targetIdentifierNameIdentifier])
                {
                    this.OnAddDefinition(definition);
                }
            }
        }

        protected void OnRemoveTargetIdentifierName(string targetIdentifierName)
        {
            Identifier targetIdentifierNameIdentifier = new Tuples.Identifier(targetIdentifierName);
            if (this.TupleDataflowGraph.ExternalDefinitions.ContainsKey(targetIdentifierNameIdentifier))
            {
                foreach (Definition definition in this.TupleDataflowGraph.ExternalDefinitions[targetIdentifierNameIdentifier])
                {
                    this.OnRemoveDefinition(definition);
                }
            }
        }

        /// <summary>
        /// Fires only for tuples with a definition in the slice; a definition added to or removed
        /// from the left-hand side is handled like any other.
        /// </summary>
        private void TupleLeftHandSide_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) foreach (Definition d in e.OldItems) { this.OnRemoveDefinition(d); }
            if (e.NewItems != null) foreach (Definition d in e.NewItems) { this.OnAddDefinition(d); }
        }

        /// <summary>
        /// Adds a definition and, recursively, what it depends on. Example: for a tuple x = y + z
        /// with an item as origin, adding x's definition adds that item as a node; each right-hand
        /// use then runs OnAddUse, which draws an edge from the item defining y or z to this node
        /// and, when that definition had no uses yet, calls back here for it.
        /// </summary>
        protected void OnAddDefinition(Definition definition)
        {
            Tuple definitionTuple = definition.Tuple;
            // The first definition of a tuple registers it and subscribes to both sides, so later
            // edits to the tuple update the slice.
            if (!this._tupleDefinitionMappings.ContainsKey(definitionTuple))
            {
                this._tupleDefinitionMappings.Add(definitionTuple, new HashSet<Definition>());
                definitionTuple.LeftHandSide.CollectionChanged += new NotifyCollectionChangedEventHandler(this.TupleLeftHandSide_CollectionChanged);
                definitionTuple.RightHandSide.CollectionChanged += new NotifyCollectionChangedEventHandler(this.TupleRightHandSide_CollectionChanged);
            }

            // HashSet.Add returns false for a definition already present, so repeated calls,
            // including recursive ones around a cycle, do nothing more.
            if (this._tupleDefinitionMappings[definitionTuple].Add(definition))
            {
                // A tuple whose origin is not an IDataflowItem adds no node, but its inputs are
                // still followed.
                IDataflowItem definitionItem = definitionTuple.OriginAstNode as IDataflowItem;
                if (definitionItem != null)
                {
                    this.AddNode(definitionItem);
                }

                // Uses parked while this definition was outside the slice are taken out here and
                // wired in the loop below.
                HashSet<Use> tmpUnmappedPhiDefinitionUsers = new HashSet<Use>();
                if (this._unmappedPhiDefinitionUsers.ContainsKey(definition))
                {
                    tmpUnmappedPhiDefinitionUsers = this._unmappedPhiDefinitionUsers[definition];
                    this._unmappedPhiDefinitionUsers.Remove(definition);
                }

                foreach (Use use in definitionTuple.RightHandSide)
                {
                    this.OnAddUse(use);

                    // Each parked use is wired straight to the definition behind every input,
                    // skipping this item-less one. Example: a use u parked under d, whose inputs
                    // come from a and b, gets edges a to u and b to u and is mapped under a and b.
                    foreach(Use tmpUse in tmpUnmappedPhiDefinitionUsers)
                    {
                        this.OnAddUse(tmpUse, use.Definition);
                    }
                }
            }
        }
            
        
        /// <summary>
        /// Undoes OnAddDefinition; a definition whose tuple is not registered is ignored.
        /// </summary>
        protected void OnRemoveDefinition(Definition definition)
        {
            Tuple definitionTuple = definition.Tuple;
            if (this._tupleDefinitionMappings.ContainsKey(definitionTuple))
            {
                // The origin node and the inputs serve every definition of the tuple, so they
                // leave only with the last one.
                if (this._tupleDefinitionMappings[definitionTuple].Remove(definition) && this._tupleDefinitionMappings[definitionTuple].Count == 0)
                {
                    IDataflowItem definitionItem = definitionTuple.OriginAstNode as IDataflowItem;
                    if (definitionItem != null)
                    {
                        this.RemoveNode(this.FindNode(definitionItem));
                    }

                    // Releasing each input use may drop the definition behind it, so removal
                    // cascades back along the chain.
                    foreach (Use use in definitionTuple.RightHandSide)
                    {
                        this.OnRemoveUse(use);
                    }
                }
                
                // Once the tuple has no definitions left it is forgotten and its side collections
                // are no longer watched.
                if (this._tupleDefinitionMappings[definitionTuple].Count == 0)
                {
                    this._tupleDefinitionMappings.Remove(definitionTuple);
                    // A new delegate instance still unsubscribes the earlier one, because
                    // delegates compare equal by target and method.
                    definitionTuple.LeftHandSide.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.TupleLeftHandSide_CollectionChanged);
                    definitionTuple.RightHandSide.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.TupleRightHandSide_CollectionChanged);
                }
            }
        }

        /// <summary>
        /// Inputs added to or removed from a watched tuple's right-hand side are handled like those
        /// found when its definition was added.
        /// </summary>
        private void TupleRightHandSide_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null) foreach (Use u in e.OldItems) { this.OnRemoveUse(u); }
            if (e.NewItems != null) foreach (Use u in e.NewItems) { this.OnAddUse(u); }
        }

        /// <summary>
        /// Uses the use's own definition; the two-argument form is also called with another
        /// definition when bridging past an item-less one.
        /// </summary>
        protected void OnAddUse(Use use)
        {
            this.OnAddUse(use, use.Definition);
        }

        /// <summary>
        /// A null definition adds nothing.
        /// </summary>
        protected void OnAddUse(Use use, Definition definition)
        {           
            if (definition != null)
            {
                if (!this._definitionUseMappings.ContainsKey(definition))
                {
                    this._definitionUseMappings.Add(definition, new HashSet<Use>());
                }

                // Count is read before CreateNewEdge. The first use pulls the definition, and
                // through it its own inputs, into the slice. An item-less definition maps every
                // use, so only its first use reaches OnAddDefinition here.
                bool newDefinition = this._definitionUseMappings[definition].Count == 0;
                this.CreateNewEdge(definition, use);
                if (newDefinition)
                {
                    this.OnAddDefinition(definition);
                }
            }
        }

        /// <summary>
        /// Releases a use from its definition and from every definition it was bridged to, removes
        /// its edges and unparks it. Emptied sets stay as keys, so a later OnAddUse reads Count ==
        /// 0 and treats the definition as new again.
        /// </summary>
        protected void OnRemoveUse(Use use)
        {
            if (use.Definition != null)
            {
                if (this._definitionUseMappings.ContainsKey(use.Definition))
                {
                    this._definitionUseMappings[use.Definition].Remove(use);

                    if (this._definitionUseMappings[use.Definition].Count == 0)
                    {
                        this.OnRemoveDefinition(use.Definition);
                    }

                    // A use wired through an item-less definition is also mapped under the
                    // definitions behind it. It leaves those too, and one left without uses leaves
                    // the slice.
                    foreach (Definition inputDefinition in new List<Definition>(this._definitionUseMappings.Keys))
                    {
                        if (this._definitionUseMappings[inputDefinition].Remove(use) && this._definitionUseMappings[inputDefinition].Count == 0)
                        {
                            this.OnRemoveDefinition(inputDefinition);
                        }
                    }

                    // Every edge recorded for the use is removed and the record dropped, whether
                    // or not a definition left the slice above.
                    if (this._useEdgeMappings.ContainsKey(use))
                    {
                        foreach (GraphEdge<IDataflowItem> edge in this._useEdgeMappings[use])
                        {
                            this.RemoveEdge(edge);
                        }
                        this._useEdgeMappings.Remove(use);
                    }
                }

                // A use still parked under a definition not yet added is unparked, and an emptied
                // entry is dropped so OnAddDefinition finds nothing to wire.
                if (this._unmappedPhiDefinitionUsers.ContainsKey(use.Definition))
                {
                    this._unmappedPhiDefinitionUsers[use.Definition].Remove(use);
                    if (this._unmappedPhiDefinitionUsers[use.Definition].Count == 0)
                    {
                        this._unmappedPhiDefinitionUsers.Remove(use.Definition);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the use under the definition and draws its edge; OnAddUse reads the mapping's count
        /// before calling to learn whether the definition is new.
        /// </summary>
        private void CreateNewEdge(Definition definition, Use use)
        {
            IDataflowItem definitionDataflowItem = definition.Tuple.OriginAstNode as IDataflowItem;
            IDataflowItem useDataflowItem = use.Tuple.OriginAstNode as IDataflowItem;

            // An item-less definition cannot be an edge end. Each of its uses is mapped to it all
            // the same, so it stays while one remains. Its first use is parked until the
            // definition is added; a later one is wired at once to the definitions behind it.
            if (definitionDataflowItem == null && this._definitionUseMappings[definition].Add(use))
            {
                // Example: the second use u2 of an item-less d with inputs from a and b runs
                // OnAddUse(u2, a) and OnAddUse(u2, b), each recursing again if a or b is item-less
                // too.
                if (this._definitionUseMappings[definition].Count > 1)
                {
                    foreach (Use inputUse in definition.Tuple.RightHandSide) { this.OnAddUse(use, inputUse.Definition); }
                }
                else
                {
                    if (!this._unmappedPhiDefinitionUsers.ContainsKey(definition))
                    {
                        this._unmappedPhiDefinitionUsers.Add(definition, new HashSet<Use>());
                    }
                    this._unmappedPhiDefinitionUsers[definition].Add(use);
                }
            }

            // A use of a definition with a dataflow item is mapped only when an edge is drawn.
            // Both ends need dataflow items, and two tuples sharing one item get no self-loop. The
            // && short-circuit leaves the mapping unchanged otherwise.
            if (definitionDataflowItem != null
                && useDataflowItem != null
                && definitionDataflowItem != useDataflowItem                
                && this._definitionUseMappings[definition].Add(use))
            {
                // The new edge is recorded under the use so OnRemoveUse can take it out again.
                GraphEdge<IDataflowItem> newEdge = this.AddEdge(definitionDataflowItem, useDataflowItem);
                if (!this._useEdgeMappings.ContainsKey(use))
                {
                    this._useEdgeMappings.Add(use, new HashSet<GraphEdge<IDataflowItem>>());
                }
                this._useEdgeMappings[use].Add(newEdge);
            }
        }

        /// <summary>
        /// Only the target-name subscription is removed here, after base.Dispose has run.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            this.TargetIdentifierNames.CollectionChanged -= new NotifyCollectionChangedEventHandler(TargetIdentifierNames_CollectionChanged);
        }
    }
}
