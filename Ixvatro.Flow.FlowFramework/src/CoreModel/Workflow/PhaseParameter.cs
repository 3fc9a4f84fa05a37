/*
 * Models one named parameter of a phase: a TypeName attribute plus a text Value taken from the
 * element's own content. ParseAttribute and ParseSelf fill the two properties from XML, and the
 * writer methods emit the attribute and then place the value inline between the tags. The setters
 * share a read-only gate, a set counter and change notification. Duplication, JSON export, default
 * lookup and structural equality each handle these two properties and pass everything else to the
 * base class. Copying, merging and incremental XML emission throw.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Actions;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Utility.Common;
using Ixvatro.Utility.ComponentModel;
using Ixvatro.Utility.Online;
using Ixvatro.Utility.Xml;
using Ixvatro.Flow.FlowFramework.CoreModel.Workflow;

namespace Ixvatro.Flow.FlowFramework.CoreModel.Workflow {
    public class PhaseParameter : NamedCoreFrameworkItem
    {
        /// <summary>
        /// Backing value, changed flag and accepted-assignment count for TypeName.
        /// </summary>
        private string _typeName;
        private bool _isTypeNameExplicitlySet;
        private int _countSetTypeName;
        /// <summary>
        /// Same trio for Value, the element's text content.
        /// </summary>
        private string _value;
        private bool _isValueExplicitlySet;
        private int _countSetValue;
        
        public PhaseParameter(IFrameworkItem parentItem) : base(parentItem)
        {
            // InitializeAstNode is empty, since this node holds no collections.
            InitializeAstNode();
        }
        [AstXNameBinding("TypeName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TypeName
        {
            get
            {
                return _typeName;
            }
            set
            {
                // Writes to a read-only node are dropped without counting or notification unless
                // the global override is on. An accepted assignment is always counted. With events
                // disabled, the value is stored and flagged only if it differed. Otherwise a
                // change raises the property event with old and new values and then notifies the
                // target, if one is set.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetTypeName++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_typeName != value)
                        {
                            _isTypeNameExplicitlySet = true;
                        }
                        _typeName = value;
                    }
                    else if (_typeName != value)
                    {
                        var oldValue = _typeName;
                        _typeName = value;
                        _isTypeNameExplicitlySet = true;
                        VulcanOnPropertyChanged("TypeName", oldValue, _typeName);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("TypeName"));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Bound to the element itself rather than to an attribute, so it carries the element's
        /// text content.
        /// </summary>
        [AstXNameBinding("__self", PropertyRole.Definition, SchemaType.Self, false)]
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Same gating and notification steps as TypeName.
                if (VulcanNotifyPropertyChanged.OverrideReadOnlyFrameworkItems || !IsAstNodeReadOnly)
                {
                    _countSetValue++;
                    if (VulcanNotifyPropertyChanged.DisableAllChangedEventInfrastructure)
                    {
                        if (_value != value)
                        {
                            _isValueExplicitlySet = true;
                        }
                        _value = value;
                    }
                    else if (_value != value)
                    {
                        var oldValue = _value;
                        _value = value;
                        _isValueExplicitlySet = true;
                        VulcanOnPropertyChanged("Value", oldValue, _value);
                        if (PropertyChangeNotificationTarget != null)
                        {
                            PropertyChangeNotificationTarget.NotifySingletonPropertyChanged(this, new PropertyChangedEventArgs("Value"));
                        }
                    }
                }
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Only these two names are resolved here; all others go to the base lookup.
            if (propertyName == "TypeName")
            {
                return TypeName;
            }
            else if (propertyName == "Value")
            {
                return Value;
            }
            return base.GetPropertyValue(propertyName);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void CopyFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences)
        {
            // This method and the three below throw unconditionally, so clones are made through
            // Duplicate.
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object copying.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support object merging.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForAction(AstEnginePropertyAction action)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            throw new System.NotImplementedException("The parent language is not interactive and consequently does not support incremental XML emission.");
        }
        private void InitializeAstNode()
        {
        }
        public override System.Collections.Generic.IEnumerable<IScopeBoundary> BindingScopeBoundaries()
        {
            // Name binding uses only this item's own scope boundary.
            return new List<IScopeBoundary> {
                ScopeBoundary};
        }
        public override IFrameworkItem Duplicate()
        {
            // The overloads supply the current parent and a fresh mapping where those are missing,
            // and all of them end in the four-argument form.
            return Duplicate(ParentItem);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            return Duplicate(ParentItem, duplicateMapping);
        }
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem)
        {
            return Duplicate(parentItem, new System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem>());
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem Duplicate(IFrameworkItem parentItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // After the symbol table call, the mapping must hold an entry for this item or the
            // indexer throws KeyNotFoundException; that entry is both filled in and returned.
            SymbolTable.GetSourceToDuplicateDefinitionMappings(this, parentItem, duplicateMapping);
            DuplicateInto(duplicateMapping[this], duplicateMapping);
            return duplicateMapping[this];
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, System.Collections.Generic.Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // Null targets and targets that are not a PhaseParameter are rejected with
            // ArgumentException.
            if (targetItem == null || !(typeof(PhaseParameter).IsAssignableFrom(targetItem.GetType())))
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }
            PhaseParameter frameworkItem = ((PhaseParameter)(targetItem));
            // Values are copied through the target's setters, so the target's read-only state and
            // change notifications apply.
            frameworkItem.TypeName = TypeName;
            frameworkItem.Value = Value;
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty parameter under the given parent that keeps only the XML mapping
            // names, so it is written with the same element name.
            return new PhaseParameter(parentItem) {
                        XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName} };
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The leading-comma flag passes by reference through the base call and is set after
            // each field written. For example, TypeName System.Int32 with a null Value and
            // includeNullValues off produces only "TypeName": "System.Int32", prefixed by a comma
            // if the flag was already set.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            if (!(TypeName == null) || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "typeName" : "TypeName", TypeName == null ? "null" : "\"" + TypeName.ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }
            if (!(Value == null) || includeNullValues)
            {
                builder.AppendFormat("{0}\"{1}\": {2}", includeLeadingComma ? "," : string.Empty, camelCaseNames ? "value" : "Value", Value == null ? "null" : "\"" + Value.ToString().JsonEscape() + "\"");
                includeLeadingComma = true;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Reflection.ICustomAttributeProvider GetReflectionInfoFromXmlParsePath(string input)
        {
            // Slash-free inputs are direct names: TypeName maps to its property, and __self, the
            // element-content binding, maps to Value; anything else goes to the base resolver.
            if (input.IndexOf("/", StringComparison.Ordinal) < 0)
            {
                if (input == "TypeName")
                {
                    return typeof(PhaseParameter).GetProperty("TypeName");
                }
                else if (input == "__self")
                {
                    return typeof(PhaseParameter).GetProperty("Value");
                }
            }
            return NamedCoreFrameworkItem.GetReflectionInfoFromXmlParsePath(input);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> GetPotentialParentProperties()
        {
            return new List<PropertyInfo> {};
        }
        public override bool StructureEquals(object value)
        {
            // Null or other types compare unequal; matching types compare base structure first,
            // then TypeName and Value by ordinal string equality.
            PhaseParameter frameworkItem = value as PhaseParameter;
            return frameworkItem != null && StructureEquals(frameworkItem);
        }
        private bool StructureEquals(PhaseParameter value)
        {
            if (!(base.StructureEquals(value)))
            {
                return false;
            }
            if (!(TypeName == value.TypeName))
            {
                return false;
            }
            if (!(Value == value.Value))
            {
                return false;
            }
            return true;
        }
        public static string FriendlyTypeNameStatic
        {
            get
            {
                return "PhaseParameter";
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [Browsable(false)]
        public override string FriendlyTypeName
        {
            get
            {
                return FriendlyTypeNameStatic;
            }
        }
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Only TypeName is read as an attribute here; Value comes from element content through
            // ParseSelf, and other attributes go to the base parser.
            if (attribute.Name == "TypeName")
            {
                TypeName = attribute.Value;
                attribute.AddAnnotation(this);
                attribute.AddAnnotation("TypeName");
            }
            else
            {
                base.ParseAttribute(attribute, context);
            }
        }
        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            // Child nodes are joined in order: text and CDATA nodes give their raw text, while any
            // other node, such as an element or comment, gives its XML string. For a<b/>c the
            // value becomes a<b />c, and an element with no content yields an empty string, not
            // null.
            string value = string.Join(string.Empty, selfElement.Nodes().Select(i => i is XText ? ((XText)i).Value : i.ToString()).ToArray());
            Value = value;
            // The element is annotated with this item and the name Value, tying the element to the
            // property it set.
            selfElement.AddAnnotation(this);
            selfElement.AddAnnotation("Value");
        }
        public static string TypeNameDefaultValue
        {
            get
            {
                return null;
            }
        }
        public static string ValueDefaultValue
        {
            get
            {
                return null;
            }
        }
        public static object GetDefaultValue(string propertyName)
        {
            // Both properties default to null; other names go to the base class.
            if (propertyName == "TypeName")
            {
                return TypeNameDefaultValue;
            }
            else if (propertyName == "Value")
            {
                return ValueDefaultValue;
            }
            return NamedCoreFrameworkItem.GetDefaultValue(propertyName);
        }
        public static T GetDefaultValue<T>(string propertyName)
        {
            // Casts the boxed default, so a null default combined with a value type T throws
            // NullReferenceException.
            return (T)GetDefaultValue(propertyName);
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetBimlFragment(CulturedStringBuilder builder, int indentCount, bool includeDefaultNamespace)
        {
            // Unlike Phase, the open tag ends with a bare > and the closing tag follows with no
            // indent or line break before it, so the value sits directly between the tags with no
            // added whitespace. Inside a phase's Parameters, TypeName Int32 and Value 5 end as
            // TypeName="Int32">5</PhaseParameter> followed by a line break.
            var elementName = GetSchemaLocalName();
            builder.Append(indentCount, "<{0}", new object[] {elementName});
            GetBimlAttributeFragment(builder);
            if (includeDefaultNamespace)
            {
                builder.Append(" xmlns=\"http://schemas.ixvatro.com/FlowModel.xsd\"");
            }
            // A null Value with no base children gives a self-closed element; an empty-string
            // Value is non-null and still gets open and close tags with nothing between them.
            if (!HasAnyBimlChildNodes())
            {
                builder.AppendLine(" />");
            }
            else
            {
                builder.Append(">");
                GetBimlChildFragment(builder, indentCount + 1);
                builder.AppendLine("</{0}>", new object[] {elementName});
            }
        }
        public override string GetSchemaLocalName()
        {
            // An item held in a phase's Parameters collection is written as "PhaseParameter"; any
            // other placement uses the base naming.
            if (XmlMapping.PropertyName == "Parameters")
            {
                return "PhaseParameter";
            }
            return base.GetSchemaLocalName();
        }
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // A null TypeName writes no attribute, so it reads back as null.
            if (TypeName != null)
            {
                builder.Append(" TypeName=\"{0}\"", UnencodedXml.EscapeXmlAttribute(TypeName == null? string.Empty : TypeName.ToString()));
            }
        }
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Base children are written before the value, and the result is always true because
            // the value text is always appended, as an empty string when Value is null.
            base.GetBimlChildFragment(builder, indentCount);
            var childAdded = true;
            builder.Append(UnencodedXml.EscapeXmlText(Value == null? string.Empty : Value.ToString()));
            return childAdded;
        }
        protected override bool HasAnyBimlChildNodes()
        {
            // Any non-null Value, including an empty string, counts as child content, which forces
            // the open-and-close form in the writer.
            return ( Value != null ) || base.HasAnyBimlChildNodes();
        }
    }
}
