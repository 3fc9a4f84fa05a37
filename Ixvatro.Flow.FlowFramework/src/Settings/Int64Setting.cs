namespace Ixvatro.Flow.FlowFramework.Settings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml.Linq;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Engine.Actions;
    using Ixvatro.Flow.FlowFramework.Engine.Binding;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Validation;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.Xml;

    /// <summary>
    /// Setting node whose single 64-bit value is the element's own text. The value counts as
    /// supplied only once it passes through the Value setter. Parsing, copying, merging and
    /// duplicating all assign through that setter.
    /// </summary>
    public class Int64Setting : SettingBase
    {

        private System.Int64 _value;

        private bool __isNotFirstSet__value;

        private int _countSetValue;

        /// <summary>
        /// Creates a new node below the given parent.
        /// </summary>
        /// <param name="parentItem">Parent of the new node.</param>
        public Int64Setting(IFrameworkItem parentItem) : base(parentItem)
        {
            InitializeAstNode();
        }

        /// <summary>Value</summary>
        [AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
        public System.Int64 Value
        {
            get { return _value; }
            set 
            { 
                if(VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    // The count is raised before any change check. Assigning the current value, or
                    // assigning while change events are off, still counts as supplied for
                    // Validate. On a read-only node without the override, nothing is stored or
                    // counted.
                    _countSetValue += 1;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        // Events are skipped here and the first-set flag stays false. The next
                        // assignment made with events on therefore raises a change even if the
                        // value is the same.
                        _value = value;
                        return;
                    }
                    // The first-set flag makes the first assignment raise a change event even when
                    // the value is equal. For example, setting 0 on a new node reports a change
                    // from 0 to 0.
                    if(_value != value || !__isNotFirstSet__value)
                    {
                        __isNotFirstSet__value = true;
                        var oldValue = _value;
                        _value = value;
                        VulcanOnPropertyChanged("Value", oldValue, _value);
                        if(PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Value"));
                        }
                    }
                }
            }
        }

        #region Binding Related Methods

        /// <summary>
        /// Retrieves the value of the given property
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve</param>
        /// <returns>The value of the given property</returns>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "Value":
                    {
                        return Value;
                    }
           }
            return base.GetPropertyValue(propertyName);
        }

        /// <summary>
        /// Copies all values from the given node to the cloned tree
        /// </summary>
        /// <param name="frameworkItem">The node to copy from</param>
        /// <param name="unboundReferences">Any unbound references that need to be bound during the normal bind operation</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            base.CopyFrom(frameworkItem, unboundReferences);

            var astFrameworkItem = frameworkItem as Int64Setting;

            if (astFrameworkItem != null)
            {
                // The setter marks the target as supplied and raises change events. A source of
                // another type leaves the value as it was after the base copy.
                Value = astFrameworkItem.Value;
            }

        }

        /// <summary>
        /// Merges all values from the given node into the current tree
        /// </summary>
        /// <param name="frameworkItem">The node to merge with</param>
        /// <param name="unboundReferences">Any unbound references that need to be bound during the normal bind operation</param>
        /// <param name="mergeBoundXObjects">Defines whether bound XObjects should also be merged</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);

            var astFrameworkItem = frameworkItem as Int64Setting;
            if (astFrameworkItem != null)
            {

                // The source value replaces the current one whether or not the source was ever
                // assigned.
                Value = astFrameworkItem.Value; 
            }

        }

        /// <summary>
        /// Emits XML for given singleton or multicast property action
        /// </summary>
        /// <param name="action">Action to emit</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            // Nothing is emitted, base properties included, until the mapping is complete.
            if (XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForAction(action);
                switch (action.PropertyName)
                {
                    case "Value":
                        {
                            Value_EmitSingletonXml();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Emits XML for given property and index (if applicable).
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="index"></param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            if (XmlMapping.IsMappingComplete)
            {
                base.EmitXmlForProperty(propertyName, index);
                switch (propertyName)
                {
                    case "Value":
                        {
                            Value_EmitSingletonXml();
                            break;
                        }
                }
            }
        }

        private void Value_EmitSingletonXml()
        {
            XElement element = XmlMapping.GetXObject() as XElement;
            if (element != null)
            {
                // SetValue replaces all content of the element, child elements included, with the
                // invariant text. A mapping to anything other than an element is not updated here.
                element.SetValue(Value.ToString(CultureInfo.InvariantCulture));
            }
        }
        #endregion
        private void InitializeAstNode()
        {
            
        }

        /// <summary>
        /// Collection of validation rules for the current node.
        /// </summary>
        /// <param name="validationReporter">Error reporter used to log any errors or warnings uncovered.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Any assignment counts, including 0. An explicit 0 passes, while markup whose text
            // failed to parse is reported here.
            if (_countSetValue < 1)
            {
                validationReporter.Report(this, "Value", Severity.Error, ValidationCode.ErrorRequiredPropertyNotSpecified, $"Required property 'Value' was not supplied for '{ItemLabel}'.", $"Supply a value for 'Value'.");
            }
            
        }

        public override IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            return new List<IScopeBoundary>{ScopeBoundary};
        }

        /// <summary>
        /// Makes a copy of the instance object and all its descendents.
        /// </summary>
        /// <returns>Copy of the instance object. </returns>
        public override IFrameworkItem Duplicate()
        { 
            // The copy keeps the current parent.
            return Duplicate(ParentItem);
        }

        /// <summary>
        /// Makes a copy of the instance object and all its descendents with no references to either the current node or the node it is copied from.  Any cache type references not bound when the hierarchy was bound should also be severed.
        /// </summary>
        /// <param name="duplicateMapping">A dictionary mapping of the current object to duplicated objects.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }

        /// <summary>
        /// Makes a copy of the instance object and all its descendents with no references to either the current node or the node it is copied from.  Any cache type references not bound when the hierarchy was bound should also be severed.
        /// </summary>
        /// <param name="parentItem">Parent of the duplicated object. Null for the root node.</param>
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        { 
            return Duplicate(parentItem, new Dictionary<IFrameworkItem, IFrameworkItem>());
        }

        /// <summary>
        /// Makes a copy of the instance object and all its descendents with no references to either the current node or the node it is copied from.  Any cache type references not bound when the hierarchy was bound should also be severed.
        /// </summary>
        /// <param name="parentItem">Parent of the duplicated object. Null for the root node.</param>
        /// <param name="duplicateMapping">A dictionary mapping of the current object to duplicated objects.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // This call must add an entry for this node to duplicateMapping, or the indexer below
            // throws KeyNotFoundException.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            
            DuplicateInto(duplicateMapping[this], duplicateMapping);

            return duplicateMapping[this];
        }

        /// <summary>
        /// Makes a copy of the instance object and all its descendents with no references to either the current node or the node it is copied from.  Any cache type references not bound when the hierarchy was bound should also be severed.
        /// </summary>
        /// <param name="targetItem">Target node to copy into.</param>
        /// <param name="duplicateMapping">A dictionary mapping of the current object to duplicated objects.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);

            // Subclass instances are accepted as targets; null or any other type throws.
            if (targetItem == null || !typeof(Int64Setting).IsAssignableFrom(targetItem.GetType()))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }


            var obj = targetItem as Int64Setting;
            
            // The copy goes through the setter, so the target counts as supplied for Validate even
            // when this node's value was never set.
            obj.Value = this.Value;

        }

        /// <summary>
        /// Returns a duplicate node that does not contain any descendent nodes.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XML mapping names are carried over. The husk holds the default 0 and counts
            // as not supplied until a value is assigned.
            return new Int64Setting(parentItem) { XmlMapping = {PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName}};
        }

        /// <summary>
        /// Gets list of all bound xobject values for this tree in the form of JSON.
        /// Note that the object returned contains no &quot;Error&quot; element and the string returned does NOT have {} around the content, so that subclasses can add their properties in order.
        /// </summary>                
        /// <param name="builder">String builder.</param>
        /// <param name="overrideProperties">Properties and their values to override./></param>
        /// <param name="includeLeadingComma">Used to determine if a comma is needed prior to adding a property.</param>
        /// <param name="includeGuid">Defines whether the output should include all guids.</param>
        /// <param name="includeScopedName">Defines whether the scoped names should be in the output.</param>
        /// <param name="camelCaseNames">Enables hosts to be able to use camel case names in results.</param>
        /// <param name="includeObjectType">Defines whether the output should include all object type names.</param>
        /// <param name="includeDefaultValues">Defines whether the output should include all default values (null or specified in XSD).</param>
        /// <param name="includeNullValues">Defines whether the output should null values </param>
        /// <param name="includeEmptyCollections">Defines whether to include any empty collections</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
                        // Because the check compares with the schema default, an explicitly
                        // assigned 0 is also left out unless includeDefaultValues is set.
                        if((Value != ValueDefaultValue) || includeDefaultValues)
            {
                // This writes, for example, ,"value": 5000000000 when a property came before and
                // camel case is on. The full 64-bit value is written as a JSON number with no
                // group separators.
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, (camelCaseNames ? "value" : "Value"), Value.ToString(CultureInfo.InvariantCulture));
                // This tells later properties that a comma is now needed.
                includeLeadingComma = true;
            }
        }


        #region Parsing
        /// <summary>
        /// Returns the reflection information associated with an AST node.
        /// </summary>
        /// <param name="input"></param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // "__self" is the name given in the binding attribute on Value. A null input throws on
            // IndexOf.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0 && input == "__self")
            {
               return typeof(Int64Setting).GetProperty("Value");
            }

            return SettingBase.GetReflectionInfoFromXmlParsePath(input);
        }

        /// <summary>
        /// Returns a list of possible property names that the AST node could be a member of
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new IEnumerable<PropertyInfo> GetPotentialParentProperties()
        {
            // The Settings property of Configuration is the only parent property listed.
            return new List<PropertyInfo> {
                typeof(global::Ixvatro.Flow.FlowFramework.Settings.Configuration).GetProperty("Settings")
            };
        }
        #endregion

        /// <summary>
        /// Returns true if the current node and the target node are structurally equal/identical.
        /// </summary>
        /// <param name="value"></param>
        public override bool StructureEquals(object value)
        {
            Int64Setting obj = value as Int64Setting;

            // Null, or a node of another type such as Int32Setting, compares unequal, even when
            // the numbers match.
            return (obj != null) && this.StructureEquals(obj);
        }

        /// <summary>
        /// Returns true if the current node and the target node are structurally equal/identical.
        /// </summary>
        /// <param name="value"></param>
        private bool StructureEquals(Int64Setting value)
        {
            if(!base.StructureEquals(value))
            {
                return false;
            }
            if(Value != value.Value)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Provides the same functionality as GetType().Name.
        /// The motivation is to provide a programmatic way to obtain
        /// the name of a framework item in reflection enabled logic.
        /// </summary>
        public static string FriendlyTypeNameStatic
        {
            get { return "Int64Setting"; }
        }
    
        /// <summary>
        /// Provides the same functionality as GetType().Name.
        /// The motivation is to provide a programmatic way to obtain
        /// the name of a framework item in reflection enabled logic.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName
        { 
            get { return FriendlyTypeNameStatic; }
        }

        #region Serialization/Deserialization
        /// <summary>
		/// Parses the current node.
		/// NOTE: SelfElement is annotated with a pointer to this node and with the name of its value property.
		/// This allows other nodes within the document to easily lookup to this node without knowing the exact location of this node in the tree.
		/// </summary>
        /// <param name="selfElement">Current xml node to parse.</param>
		/// <param name="context">Parser state transferred between XElements in the Xml tree as a processing instruction.</param>
        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            System.Int64 @value;
            // Only the element's own text nodes are joined. CDATA counts as text, but comments and
            // child elements do not, so "4<!--x-->2" reads as 42. TryParse uses the current
            // culture and allows surrounding whitespace and a leading sign. Empty text,
            // non-numeric text, or a number outside -9223372036854775808..9223372036854775807
            // leaves Value unassigned, and Validate then reports it.
            if(System.Int64.TryParse(string.Join(string.Empty, selfElement.Nodes().OfType<XText>().Select(i => i.Value).ToArray()), out @value))
            {
                Value = @value;
            }
            
            // Annotations are added whether or not parsing succeeded, so lookups find this node
            // even when its value is missing.
            selfElement.AddAnnotation(this);
            
			selfElement.AddAnnotation("Value");

            // Child elements are parsed only after the value text has been read.
            foreach (var element in selfElement.Elements())
            {
                ParseChild(element, context);
            }
        }
        #endregion

        /// <summary>
        /// Value defined in the schema file.
        /// </summary>
        public static System.Int64 ValueDefaultValue
        {
            get { return 0; }
        }

        /// <summary>
        /// Provides the statically defined default value for a given Property in an AST node.
        /// </summary>
        /// <param name="propertyName">
        /// Property name for default value to retrieve.
        /// </param>
        public new static object GetDefaultValue (string @propertyName) 
        {
                switch (propertyName)
            {
                case "Value":
                {
                    return ValueDefaultValue;
                }
            }
            return SettingBase.GetDefaultValue(propertyName);
        }


        /// <summary>
        /// Provides the statically defined default value for a given Property in an AST node.
        /// </summary>
        /// <param name="propertyName">
        /// Property name for default value to retrieve.
        /// </param>
        public static T GetDefaultValue<T> (string @propertyName) 
        {
            // The boxed default is a long, so for "Value" T must be long, long? or object.
            // GetDefaultValue<int>("Value") throws InvalidCastException.
            return (T)GetDefaultValue(propertyName);
        }

        #region Biml Serialization
        /// <summary>
        /// Emits the current node and optionally its descendents in Biml Xml format.
        /// </summary>
        /// <param name="builder">String builder used to construct Biml Xml.</param>
        /// <param name="indentCount">Number of tabs to insert before this node in the Biml Xml.</param>
        /// <param name="includeDefaultNamespace">Defines whether descendents of this node should be written with an xmlns attribute.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            string schemaLocalName = GetSchemaLocalName();

            builder.Append(indentCount, "<{0}", schemaLocalName);

            GetBimlAttributeFragment(builder);

            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/Settings.xsd\"");
            }

            // This is always true for this type, so the self-closing form is never written and the
            // value always appears as content.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
                return;
            }

            builder.Append(">");

            // The value follows ">" directly and the closing tag follows the value, giving for
            // example <name ...>42</name> on one line.
            GetBimlChildFragment(builder, indentCount + 1);

            builder.AppendLine("</{0}>", schemaLocalName);
        }
        
        /// <summary>
        /// Emits the value of the current node as element content.
        /// </summary>
        /// <param name="builder">String builder used to construct Biml Xml.</param>
        /// <param name="indentCount">Number of tabs to insert before this node in the Biml Xml.</param>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Any base content is written before the value text.
            base.GetBimlChildFragment(builder, indentCount);
            const bool emitted = true;

            builder.Append(UnencodedXml.EscapeXmlText(Value.ToString(CultureInfo.InvariantCulture)));
            return emitted;
        }

        /// <summary>
        /// Determines if the current node or any of its descendents are not null and should be emitted.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return true;
        }
        #endregion
    }
}
