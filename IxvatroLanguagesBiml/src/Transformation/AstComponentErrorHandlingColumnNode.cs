/*
 * Describes how errors and truncation are handled for one named column of a dataflow component,
 * read from and written to a Column element with three attributes. ColumnName is required, and
 * both dispositions start as FailComponent. Validate enforces the requirement from the set count
 * of ColumnName. MergeFrom copies that count along with the values, so a merged node meets the
 * ColumnName requirement exactly when its source did. The Biml and JSON writers pair each
 * disposition with FailComponent as its default, the same value the fields start with.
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
    public partial class AstComponentErrorHandlingColumnNode : AstNode
    {
        private string _columnName;
        private int _columnNameSetCount;
        /// <summary>
        /// Starting at FailComponent matches the default passed to both writers. A node that never
        /// sets this value is therefore written the same as one explicitly set to FailComponent.
        /// </summary>
        private ErrorRowDisposition _errorRowDisposition = ErrorRowDisposition.FailComponent;
        private int _errorRowDispositionSetCount;
        private TruncationRowDisposition _truncationRowDisposition = TruncationRowDisposition.FailComponent;
        private int _truncationRowDispositionSetCount;

        public AstComponentErrorHandlingColumnNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("ColumnName", PropertyRole.Definition, SchemaType.Attribute, true)]
        public string ColumnName
        {
            get { return _columnName; }
            set { SetValue(ref _columnName, value, "ColumnName", ref _columnNameSetCount); }
        }

        [AstXNameBinding("ErrorRowDisposition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ErrorRowDisposition ErrorRowDisposition
        {
            get { return _errorRowDisposition; }
            set { SetValue(ref _errorRowDisposition, value, "ErrorRowDisposition", ref _errorRowDispositionSetCount); }
        }

        [AstXNameBinding("TruncationRowDisposition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TruncationRowDisposition TruncationRowDisposition
        {
            get { return _truncationRowDisposition; }
            set { SetValue(ref _truncationRowDisposition, value, "TruncationRowDisposition", ref _truncationRowDispositionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstComponentErrorHandlingColumnNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Column";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each known attribute returns after it is parsed, so only unknown names reach
            // base.ParseAttribute. The two dispositions are parsed as their enum types.
            if (attribute.Name == "ColumnName")
            {
                ParseAttributeValue<string>(attribute, "ColumnName", value => ColumnName = value);
                return;
            }

            if (attribute.Name == "ErrorRowDisposition")
            {
                ParseAttributeValue<ErrorRowDisposition>(attribute, "ErrorRowDisposition", value => ErrorRowDisposition = value);
                return;
            }

            if (attribute.Name == "TruncationRowDisposition")
            {
                ParseAttributeValue<TruncationRowDisposition>(attribute, "TruncationRowDisposition", value => TruncationRowDisposition = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ColumnName", ColumnName, null);
            // The defaults given here (null, FailComponent, FailComponent) match the field
            // initialisers. Changing a field's starting value means updating this call and the
            // JSON writer to match.
            EmitAttribute(builder, "ErrorRowDisposition", ErrorRowDisposition, ErrorRowDisposition.FailComponent);
            EmitAttribute(builder, "TruncationRowDisposition", TruncationRowDisposition, TruncationRowDisposition.FailComponent);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // The check uses _columnNameSetCount, not whether ColumnName is null. A node whose
            // count is still 0 gets a required report for ColumnName, however its other properties
            // are set.
            if (_columnNameSetCount < 1)
            {
                ReportRequired(validationReporter, "ColumnName");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstComponentErrorHandlingColumnNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The base has already copied its data before this type check can reject the target.
            var result = targetItem as AstComponentErrorHandlingColumnNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // All three values are copied through their setters. Unlike MergeFrom, no set count is
            // copied directly.
            result.ColumnName = ColumnName;
            result.ErrorRowDisposition = ErrorRowDisposition;
            result.TruncationRowDisposition = TruncationRowDisposition;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstComponentErrorHandlingColumnNode)frameworkItem;
            ColumnName = node.ColumnName;
            // Overwrites whatever count the line before left with the source's count. Example: the
            // source never set ColumnName (count 0); after the merge this node's count is 0 again,
            // so Validate reports ColumnName as required, as it would for the source. Only the
            // ColumnName count is copied; the disposition counts are left as the setters leave
            // them.
            _columnNameSetCount = node._columnNameSetCount;
            ErrorRowDisposition = node.ErrorRowDisposition;
            TruncationRowDisposition = node.TruncationRowDisposition;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ColumnName", ColumnName);
            EmitAttributeXml(propertyName, "ErrorRowDisposition", ErrorRowDisposition);
            EmitAttributeXml(propertyName, "TruncationRowDisposition", TruncationRowDisposition);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ColumnName":
                    return ColumnName;
                case "ErrorRowDisposition":
                    return ErrorRowDisposition;
                case "TruncationRowDisposition":
                    return TruncationRowDisposition;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ColumnName", ColumnName, null);
            // Each disposition is passed with FailComponent as its default, matching the field
            // initialisers and the Biml writer, together with includeDefaultValues.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ErrorRowDisposition", ErrorRowDisposition, ErrorRowDisposition.FailComponent);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TruncationRowDisposition", TruncationRowDisposition, TruncationRowDisposition.FailComponent);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstComponentErrorHandlingColumnNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // All three values are compared with object.Equals, so ColumnName is compared as an
            // ordinal, case-sensitive string.
            return Equals(ColumnName, node.ColumnName)
                && Equals(ErrorRowDisposition, node.ErrorRowDisposition)
                && Equals(TruncationRowDisposition, node.TruncationRowDisposition);
        }
    }
}
