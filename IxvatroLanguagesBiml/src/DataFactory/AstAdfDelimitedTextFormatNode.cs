/*
 * Describes a delimited-text format (element "DelimitedTextFormat") with two optional settings: a
 * ColumnDelimiter string and a FirstRowAsHeader flag. Both are plain attribute values parsed
 * directly into properties, so there is no binding or validation step. Each override calls the
 * base before handling the two values, always in the same order: ColumnDelimiter first, then
 * FirstRowAsHeader. Unset, the delimiter is null and the header flag is false, and those are the
 * defaults passed to attribute and JSON output.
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
    public partial class AstAdfDelimitedTextFormatNode : AstAdfFormatBaseNode
    {
        /// <summary>
        /// Delimiter text as read from markup; null until set, and no length or content is checked
        /// here.
        /// </summary>
        private string _columnDelimiter;
        /// <summary>
        /// Set counter passed by reference to SetValue for the delimiter.
        /// </summary>
        private int _columnDelimiterSetCount;
        /// <summary>
        /// Header flag; false until set.
        /// </summary>
        private bool _firstRowAsHeader;
        /// <summary>
        /// Set counter passed by reference to SetValue for the header flag.
        /// </summary>
        private int _firstRowAsHeaderSetCount;

        public AstAdfDelimitedTextFormatNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        [AstXNameBinding("ColumnDelimiter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ColumnDelimiter
        {
            get { return _columnDelimiter; }
            set { SetValue(ref _columnDelimiter, value, "ColumnDelimiter", ref _columnDelimiterSetCount); }
        }

        [AstXNameBinding("FirstRowAsHeader", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool FirstRowAsHeader
        {
            get { return _firstRowAsHeader; }
            set { SetValue(ref _firstRowAsHeader, value, "FirstRowAsHeader", ref _firstRowAsHeaderSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfDelimitedTextFormatNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // This element name, rather than the class name, is what markup uses for this node.
            return "DelimitedTextFormat";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ColumnDelimiter")
            {
                // The delimiter is passed to ParseAttributeValue<string> and stored through the
                // setter; returning stops the attribute from also reaching the next check or the
                // base.
                ParseAttributeValue<string>(attribute, "ColumnDelimiter", value => ColumnDelimiter = value);
                return;
            }

            if (attribute.Name == "FirstRowAsHeader")
            {
                // Parsed as bool and assigned through the setter in the same way.
                ParseAttributeValue<bool>(attribute, "FirstRowAsHeader", value => FirstRowAsHeader = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The delimiter is given null as its default and the header flag is given false, after
            // all base attributes have been written.
            EmitAttribute(builder, "ColumnDelimiter", ColumnDelimiter, null);
            EmitAttribute(builder, "FirstRowAsHeader", FirstRowAsHeader, default(bool));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The nested initializer sets PropertyName and XmlElementName on the new node's
            // existing XmlMapping; the two format settings are copied later by DuplicateInto.
            return new AstAdfDelimitedTextFormatNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // The base copy runs before this check, so a wrong target type has already received
            // base state when the ArgumentException is thrown.
            var result = targetItem as AstAdfDelimitedTextFormatNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Strings are immutable, so sharing the same delimiter instance between original and
            // copy is harmless.
            result.ColumnDelimiter = ColumnDelimiter;
            result.FirstRowAsHeader = FirstRowAsHeader;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // An item of another type fails this cast with InvalidCastException after the base
            // merge; both settings are otherwise overwritten from the source, including a null
            // delimiter.
            var node = (AstAdfDelimitedTextFormatNode)frameworkItem;
            ColumnDelimiter = node.ColumnDelimiter;
            FirstRowAsHeader = node.FirstRowAsHeader;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Each emit call receives the requested name alongside its own property name, one per
            // setting, after the base has emitted.
            EmitAttributeXml(propertyName, "ColumnDelimiter", ColumnDelimiter);
            EmitAttributeXml(propertyName, "FirstRowAsHeader", FirstRowAsHeader);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ColumnDelimiter":
                    return ColumnDelimiter;
                case "FirstRowAsHeader":
                    return FirstRowAsHeader;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The comma flag is threaded by reference through the base and both appends, so each
            // entry follows the previous one; the default for the delimiter is null and for the
            // header flag is false.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ColumnDelimiter", ColumnDelimiter, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FirstRowAsHeader", FirstRowAsHeader, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfDelimitedTextFormatNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // object.Equals treats two null delimiters as equal and otherwise compares string
            // values, so "," matches "," but null does not match ","; the flags are then compared
            // as boxed bools.
            return Equals(ColumnDelimiter, node.ColumnDelimiter)
                && Equals(FirstRowAsHeader, node.FirstRowAsHeader);
        }
    }
}
