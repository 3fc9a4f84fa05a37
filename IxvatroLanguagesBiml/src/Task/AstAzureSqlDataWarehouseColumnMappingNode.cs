/*
 * Holds one column mapping as a node in the Biml tree: a required SourceColumn plus an optional
 * TargetColumn, each with a System.TypeCode data type and integer length, precision and scale.
 * Every property writes through SetValue together with its own set counter. ParseAttribute fills
 * the properties from XML attributes. GetBimlAttributeFragment, EmitXmlForProperty, GetJson and
 * GetPropertyValue read them back out. Validate reads only the SourceColumn counter. DuplicateHusk
 * followed by DuplicateInto, and MergeFrom, copy the values onto another node, and StructureEquals
 * compares two nodes field by field after the base class has also compared them.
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
    public partial class AstAzureSqlDataWarehouseColumnMappingNode : AstNode
    {
        /// <summary>
        /// Each value field is paired with a counter that its setter passes by ref to SetValue.
        /// Validate treats a SourceColumn count below 1 as never assigned, so a direct write to
        /// _sourceColumn would leave that counter untouched and the property would still be
        /// reported as missing.
        /// </summary>
        private string _sourceColumn;
        private int _sourceColumnSetCount;
        /// <summary>
        /// Starts as TypeCode.String, which is the same value passed next to SourceDataType in
        /// GetBimlAttributeFragment and GetJson. If this initializer changes, those call sites must
        /// change with it.
        /// </summary>
        private TypeCode _sourceDataType = TypeCode.String;
        private int _sourceDataTypeSetCount;
        /// <summary>
        /// Length, precision and scale start at 0, which matches the default(int) passed beside
        /// them to EmitAttribute and AppendJsonValue.
        /// </summary>
        private int _sourceLength;
        private int _sourceLengthSetCount;
        private int _sourcePrecision;
        private int _sourcePrecisionSetCount;
        private int _sourceScale;
        private int _sourceScaleSetCount;
        /// <summary>
        /// The target-side fields mirror the source side one for one, with the same initial values,
        /// but none of their counters is checked by Validate.
        /// </summary>
        private string _targetColumn;
        private int _targetColumnSetCount;
        private TypeCode _targetDataType = TypeCode.String;
        private int _targetDataTypeSetCount;
        private int _targetLength;
        private int _targetLengthSetCount;
        private int _targetPrecision;
        private int _targetPrecisionSetCount;
        private int _targetScale;
        private int _targetScaleSetCount;

        /// <summary>
        /// Only passes the parent to the base. Every field keeps its initializer, so a fresh node
        /// has null column names, TypeCode.String types and zero sizes.
        /// </summary>
        public AstAzureSqlDataWarehouseColumnMappingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// This is the only binding in the class whose last argument is true, and SourceColumn is
        /// also the only property that Validate checks.
        /// </summary>
        [AstXNameBinding("SourceColumn", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string SourceColumn
        {
            get { return _sourceColumn; }
            // Assignment goes through SetValue with the property name and counter, so parsing,
            // DuplicateInto and MergeFrom all reach the field this way rather than writing it
            // directly.
            set { SetValue(ref _sourceColumn, value, "SourceColumn", ref _sourceColumnSetCount); }
        }

        [AstXNameBinding("SourceDataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TypeCode SourceDataType
        {
            // TypeCode is the System enum, so only its named members can be held here; converting
            // attribute text into one is left to ParseAttributeValue.
            get { return _sourceDataType; }
            set { SetValue(ref _sourceDataType, value, "SourceDataType", ref _sourceDataTypeSetCount); }
        }

        [AstXNameBinding("SourceLength", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int SourceLength
        {
            get { return _sourceLength; }
            set { SetValue(ref _sourceLength, value, "SourceLength", ref _sourceLengthSetCount); }
        }

        [AstXNameBinding("SourcePrecision", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int SourcePrecision
        {
            get { return _sourcePrecision; }
            set { SetValue(ref _sourcePrecision, value, "SourcePrecision", ref _sourcePrecisionSetCount); }
        }

        [AstXNameBinding("SourceScale", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int SourceScale
        {
            get { return _sourceScale; }
            set { SetValue(ref _sourceScale, value, "SourceScale", ref _sourceScaleSetCount); }
        }

        [AstXNameBinding("TargetColumn", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TargetColumn
        {
            get { return _targetColumn; }
            set { SetValue(ref _targetColumn, value, "TargetColumn", ref _targetColumnSetCount); }
        }

        [AstXNameBinding("TargetDataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TypeCode TargetDataType
        {
            get { return _targetDataType; }
            set { SetValue(ref _targetDataType, value, "TargetDataType", ref _targetDataTypeSetCount); }
        }

        [AstXNameBinding("TargetLength", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int TargetLength
        {
            get { return _targetLength; }
            set { SetValue(ref _targetLength, value, "TargetLength", ref _targetLengthSetCount); }
        }

        [AstXNameBinding("TargetPrecision", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int TargetPrecision
        {
            get { return _targetPrecision; }
            set { SetValue(ref _targetPrecision, value, "TargetPrecision", ref _targetPrecisionSetCount); }
        }

        [AstXNameBinding("TargetScale", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int TargetScale
        {
            get { return _targetScale; }
            set { SetValue(ref _targetScale, value, "TargetScale", ref _targetScaleSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base class's static member of the same name. Code that
        /// reaches this member through the base type gets the base value, not this string.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAzureSqlDataWarehouseColumnMappingNode"; }
        }

        /// <summary>
        /// "ColumnMapping" is the element name that the upload task's ParseChild tests for inside
        /// its ColumnMappings wrapper before it creates one of these nodes.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "ColumnMapping";
        }

        /// <summary>
        /// Compares attribute.Name to plain strings, which LINQ to XML converts to names without a
        /// namespace. An attribute with the same local name but in a namespace therefore matches
        /// none of the branches and falls through to the base class.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "SourceColumn")
            {
                // The lambda assigns through the property rather than the field, so a parsed value
                // passes through SetValue and its set counter.
                ParseAttributeValue<string>(attribute, "SourceColumn", value => SourceColumn = value);
                return;
            }

            if (attribute.Name == "SourceDataType")
            {
                ParseAttributeValue<TypeCode>(attribute, "SourceDataType", value => SourceDataType = value);
                return;
            }

            if (attribute.Name == "SourceLength")
            {
                ParseAttributeValue<int>(attribute, "SourceLength", value => SourceLength = value);
                return;
            }

            if (attribute.Name == "SourcePrecision")
            {
                ParseAttributeValue<int>(attribute, "SourcePrecision", value => SourcePrecision = value);
                return;
            }

            if (attribute.Name == "SourceScale")
            {
                ParseAttributeValue<int>(attribute, "SourceScale", value => SourceScale = value);
                return;
            }

            if (attribute.Name == "TargetColumn")
            {
                ParseAttributeValue<string>(attribute, "TargetColumn", value => TargetColumn = value);
                return;
            }

            if (attribute.Name == "TargetDataType")
            {
                ParseAttributeValue<TypeCode>(attribute, "TargetDataType", value => TargetDataType = value);
                return;
            }

            if (attribute.Name == "TargetLength")
            {
                ParseAttributeValue<int>(attribute, "TargetLength", value => TargetLength = value);
                return;
            }

            if (attribute.Name == "TargetPrecision")
            {
                ParseAttributeValue<int>(attribute, "TargetPrecision", value => TargetPrecision = value);
                return;
            }

            if (attribute.Name == "TargetScale")
            {
                ParseAttributeValue<int>(attribute, "TargetScale", value => TargetScale = value);
                return;
            }

            // Any attribute name not listed above, including inherited ones, is handed to the base
            // parser.
            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // The base attributes are written first, so inherited attributes come before this
            // node's ten attributes, which then follow in fixed order.
            base.GetBimlAttributeFragment(builder);
            // The last argument is the initial value of the matching field: null, TypeCode.String
            // or 0.
            EmitAttribute(builder, "SourceColumn", SourceColumn, null);
            EmitAttribute(builder, "SourceDataType", SourceDataType, TypeCode.String);
            EmitAttribute(builder, "SourceLength", SourceLength, default(int));
            EmitAttribute(builder, "SourcePrecision", SourcePrecision, default(int));
            EmitAttribute(builder, "SourceScale", SourceScale, default(int));
            EmitAttribute(builder, "TargetColumn", TargetColumn, null);
            EmitAttribute(builder, "TargetDataType", TargetDataType, TypeCode.String);
            EmitAttribute(builder, "TargetLength", TargetLength, default(int));
            EmitAttribute(builder, "TargetPrecision", TargetPrecision, default(int));
            EmitAttribute(builder, "TargetScale", TargetScale, default(int));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            // The base checks run before the required-field check, so base problems are reported
            // first.
            base.Validate(validationReporter);
            // For example, a ColumnMapping element that carries only TargetColumn never calls the
            // SourceColumn setter. The count stays 0, so "SourceColumn" is reported as required.
            if (_sourceColumnSetCount < 1)
            {
                ReportRequired(validationReporter, "SourceColumn");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node under the given parent and copies only the XmlMapping property
            // and element names. The ten property values are copied separately by DuplicateInto.
            return new AstAzureSqlDataWarehouseColumnMappingNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // received the base state when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAzureSqlDataWarehouseColumnMappingNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Copies go through the target's setters, so the target's counters are updated by its
            // own SetValue calls and are not taken from this node.
            result.SourceColumn = SourceColumn;
            result.SourceDataType = SourceDataType;
            result.SourceLength = SourceLength;
            result.SourcePrecision = SourcePrecision;
            result.SourceScale = SourceScale;
            result.TargetColumn = TargetColumn;
            result.TargetDataType = TargetDataType;
            result.TargetLength = TargetLength;
            result.TargetPrecision = TargetPrecision;
            result.TargetScale = TargetScale;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The direct cast throws InvalidCastException when frameworkItem is another type, and
            // base.MergeFrom has already run by that point.
            var node = (AstAzureSqlDataWarehouseColumnMappingNode)frameworkItem;
            SourceColumn = node.SourceColumn;
            // Overwrites the counter that the setter just touched with the source's count. For
            // example, if the source never set SourceColumn (count 0), the merged node also has
            // count 0 and Validate still reports it. This is the only counter copied this way.
            _sourceColumnSetCount = node._sourceColumnSetCount;
            SourceDataType = node.SourceDataType;
            SourceLength = node.SourceLength;
            SourcePrecision = node.SourcePrecision;
            SourceScale = node.SourceScale;
            TargetColumn = node.TargetColumn;
            TargetDataType = node.TargetDataType;
            TargetLength = node.TargetLength;
            TargetPrecision = node.TargetPrecision;
            TargetScale = node.TargetScale;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each call receives the requested propertyName together with its own name. Unlike the
            // Biml fragment, no default values are passed, and index is only forwarded to the
            // base.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "SourceColumn", SourceColumn);
            EmitAttributeXml(propertyName, "SourceDataType", SourceDataType);
            EmitAttributeXml(propertyName, "SourceLength", SourceLength);
            EmitAttributeXml(propertyName, "SourcePrecision", SourcePrecision);
            EmitAttributeXml(propertyName, "SourceScale", SourceScale);
            EmitAttributeXml(propertyName, "TargetColumn", TargetColumn);
            EmitAttributeXml(propertyName, "TargetDataType", TargetDataType);
            EmitAttributeXml(propertyName, "TargetLength", TargetLength);
            EmitAttributeXml(propertyName, "TargetPrecision", TargetPrecision);
            EmitAttributeXml(propertyName, "TargetScale", TargetScale);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // A C# switch on a string matches exactly and is case-sensitive, so "sourceColumn"
            // falls to the base. Results of value type are returned boxed.
            switch (propertyName)
            {
                case "SourceColumn":
                    return SourceColumn;
                case "SourceDataType":
                    return SourceDataType;
                case "SourceLength":
                    return SourceLength;
                case "SourcePrecision":
                    return SourcePrecision;
                case "SourceScale":
                    return SourceScale;
                case "TargetColumn":
                    return TargetColumn;
                case "TargetDataType":
                    return TargetDataType;
                case "TargetLength":
                    return TargetLength;
                case "TargetPrecision":
                    return TargetPrecision;
                case "TargetScale":
                    return TargetScale;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by ref through the base and every append, so a change
            // made by one call is visible to the next.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Each value comes with the same comparison value used in GetBimlAttributeFragment:
            // null for the column names, TypeCode.String for the types and 0 for the sizes.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceColumn", SourceColumn, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceDataType", SourceDataType, TypeCode.String);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceLength", SourceLength, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourcePrecision", SourcePrecision, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceScale", SourceScale, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TargetColumn", TargetColumn, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TargetDataType", TargetDataType, TypeCode.String);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TargetLength", TargetLength, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TargetPrecision", TargetPrecision, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TargetScale", TargetScale, default(int));
        }

        public override bool StructureEquals(object value)
        {
            // The as-cast yields null both for a null argument and for any other type, so both
            // cases return false before any property is compared.
            var node = value as AstAzureSqlDataWarehouseColumnMappingNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The static object.Equals compares strings by content and boxed values by value, and
            // the chain stops at the first mismatch. Set counters are not compared, so a node that
            // never set SourceColumn equals one that set it to null.
            return Equals(SourceColumn, node.SourceColumn)
                && Equals(SourceDataType, node.SourceDataType)
                && Equals(SourceLength, node.SourceLength)
                && Equals(SourcePrecision, node.SourcePrecision)
                && Equals(SourceScale, node.SourceScale)
                && Equals(TargetColumn, node.TargetColumn)
                && Equals(TargetDataType, node.TargetDataType)
                && Equals(TargetLength, node.TargetLength)
                && Equals(TargetPrecision, node.TargetPrecision)
                && Equals(TargetScale, node.TargetScale);
        }
    }
}
