/*
 * Holds the settings for one column of a DQS cleansing node, one entry of AstDqsCleansingNode's
 * Columns collection: a required ColumnName, an optional Domain, and optional aliases for the
 * source column and for the output, confidence, reason and status columns. All seven properties
 * are string attributes. Biml parsing and emission, per-property XML emission, lookup by name,
 * JSON output, duplication, merging and structural comparison each handle them in declaration
 * order alongside the base class. Validate reports ColumnName as required when its set counter
 * shows the setter never ran.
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
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstDqsCleansingColumnMappingNode : AstNode
    {
        /// <summary>
        /// Each property has a backing field and a counter, and its setter passes both by ref to
        /// SetValue; Validate reads _columnNameSetCount below 1 as ColumnName never having been
        /// set.
        /// </summary>
        private string _columnName;
        private int _columnNameSetCount;
        private string _domain;
        private int _domainSetCount;
        private string _sourceAlias;
        private int _sourceAliasSetCount;
        private string _outputAlias;
        private int _outputAliasSetCount;
        private string _confidenceAlias;
        private int _confidenceAliasSetCount;
        private string _reasonAlias;
        private int _reasonAliasSetCount;
        private string _statusAlias;
        private int _statusAliasSetCount;

        /// <summary>
        /// The constructor assigns nothing, so all seven strings start null and every counter
        /// starts at zero, which Validate reports as a missing ColumnName.
        /// </summary>
        public AstDqsCleansingColumnMappingNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("ColumnName", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string ColumnName
        {
            get { return _columnName; }
            set { SetValue(ref _columnName, value, "ColumnName", ref _columnNameSetCount); }
        }

        [AstXNameBinding("Domain", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Domain
        {
            get { return _domain; }
            set { SetValue(ref _domain, value, "Domain", ref _domainSetCount); }
        }

        [AstXNameBinding("SourceAlias", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SourceAlias
        {
            get { return _sourceAlias; }
            set { SetValue(ref _sourceAlias, value, "SourceAlias", ref _sourceAliasSetCount); }
        }

        [AstXNameBinding("OutputAlias", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string OutputAlias
        {
            get { return _outputAlias; }
            set { SetValue(ref _outputAlias, value, "OutputAlias", ref _outputAliasSetCount); }
        }

        [AstXNameBinding("ConfidenceAlias", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ConfidenceAlias
        {
            get { return _confidenceAlias; }
            set { SetValue(ref _confidenceAlias, value, "ConfidenceAlias", ref _confidenceAliasSetCount); }
        }

        [AstXNameBinding("ReasonAlias", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ReasonAlias
        {
            get { return _reasonAlias; }
            set { SetValue(ref _reasonAlias, value, "ReasonAlias", ref _reasonAliasSetCount); }
        }

        [AstXNameBinding("StatusAlias", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string StatusAlias
        {
            get { return _statusAlias; }
            set { SetValue(ref _statusAlias, value, "StatusAlias", ref _statusAliasSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDqsCleansingColumnMappingNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // This element name matches the one AstDqsCleansingNode.ParseChild accepts inside its
            // Columns element.
            return "DqsCleansingColumnMapping";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Attribute names compare as XName values built from bare strings, so only attributes
            // without a namespace match; anything unmatched, including unknown names, falls
            // through to base.ParseAttribute.
            if (attribute.Name == "ColumnName")
            {
                // Each match assigns through the property setter, which hands the set counter to
                // SetValue, so a parsed ColumnName feeds the counter Validate checks.
                ParseAttributeValue<string>(attribute, "ColumnName", value => ColumnName = value);
                return;
            }

            if (attribute.Name == "Domain")
            {
                ParseAttributeValue<string>(attribute, "Domain", value => Domain = value);
                return;
            }

            if (attribute.Name == "SourceAlias")
            {
                ParseAttributeValue<string>(attribute, "SourceAlias", value => SourceAlias = value);
                return;
            }

            if (attribute.Name == "OutputAlias")
            {
                ParseAttributeValue<string>(attribute, "OutputAlias", value => OutputAlias = value);
                return;
            }

            if (attribute.Name == "ConfidenceAlias")
            {
                ParseAttributeValue<string>(attribute, "ConfidenceAlias", value => ConfidenceAlias = value);
                return;
            }

            if (attribute.Name == "ReasonAlias")
            {
                ParseAttributeValue<string>(attribute, "ReasonAlias", value => ReasonAlias = value);
                return;
            }

            if (attribute.Name == "StatusAlias")
            {
                ParseAttributeValue<string>(attribute, "StatusAlias", value => StatusAlias = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Attributes are written after the base's, in declaration order, each with null passed
            // as its default value.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ColumnName", ColumnName, null);
            EmitAttribute(builder, "Domain", Domain, null);
            EmitAttribute(builder, "SourceAlias", SourceAlias, null);
            EmitAttribute(builder, "OutputAlias", OutputAlias, null);
            EmitAttribute(builder, "ConfidenceAlias", ConfidenceAlias, null);
            EmitAttribute(builder, "ReasonAlias", ReasonAlias, null);
            EmitAttribute(builder, "StatusAlias", StatusAlias, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // The check reads the set counter rather than ColumnName itself, so the result depends
            // on whether the setter has run, not on the stored string.
            if (_columnNameSetCount < 1)
            {
                ReportRequired(validationReporter, "ColumnName");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Produces an empty node of the same type under parentItem that carries only the XML
            // mapping's property and element names; DuplicateInto is what copies the seven
            // property values.
            return new AstDqsCleansingColumnMappingNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The base copy runs before this type check, and a target of another type raises
            // ArgumentException.
            var result = targetItem as AstDqsCleansingColumnMappingNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // These are plain string assignments through the setters; the mapping has no children
            // or references, so duplicateMapping is only handed to the base.
            result.ColumnName = ColumnName;
            result.Domain = Domain;
            result.SourceAlias = SourceAlias;
            result.OutputAlias = OutputAlias;
            result.ConfidenceAlias = ConfidenceAlias;
            result.ReasonAlias = ReasonAlias;
            result.StatusAlias = StatusAlias;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a frameworkItem of another type throws
            // InvalidCastException.
            var node = (AstDqsCleansingColumnMappingNode)frameworkItem;
            ColumnName = node.ColumnName;
            // The setter above receives _columnNameSetCount by ref, so the source's count is
            // copied afterwards. It is the only counter carried over, and it keeps Validate's
            // required check in step with the source node.
            _columnNameSetCount = node._columnNameSetCount;
            Domain = node.Domain;
            SourceAlias = node.SourceAlias;
            OutputAlias = node.OutputAlias;
            ConfidenceAlias = node.ConfidenceAlias;
            ReasonAlias = node.ReasonAlias;
            StatusAlias = node.StatusAlias;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // propertyName is forwarded to every EmitAttributeXml together with that attribute's
            // own name; index is used only by the base call.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ColumnName", ColumnName);
            EmitAttributeXml(propertyName, "Domain", Domain);
            EmitAttributeXml(propertyName, "SourceAlias", SourceAlias);
            EmitAttributeXml(propertyName, "OutputAlias", OutputAlias);
            EmitAttributeXml(propertyName, "ConfidenceAlias", ConfidenceAlias);
            EmitAttributeXml(propertyName, "ReasonAlias", ReasonAlias);
            EmitAttributeXml(propertyName, "StatusAlias", StatusAlias);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The switch matches exact, case-sensitive property names; any other name, including
            // the Rendered alias properties, goes to base.GetPropertyValue.
            switch (propertyName)
            {
                case "ColumnName":
                    return ColumnName;
                case "Domain":
                    return Domain;
                case "SourceAlias":
                    return SourceAlias;
                case "OutputAlias":
                    return OutputAlias;
                case "ConfidenceAlias":
                    return ConfidenceAlias;
                case "ReasonAlias":
                    return ReasonAlias;
                case "StatusAlias":
                    return StatusAlias;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is threaded by ref through the base call and each
            // AppendJsonValue in turn, so each call receives the value left by the one before it.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Properties are appended in declaration order, each with null as its default value.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ColumnName", ColumnName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Domain", Domain, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceAlias", SourceAlias, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "OutputAlias", OutputAlias, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ConfidenceAlias", ConfidenceAlias, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ReasonAlias", ReasonAlias, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "StatusAlias", StatusAlias, null);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstDqsCleansingColumnMappingNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Static object.Equals on strings is an ordinal, case-sensitive comparison that treats
            // two nulls as equal. So ColumnName "City" differs from "city", and a null OutputAlias
            // differs from an empty one even though both render the same RenderedOutputAlias,
            // "City_Output".
            return Equals(ColumnName, node.ColumnName)
                && Equals(Domain, node.Domain)
                && Equals(SourceAlias, node.SourceAlias)
                && Equals(OutputAlias, node.OutputAlias)
                && Equals(ConfidenceAlias, node.ConfidenceAlias)
                && Equals(ReasonAlias, node.ReasonAlias)
                && Equals(StatusAlias, node.StatusAlias);
        }
    }
}
