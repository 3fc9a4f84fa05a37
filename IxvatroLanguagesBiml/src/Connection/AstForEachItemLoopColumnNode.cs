/*
 * Holds one value of a for-each item loop row: a System.TypeCode naming its data type and the
 * value itself as a string. AstForEachItemLoopRowNode creates these when it parses a
 * ForEachItemLoopColumn element, the same name GetSchemaLocalName returns here. Both properties
 * are read in ParseAttribute and written back in GetBimlAttributeFragment, then copied, merged,
 * serialized and compared the same way, each time after the base class has handled its own part.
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
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Connection
{
    public partial class AstForEachItemLoopColumnNode : AstNode
    {
        /// <summary>
        /// Holds TypeCode.Empty, the zero member of System.TypeCode, until an attribute or a caller
        /// sets it.
        /// </summary>
        private TypeCode _dataType;
        private int _dataTypeSetCount;
        /// <summary>
        /// Kept as text whatever DataType says; no method here converts it, so a DataType of Int32
        /// with Value "12" still stores the string "12".
        /// </summary>
        private string _value;
        private int _valueSetCount;

        public AstForEachItemLoopColumnNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TypeCode DataType
        {
            get { return _dataType; }
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
        }

        [AstXNameBinding("Value", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Value
        {
            get { return _value; }
            set { SetValue(ref _value, value, "Value", ref _valueSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstForEachItemLoopColumnNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ForEachItemLoopColumn";
        }

        /// <summary>
        /// Handles DataType and Value and returns at once; any other attribute name falls through
        /// to the base parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DataType")
            {
                // Read as a TypeCode rather than as text, unlike Value below.
                ParseAttributeValue<TypeCode>(attribute, "DataType", value => DataType = value);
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
            base.GetBimlAttributeFragment(builder);
            // Passes TypeCode.Empty as the default for DataType and null for Value, the values
            // these properties hold before any assignment.
            EmitAttribute(builder, "DataType", DataType, default(TypeCode));
            EmitAttribute(builder, "Value", Value, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the parent and XML mapping names are carried over here; DuplicateInto copies
            // DataType and Value afterwards.
            return new AstForEachItemLoopColumnNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // Throws ArgumentException when the target isn't this node type, after the base has
            // already copied its own properties into it.
            var result = targetItem as AstForEachItemLoopColumnNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.DataType = DataType;
            result.Value = Value;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a source of another type throws InvalidCastException once the base
            // merge has run.
            var node = (AstForEachItemLoopColumnNode)frameworkItem;
            DataType = node.DataType;
            Value = node.Value;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The base is offered the requested property first; each helper then pairs the
            // requested name with one of this node's properties.
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "Value", Value);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Unlisted names go to the base, so "DataType" returns a boxed TypeCode and "Value"
            // returns the string.
            switch (propertyName)
            {
                case "DataType":
                    return DataType;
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
            // includeLeadingComma is passed by reference through the base and both appends, so
            // each knows whether something was already written before it; the defaults match those
            // in GetBimlAttributeFragment.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, default(TypeCode));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Value", Value, null);
        }

        /// <summary>
        /// Null or a different type gives false before any field is compared, and the base
        /// comparison must pass as well.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstForEachItemLoopColumnNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // DataType compares as an enum value and Value by string equality, so a null Value and
            // an empty Value count as different.
            return Equals(DataType, node.DataType)
                && Equals(Value, node.Value);
        }
    }
}
