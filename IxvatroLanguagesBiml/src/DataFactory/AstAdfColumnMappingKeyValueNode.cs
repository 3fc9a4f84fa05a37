/*
 * Models one column mapping pair: a source column name and a sink column name, each carried as an
 * attribute. Values come in through ParseAttribute or the setters and go out through
 * GetBimlAttributeFragment, EmitXmlForProperty and GetJson. DuplicateInto and MergeFrom copy them
 * to other nodes. Each property has a set counter that is passed by reference to SetValue along
 * with its field, and Validate reads those counters rather than the values to decide whether a
 * required attribute was given.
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
    public partial class AstAdfColumnMappingKeyValueNode : AstAdfDataflowComponentColumnBaseNode
    {
        private string _sourceColumn;
        /// <summary>
        /// This counter is handed to SetValue with _sourceColumn. Validate treats a value below 1
        /// as the attribute never having been set, and MergeFrom copies it from the merged node.
        /// </summary>
        private int _sourceColumnSetCount;
        private string _sinkColumn;
        private int _sinkColumnSetCount;

        public AstAdfColumnMappingKeyValueNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The final true marks the attribute as required in the binding; Validate enforces this
        /// for both columns through the set counters.
        /// </summary>
        [AstXNameBinding("SourceColumn", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string SourceColumn
        {
            get { return _sourceColumn; }
            set { SetValue(ref _sourceColumn, value, "SourceColumn", ref _sourceColumnSetCount); }
        }

        [AstXNameBinding("SinkColumn", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string SinkColumn
        {
            get { return _sinkColumn; }
            set { SetValue(ref _sinkColumn, value, "SinkColumn", ref _sinkColumnSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfColumnMappingKeyValueNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "ColumnMapping";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Attribute names are matched one at a time. A match parses the raw text as a string,
            // assigns it through the setter and returns, so base parsing never sees it. Any other
            // attribute falls through to the base class.
            if (attribute.Name == "SourceColumn")
            {
                ParseAttributeValue<string>(attribute, "SourceColumn", value => SourceColumn = value);
                return;
            }

            if (attribute.Name == "SinkColumn")
            {
                ParseAttributeValue<string>(attribute, "SinkColumn", value => SinkColumn = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, so these two follow them in the order
            // SourceColumn, SinkColumn.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "SourceColumn", SourceColumn, null);
            EmitAttribute(builder, "SinkColumn", SinkColumn, null);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // This checks the counter, not the value, so whether a column counts as given depends
            // on what SetValue recorded, not on whether SourceColumn is currently null.
            if (_sourceColumnSetCount < 1)
            {
                ReportRequired(validationReporter, "SourceColumn");
            }
            if (_sinkColumnSetCount < 1)
            {
                ReportRequired(validationReporter, "SinkColumn");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty node of the same type under parentItem. Only the XmlMapping property
            // and element names are carried over; the column values are left unset.
            return new AstAdfColumnMappingKeyValueNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A target of any other type makes the as cast yield null, which throws
            // ArgumentException.
            var result = targetItem as AstAdfColumnMappingKeyValueNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Values are copied through the setters, so the target's set counters are left to
            // SetValue instead of being copied directly as MergeFrom does.
            result.SourceColumn = SourceColumn;
            result.SinkColumn = SinkColumn;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so merging from a node of another type throws
            // InvalidCastException rather than the ArgumentException that DuplicateInto raises.
            var node = (AstAdfColumnMappingKeyValueNode)frameworkItem;
            SourceColumn = node.SourceColumn;
            // Each counter is overwritten after its setter call. This makes the merged node's
            // required-check state equal to the source node's, whatever SetValue recorded during
            // the assignment.
            _sourceColumnSetCount = node._sourceColumnSetCount;
            SinkColumn = node.SinkColumn;
            _sinkColumnSetCount = node._sinkColumnSetCount;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "SourceColumn", SourceColumn);
            EmitAttributeXml(propertyName, "SinkColumn", SinkColumn);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // The string switch is case-sensitive, so "sourceColumn" does not match and falls
            // through to the base lookup.
            switch (propertyName)
            {
                case "SourceColumn":
                    return SourceColumn;
                case "SinkColumn":
                    return SinkColumn;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through the base call and both appends,
            // so the comma state carries from one written property to the next.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SourceColumn", SourceColumn, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SinkColumn", SinkColumn, null);
        }

        public override bool StructureEquals(object value)
        {
            // A null value, or one of another type, returns false before the base comparison runs.
            var node = value as AstAdfColumnMappingKeyValueNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Static object.Equals treats two null columns as equal. Set counters are not
            // compared, so nodes that differ only in their counters are structurally equal.
            return Equals(SourceColumn, node.SourceColumn)
                && Equals(SinkColumn, node.SinkColumn);
        }
    }
}
