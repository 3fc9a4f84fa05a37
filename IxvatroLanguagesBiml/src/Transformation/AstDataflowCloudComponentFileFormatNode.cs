/*
 * Holds the settings of a cloud dataflow component's file format as thirteen properties on an AST
 * node: delimiters, quote and escape characters, encoding, null and empty handling, header and
 * skipped lines, compression and file type. The overrides in this class carry those values through
 * every operation. ParseAttribute fills them from XML attributes. GetBimlAttributeFragment,
 * EmitXmlForProperty and GetJson write them out. DuplicateHusk followed by DuplicateInto clones a
 * node, MergeFrom overwrites one node's values with another's, and StructureEquals compares them.
 * Adding a property means adding it to each of these methods in the same pattern and order.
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
    public partial class AstDataflowCloudComponentFileFormatNode : AstNode
    {
        /// <summary>
        /// Each property has a backing field and a paired *SetCount integer. The setter passes both
        /// to SetValue by reference, together with the property name. No method in this class reads
        /// the counters directly.
        /// </summary>
        private string _columnDelimiter;
        private int _columnDelimiterSetCount;
        /// <summary>
        /// Enum fields start at their zero value. default(FlexibleFileCompressionCodec) is the
        /// value passed as the last argument in GetBimlAttributeFragment and GetJson, so that
        /// argument matches the field's starting value.
        /// </summary>
        private FlexibleFileCompressionCodec _compressionCodec;
        private int _compressionCodecSetCount;
        /// <summary>
        /// Int fields start at 0, matching the default(int) passed in the emit and JSON calls. If
        /// an initializer is added here, those arguments must change with it.
        /// </summary>
        private int _compressionLevel;
        private int _compressionLevelSetCount;
        private string _encoding;
        private int _encodingSetCount;
        private string _escapeChar;
        private int _escapeCharSetCount;
        private FlexibleFileType _fileType;
        private int _fileTypeSetCount;
        /// <summary>
        /// Bool fields start false, matching the default(bool) passed wherever these properties are
        /// emitted.
        /// </summary>
        private bool _firstRowAsHeader;
        private int _firstRowAsHeaderSetCount;
        private string _nullValue;
        private int _nullValueSetCount;
        private string _quoteChar;
        private int _quoteCharSetCount;
        private string _rowDelimiter;
        private int _rowDelimiterSetCount;
        private int _skipLineCount;
        private int _skipLineCountSetCount;
        private bool _treatEmptyAsNull;
        private int _treatEmptyAsNullSetCount;
        private bool _useCompression;
        private int _useCompressionSetCount;

        /// <summary>
        /// Only forwards the parent to AstNode. Every property therefore starts as a null string,
        /// zero int, false bool or zero-valued enum.
        /// </summary>
        public AstDataflowCloudComponentFileFormatNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Binds the property to a same-named XML attribute with the Definition role. The same
        /// literal name also appears in ParseAttribute, both emit methods, GetPropertyValue and
        /// GetJson, and all of them must change together.
        /// </summary>
        [AstXNameBinding("ColumnDelimiter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ColumnDelimiter
        {
            get { return _columnDelimiter; }
            // Writes go through SetValue rather than straight to the field. Parsing, DuplicateInto
            // and MergeFrom all assign through these setters, so every path shares that handling.
            set { SetValue(ref _columnDelimiter, value, "ColumnDelimiter", ref _columnDelimiterSetCount); }
        }

        [AstXNameBinding("CompressionCodec", PropertyRole.Definition, SchemaType.Attribute, false)]
        public FlexibleFileCompressionCodec CompressionCodec
        {
            get { return _compressionCodec; }
            set { SetValue(ref _compressionCodec, value, "CompressionCodec", ref _compressionCodecSetCount); }
        }

        [AstXNameBinding("CompressionLevel", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int CompressionLevel
        {
            get { return _compressionLevel; }
            set { SetValue(ref _compressionLevel, value, "CompressionLevel", ref _compressionLevelSetCount); }
        }

        [AstXNameBinding("Encoding", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Encoding
        {
            get { return _encoding; }
            set { SetValue(ref _encoding, value, "Encoding", ref _encodingSetCount); }
        }

        [AstXNameBinding("EscapeChar", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string EscapeChar
        {
            get { return _escapeChar; }
            set { SetValue(ref _escapeChar, value, "EscapeChar", ref _escapeCharSetCount); }
        }

        [AstXNameBinding("FileType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public FlexibleFileType FileType
        {
            get { return _fileType; }
            set { SetValue(ref _fileType, value, "FileType", ref _fileTypeSetCount); }
        }

        [AstXNameBinding("FirstRowAsHeader", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool FirstRowAsHeader
        {
            get { return _firstRowAsHeader; }
            set { SetValue(ref _firstRowAsHeader, value, "FirstRowAsHeader", ref _firstRowAsHeaderSetCount); }
        }

        [AstXNameBinding("NullValue", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string NullValue
        {
            get { return _nullValue; }
            set { SetValue(ref _nullValue, value, "NullValue", ref _nullValueSetCount); }
        }

        [AstXNameBinding("QuoteChar", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string QuoteChar
        {
            get { return _quoteChar; }
            set { SetValue(ref _quoteChar, value, "QuoteChar", ref _quoteCharSetCount); }
        }

        [AstXNameBinding("RowDelimiter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string RowDelimiter
        {
            get { return _rowDelimiter; }
            set { SetValue(ref _rowDelimiter, value, "RowDelimiter", ref _rowDelimiterSetCount); }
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

        [AstXNameBinding("UseCompression", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseCompression
        {
            get { return _useCompression; }
            set { SetValue(ref _useCompression, value, "UseCompression", ref _useCompressionSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base class's static member of the same name. Because it is
        /// static, the compile-time type chooses it, not the runtime node.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDataflowCloudComponentFileFormatNode"; }
        }

        /// <summary>
        /// The element name is the class name without the Ast prefix and Node suffix. Renaming the
        /// class therefore does not change the markup.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "DataflowCloudComponentFileFormat";
        }

        /// <summary>
        /// Tests the attribute name against each property in turn; a match parses the value,
        /// assigns it through the setter and returns, so base.ParseAttribute never sees an
        /// attribute already handled here. Example: an attribute named SkipLineCount fails ten
        /// checks, matches the eleventh, and is parsed as an int.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The string converts implicitly to an XName with no namespace, so only attributes
            // without a namespace match these checks.
            if (attribute.Name == "ColumnDelimiter")
            {
                ParseAttributeValue<string>(attribute, "ColumnDelimiter", value => ColumnDelimiter = value);
                return;
            }

            if (attribute.Name == "CompressionCodec")
            {
                ParseAttributeValue<FlexibleFileCompressionCodec>(attribute, "CompressionCodec", value => CompressionCodec = value);
                return;
            }

            if (attribute.Name == "CompressionLevel")
            {
                ParseAttributeValue<int>(attribute, "CompressionLevel", value => CompressionLevel = value);
                return;
            }

            if (attribute.Name == "Encoding")
            {
                ParseAttributeValue<string>(attribute, "Encoding", value => Encoding = value);
                return;
            }

            if (attribute.Name == "EscapeChar")
            {
                ParseAttributeValue<string>(attribute, "EscapeChar", value => EscapeChar = value);
                return;
            }

            if (attribute.Name == "FileType")
            {
                ParseAttributeValue<FlexibleFileType>(attribute, "FileType", value => FileType = value);
                return;
            }

            if (attribute.Name == "FirstRowAsHeader")
            {
                ParseAttributeValue<bool>(attribute, "FirstRowAsHeader", value => FirstRowAsHeader = value);
                return;
            }

            if (attribute.Name == "NullValue")
            {
                ParseAttributeValue<string>(attribute, "NullValue", value => NullValue = value);
                return;
            }

            if (attribute.Name == "QuoteChar")
            {
                ParseAttributeValue<string>(attribute, "QuoteChar", value => QuoteChar = value);
                return;
            }

            if (attribute.Name == "RowDelimiter")
            {
                ParseAttributeValue<string>(attribute, "RowDelimiter", value => RowDelimiter = value);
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

            if (attribute.Name == "UseCompression")
            {
                ParseAttributeValue<bool>(attribute, "UseCompression", value => UseCompression = value);
                return;
            }

            // Reached only when none of the thirteen names matched, so inherited attributes are
            // parsed by the base class.
            base.ParseAttribute(attribute, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Inherited attributes are written first. The order of the calls below then fixes the
            // order of these attributes in the output. Each call's last argument is the property's
            // starting value: null for strings, default for enums, ints and bools.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ColumnDelimiter", ColumnDelimiter, null);
            EmitAttribute(builder, "CompressionCodec", CompressionCodec, default(FlexibleFileCompressionCodec));
            EmitAttribute(builder, "CompressionLevel", CompressionLevel, default(int));
            EmitAttribute(builder, "Encoding", Encoding, null);
            EmitAttribute(builder, "EscapeChar", EscapeChar, null);
            EmitAttribute(builder, "FileType", FileType, default(FlexibleFileType));
            EmitAttribute(builder, "FirstRowAsHeader", FirstRowAsHeader, default(bool));
            EmitAttribute(builder, "NullValue", NullValue, null);
            EmitAttribute(builder, "QuoteChar", QuoteChar, null);
            EmitAttribute(builder, "RowDelimiter", RowDelimiter, null);
            EmitAttribute(builder, "SkipLineCount", SkipLineCount, default(int));
            EmitAttribute(builder, "TreatEmptyAsNull", TreatEmptyAsNull, default(bool));
            EmitAttribute(builder, "UseCompression", UseCompression, default(bool));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of the same type under the given parent and copies only the
            // mapping names. The nested initializer sets PropertyName and XmlElementName on the
            // new node's existing XmlMapping object instead of replacing it. Property values stay
            // at their defaults until DuplicateInto fills them.
            return new AstDataflowCloudComponentFileFormatNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Inherited state is copied first. This class then copies only its own thirteen
            // properties.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDataflowCloudComponentFileFormatNode;
            // The as cast yields null for a target that is neither this type nor a subclass, and
            // that case is reported as an ArgumentException.
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Values are assigned through the target's setters, so each goes through SetValue on
            // the target. Strings are immutable and the other values are value types, so the two
            // nodes hold no shared mutable state afterwards.
            result.ColumnDelimiter = ColumnDelimiter;
            result.CompressionCodec = CompressionCodec;
            result.CompressionLevel = CompressionLevel;
            result.Encoding = Encoding;
            result.EscapeChar = EscapeChar;
            result.FileType = FileType;
            result.FirstRowAsHeader = FirstRowAsHeader;
            result.NullValue = NullValue;
            result.QuoteChar = QuoteChar;
            result.RowDelimiter = RowDelimiter;
            result.SkipLineCount = SkipLineCount;
            result.TreatEmptyAsNull = TreatEmptyAsNull;
            result.UseCompression = UseCompression;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so a node of another type raises InvalidCastException here,
            // not an ArgumentException as in DuplicateInto. Every value is copied unconditionally,
            // defaults included. Example: a source whose NullValue is null replaces a non-null
            // NullValue on this node.
            var node = (AstDataflowCloudComponentFileFormatNode)frameworkItem;
            ColumnDelimiter = node.ColumnDelimiter;
            CompressionCodec = node.CompressionCodec;
            CompressionLevel = node.CompressionLevel;
            Encoding = node.Encoding;
            EscapeChar = node.EscapeChar;
            FileType = node.FileType;
            FirstRowAsHeader = node.FirstRowAsHeader;
            NullValue = node.NullValue;
            QuoteChar = node.QuoteChar;
            RowDelimiter = node.RowDelimiter;
            SkipLineCount = node.SkipLineCount;
            TreatEmptyAsNull = node.TreatEmptyAsNull;
            UseCompression = node.UseCompression;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Every call receives both the requested propertyName and its own name, so
            // EmitAttributeXml is called for all thirteen regardless of which one was asked for.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ColumnDelimiter", ColumnDelimiter);
            EmitAttributeXml(propertyName, "CompressionCodec", CompressionCodec);
            EmitAttributeXml(propertyName, "CompressionLevel", CompressionLevel);
            EmitAttributeXml(propertyName, "Encoding", Encoding);
            EmitAttributeXml(propertyName, "EscapeChar", EscapeChar);
            EmitAttributeXml(propertyName, "FileType", FileType);
            EmitAttributeXml(propertyName, "FirstRowAsHeader", FirstRowAsHeader);
            EmitAttributeXml(propertyName, "NullValue", NullValue);
            EmitAttributeXml(propertyName, "QuoteChar", QuoteChar);
            EmitAttributeXml(propertyName, "RowDelimiter", RowDelimiter);
            EmitAttributeXml(propertyName, "SkipLineCount", SkipLineCount);
            EmitAttributeXml(propertyName, "TreatEmptyAsNull", TreatEmptyAsNull);
            EmitAttributeXml(propertyName, "UseCompression", UseCompression);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Matching is exact and case-sensitive. Example: "skipLineCount" matches no case and
            // goes to the base class. Int, bool and enum results are boxed into object.
            switch (propertyName)
            {
                case "ColumnDelimiter":
                    return ColumnDelimiter;
                case "CompressionCodec":
                    return CompressionCodec;
                case "CompressionLevel":
                    return CompressionLevel;
                case "Encoding":
                    return Encoding;
                case "EscapeChar":
                    return EscapeChar;
                case "FileType":
                    return FileType;
                case "FirstRowAsHeader":
                    return FirstRowAsHeader;
                case "NullValue":
                    return NullValue;
                case "QuoteChar":
                    return QuoteChar;
                case "RowDelimiter":
                    return RowDelimiter;
                case "SkipLineCount":
                    return SkipLineCount;
                case "TreatEmptyAsNull":
                    return TreatEmptyAsNull;
                case "UseCompression":
                    return UseCompression;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through the base call and every append,
            // so the comma state one writer leaves carries over to the next. The call order sets
            // the key order in the JSON. Last arguments match those in GetBimlAttributeFragment.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ColumnDelimiter", ColumnDelimiter, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CompressionCodec", CompressionCodec, default(FlexibleFileCompressionCodec));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CompressionLevel", CompressionLevel, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Encoding", Encoding, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "EscapeChar", EscapeChar, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FileType", FileType, default(FlexibleFileType));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FirstRowAsHeader", FirstRowAsHeader, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "NullValue", NullValue, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "QuoteChar", QuoteChar, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RowDelimiter", RowDelimiter, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SkipLineCount", SkipLineCount, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TreatEmptyAsNull", TreatEmptyAsNull, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseCompression", UseCompression, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            // The as cast accepts this type or a subclass. A null result or a base mismatch
            // returns false before any property of this class is compared.
            var node = value as AstDataflowCloudComponentFileFormatNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The two-argument Equals is the static object.Equals: two null strings count as
            // equal, boxed ints, bools and enums compare by value, and strings compare ordinally.
            // The chain stops at the first difference. Example: nodes that differ only in
            // SkipLineCount, 1 against 2, pass the first ten tests and return false at the
            // eleventh.
            return Equals(ColumnDelimiter, node.ColumnDelimiter)
                && Equals(CompressionCodec, node.CompressionCodec)
                && Equals(CompressionLevel, node.CompressionLevel)
                && Equals(Encoding, node.Encoding)
                && Equals(EscapeChar, node.EscapeChar)
                && Equals(FileType, node.FileType)
                && Equals(FirstRowAsHeader, node.FirstRowAsHeader)
                && Equals(NullValue, node.NullValue)
                && Equals(QuoteChar, node.QuoteChar)
                && Equals(RowDelimiter, node.RowDelimiter)
                && Equals(SkipLineCount, node.SkipLineCount)
                && Equals(TreatEmptyAsNull, node.TreatEmptyAsNull)
                && Equals(UseCompression, node.UseCompression);
        }
    }
}
