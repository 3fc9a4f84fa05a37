/*
 * Holds the five settings of a Biml Parameter element: data type, required and sensitive flags,
 * value and debug-dump choice. It carries them between XML, Biml text, JSON, copies and merges.
 * Parsing reads them from attributes by name and, through ParseSelf, Value also from the element's
 * text. Each output path runs the base class first and then appends these five in one fixed order.
 * Every assignment, including those made while parsing, copying and merging, goes through the
 * property setters and so through SetValue with that property's own counter. Copying has two
 * steps: DuplicateHusk builds the bare node, and DuplicateInto fills in its values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Layout;
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstParameterNode : AstNamedNode
    {
        /// <summary>
        /// Each backing field has its own counter, and the setter passes both by reference to
        /// SetValue together with the property name.
        /// </summary>
        private TypeCode _dataType;
        private int _dataTypeSetCount;
        private bool _isRequired;
        private int _isRequiredSetCount;
        private bool _isSensitive;
        private int _isSensitiveSetCount;
        private string _value;
        private int _valueSetCount;
        /// <summary>
        /// Starts at IncludeInDebugDump.Default, the same value the Biml and JSON output pass as
        /// this property's default, so a node that was never set matches it.
        /// </summary>
        private IncludeInDebugDump _includeInDebugDump = IncludeInDebugDump.Default;
        private int _includeInDebugDumpSetCount;

        /// <summary>
        /// The parent item goes unchanged to the base constructor.
        /// </summary>
        public AstParameterNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TypeCode DataType
        {
            get { return _dataType; }
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
        }

        [AstXNameBinding("IsRequired", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsRequired
        {
            get { return _isRequired; }
            set { SetValue(ref _isRequired, value, "IsRequired", ref _isRequiredSetCount); }
        }

        [AstXNameBinding("IsSensitive", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsSensitive
        {
            get { return _isSensitive; }
            set { SetValue(ref _isSensitive, value, "IsSensitive", ref _isSensitiveSetCount); }
        }

        [AstXNameBinding("Value", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Value
        {
            get { return _value; }
            set { SetValue(ref _value, value, "Value", ref _valueSetCount); }
        }

        [AstXNameBinding("IncludeInDebugDump", PropertyRole.Definition, SchemaType.Attribute, false)]
        public IncludeInDebugDump IncludeInDebugDump
        {
            get { return _includeInDebugDump; }
            set { SetValue(ref _includeInDebugDump, value, "IncludeInDebugDump", ref _includeInDebugDumpSetCount); }
        }

        /// <summary>
        /// Hides the base class's static of the same name with this type's own name.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstParameterNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The element name this node is read from and written as.
            return "Parameter";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each recognised name is handled and then returns, so base.ParseAttribute sees only
            // names this class does not own, such as inherited ones. The name comparison is exact,
            // so "datatype" would fall through to the base.
            if (attribute.Name == "DataType")
            {
                ParseAttributeValue<TypeCode>(attribute, "DataType", value => DataType = value);
                return;
            }

            if (attribute.Name == "IsRequired")
            {
                ParseAttributeValue<bool>(attribute, "IsRequired", value => IsRequired = value);
                return;
            }

            if (attribute.Name == "IsSensitive")
            {
                ParseAttributeValue<bool>(attribute, "IsSensitive", value => IsSensitive = value);
                return;
            }

            if (attribute.Name == "Value")
            {
                ParseAttributeValue<string>(attribute, "Value", value => Value = value);
                return;
            }

            if (attribute.Name == "IncludeInDebugDump")
            {
                ParseAttributeValue<IncludeInDebugDump>(attribute, "IncludeInDebugDump", value => IncludeInDebugDump = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// The value may also be written as the element's text, as a variable's is.
        /// </summary>
        protected override void ParseSelf(XElement selfElement, ParserContext context)
        {
            // Length is read directly, so GetElementText is expected to give an empty string
            // rather than null for an element with no text.
            string text = GetElementText(selfElement);
            // Empty text leaves Value as it already is, so blank content cannot clear a value that
            // was set another way.
            if (text.Length > 0)
            {
                Value = text;
            }

            base.ParseSelf(selfElement, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // The base writes the inherited attributes first. Each following call passes the
            // property's starting value: default(TypeCode), which is TypeCode.Empty, false, null
            // or IncludeInDebugDump.Default.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "DataType", DataType, default(TypeCode));
            EmitAttribute(builder, "IsRequired", IsRequired, default(bool));
            EmitAttribute(builder, "IsSensitive", IsSensitive, default(bool));
            EmitAttribute(builder, "Value", Value, null);
            EmitAttribute(builder, "IncludeInDebugDump", IncludeInDebugDump, IncludeInDebugDump.Default);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Copies only the two XmlMapping names. The five property values stay at their
            // starting values until DuplicateInto runs on the result.
            return new AstParameterNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy is applied to the target before the type check, so a target of the
            // wrong type has already received the inherited values when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstParameterNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.DataType = DataType;
            result.IsRequired = IsRequired;
            result.IsSensitive = IsSensitive;
            result.Value = Value;
            result.IncludeInDebugDump = IncludeInDebugDump;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a source of any other type throws InvalidCastException after
            // base.MergeFrom has already run.
            var node = (AstParameterNode)frameworkItem;
            // Every value is overwritten with no check for unset values. A source whose Value is
            // null clears this node's Value.
            DataType = node.DataType;
            IsRequired = node.IsRequired;
            IsSensitive = node.IsSensitive;
            Value = node.Value;
            IncludeInDebugDump = node.IncludeInDebugDump;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // The same property name goes to each call, after the base class has handled its own
            // properties.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "IsRequired", IsRequired);
            EmitAttributeXml(propertyName, "IsSensitive", IsSensitive);
            EmitAttributeXml(propertyName, "Value", Value);
            EmitAttributeXml(propertyName, "IncludeInDebugDump", IncludeInDebugDump);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The match is exact and case-sensitive. Value types come back boxed, and any name not
            // listed here goes to the base lookup.
            switch (propertyName)
            {
                case "DataType":
                    return DataType;
                case "IsRequired":
                    return IsRequired;
                case "IsSensitive":
                    return IsSensitive;
                case "Value":
                    return Value;
                case "IncludeInDebugDump":
                    return IncludeInDebugDump;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through every call, so each written entry
            // can set it for the next. The base writes its members before these five.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The last argument is each property's starting value, the same one that
            // GetBimlAttributeFragment uses.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, default(TypeCode));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsRequired", IsRequired, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsSensitive", IsSensitive, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Value", Value, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IncludeInDebugDump", IncludeInDebugDump, IncludeInDebugDump.Default);
        }

        public override bool StructureEquals(object value)
        {
            // A null argument or one of another type returns false before the base comparison
            // runs.
            var node = value as AstParameterNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The static object.Equals treats two null Values as equal. A null and an empty string
            // are not equal, so a node with Value "" differs from one with no Value.
            return Equals(DataType, node.DataType)
                && Equals(IsRequired, node.IsRequired)
                && Equals(IsSensitive, node.IsSensitive)
                && Equals(Value, node.Value)
                && Equals(IncludeInDebugDump, node.IncludeInDebugDump);
        }
    }
}
