/*
 * Serves as the base for dataflow components tied to a dataset. On top of the inherited output
 * stream it adds a required dataset reference, a batch size, schema-drift and schema-validation
 * flags, a column list, optional partition settings and a partition option. The DatasetName
 * attribute is not resolved during parsing: ParseAttribute records it as an unbound reference
 * under the property name "Dataset". BindReference later looks that name up in a symbol table and
 * assigns it, so the string must match in both places. Validate reports a dataset left null, and
 * the other operations handle members in one fixed order after the base.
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
    public abstract partial class AstAdfDataflowDatasetBaseNode : AstAdfDataflowComponentBaseNode
    {
        /// <summary>
        /// Each field has a set counter passed by ref to SetValue, SetChild or SetReference with
        /// its property name; the initializers, true for AllowSchemaDrift and None for
        /// PartitionOption, are the defaults repeated in the emit and JSON calls.
        /// </summary>
        private AstAdfDatasetBaseNode _dataset;
        private int _datasetSetCount;
        private int _batchSize;
        private int _batchSizeSetCount;
        private bool _allowSchemaDrift = true;
        private int _allowSchemaDriftSetCount;
        private bool _validateSchema;
        private int _validateSchemaSetCount;
        /// <summary>
        /// Created in the constructor and exposed without a setter, so the collection instance
        /// stays the same for the node's lifetime.
        /// </summary>
        private VulcanCollection<AstAdfDataflowColumnNode> _columns;
        /// <summary>
        /// Unlike Columns, this child stays null until a PartitionSettings element is parsed or the
        /// property is assigned.
        /// </summary>
        private AstAdfDataflowPartitionSettingsNode _partitionSettings;
        private int _partitionSettingsSetCount;
        private AdfDataflowPartitionOption _partitionOption = AdfDataflowPartitionOption.None;
        private int _partitionOptionSetCount;

        protected AstAdfDataflowDatasetBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstAdfDataflowColumnNode>("Columns");
        }

        /// <summary>
        /// The attribute carries a name that resolves to a dataset node later, not the node itself;
        /// Validate reports the property as required when it ends up null.
        /// </summary>
        [AstXNameBinding("DatasetName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstAdfDatasetBaseNode Dataset
        {
            get { return _dataset; }
            set
            {
                // SetReference runs first so the hook sees the new value; every write, including
                // binding, merging and ForceNull, passes through here and calls the hook.
                SetReference(ref _dataset, value, "Dataset", ref _datasetSetCount);
                OnDatasetChanged();
            }
        }

        /// <summary>
        /// A partial method: calling it does nothing unless some part of this partial class gives
        /// it a body.
        /// </summary>
        partial void OnDatasetChanged();

        [AstXNameBinding("BatchSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int BatchSize
        {
            get { return _batchSize; }
            set { SetValue(ref _batchSize, value, "BatchSize", ref _batchSizeSetCount); }
        }

        /// <summary>
        /// Exposes the same zero that GetBimlAttributeFragment and GetJson pass as BatchSize's
        /// default.
        /// </summary>
        public static int BatchSizeDefaultValue
        {
            get { return default(int); }
        }

        [AstXNameBinding("AllowSchemaDrift", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AllowSchemaDrift
        {
            get { return _allowSchemaDrift; }
            set { SetValue(ref _allowSchemaDrift, value, "AllowSchemaDrift", ref _allowSchemaDriftSetCount); }
        }

        [AstXNameBinding("ValidateSchema", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ValidateSchema
        {
            get { return _validateSchema; }
            set { SetValue(ref _validateSchema, value, "ValidateSchema", ref _validateSchemaSetCount); }
        }

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfDataflowColumnNode> Columns
        {
            get { return _columns; }
        }

        [AstXNameBinding("PartitionSettings", PropertyRole.Definition, SchemaType.Child, false)]
        public AstAdfDataflowPartitionSettingsNode PartitionSettings
        {
            get { return _partitionSettings; }
            set { SetChild(ref _partitionSettings, value, "PartitionSettings", ref _partitionSettingsSetCount); }
        }

        [AstXNameBinding("PartitionOption", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AdfDataflowPartitionOption PartitionOption
        {
            get { return _partitionOption; }
            set { SetValue(ref _partitionOption, value, "PartitionOption", ref _partitionOptionSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfDataflowDatasetBaseNode"; }
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Only the attribute is recorded here and no lookup happens during parsing; the name
            // is resolved when BindReference is later called with propertyName "Dataset".
            if (attribute.Name == "DatasetName")
            {
                AddUnboundReference("Dataset", attribute, context);
                return;
            }

            if (attribute.Name == "BatchSize")
            {
                ParseAttributeValue<int>(attribute, "BatchSize", value => BatchSize = value);
                return;
            }

            if (attribute.Name == "AllowSchemaDrift")
            {
                // Boolean attributes use the same converter; AllowSchemaDrift="false" clears a
                // flag that starts as true.
                ParseAttributeValue<bool>(attribute, "AllowSchemaDrift", value => AllowSchemaDrift = value);
                return;
            }

            if (attribute.Name == "ValidateSchema")
            {
                ParseAttributeValue<bool>(attribute, "ValidateSchema", value => ValidateSchema = value);
                return;
            }

            if (attribute.Name == "PartitionOption")
            {
                ParseAttributeValue<AdfDataflowPartitionOption>(attribute, "PartitionOption", value => PartitionOption = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Columns", context))
            {
                // Inside the Columns wrapper only Column elements produce nodes; any other name
                // gives null.
                ParseCollection<AstAdfDataflowColumnNode>(child, Columns, context, elementName => elementName == "Column" ? new AstAdfDataflowColumnNode(this) : null);
                return;
            }

            if (IsElement(child, "PartitionSettings", context))
            {
                // The factory ignores the element name and always builds a new settings node
                // parented here; the parsed result replaces any earlier settings.
                PartitionSettings = ParseSingleton<AstAdfDataflowPartitionSettingsNode>(child, "PartitionSettings", context, elementName => new AstAdfDataflowPartitionSettingsNode(this));
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// For "Dataset" the name is looked up as an AstAdfDatasetBaseNode; on a hit it is assigned
        /// and true is returned. On a miss control falls to the base, Dataset stays null, and
        /// Validate later reports it as required.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Dataset")
            {
                AstAdfDatasetBaseNode referenceValue = LookupReference<AstAdfDatasetBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Dataset = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clears through the setter so the change hook runs, then lets the base handle the
            // same property name as well.
            if (propertyName == "Dataset")
            {
                Dataset = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Writes the Dataset reference under the DatasetName attribute, the same name
            // ParseAttribute reads back.
            EmitReferenceAttribute(builder, "DatasetName", Dataset);
            EmitAttribute(builder, "BatchSize", BatchSize, default(int));
            // Passes true to match the field initializer; change both together.
            EmitAttribute(builder, "AllowSchemaDrift", AllowSchemaDrift, true);
            EmitAttribute(builder, "ValidateSchema", ValidateSchema, default(bool));
            EmitAttribute(builder, "PartitionOption", PartitionOption, AdfDataflowPartitionOption.None);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The emit calls sit left of || so both run even when the base already wrote children;
            // swapping the operands would skip them.
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            hasChildren = EmitChild(builder, indentCount, PartitionSettings) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Columns is created in the constructor, so its Count is read directly;
            // PartitionSettings is optional and tested for null.
            return Columns.Count > 0 || PartitionSettings != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Appends after the base items, which include the output stream when set: each column
            // in order, then the partition settings if present; two columns and no settings add
            // two items.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columns != null)
            {
                foreach (AstAdfDataflowColumnNode item in _columns)
                {
                    list.Add(item);
                }
            }
            if (PartitionSettings != null)
            {
                list.Add(PartitionSettings);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Only the reference is checked; a DatasetName that failed to bind leaves Dataset null
            // and is reported the same way as a missing attribute.
            if (Dataset == null)
            {
                ReportRequired(validationReporter, "Dataset");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfDataflowDatasetBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The reference goes through DuplicateReference with the shared mapping, while the
            // columns and partition settings are copied as owned children.
            result.Dataset = DuplicateReference(Dataset, duplicateMapping);
            result.BatchSize = BatchSize;
            result.AllowSchemaDrift = AllowSchemaDrift;
            result.ValidateSchema = ValidateSchema;
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
            result.PartitionSettings = DuplicateChild(PartitionSettings, duplicateMapping);
            result.PartitionOption = PartitionOption;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstAdfDataflowDatasetBaseNode)frameworkItem;
            // The reference and scalar values are taken from the other node unconditionally; a
            // BatchSize of 500 here becomes 0 if the other node holds 0. Columns and settings are
            // merged through MergeCollection and MergeChild instead.
            Dataset = node.Dataset;
            BatchSize = node.BatchSize;
            AllowSchemaDrift = node.AllowSchemaDrift;
            ValidateSchema = node.ValidateSchema;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
            PartitionSettings = MergeChild(PartitionSettings, node.PartitionSettings, unboundReferences, mergeBoundXObjects);
            PartitionOption = node.PartitionOption;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // The reference is keyed by the property name Dataset but written under the attribute
            // name DatasetName.
            EmitReferenceXml(propertyName, "Dataset", "DatasetName", Dataset);
            EmitAttributeXml(propertyName, "BatchSize", BatchSize);
            EmitAttributeXml(propertyName, "AllowSchemaDrift", AllowSchemaDrift);
            EmitAttributeXml(propertyName, "ValidateSchema", ValidateSchema);
            EmitAttributeXml(propertyName, "PartitionOption", PartitionOption);
            EmitChildXml(propertyName, "PartitionSettings", PartitionSettings);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Columns and PartitionSettings return the live objects held by this node.
            switch (propertyName)
            {
                case "Dataset":
                    return Dataset;
                case "BatchSize":
                    return BatchSize;
                case "AllowSchemaDrift":
                    return AllowSchemaDrift;
                case "ValidateSchema":
                    return ValidateSchema;
                case "Columns":
                    return Columns;
                case "PartitionSettings":
                    return PartitionSettings;
                case "PartitionOption":
                    return PartitionOption;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Dataset is appended as a reference and takes no default value; the scalar values
            // pass the same defaults as the markup emitter.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Dataset", Dataset);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BatchSize", BatchSize, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AllowSchemaDrift", AllowSchemaDrift, true);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ValidateSchema", ValidateSchema, default(bool));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "PartitionSettings", PartitionSettings);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "PartitionOption", PartitionOption, AdfDataflowPartitionOption.None);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfDataflowDatasetBaseNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The reference is compared with ReferenceStructureEquals, children by structure and
            // scalars by value; && stops at the first mismatch.
            return ReferenceStructureEquals(Dataset, node.Dataset)
                && Equals(BatchSize, node.BatchSize)
                && Equals(AllowSchemaDrift, node.AllowSchemaDrift)
                && Equals(ValidateSchema, node.ValidateSchema)
                && CollectionStructureEquals(Columns, node.Columns)
                && ChildStructureEquals(PartitionSettings, node.PartitionSettings)
                && Equals(PartitionOption, node.PartitionOption);
        }
    }
}
