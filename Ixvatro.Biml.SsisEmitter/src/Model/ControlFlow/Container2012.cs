using IContainer = Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow.IContainer;
using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Files;
using Ixvatro.Utility.Xml;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Linq;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    /// <summary>
    /// SsisEmitter Container2012
    /// 
    /// Specifies a container that supports looping for SSIS control flows.
    /// </summary>
    public class Container2012 : Executable2012, IContainer
    {
        private VulcanCollection<Executable> _executables;
        private VulcanCollection<PrecedenceConstraint> _precedenceConstraints;
        private VulcanCollection<ForEachVariableMapping> _forEachVariableMappings;
        private Executable _forEachEnumerator;

        /// <summary>
        /// Public constructor for Container2012.
        /// </summary>
        /// <param name="parentItem">A reference to the parent structure that contains this object.</param>
        public Container2012(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The collections are created here and never replaced afterwards, so the Executables,
            // PrecedenceConstraints and ForEachVariableMappings getters never return null. Only
            // ForEachEnumerator can be null.
            InitializeAstNode();
            Container.PopulateDefaultContainerValues(this, SsisVersion.Sql2012);
        }

        /// <summary>
        /// Converts the provided executable or event handler name to a BIDSHelper ID used to reference that executable.
        /// </summary>
        /// <param name="name">The provided executable or event handler name reference.</param>
        /// <returns>The converted executable or eventHandler ID.</returns>
        public string GetExecutableId(string name)
        {
            // The cast selects the IContainer overload of the shared Container helper.
            return Container.GetExecutableId((IContainer)this, name);
        }

        /// <summary>
        /// Converts the provided executable or event handler name to the first segment of a DTSID reference.
        /// </summary>
        /// <param name="name">The provided executable or event handler name reference.</param>
        /// <returns>The converted reference prefix.</returns>
        public string GetExecutableRefId(string name)
        {
            return Container.GetExecutableRefId((IContainer)this, name);
        }

        /// <summary>
        /// Specifies the executables for the container.
        /// 
        /// 
        /// ComplexType Not Documented
        /// 
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Executable", PropertyRole.AlwaysCollectionElement, SchemaType.Component2012, true)]
        public VulcanCollection<Executable> Executables
        {
            get
            {
                return _executables;
            }
        }

        /// <summary>
        /// Specifies the precedence constraints that divide work in the container.
        /// 
        /// 
        /// ComplexType Not Documented
        /// 
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}PrecedenceConstraint", PropertyRole.AlwaysCollectionElement, SchemaType.Component2012, true)]
        public VulcanCollection<PrecedenceConstraint> PrecedenceConstraints
        {
            get
            {
                return _precedenceConstraints;
            }
        }

        /// <summary>
        /// Specifies the variable mapping for the container.
        /// 
        /// 
        /// ComplexType Not Documented
        /// 
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}ForEachVariableMapping", PropertyRole.AlwaysCollectionElement, SchemaType.Component2012, true)]
        public VulcanCollection<ForEachVariableMapping> ForEachVariableMappings
        {
            get
            {
                return _forEachVariableMappings;
            }
        }

        /// <summary>
        /// Specifies the method by which the container enumerates.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}ForEachEnumerator", PropertyRole.AlwaysCollectionElement, SchemaType.Component2012, false)]
        public Executable ForEachEnumerator
        {
            get
            {
                return _forEachEnumerator;
            }
            set
            {
                // When the node is read-only and the override flag is off, the assignment is
                // silently ignored. No exception is thrown.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // With the change infrastructure disabled, the field is stored without tagging
                    // the new value's XmlMapping and without raising any notification.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        _forEachEnumerator = value;
                        return;
                    }

                    // This is a reference comparison through object casts, so any equality
                    // overloads are skipped. Assigning the same instance again changes nothing and
                    // raises no event.
                    if ((object)_forEachEnumerator != (object)value)
                    {
                        var oldValue = _forEachEnumerator;
                        _forEachEnumerator = value;
                        // Null is accepted and clears the enumerator. The change event still
                        // fires, with the old value attached.
                        if (_forEachEnumerator != null)
                        {
                            // This tags the new child with the property it hangs from, in the same
                            // way the collection handlers tag added items.
                            _forEachEnumerator.XmlMapping.PropertyName = "ForEachEnumerator";
                        }

                        VulcanOnPropertyChanged("ForEachEnumerator", oldValue, _forEachEnumerator);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ForEachEnumerator"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Provides a way to dynamically access the properties in the AST.
        /// </summary>
        /// <param name="propertyName">Name of the property to access</param>
        /// <returns>The resulting retrieved property</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            if (propertyName == "Executables")
            {
                return this.Executables;
            }

            if (propertyName == "PrecedenceConstraints")
            {
                return this.PrecedenceConstraints;
            }

            if (propertyName == "ForEachVariableMappings")
            {
                return this.ForEachVariableMappings;
            }

            if (propertyName == "ForEachEnumerator")
            {
                return this.ForEachEnumerator;
            }

            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Provides a way to notify collection properties of a change from a child's notification.
        /// </summary>
        /// <param name="sender">The sender of the notification</param>
        /// <param name="propertyName">The property name associated with the collection being updated</param>
        /// <param name="e">The notification changed event args that should be propagated by the collection</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        override public void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The three names are distinct, so at most one handler runs. The base method is always
            // called afterwards.
            if (propertyName == "Executables")
            {
                _executables_CollectionChanged(sender, e); // Tell us we have to regenerate the default structure
            }

            if (propertyName == "PrecedenceConstraints")
            {
                _precedenceConstraints_CollectionChanged(sender, e); // Tell us we have to regenerate the default structure
            }

            if (propertyName == "ForEachVariableMappings")
            {
                _forEachVariableMappings_CollectionChanged(sender, e); // Tell us we have to regenerate the default structure
            }

            base.NotifyCollectionPropertyChanged(sender, propertyName, e); // Call base method to notify parent
        }

        /// <summary>
        /// Occurs when [collection property changed] for Executables.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void _executables_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Replace tag the incoming items. Remove, Move and Reset leave items
            // untouched, and NewItems is read only in these two cases.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach (IFrameworkItem item in e.NewItems)
                {
                    item.XmlMapping.PropertyName = "Executables";
                }
            }

            VulcanOnCollectionPropertyChanged("Executables", e);
            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Executables", e);
            }
        }

        /// <summary>
        /// Occurs when [collection property changed] for PrecedenceConstraints.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void _precedenceConstraints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach (IFrameworkItem item in e.NewItems)
                {
                    item.XmlMapping.PropertyName = "PrecedenceConstraints";
                }
            }

            VulcanOnCollectionPropertyChanged("PrecedenceConstraints", e);
            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "PrecedenceConstraints", e);
            }
        }

        /// <summary>
        /// Occurs when [collection property changed] for ForEachVariableMappings.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void _forEachVariableMappings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach (IFrameworkItem item in e.NewItems)
                {
                    item.XmlMapping.PropertyName = "ForEachVariableMappings";
                }
            }

            VulcanOnCollectionPropertyChanged("ForEachVariableMappings", e);
            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "ForEachVariableMappings", e);
            }
        }

        /// <summary>
        /// Copies the values of the provided IFrameworkItem into this object.
        /// </summary>
        /// <param name="frameworkItem">The item to copy</param>
        /// <param name="unboundReferences">The list of unbound references in the source item being copied.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        override public void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Copying always throws for this language. Use Duplicate or DuplicateInto instead.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        /// <summary>
        /// Merges the provided IFrameworkItem into this object by overwriting existing properties and adding missing collection node entries from the other item.
        /// </summary>
        /// <param name="frameworkItem">The item to merge into this item.</param>
        /// <param name="unboundReferences">The list of unbound references in the source item being merged.</param>
        /// <param name="mergeBoundXObjects">Indicates whether to merge the bound XObject references that were initially imported at the time parsing took place. This boolean should typically be disabled when building new insertions/replacements in a new tree.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        override public void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        /// <summary>
        /// Emits the corresponding XText for an action on this node.
        /// </summary>
        /// <param name="action">Indicates the type of action to take on this node, such as replacement or removal.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        override public void EmitXmlForAction(Ixvatro.Flow.FlowFramework.Engine.Actions.AstEnginePropertyAction action)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        /// <summary>
        /// Emits the corresponding XText for a particular property of this node.
        /// </summary>
        /// <param name="propertyName">Indicates the property for which to emit XText.</param>
        /// <param name="index">The index corresponding to a position in a collection.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        override public void EmitXmlForProperty(string propertyName, int index)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        /// <summary>
        /// Initializes all non serialized fields in the current structure.
        /// </summary>
        private void InitializeAstNode()
        {
            // These PropertyName strings must match the names tested in
            // NotifyCollectionPropertyChanged, GetPropertyValue and the handlers. Keep all of them
            // in step when renaming.
            _executables = new VulcanCollection<Executable>() { ParentItem = this, PropertyName = "Executables" };
            _precedenceConstraints = new VulcanCollection<PrecedenceConstraint>() { ParentItem = this, PropertyName = "PrecedenceConstraints" };
            _forEachVariableMappings = new VulcanCollection<ForEachVariableMapping>() { ParentItem = this, PropertyName = "ForEachVariableMappings" };
        }

        /// <summary>
        /// The children of this node considered to be constituted by definition as opposed to by reference.
        /// </summary>
        /// <returns>An enumeration of all the IFrameworkItems considered to be 'defined' by this node.</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The order is base nodes, then executables, constraints, mappings, and the enumerator
            // last. The enumerator counts as defined by this node, not as a reference.
            var definedAstNodes = new VulcanCollection<IFrameworkItem>();
            definedAstNodes.AddRange(base.DefinedAstNodes());

            if (_executables != null)
            {
                foreach (var element in _executables)
                {
                    definedAstNodes.Add(element);
                }
            }

            if (_precedenceConstraints != null)
            {
                foreach (var element in _precedenceConstraints)
                {
                    definedAstNodes.Add(element);
                }
            }

            if (_forEachVariableMappings != null)
            {
                foreach (var element in _forEachVariableMappings)
                {
                    definedAstNodes.Add(element);
                }
            }

            if (_forEachEnumerator != null)
            {
                definedAstNodes.Add(_forEachEnumerator);
            }

            return definedAstNodes;
        }

        /// <summary>
        /// Gets the scope boundaries used for binding references within this node.
        /// </summary>
        /// <returns>An enumerable of scope nodes instances for binding</returns>
        public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Binding uses only this node's own scope boundary.
            return new System.Collections.Generic.List<IScopeBoundary>() { ScopeBoundary };
        }

        /// <summary>
        /// Duplicates the current structure.
        /// </summary>
        /// <returns>A reference to the newly duplicated object.</returns>
        public override IFrameworkItem Duplicate()
        {
            // The copy keeps the original's parent.
            return Duplicate(ParentItem);
        }

        /// <summary>
        /// Duplicate object.
        /// </summary>
        /// <param name="duplicateMapping">The duplicate mappings.</param>
        /// <returns>A reference to the newly duplicated object.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Duplicates the current structure.
        /// </summary>
        /// <param name="parentItem">The new parent item to use for this item in the newly duplicated object.</param>
        /// <returns>A reference to the newly duplicated object.</returns>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Duplicates the current structure.
        /// </summary>
        /// <param name="parentItem">The new parent item to use for this item in the newly duplicated object.</param>
        /// <param name="duplicateMapping">The duplicate mappings.</param>
        /// <returns>A reference to the newly duplicated object.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // This call fills duplicateMapping with a source-to-copy pair for this node and the
            // nodes it defines. Every indexer lookup below relies on those entries and throws
            // KeyNotFoundException if an entry is missing.
            Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);

            // The same mapping is passed down the whole subtree, so each child looks up its own
            // copy rather than creating a second one.
            DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        /// <summary>
        /// Duplicates the current structure into the provided target object.
        /// </summary>
        /// <param name="targetItem">The target item.</param>
        /// <param name="duplicateMapping">The duplicate mappings.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // The target must be a Container2012 or a subclass of it. A null target or any other
            // type throws ArgumentException.
            if (targetItem == null || !typeof(Container2012).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            var target = (Container2012)targetItem;

            foreach (var collectionItem in Executables)
            {
                // Each child copy is added to the target's collection before its own contents are
                // copied into it. The copies keep the source order.
                var newCollectionItem = (Executable)duplicateMapping[collectionItem];
                target.Executables.Add(newCollectionItem);
                collectionItem.DuplicateInto(newCollectionItem, duplicateMapping);
            }

            foreach (var collectionItem in PrecedenceConstraints)
            {
                var newCollectionItem = (PrecedenceConstraint)duplicateMapping[collectionItem];
                target.PrecedenceConstraints.Add(newCollectionItem);
                collectionItem.DuplicateInto(newCollectionItem, duplicateMapping);
            }

            foreach (var collectionItem in ForEachVariableMappings)
            {
                var newCollectionItem = (ForEachVariableMapping)duplicateMapping[collectionItem];
                target.ForEachVariableMappings.Add(newCollectionItem);
                collectionItem.DuplicateInto(newCollectionItem, duplicateMapping);
            }

            if (ForEachEnumerator == null)
            {
                target.ForEachEnumerator = null;
            }
            else
            {
                // If the enumerator has a copy in the mapping, the target gets that copy and the
                // copy is filled in. Otherwise the target points at the same enumerator instance
                // as the source, and nothing is copied.
                if (duplicateMapping.ContainsKey(ForEachEnumerator))
                {                    
                    target.ForEachEnumerator = (Executable)duplicateMapping[ForEachEnumerator];
                    ForEachEnumerator.DuplicateInto(duplicateMapping[ForEachEnumerator], duplicateMapping);
                }
                else
                {
                    target.ForEachEnumerator = ForEachEnumerator;
                }
            }
        }

        /// <summary>
        /// Duplicates the current node with a new parent as a husk.
        /// </summary>
        /// <param name="parentItem">The parent item for this newly duplicated object.</param>
        /// <returns>A reference to the newly duplicated object.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // A husk is a fresh container built through the constructor, so it has empty
            // collections and the 2012 defaults. Only the XML property name and element name are
            // carried over; DuplicateInto fills in everything else later.
            return new Container2012(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// Provides the ability to deserialize an object from its XML Parse Path.
        /// </summary>
        /// <param name="input">The input string representing the object type to reconstruct.</param>
        /// <returns>Either a PropertyInfo instance for non-collection/non-abstract objects, or a Type instance for collection node/abstract objects.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // The parse path is split at the first '/'. The first segment names a property of this
            // class, and the rest is passed to the item type's own parser.
            int index = input.IndexOf("/", StringComparison.Ordinal);

            if (index < 0)
            {
                if (input == "Executables")
                {
                    return typeof(Container2012).GetProperty("Executables");
                }

                if (input == "PrecedenceConstraints")
                {
                    return typeof(Container2012).GetProperty("PrecedenceConstraints");
                }

                if (input == "ForEachVariableMappings")
                {
                    return typeof(Container2012).GetProperty("ForEachVariableMappings");
                }

                if (input == "{www.microsoft.com/SqlServer/Dts}ForEachEnumerator")
                {
                    return typeof(Container2012).GetProperty("ForEachEnumerator");
                }
            }
            else
            {
                string segment = input.Substring(0, index);
                string nextInput = input.Substring(index + 1);

                if (segment == "Executables")
                {
                    int indexNested = nextInput.IndexOf("/", StringComparison.Ordinal);
                    if (indexNested < 0)
                    {
                        if (nextInput == "{www.microsoft.com/SqlServer/Dts}Executable")
                        {
                            return typeof(Executable);
                        }
                    }
                    else
                    {
                        segment = nextInput.Substring(0, indexNested);
                        nextInput = nextInput.Substring(indexNested + 1);

                        if (segment == "{www.microsoft.com/SqlServer/Dts}Executable")
                        {
                            return Executable.GetReflectionInfoFromXmlParsePath(nextInput);
                        }
                    }
                }

                if (segment == "PrecedenceConstraints")
                {
                    int indexNested = nextInput.IndexOf("/", StringComparison.Ordinal);
                    if (indexNested < 0)
                    {
                        if (nextInput == "{www.microsoft.com/SqlServer/Dts}PrecedenceConstraint")
                        {
                            return typeof(PrecedenceConstraint);
                        }
                    }
                    else
                    {
                        segment = nextInput.Substring(0, indexNested);
                        nextInput = nextInput.Substring(indexNested + 1);

                        if (segment == "{www.microsoft.com/SqlServer/Dts}PrecedenceConstraint")
                        {
                            return PrecedenceConstraint.GetReflectionInfoFromXmlParsePath(nextInput);
                        }
                    }
                }

                if (segment == "ForEachVariableMappings")
                {
                    int indexNested = nextInput.IndexOf("/", StringComparison.Ordinal);
                    if (indexNested < 0)
                    {
                        if (nextInput == "{www.microsoft.com/SqlServer/Dts}ForEachVariableMapping")
                        {
                            return typeof(ForEachVariableMapping);
                        }
                    }
                    else
                    {
                        segment = nextInput.Substring(0, indexNested);
                        nextInput = nextInput.Substring(indexNested + 1);

                        if (segment == "{www.microsoft.com/SqlServer/Dts}ForEachVariableMapping")
                        {
                            return ForEachVariableMapping.GetReflectionInfoFromXmlParsePath(nextInput);
                        }
                    }
                }

                if (segment == "{www.microsoft.com/SqlServer/Dts}ForEachEnumerator")
                {
                    return Executable.GetReflectionInfoFromXmlParsePath(nextInput);
                }
            }

            // Any path not matched here, including unknown segments, is resolved by the base
            // class. A null input throws at IndexOf before this point is reached.
            return Executable2012.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// Gets the properties of potential parent nodes.
        /// </summary>
        /// <returns>An empty list of PropertyInfo instances.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Collections.Generic.IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // A new empty list is returned on each call.
            return new System.Collections.Generic.List<PropertyInfo>();
        }

        /// <summary>
        /// Compares all properties and collection properties to determine if a current structure matches its argument.
        /// </summary>
        /// <param name="value">The object to compare to.</param>
        /// <returns>Indicates whether the object is structurally equal to the provided object.</returns>
        public override bool StructureEquals(Object value)
        {
            var structure = value as Container2012;
            // Null or a non-Container2012 value compares unequal. A subclass instance passes the
            // cast.
            return structure != null && StructureEquals(structure);
        }

        /// <summary>
        /// Compares all properties and collection properties to determine if a current structure matches its argument.
        /// </summary>
        /// <param name="value">The object to compare to.</param>
        /// <returns>Indicates whether the object is structurally equal to the provided object.</returns>
        private bool StructureEquals(Container2012 value)
        {
            // Inherited properties are compared first, so a mismatch there returns before any
            // children are walked.
            if (!base.StructureEquals(value))
            {
                return false;
            }

            // The comparison depends on order. The same items in a different order count as
            // unequal.
            if (Executables.Count != value.Executables.Count)
            {
                return false;
            }
            for (int i = 0; i < Executables.Count; i++)
            {
                // Identical references, including both being null, skip the deep comparison. A
                // null on this side facing a non-null item returns false.
                if (Executables[i] != value.Executables[i])
                {
                    if (Executables[i] == null || !Executables[i].StructureEquals(value.Executables[i]))
                    {
                        return false;
                    }
                }
            }

            if (PrecedenceConstraints.Count != value.PrecedenceConstraints.Count)
            {
                return false;
            }
            for (int i = 0; i < PrecedenceConstraints.Count; i++)
            {
                if (PrecedenceConstraints[i] != value.PrecedenceConstraints[i])
                {
                    if (PrecedenceConstraints[i] == null || !PrecedenceConstraints[i].StructureEquals(value.PrecedenceConstraints[i]))
                    {
                        return false;
                    }
                }
            }

            if (ForEachVariableMappings.Count != value.ForEachVariableMappings.Count)
            {
                return false;
            }
            for (int i = 0; i < ForEachVariableMappings.Count; i++)
            {
                if (ForEachVariableMappings[i] != value.ForEachVariableMappings[i])
                {
                    if (ForEachVariableMappings[i] == null || !ForEachVariableMappings[i].StructureEquals(value.ForEachVariableMappings[i]))
                    {
                        return false;
                    }
                }
            }

            // The enumerator follows the same rule: same reference or both null is equal, and a
            // null here against a non-null value is unequal.
            if (ForEachEnumerator != value.ForEachEnumerator)
            {
                if (ForEachEnumerator == null || !ForEachEnumerator.StructureEquals(value.ForEachEnumerator))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the friendly name of the node.
        /// </summary>
        public static new string FriendlyTypeNameStatic { get { return "Container2012"; } }

        /// <summary>
        /// Gets the friendly name of the node.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName { get { return FriendlyTypeNameStatic; } }

        /// <summary>
        /// Gets all the items this item is related to that are considered to be references to items defined in successor branches of the AST.
        /// </summary>
        /// <returns>The source object implementing IReferenceableItem for each item node that has a bound reference to a different node.</returns>
        /// <remarks>Not all nodes bind to specific node instances (e.g. SQL-based references) and for that reason will not show up in this list.</remarks>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override System.Collections.Generic.IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            // Results follow the same order as DefinedAstNodes: base first, then each collection,
            // then the enumerator.
            var children = new System.Collections.Generic.List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            children.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

            foreach (var element in Executables)
            {
                children.AddRange(element.GetAllItemsReferencedByDefinedSuccessors());
            }

            foreach (var element in PrecedenceConstraints)
            {
                children.AddRange(element.GetAllItemsReferencedByDefinedSuccessors());
            }

            foreach (var element in ForEachVariableMappings)
            {
                children.AddRange(element.GetAllItemsReferencedByDefinedSuccessors());
            }

            if (ForEachEnumerator != null)
            {
                children.AddRange(ForEachEnumerator.GetAllItemsReferencedByDefinedSuccessors());
            }

            return children;
        }

        /// <summary>
        /// Parses the child nodes into a temporary structure in the order in which they are defined and follows this child 
        /// order to emit them into the current child structures for compatibility with the Biml schema.
        /// </summary>
        /// <param name="child">A child node.</param>
        /// <param name="context">The system context in which to parse.</param>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Parse group

            if (child.Name == XName.Get("Executables", context.LanguageSettings.DefaultXmlNamespace))
            {
                // The index counts only elements that match the item name. Other elements are
                // skipped and use no index. For example, the children [Executable, Foo,
                // Executable] get the indices 0 and 1.
                int collectionIndex = 0;
                foreach (var element in child.Elements())
                {
                    if (element.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}Executable"))
                    {
                        var collectionItem = (IExecutable)Executable.CreateExecutable(this, context.ContextParameter, element);
                        collectionItem.BimlFile = context.BimlFile;
                        collectionItem.XmlMapping.Index = collectionIndex++;
                        collectionItem.XmlMapping.PropertyName = "Executables";
                        collectionItem.XmlMapping.FlowFile = context.BimlFile;
                        collectionItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        // File, index, property name and tracking flag are set before ParseInto,
                        // so parsing runs with them in place. The item is added to the collection
                        // only after it has been fully parsed.
                        ParserContext subContext = context.CreateSubContext(element, (IFrameworkItem)collectionItem);
                        ((IFrameworkItem)collectionItem).ParseInto(subContext);

                        Executables.Add((Executable)collectionItem);
                    }
                }
                // Matched groups return early, so the base parser never sees them.
                return;
            }

            // The enumerator is a direct child element with no group wrapper. It is assigned
            // through the property setter, so a second ForEachEnumerator element replaces the
            // first one, and the assignment is ignored when the node is read-only.
            if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}ForEachEnumerator"))
            {
                var collectionItem = (IExecutable)Executable.CreateExecutable(this, context.ContextParameter, child);
                collectionItem.BimlFile = context.BimlFile;
                // Only the enumerator records its element name, because it is created from a
                // ForEachEnumerator element rather than an Executable element.
                collectionItem.XmlMapping.XmlElementName = "{www.microsoft.com/SqlServer/Dts}ForEachEnumerator";
                collectionItem.XmlMapping.PropertyName = "ForEachEnumerator";
                collectionItem.XmlMapping.FlowFile = context.BimlFile;
                collectionItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext subContext = context.CreateSubContext(child, (IFrameworkItem)collectionItem);
                ((IFrameworkItem)collectionItem).ParseInto(subContext);

                ForEachEnumerator = (Executable)collectionItem;
                return;
            }

            if (child.Name == XName.Get("ForEachVariableMappings", context.LanguageSettings.DefaultXmlNamespace))
            {
                int collectionIndex = 0;
                foreach (var element in child.Elements())
                {
                    if (element.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}ForEachVariableMapping"))
                    {
                        var collectionItem = (IForEachVariableMapping)ForEachVariableMapping.CreateForEachVariableMapping(this, context.ContextParameter, element);
                        collectionItem.BimlFile = context.BimlFile;
                        collectionItem.XmlMapping.Index = collectionIndex++;
                        collectionItem.XmlMapping.PropertyName = "ForEachVariableMappings";
                        collectionItem.XmlMapping.FlowFile = context.BimlFile;
                        collectionItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext subContext = context.CreateSubContext(element, (IFrameworkItem)collectionItem);
                        ((IFrameworkItem)collectionItem).ParseInto(subContext);

                        ForEachVariableMappings.Add((ForEachVariableMapping)collectionItem);
                    }
                }
                return;
            }

            if (child.Name == XName.Get("PrecedenceConstraints", context.LanguageSettings.DefaultXmlNamespace))
            {
                int collectionIndex = 0;
                foreach (var element in child.Elements())
                {
                    if (element.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}PrecedenceConstraint"))
                    {
                        var collectionItem = (IPrecedenceConstraint)PrecedenceConstraint.CreatePrecedenceConstraint(this, context.ContextParameter, element);
                        collectionItem.BimlFile = context.BimlFile;
                        collectionItem.XmlMapping.Index = collectionIndex++;
                        collectionItem.XmlMapping.PropertyName = "PrecedenceConstraints";
                        collectionItem.XmlMapping.FlowFile = context.BimlFile;
                        collectionItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext subContext = context.CreateSubContext(element, (IFrameworkItem)collectionItem);
                        ((IFrameworkItem)collectionItem).ParseInto(subContext);

                        PrecedenceConstraints.Add((PrecedenceConstraint)collectionItem);
                    }
                }
                return;
            }

            // Parse base node if child does not match current node schema
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Gets the default property value for the specified serializable property name.
        /// </summary>
        /// <param name="propertyName">The property for which to get the default value.</param>
        /// <returns>The default value.</returns>
        public static new object GetDefaultValue(string propertyName)
        {
            // There are no container-specific defaults. Every value comes from Executable2012.
            return Executable2012.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Gets the default property value for the specified serializable property name.
        /// </summary>
        /// <typeparam name="T">Generic type for which to cast the return type</typeparam>
        /// <param name="propertyName">The property for which to get the default value.</param>
        /// <returns>The default value.</returns>
        public static new T GetDefaultValue<T>(string propertyName)
        {
            // A mismatched T throws InvalidCastException. A null default cast to a value type
            // throws NullReferenceException.
            return (T)GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Used internally by the IFrameworkItem.Parse() to get Biml for the node.
        /// </summary>
        /// <remarks>This method should only be used by the Ixvatro Biml Framework.</remarks>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        override public void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string schemaLocalName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", schemaLocalName);

            GetBimlAttributeFragment(builder);

            // only show the default Biml namespace at the top level element in the XML
            if (includeDefaultNamespace)
            {
                // Children are always emitted with includeDefaultNamespace false, so the namespace
                // appears only on the outermost element.
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }

            // This must agree with GetBimlChildFragment. If it reports false while children exist,
            // those children are never written out.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }

            builder.AppendLine(">");

            GetBimlChildFragment(builder, indentCount + 1);

            builder.AppendLine(indentCount, "</{0}>", schemaLocalName);
        }

        /// <summary>
        /// Used internally by the IFrameworkItem.Parse() to get the Biml content for the node's children.
        /// </summary>
        /// <remarks>This method should only be used by the Ixvatro Biml Framework.</remarks>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool printedChildren = base.GetBimlChildFragment(builder, indentCount);

            // Empty collections emit no wrapper, so an empty group element that was parsed is
            // dropped when the markup is written back out.
            if (Executables.Count > 0)
            {
                printedChildren = true;
                // The output order is fixed: base children, then executables, constraints,
                // mappings and the enumerator. It does not depend on the order in which the
                // elements were parsed.
                builder.AppendLine(indentCount, @"<DTS:Executables>");
                foreach (var element in Executables)
                {
                    element.GetBimlFragment(builder, indentCount + 1, false);
                }
                builder.AppendLine(indentCount, @"</DTS:Executables>");
            }
            if (PrecedenceConstraints.Count > 0)
            {
                printedChildren = true;
                builder.AppendLine(indentCount, @"<DTS:PrecedenceConstraints>");
                foreach (var element in PrecedenceConstraints)
                {
                    element.GetBimlFragment(builder, indentCount + 1, false);
                }
                builder.AppendLine(indentCount, @"</DTS:PrecedenceConstraints>");
            }
            if (ForEachVariableMappings.Count > 0)
            {
                printedChildren = true;
                builder.AppendLine(indentCount, @"<DTS:ForEachVariableMappings>");
                foreach (var element in ForEachVariableMappings)
                {
                    element.GetBimlFragment(builder, indentCount + 1, false);
                }
                builder.AppendLine(indentCount, @"</DTS:ForEachVariableMappings>");
            }
            if (ForEachEnumerator != null)
            {
                printedChildren = true;
                // The enumerator is written at the same depth as the group wrappers and with no
                // wrapper of its own, matching how ParseChild reads it as a direct child.
                ForEachEnumerator.GetBimlFragment(builder, indentCount, false);
            }

            return printedChildren;
        }

        /// <summary>
        /// Used internally by the IFrameworkItem.Parse() to see if the Biml content for the node has any children to emit.
        /// </summary>
        /// <remarks>This method should only be used by the Ixvatro Biml Framework.</remarks>
        protected override bool HasAnyBimlChildNodes()
        {
            // Each term mirrors one emission branch in GetBimlChildFragment. Add a term here
            // whenever a branch is added there.
            return Executables.Count > 0 || PrecedenceConstraints.Count > 0 || ForEachVariableMappings.Count > 0 || ForEachEnumerator != null || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// The explicit interface implementation forwards straight to the base class. This class
        /// adds no behaviour of its own here.
        /// </summary>
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
        {
            base.ForceNotifyPropertyChanged(propertyName);
        }
    }
}
