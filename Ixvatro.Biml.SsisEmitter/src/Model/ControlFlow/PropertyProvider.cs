using System.Linq;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow {
    using Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow;

        /// <summary>
    /// Abstract base class for nodes whose settings are held in a collection of DtsProperty items.
    /// </summary>
    public abstract class PropertyProvider : Ixvatro.Biml.SsisEmitter.Model.AstNode, Ixvatro.Biml.SsisEmitter.IR.ISsisReferenceItem, Ixvatro.Biml.SsisEmitter.Model.Interfaces.ControlFlow.IPropertyProvider, Ixvatro.Biml.SsisEmitter.Model.Interfaces.IAstNode, Ixvatro.Utility.Xml.IXObjectMappingProvider, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, System.ComponentModel.INotifyPropertyChanged, Ixvatro.Flow.FlowFramework.Validation.IValidationInfo, System.ComponentModel.IDataErrorInfo, Ixvatro.Utility.Collections.IVulcanCollectionParent, Ixvatro.Utility.ComponentModel.IVulcanNotifyPropertyChanged, Ixvatro.Utility.ComponentModel.IPropertyChangeNotificationTarget {
        private Ixvatro.Utility.Collections.VulcanCollection<DtsProperty> _properties;
        private readonly System.Collections.Generic.Dictionary<string, string> _defaultValues = new System.Collections.Generic.Dictionary<string, string>();
        private readonly System.Collections.Generic.List<string> _propertiesToOverride = new System.Collections.Generic.List<string>();
        protected PropertyProvider(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) : base(parentItem) {
            this.InitializeAstNode();
        }
        /// <summary>
        /// Retrieves the DtsProperty with the provided name or returns null if it was not found.
        /// </summary>
        /// <param name="name">The name of a DtsProperty in this node's Properties collection.</param>
        /// <returns>The DtsProperty with the given name.</returns>
        public DtsProperty GetPropertyByName(string name) {
            // The first match wins when several items share a name. Comparison is ordinal and
            // case-sensitive, and null is returned when nothing matches.
            return this.Properties.FirstOrDefault(item => (item.Name == name));
        }
        /// <summary>
        /// Shorthand that gets the value of the ObjectName DtsProperty.
        /// </summary>
        public virtual string Name {
            get {
                // Null when there is no ObjectName property, and also when its Value is null.
                return this.GetPropertyByName("ObjectName")?.Value;
            }
        }
        /// <summary>
        /// The backslash-separated path of this node's name below its parent property providers.
        /// </summary>
        public virtual string RefId {
            get {
                // Only PropertyProvider parents extend the path; it stops at the first parent of
                // another type. Example: Name "Load" under a parent whose RefId is "Package" gives
                // "Package\Load". A null Name formats as empty, giving "Package\".
                PropertyProvider refIdParentProvider = this.ParentItem as PropertyProvider;
                if ((null != refIdParentProvider)) {
                    // Recomputed recursively on every read with nothing cached, so a rename
                    // anywhere up the chain shows immediately.
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}\\{1}", refIdParentProvider.RefId, Name);
                }
                return Name;
            }
        }
        /// <summary>
        /// Returns the live dictionary, so callers change it in place. Nothing in this class reads
        /// or fills it.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> DefaultValues {
            get {
                return this._defaultValues;
            }
        }
        /// <summary>
        /// Protected view of the same live list; changes made through it apply directly.
        /// </summary>
        protected System.Collections.Generic.ICollection<string> PropertiesToOverride {
            get {
                return this._propertiesToOverride;
            }
        }
        [Ixvatro.Flow.FlowFramework.Markup.AstXNameBindingAttribute("{www.microsoft.com/SqlServer/Dts}Property", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Default, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Biml, true)]
        public virtual Ixvatro.Utility.Collections.VulcanCollection<DtsProperty> Properties {
            get {
                return this._properties;
            }
        }
        /// <summary>
        /// Method to retrieve the value of a property (case-sensitive) using the string name of the property.
        /// </summary>
        /// <param name="propertyName">Case-sensitive string name of the property to a search for.</param>
        /// <returns>The value of the property, or null if not found.</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName) {
            if(propertyName == @"Properties") {
                return this.Properties;
            }
            return base.GetPropertyValue(propertyName);
        }
        /// <summary>
        /// Responds to any Collection PropertyChanged events by setting parents and running validation.
        /// </summary>
        /// <param name="sender">The sender that generated the event.</param>
        /// <param name="propertyName">The name of the property that was changed.</param>
        /// <param name="e">The event that was changed.</param>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void NotifyCollectionPropertyChanged(object sender, string propertyName, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            // Properties changes are handled locally first; every property name is then passed to
            // the base.
            if(propertyName == @"Properties") {
                this._properties_CollectionChanged(sender, e);
            }
            base.NotifyCollectionPropertyChanged(sender, propertyName, e);
        }
        private void _properties_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if(((e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add) 
                        || (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace))) {
                // Added or replacing items get their mapping PropertyName set to Properties.
                // Removals, moves and resets are only forwarded.
                foreach (Ixvatro.Flow.FlowFramework.Model.IFrameworkItem newItem_loopVariable in e.NewItems) {
                    newItem_loopVariable.XmlMapping.PropertyName = "Properties";
                }
            }
            // Local listeners are raised first, then the change goes to the notification target if
            // one is attached.
            this.VulcanOnCollectionPropertyChanged("Properties", e);
            if((null != this.PropertyChangeNotificationTarget)) {
                this.PropertyChangeNotificationTarget.NotifyCollectionPropertyChanged(this, "Properties", e);
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void CopyFrom(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences) {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void MergeFrom(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem frameworkItem, Ixvatro.Flow.FlowFramework.Engine.Binding.UnboundReferences unboundReferences, bool mergeBoundXObjects) {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(Ixvatro.Flow.FlowFramework.Engine.Actions.AstEnginePropertyAction action) {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index) {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        private void InitializeAstNode() {
            // Created once here and never replaced, since Properties has no setter, so the
            // collection is non-null from construction on.
            this._properties = new Ixvatro.Utility.Collections.VulcanCollection<DtsProperty>() { ParentItem = this, PropertyName = "Properties" };
        }
        /// <summary>
        /// Method to retrieve a list of internally defined AstNode children.
        /// </summary>
        /// <returns>A list containing all of the defined AST children</returns>
        public override Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> DefinedAstNodes() {
            Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> definedChildren = new Ixvatro.Utility.Collections.VulcanCollection<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>();
            definedChildren.AddRange(base.DefinedAstNodes());
            if ((this._properties != null)) {
                foreach (DtsProperty astropertiesListItem in this._properties) {
                    definedChildren.Add(astropertiesListItem);
                }
            }
            return definedChildren;
        }
        /// <summary>
        /// Retrieves the XML local name that should be used when writing this Biml element.
        /// </summary>
        /// <returns>A string containing the XML local name this Biml element will be written as.</returns>
        public override string GetSchemaLocalName() {
            if((this.XmlMapping.PropertyName == @"EventHandlers")) {
                return @"DTS:EventHandler";
            }
            if((this.XmlMapping.PropertyName == @"EventHandlers")) {
                return @"DTS:EventHandler";
            }
            return base.GetSchemaLocalName();
        }
        /// <summary>
        /// Method to retrieve a list of scope boundaries that are defined by this AstNode.
        /// </summary>
        /// <returns>A list containing all the scope boundaries defined on this AstNode.</returns>
        public override System.Collections.Generic.IEnumerable<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> BindingScopeBoundaries() {
            return new System.Collections.Generic.List<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> { this.ScopeBoundary };
        }
        /// <summary>
        /// Deep-copies a Biml element and returns the copy.
        /// </summary>
        /// <remarks>
        /// Does not copy references to the original parent.
        /// </remarks>
        /// <returns>A deep copy of this item, without a parent.</returns>
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate() {
            // Every duplication entry point except DuplicateInto throws here. A concrete derived
            // type must supply Duplicate and DuplicateHusk, while DuplicateInto below is shared.
            throw new System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }
        /// <summary>
        /// Deep-copies a Biml element and all of its children and returns the copy.
        /// </summary>
        /// <param name="duplicateMapping">Constructing a dictionary matching original items to their duplicates.</param>
        /// <returns>A deep copy of this item and its children.</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping) {
            throw new System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }
        /// <summary>
        /// Deep-copies a Biml element and returns the copy with the given parent.
        /// </summary>
        /// <param name="parentItem">The IFrameworkItem to use as the parent of the duplicate item.</param>
        /// <returns>A deep copy of this item with the given parent.</returns>
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) {
            throw new System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }
        /// <summary>
        /// Deep-copies a Biml element and all of its children and returns the copy with the given parent.
        /// </summary>
        /// <remarks>
        /// This version of the method is used to manually specify a parent. Specifying ParentItem will be used by default.
        /// </remarks>
        /// <param name="parentItem">The IFrameworkItem to use as the parent of the duplicate item.</param>
        /// <param name="duplicateMapping">Constructing a dictionary matching original items to their duplicates.</param>
        /// <returns>A deep copy of this item and its children with the given parent.</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem, System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping) {
            throw new System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void DuplicateInto(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem targetItem, System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping) {
            // Base members are copied before the type check, so a wrong-typed target has already
            // been written to when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            if(((null == targetItem) 
                        || (typeof(PropertyProvider).IsAssignableFrom(targetItem.GetType()) == false))) {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }
            PropertyProvider targetItemTyped = ((PropertyProvider)(targetItem));
            // Each source DtsProperty must already have a copy in duplicateMapping, or a
            // KeyNotFoundException is thrown. Each copy is added to the target collection before
            // its contents are filled.
            foreach (DtsProperty propertiesListItem in this.Properties) {
                Ixvatro.Flow.FlowFramework.Model.IFrameworkItem propertiesListItemCopy = duplicateMapping[propertiesListItem];
                targetItemTyped.Properties.Add(((DtsProperty)(propertiesListItemCopy)));
                propertiesListItem.DuplicateInto(propertiesListItemCopy, duplicateMapping);
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem DuplicateHusk(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) {
            throw new System.NotSupportedException("Cannot duplicate abstract IFrameworkElement class.  You are missing a Duplicate method on a non-abstract derived type.");
        }
        /// <summary>
        /// Given an XmlName string tokenized for scoping, this method selects the type of XML object expected based from Biml's reflection information.
        /// </summary>
        /// <param name="input">The string XmlName value tokenized for scoping.</param>
        /// <returns>The XObject instance that is expected along the provided data path.</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input) {
            // Matches the bare token Properties, not the Dts XML name on the attribute. Paths
            // containing '/' go to the base lookup.
            if (((input.IndexOf("/", System.StringComparison.Ordinal) < 0) 
                        && (input == @"Properties"))) {
                return typeof(PropertyProvider).GetProperty("Properties");
            }
            return AstNode.GetReflectionInfoFromXmlParsePath(input);
        }
        /// <summary>
        /// The potential parent properties that this node type might have. Used for duplication.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public new static System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties() {
            // Empty: this abstract type names no parent properties of its own.
            return new System.Collections.Generic.List<System.Reflection.PropertyInfo>() {
            };
        }
        /// <summary>
        /// Method to determine if this node and its children have the same structure as the provided item.
        /// </summary>
        /// <param name="value">The node to compare to.</param>
        /// <returns>True if both the given node and its child nodes (if any) are of the same type.</returns>
        public override bool StructureEquals(object value) {
            PropertyProvider valueTyped = value as PropertyProvider;
            return ((null != valueTyped) 
                        && this.StructureEquals(valueTyped));
        }
        private bool StructureEquals(PropertyProvider value) {
            if((base.StructureEquals(value) == false)) {
                return false;
            }
            // Collections of different length are unequal. Otherwise items are compared pairwise
            // in order, so the same properties in a different order are unequal.
            if((this.Properties.Count != value.Properties.Count)) {
                return false;
            }
            for (int i = 0; i < this.Properties.Count; i++) {
                // Reference-equal items, including two nulls, are skipped without a structural
                // check.
                if((this.Properties[i] != value.Properties[i])) {
                    if(((null == this.Properties[i]) 
                                || (this.Properties[i].StructureEquals(value.Properties[i]) == false))) {
                        return false;
                    }
                }
            }
            return true;
        }
        public static string FriendlyTypeNameStatic {
            get {
                return "PropertyProvider";
            }
        }
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName {
            get {
                return PropertyProvider.FriendlyTypeNameStatic;
            }
        }
        /// <summary>
        /// Collects the items referenced by this node and by its DtsProperty children.
        /// </summary>
        /// <returns>A list of referenced items from this node and the subtree rooted at this node.</returns>
        public override System.Collections.Generic.IEnumerable<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>> GetAllItemsReferencedByDefinedSuccessors() {
            System.Collections.Generic.List<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>> subQueryItems = new System.Collections.Generic.List<Ixvatro.Utility.Tuples.Tuple<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, string, Ixvatro.Flow.FlowFramework.Model.IReferenceableItem>>();
            subQueryItems.AddRange(base.GetAllItemsReferencedByDefinedSuccessors());
            // Base references come first, then each property's in collection order.
            foreach (DtsProperty propertiesListItem_loopVariable in this.Properties) {
                subQueryItems.AddRange(propertiesListItem_loopVariable.GetAllItemsReferencedByDefinedSuccessors());
            }
            return subQueryItems;
        }

        protected override void ParseChild(System.Xml.Linq.XElement child, Ixvatro.Flow.FlowFramework.Engine.ParserContext context) {
            if((child.Name == System.Xml.Linq.XName.Get("{www.microsoft.com/SqlServer/Dts}Property"))) {
                // The new DtsProperty gets its parent, source file and mapping before parsing, so
                // the sub-context sees them. It is added to Properties only after ParseInto
                // returns, so a throw during parsing adds nothing.
                DtsProperty temp = new DtsProperty(this);
                temp.BimlFile = context.BimlFile;
                temp.XmlMapping.PropertyName = "Properties";
                temp.XmlMapping.FlowFile = context.BimlFile;
                temp.ForceDisableIncrementalChangeTracking = context.LanguageSettings.ForceDisableIncrementalChangeTracking;
                Ixvatro.Flow.FlowFramework.Engine.ParserContext tempParserContext = context.CreateSubContext(child, temp);
                temp.ParseInto(tempParserContext);
                this.Properties.Add(temp);
                return;
            }
            base.ParseChild(child, context);
        }
        public new static object GetDefaultValue(string propertyName) {
            return AstNode.GetDefaultValue(propertyName);
        }
        public new static T GetDefaultValue<T>(string propertyName) {
            return ((T)(PropertyProvider.GetDefaultValue(propertyName)));
        }
        /// <summary>
        /// Recursively crawls through the node and builds up a string to be written to the language XML file.
        /// </summary>
        /// <param name="builder">The builder for the string to be written.</param>
        /// <param name="indentCount">The about to indent this text when added to the builder</param>
        /// <param name="includeDefaultNamespace">True to include or false to elide the default namespace in this node.</param>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace) {
            string elementName = this.GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", elementName);
            this.GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace) {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/SsisEmitter.xsd\"");
            }
            // An empty Properties collection with no base children gives a self-closing element.
            if ((this.HasAnyBimlChildNodes() == false)) {
                builder.AppendLine(" />");
                return;
            }
            // Unlike PropertyExpression, children go on their own lines and the close tag is
            // indented to match the start tag.
            builder.AppendLine(">");
            this.GetBimlChildFragment(builder, (indentCount + 1));
            builder.AppendLine(indentCount, "</{0}>", elementName);
        }

        protected override bool GetBimlChildFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount) {
            // Reports a write regardless of what the base added.
            base.GetBimlChildFragment(builder, indentCount);
            return true;
        }

        protected override bool HasAnyBimlChildNodes() {
            // A single item in Properties is enough to force the start tag and close tag form.
            if ((this.Properties.Count > 0)) {
                return true;
            }
            return base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// The explicit IFrameworkItem implementation routes to the base
        /// ForceNotifyPropertyChanged.
        /// </summary>
        void Ixvatro.Flow.FlowFramework.Model.IFrameworkItem.ForceNotifyPropertyChanged(string propertyName) {
            base.ForceNotifyPropertyChanged(propertyName);
        }
    }
}
