namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    #region Namespaces

    using IContainer = Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow.IContainer;
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.ComponentModel;
    using System.Reflection;

    using Ixvatro.Biml.Extensions;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces;
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.Tuples;
    using Ixvatro.Utility.Xml;
    using Ixvatro.Languages.Biml.Platform;

    using System.Collections.Generic;
    using Ixvatro.Utility.Common;

    #endregion

    public abstract class Container : Executable, IContainer
    {
        private VulcanCollection<Executable> _executables;
        private VulcanCollection<PrecedenceConstraint> _precedenceConstraints;
        private VulcanCollection<ForEachVariableMapping> _forEachVariableMappings;
        private Executable _forEachEnumerator;

        /// <summary>Provides the human readable name of the type: Container.</summary>
        public static string FriendlyTypeNameStatic { get { return "Container"; } }
        /// <summary>Provides the human readable name of the type: Container.</summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName { get { return FriendlyTypeNameStatic; } }

        /// <summary>
        /// Gets the id of the executable with the specified name in this container.
        /// </summary>
        /// <param name="name">The name of the executable.</param>
        /// <returns>The id of the executable as a string.</returns>
        public abstract string GetExecutableId(string name);

        /// <summary>
        /// Gets the referenced id of the executable with the specified name in this container.
        /// </summary>
        /// <param name="name">The name of the executable.</param>
        /// <returns>The referenced id of the executable as a string.</returns>
        public abstract string GetExecutableRefId(string name);

        /// <summary>
        /// Initializes the container and its child collections.
        /// </summary>
        /// <param name="parentItem">
        /// The parent item of the new instance. It is possible to supply a null value for parentItem.
        /// </param>
        protected Container(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The collections are created only after the base constructor has returned, so during
            // base construction all three fields are still null.
            InitializeAstNode();
        }

        #region Instantiation infrastructure

        /// <summary>
        /// Creates an instance of type Container and provides a new id for the new instance.
        /// </summary>
        /// <param name="parentItem">
        /// parentItem provides the parent AstNode instance for the new instance.
        /// Herein, when the new object is created, the property supplying derived from IFrameworkItem for this
        /// instance will be set to the value passed in to this method.
        /// </param>
        /// <param name="context">
        /// Object that provides context about the version of the SSIS IR being emitted into.
        /// </param>
        /// <returns>A container instance specific to the SSIS version of the context.</returns>
        public static IContainer CreateContainer(IFrameworkItem parentItem, object context)
        {
            var customContext = context as Biml.SsisEmitter.IR.Context;

            // A null context gets the message text "Null" in place of a type name. Any other type
            // is rejected here, before customContext is read.
            if (context == null || context is Biml.SsisEmitter.IR.Context == false)
            {
                throw new ArgumentException(
                        string.Format(
                            "{0} is an invalid context. Expected {1}",
                            context != null ? context.GetType().FullName : "Null",
                            typeof(Ixvatro.Biml.SsisEmitter.IR.Context).FullName),
                        "context");
            }
            
            // Versions below SSIS2012 get Container2008; SSIS2012 and later get Container2012.
            if (customContext.SsisVersion < SsisVersion.SSIS2012)
            {
                return new Container2008(parentItem);
            }

            return new Container2012(parentItem);
        }

        /// <summary>
        /// Gets the Id of a container and its executables.
        /// </summary>
        /// <param name="container">The container or event handler to search.</param>
        /// <param name="name">The name of the item to return the id for.</param>
        /// <returns>The id of the specified container or executable as a string.</returns>
        public static string GetExecutableId(IContainer container, string name)
        {
            // The first executable whose name matches exactly (ordinal, case-sensitive) wins, so
            // duplicate names resolve to the earlier one. When nothing matches, an empty string is
            // returned rather than null. The container must not be null.
            Executable item = container.Executables.FirstOrDefault(executable => executable.Name == name);

            if (item != null)
            {
                return item.DtsxId;
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the RefId of a container and its executables.
        /// </summary>
        /// <param name="container">The container or event handler to search.</param>
        /// <param name="name">The name of the item to return the referenced id for.</param>
        /// <returns>The referenced id of the specified container or executable as a string.</returns>
        public static string GetExecutableRefId(IContainer container, string name)
        {
            // Same lookup rule as GetExecutableId: first exact match, and an empty string when
            // there is none.
            Executable item = container.Executables.FirstOrDefault(executable => executable.Name == name);

            if (item != null)
            {
                return item.RefId;
            }

            return string.Empty;
        }

        public static void PopulateDefaultContainerValues(Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow.IContainer container, SsisVersion ssisVersion)
        {
            // MaxConcurrent is stored as the string "1", not as a number, alongside an empty
            // InitExpression.
            container.DefaultValues.Add("InitExpression", string.Empty);
            container.DefaultValues.Add("MaxConcurrent", "1");
        }

        #endregion

        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}Executable", PropertyRole.Pivot, SchemaType.AttributeOrElement, true)]
        public virtual VulcanCollection<Executable> Executables
        {
            get
            {
                return _executables;
            }
        }

        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}PrecedenceConstraint", PropertyRole.Pivot, SchemaType.AttributeOrElement, true)]
        public virtual VulcanCollection<PrecedenceConstraint> PrecedenceConstraints
        {
            get
            {
                return _precedenceConstraints;
            }
        }

        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}ForEachVariableMapping", PropertyRole.Pivot, SchemaType.AttributeOrElement, true)]
        public VulcanCollection<ForEachVariableMapping> ForEachVariableMappings
        {
            get
            {
                return _forEachVariableMappings;
            }
        }
        
        /// <summary>
        /// The enumerator binds only as an element, while the three collections accept either an
        /// attribute or an element.
        /// </summary>
        [AstXNameBinding("{www.microsoft.com/SqlServer/Dts}ForEachEnumerator", PropertyRole.Pivot, SchemaType.Element, false)]
        public Executable ForEachEnumerator
        {
            get
            {
                return _forEachEnumerator;
            }
            set
            {
                // A read-only node ignores the assignment without an error, unless the global
                // override flag is set.
                if (!VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems && IsAstNodeReadOnly)
                {
                    return;
                }

                #region VulcanNotifyPropertyChanged handling

                // With change tracking disabled, the new value's XmlMapping.PropertyName is not
                // set and no listener is told, so a node assigned here keeps whatever role it had
                // before.
                if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                {
                    // When change tracking is disabled, do no notification work,
                    // just set the value and move on.
                    _forEachEnumerator = value;
                }
                else if (_forEachEnumerator != value)
                {
                    Executable originalValue = _forEachEnumerator;
                    _forEachEnumerator = value;

                    if (_forEachEnumerator != null)
                    {
                        // The role is written before the change is raised, so listeners already
                        // see the node mapped as ForEachEnumerator.
                        _forEachEnumerator.XmlMapping.PropertyName = "ForEachEnumerator";
                    }

                    VulcanOnPropertyChanged("ForEachEnumerator", originalValue, _forEachEnumerator);

                    if (PropertyChangeNotificationTarget != null)
                    {
                        PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ForEachEnumerator"));
                    }
                }

                #endregion
            }
        }

        #region IPropertyAccess Members

        /// <summary>
        /// Returns the value of the property specified by the <paramref name="propertyName"/>
        /// </summary>
        /// <param name="propertyName">
        /// The name of a property
        /// Note: case-sensitive
        /// </param>
        /// <returns>The corresponding property value</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Executables":
                    return Executables;
                case "PrecedenceConstraints":
                    return PrecedenceConstraints;
                case "ForEachVariableMappings":
                    return ForEachVariableMappings;
                case "ForEachEnumerator":
                    return ForEachEnumerator;
            }

            return base.GetPropertyValue(propertyName);
        }
        #endregion

        #region IVulcanCollectionParent Members

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            switch (propertyName)
            {
                case "Executables":
                    this._executables_CollectionChanged(sender, e);
                    break;
                case "PrecedenceConstraints":
                    this._precedenceConstraints_CollectionChanged(sender, e);
                    break;
                case "ForEachVariableMappings":
                    this._forEachVariableMappings_CollectionChanged(sender, e);
                    break;
            }

            // The base handler is called for every property name, including the three handled
            // here, after the local handler has run.
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        #endregion

        private void _executables_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Replace)
            {
                // For Add and Replace, NewItems is always populated. Each item must be an
                // IFrameworkItem or the cast throws. Removed items keep their old PropertyName.
                foreach (object newItem in e.NewItems)
                {
                    ((IFrameworkItem)newItem).XmlMapping.PropertyName = "Executables";
                }
            }

            #region VulcanNotifyPropertyChanged handling

            VulcanOnCollectionPropertyChanged("Executables", e);

            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Executables", e);
            }

            #endregion
        }

        private void _precedenceConstraints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Replace)
            {
                // New constraints are tagged with this collection's name so their XmlMapping
                // reflects the role they now hold.
                foreach (object newItem in e.NewItems)
                {
                    ((IFrameworkItem)newItem).XmlMapping.PropertyName = "PrecedenceConstraints";
                }
            }

            #region VulcanNotifyPropertyChanged handling

            VulcanOnCollectionPropertyChanged("PrecedenceConstraints", e);

            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "PrecedenceConstraints", e);
            }

            #endregion
        }

        private void _forEachVariableMappings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Replace)
            {
                // New mappings are tagged with this collection's name so their XmlMapping reflects
                // the role they now hold.
                foreach (object newItem in e.NewItems)
                {
                    ((IFrameworkItem)newItem).XmlMapping.PropertyName = "ForEachVariableMappings";
                }
            }

            #region VulcanNotifyPropertyChanged handling

            VulcanOnCollectionPropertyChanged("ForEachVariableMappings", e);

            if (PropertyChangeNotificationTarget != null)
            {
                PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "ForEachVariableMappings", e);
            }

            #endregion
        }

        #region IAstNode overrides
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Copy, merge and incremental emission are not supported on this node; callers must
            // rebuild and re-emit the whole tree instead.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        #endregion

        private void InitializeAstNode()
        {
            this._executables = new VulcanCollection<Executable>() { ParentItem = this, PropertyName = "Executables" };
            this._precedenceConstraints = new VulcanCollection<PrecedenceConstraint>() { ParentItem = this, PropertyName = "PrecedenceConstraints" };
            this._forEachVariableMappings = new VulcanCollection<ForEachVariableMapping>() { ParentItem = this, PropertyName = "ForEachVariableMappings" };
        }

        #region IAstNodeMethods

        /// <summary>
        /// Gets the collection of child IVulcanReferenceableItems that are defined in the scope of this AST node.
        /// 
        /// Remarks:
        /// The items returned should not include AST node associations.
        /// The items do not need to be direct children of this AST node.
        /// Any items that are DEFINED in a child scope of this IAstNode should use ScopeBoundary and not included in the result 
        /// of this method.
        /// </summary>
        /// <returns>The defined child nodes.</returns>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> DefinedAstNodes = new VulcanCollection<IFrameworkItem>();
            DefinedAstNodes.AddRange(base.DefinedAstNodes());
            
            // The fields stay null until InitializeAstNode has run, so each one is checked. The
            // result lists the base nodes, then executables, precedence constraints, mappings and
            // the enumerator, in that order.
            if (_executables != null)
            {
                foreach (var item in _executables)
                {
                    DefinedAstNodes.Add(item);
                }
            }
             
            if (_precedenceConstraints != null)
            {
                foreach (var item in _precedenceConstraints)
                {
                    DefinedAstNodes.Add(item);
                }
            }
             
            if (_forEachVariableMappings != null)
            {
                foreach (var item in _forEachVariableMappings)
                {
                    DefinedAstNodes.Add(item);
                }
            }
              
            if (_forEachEnumerator != null)
            {
                DefinedAstNodes.Add(_forEachEnumerator);
            }

            return DefinedAstNodes;
        }

        public override string GetSchemaLocalName()
        {
            if (XmlMapping.PropertyName == "EventHandlers")
            {
                return "DTS:EventHandler";
            }

            if (XmlMapping.PropertyName == "EventHandlers")
            {
                return "DTS:EventHandler";
            }

            return base.GetSchemaLocalName();
        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // A container exposes exactly one binding scope, its own ScopeBoundary.
            return new List<IScopeBoundary> { ScopeBoundary };
        }

        #endregion

        #region Duplicate infrastructure
        public override IFrameworkItem Duplicate()
        {
            // Every concrete subclass has to override all Duplicate overloads and DuplicateHusk,
            // or duplication fails here at run time.
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // received the base-level state when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);

            if (targetItem == null || typeof(Container).IsAssignableFrom(targetItem.GetType()) == false)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            Container clone = (Container)targetItem;

            foreach (var item in Executables)
            {
                // Every child in the three collections must already be a key in duplicateMapping,
                // or the dictionary indexer throws KeyNotFoundException. The clone is added to the
                // target collection before its own contents are copied, so it is already parented
                // and tagged when DuplicateInto fills it.
                var cloneItem = duplicateMapping[item];
                clone.Executables.Add((Executable)cloneItem);
                item.DuplicateInto(cloneItem, duplicateMapping);
            }
             
            foreach (var item in PrecedenceConstraints)
            {
                var cloneItem = duplicateMapping[item];
                clone.PrecedenceConstraints.Add((PrecedenceConstraint)cloneItem);
                item.DuplicateInto(cloneItem, duplicateMapping);
            }
             
            foreach (var item in ForEachVariableMappings)
            {
                var cloneItem = duplicateMapping[item];
                clone.ForEachVariableMappings.Add((ForEachVariableMapping)cloneItem);
                item.DuplicateInto(cloneItem, duplicateMapping);
            }

            // A null enumerator is copied as null, so the target's existing enumerator is cleared
            // rather than kept.
            if (ForEachEnumerator == null)
            {
                clone.ForEachEnumerator = null;
            }
            else
            {
                // An enumerator with no entry in the mapping is not cloned: the clone then holds
                // the same instance as the source, and that instance is never copied into.
                if (duplicateMapping.ContainsKey(ForEachEnumerator))
                {
                    clone.ForEachEnumerator = (Executable)duplicateMapping[ForEachEnumerator];
                    ForEachEnumerator.DuplicateInto(duplicateMapping[ForEachEnumerator], duplicateMapping);
                }
                else
                {
                    clone.ForEachEnumerator = ForEachEnumerator;
                }
            }

        }
     
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }
       
        #endregion
        /// <summary>
        /// Returns information about the reflection-level information for the provided
        /// xml element path.
        /// </summary>
        /// <param name="input">Xml element name to get property info for</param>
        /// <returns>The matching reflection information.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // The input is split at its first slash only. Names without a slash are matched
            // against this type's properties, and anything left unmatched, slashed or not, is
            // resolved by Executable. For example, "Executables" returns the Executables property.
            int slashIndex = input.IndexOf("/", StringComparison.Ordinal);

            if (slashIndex < 0)
            {
                switch (input)
                {
                    case "Executables":
                        return typeof(Container).GetProperty("Executables");
                    case "PrecedenceConstraints":
                        return typeof(Container).GetProperty("PrecedenceConstraints");
                    case "ForEachVariableMappings":
                        return typeof(Container).GetProperty("ForEachVariableMappings");
                    case "{www.microsoft.com/SqlServer/Dts}ForEachEnumerator":
                        return typeof(Container).GetProperty("ForEachEnumerator");
                }
            }
            else
            {
                string currentElement = input.Substring(0, slashIndex);
                string childElement = input.Substring(slashIndex + 1);

                switch (currentElement)
                {
                    case "{www.microsoft.com/SqlServer/Dts}ForEachEnumerator":
                        return Executable.GetReflectionInfoFromXmlParsePath(childElement);
                }
            }

            return Executable.GetReflectionInfoFromXmlParsePath(input);
        }


        /// <summary>
        /// Returns an enumeration of the properties that the current node could potentially apply to.
        /// This is used in cases of wildcard attribute matching to determine if a given
        /// node would have the ability to be a target of an unknown node from this language.
        /// </summary>
        /// <returns>An empty list.</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // A new empty list is returned on every call, so no container property is offered as a
            // wildcard parent.
            return new List<PropertyInfo>();
        }
        
        /// <summary>
        /// Determines whether the current instance is structurally equivalent to the 
        /// item passed in.
        /// </summary>
        /// <param name="value">The item to compare with.</param>
        /// <returns>True if both are structurally equivalent.</returns>
        public override bool StructureEquals(object value)
        {
            // Any value that is not a Container, null included, is unequal.
            Container structuralCheck = value as Container;

            return structuralCheck != null && this.StructureEquals(structuralCheck);
        }

        private bool StructureEquals(Container value)
        {
            // The base state is compared first, so a base mismatch short-circuits before any child
            // comparison.
            if (base.StructureEquals(value) == false)
            {
                return false;
            }
             
            if (Executables.Count != value.Executables.Count)
            {
                return false;
            }

            // Children are compared by position, so the same children in a different order are not
            // equal. Identical references are skipped; a null entry on this side is equal only to
            // the same null on the other side.
            for (int i = 0; i < Executables.Count; i++)
            {
                if (Executables[i] != value.Executables[i])
                {
                    if (Executables[i] == null || Executables[i].StructureEquals(value.Executables[i]) == false)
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
                    if (PrecedenceConstraints[i] == null || PrecedenceConstraints[i].StructureEquals(value.PrecedenceConstraints[i]) == false)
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
                    if (ForEachVariableMappings[i] == null || ForEachVariableMappings[i].StructureEquals(value.ForEachVariableMappings[i]) == false)
                    {
                        return false;
                    }
                }
            }
              
            // Two null enumerators are equal; a null here against a non-null there is not.
            if (ForEachEnumerator != value.ForEachEnumerator)
            {
                if (ForEachEnumerator == null || ForEachEnumerator.StructureEquals(value.ForEachEnumerator) == false)
                {
                    return false;
                }
            }
              
            return true;
        }
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> referencedItems = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>(); 

            // The collections are enumerated with no null check, so this relies on the constructor
            // having created them. Only the enumerator may be absent.
            referencedItems.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
             
            foreach (var item in Executables)
            {
                referencedItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
             
            foreach (var item in PrecedenceConstraints)
            {
                referencedItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
             
            foreach (var item in ForEachVariableMappings)
            {
                referencedItems.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
            }
             
            if (ForEachEnumerator != null)
            {
                referencedItems.AddRange(ForEachEnumerator.GetAllItemsReferencedByDefinedSuccessors());
            }
             
            return referencedItems;
        }
        
        #region XML parsing
        /// <summary>
        /// Callback when parsing unknown child xml elements.
        /// Implementation should attempt to create and parse the new child
        /// element if known and/or valid. If unknown or invalid, then callee
        /// should delegate to base.ParseChild.
        /// </summary>
        /// <param name="child">element being parsed</param>
        /// <param name="context">context containing parse information to guide the parsing process</param>
        protected override void ParseChild(System.Xml.Linq.XElement child, ParserContext context)
        {
            if (child.Name == System.Xml.Linq.XName.Get("{www.microsoft.com/SqlServer/Dts}Executable"))
            {
                var subNode = Executable.CreateExecutable(this, context.ContextParameter, child);
                subNode.BimlFile = context.BimlFile;
                subNode.XmlMapping.PropertyName = "Executables";
                subNode.XmlMapping.FlowFile = context.BimlFile;
                subNode.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                
                #region Bit: New Dom-Parser Bifurcation
                                // The node is parsed fully in its own sub-context before it is
                                // added, so the collection change handlers see a populated node.
                                Ixvatro.Flow.FlowFramework.Engine.ParserContext subContext = context.CreateSubContext(child, subNode);
                	subNode.ParseInto(subContext);
				
                #endregion

                this.Executables.Add((Executable)subNode);
            }
            else if (child.Name == System.Xml.Linq.XName.Get("{www.microsoft.com/SqlServer/Dts}ForEachEnumerator"))
            {
                var subNode = Executable.CreateExecutable(this, context.ContextParameter, child);
                subNode.BimlFile = context.BimlFile;
                // Only the enumerator gets an explicit element name, because a node built by
                // CreateExecutable is otherwise mapped as an ordinary executable.
                subNode.XmlMapping.XmlElementName = "{www.microsoft.com/SqlServer/Dts}ForEachEnumerator";
                subNode.XmlMapping.PropertyName = "ForEachEnumerator";
                subNode.XmlMapping.FlowFile = context.BimlFile;
                subNode.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                
                #region Bit: New Dom-Parser Bifurcation
                                Ixvatro.Flow.FlowFramework.Engine.ParserContext subContext = context.CreateSubContext(child, subNode);
                	subNode.ParseInto(subContext);
				
                #endregion

                // Assignment goes through the setter, so a later ForEachEnumerator element
                // replaces an earlier one, and a read-only container ignores it.
                this.ForEachEnumerator = (Executable)subNode;
            }
            else if (child.Name == System.Xml.Linq.XName.Get("{www.microsoft.com/SqlServer/Dts}ForEachVariableMapping"))
            {
                var subNode = ForEachVariableMapping.CreateForEachVariableMapping(this, context.ContextParameter, child);
                subNode.BimlFile = context.BimlFile;
                subNode.XmlMapping.PropertyName = "ForEachVariableMappings";
                subNode.XmlMapping.FlowFile = context.BimlFile;
                subNode.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                
                #region Bit: New Dom-Parser Bifurcation
                                Ixvatro.Flow.FlowFramework.Engine.ParserContext subContext = context.CreateSubContext(child, subNode);
                subNode.ParseInto(subContext);
				
                #endregion

                this.ForEachVariableMappings.Add((ForEachVariableMapping)subNode);
            }
            else if (child.Name == System.Xml.Linq.XName.Get("{www.microsoft.com/SqlServer/Dts}PrecedenceConstraint"))
            {
                var subNode = PrecedenceConstraint.CreatePrecedenceConstraint(this, context.ContextParameter, child);
                subNode.BimlFile = context.BimlFile;
                subNode.XmlMapping.PropertyName = "PrecedenceConstraints";
                subNode.XmlMapping.FlowFile = context.BimlFile;
                subNode.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                
                #region Bit: New Dom-Parser Bifurcation
                                Ixvatro.Flow.FlowFramework.Engine.ParserContext subContext = context.CreateSubContext(child, subNode);
                	subNode.ParseInto(subContext);
				
                #endregion

                this.PrecedenceConstraints.Add((PrecedenceConstraint)subNode);
            }
              
            else
            {
                // Element names not matched above go to the base parser.
                base.ParseChild(child, context);
            }
        }
        #endregion
        public static object GetDefaultValue(string propertyName)
        {
            return Executable.GetDefaultValue(propertyName);
        }

        public static T GetDefaultValue<T>(string propertyName)
        {
            // The stored default must be assignable to T: a mismatched type throws
            // InvalidCastException, and a null default with a value-type T throws
            // NullReferenceException.
            return (T)GetDefaultValue(propertyName);
        }
        
        #region Biml Markup Emitting

        /// <summary>
        /// Writes the string representation of this instance using Biml markup into the provided CulturedStringBuilder.
        /// This method does not write any characters prior to the element node and does not add a new line at the conclusion.
        /// Therefore, the caller must provide indent and line formatting or use the convenience method ToBimlString.
        /// </summary>
        /// <param name="builder">CulturedStringBuilder to write the string representation into</param>
        /// <param name="indentCount">Specifies the level of indentation to use prior to the element node.</param>
        /// <param name="includeDefaultNamespace">
        /// If set to true, the default namespace declaration is written on the element.
        /// </param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(
            CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // The local name is read once, so the opening and closing tags always match.
            string localName = this.GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", localName);

            // Emit the attributes for all properties
            this.GetBimlAttributeFragment(builder);

            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }

            // HasAnyBimlChildNodes must agree with GetBimlChildFragment. If it reports false while
            // children exist, they are never written; if it reports true with nothing to write, an
            // empty open and close pair is emitted.
            if (!this.HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.AppendLine(">");

                // Emit the child (collections)
                this.GetBimlChildFragment(builder, indentCount + 1);

                builder.AppendLine(indentCount, "</{0}>", localName);
            }
        }

        /// <summary>
        /// Writes the string representation of the collection or singleton child properties in this instance using Biml markup 
        /// into the provided CulturedStringBuilder.
        /// </summary>
        /// <param name="builder">CulturedStringBuilder to write the string representation into</param>
        /// <param name="indentCount">Specifies the level of indentation to use prior to the element node.</param>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            base.GetBimlChildFragment(builder, indentCount);

            if (Variables.Count > 0)
            {
                foreach (var item in Variables)
                {
                    item.GetBimlFragment(builder, indentCount, includeDefaultNamespace: false);
                }
            }
             
            if (EventHandlers.Count > 0)
            {
                foreach(var item in EventHandlers)
                {
                    ((IEventHandler)item).GetBimlFragment(builder, indentCount, includeDefaultNamespace: false);
                }
            }
             
            if (base.Properties.Count > 0)
            {
                foreach(var item in base.Properties)
                {
                    item.GetBimlFragment(builder, indentCount, includeDefaultNamespace: false);
                }
            }
             
            // Children are written in a fixed order: executables, precedence constraints, variable
            // mappings, then the enumerator. The output keeps each collection's own order.
            if (Executables.Count > 0)
            {
                foreach (var item in Executables)
                {
                    item.GetBimlFragment(builder, indentCount, includeDefaultNamespace: false);
                }
            }
             
            if (PrecedenceConstraints.Count > 0)
            {
                foreach (var item in PrecedenceConstraints)
                {
                    item.GetBimlFragment(builder, indentCount, includeDefaultNamespace: false);
                }
            }
             
            if (ForEachVariableMappings.Count > 0)
            {
                foreach (var item in ForEachVariableMappings)
                {
                    item.GetBimlFragment(builder, indentCount, includeDefaultNamespace: false);
                }
            }
             
            if (ForEachEnumerator != null)
            {
                this.ForEachEnumerator.GetBimlFragment(builder, indentCount, includeDefaultNamespace: false);
            }
             
            return true;
        }

        /// <summary>
        /// Any child kind added to GetBimlChildFragment must also be tested here, or a container
        /// holding only that kind is written as a self-closing element.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return
                Executables.Count > 0 ||
                PrecedenceConstraints.Count > 0 ||
                ForEachVariableMappings.Count > 0 ||
                ForEachEnumerator != null ||
                base.HasAnyBimlChildNodes();
        }
        #endregion

        /// <summary>
        /// The explicit interface member forwards to the base implementation, so calls made through
        /// IFrameworkItem reach the same notification logic.
        /// </summary>
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName)
		{
			base.ForceNotifyPropertyChanged(propertyName);
		}
    }
}
