/*
 * Models one source-to-sink pair of a schema mapping as a node with two required string
 * attributes, SourceValue and SinkValue. Values come in through ParseAttribute from markup or
 * through the setters. They go out through Biml text, per-property XML, JSON and GetPropertyValue
 * lookups. Each property keeps a set counter beside its field, which Validate reads to report a
 * missing attribute and MergeFrom carries across. Copying takes two steps: DuplicateHusk makes an
 * empty node with the same XML mapping, and DuplicateInto writes both values into a target of this
 * type.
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
    public partial class AstAdfSchemaMappingKeyValueNode : AstNode
    {
        /// <summary>
        /// Each value sits beside a counter handed by reference to SetValue; Validate treats a
        /// counter below 1 as the attribute never having been set, so the check looks at the
        /// counter and not at whether the value is null.
        /// </summary>
        private string _sourceValue;
        private int _sourceValueSetCount;
        private string _sinkValue;
        private int _sinkValueSetCount;

        public AstAdfSchemaMappingKeyValueNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Both bindings pass true as their last argument, where the optional properties of the
        /// other nodes in this namespace pass false, and Validate reports each of these two as
        /// required.
        /// </summary>
        [AstXNameBinding("SourceValue", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string SourceValue
        {
            get { return _sourceValue; }
            set { SetValue(ref _sourceValue, value, "SourceValue", ref _sourceValueSetCount); }
        }

        [AstXNameBinding("SinkValue", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string SinkValue
        {
            get { return _sinkValue; }
            set { SetValue(ref _sinkValue, value, "SinkValue", ref _sinkValueSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfSchemaMappingKeyValueNode"; }
        }

        /// <summary>
        /// Returns the element name for this node, which is not the same as its class name.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "SchemaMapping";
        }

        /// <summary>
        /// Attribute names are compared against plain strings, which the implicit string-to-XName
        /// conversion turns into names with no namespace; a match sets the property and returns so
        /// the base never sees it, and every other name falls through to base.ParseAttribute.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "SourceValue")
            {
                ParseAttributeValue<string>(attribute, "SourceValue", value => SourceValue = value);
                return;
            }

            if (attribute.Name == "SinkValue")
            {
                ParseAttributeValue<string>(attribute, "SinkValue", value => SinkValue = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, then SourceValue and SinkValue in that order,
            // each with null as its default.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "SourceValue", SourceValue, null);
            EmitAttribute(builder, "SinkValue", SinkValue, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Example: a node parsed with SinkValue but no SourceValue never runs the SourceValue
            // setter, so _sourceValueSetCount stays 0 and only SourceValue is reported; the two
            // checks are independent, so a node with neither gets two reports.
            if (_sourceValueSetCount < 1)
            {
                ReportRequired(validationReporter, "SourceValue");
            }
            if (_sinkValueSetCount < 1)
            {
                ReportRequired(validationReporter, "SinkValue");
            }
        }

        /// <summary>
        /// Builds an empty node under parentItem that keeps only the XML mapping's property and
        /// element names; the values are left to DuplicateInto.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstAdfSchemaMappingKeyValueNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a mismatched target has already
            // received the base values when ArgumentException is thrown, but none of this class's.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfSchemaMappingKeyValueNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Values are assigned through the target's setters; the counters themselves are not
            // copied here, unlike in MergeFrom.
            result.SourceValue = SourceValue;
            result.SinkValue = SinkValue;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a frameworkItem of another type throws InvalidCastException after
            // the base merge has already run.
            var node = (AstAdfSchemaMappingKeyValueNode)frameworkItem;
            SourceValue = node.SourceValue;
            // Each counter is overwritten after its setter runs, so the merged node reports
            // SourceValue or SinkValue as required exactly when the source node would.
            _sourceValueSetCount = node._sourceValueSetCount;
            SinkValue = node.SinkValue;
            _sinkValueSetCount = node._sinkValueSetCount;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // propertyName is passed with each attribute, and index reaches only the base call.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "SourceValue", SourceValue);
            EmitAttributeXml(propertyName, "SinkValue", SinkValue);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Answers the two names this class owns and defers every other name, unknown ones
            // included, to the base.
            switch (propertyName)
            {
                case "SourceValue":
                    return SourceValue;
                case "SinkValue":
                    return SinkValue;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is threaded by reference through the base call and both appends,
            // so each append sees the state the one before it left.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceValue", SourceValue, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SinkValue", SinkValue, null);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null or any other type, then requires the base to match; static
            // Equals treats two null strings as equal, so two null SourceValues count as a match.
            var node = value as AstAdfSchemaMappingKeyValueNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(SourceValue, node.SourceValue)
                && Equals(SinkValue, node.SinkValue);
        }
    }
}
