/*
 * Represents a text format node with nine optional attributes: six strings (ColumnDelimiter,
 * RowDelimiter, EscapeChar, QuoteChar, NullValue, Encoding), the booleans FirstRowAsHeader and
 * TreatEmptyAsNull, and the integer SkipLineCount. Values enter through ParseAttribute, which
 * converts each one to its declared type, or through the setters. They leave through Biml text,
 * per-property XML, JSON and GetPropertyValue. Every serializer lists the nine members in the same
 * order, after the base class's own output. DuplicateHusk and DuplicateInto copy a node in two
 * steps, while MergeFrom overwrites all nine values from another node of this type.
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
    public partial class AstAdfTextFormatNode : AstAdfFormatBaseNode
    {
        /// <summary>
        /// Each value has a counter passed by reference to SetValue, the same pattern whose
        /// counters the schema mapping node's Validate reads to detect a never-set attribute.
        /// </summary>
        private string _columnDelimiter;
        private int _columnDelimiterSetCount;
        private string _rowDelimiter;
        private int _rowDelimiterSetCount;
        private string _escapeChar;
        private int _escapeCharSetCount;
        private string _quoteChar;
        private int _quoteCharSetCount;
        private string _nullValue;
        private int _nullValueSetCount;
        private string _encoding;
        private int _encodingSetCount;
        /// <summary>
        /// A bool or int cannot be null, so an unset FirstRowAsHeader holds false and an unset
        /// SkipLineCount holds 0, just like an explicit false or 0; the value alone can't tell
        /// these cases apart.
        /// </summary>
        private bool _firstRowAsHeader;
        private int _firstRowAsHeaderSetCount;
        private int _skipLineCount;
        private int _skipLineCountSetCount;
        private bool _treatEmptyAsNull;
        private int _treatEmptyAsNullSetCount;

        /// <summary>
        /// Adds no setup beyond the base constructor; every field starts at its type's default
        /// until a setter runs.
        /// </summary>
        public AstAdfTextFormatNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// None of the nine bindings is required: each passes false as its last argument, and the
        /// class adds no validation.
        /// </summary>
        [AstXNameBinding("ColumnDelimiter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ColumnDelimiter
        {
            get { return _columnDelimiter; }
            set { SetValue(ref _columnDelimiter, value, "ColumnDelimiter", ref _columnDelimiterSetCount); }
        }

        [AstXNameBinding("RowDelimiter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string RowDelimiter
        {
            get { return _rowDelimiter; }
            set { SetValue(ref _rowDelimiter, value, "RowDelimiter", ref _rowDelimiterSetCount); }
        }

        [AstXNameBinding("EscapeChar", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string EscapeChar
        {
            get { return _escapeChar; }
            set { SetValue(ref _escapeChar, value, "EscapeChar", ref _escapeCharSetCount); }
        }

        [AstXNameBinding("QuoteChar", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string QuoteChar
        {
            get { return _quoteChar; }
            set { SetValue(ref _quoteChar, value, "QuoteChar", ref _quoteCharSetCount); }
        }

        [AstXNameBinding("NullValue", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string NullValue
        {
            get { return _nullValue; }
            set { SetValue(ref _nullValue, value, "NullValue", ref _nullValueSetCount); }
        }

        [AstXNameBinding("Encoding", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Encoding
        {
            get { return _encoding; }
            set { SetValue(ref _encoding, value, "Encoding", ref _encodingSetCount); }
        }

        [AstXNameBinding("FirstRowAsHeader", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool FirstRowAsHeader
        {
            get { return _firstRowAsHeader; }
            set { SetValue(ref _firstRowAsHeader, value, "FirstRowAsHeader", ref _firstRowAsHeaderSetCount); }
        }

        [AstXNameBinding("SkipLineCount", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int SkipLineCount
        {
            get { return _skipLineCount; }
            set { SetValue(ref _skipLineCount, value, "SkipLineCount", ref _skipLineCountSetCount); }
        }

        [AstXNameBinding("TreatEmptyAsNull", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool TreatEmptyAsNull
        {
            get { return _treatEmptyAsNull; }
            set { SetValue(ref _treatEmptyAsNull, value, "TreatEmptyAsNull", ref _treatEmptyAsNullSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base static of the same name rather than overriding it.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfTextFormatNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "TextFormat";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Checked in declaration order, and the first match parses and returns.
            // ParseAttributeValue is given the target type, so FirstRowAsHeader and
            // TreatEmptyAsNull are read as bool and SkipLineCount as int. Each name is compared as
            // an XName with no namespace.
            if (attribute.Name == "ColumnDelimiter")
            {
                ParseAttributeValue<string>(attribute, "ColumnDelimiter", value => ColumnDelimiter = value);
                return;
            }

            if (attribute.Name == "RowDelimiter")
            {
                ParseAttributeValue<string>(attribute, "RowDelimiter", value => RowDelimiter = value);
                return;
            }

            if (attribute.Name == "EscapeChar")
            {
                ParseAttributeValue<string>(attribute, "EscapeChar", value => EscapeChar = value);
                return;
            }

            if (attribute.Name == "QuoteChar")
            {
                ParseAttributeValue<string>(attribute, "QuoteChar", value => QuoteChar = value);
                return;
            }

            if (attribute.Name == "NullValue")
            {
                ParseAttributeValue<string>(attribute, "NullValue", value => NullValue = value);
                return;
            }

            if (attribute.Name == "Encoding")
            {
                ParseAttributeValue<string>(attribute, "Encoding", value => Encoding = value);
                return;
            }

            if (attribute.Name == "FirstRowAsHeader")
            {
                ParseAttributeValue<bool>(attribute, "FirstRowAsHeader", value => FirstRowAsHeader = value);
                return;
            }

            if (attribute.Name == "SkipLineCount")
            {
                ParseAttributeValue<int>(attribute, "SkipLineCount", value => SkipLineCount = value);
                return;
            }

            if (attribute.Name == "TreatEmptyAsNull")
            {
                ParseAttributeValue<bool>(attribute, "TreatEmptyAsNull", value => TreatEmptyAsNull = value);
                return;
            }

            // Attributes with none of the nine names, namespaced ones included, go to the base
            // parser.
            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes come first, then the nine members in declaration order.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ColumnDelimiter", ColumnDelimiter, null);
            EmitAttribute(builder, "RowDelimiter", RowDelimiter, null);
            EmitAttribute(builder, "EscapeChar", EscapeChar, null);
            EmitAttribute(builder, "QuoteChar", QuoteChar, null);
            EmitAttribute(builder, "NullValue", NullValue, null);
            EmitAttribute(builder, "Encoding", Encoding, null);
            // The last argument is each type's default: default(bool) is false and default(int) is
            // 0, matching the null given to each string.
            EmitAttribute(builder, "FirstRowAsHeader", FirstRowAsHeader, default(bool));
            EmitAttribute(builder, "SkipLineCount", SkipLineCount, default(int));
            EmitAttribute(builder, "TreatEmptyAsNull", TreatEmptyAsNull, default(bool));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // An empty node under parentItem that keeps only the XML mapping's names; the nine
            // values are filled in by DuplicateInto.
            return new AstAdfTextFormatNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a mismatched target has already
            // received the base values when ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfTextFormatNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // All nine are assigned through the target's setters in declaration order; the
            // counters are not copied directly.
            result.ColumnDelimiter = ColumnDelimiter;
            result.RowDelimiter = RowDelimiter;
            result.EscapeChar = EscapeChar;
            result.QuoteChar = QuoteChar;
            result.NullValue = NullValue;
            result.Encoding = Encoding;
            result.FirstRowAsHeader = FirstRowAsHeader;
            result.SkipLineCount = SkipLineCount;
            result.TreatEmptyAsNull = TreatEmptyAsNull;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a frameworkItem of another type throws InvalidCastException.
            // Unlike the schema mapping node's MergeFrom, no counters are copied, and every value
            // is taken from node even where node never set it: a source with SkipLineCount unset
            // still writes 0 here.
            var node = (AstAdfTextFormatNode)frameworkItem;
            ColumnDelimiter = node.ColumnDelimiter;
            RowDelimiter = node.RowDelimiter;
            EscapeChar = node.EscapeChar;
            QuoteChar = node.QuoteChar;
            NullValue = node.NullValue;
            Encoding = node.Encoding;
            FirstRowAsHeader = node.FirstRowAsHeader;
            SkipLineCount = node.SkipLineCount;
            TreatEmptyAsNull = node.TreatEmptyAsNull;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // propertyName is passed with every attribute, and index reaches only the base call.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ColumnDelimiter", ColumnDelimiter);
            EmitAttributeXml(propertyName, "RowDelimiter", RowDelimiter);
            EmitAttributeXml(propertyName, "EscapeChar", EscapeChar);
            EmitAttributeXml(propertyName, "QuoteChar", QuoteChar);
            EmitAttributeXml(propertyName, "NullValue", NullValue);
            EmitAttributeXml(propertyName, "Encoding", Encoding);
            EmitAttributeXml(propertyName, "FirstRowAsHeader", FirstRowAsHeader);
            EmitAttributeXml(propertyName, "SkipLineCount", SkipLineCount);
            EmitAttributeXml(propertyName, "TreatEmptyAsNull", TreatEmptyAsNull);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Value-type members come back boxed as object, so SkipLineCount 2 returns a boxed int
            // 2; unmatched names go to the base.
            switch (propertyName)
            {
                case "ColumnDelimiter":
                    return ColumnDelimiter;
                case "RowDelimiter":
                    return RowDelimiter;
                case "EscapeChar":
                    return EscapeChar;
                case "QuoteChar":
                    return QuoteChar;
                case "NullValue":
                    return NullValue;
                case "Encoding":
                    return Encoding;
                case "FirstRowAsHeader":
                    return FirstRowAsHeader;
                case "SkipLineCount":
                    return SkipLineCount;
                case "TreatEmptyAsNull":
                    return TreatEmptyAsNull;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through the base and all nine appends, so
            // each append sees the state the previous one left; the defaults given match
            // GetBimlAttributeFragment.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ColumnDelimiter", ColumnDelimiter, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RowDelimiter", RowDelimiter, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EscapeChar", EscapeChar, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "QuoteChar", QuoteChar, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "NullValue", NullValue, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Encoding", Encoding, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FirstRowAsHeader", FirstRowAsHeader, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SkipLineCount", SkipLineCount, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TreatEmptyAsNull", TreatEmptyAsNull, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null or another type before comparing any field.
            var node = value as AstAdfTextFormatNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The && chain stops at the first mismatch. Static Equals compares the boxed bools and
            // ints by value and treats two null strings as equal.
            return Equals(ColumnDelimiter, node.ColumnDelimiter)
                && Equals(RowDelimiter, node.RowDelimiter)
                && Equals(EscapeChar, node.EscapeChar)
                && Equals(QuoteChar, node.QuoteChar)
                && Equals(NullValue, node.NullValue)
                && Equals(Encoding, node.Encoding)
                && Equals(FirstRowAsHeader, node.FirstRowAsHeader)
                && Equals(SkipLineCount, node.SkipLineCount)
                && Equals(TreatEmptyAsNull, node.TreatEmptyAsNull);
        }
    }
}
