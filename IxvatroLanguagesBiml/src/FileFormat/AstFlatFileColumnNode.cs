/*
 * Models one column of a flat file format: data type, length, precision, scale, delimiter, column
 * type, input and maximum widths, a text-qualification flag and an override data type. All ten are
 * plain attribute values, with no references or child elements. ParseAttribute reads each XML
 * attribute through the property setters. The same ten properties are then written as Biml
 * attributes, XML and JSON, copied by DuplicateInto and MergeFrom, looked up by name and compared
 * in StructureEquals, always in one fixed order after the base class. A new property needs a field
 * with its counter, a setter through SetValue, and an entry in each of these members.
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
using Ixvatro.Languages.Biml.Layout;
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;
using DbType = System.Data.DbType;
using SsisDataType = Ixvatro.Utility.DataType.SsisDataType;

namespace Ixvatro.Languages.Biml.FileFormat
{
    public partial class AstFlatFileColumnNode : AstNamedNode
    {
        /// <summary>
        /// Starts at DbType.String rather than the enum's zero value. GetBimlAttributeFragment and
        /// GetJson repeat DbType.String as the default, so the three must change together.
        /// </summary>
        private DbType _dataType = DbType.String;
        /// <summary>
        /// Each value field is paired with a counter like this one, which only that property's
        /// setter passes by reference to SetValue.
        /// </summary>
        private int _dataTypeSetCount;
        /// <summary>
        /// Length, Precision and Scale start at 0 and are output against default(int). No range
        /// check is made here, so any int that ParseAttributeValue produces is stored.
        /// </summary>
        private int _length;
        private int _lengthSetCount;
        private int _precision;
        private int _precisionSetCount;
        private int _scale;
        private int _scaleSetCount;
        /// <summary>
        /// Null until set; the output methods pass null as its default.
        /// </summary>
        private string _delimiter;
        private int _delimiterSetCount;
        /// <summary>
        /// Starts at Delimited, the same value GetBimlAttributeFragment and GetJson pass as the
        /// default.
        /// </summary>
        private FlatFileColumnType _columnType = FlatFileColumnType.Delimited;
        private int _columnTypeSetCount;
        /// <summary>
        /// InputLength and MaximumWidth start at 0 like the other sizes and are output against
        /// default(int).
        /// </summary>
        private int _inputLength;
        private int _inputLengthSetCount;
        private int _maximumWidth;
        private int _maximumWidthSetCount;
        /// <summary>
        /// The only bool here, and it starts at true, so the output default is true as well; a
        /// parsed false is the change from the starting value.
        /// </summary>
        private bool _textQualified = true;
        private int _textQualifiedSetCount;
        /// <summary>
        /// Left at default(SsisDataType), which is also the value the output methods pass as its
        /// default.
        /// </summary>
        private SsisDataType _ssisDataTypeOverride;
        private int _ssisDataTypeOverrideSetCount;

        public AstFlatFileColumnNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The binding names the XML attribute "DataType", the same name ParseAttribute matches;
        /// each property below follows this pattern with its own name.
        /// </summary>
        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DbType DataType
        {
            get { return _dataType; }
            // SetValue receives the field, the new value, the property name and the counter. The
            // name string must match the one in ParseAttribute, GetPropertyValue and the output
            // calls.
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
        }

        [AstXNameBinding("Length", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Length
        {
            get { return _length; }
            set { SetValue(ref _length, value, "Length", ref _lengthSetCount); }
        }

        [AstXNameBinding("Precision", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Precision
        {
            get { return _precision; }
            set { SetValue(ref _precision, value, "Precision", ref _precisionSetCount); }
        }

        [AstXNameBinding("Scale", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Scale
        {
            get { return _scale; }
            set { SetValue(ref _scale, value, "Scale", ref _scaleSetCount); }
        }

        [AstXNameBinding("Delimiter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Delimiter
        {
            get { return _delimiter; }
            // Stored as given; no length or content check is made here.
            set { SetValue(ref _delimiter, value, "Delimiter", ref _delimiterSetCount); }
        }

        [AstXNameBinding("ColumnType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public FlatFileColumnType ColumnType
        {
            get { return _columnType; }
            set { SetValue(ref _columnType, value, "ColumnType", ref _columnTypeSetCount); }
        }

        [AstXNameBinding("InputLength", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int InputLength
        {
            get { return _inputLength; }
            set { SetValue(ref _inputLength, value, "InputLength", ref _inputLengthSetCount); }
        }

        [AstXNameBinding("MaximumWidth", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int MaximumWidth
        {
            get { return _maximumWidth; }
            set { SetValue(ref _maximumWidth, value, "MaximumWidth", ref _maximumWidthSetCount); }
        }

        [AstXNameBinding("TextQualified", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool TextQualified
        {
            get { return _textQualified; }
            set { SetValue(ref _textQualified, value, "TextQualified", ref _textQualifiedSetCount); }
        }

        /// <summary>
        /// Typed through the SsisDataType alias from the utility library, while DataType uses
        /// System.Data.DbType.
        /// </summary>
        [AstXNameBinding("SsisDataTypeOverride", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SsisDataType SsisDataTypeOverride
        {
            get { return _ssisDataTypeOverride; }
            set { SetValue(ref _ssisDataTypeOverride, value, "SsisDataTypeOverride", ref _ssisDataTypeOverrideSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstFlatFileColumnNode"; }
        }

        /// <summary>
        /// Returns "Column", the element name for which AstFlatFileFormatNode.ParseChild creates
        /// these nodes.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "Column";
        }

        /// <summary>
        /// Tests the attribute name against the ten property names in turn. The first match
        /// converts the text with ParseAttributeValue into the property's type, assigns it through
        /// the setter and returns; only an unmatched name reaches the base class.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DataType")
            {
                ParseAttributeValue<DbType>(attribute, "DataType", value => DataType = value);
                return;
            }

            if (attribute.Name == "Length")
            {
                ParseAttributeValue<int>(attribute, "Length", value => Length = value);
                return;
            }

            if (attribute.Name == "Precision")
            {
                ParseAttributeValue<int>(attribute, "Precision", value => Precision = value);
                return;
            }

            if (attribute.Name == "Scale")
            {
                ParseAttributeValue<int>(attribute, "Scale", value => Scale = value);
                return;
            }

            if (attribute.Name == "Delimiter")
            {
                ParseAttributeValue<string>(attribute, "Delimiter", value => Delimiter = value);
                return;
            }

            if (attribute.Name == "ColumnType")
            {
                ParseAttributeValue<FlatFileColumnType>(attribute, "ColumnType", value => ColumnType = value);
                return;
            }

            if (attribute.Name == "InputLength")
            {
                ParseAttributeValue<int>(attribute, "InputLength", value => InputLength = value);
                return;
            }

            if (attribute.Name == "MaximumWidth")
            {
                ParseAttributeValue<int>(attribute, "MaximumWidth", value => MaximumWidth = value);
                return;
            }

            if (attribute.Name == "TextQualified")
            {
                // Parsed as bool; ParseAttributeValue decides which text counts as true or false.
                ParseAttributeValue<bool>(attribute, "TextQualified", value => TextQualified = value);
                return;
            }

            if (attribute.Name == "SsisDataTypeOverride")
            {
                ParseAttributeValue<SsisDataType>(attribute, "SsisDataTypeOverride", value => SsisDataTypeOverride = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Emits the base attributes first, then the ten properties in the fixed order. Each call's
        /// last argument equals the matching field's starting value, so a changed initializer must
        /// also be changed here and in GetJson.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "DataType", DataType, DbType.String);
            EmitAttribute(builder, "Length", Length, default(int));
            EmitAttribute(builder, "Precision", Precision, default(int));
            EmitAttribute(builder, "Scale", Scale, default(int));
            EmitAttribute(builder, "Delimiter", Delimiter, null);
            EmitAttribute(builder, "ColumnType", ColumnType, FlatFileColumnType.Delimited);
            EmitAttribute(builder, "InputLength", InputLength, default(int));
            EmitAttribute(builder, "MaximumWidth", MaximumWidth, default(int));
            EmitAttribute(builder, "TextQualified", TextQualified, true);
            EmitAttribute(builder, "SsisDataTypeOverride", SsisDataTypeOverride, default(SsisDataType));
        }

        /// <summary>
        /// Creates an empty column under the given parent and copies only the XML mapping's
        /// property and element names; DuplicateInto copies the values.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstFlatFileColumnNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Runs before the type check, so the base part of a wrongly typed target is written
            // before the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstFlatFileColumnNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // All ten are plain values, so they are assigned directly without duplicateMapping,
            // each through the target's setter.
            result.DataType = DataType;
            result.Length = Length;
            result.Precision = Precision;
            result.Scale = Scale;
            result.Delimiter = Delimiter;
            result.ColumnType = ColumnType;
            result.InputLength = InputLength;
            result.MaximumWidth = MaximumWidth;
            result.TextQualified = TextQualified;
            result.SsisDataTypeOverride = SsisDataTypeOverride;
        }

        /// <summary>
        /// Overwrites all ten properties with the other node's values after the base merge;
        /// unboundReferences and mergeBoundXObjects reach only the base call. The direct cast
        /// throws InvalidCastException if frameworkItem is another type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstFlatFileColumnNode)frameworkItem;
            DataType = node.DataType;
            Length = node.Length;
            Precision = node.Precision;
            Scale = node.Scale;
            Delimiter = node.Delimiter;
            ColumnType = node.ColumnType;
            InputLength = node.InputLength;
            MaximumWidth = node.MaximumWidth;
            TextQualified = node.TextQualified;
            SsisDataTypeOverride = node.SsisDataTypeOverride;
        }

        /// <summary>
        /// Runs the base first, then passes the requested property name with each property's own
        /// name and value to EmitAttributeXml in the fixed order.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "Length", Length);
            EmitAttributeXml(propertyName, "Precision", Precision);
            EmitAttributeXml(propertyName, "Scale", Scale);
            EmitAttributeXml(propertyName, "Delimiter", Delimiter);
            EmitAttributeXml(propertyName, "ColumnType", ColumnType);
            EmitAttributeXml(propertyName, "InputLength", InputLength);
            EmitAttributeXml(propertyName, "MaximumWidth", MaximumWidth);
            EmitAttributeXml(propertyName, "TextQualified", TextQualified);
            EmitAttributeXml(propertyName, "SsisDataTypeOverride", SsisDataTypeOverride);
        }

        /// <summary>
        /// Matches the exact property name. int, bool and enum values are returned boxed, Delimiter
        /// may return null, and unknown names go to the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "DataType":
                    return DataType;
                case "Length":
                    return Length;
                case "Precision":
                    return Precision;
                case "Scale":
                    return Scale;
                case "Delimiter":
                    return Delimiter;
                case "ColumnType":
                    return ColumnType;
                case "InputLength":
                    return InputLength;
                case "MaximumWidth":
                    return MaximumWidth;
                case "TextQualified":
                    return TextQualified;
                case "SsisDataTypeOverride":
                    return SsisDataTypeOverride;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Appends the ten properties after the base JSON, passing each the same default as
        /// GetBimlAttributeFragment along with includeDefaultValues and includeNullValues. The
        /// remaining flags reach only the base call.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, DbType.String);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Length", Length, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Precision", Precision, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Scale", Scale, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Delimiter", Delimiter, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ColumnType", ColumnType, FlatFileColumnType.Delimited);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "InputLength", InputLength, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MaximumWidth", MaximumWidth, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TextQualified", TextQualified, true);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SsisDataTypeOverride", SsisDataTypeOverride, default(SsisDataType));
        }

        /// <summary>
        /// Returns false for null, another type or a failing base comparison. Otherwise the ten
        /// properties are compared with the two-argument Equals, which compares boxed values and
        /// strings by value, and evaluation stops at the first mismatch.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstFlatFileColumnNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(DataType, node.DataType)
                && Equals(Length, node.Length)
                && Equals(Precision, node.Precision)
                && Equals(Scale, node.Scale)
                && Equals(Delimiter, node.Delimiter)
                && Equals(ColumnType, node.ColumnType)
                && Equals(InputLength, node.InputLength)
                && Equals(MaximumWidth, node.MaximumWidth)
                && Equals(TextQualified, node.TextQualified)
                && Equals(SsisDataTypeOverride, node.SsisDataTypeOverride);
        }
    }
}
