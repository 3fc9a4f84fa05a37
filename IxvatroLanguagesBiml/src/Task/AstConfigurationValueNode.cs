/*
 * Holds one configuration entry made of a TypeCode data type, a property path and a value, all
 * three bound to XML attributes. Parsing, Biml and JSON output, XML emission, duplication,
 * merging, lookup by property name and structural comparison each handle these three properties
 * and defer the rest to the base node, so a new property needs handling in each of them.
 * Duplication is two calls: DuplicateHusk makes an empty node with the same XML mapping, then
 * DuplicateInto copies the property values onto it.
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
    public partial class AstConfigurationValueNode : AstNode
    {
        /// <summary>
        /// Starts as TypeCode.String, the same value passed as the default to EmitAttribute and
        /// AppendJsonValue, so a node never given a DataType returns String from its getter.
        /// </summary>
        private TypeCode _dataType = TypeCode.String;
        /// <summary>
        /// Each property has its own counter, which only that property's setter passes to SetValue
        /// by reference alongside the backing field.
        /// </summary>
        private int _dataTypeSetCount;
        private string _propertyPath;
        private int _propertyPathSetCount;
        private string _value;
        private int _valueSetCount;

        public AstConfigurationValueNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TypeCode DataType
        {
            get { return _dataType; }
            // Goes through SetValue rather than assigning the field, so the property name and its
            // counter go with every change, including those made by parsing, DuplicateInto and
            // MergeFrom.
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
        }

        [AstXNameBinding("PropertyPath", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string PropertyPath
        {
            get { return _propertyPath; }
            set { SetValue(ref _propertyPath, value, "PropertyPath", ref _propertyPathSetCount); }
        }

        [AstXNameBinding("Value", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Value
        {
            get { return _value; }
            set { SetValue(ref _value, value, "Value", ref _valueSetCount); }
        }

        /// <summary>
        /// Declared with new, so it hides the base's static member instead of overriding it; the
        /// text seen depends on the type the member is accessed through.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstConfigurationValueNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ConfigurationValue";
        }

        /// <summary>
        /// Tests the attribute name against each owned property in turn; a match parses the text
        /// into that property's type and returns, so base.ParseAttribute only sees names this class
        /// does not own. The string is converted to an XName without a namespace, so an attribute
        /// that carries a namespace does not match here.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DataType")
            {
                ParseAttributeValue<TypeCode>(attribute, "DataType", value => DataType = value);
                return;
            }

            if (attribute.Name == "PropertyPath")
            {
                ParseAttributeValue<string>(attribute, "PropertyPath", value => PropertyPath = value);
                return;
            }

            if (attribute.Name == "Value")
            {
                ParseAttributeValue<string>(attribute, "Value", value => Value = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, so these three follow them; the last argument of
            // each call is the value the field starts with, String for DataType and null for the
            // two strings.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "DataType", DataType, TypeCode.String);
            EmitAttribute(builder, "PropertyPath", PropertyPath, null);
            EmitAttribute(builder, "Value", Value, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The nested initializer sets PropertyName and XmlElementName on the new node's
            // existing XmlMapping object instead of assigning a new one, reading both from this
            // node's mapping; the three properties stay at their initial values until
            // DuplicateInto fills them.
            return new AstConfigurationValueNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // been written to by the base when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstConfigurationValueNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Assigning through the setters, not the fields, means the target's own SetValue runs
            // for each copied value.
            result.DataType = DataType;
            result.PropertyPath = PropertyPath;
            result.Value = Value;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so an item of another type throws InvalidCastException instead of the
            // ArgumentException used by DuplicateInto; all three values are overwritten even when
            // the source's are null or default.
            var node = (AstConfigurationValueNode)frameworkItem;
            DataType = node.DataType;
            PropertyPath = node.PropertyPath;
            Value = node.Value;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "PropertyPath", PropertyPath);
            EmitAttributeXml(propertyName, "Value", Value);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // DataType comes back boxed as a TypeCode; names other than these three are resolved
            // by the base.
            switch (propertyName)
            {
                case "DataType":
                    return DataType;
                case "PropertyPath":
                    return PropertyPath;
                case "Value":
                    return Value;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, TypeCode.String);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PropertyPath", PropertyPath, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Value", Value, null);
        }

        /// <summary>
        /// Returns false for null or another type before consulting the base; the static
        /// object.Equals treats two null strings as equal and compares the boxed TypeCode values by
        /// value.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstConfigurationValueNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(DataType, node.DataType)
                && Equals(PropertyPath, node.PropertyPath)
                && Equals(Value, node.Value);
        }
    }
}
