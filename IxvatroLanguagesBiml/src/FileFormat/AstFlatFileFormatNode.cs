/*
 * Models a flat file format: code page, Unicode flag, file type, text qualifier, header handling,
 * rows to skip, row delimiters and locale, plus a child collection of AstFlatFileColumnNode
 * columns. ParseAttribute fills the settings through their setters, and ParseChild fills Columns
 * from a "Columns" element. Both then pass through Biml, XML and JSON output, duplication,
 * merging, by-name lookup and structural comparison. Each override runs the base first, then the
 * ten settings in one fixed order, then Columns where that member handles it. The class also keeps
 * a separate ImportedScopeChildren collection that none of these members reads or writes.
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

namespace Ixvatro.Languages.Biml.FileFormat
{
    public partial class AstFlatFileFormatNode : AstFileFormatBaseNode, IScopeBoundary
    {
        /// <summary>
        /// Starts at 1252 rather than 0. GetBimlAttributeFragment and GetJson also pass 1252 as the
        /// default, so the three must change together.
        /// </summary>
        private int _codePage = 1252;
        /// <summary>
        /// Like every counter here, it is passed by reference to SetValue and only from its own
        /// property's setter.
        /// </summary>
        private int _codePageSetCount;
        /// <summary>
        /// Starts false, matching the default(bool) passed on output.
        /// </summary>
        private bool _isUnicode;
        private int _isUnicodeSetCount;
        /// <summary>
        /// Starts at Delimited, the same default the output methods pass.
        /// </summary>
        private FlatFileType _flatFileType = FlatFileType.Delimited;
        private int _flatFileTypeSetCount;
        /// <summary>
        /// Null until set; output passes null as its default, as it does for RowDelimiter and
        /// Locale.
        /// </summary>
        private string _textQualifier;
        private int _textQualifierSetCount;
        private bool _columnNamesInFirstDataRow;
        private int _columnNamesInFirstDataRowSetCount;
        /// <summary>
        /// Both skip counts start at 0. No range check is made here, so a parsed negative value is
        /// stored as it is.
        /// </summary>
        private int _headerRowsToSkip;
        private int _headerRowsToSkipSetCount;
        private int _dataRowsToSkip;
        private int _dataRowsToSkipSetCount;
        private string _rowDelimiter;
        private int _rowDelimiterSetCount;
        /// <summary>
        /// The one string setting with a non-null starting value, "CRLF", which output also passes
        /// as its default; RowDelimiter stays null until set.
        /// </summary>
        private string _headerRowDelimiter = "CRLF";
        private int _headerRowDelimiterSetCount;
        private string _locale;
        private int _localeSetCount;
        /// <summary>
        /// Created once in the constructor and never reassigned here; unlike the value fields, it
        /// has no set counter and no setter.
        /// </summary>
        private VulcanCollection<AstFlatFileColumnNode> _columns;

        public AstFlatFileFormatNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Registers the collection under "Columns", the same name used by ParseChild,
            // GetBimlChildFragment, GetPropertyValue and GetJson.
            _columns = CreateCollection<AstFlatFileColumnNode>("Columns");
        }

        [AstXNameBinding("CodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int CodePage
        {
            get { return _codePage; }
            set { SetValue(ref _codePage, value, "CodePage", ref _codePageSetCount); }
        }

        [AstXNameBinding("IsUnicode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsUnicode
        {
            get { return _isUnicode; }
            set { SetValue(ref _isUnicode, value, "IsUnicode", ref _isUnicodeSetCount); }
        }

        [AstXNameBinding("FlatFileType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public FlatFileType FlatFileType
        {
            get { return _flatFileType; }
            set { SetValue(ref _flatFileType, value, "FlatFileType", ref _flatFileTypeSetCount); }
        }

        [AstXNameBinding("TextQualifier", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string TextQualifier
        {
            get { return _textQualifier; }
            set { SetValue(ref _textQualifier, value, "TextQualifier", ref _textQualifierSetCount); }
        }

        [AstXNameBinding("ColumnNamesInFirstDataRow", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ColumnNamesInFirstDataRow
        {
            get { return _columnNamesInFirstDataRow; }
            set { SetValue(ref _columnNamesInFirstDataRow, value, "ColumnNamesInFirstDataRow", ref _columnNamesInFirstDataRowSetCount); }
        }

        [AstXNameBinding("HeaderRowsToSkip", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int HeaderRowsToSkip
        {
            get { return _headerRowsToSkip; }
            set { SetValue(ref _headerRowsToSkip, value, "HeaderRowsToSkip", ref _headerRowsToSkipSetCount); }
        }

        [AstXNameBinding("DataRowsToSkip", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int DataRowsToSkip
        {
            get { return _dataRowsToSkip; }
            set { SetValue(ref _dataRowsToSkip, value, "DataRowsToSkip", ref _dataRowsToSkipSetCount); }
        }

        [AstXNameBinding("RowDelimiter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string RowDelimiter
        {
            get { return _rowDelimiter; }
            set { SetValue(ref _rowDelimiter, value, "RowDelimiter", ref _rowDelimiterSetCount); }
        }

        [AstXNameBinding("HeaderRowDelimiter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string HeaderRowDelimiter
        {
            get { return _headerRowDelimiter; }
            set { SetValue(ref _headerRowDelimiter, value, "HeaderRowDelimiter", ref _headerRowDelimiterSetCount); }
        }

        [AstXNameBinding("Locale", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Locale
        {
            get { return _locale; }
            set { SetValue(ref _locale, value, "Locale", ref _localeSetCount); }
        }

        /// <summary>
        /// Bound to child elements named "Column" and exposed read-only, so callers change the
        /// contents but never replace the collection.
        /// </summary>
        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstFlatFileColumnNode> Columns
        {
            get { return _columns; }
        }

        /// <summary>
        /// Hidden from property grids by Browsable(false) and from code completion by
        /// EditorBrowsable(Advanced).
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public VulcanCollection<IReferenceableItem> ImportedScopeChildren
        {
            get { return _importedScopeChildren; }
        }

        /// <summary>
        /// Initialized at declaration, so it exists before the constructor body runs; nothing here
        /// adds to it.
        /// </summary>
        private readonly VulcanCollection<IReferenceableItem> _importedScopeChildren = new VulcanCollection<IReferenceableItem>();

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstFlatFileFormatNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "FlatFileFormat";
        }

        /// <summary>
        /// Checks the attribute name against the ten settings in turn. A match converts the text to
        /// the property's type, assigns it through the setter and returns; only unmatched names
        /// reach the base class.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "CodePage")
            {
                ParseAttributeValue<int>(attribute, "CodePage", value => CodePage = value);
                return;
            }

            if (attribute.Name == "IsUnicode")
            {
                ParseAttributeValue<bool>(attribute, "IsUnicode", value => IsUnicode = value);
                return;
            }

            if (attribute.Name == "FlatFileType")
            {
                ParseAttributeValue<FlatFileType>(attribute, "FlatFileType", value => FlatFileType = value);
                return;
            }

            if (attribute.Name == "TextQualifier")
            {
                ParseAttributeValue<string>(attribute, "TextQualifier", value => TextQualifier = value);
                return;
            }

            if (attribute.Name == "ColumnNamesInFirstDataRow")
            {
                ParseAttributeValue<bool>(attribute, "ColumnNamesInFirstDataRow", value => ColumnNamesInFirstDataRow = value);
                return;
            }

            if (attribute.Name == "HeaderRowsToSkip")
            {
                ParseAttributeValue<int>(attribute, "HeaderRowsToSkip", value => HeaderRowsToSkip = value);
                return;
            }

            if (attribute.Name == "DataRowsToSkip")
            {
                ParseAttributeValue<int>(attribute, "DataRowsToSkip", value => DataRowsToSkip = value);
                return;
            }

            if (attribute.Name == "RowDelimiter")
            {
                ParseAttributeValue<string>(attribute, "RowDelimiter", value => RowDelimiter = value);
                return;
            }

            if (attribute.Name == "HeaderRowDelimiter")
            {
                ParseAttributeValue<string>(attribute, "HeaderRowDelimiter", value => HeaderRowDelimiter = value);
                return;
            }

            if (attribute.Name == "Locale")
            {
                ParseAttributeValue<string>(attribute, "Locale", value => Locale = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Handles only the "Columns" element; any other child goes to the base class.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                // The factory builds an AstFlatFileColumnNode parented to this format only for
                // elements named "Column" and returns null for any other name, which
                // ParseCollection then receives.
                ParseCollection<AstFlatFileColumnNode>(child, Columns, context, elementName => elementName == "Column" ? new AstFlatFileColumnNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Writes the base attributes, then the ten settings in the fixed order. Each default
        /// argument repeats the field initializer, for example 1252 for CodePage and "CRLF" for
        /// HeaderRowDelimiter.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "CodePage", CodePage, 1252);
            EmitAttribute(builder, "IsUnicode", IsUnicode, default(bool));
            EmitAttribute(builder, "FlatFileType", FlatFileType, FlatFileType.Delimited);
            EmitAttribute(builder, "TextQualifier", TextQualifier, null);
            EmitAttribute(builder, "ColumnNamesInFirstDataRow", ColumnNamesInFirstDataRow, default(bool));
            EmitAttribute(builder, "HeaderRowsToSkip", HeaderRowsToSkip, default(int));
            EmitAttribute(builder, "DataRowsToSkip", DataRowsToSkip, default(int));
            EmitAttribute(builder, "RowDelimiter", RowDelimiter, null);
            EmitAttribute(builder, "HeaderRowDelimiter", HeaderRowDelimiter, "CRLF");
            EmitAttribute(builder, "Locale", Locale, null);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitCollection sits left of the || so it always runs. With hasChildren on the left,
            // a true base result would short-circuit and the columns would not be written.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // A non-empty Columns is enough; the base is asked only when there are no columns.
            return Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Returns the base list with every column appended in collection order;
        /// ImportedScopeChildren is not included.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // The constructor assigns _columns and nothing reassigns it, so this check passes for
            // any constructed node.
            if (_columns != null)
            {
                foreach (AstFlatFileColumnNode item in _columns)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Creates an empty format with the same XML mapping names; DuplicateInto copies the
        /// settings and columns.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstFlatFileFormatNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Runs before the type check, so the base part of a wrongly typed target is already
            // written when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstFlatFileFormatNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.CodePage = CodePage;
            result.IsUnicode = IsUnicode;
            result.FlatFileType = FlatFileType;
            result.TextQualifier = TextQualifier;
            result.ColumnNamesInFirstDataRow = ColumnNamesInFirstDataRow;
            result.HeaderRowsToSkip = HeaderRowsToSkip;
            result.DataRowsToSkip = DataRowsToSkip;
            result.RowDelimiter = RowDelimiter;
            result.HeaderRowDelimiter = HeaderRowDelimiter;
            result.Locale = Locale;
            // Columns are duplicated last through DuplicateCollection, which receives
            // duplicateMapping; the settings are simply assigned.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        /// <summary>
        /// Overwrites the ten settings with the other node's values after the base merge, then
        /// merges the column collections. The direct cast throws InvalidCastException if
        /// frameworkItem is another type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstFlatFileFormatNode)frameworkItem;
            CodePage = node.CodePage;
            IsUnicode = node.IsUnicode;
            FlatFileType = node.FlatFileType;
            TextQualifier = node.TextQualifier;
            ColumnNamesInFirstDataRow = node.ColumnNamesInFirstDataRow;
            HeaderRowsToSkip = node.HeaderRowsToSkip;
            DataRowsToSkip = node.DataRowsToSkip;
            RowDelimiter = node.RowDelimiter;
            HeaderRowDelimiter = node.HeaderRowDelimiter;
            Locale = node.Locale;
            // Only the collection merge receives unboundReferences and mergeBoundXObjects, apart
            // from the base call; the settings are simply overwritten.
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        /// <summary>
        /// Emits XML for the ten settings only; Columns is not handled here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "CodePage", CodePage);
            EmitAttributeXml(propertyName, "IsUnicode", IsUnicode);
            EmitAttributeXml(propertyName, "FlatFileType", FlatFileType);
            EmitAttributeXml(propertyName, "TextQualifier", TextQualifier);
            EmitAttributeXml(propertyName, "ColumnNamesInFirstDataRow", ColumnNamesInFirstDataRow);
            EmitAttributeXml(propertyName, "HeaderRowsToSkip", HeaderRowsToSkip);
            EmitAttributeXml(propertyName, "DataRowsToSkip", DataRowsToSkip);
            EmitAttributeXml(propertyName, "RowDelimiter", RowDelimiter);
            EmitAttributeXml(propertyName, "HeaderRowDelimiter", HeaderRowDelimiter);
            EmitAttributeXml(propertyName, "Locale", Locale);
        }

        /// <summary>
        /// Returns settings boxed and Columns as the live collection itself; unknown names go to
        /// the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "CodePage":
                    return CodePage;
                case "IsUnicode":
                    return IsUnicode;
                case "FlatFileType":
                    return FlatFileType;
                case "TextQualifier":
                    return TextQualifier;
                case "ColumnNamesInFirstDataRow":
                    return ColumnNamesInFirstDataRow;
                case "HeaderRowsToSkip":
                    return HeaderRowsToSkip;
                case "DataRowsToSkip":
                    return DataRowsToSkip;
                case "RowDelimiter":
                    return RowDelimiter;
                case "HeaderRowDelimiter":
                    return HeaderRowDelimiter;
                case "Locale":
                    return Locale;
                case "Columns":
                    return Columns;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// After the base JSON, appends the ten settings with the same defaults as the Biml output,
        /// then Columns through AppendJsonCollection, the only call here besides the base that gets
        /// every formatting flag.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CodePage", CodePage, 1252);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsUnicode", IsUnicode, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FlatFileType", FlatFileType, FlatFileType.Delimited);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TextQualifier", TextQualifier, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ColumnNamesInFirstDataRow", ColumnNamesInFirstDataRow, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "HeaderRowsToSkip", HeaderRowsToSkip, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataRowsToSkip", DataRowsToSkip, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RowDelimiter", RowDelimiter, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "HeaderRowDelimiter", HeaderRowDelimiter, "CRLF");
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Locale", Locale, null);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        /// <summary>
        /// Returns false for null, another type or a failing base comparison. Otherwise the
        /// settings are compared by value and Columns last with CollectionStructureEquals, so the
        /// column comparison runs only when every setting matches.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstFlatFileFormatNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return Equals(CodePage, node.CodePage)
                && Equals(IsUnicode, node.IsUnicode)
                && Equals(FlatFileType, node.FlatFileType)
                && Equals(TextQualifier, node.TextQualifier)
                && Equals(ColumnNamesInFirstDataRow, node.ColumnNamesInFirstDataRow)
                && Equals(HeaderRowsToSkip, node.HeaderRowsToSkip)
                && Equals(DataRowsToSkip, node.DataRowsToSkip)
                && Equals(RowDelimiter, node.RowDelimiter)
                && Equals(HeaderRowDelimiter, node.HeaderRowDelimiter)
                && Equals(Locale, node.Locale)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
