/*
 * Describes one SQL parameter with a target variable name, a direction, a System.Data.DbType data
 * type (through the DbType alias) and a length. The defaults Input, Int32 and -1 are set in the
 * field initializers and repeated as default arguments in GetBimlAttributeFragment and GetJson, so
 * changing one default means changing all three places to keep them in step. ParseAttribute turns
 * each markup attribute into its typed property through ParseAttributeValue, and any other
 * attribute goes to the named-node base class. Duplication, merging, XML and JSON output, property
 * lookup and structural comparison each call the base class first and then handle the same four
 * properties.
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
using DbType = System.Data.DbType;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstExecuteSqlParameterNode : AstNamedNode
    {
        /// <summary>
        /// No default; null until a VariableName attribute is parsed or the property is assigned.
        /// </summary>
        private string _variableName;
        private int _variableNameSetCount;
        /// <summary>
        /// This initial value must equal the default passed in GetBimlAttributeFragment and
        /// GetJson.
        /// </summary>
        private ParameterDirection _direction = ParameterDirection.Input;
        private int _directionSetCount;
        /// <summary>
        /// Starts as Int32, the same value used as the default when emitting markup and JSON.
        /// </summary>
        private DbType _dataType = DbType.Int32;
        private int _dataTypeSetCount;
        /// <summary>
        /// Starts at -1, the emit default. This class checks no range, so any int, including other
        /// negatives, is accepted.
        /// </summary>
        private int _length = -1;
        /// <summary>
        /// Each of the four properties has its own set counter, passed by ref to SetValue along
        /// with its field.
        /// </summary>
        private int _lengthSetCount;

        public AstExecuteSqlParameterNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("VariableName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string VariableName
        {
            get { return _variableName; }
            set { SetValue(ref _variableName, value, "VariableName", ref _variableNameSetCount); }
        }

        [AstXNameBinding("Direction", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ParameterDirection Direction
        {
            get { return _direction; }
            set { SetValue(ref _direction, value, "Direction", ref _directionSetCount); }
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DbType DataType
        {
            get { return _dataType; }
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
        }

        [AstXNameBinding("Length", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Length
        {
            get { return _length; }
            set { SetValue(ref _length, value, "Length", ref _lengthSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstExecuteSqlParameterNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Parameter";
        }

        /// <summary>
        /// Each recognised name is parsed as its own type and returns early. Handling of text that
        /// does not convert, such as Length="abc", is left to ParseAttributeValue.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "VariableName")
            {
                ParseAttributeValue<string>(attribute, "VariableName", value => VariableName = value);
                return;
            }

            if (attribute.Name == "Direction")
            {
                // Parsed as the ParameterDirection enum type and stored through the property
                // setter, so the set counter is updated too.
                ParseAttributeValue<ParameterDirection>(attribute, "Direction", value => Direction = value);
                return;
            }

            if (attribute.Name == "DataType")
            {
                ParseAttributeValue<DbType>(attribute, "DataType", value => DataType = value);
                return;
            }

            if (attribute.Name == "Length")
            {
                // Length is parsed as int with no bounds check here.
                ParseAttributeValue<int>(attribute, "Length", value => Length = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// The base attributes are written first, then the four attributes in declaration order.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "VariableName", VariableName, null);
            // Each non-string attribute is passed its field-initializer default: Input, Int32 and
            // -1.
            EmitAttribute(builder, "Direction", Direction, ParameterDirection.Input);
            EmitAttribute(builder, "DataType", DataType, DbType.Int32);
            EmitAttribute(builder, "Length", Length, -1);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XmlMapping names are copied; DuplicateInto copies the four values.
            return new AstExecuteSqlParameterNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a wrong target type has its base
            // properties copied before ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstExecuteSqlParameterNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Direction, DataType and Length are value types, so the copy holds its own values;
            // VariableName shares an immutable string.
            result.VariableName = VariableName;
            result.Direction = Direction;
            result.DataType = DataType;
            result.Length = Length;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast: a source of another type throws InvalidCastException after
            // base.MergeFrom has already run.
            var node = (AstExecuteSqlParameterNode)frameworkItem;
            // All four values are taken from the source node, including ones still at their
            // defaults.
            VariableName = node.VariableName;
            Direction = node.Direction;
            DataType = node.DataType;
            Length = node.Length;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each helper receives the requested propertyName; index plays no part for these
            // single-valued properties.
            EmitAttributeXml(propertyName, "VariableName", VariableName);
            EmitAttributeXml(propertyName, "Direction", Direction);
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "Length", Length);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The keys are the property names, which here match the markup attribute names.
            switch (propertyName)
            {
                case "VariableName":
                    return VariableName;
                case "Direction":
                    return Direction;
                case "DataType":
                    return DataType;
                case "Length":
                    return Length;
                default:
                    // Any other name, including base properties such as the node name, is resolved
                    // by the base class.
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Defaults are passed the same way as in GetBimlAttributeFragment: null, Input, Int32
            // and -1.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VariableName", VariableName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Direction", Direction, ParameterDirection.Input);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, DbType.Int32);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Length", Length, -1);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstExecuteSqlParameterNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Static Equals boxes the enum and int values and compares them by value, for example
            // Length 50 against 50 is true. VariableName matches when both are null or the strings
            // have the same content.
            return Equals(VariableName, node.VariableName)
                && Equals(Direction, node.Direction)
                && Equals(DataType, node.DataType)
                && Equals(Length, node.Length);
        }
    }
}
