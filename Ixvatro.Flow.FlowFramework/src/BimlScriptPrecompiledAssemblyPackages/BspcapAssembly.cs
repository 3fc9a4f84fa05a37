/*
 * Represents a package's compiled assembly as a markup node with two values: the text Value and
 * the integer EncryptionKeyIndex. ParseSelf and ParseAttribute fill them from an XML element.
 * GetBimlFragment and its attribute and child helpers write them back, and GetJson serializes them
 * after the base class's members. Both setters share one pattern: a write to a read-only node is
 * dropped unless the global override is on, and change notifications fire only on a real change
 * while the global event switch is off. DuplicateHusk makes an empty node with the same XML
 * mapping, and DuplicateInto then fills it.
 */
namespace Ixvatro.Flow.FlowFramework.BimlScriptPrecompiledAssemblyPackages {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml.Linq;
    using Ixvatro.Flow.FlowFramework.Engine;
    using Ixvatro.Flow.FlowFramework.Model;
    using Ixvatro.Flow.FlowFramework.Markup;
    using Ixvatro.Utility.ComponentModel;
    using Ixvatro.Utility.Common;
    using Ixvatro.Utility.Online;
    using Ixvatro.Utility.Xml;


    /// <summary>
    /// The compiled package assembly. Value holds the assembly file as base64 text, encrypted
    /// with the key EncryptionKeyIndex names when that index is above zero.
    /// </summary>
    public class BspcapAssembly : NamedBspcapItem, IReferenceableItem, IFrameworkItem {

        // VulcanPropertyDeclaration
        private string _value;

        // VulcanPropertyDeclaration
        private bool _isValueExplicitlySet;

        // VulcanPropertyDeclaration
        private int _countSetValue;

        // VulcanPropertyDeclaration
        private int _encryptionKeyIndex;

        // VulcanPropertyDeclaration
        private bool _isEncryptionKeyIndexExplicitlySet;

        // VulcanPropertyDeclaration
        private int _countSetEncryptionKeyIndex;

        /// <summary>
        /// Runs InitializeAstNode after the base constructor, so EncryptionKeyIndex holds its
        /// default of 0 while Value starts null.
        /// </summary>
        public BspcapAssembly(IFrameworkItem parentItem) : 
                base(parentItem) {
            this.InitializeAstNode();
        }

        // AstSelfPropertyGenerator
        [AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
        public string Value {
            get {
                return this._value;
            }
            set {
                // A write to a read-only node is ignored unless OverrideReadOnlyFrameworkItems is
                // set. An ignored write changes neither the value nor the set counter.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    // The counter rises on every accepted write, even one that stores an equal
                    // string, so it counts assignments rather than changes.
                    ++this._countSetValue;
                    // With the change-event infrastructure disabled, the value is stored and the
                    // setter returns without raising any notification. The explicitly-set flag is
                    // still raised only when the new string differs.
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((value != _value)) {
                            this._isValueExplicitlySet = true;
                        }

                        _value = value;
                        return;
                    }

                    // String == compares content, so assigning an equal string raises no event and
                    // leaves the flag alone.
                    if ((value != _value)) {
                        string oldValue;
                        // The old value is captured before the field is overwritten, so
                        // VulcanOnPropertyChanged can report both the old and the new value.
                        oldValue = _value;
                        _value = value;
                        this._isValueExplicitlySet = true;
                        VulcanOnPropertyChanged("Value", oldValue, _value);
                        // The singleton notification is optional and is sent only after the
                        // general change event.
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Value"));
                        }
                    }
                }
            }
        }

        // AstAttributePropertyGenerator
        [AstXNameBinding("EncryptionKeyIndex", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int EncryptionKeyIndex {
            get {
                return this._encryptionKeyIndex;
            }
            set {
                // Uses the same read-only gating, counting and notification order as the Value
                // setter, applied to the integer index.
                if ((VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || (this.IsAstNodeReadOnly == false))) {
                    ++this._countSetEncryptionKeyIndex;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure) {
                        if ((value != _encryptionKeyIndex)) {
                            this._isEncryptionKeyIndexExplicitlySet = true;
                        }

                        _encryptionKeyIndex = value;
                        return;
                    }

                    if ((value != _encryptionKeyIndex)) {
                        int oldValue;
                        oldValue = _encryptionKeyIndex;
                        _encryptionKeyIndex = value;
                        this._isEncryptionKeyIndexExplicitlySet = true;
                        VulcanOnPropertyChanged("EncryptionKeyIndex", oldValue, _encryptionKeyIndex);
                        if ((PropertyChangeNotificationTarget != null)) {
                            this.PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("EncryptionKeyIndex"));
                        }
                    }
                }
            }
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName) {
            // Looks up properties by exact, case-sensitive name. The index comes back boxed as an
            // int, and unknown names fall through to the base class.
            if ((propertyName == "Value")) {
                return this.Value;
            }

            if ((propertyName == "EncryptionKeyIndex")) {
                return this.EncryptionKeyIndex;
            }

            return base.GetPropertyValue(propertyName);
        }

        // VulcanAstNodeInitializeMethodGenerator
        private void InitializeAstNode() {
            // Assigns the field directly rather than through the setter. Construction therefore
            // raises no change event, leaves the explicitly-set flag false and keeps the set
            // counter at zero.
            this._encryptionKeyIndex = 0;
        }

        // AstNodeSchemaLocalNameMethod
        public override string GetSchemaLocalName() {
            // An unmapped node, or one held under an Assemblies property, is written and read as
            // an Assembly element. Any other mapping uses the base class's name.
            if ((this.XmlMapping.PropertyName == "Assemblies" || this.XmlMapping.PropertyName == null)) {
                return "Assembly";
            }

            return base.GetSchemaLocalName();
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, 
                System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping) {
            // The base class copies its members first, and the type check on the target comes
            // after that copy.
            base.DuplicateInto(targetItem, duplicateMapping);
            if ((targetItem == null || (typeof(BspcapAssembly).IsAssignableFrom(targetItem.GetType()) == false))) {
                throw new System.ArgumentException("Provided target node is not of the correct type.");
            }

            BspcapAssembly castTargetItem;
            castTargetItem = ((BspcapAssembly)(targetItem));
            // Values are copied through the public setters. A read-only target ignores them, and
            // an editable target raises a change notification for each value that differs.
            castTargetItem.Value = this.Value;
            castTargetItem.EncryptionKeyIndex = this.EncryptionKeyIndex;
        }

        // AstNodeDuplicateMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem) {
            // Only the XML mapping names are carried over. Value and EncryptionKeyIndex stay at
            // their defaults until DuplicateInto fills them.
            return new BspcapAssembly(parentItem) {
                    XmlMapping = {
                            PropertyName = this.XmlMapping.PropertyName, XmlElementName = this.XmlMapping.XmlElementName}};
        }

        // VulcanAstNodeToJsonMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, 
                System.Collections.Generic.Dictionary<string, string> overrideProperties, 
                ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, 
                bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, 
                bool includeNullValues, bool includeEmptyCollections) {
            // The base members are written first and update includeLeadingComma, which decides
            // whether the next property needs a leading comma.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, 
                        includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, 
                        includeNullValues, includeEmptyCollections);
            // A null Value is skipped unless includeNullValues is set, and then it is written as
            // the JSON literal null. For example, with includeLeadingComma false and Value abc,
            // this appends "Value": "abc" and sets the flag, so a following index of 2 appends
            // ,"EncryptionKeyIndex": 2.
            if ((this.Value != null || includeNullValues)) {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "value" : "Value", 
                            this.Value == null ? "null" : "\"" + this.Value.JsonEscape() + "\"");
                includeLeadingComma = true;
            }

            // The default index 0 is left out unless includeDefaultValues is set. The number is
            // formatted with the invariant culture, so the JSON never carries culture-specific
            // digits or signs.
            if ((this.EncryptionKeyIndex != 0 || includeDefaultValues)) {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "encryptionKeyIndex" : "EncryptionKeyIndex", 
                            this.EncryptionKeyIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
                includeLeadingComma = true;
            }
        }

        // AstNodeXmlParsePathMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static new ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input) {
            // Only single-segment paths are resolved here. Any path with a slash, and any name
            // other than the two below, goes to NamedBspcapItem. The __self key matches the
            // binding on Value, which is the element's own text.
            if ((input.IndexOf("/", StringComparison.Ordinal) < 0)) {
                if ((input == "__self")) {
                    return typeof(BspcapAssembly).GetProperty("Value");
                }

                if ((input == "EncryptionKeyIndex")) {
                    return typeof(BspcapAssembly).GetProperty("EncryptionKeyIndex");
                }
            }

            return NamedBspcapItem.GetReflectionInfoFromXmlParsePath(input);
        }

        // VulcanAstNodeStructureEqualsGenerator
        public override bool StructureEquals(object value) {
            // Returns false for null and for any object that is not a BspcapAssembly.
            BspcapAssembly t;
            t = (value as BspcapAssembly);
            return t != null && this.StructureEquals(t);
        }

        // VulcanAstNodeStructureEqualsGenerator
        private bool StructureEquals(BspcapAssembly value) {
            // Compares the base members first, then Value by ordinal string content, then
            // EncryptionKeyIndex numerically, and stops at the first difference.
            if (base.StructureEquals(value) == false) {
                return false;
            }

            if ((this.Value != value.Value)) {
                return false;
            }

            if ((this.EncryptionKeyIndex != value.EncryptionKeyIndex)) {
                return false;
            }

            return true;
        }

        // AstNodeFriendlyTypeNameMethod
        public static new string FriendlyTypeNameStatic {
            get {
                return "BspcapAssembly";
            }
        }

        // AstNodeFriendlyTypeNameMethod
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override string FriendlyTypeName {
            get {
                return FriendlyTypeNameStatic;
            }
        }

        // ExtendedAttributeParsingGenerator
        protected override void ParseAttribute(System.Xml.Linq.XAttribute attribute, 
                ParserContext context) {
            // Text that int.TryParse rejects, such as an empty string, leaves the index unchanged.
            // The attribute is annotated with this node and the property name either way, and it
            // never reaches the base parser.
            if ((attribute.Name == "EncryptionKeyIndex")) {
                System.Int32 parsedAttributeValue;
                if (int.TryParse(attribute.Value, out parsedAttributeValue)) {
                    this.EncryptionKeyIndex = parsedAttributeValue;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("EncryptionKeyIndex");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        // ExtendedSelfParsingGenerator
        protected override void ParseSelf(System.Xml.Linq.XElement selfElement, ParserContext context) {
            // Joins only the element's direct text nodes and ignores child elements and comments;
            // CDATA is included because XCData derives from XText. With no text nodes, Value
            // becomes an empty string, not null.
            this.Value = string.Join(string.Empty, selfElement.Nodes().OfType<XText>().Select(i => i.Value).ToArray());
            // Annotates the element with this node and the property name, which ties the XML
            // source back to the Value property.
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Value");
        }

        // DefaultValuePropertyGenerator
        // ExtendedConstantsGenerator
        public static string ValueDefaultValue {
            get {
                return null;
            }
        }

        // DefaultValuePropertyGenerator
        // ExtendedConstantsGenerator
        public static int EncryptionKeyIndexDefaultValue {
            // Matches the 0 assigned in InitializeAstNode and the 0 that GetJson and
            // GetBimlAttributeFragment treat as the default to omit, so all of them must change
            // together.
            get {
                return 0;
            }
        }

        // VulcanAdvancedMethodGenerator
        public static new object GetDefaultValue(string propertyName) {
            // Names are matched exactly. Any other name is answered by NamedBspcapItem.
            if ((propertyName == "Value")) {
                return BspcapAssembly.ValueDefaultValue;
            }

            if ((propertyName == "EncryptionKeyIndex")) {
                return BspcapAssembly.EncryptionKeyIndexDefaultValue;
            }

            return NamedBspcapItem.GetDefaultValue(propertyName);
        }

        // VulcanAdvancedMethodGenerator
        public static new T GetDefaultValue<T>(string propertyName) {
            // The object result is cast, so T must be the exact boxed type.
            // GetDefaultValue<int>("EncryptionKeyIndex") works, but asking for long throws
            // InvalidCastException, because unboxing does not convert.
            return (T)BspcapAssembly.GetDefaultValue(propertyName);
        }

        // AstNodeGetBimlFragmentMethod
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, 
                bool includeDefaultNamespace) {
            string childName;
            // The element name comes from GetSchemaLocalName, so it follows the node's XML
            // mapping.
            childName = this.GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", childName);
            this.GetBimlAttributeFragment(builder);
            // The default namespace declaration is written only when the caller asks for it.
            if ((includeDefaultNamespace != false)) {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/Bspcap.xsd\"");
            }

            // A null Value with no base children gives a self-closing element. An empty-string
            // Value still counts as content and gives an open and close tag pair.
            if ((this.HasAnyBimlChildNodes() == false)) {
                builder.AppendLine(" />");
                return;
            }

            // The base64 text is written inline, with no whitespace around it.
            builder.Append(">");
            // The child indent is passed on, but the text itself is appended without indentation
            // or line breaks.
            this.GetBimlChildFragment(builder, (indentCount + 1));
            builder.AppendLine("</{0}>", childName);
        }

        // AstNodeGetBimlAttributesFragmentMethod
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder) {
            base.GetBimlAttributeFragment(builder);
            // Index 0 is omitted, so reading the element back leaves the initialized 0. Negative
            // indices are written as they are.
            if ((this.EncryptionKeyIndex != 0)) {
                builder.Append(" EncryptionKeyIndex=\"{0}\"", UnencodedXml.EscapeXmlAttribute(this.EncryptionKeyIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }
        }

        // AstNodeGetBimlChildFragmentMethod
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount) {
            base.GetBimlChildFragment(builder, indentCount);
            // The text is XML-escaped, and a null Value writes nothing.
            builder.Append(UnencodedXml.EscapeXmlText(this.Value == null ? string.Empty : this.Value));
            // Always reports that content was written, whether or not Value was null.
            return true;
        }

        // AstNodeHasAnyBimlChildNodesMethod
        protected override bool HasAnyBimlChildNodes() {
            // Any non-null Value, an empty string included, makes the element non-empty.
            return (this.Value != null) || base.HasAnyBimlChildNodes();
        }

        // VulcanAdvancedMethodGenerator
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        void IFrameworkItem.ForceNotifyPropertyChanged(string propertyName) {
            // Explicit interface implementation that forwards to the base class's method.
            base.ForceNotifyPropertyChanged(propertyName);
        }
    }
}
