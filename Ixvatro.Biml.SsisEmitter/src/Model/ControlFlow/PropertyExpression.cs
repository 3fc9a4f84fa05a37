using System.Linq;

namespace Ixvatro.Biml.SsisEmitter.Model.ControlFlow {

        /// <summary>
    /// Represents an evaluated property assignment on an Executable.
    /// </summary>
    public class PropertyExpression : Ixvatro.Biml.SsisEmitter.Model.AstNode {
        private string _name;
        /// <summary>
        /// Set on the first accepted assignment, so even a first assignment that leaves Name
        /// unchanged (null on a fresh node) still raises change notifications.
        /// </summary>
        private bool __isNotFirstSet__name;
        /// <summary>
        /// Counts every accepted assignment to Name, including equal values and those made with
        /// change events disabled. Validate reads this count, so a Name assigned null still counts
        /// as supplied.
        /// </summary>
        private int _countSetName;
        private string _value;
        private bool _isValueExplicitlySet;
        private int _countSetValue;
        public PropertyExpression(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) : base(parentItem) {
            InitializeAstNode();
        }
        /// <summary>
        /// Dynamically evaluated property name
        /// </summary>
        [Ixvatro.Flow.FlowFramework.Markup.AstXNameBindingAttribute("{www.microsoft.com/SqlServer/Dts}Name", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Default, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Default, false)]
        public string Name {
            get {
                return _name;
            }
            set {
				// When the node is read-only and the global override is off, the assignment is
				// dropped with no error and the counter does not advance, so Validate still
				// reports Name as missing.
				if(Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly) {
					this._countSetName++;
					// With change infrastructure disabled, the value is stored with no events and
					// the first-set flag is left alone. A later equal assignment with events
					// enabled will therefore still raise them.
					if(Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
						this._name = value;
						return;
					}
					// Unlike Value, Name raises notifications on its first accepted assignment
					// even when the value does not change.
					if(this._name != value || !this.__isNotFirstSet__name) {
						this.__isNotFirstSet__name = true;
						string oldValue = this._name;
						this._name = value;
						base.VulcanOnPropertyChanged(@"Name", oldValue, this._name);
						if((null != this.PropertyChangeNotificationTarget)) {
							this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(@"Name"));
							// ScopedName and ItemLabel are announced alongside Name on every
							// notified change.
							this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(@"ScopedName"));
							this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(@"ItemLabel"));
						}
					}
				}
            }
        }
        /// <summary>
        /// Dynamic evaluated property value
        /// </summary>
        [Ixvatro.Flow.FlowFramework.Markup.AstXNameBindingAttribute("__self", Ixvatro.Flow.FlowFramework.Markup.PropertyRole.Default, Ixvatro.Flow.FlowFramework.Markup.SchemaType.Biml, false)]
        public string Value {
            get {
                return _value;
            }
            set {
				if(Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !this.IsAstNodeReadOnly) {
					this._countSetValue++;
					if(Ixvatro.Utility.ComponentModel.VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
						// The explicit-set flag is raised only when the new value differs, so
						// assigning null to a fresh node leaves it false.
						if(this._value != value) {
							this._isValueExplicitlySet = true;
						}
						this._value = value;
						return;
					}
					// Equal assignments, including a first assignment of null, raise no events and
					// do not set the explicit flag.
					if(this._value != value) {
						string oldValue = this._value;
						this._value = value;
						this._isValueExplicitlySet = true;
						base.VulcanOnPropertyChanged(@"Value", oldValue, this._value);
						if((null != this.PropertyChangeNotificationTarget)) {
							this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(@"Value"));
						}
					}
				}
            }
        }
        /// <summary>
        /// Method to retrieve the value of a property (case-sensitive) using the string name of the property.
        /// </summary>
        /// <param name="propertyName">Case-sensitive string name of the property to a search for.</param>
        /// <returns>The value of the property, or null if not found.</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName) {
            if(propertyName == @"Name") {
                return this.Name;
            }
            if(propertyName == @"Value") {
                return this.Value;
            }
            return base.GetPropertyValue(propertyName);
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
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void Validate(Ixvatro.Flow.FlowFramework.Validation.ValidationReporter validationReporter) {
            base.Validate(validationReporter);
            // The required check rests on the set counter, not the value: a Name assigned null
            // passes, and a Name never assigned fails even when Value is present.
            if((this._countSetName < 1)) {
                validationReporter.Report(this, @"Name", Ixvatro.Flow.FlowFramework.Severity.Error, Ixvatro.Flow.FlowFramework.Validation.ValidationCode.Required, "Required property \'Name\' was not supplied for \'" + this.ItemLabel + "\'.", "Supply a value for \'Name\'.");
            }
        }
        /// <summary>
        /// Retrieves the XML local name that should be used when writing this Biml element.
        /// </summary>
        /// <returns>A string containing the XML local name this Biml element will be written as.</returns>
        public override string GetSchemaLocalName() {
            if((this.XmlMapping.PropertyName == @"Expressions")) {
                return @"DTS:PropertyExpression";
            }
            if((this.XmlMapping.PropertyName == @"Expressions")) {
                return @"DTS:PropertyExpression";
            }
            return base.GetSchemaLocalName();
        }
        public override System.Collections.Generic.IEnumerable<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> BindingScopeBoundaries() {
            return new System.Collections.Generic.List<Ixvatro.Flow.FlowFramework.Model.IScopeBoundary> { this.ScopeBoundary };
        }
        /// <summary>
        /// Deep-copies a Biml element and returns the copy.
        /// </summary>
        /// <returns>A deep copy of this item, with the same parent.</returns>
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate() {
            return this.Duplicate(ParentItem);
        }
        /// <summary>
        /// Deep-copies a Biml element and all of its children and returns the copy.
        /// </summary>
        /// <param name="duplicateMapping">Constructing a dictionary matching original items to their duplicates.</param>
        /// <returns>A deep copy of this item and its children.</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping) {
            return this.Duplicate(ParentItem, duplicateMapping);
        }
        /// <summary>
        /// Deep-copies a Biml element and returns the copy with the given parent.
        /// </summary>
        /// <param name="parentItem">The IFrameworkItem to use as the parent of the duplicate item.</param>
        /// <returns>A deep copy of this item with the given parent.</returns>
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem Duplicate(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) {
            return this.Duplicate(parentItem, new System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem>());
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
            // DuplicateInto and the return both read duplicateMapping[this], which throws
            // KeyNotFoundException unless this call has added an entry for this node.
            Ixvatro.Flow.FlowFramework.Engine.Binding.SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            this.DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override void DuplicateInto(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem targetItem, System.Collections.Generic.Dictionary<Ixvatro.Flow.FlowFramework.Model.IFrameworkItem, Ixvatro.Flow.FlowFramework.Model.IFrameworkItem> duplicateMapping) {
            // Base members are copied before the type check, so a wrong-typed target has already
            // been written to when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            if(((null == targetItem) 
                        || (typeof(PropertyExpression).IsAssignableFrom(targetItem.GetType()) == false))) {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }
            PropertyExpression targetItemTyped = ((PropertyExpression)(targetItem));
            // Copies go through the setters, so they are dropped on a read-only target. On the
            // copy they also advance the Name counter that Validate checks.
            targetItemTyped.Name = this.Name;
            targetItemTyped.Value = this.Value;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override Ixvatro.Flow.FlowFramework.Model.IFrameworkItem DuplicateHusk(Ixvatro.Flow.FlowFramework.Model.IFrameworkItem parentItem) {
            // The husk carries only the XML mapping; Name and Value stay unset here.
            return new PropertyExpression(parentItem) {
                        XmlMapping = {
                            PropertyName = XmlMapping.PropertyName,
                            XmlElementName = XmlMapping.XmlElementName
                        }
                    };
        }
        /// <summary>
        /// Given an XmlName string tokenized for scoping, this method selects the type of XML object expected based from Biml's reflection information.
        /// </summary>
        /// <param name="input">The string XmlName value tokenized for scoping.</param>
        /// <returns>The XObject instance that is expected along the provided data path.</returns>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static new System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input) {
            // Only single-segment paths are matched here; any path containing '/' goes to the base
            // lookup.
            if ((input.IndexOf("/", System.StringComparison.Ordinal) < 0)) {
                if ((input == @"{www.microsoft.com/SqlServer/Dts}Name")) {
                    return typeof(PropertyExpression).GetProperty("Name");
                }
                // __self is the token bound to Value by its attribute and stands for the element's
                // own content.
                if ((input == @"__self")) {
                    return typeof(PropertyExpression).GetProperty("Value");
                }
            }
            return AstNode.GetReflectionInfoFromXmlParsePath(input);
        }
        /// <summary>
        /// The potential parent properties that this node type might have. Used for duplication.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public new static System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties() {
            // The parent properties under which this node may appear are Expressions on Executable
            // and Expressions on ConnectionManager.
            return new System.Collections.Generic.List<System.Reflection.PropertyInfo>() {
                        typeof(Executable).GetProperty("Expressions"),
                        typeof(ConnectionManager).GetProperty("Expressions")};
        }
        /// <summary>
        /// Method to determine if this node and its children have the same structure as the provided item.
        /// </summary>
        /// <param name="value">The node to compare to.</param>
        /// <returns>True if both the given node and its child nodes (if any) are of the same type.</returns>
        public override bool StructureEquals(object value) {
            PropertyExpression valueTyped = value as PropertyExpression;
            return ((null != valueTyped) 
                        && this.StructureEquals(valueTyped));
        }
        private bool StructureEquals(PropertyExpression value) {
            if((base.StructureEquals(value) == false)) {
                return false;
            }
            // Ordinal string comparison: differences in case, or null against empty, make two
            // nodes unequal.
            if((this.Name != value.Name)) {
                return false;
            }
            if((this.Value != value.Value)) {
                return false;
            }
            return true;
        }
        public static string FriendlyTypeNameStatic {
            get {
                return "PropertyExpression";
            }
        }
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName {
            get {
                return PropertyExpression.FriendlyTypeNameStatic;
            }
        }
        protected override void ParseAttribute(System.Xml.Linq.XAttribute attribute, Ixvatro.Flow.FlowFramework.Engine.ParserContext context) {
            if((attribute.Name == "{www.microsoft.com/SqlServer/Dts}Name")) {
                this.Name = attribute.Value;
                // The attribute is annotated with this node and the property name, which ties the
                // XML source back to Name.
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Name");
                return;
            }
            base.ParseAttribute(attribute, context);
        }
        protected override void ParseSelf(System.Xml.Linq.XElement selfElement, Ixvatro.Flow.FlowFramework.Engine.ParserContext context) {
            // Value joins the unescaped text of text nodes and the ToString() output of other
            // child nodes, so child elements and comments are kept as XML markup. An empty
            // element gives an empty string, not null, and that still counts as an explicit set.
            string selfValue = string.Join(string.Empty, selfElement.Nodes().Select(i => i is System.Xml.Linq.XText ? ((System.Xml.Linq.XText)i).Value : i.ToString()).ToArray());
            this.Value = selfValue;
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Value");
        }
        public static string NameDefaultValue {
            get {
                return null;
            }
        }
        public static string ValueDefaultValue {
            get {
                return null;
            }
        }
        public new static object GetDefaultValue(string propertyName) {
            if ((propertyName == "Name")) {
                return PropertyExpression.NameDefaultValue;
            }
            if ((propertyName == "Value")) {
                return PropertyExpression.ValueDefaultValue;
            }
            return AstNode.GetDefaultValue(propertyName);
        }
        public new static T GetDefaultValue<T>(string propertyName) {
            // A null default cast to a non-nullable value type T throws, and both defaults here
            // are null.
            return ((T)(PropertyExpression.GetDefaultValue(propertyName)));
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
            // A null Value gives a self-closing element. An empty-string Value still writes a
            // start tag and a close tag.
            if ((this.HasAnyBimlChildNodes() == false)) {
                builder.AppendLine(" />");
                return;
            }
            // No line break follows the start tag, so the text and the close tag stay inline. Any
            // whitespace written here would be read back into Value by ParseSelf.
            builder.Append(">");
            this.GetBimlChildFragment(builder, (indentCount + 1));
            builder.AppendLine("</{0}>", elementName);
        }

        protected override void GetBimlAttributeFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder) {
            base.GetBimlAttributeFragment(builder);
            // A null Name is written as DTS:Name="", so the attribute always appears.
            builder.Append(" DTS:Name=\"{0}\"", Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlAttribute((((null == this.Name)
                            ? string.Empty
                            : this.Name.ToString()))));
        }

        protected override bool GetBimlChildFragment(Ixvatro.Utility.Common.CulturedStringBuilder builder, int indentCount) {
            base.GetBimlChildFragment(builder, indentCount);
            // Reports a write even when Value is null and only base output was added.
            bool childWritten = true;
            builder.Append(Ixvatro.Utility.Xml.UnencodedXml.EscapeXmlText((((null == this.Value)
                            ? string.Empty
                            : this.Value.ToString()))));
            return childWritten;
        }

        protected override bool HasAnyBimlChildNodes() {
            // Null is the only Value that counts as absent; an empty string still forces the long
            // form.
            if ((null != this.Value)) {
                return true;
            }
            return base.HasAnyBimlChildNodes();
        }
    }
}
