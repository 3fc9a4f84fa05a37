namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow
{
    using System;
    using System.Collections.Specialized;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Linq;
    using Ixvatro.Biml;
    using Ixvatro.Biml.SsisEmitter.Model;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Languages.Biml;
    using Ixvatro.Languages.Biml.Ast;
    using Ixvatro.Utility.Collections;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Language.Tokens;
    using Ixvatro.Utility.Tuples;
    using Ixvatro.Utility.Xml;
    using Var = Ixvatro.Flow.FlowFramework.Model;

    public partial class PackageParameter : PropertyProvider
    {
        private VulcanCollection<DtsProperty> _properties;
        private ParameterValue _parameterValue;
        
        private bool _isInBrokenLiveBimlScript;

        /// <summary>
        /// Initializes a new instance of the PackageParameter class.
        /// </summary>
        public PackageParameter(IFrameworkItem parentItem) : base(parentItem) { this.InitializeAstNode(); }

        /// <summary>
        /// A collection of Biml name/value pair properties.
        /// </summary>
        [AstXNameBindingAttribute("{www.microsoft.com/SqlServer/Dts}", PropertyRole.Default, SchemaType.Missing, true)]
        [AstXNameBindingAttribute("{www.microsoft.com/SqlServer/Dts}Property", PropertyRole.Default, SchemaType.Element, true)]
        public override VulcanCollection<DtsProperty> Properties
        {
            get
            {
                return this._properties;
            }
        }

        /// <summary>
        /// Represents the parameter value. 
        /// </summary>
        [AstXNameBindingAttribute("{www.microsoft.com/SqlServer/Dts}Property", PropertyRole.Default, SchemaType.Attribute, false)]
        public ParameterValue ParameterValue
        {
            get
            {
                return this._parameterValue;
            }
            set
            {
                // A read-only node ignores the assignment without an error unless
                // OverrideReadOnlyFrameworkItems is set.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly))
                {
                    // With the change infrastructure disabled, the value is stored as is. The
                    // child's PropertyName is not set and no events are raised.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        this._parameterValue = value;
                        return;
                    }

                    // This is a reference comparison. Assigning the same instance does nothing,
                    // but a different instance raises events even when it is structurally equal.
                    if ((object)this._parameterValue != (object)value)
                    {
                        // Get the old value of the property and assign the new one
                        ParameterValue oldValue = this._parameterValue;
                        this._parameterValue = value;

                        if (this._parameterValue != null)
                        {
                            // This tags the child with the property slot it hangs under; every
                            // assignment made while events are enabled retags it.
                            this._parameterValue.XmlMapping.PropertyName = "ParameterValue";
                        }

                        // Raise Property changed events to update Vulcan infrastructure
                        this.VulcanOnPropertyChanged("ParameterValue", oldValue, this._parameterValue);

                        if (this.PropertyChangeNotificationTarget != null)
                        {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("ParameterValue"));
                        }
                    }
                }
            }
        }

        #region Public Methods
        /// <summary>
        /// Returns the current value of the property.
        /// </summary>
        /// <param name="propertyName">The name of the property whose value should be returned. </param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names are matched exactly and case-sensitively; unknown names go to the base.
            if (propertyName == "Properties")
            {
                return this.Properties;
            }
            else if (propertyName == "ParameterValue")
            {
                return this.ParameterValue;
            }
            else
            {
                return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// This method is required to implement the IPropertyChange interface and is used to
        /// receive notifications of changed made to this and child collections.
        /// </summary>
        /// <param name="sender">The object that raised the change event.</param>
        /// <param name="propertyName">The name of the property that changed.</param>
        /// <param name="e">Additional information about the collection change.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, NotifyCollectionChangedEventArgs e)
        {
            // Only Properties changes reach the local handler; every name is still passed on to
            // the base.
            if (propertyName == "Properties")
            {
                this._properties_CollectionChanged(sender, e);
            }

            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }

        private void _properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Replace carry new items to tag; Remove, Move and Reset leave items
            // untouched. A null item throws NullReferenceException, and an item not implementing
            // IXObjectMappingProvider throws InvalidCastException.
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (object item in e.NewItems)
                {
                    ((IXObjectMappingProvider)item).XmlMapping.PropertyName = "Properties";
                }
            }

            this.VulcanOnCollectionPropertyChanged("Properties", e);

            if (this.PropertyChangeNotificationTarget != null)
            {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Properties", e);
            }
        }
        /// <summary>
        /// Support copying an AbstractStructuralNode based node
        /// </summary>
        /// <param name="frameworkItem"></param>
        /// <param name="unboundReferences"></param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // Copying is not supported and always throws; the Duplicate methods are the copy path
            // in this class.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }

        /// <summary>
        /// Support merging an AbstractStructuralNode based node
        /// </summary>
        /// <param name="frameworkItem"></param>
        /// <param name="unboundReferences"></param>
        /// <param name="mergeBoundXObjects"></param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Merging is not supported and always throws.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }

        /// <summary>
        /// This method is used by the framework to emit the XML corresponding to a specified action.
        /// </summary>
        /// <param name="action">An AstEngineAction object that describes the type of update to be made to the engine's internal XML representation.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // Incremental emission for an action always throws.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }

        /// <summary>
        /// This method is used by the framework to emit the XML corresponding to a specified property.
        /// </summary>
        /// <param name="propertyName">The name of the property to emit.</param>
        /// <param name="index">The index of the value to emit (used if the property is a collection).</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Incremental emission for a property always throws.
            throw new NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        #endregion

        private void InitializeAstNode()
        {
            // Called from the constructor, so Properties is non-null from construction on.
            // ParentItem and PropertyName tell the collection its owner and slot.
            this._properties = new VulcanCollection<DtsProperty>() { ParentItem = this, PropertyName = "Properties" };
        }

        /// <summary>
        /// Variable to track if ast node is in broken live bíml code. 
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override bool IsInBrokenLiveBimlScript
        {
            get => this._isInBrokenLiveBimlScript;
            set
            {
                // Events are raised only on an actual change of the flag.
                if (this._isInBrokenLiveBimlScript != value)
                {
                    // Get the old value of the property and assign the new one
                    bool oldValue = this._isInBrokenLiveBimlScript;
                    this._isInBrokenLiveBimlScript = value;
                    // Raise Property changed events to update Vulcan infrastructure
                    this.VulcanOnPropertyChanged("IsInBrokenLiveBimlScript", oldValue, this._isInBrokenLiveBimlScript);

                    if (this.PropertyChangeNotificationTarget != null)
                    {
                        // The notification target is told that TemplateIcon16 changed. Only
                        // VulcanOnPropertyChanged carries the flag's own name.
                        this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TemplateIcon16"));
                    }
                }
            }
        }

        /// <summary>
        /// Returns a collection of all nodes defined by a node object.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // The list is new on each call. It holds the base nodes first, then the properties in
            // collection order, then ParameterValue last. Null entries in Properties are added as
            // they are.
            VulcanCollection<IFrameworkItem> definedAstNodes = new VulcanCollection<IFrameworkItem>();
            definedAstNodes.AddRange(base.DefinedAstNodes());
            if (this._properties != null)
            {
                foreach (DtsProperty item in this._properties)
                {
                    definedAstNodes.Add(item);
                }
            }

            if (this._parameterValue != null)
            {
                definedAstNodes.Add(this._parameterValue);
            }

            return definedAstNodes;
        }

        /// <summary>
        /// Returns the local schema name for a specified AST node.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            // A mapping with no property name, or one under PackageParameters, gives
            // DTS:PackageParameter; any other slot defers to the base.
            switch (this.XmlMapping.PropertyName)
            {
                case "PackageParameters":
                case null:
                    return "DTS:PackageParameter";
                default:
                    return base.GetSchemaLocalName();
            }
        }

        /// <summary>
        /// Returns a collection of all the scope boundaries that should be considered when performing binding resolution for this item.
        /// </summary>
        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Only this node's own boundary is returned, not those of its parents.
            return new List<IScopeBoundary> { this.ScopeBoundary };
        }

        /// <summary>
        /// Makes a copy of an item and its children that are internal to the node.
        /// </summary>
        public override IFrameworkItem Duplicate()
        {
            // The copy keeps the same parent as the source.
            return this.Duplicate(this.ParentItem);
        }

        /// <summary>
        /// Makes a copy of an item and its children that are internal to the node.
        /// </summary>
        /// <param name="duplicateMapping">A dictionary that maps AST items to new duplicated items.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return this.Duplicate(this.ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Used to create a copy of an AST node.
        /// </summary>
        /// <param name="parentItem">The framework item that should act as the parent of the duplicated node.</param>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            // Each call gets a fresh mapping, so separate duplications share no copies.
            return this.Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Used to create a copy of an AST node.
        /// </summary>
        /// <param name="parentItem">The framework item that should act as the parent of the duplicated node.</param>
        /// <param name="duplicateMapping">A dictionary that maps AST items to new duplicated items.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Call into global GetSourceToDuplicateDefinitionMappings method to resolve and complete any definition mappings that might be pending
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            // GetSourceToDuplicateDefinitionMappings must have put an entry for this node into
            // duplicateMapping; without it this lookup throws KeyNotFoundException. The husk is
            // created first and filled afterwards.
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }

        /// <summary>
        /// Used to create a copy of an AST node.
        /// </summary>
        /// <param name="targetItem">The framework item that should receive the duplicated node information.</param>
        /// <param name="duplicateMapping">A dictionary that maps AST items to new duplicated items.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base state is copied before the type check, so a target of the wrong type may
            // already hold base-level changes when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);

            // Verify that the target is of the correct AST node type.
            if (targetItem == null || typeof(PackageParameter).IsAssignableFrom(targetItem.GetType()) == false)
            {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }

            // Cast to the correct AST node type and perform assignment
            PackageParameter castTargetItem = ((PackageParameter)targetItem);

            // Replicate any collections of AST nodes and assign duplicate instances
            foreach (DtsProperty sourceItem in this.Properties)
            {
                // Each source property must already have an entry in duplicateMapping, or the
                // lookup throws KeyNotFoundException. The copy is appended to the target before it
                // is filled, and existing target entries stay, so a target that already holds
                // properties ends up with both.
                IFrameworkItem targetItem1 = duplicateMapping[sourceItem];
                castTargetItem.Properties.Add((DtsProperty)targetItem1);
                sourceItem.DuplicateInto(targetItem1, duplicateMapping);
            }

            // There are three cases. A null value stays null. A mapped value gets its own filled
            // duplicate. An unmapped value is shared, so source and copy hold the same instance
            // and edits to it show in both. Assignment goes through the setter, so a read-only
            // target silently keeps its old value.
            if (this.ParameterValue == null)
            {
                castTargetItem.ParameterValue = null;
            }
            else if (duplicateMapping.ContainsKey(this.ParameterValue))
            {
                castTargetItem.ParameterValue = (ParameterValue)duplicateMapping[this.ParameterValue];
                this.ParameterValue.DuplicateInto(duplicateMapping[this.ParameterValue], duplicateMapping);
            }
            else
            {
                castTargetItem.ParameterValue = this.ParameterValue;
            }
        }

        /// <summary>
        /// Used to create a copy of an AST node's properties.  Call after duplicating the node.
        /// </summary>
        /// <param name="parentItem">The framework item that should act as the parent of the duplicated node properties.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk copies only the XmlMapping names. Properties start empty and ParameterValue
            // is null until DuplicateInto fills them.
            PackageParameter target = new PackageParameter(parentItem) { XmlMapping = { PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName } };
            return target;
        }

        /// <summary>
        /// Returns the reflection object corresponding to a specified label, as used in XML parse paths.
        /// </summary>
        /// <param name="input">The label to be matched.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // A null input throws NullReferenceException. The split uses the first slash, found
            // ordinally.
            int slashIndex = input.IndexOf("/", StringComparison.Ordinal);
            if (slashIndex < 0)
            {
                switch (input)
                {
                    case "Properties": return typeof(PackageParameter).GetProperty("Properties");
                    case "{www.microsoft.com/SqlServer/Dts}Property": return typeof(PackageParameter).GetProperty("ParameterValue");
                }
            }
            else
            {
                string prefix = input.Substring(0, slashIndex);
                string suffix = input.Substring(slashIndex + 1);
                switch (prefix)
                {
                    case "{www.microsoft.com/SqlServer/Dts}Property": return Ixvatro.Biml.SsisEmitter.Model.ControlFlow.ParameterValue.GetReflectionInfoFromXmlParsePath(suffix);
                }
            }

            // Labels matched by no case fall back to PropertyProvider.
            return PropertyProvider.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// Returns a list of properties that contain AST nodes whose type match the current AST node.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            // Package2012.PackageParameters is the only property listed as a possible parent.
            return new List<System.Reflection.PropertyInfo>() { typeof(Package2012).GetProperty("PackageParameters") };
        }

        #region Structural Equality Members
        /// <summary>
        /// Used to verify whether two nodes are structurally equivalent.
        /// </summary>
        /// <param name="value">The value against which to compare the AST node.</param>
        public override bool StructureEquals(object value)
        {
            // A null value or one of another type gives false without throwing.
            PackageParameter valueResolved = value as PackageParameter;
            return (valueResolved != null) && this.StructureEquals(valueResolved);
        }

        private bool StructureEquals(PackageParameter value)
        {
            if (!base.StructureEquals(value))
            {
                return false;
            }

            // The comparison is order-sensitive. Lists [A, B] and [B, A] differ unless A
            // structurally equals B.
            if (this.Properties.Count != value.Properties.Count)
            {
                return false;
            }

            for (int i = 0; i < this.Properties.Count; i++)
            {
                // The same instance, or null on both sides, skips the deep check; null on this
                // side only gives false.
                if (this.Properties[i] != value.Properties[i])
                {
                    // ReSharper disable once PossibleNullReferenceException
                    if (this.Properties[i] == null || !(this.Properties[i].StructureEquals(value.Properties[i])))
                    {
                        return false;
                    }
                }
            }

            // The same rule applies to ParameterValue: shared or both-null values count as equal,
            // and null here against a value there gives false.
            if (this.ParameterValue != value.ParameterValue)
            {
                if (this.ParameterValue == null || !this.ParameterValue.StructureEquals(value.ParameterValue))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Returns the friendly type name for this item.
        /// </summary>
        public static string FriendlyTypeNameStatic 
        {
            get
            {
                return "Package Parameter";
            }
        }

        /// <summary>
        /// Returns the friendly type name for this item.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        {
            get
            {
                return FriendlyTypeNameStatic;
            }
        }

        /// <summary>
        /// Returns a collection of all items referenced by defined successor nodes.
        /// </summary>
        public override IEnumerable<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors()
        {
            List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>> items = new List<Ixvatro.Utility.Tuples.Tuple<IFrameworkItem, string, IReferenceableItem>>();
            items.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            foreach (DtsProperty definedAstNode in this.Properties)
            {
                items.AddRange(definedAstNode.GetAllItemsReferencedByDefinedSuccessors());
            }
            if (this.ParameterValue != null)
            {
                items.AddRange(this.ParameterValue.GetAllItemsReferencedByDefinedSuccessors());
            }
            return items;
        }

        /// <summary>
        /// Used to parse an XElement node into an AST fragment as part of Parse or ParseInto method execution.  Should be called by code in the ParseInto method.
        /// </summary>
        /// <param name="child">The XElement from the Biml model that should act as the parent of the AST fragment.</param>
        /// <param name="context">The state of the parser when encountering the element.</param>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Each matching child replaces ParameterValue, so with several Property elements the
            // last one wins. The value is fully parsed before it is assigned, so observers never
            // see a half-built child. Assignment goes through the setter, so on a read-only node
            // the parsed value is dropped.
            if (child.Name == XName.Get("{www.microsoft.com/SqlServer/Dts}Property"))
            {
                ParameterValue packageParameterValueChildItem = new ParameterValue(this);
                packageParameterValueChildItem.BimlFile = context.BimlFile;
                packageParameterValueChildItem.XmlMapping.XmlElementName = "{www.microsoft.com/SqlServer/Dts}Property";
                packageParameterValueChildItem.XmlMapping.PropertyName = "ParameterValue";
                packageParameterValueChildItem.XmlMapping.FlowFile = context.BimlFile;
                // The child inherits the incremental-tracking switch from the language settings
                // rather than from this node.
                packageParameterValueChildItem.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                ParserContext packageParameterValueChildItemContext = context.CreateSubContext(child, packageParameterValueChildItem);
                packageParameterValueChildItem.ParseInto(packageParameterValueChildItemContext);
                this.ParameterValue = packageParameterValueChildItem;
            }
            else
            {
                base.ParseChild(child, context);
            }
        }

        /// <summary>
        /// Used to parse an element's attributes that express Name/Value pairs as part of Parse or ParseInto method execution.  Should be called by code in the ParseInto method.
        /// </summary>
        /// <param name="element">The XElement from the Biml model that should act as the origin of the attributes.</param>
        protected override void ParseNameValueMapping(XElement element)
        {
            // Every attribute becomes a DtsProperty, including namespace declarations, because
            // XElement.Attributes returns those too. Entries are appended to any already present.
            foreach (XAttribute item in element.Attributes())
            {
                DtsProperty dtsProperty = new DtsProperty(this);
                // Only the local name is kept, so a prefixed attribute DTS:X and an unprefixed X
                // both yield the name X.
                dtsProperty.Name = item.Name.LocalName;
                dtsProperty.Value = item.Value.ToString();
                this.Properties.Add(dtsProperty);
            }
        }

        /// <summary>
        /// Returns the default value for the specified property name and owner type.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public new static object GetDefaultValue(string propertyName)
        {
            return PropertyProvider.GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Returns the default value for the specified property name and owner type.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <typeparam name="T">The type of the default value.</typeparam>
        public new static T GetDefaultValue<T>(string propertyName)
        {
            // A default of the wrong type throws InvalidCastException, and a null default with a
            // value-type T throws NullReferenceException.
            return (T)GetDefaultValue(propertyName);
        }

        /// <summary>
        /// Returns a text string representation of the object in a specified language.
        /// </summary>
        /// <param name="builder">The stringbuilder to which the AST node should be appended.</param>
        /// <param name="indentCount">An integer representing the number of levels to indent the fragment.</param>
        /// <param name="includeDefaultNamespace">A value indicating whether or not the default namespace should be written.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Get the schema local name for the element name.
            string schemaLocalName = this.GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", schemaLocalName);
            this.GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                // The default namespace is written only when the caller asks, so nested fragments
                // do not repeat it.
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }

            // With no child nodes reported, the element self-closes and GetBimlChildFragment is
            // not called.
            bool anyChildNodes = this.HasAnyBimlChildNodes();
            if (!anyChildNodes)
            {
                builder.AppendLine(" />");
                return;
            }
            else
            {
                builder.AppendLine(">");
            }

            this.GetBimlChildFragment(builder, indentCount + 1);
            builder.AppendLine(indentCount, "</{0}>", schemaLocalName);
        }

        /// <summary>
        /// Output Biml attributes from node
        /// </summary>
        /// <param name="builder">The StringBuilder into which Biml should be written</param>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);

            foreach (DtsProperty item in this.Properties)
            {
                // Names in PropertiesToOverride are written as child elements in
                // GetBimlChildFragment instead of as attributes. Null items are skipped here.
                if (item == null || PropertiesToOverride.Contains(item.Name))
                {
                    continue;
                }

                // An attribute equal to its default is omitted, using case-sensitive string
                // equality. With a default of "1" for X, a value "1" writes nothing, while "2"
                // writes DTS:X="2".
                if (DefaultValues == null || DefaultValues.Count == 0 || !DefaultValues.TryGetValue(item.Name, out string value) || value != item.Value.ToString())
                {
                    // Only the value is escaped; the name is written as stored.
                    builder.Append(" DTS:{0}=\"{1}\"", item.Name, UnencodedXml.EscapeXmlAttribute(item.Value));
                }
            }
        }

        /// <summary>
        /// Output any Biml child nodes
        /// </summary>
        /// <param name="builder">The StringBuilder into which Biml should be written</param>
        /// <param name="indentCount">The indentation level where this Biml should be written</param>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);

            // Unlike the attribute pass, a null item here throws NullReferenceException on
            // item.Name.
            foreach (DtsProperty item in this.Properties)
            {
                if (!PropertiesToOverride.Contains(item.Name))
                {
                    continue;
                }

                // Override properties are written in collection order, before ParameterValue.
                item.GetBimlFragment(builder, indentCount, false);
            }

            if (this.ParameterValue != null)
            {
                hasChildren = true;
                this.ParameterValue.GetBimlFragment(builder, indentCount, false);
            }

            return hasChildren;
        }

        /// <summary>
        /// Determine if object has anything to write out
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            // Override properties do not count here; only ParameterValue and the base decide.
            return this.ParameterValue != null || base.HasAnyBimlChildNodes();
        }
    }
}
