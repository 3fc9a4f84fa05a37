/*
 * Describes one dataflow column: a named node with a data type, String unless set, plus a
 * precision and a scale, both 0 unless set. Attribute text is converted by ParseAttributeValue and
 * stored through the same property setters that duplication and merging use. Every write therefore
 * goes through SetValue with the property's name and set counter. Markup and JSON output pass each
 * property with its default, and StructureEquals compares the three values after the base members.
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

namespace Ixvatro.Languages.Biml.DataFactory
{
    public partial class AstAdfDataflowColumnNode : AstNamedNode
    {
        /// <summary>
        /// Each value field has a companion counter passed by ref to SetValue with the property
        /// name; the initializers here are the defaults that the emit and JSON calls below repeat.
        /// </summary>
        private AdfDataflowDataType _dataType = AdfDataflowDataType.String;
        private int _dataTypeSetCount;
        private int _precision;
        private int _precisionSetCount;
        private int _scale;
        private int _scaleSetCount;

        public AstAdfDataflowColumnNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AdfDataflowDataType DataType
        {
            get { return _dataType; }
            // The setter routes through SetValue instead of assigning the field, so parsing,
            // duplication and merging all write the value the same way.
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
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

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfDataflowColumnNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Column";
        }

        /// <summary>
        /// Attribute names are matched exactly; each handled attribute returns so the base parser
        /// never sees it, and every other attribute goes to the base.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "DataType")
            {
                ParseAttributeValue<AdfDataflowDataType>(attribute, "DataType", value => DataType = value);
                return;
            }

            if (attribute.Name == "Precision")
            {
                // Example: Precision="18" Scale="2" with no DataType attribute leaves DataType at
                // String, Precision at 18 and Scale at 2.
                ParseAttributeValue<int>(attribute, "Precision", value => Precision = value);
                return;
            }

            if (attribute.Name == "Scale")
            {
                ParseAttributeValue<int>(attribute, "Scale", value => Scale = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The defaults passed here match the field initializers, String for DataType and 0 for
            // Precision and Scale; if an initializer changes, change the matching default here and
            // in GetJson too.
            EmitAttribute(builder, "DataType", DataType, AdfDataflowDataType.String);
            EmitAttribute(builder, "Precision", Precision, default(int));
            EmitAttribute(builder, "Scale", Scale, default(int));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstAdfDataflowColumnNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfDataflowColumnNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Copies through the target's setters, so the target records each write through
            // SetValue like any other assignment.
            result.DataType = DataType;
            result.Precision = Precision;
            result.Scale = Scale;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Hard cast: a node of another type throws InvalidCastException. All three values are
            // taken from the other node unconditionally, so a Precision of 0 there overwrites a
            // Precision of 18 here.
            var node = (AstAdfDataflowColumnNode)frameworkItem;
            DataType = node.DataType;
            Precision = node.Precision;
            Scale = node.Scale;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each emitter receives the requested propertyName along with its own property name,
            // after the base has handled inherited ones.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "Precision", Precision);
            EmitAttributeXml(propertyName, "Scale", Scale);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Returns the three values boxed; unmatched names go to the base.
            switch (propertyName)
            {
                case "DataType":
                    return DataType;
                case "Precision":
                    return Precision;
                case "Scale":
                    return Scale;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Uses the same defaults as GetBimlAttributeFragment, with the ref comma flag shared
            // across every append.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, AdfDataflowDataType.String);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Precision", Precision, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Scale", Scale, default(int));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfDataflowColumnNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Object.Equals on boxed enum and int values compares by value, so two columns both
            // with Precision 18 match.
            return Equals(DataType, node.DataType)
                && Equals(Precision, node.Precision)
                && Equals(Scale, node.Scale);
        }
    }
}
