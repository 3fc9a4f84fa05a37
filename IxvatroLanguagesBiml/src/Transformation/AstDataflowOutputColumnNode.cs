/*
 * Models one output column of a dataflow component. It holds type settings like those of the
 * external column node, error and truncation dispositions, sort order and position, custom
 * property nodes, an ordered list of comparison flags, and a reference to an external metadata
 * column. ParseAttribute maps each attribute to a setter, except ExternalMetadataColumnName, which
 * is queued as an unbound reference and later resolved by BindReference through a symbol table.
 * ParseChild fills the property nodes and the flag list from their wrapper elements. The remaining
 * members carry all fields through BIML, XML and JSON output, duplication, merging, lookup by name
 * and structural comparison, with the flag list handled as plain values outside SetValue.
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
using DbType = System.Data.DbType;
using SsisDataType = Ixvatro.Utility.DataType.SsisDataType;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstDataflowOutputColumnNode : AstNamedNode
    {
        /// <summary>
        /// Each value field has a companion counter that the setter passes by reference to SetValue
        /// along with the field on every assignment.
        /// </summary>
        private int _codePage;
        private int _codePageSetCount;
        /// <summary>
        /// Starts at Int32, which is also the default given to the BIML and JSON writers for
        /// DataType.
        /// </summary>
        private DbType _dataType = DbType.Int32;
        private int _dataTypeSetCount;
        private string _errorOrTruncationOperation;
        private int _errorOrTruncationOperationSetCount;
        /// <summary>
        /// Starts at FailComponent rather than the enum's zero member. Both serializers pass
        /// FailComponent as the default, so this initializer and those arguments must change
        /// together.
        /// </summary>
        private ErrorRowDisposition _errorRowDisposition = ErrorRowDisposition.FailComponent;
        private int _errorRowDispositionSetCount;
        private int _length;
        private int _lengthSetCount;
        private int _precision;
        private int _precisionSetCount;
        private int _scale;
        private int _scaleSetCount;
        /// <summary>
        /// SortOrder starts at None and SortPosition at 0, and these are also the defaults the
        /// serializers receive.
        /// </summary>
        private SortOrder _sortOrder = SortOrder.None;
        private int _sortOrderSetCount;
        private int _sortPosition;
        private int _sortPositionSetCount;
        private SsisDataType _ssisDataTypeOverride;
        private int _ssisDataTypeOverrideSetCount;
        /// <summary>
        /// Like the error disposition, this starts at FailComponent, and FailComponent is the
        /// default the writers use.
        /// </summary>
        private TruncationRowDisposition _truncationRowDisposition = TruncationRowDisposition.FailComponent;
        private int _truncationRowDispositionSetCount;
        private VulcanCollection<AstDataflowPropertyNode> _customProperties;
        /// <summary>
        /// Resolved reference to an external column node. Within this class it is written only
        /// through the property, by binding, duplication, merging or ForceNull.
        /// </summary>
        private AstDataflowExternalColumnNode _externalMetadataColumn;
        private int _externalMetadataColumnSetCount;
        /// <summary>
        /// Plain list with no set counter. Additions and removals bypass SetValue, and
        /// DuplicateInto and MergeFrom replace its contents rather than the list object.
        /// </summary>
        private List<ComparisonFlags> _comparisonFlags;

        public AstDataflowOutputColumnNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Both collections are created here and exposed through getters only, so the same
            // instances stay with the node for its lifetime.
            _customProperties = CreateCollection<AstDataflowPropertyNode>("CustomProperties");
            // Begins empty, which HasAnyBimlChildNodes and GetBimlChildFragment treat as having no
            // flag content.
            _comparisonFlags = new List<ComparisonFlags>();
        }

        [AstXNameBinding("CodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int CodePage
        {
            get { return _codePage; }
            set { SetValue(ref _codePage, value, "CodePage", ref _codePageSetCount); }
        }

        [AstXNameBinding("DataType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DbType DataType
        {
            get { return _dataType; }
            set { SetValue(ref _dataType, value, "DataType", ref _dataTypeSetCount); }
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

        [AstXNameBinding("Length", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Length
        {
            get { return _length; }
            set { SetValue(ref _length, value, "Length", ref _lengthSetCount); }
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

        [AstXNameBinding("SortOrder", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { SetValue(ref _sortOrder, value, "SortOrder", ref _sortOrderSetCount); }
        }

        [AstXNameBinding("SortPosition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int SortPosition
        {
            get { return _sortPosition; }
            set { SetValue(ref _sortPosition, value, "SortPosition", ref _sortPositionSetCount); }
        }

        [AstXNameBinding("SsisDataTypeOverride", PropertyRole.Definition, SchemaType.Attribute, false)]
        public SsisDataType SsisDataTypeOverride
        {
            get { return _ssisDataTypeOverride; }
            set { SetValue(ref _ssisDataTypeOverride, value, "SsisDataTypeOverride", ref _ssisDataTypeOverrideSetCount); }
        }

        [AstXNameBinding("TruncationRowDisposition", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TruncationRowDisposition TruncationRowDisposition
        {
            get { return _truncationRowDisposition; }
            set { SetValue(ref _truncationRowDisposition, value, "TruncationRowDisposition", ref _truncationRowDispositionSetCount); }
        }

        [AstXNameBinding("DataflowProperty", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDataflowPropertyNode> CustomProperties
        {
            get { return _customProperties; }
        }

        /// <summary>
        /// Bound through the ExternalMetadataColumnName attribute, while BindReference and
        /// ForceNull are keyed by the property name ExternalMetadataColumn.
        /// </summary>
        [AstXNameBinding("ExternalMetadataColumnName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstDataflowExternalColumnNode ExternalMetadataColumn
        {
            get { return _externalMetadataColumn; }
            set
            {
                // SetReference runs first and the hook second, so an implementation sees the new
                // reference. This also happens when ForceNull writes null.
                SetReference(ref _externalMetadataColumn, value, "ExternalMetadataColumn", ref _externalMetadataColumnSetCount);
                OnExternalMetadataColumnChanged();
            }
        }

        /// <summary>
        /// A partial void method may have no implementation, and calls to it then have no effect.
        /// </summary>
        partial void OnExternalMetadataColumnChanged();

        /// <summary>
        /// Bound to ComparisonFlag items, which ParseChild reads from a ComparisonFlags wrapper
        /// element. The getter returns the live list, so callers that change it change this node.
        /// </summary>
        [AstXNameBinding("ComparisonFlag", PropertyRole.Definition, SchemaType.Child, false)]
        public List<ComparisonFlags> ComparisonFlags
        {
            get { return _comparisonFlags; }
        }

        /// <summary>
        /// Hides the base static member with new; the version used depends on the compile-time type
        /// in the call.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstDataflowOutputColumnNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "DataflowOutputColumn";
        }

        /// <summary>
        /// Compares the attribute name with each known property in turn and returns at the first
        /// match. Scalar values are parsed and assigned through the setters, and any unmatched name
        /// goes to the base class.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "CodePage")
            {
                ParseAttributeValue<int>(attribute, "CodePage", value => CodePage = value);
                return;
            }

            if (attribute.Name == "DataType")
            {
                ParseAttributeValue<DbType>(attribute, "DataType", value => DataType = value);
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

            if (attribute.Name == "Length")
            {
                ParseAttributeValue<int>(attribute, "Length", value => Length = value);
                return;
            }

            if (attribute.Name == "Precision")
            {
                ParseAttributeValue<int>(attribute, "Precision", value => Precision = value);
                return;
            }

            if (attribute.Name == "Scale")
            {
                ParseAttributeValue<int>(attribute, "Scale", value => Scale = value);
                return;
            }

            if (attribute.Name == "SortOrder")
            {
                ParseAttributeValue<SortOrder>(attribute, "SortOrder", value => SortOrder = value);
                return;
            }

            if (attribute.Name == "SortPosition")
            {
                ParseAttributeValue<int>(attribute, "SortPosition", value => SortPosition = value);
                return;
            }

            if (attribute.Name == "SsisDataTypeOverride")
            {
                ParseAttributeValue<SsisDataType>(attribute, "SsisDataTypeOverride", value => SsisDataTypeOverride = value);
                return;
            }

            if (attribute.Name == "TruncationRowDisposition")
            {
                ParseAttributeValue<TruncationRowDisposition>(attribute, "TruncationRowDisposition", value => TruncationRowDisposition = value);
                return;
            }

            if (attribute.Name == "ExternalMetadataColumnName")
            {
                // ExternalMetadataColumnName is the only reference attribute here. Its text is not
                // parsed into a value; it is queued under the property name and resolved later by
                // BindReference.
                AddUnboundReference("ExternalMetadataColumn", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Two wrapper elements are recognised. CustomProperties becomes AstDataflowPropertyNode
        /// children owned by this column, and the factory returns null for any element not named
        /// DataflowProperty. ComparisonFlags is read as a list of values, and every other child
        /// goes to the base.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "CustomProperties", context))
            {
                ParseCollection<AstDataflowPropertyNode>(child, CustomProperties, context, elementName => elementName == "DataflowProperty" ? new AstDataflowPropertyNode(this) : null);
                return;
            }

            if (IsElement(child, "ComparisonFlags", context))
            {
                // ParseValueList receives the existing list object, and since that reference is
                // passed by value it cannot replace the field's list, only change its contents.
                ParseValueList(child, ComparisonFlags);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// For ExternalMetadataColumn, looks the stored name up as an
        /// AstDataflowExternalColumnNode. A successful lookup assigns it through the setter, which
        /// fires the hook, and returns true; a null lookup result or any other property name goes
        /// to the base.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "ExternalMetadataColumn")
            {
                AstDataflowExternalColumnNode referenceValue = LookupReference<AstDataflowExternalColumnNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    ExternalMetadataColumn = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clearing goes through the setter so the hook fires, and the base is still called
            // afterwards for every property name.
            if (propertyName == "ExternalMetadataColumn")
            {
                ExternalMetadataColumn = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// Base attributes come first, then the eleven scalar attributes in alphabetical order,
        /// then the reference. Each default argument equals the field's starting value: Int32 for
        /// DataType, FailComponent for both dispositions, None for SortOrder, null for the string
        /// and zero for the integers.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "CodePage", CodePage, default(int));
            EmitAttribute(builder, "DataType", DataType, DbType.Int32);
            EmitAttribute(builder, "ErrorOrTruncationOperation", ErrorOrTruncationOperation, null);
            EmitAttribute(builder, "ErrorRowDisposition", ErrorRowDisposition, ErrorRowDisposition.FailComponent);
            EmitAttribute(builder, "Length", Length, default(int));
            EmitAttribute(builder, "Precision", Precision, default(int));
            EmitAttribute(builder, "Scale", Scale, default(int));
            EmitAttribute(builder, "SortOrder", SortOrder, SortOrder.None);
            EmitAttribute(builder, "SortPosition", SortPosition, default(int));
            EmitAttribute(builder, "SsisDataTypeOverride", SsisDataTypeOverride, default(SsisDataType));
            EmitAttribute(builder, "TruncationRowDisposition", TruncationRowDisposition, TruncationRowDisposition.FailComponent);
            // Written under ExternalMetadataColumnName, the same attribute ParseAttribute queues
            // for binding, so the output parses back into an unbound reference.
            EmitReferenceAttribute(builder, "ExternalMetadataColumnName", ExternalMetadataColumn);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Each emitter sits to the left of its ||, so both run whatever earlier calls
            // returned. Example: the base returns true, custom properties are empty and there are
            // two flags; both emit calls still happen and the result is true.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "CustomProperties", CustomProperties) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "ComparisonFlags", "ComparisonFlag", ComparisonFlags) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Must mirror GetBimlChildFragment: either collection being non-empty counts as child
            // content even when the base reports none.
            return CustomProperties.Count > 0 || ComparisonFlags.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Adds only custom property nodes, in collection order. Comparison flags are plain list
        /// values, and the external metadata column is held as a reference rather than a child
        /// node.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_customProperties != null)
            {
                foreach (AstDataflowPropertyNode item in _customProperties)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty node of this type under the given parent, keeping only the XML
            // mapping's property and element names; DuplicateInto supplies everything else.
            return new AstDataflowOutputColumnNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type has already
            // received the base members when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstDataflowOutputColumnNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Scalars are assigned through the target's setters, so each copy passes through
            // SetValue on the target.
            result.CodePage = CodePage;
            result.DataType = DataType;
            result.ErrorOrTruncationOperation = ErrorOrTruncationOperation;
            result.ErrorRowDisposition = ErrorRowDisposition;
            result.Length = Length;
            result.Precision = Precision;
            result.Scale = Scale;
            result.SortOrder = SortOrder;
            result.SortPosition = SortPosition;
            result.SsisDataTypeOverride = SsisDataTypeOverride;
            result.TruncationRowDisposition = TruncationRowDisposition;
            // Child property nodes and the external column reference both go through
            // duplicateMapping. The flags, by contrast, are copied value by value.
            DuplicateCollection(CustomProperties, result.CustomProperties, duplicateMapping);
            result.ExternalMetadataColumn = DuplicateReference(ExternalMetadataColumn, duplicateMapping);
            // Clearing first makes the target an exact copy even if it already held flags. For
            // example, a target holding [X] with a source holding [A, B] ends with [A, B], not [X,
            // A, B].
            result.ComparisonFlags.Clear();
            result.ComparisonFlags.AddRange(ComparisonFlags);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // Direct cast, so a node of another type throws InvalidCastException after the base
            // merge has already run.
            var node = (AstDataflowOutputColumnNode)frameworkItem;
            // Every scalar is overwritten with the source's value, defaults included.
            CodePage = node.CodePage;
            DataType = node.DataType;
            ErrorOrTruncationOperation = node.ErrorOrTruncationOperation;
            ErrorRowDisposition = node.ErrorRowDisposition;
            Length = node.Length;
            Precision = node.Precision;
            Scale = node.Scale;
            SortOrder = node.SortOrder;
            SortPosition = node.SortPosition;
            SsisDataTypeOverride = node.SsisDataTypeOverride;
            TruncationRowDisposition = node.TruncationRowDisposition;
            // Only custom properties are combined through MergeCollection. The reference is copied
            // as is, so both nodes point at the same external column, and the setter fires the
            // hook on this node.
            MergeCollection(CustomProperties, node.CustomProperties, unboundReferences, mergeBoundXObjects);
            ExternalMetadataColumn = node.ExternalMetadataColumn;
            // The flag list is replaced, not merged: the existing contents are cleared before the
            // source's flags are appended in their order.
            ComparisonFlags.Clear();
            ComparisonFlags.AddRange(node.ComparisonFlags);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each call passes the requested property name together with its own name. The
            // reference and the flag list use dedicated helpers that also receive their BIML
            // attribute or element names.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "CodePage", CodePage);
            EmitAttributeXml(propertyName, "DataType", DataType);
            EmitAttributeXml(propertyName, "ErrorOrTruncationOperation", ErrorOrTruncationOperation);
            EmitAttributeXml(propertyName, "ErrorRowDisposition", ErrorRowDisposition);
            EmitAttributeXml(propertyName, "Length", Length);
            EmitAttributeXml(propertyName, "Precision", Precision);
            EmitAttributeXml(propertyName, "Scale", Scale);
            EmitAttributeXml(propertyName, "SortOrder", SortOrder);
            EmitAttributeXml(propertyName, "SortPosition", SortPosition);
            EmitAttributeXml(propertyName, "SsisDataTypeOverride", SsisDataTypeOverride);
            EmitAttributeXml(propertyName, "TruncationRowDisposition", TruncationRowDisposition);
            EmitReferenceXml(propertyName, "ExternalMetadataColumn", "ExternalMetadataColumnName", ExternalMetadataColumn);
            EmitValueListXml(propertyName, "ComparisonFlags", "ComparisonFlag", ComparisonFlags);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Matches exact, case-sensitive names. Scalars come back boxed, while CustomProperties
            // and ComparisonFlags return the live collections, so a caller that modifies either
            // result changes this node.
            switch (propertyName)
            {
                case "CodePage":
                    return CodePage;
                case "DataType":
                    return DataType;
                case "ErrorOrTruncationOperation":
                    return ErrorOrTruncationOperation;
                case "ErrorRowDisposition":
                    return ErrorRowDisposition;
                case "Length":
                    return Length;
                case "Precision":
                    return Precision;
                case "Scale":
                    return Scale;
                case "SortOrder":
                    return SortOrder;
                case "SortPosition":
                    return SortPosition;
                case "SsisDataTypeOverride":
                    return SsisDataTypeOverride;
                case "TruncationRowDisposition":
                    return TruncationRowDisposition;
                case "CustomProperties":
                    return CustomProperties;
                case "ExternalMetadataColumn":
                    return ExternalMetadataColumn;
                case "ComparisonFlags":
                    return ComparisonFlags;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by reference through every append, so each call knows
            // whether something was already written. The scalar defaults mirror those in
            // GetBimlAttributeFragment.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CodePage", CodePage, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataType", DataType, DbType.Int32);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ErrorOrTruncationOperation", ErrorOrTruncationOperation, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ErrorRowDisposition", ErrorRowDisposition, ErrorRowDisposition.FailComponent);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Length", Length, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Precision", Precision, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Scale", Scale, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SortOrder", SortOrder, SortOrder.None);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SortPosition", SortPosition, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SsisDataTypeOverride", SsisDataTypeOverride, default(SsisDataType));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TruncationRowDisposition", TruncationRowDisposition, TruncationRowDisposition.FailComponent);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "CustomProperties", CustomProperties);
            // The reference helper takes includeNullValues but not includeDefaultValues.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "ExternalMetadataColumn", ExternalMetadataColumn);
            // The flag list is written with the same collection helper as the property nodes, so
            // includeEmptyCollections governs both.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ComparisonFlags", ComparisonFlags);
        }

        public override bool StructureEquals(object value)
        {
            // Returns false for null or another type before asking the base.
            var node = value as AstDataflowOutputColumnNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The chain stops at the first difference. Scalars are compared as boxed values, the
            // string ordinally, the property nodes by structure and the reference by
            // ReferenceStructureEquals. SequenceEqual is order-sensitive, so flags [A, B] and [B,
            // A] are unequal, and lists of different length never match.
            return Equals(CodePage, node.CodePage)
                && Equals(DataType, node.DataType)
                && Equals(ErrorOrTruncationOperation, node.ErrorOrTruncationOperation)
                && Equals(ErrorRowDisposition, node.ErrorRowDisposition)
                && Equals(Length, node.Length)
                && Equals(Precision, node.Precision)
                && Equals(Scale, node.Scale)
                && Equals(SortOrder, node.SortOrder)
                && Equals(SortPosition, node.SortPosition)
                && Equals(SsisDataTypeOverride, node.SsisDataTypeOverride)
                && Equals(TruncationRowDisposition, node.TruncationRowDisposition)
                && CollectionStructureEquals(CustomProperties, node.CustomProperties)
                && ReferenceStructureEquals(ExternalMetadataColumn, node.ExternalMetadataColumn)
                && System.Linq.Enumerable.SequenceEqual(ComparisonFlags, node.ComparisonFlags);
        }
    }
}
