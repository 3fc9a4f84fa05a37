/*
 * Extends the plain dataflow column with per-column overrides, written and read as a
 * DataflowColumnOverride element. It adds comparison and special flags, a description, an output
 * alias, a sort key position and an SSIS data type override. It also adds error and truncation row
 * dispositions, each with a flag marking it as explicitly set, and a child collection of
 * AstDataflowPropertyNode items. Scalar values sit in private fields whose setters call SetValue
 * with a per-field counter, while Properties is created in the constructor and exposed through a
 * getter only. Parsing handles attributes and the Properties child element separately. Every other
 * operation calls the base first, then handles the eleven scalars in a fixed order and the
 * collection last.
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
using SsisDataType = Ixvatro.Utility.DataType.SsisDataType;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstDataflowColumnOverrideNode : AstDataflowColumnNode
    {
        /// <summary>
        /// Each value field is paired with a counter that its property setter passes by reference
        /// to SetValue whenever the property is assigned.
        /// </summary>
        private int _comparisonFlags;
        private int _comparisonFlagsSetCount;
        private string _description;
        private int _descriptionSetCount;
        private string _errorOrTruncationOperation;
        private int _errorOrTruncationOperationSetCount;
        private ErrorRowDisposition _errorRowDisposition;
        private int _errorRowDispositionSetCount;
        /// <summary>
        /// The explicitly-set flags are ordinary properties stored beside the dispositions. The
        /// ErrorRowDisposition and TruncationRowDisposition setters pass only their own field and
        /// counter to SetValue, so they do not assign these flags.
        /// </summary>
        private bool _isErrorRowDispositionExplicitlySet;
        private int _isErrorRowDispositionExplicitlySetSetCount;
        private bool _isTruncationRowDispositionExplicitlySet;
        private int _isTruncationRowDispositionExplicitlySetSetCount;
        private string _outputAlias;
        private int _outputAliasSetCount;
        /// <summary>
        /// Starts at 0, which is also the default the Biml and JSON writers compare against.
        /// </summary>
        private int _sortKeyPosition;
        private int _sortKeyPositionSetCount;
        private int _specialFlags;
        private int _specialFlagsSetCount;
        private TruncationRowDisposition _truncationRowDisposition;
        private int _truncationRowDispositionSetCount;
        /// <summary>
        /// The type comes from the SsisDataType alias at the top of the file. Its starting value is
        /// default(SsisDataType), the same value the writers use as the default.
        /// </summary>
        private SsisDataType _ssisDataTypeOverride;
        private int _ssisDataTypeOverrideSetCount;
        /// <summary>
        /// Assigned in the constructor, so Properties is non-null from construction on. Parsing,
        /// duplication and merging all work on this instance rather than assigning a new one.
        /// </summary>
        private VulcanCollection<AstDataflowPropertyNode> _properties;

        public AstDataflowColumnOverrideNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The name "Properties" matches the element and property name used by parsing, Biml
            // emission, GetPropertyValue and JSON output.
            _properties = CreateCollection<AstDataflowPropertyNode>("Properties");
        }

        [AstXNameBinding("ComparisonFlags", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int ComparisonFlags
        {
            get { return _comparisonFlags; }
            set { SetValue(ref _comparisonFlags, value, "ComparisonFlags", ref _comparisonFlagsSetCount); }
        }

        [AstXNameBinding("Description", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Description
        {
            get { return _description; }
            set { SetValue(ref _description, value, "Description", ref _descriptionSetCount); }
        }

        [AstXNameBinding("ErrorOrTruncationOperation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ErrorOrTruncationOperation
        {
            get { return _errorOrTruncationOperation; }
            set { SetValue(ref _errorOrTruncationOperation, value, "ErrorOrTruncationOperation", ref _errorOrTruncationOperationSetCount); }
        }

        [AstXNameBinding("ErrorRowDisposition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public ErrorRowDisposition ErrorRowDisposition
        {
            get { return _errorRowDisposition; }
            set { SetValue(ref _errorRowDisposition, value, "ErrorRowDisposition", ref _errorRowDispositionSetCount); }
        }

        [AstXNameBinding("IsErrorRowDispositionExplicitlySet", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsErrorRowDispositionExplicitlySet
        {
            get { return _isErrorRowDispositionExplicitlySet; }
            set { SetValue(ref _isErrorRowDispositionExplicitlySet, value, "IsErrorRowDispositionExplicitlySet", ref _isErrorRowDispositionExplicitlySetSetCount); }
        }

        [AstXNameBinding("IsTruncationRowDispositionExplicitlySet", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsTruncationRowDispositionExplicitlySet
        {
            get { return _isTruncationRowDispositionExplicitlySet; }
            set { SetValue(ref _isTruncationRowDispositionExplicitlySet, value, "IsTruncationRowDispositionExplicitlySet", ref _isTruncationRowDispositionExplicitlySetSetCount); }
        }

        [AstXNameBinding("OutputAlias", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string OutputAlias
        {
            get { return _outputAlias; }
            set { SetValue(ref _outputAlias, value, "OutputAlias", ref _outputAliasSetCount); }
        }

        [AstXNameBinding("SortKeyPosition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int SortKeyPosition
        {
            get { return _sortKeyPosition; }
            set { SetValue(ref _sortKeyPosition, value, "SortKeyPosition", ref _sortKeyPositionSetCount); }
        }

        [AstXNameBinding("SpecialFlags", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int SpecialFlags
        {
            get { return _specialFlags; }
            set { SetValue(ref _specialFlags, value, "SpecialFlags", ref _specialFlagsSetCount); }
        }

        [AstXNameBinding("TruncationRowDisposition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TruncationRowDisposition TruncationRowDisposition
        {
            get { return _truncationRowDisposition; }
            set { SetValue(ref _truncationRowDisposition, value, "TruncationRowDisposition", ref _truncationRowDispositionSetCount); }
        }

        [AstXNameBinding("SsisDataTypeOverride", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SsisDataType SsisDataTypeOverride
        {
            get { return _ssisDataTypeOverride; }
            set { SetValue(ref _ssisDataTypeOverride, value, "SsisDataTypeOverride", ref _ssisDataTypeOverrideSetCount); }
        }

        /// <summary>
        /// Items are read from DataflowProperty elements inside a Properties wrapper element; see
        /// ParseChild. The collection has no setter, so callers change its contents rather than
        /// replace it.
        /// </summary>
        [AstXNameBinding("DataflowProperty", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDataflowPropertyNode> Properties
        {
            get { return _properties; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDataflowColumnOverrideNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // DataflowColumnOverride replaces the DataflowColumn name inherited from
            // AstDataflowColumnNode, so the two node types are told apart by element name.
            return "DataflowColumnOverride";
        }

        /// <summary>
        /// Tests each of the eleven attribute names of this class in turn and returns after storing
        /// the converted value through its setter. Non-string attributes are converted by
        /// ParseAttributeValue, using int, bool, ErrorRowDisposition, TruncationRowDisposition or
        /// SsisDataType as the type argument. Names not matched here go to the base parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ComparisonFlags")
            {
                ParseAttributeValue<int>(attribute, "ComparisonFlags", value => ComparisonFlags = value);
                return;
            }

            if (attribute.Name == "Description")
            {
                ParseAttributeValue<string>(attribute, "Description", value => Description = value);
                return;
            }

            if (attribute.Name == "ErrorOrTruncationOperation")
            {
                ParseAttributeValue<string>(attribute, "ErrorOrTruncationOperation", value => ErrorOrTruncationOperation = value);
                return;
            }

            if (attribute.Name == "ErrorRowDisposition")
            {
                ParseAttributeValue<ErrorRowDisposition>(attribute, "ErrorRowDisposition", value => ErrorRowDisposition = value);
                return;
            }

            if (attribute.Name == "IsErrorRowDispositionExplicitlySet")
            {
                ParseAttributeValue<bool>(attribute, "IsErrorRowDispositionExplicitlySet", value => IsErrorRowDispositionExplicitlySet = value);
                return;
            }

            if (attribute.Name == "IsTruncationRowDispositionExplicitlySet")
            {
                ParseAttributeValue<bool>(attribute, "IsTruncationRowDispositionExplicitlySet", value => IsTruncationRowDispositionExplicitlySet = value);
                return;
            }

            if (attribute.Name == "OutputAlias")
            {
                ParseAttributeValue<string>(attribute, "OutputAlias", value => OutputAlias = value);
                return;
            }

            if (attribute.Name == "SortKeyPosition")
            {
                ParseAttributeValue<int>(attribute, "SortKeyPosition", value => SortKeyPosition = value);
                return;
            }

            if (attribute.Name == "SpecialFlags")
            {
                ParseAttributeValue<int>(attribute, "SpecialFlags", value => SpecialFlags = value);
                return;
            }

            if (attribute.Name == "TruncationRowDisposition")
            {
                ParseAttributeValue<TruncationRowDisposition>(attribute, "TruncationRowDisposition", value => TruncationRowDisposition = value);
                return;
            }

            if (attribute.Name == "SsisDataTypeOverride")
            {
                ParseAttributeValue<SsisDataType>(attribute, "SsisDataTypeOverride", value => SsisDataTypeOverride = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // A Properties child element is parsed as a collection into Properties. Inside it,
            // each DataflowProperty element becomes an AstDataflowPropertyNode with this node as
            // parent, and the factory returns null for any other element name. All other child
            // elements go to the base parser.
            if (IsElement(child, "Properties", context))
            {
                ParseCollection<AstDataflowPropertyNode>(child, Properties, context, elementName => elementName == "DataflowProperty" ? new AstDataflowPropertyNode(this) : null);
                return;
            }

            base.ParseChild(child, context);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Inherited attributes are written first. The defaults are 0 for the int flags and the
            // sort position, null for the strings, false for the two explicitly-set flags, and
            // default(...) for the disposition and data type values, matching the fields' starting
            // values.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "ComparisonFlags", ComparisonFlags, default(int));
            EmitAttribute(builder, "Description", Description, null);
            EmitAttribute(builder, "ErrorOrTruncationOperation", ErrorOrTruncationOperation, null);
            EmitAttribute(builder, "ErrorRowDisposition", ErrorRowDisposition, default(ErrorRowDisposition));
            EmitAttribute(builder, "IsErrorRowDispositionExplicitlySet", IsErrorRowDispositionExplicitlySet, default(bool));
            EmitAttribute(builder, "IsTruncationRowDispositionExplicitlySet", IsTruncationRowDispositionExplicitlySet, default(bool));
            EmitAttribute(builder, "OutputAlias", OutputAlias, null);
            EmitAttribute(builder, "SortKeyPosition", SortKeyPosition, default(int));
            EmitAttribute(builder, "SpecialFlags", SpecialFlags, default(int));
            EmitAttribute(builder, "TruncationRowDisposition", TruncationRowDisposition, default(TruncationRowDisposition));
            EmitAttribute(builder, "SsisDataTypeOverride", SsisDataTypeOverride, default(SsisDataType));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Properties is written after the base children. EmitCollection sits on the left of ||
            // so that it always runs; with the operands swapped, Properties would be skipped
            // whenever the base had already written children.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "Properties", Properties) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Returns true as soon as Properties holds any item, and asks the base only when the
            // collection is empty.
            return Properties.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Starts from the base list and appends each property node after it. If _properties
            // were null, the base list would be returned without additions.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_properties != null)
            {
                foreach (AstDataflowPropertyNode item in _properties)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty override node with only the XML mapping names copied. The scalars
            // and the Properties items are filled in by DuplicateInto.
            return new AstDataflowColumnOverrideNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Inherited column values are copied first. A target that is not an
            // AstDataflowColumnOverrideNode raises ArgumentException after that base copy has run.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDataflowColumnOverrideNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.ComparisonFlags = ComparisonFlags;
            result.Description = Description;
            result.ErrorOrTruncationOperation = ErrorOrTruncationOperation;
            result.ErrorRowDisposition = ErrorRowDisposition;
            result.IsErrorRowDispositionExplicitlySet = IsErrorRowDispositionExplicitlySet;
            result.IsTruncationRowDispositionExplicitlySet = IsTruncationRowDispositionExplicitlySet;
            result.OutputAlias = OutputAlias;
            result.SortKeyPosition = SortKeyPosition;
            result.SpecialFlags = SpecialFlags;
            result.TruncationRowDisposition = TruncationRowDisposition;
            result.SsisDataTypeOverride = SsisDataTypeOverride;
            // Properties items are duplicated into the target's own collection. The same
            // duplicateMapping dictionary used by the base copy is passed through.
            DuplicateCollection(Properties, result.Properties, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a hard cast, so merging from a node of another type throws
            // InvalidCastException. The scalars are assigned through setters, so this node's
            // counters change through its own SetValue calls and are not copied from the source.
            var node = (AstDataflowColumnOverrideNode)frameworkItem;
            ComparisonFlags = node.ComparisonFlags;
            Description = node.Description;
            ErrorOrTruncationOperation = node.ErrorOrTruncationOperation;
            ErrorRowDisposition = node.ErrorRowDisposition;
            IsErrorRowDispositionExplicitlySet = node.IsErrorRowDispositionExplicitlySet;
            IsTruncationRowDispositionExplicitlySet = node.IsTruncationRowDispositionExplicitlySet;
            OutputAlias = node.OutputAlias;
            SortKeyPosition = node.SortKeyPosition;
            SpecialFlags = node.SpecialFlags;
            TruncationRowDisposition = node.TruncationRowDisposition;
            SsisDataTypeOverride = node.SsisDataTypeOverride;
            // The collection is merged last and receives the same unboundReferences and
            // mergeBoundXObjects arguments that were given to the base merge.
            MergeCollection(Properties, node.Properties, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // After the base has handled the inherited names, each of the eleven scalar attributes
            // is paired with the requested property name.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "ComparisonFlags", ComparisonFlags);
            EmitAttributeXml(propertyName, "Description", Description);
            EmitAttributeXml(propertyName, "ErrorOrTruncationOperation", ErrorOrTruncationOperation);
            EmitAttributeXml(propertyName, "ErrorRowDisposition", ErrorRowDisposition);
            EmitAttributeXml(propertyName, "IsErrorRowDispositionExplicitlySet", IsErrorRowDispositionExplicitlySet);
            EmitAttributeXml(propertyName, "IsTruncationRowDispositionExplicitlySet", IsTruncationRowDispositionExplicitlySet);
            EmitAttributeXml(propertyName, "OutputAlias", OutputAlias);
            EmitAttributeXml(propertyName, "SortKeyPosition", SortKeyPosition);
            EmitAttributeXml(propertyName, "SpecialFlags", SpecialFlags);
            EmitAttributeXml(propertyName, "TruncationRowDisposition", TruncationRowDisposition);
            EmitAttributeXml(propertyName, "SsisDataTypeOverride", SsisDataTypeOverride);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Returns the boxed value for each of the eleven scalars, and the Properties
            // collection instance itself for "Properties". Any other name, including inherited
            // ones, is passed to the base.
            switch (propertyName)
            {
                case "ComparisonFlags":
                    return ComparisonFlags;
                case "Description":
                    return Description;
                case "ErrorOrTruncationOperation":
                    return ErrorOrTruncationOperation;
                case "ErrorRowDisposition":
                    return ErrorRowDisposition;
                case "IsErrorRowDispositionExplicitlySet":
                    return IsErrorRowDispositionExplicitlySet;
                case "IsTruncationRowDispositionExplicitlySet":
                    return IsTruncationRowDispositionExplicitlySet;
                case "OutputAlias":
                    return OutputAlias;
                case "SortKeyPosition":
                    return SortKeyPosition;
                case "SpecialFlags":
                    return SpecialFlags;
                case "TruncationRowDisposition":
                    return TruncationRowDisposition;
                case "SsisDataTypeOverride":
                    return SsisDataTypeOverride;
                case "Properties":
                    return Properties;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The scalars follow the base output, using the same defaults as Biml emission. The
            // Properties collection comes last and is written with the full set of formatting
            // flags, including includeEmptyCollections, which no scalar append receives.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ComparisonFlags", ComparisonFlags, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Description", Description, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ErrorOrTruncationOperation", ErrorOrTruncationOperation, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ErrorRowDisposition", ErrorRowDisposition, default(ErrorRowDisposition));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsErrorRowDispositionExplicitlySet", IsErrorRowDispositionExplicitlySet, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsTruncationRowDispositionExplicitlySet", IsTruncationRowDispositionExplicitlySet, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "OutputAlias", OutputAlias, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SortKeyPosition", SortKeyPosition, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SpecialFlags", SpecialFlags, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TruncationRowDisposition", TruncationRowDisposition, default(TruncationRowDisposition));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SsisDataTypeOverride", SsisDataTypeOverride, default(SsisDataType));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Properties", Properties);
        }

        public override bool StructureEquals(object value)
        {
            // A null or differently typed value fails the as-cast and returns false before the
            // base comparison runs.
            var node = value as AstDataflowColumnOverrideNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Scalars are compared with the static object.Equals. The Properties collection is
            // compared structurally, and only after every scalar has matched, because && stops at
            // the first difference.
            return Equals(ComparisonFlags, node.ComparisonFlags)
                && Equals(Description, node.Description)
                && Equals(ErrorOrTruncationOperation, node.ErrorOrTruncationOperation)
                && Equals(ErrorRowDisposition, node.ErrorRowDisposition)
                && Equals(IsErrorRowDispositionExplicitlySet, node.IsErrorRowDispositionExplicitlySet)
                && Equals(IsTruncationRowDispositionExplicitlySet, node.IsTruncationRowDispositionExplicitlySet)
                && Equals(OutputAlias, node.OutputAlias)
                && Equals(SortKeyPosition, node.SortKeyPosition)
                && Equals(SpecialFlags, node.SpecialFlags)
                && Equals(TruncationRowDisposition, node.TruncationRowDisposition)
                && Equals(SsisDataTypeOverride, node.SsisDataTypeOverride)
                && CollectionStructureEquals(Properties, node.Properties);
        }
    }
}
