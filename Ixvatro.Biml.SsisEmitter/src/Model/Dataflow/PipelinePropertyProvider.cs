namespace Ixvatro.Biml.SsisEmitter.Model.Dataflow
{
    #region NameSpaces

    using Ixvatro.Biml.Extensions;
    using Ixvatro.Biml.SsisEmitter.IR;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Utility;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Tuples;
    using Ixvatro.Utility.Xml;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Xml.Linq;
    #endregion

    /// <summary>
    /// Base class for all IR nodes that support component properties.
    /// </summary>
    public abstract class PipelinePropertyProvider : NamedItem, ISsisReferenceItem
    {
        #region Collection Declarations
        private VulcanCollection<PipelineProperty> _properties;
        #endregion
        private string _emitRefId;
        /// <summary>
        /// Only a differing assignment sets this. This class never clears it, even if the value is
        /// later set back to null.
        /// </summary>
        private bool _isEmitRefIdExplicitlySet;
        private int _countSetEmitRefId;

        #region Construction Methods

        protected PipelinePropertyProvider(IFrameworkItem parentItem, Context context) : base(parentItem, context)
        { InitializeAstNode(); }

        protected PipelinePropertyProvider(IFrameworkItem parentItem) : base(parentItem)
        { InitializeAstNode(); }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the qualified reference identifier of the Pipeline item.
        /// </summary>
        public virtual string RefId
        {
            get
            {
                // The path is built from names only and does not consult EmitRefId. For a
                // reference parent with RefId "Package\Flow" and Name "Sort", the result is
                // "Package\Flow\Sort". The parent's RefId may itself be composed the same way.
                ISsisReferenceItem ssisReferenceItem = ParentItem as ISsisReferenceItem;
                if (ssisReferenceItem != null)
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}\\{1}", ssisReferenceItem.RefId, Name);

                // Without a reference parent, the RefId is just the Name.
                return this.Name;
            }
        }
        #endregion
        #region Child, Attribute and Property Accessors
        /// <summary>
        /// Gets a collection of Pipeline Properties.
        /// </summary>
        /// <value>The properties.</value>
        [AstXNameBinding("property", PropertyRole.Default, SchemaType.Element, true)]
        public VulcanCollection<PipelineProperty> properties => _properties;
        /// <summary>
        /// Earlier versions of SSIS required that a unique Id be provided
        /// for DTS executables, tasks, components, etc. (which includes 
        /// connections and event handlers).  In Biml - references (or 
        /// refIds) are used by the emitter to set/produce the ID attribute 
        /// and the references to those objects. 
        ///
        /// It is prefered that the emitter handle the references for you,
        /// but in the event it is necessary to override them, that can be
        /// done here.
        /// </summary>
        [AstXNameBinding("refId", PropertyRole.Default, SchemaType.Attribute, false)]
        public string EmitRefId
        {
            get
            {
                return _emitRefId;
            }
            set
            {
                // Writes are dropped without error while the node is read-only, unless
                // OverrideReadOnlyFrameworkItems is set. Callers such as DuplicateInto and
                // ParseAttribute get no signal that the value was kept.
                if ((OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly))
                {
                    // This counts every accepted set call, including one that assigns the value
                    // already held. It is not a count of actual changes.
                    _countSetEmitRefId++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // With the change infrastructure disabled, the flag is still raised only
                        // by a differing value. The field is assigned either way, and no event is
                        // raised.
                        if (_emitRefId != value)
                        {
                            _isEmitRefIdExplicitlySet = true;
                        }
                        _emitRefId = value;
                    }
                    else
                    {
                        // Events fire only on a real change. Assigning an equal string, including
                        // null over null, raises nothing and leaves the explicit flag untouched.
                        if (_emitRefId != value)
                        {
                            // The old value is captured before the overwrite so the change event
                            // can report both old and new values.
                            string oldVal = _emitRefId;
                            _emitRefId = value;
                            // The flag is raised before any notification, so handlers already see
                            // the value as explicitly set.
                            _isEmitRefIdExplicitlySet = true;
                            VulcanOnPropertyChanged("EmitRefId", oldVal, _emitRefId);
                            if (PropertyChangeNotificationTarget != null)
                            {
                                PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("EmitRefId"));
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the value of a specific property on an IR node.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The names are matched exactly and case-sensitively. Unknown names go to the base
            // implementation.
            if (propertyName == "properties") return this.properties;
            if (propertyName == "EmitRefId") return this.EmitRefId;
            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Called when a property on an IR node is changed.
        /// </summary>
        /// <param name="sender">The node sending the event.</param>
        /// <param name="propertyName">The name of the property that was modified.</param>
        /// <param name="e">The arguments containing details of the modification.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The local handler runs before the base class sees the change.
            if (propertyName == "properties") this._properties_CollectionChanged(sender, e);
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void _properties_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
			// Replace enters both branches. The outgoing items are undefined before the incoming
			// ones are defined. Each item in OldItems and NewItems is cast to IReferenceableItem,
			// so an item that does not implement it throws InvalidCastException.
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				foreach (IReferenceableItem item in e.OldItems)
				{
					item.Undefine();
				}
			}
			if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
			{
				foreach (IReferenceableItem item in e.NewItems)
				{
					((IXObjectMappingProvider)item).XmlMapping.PropertyName = "properties";
					item.DefineSymbol();
				}
			}
			// Local subscribers are notified first. The change is then forwarded to the
			// notification target, if one is attached.
			VulcanOnCollectionPropertyChanged("properties", e);
			if (PropertyChangeNotificationTarget != null)
			{
				PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "properties", e);
			}
        }

        /// <summary>
        /// Performs a general structural copy of the node that has been provided.  No references in the child node that was passed
        /// in will be copied.  If any child references are encountered and the children have not yet been bound, they will be added
        /// to the "UnboundReferences" collection to be resolved during a reference binding operation at a later stage.  The references
        /// collection should not be used if the node has already been bound.
        /// </summary>
        /// <param name="frameworkItem">The node that should be copied from.  If this node is not of the exact type PipelinePropertyProvider, an exception will be thrown.</param>
        /// <param name="unboundReferences">A collection to record any unbound reference attribute values to be resolved at a later stage.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // This always throws, so this node cannot be copied or merged structurally.
            // DuplicateInto is the supported copy path.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        /// <summary>
        /// Performs a structural merge from the node that has been provided.
        /// </summary>
        /// <param name="frameworkItem">The node that should be copied from.  If this node is not of the exact type PipelinePropertyProvider, an exception will be thrown.</param>
        /// <param name="unboundReferences">A collection to record any unbound reference attribute values to be resolved at a later stage.</param>
        /// <param name="mergeBoundXObjects">The <see cref="System.Boolean"/> value that determines whether this merge will explode pre-bound elements.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        /// <summary>
        /// Gets the AST XML fragment for an action.
        /// </summary>
        /// <param name="action">The action object queued against the AST node.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        /// <summary>
        /// Gets the AST XML fragment for a collection property.
        /// </summary>
        /// <param name="propertyName">The name of the collection property.</param>
        /// <param name="index">The index within the collection property where the child element should be inserted.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        private void InitializeAstNode()
        {
            // "properties" must match the strings used in GetPropertyValue,
            // NotifyCollectionPropertyChanged, ParseChild and GetReflectionInfoFromXmlParsePath.
            // Renaming it in one place breaks the routing in the others.
            this._properties = new VulcanCollection<PipelineProperty>(){ParentItem=this, PropertyName="properties"};
        }

        /// <summary>
        /// Gets nodes defined by the current IR node implementation that are not reachable by traversing child nodes.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> nodes = new VulcanCollection<IFrameworkItem>();
            nodes.AddRange(base.DefinedAstNodes());
            // The collection is created in both constructors. This check covers a call made before
            // InitializeAstNode has run.
            if (this._properties != null)
            {
                foreach (PipelineProperty node in this._properties)
                {
                    nodes.Add(node);
                }
            }
            return nodes;
        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // This returns only this node's own boundary and does not call the base
            // implementation.
            return new System.Collections.Generic.List<IScopeBoundary>() { this.ScopeBoundary };
        }

        /// <summary>
        /// Clones the reference. Use to clone an item that was not properly overridden in the inherited item.
        /// </summary>
        /// <returns>A cloned IFrameworkItem.</returns>
        /// <exception cref="System.NotSupportedException">Cannot duplicate an abstract IFrameworkItem.</exception>
        public override IFrameworkItem Duplicate()
        {
            // This always throws. Every concrete subclass must override all Duplicate overloads
            // and DuplicateHusk.
            throw new System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Clones the reference. Use to clone an item that was not properly overridden in the inherited item.
        /// </summary>
        /// <param name="duplicateMapping">The dictionary of mappings for the duplicated objects.</param>
        /// <returns>A cloned IFrameworkItem.</returns>
        /// <exception cref="System.NotSupportedException">Cannot duplicate an abstract IFrameworkItem.</exception>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Clones the reference. Use to clone an item that was not properly overridden in the inherited item.
        /// </summary>
        /// <param name="parentItem">The item to copy into.</param>
        /// <returns>A cloned IFrameworkItem.</returns>
        /// <exception cref="System.NotSupportedException">Cannot duplicate an abstract IFrameworkItem.</exception>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            throw new System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Clones the reference. Use to clone an item that was not properly overridden in the inherited item.
        /// </summary>
        /// <param name="parentItem">The item to copy into.</param>
        /// <param name="duplicateMapping">The dictionary of mappings for the duplicated objects.</param>
        /// <returns>A cloned IFrameworkItem.</returns>
        /// <exception cref="System.NotSupportedException">Cannot duplicate an abstract IFrameworkItem.</exception>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            throw new System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Duplicates all underlying references into a specified target item.
        /// </summary>
        /// <param name="targetItem">The item to duplicate into.</param>
        /// <param name="duplicateMapping">The dictionary of mappings for the duplicated objects.</param>
        /// <exception cref="System.ArgumentException">The target node did not match the expected type.</exception>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // Any subclass instance is accepted as a target. A null or unrelated target throws
            // ArgumentException, but only after the base copy has run.
            if (targetItem == null || !typeof(PipelinePropertyProvider).IsAssignableFrom(targetItem.GetType()))
                throw new System.ArgumentException("Provided target node is not of the correct type.");

            PipelinePropertyProvider typedTarget = (PipelinePropertyProvider)targetItem;
            {
				foreach (PipelineProperty item in this.properties)
				{
					// duplicateMapping must already hold an entry for every property. A missing
					// one throws KeyNotFoundException from the dictionary indexer. The mapped item
					// joins the target collection before its own contents are copied into it.
					IFrameworkItem mappedItem = duplicateMapping[item];
					typedTarget.properties.Add((PipelineProperty)mappedItem);
				
					item.DuplicateInto(mappedItem, duplicateMapping);
				}
			}
            // This goes through the setter, so a read-only target keeps its old value. A differing
            // value marks the target's EmitRefId as explicitly set and raises its change events.
            typedTarget.EmitRefId = this.EmitRefId;
        }

        /// <summary>
        /// Duplicate only this node in a star-schema fashion.  This allows for duplication of
        /// one node into a new parent node for star-schema tree traversal.  Warning: This method
        /// can produce unexpected results due to all child items NOT being duplicated.
        /// </summary>
        /// <param name="parentItem">The parent node to perform the duplication into.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            throw new System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        /// <summary>
        /// Return the reflection information harvested from a specified serialized path.
        /// </summary>
        /// <param name="input">The serialized path.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Paths are split on "/" with ordinal comparison. For example,
            // "properties/property/name" becomes nodeType "properties" and newPath
            // "property/name", and "name" is then resolved by PipelineProperty. A null input
            // throws at IndexOf.
            int typeIndicatorEndIndex = input.IndexOf("/", System.StringComparison.Ordinal);
            
            if (typeIndicatorEndIndex < 0)
            {
                if (input == "properties")
                    return typeof(PipelinePropertyProvider).GetProperty("properties");
                // The XML attribute "refId" maps to the CLR property EmitRefId, not to RefId.
                if (input == "refId")
                    return typeof(PipelinePropertyProvider).GetProperty("EmitRefId");
                    
            }
            else 
            {
                string nodeType = input.Substring(0, typeIndicatorEndIndex);
                string newPath = input.Substring(typeIndicatorEndIndex + 1);

                if (nodeType == "properties")
                {
                    int typeIndicatorEndIndexLocal = newPath.IndexOf("/", System.StringComparison.Ordinal);
                    if (typeIndicatorEndIndexLocal < 0)
                    {
                        if (newPath == "property")
                            return typeof(PipelineProperty);
                    }
                    else
                    {
                        nodeType = newPath.Substring(0,typeIndicatorEndIndexLocal);
                        newPath = newPath.Substring(typeIndicatorEndIndexLocal + 1);
                        if (nodeType == "property")
                            return PipelineProperty.GetReflectionInfoFromXmlParsePath(newPath);
                    }
                }
            }

            // Any path not matched above falls back to NamedItem with the full, unsplit input.
            // This includes "properties/other" and "properties" followed by an unknown segment.
            return NamedItem.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// Gets a collection of properties that this node can legally sit under.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public new static IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // No parent properties are declared at this level, so the result is always empty.
            System.Collections.Generic.List<System.Reflection.PropertyInfo> potentialParentProperties = new System.Collections.Generic.List<System.Reflection.PropertyInfo>();

            return potentialParentProperties;
        }
        #region Structural Equality

        /// <summary>
        /// Convenience method to determine if an object is structurally equivalent
        /// to this one.  Structural equivalence is based on matching property values,
        /// child nodes, reference status, bound status, and type matching.  This method
        /// goes one level deep.
        /// </summary>
        /// <param name="value">The object to compare to this node.</param>
        /// <returns>True if the node is structurally equivalent, otherwise false.</returns>
        public override bool StructureEquals(object value)
        {
            PipelinePropertyProvider typedValue = value as PipelinePropertyProvider;
            // Null or a non-PipelinePropertyProvider value compares as not equal.
            return typedValue != null && StructureEquals(typedValue);
        }
        #endregion
        private bool StructureEquals(PipelinePropertyProvider value)
        {
            if (!base.StructureEquals(value))
                return false;
			// The comparison is order-sensitive. The same properties in a different order are not
			// equal.
			if (this.properties.Count != value.properties.Count)
				return false;
			// The same instance, or null on both sides, counts as equal without a deeper check. A
			// null on this side against a non-null other side is unequal.
			for(int i=0;i<this.properties.Count;i++)
				if (object.ReferenceEquals(this.properties[i], value.properties[i]) == false)
					if (this.properties[i] == null || this.properties[i].StructureEquals(value.properties[i]) == false)
						return false;
            // String equality is ordinal, and null and empty string are treated as different
            // values.
            if (this.EmitRefId != value.EmitRefId) return false;
            return true;
        }

        public static string FriendlyTypeNameStatic => "PipelinePropertyProvider";

        /// <summary>
        /// Gets a human-friendly name for the type of the node.
        /// </summary>
        [System.ComponentModel.Browsable(false), System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName => FriendlyTypeNameStatic;

        /// <summary>
        /// Gets the references that can be resolved in the subtree rooted at this node.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> referenceList = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();

            // Base references come first, then each property's references in collection order.
            referenceList.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());

			foreach (PipelineProperty item in this.properties)
			{
				referenceList.AddRange(item.GetAllItemsReferencedByDefinedSuccessors());
			}

            return referenceList;
        }

        /// <summary>
        /// Parses a specific XML attribute into the corresponding properties on this node.
        /// </summary>
        /// <param name="attribute">The serialized attribute.</param>
        /// <param name="context">The parser context.</param>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Only an unqualified "refId" attribute matches. The node and the property name are
            // attached as annotations on the attribute, and the return keeps the base parser from
            // seeing the attribute.
            if (attribute.Name == "refId")
            {
                this.EmitRefId = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("EmitRefId");
                return;
            }
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Parses a specific XML child element into the corresponding properties on this node.
        /// </summary>
        /// <param name="child">The serialized child element.</param>
        /// <param name="context">The parser context.</param>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            // The wrapper element must be in the language's default namespace. Any other element
            // falls through to the base parser.
            if (child.Name == XName.Get("properties", context.LanguageSettings.DefaultXmlNamespace))
            {
                // The index counts only matching "property" elements, so it is the position in the
                // collection, not among siblings. For children property, other, property, the
                // indexes are 0 and 1. Non-matching children are skipped silently.
                int index = 0;
                foreach (XElement element in child.Elements())
                {
                    if (element.Name == XName.Get("property", context.LanguageSettings.DefaultXmlNamespace))
                    {
                        // The file, mapping and tracking flag are set before ParseInto runs. The
                        // item is added to the collection only after it has been parsed.
                        PipelineProperty property = new PipelineProperty(this);
                        property.BimlFile = context.BimlFile;
                        property.XmlMapping.Index = index++;
                        property.XmlMapping.PropertyName = "properties";
                        property.XmlMapping.FlowFile = (Ixvatro.Utility.Files.IFlowFile)context.BimlFile;
                        property.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                        ParserContext subContext = context.CreateSubContext(element, property);
                        property.ParseInto(subContext);
                        this.properties.Add(property);
                    }
                }
            }
            else
            {
                base.ParseChild(child, context);
            }
        }

        /// <summary>
        /// Gets the serialized XML fragment containing this node.
        /// </summary>
        /// <param name="builder">The serialized string builder.</param>
        /// <param name="indentCount">The depth of the node.</param>
        /// <param name="includeDefaultNamespace">A value that specifies whether the default namespaces should be loaded.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string schemaLocalName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", schemaLocalName);
            GetBimlAttributeFragment(builder);

            // Only the root of a fragment carries the namespace. Nested properties are written
            // with false.
            if (includeDefaultNamespace)
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");

            // HasAnyBimlChildNodes must agree with GetBimlChildFragment. If it reports false, the
            // element self-closes and children are never written.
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
        /// Gets the serialized XML fragment for this node's attributes.
        /// </summary>
        /// <param name="builder">The serialized string builder.</param>
        protected override void GetBimlAttributeFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);

            // A null value omits the attribute. An empty string is still written as refId="". The
            // value is escaped for use inside double quotes.
            if (this.EmitRefId != null)
            {
                builder.Append(" refId=\"{0}\"", UnencodedXml.EscapeXmlAttribute((this.EmitRefId == null ? string.Empty : this.EmitRefId.ToString())));
            }
        }

        /// <summary>
        /// Gets the serialized XML fragment for this node's child nodes.
        /// </summary>
        /// <param name="builder">The serialized string builder.</param>
        /// <param name="indentCount">The depth of the node where the child nodes will be inserted.</param>
        protected override bool GetBimlChildFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount)
        {
            bool nodesWritten = base.GetBimlChildFragment(builder, indentCount);
			
			// The wrapper is written only when the collection is non-empty, so an empty list
			// serializes the same as none. nodesWritten keeps a true from the base.
			if(this.properties.Count > 0)
			{
				nodesWritten = true;

				builder.AppendLine(indentCount, "<properties>");
			
				foreach (PipelineProperty node in this.properties)
				{
					node.GetBimlFragment(builder, indentCount + 1, false);
				}

				builder.AppendLine(indentCount, "</properties>");
			}
			
            return nodesWritten;
        }
        
        /// <summary>
        /// Gets a value indicating whether the current AST node contains any Biml child node.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            // This check must match the condition in GetBimlChildFragment above.
            return this.properties.Count > 0 || base.HasAnyBimlChildNodes();
        }
        #region Property Default Values

        /// <summary>
        /// Gets the default value for the EmitRefId property.
        /// </summary>
		public static string EmitRefIdDefaultValue => null;

        /// <summary>
        /// Gets the default value for a property.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public static new object GetDefaultValue(string propertyName)
        {
            // A null default lines up with the omitted attribute on output.
            if (propertyName == "EmitRefId") return PipelinePropertyProvider.EmitRefIdDefaultValue;
            return NamedItem.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Gets the default value for a property.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        public static new T GetDefaultValue<T>(string propertyName)
        {
            // Casting the null returned for EmitRefId, or any null default, to a value type T
            // throws NullReferenceException. Names not handled here are resolved by NamedItem.
            return (T)PipelinePropertyProvider.GetDefaultValue(propertyName);
        }
        #endregion

    }
}
