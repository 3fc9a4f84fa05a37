/*
 * Models a data-factory element as a named node owning five typed child collections: linked
 * services, datasets, dataflows, pipelines and triggers. ParseChild matches a wrapper element by
 * name and hands its contents to ParseCollection. A factory delegate turns each inner element name
 * into a concrete node parented to this node, or into null when the name has no case. Writing
 * markup or JSON, duplicating, merging and structural comparison let the base class handle
 * inherited members first. They then walk the five collections in that same fixed order.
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
    public partial class AstAdfDataFactoryNode : AstNamedNode
    {
        /// <summary>
        /// The five collections are created once in the constructor and only exposed through
        /// getters, so callers can add to or clear them but never swap the instance; every method
        /// below visits them in declaration order.
        /// </summary>
        private VulcanCollection<AstAdfLinkedServiceBaseNode> _linkedServices;
        private VulcanCollection<AstAdfDatasetBaseNode> _datasets;
        private VulcanCollection<AstAdfMappingDataflowNode> _dataflows;
        private VulcanCollection<AstAdfPipelineNode> _pipelines;
        private VulcanCollection<AstAdfTriggerBaseNode> _triggers;

        public AstAdfDataFactoryNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Each string given to CreateCollection is also the wrapper name tested in ParseChild
            // and the name passed to EmitCollection, GetPropertyValue and the JSON writer;
            // renaming one without the others separates the collection from its markup.
            _linkedServices = CreateCollection<AstAdfLinkedServiceBaseNode>("LinkedServices");
            _datasets = CreateCollection<AstAdfDatasetBaseNode>("Datasets");
            _dataflows = CreateCollection<AstAdfMappingDataflowNode>("Dataflows");
            _pipelines = CreateCollection<AstAdfPipelineNode>("Pipelines");
            _triggers = CreateCollection<AstAdfTriggerBaseNode>("Triggers");
        }

        /// <summary>
        /// Each binding pairs an element name with the concrete subtype it stands for; this list
        /// must stay in step with the switch in CreateAstAdfLinkedServiceBaseNodeItem, which is
        /// what builds the nodes during parsing.
        /// </summary>
        [AstXNameBinding("SnowflakeLegacy", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfSnowflakeLegacyLinkedServiceNode))]
        [AstXNameBinding("Magneto", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfMagnetoLinkedServiceNode))]
        public VulcanCollection<AstAdfLinkedServiceBaseNode> LinkedServices
        {
            get { return _linkedServices; }
        }

        /// <summary>
        /// Ten dataset element names, each bound to its own subtype; a new dataset kind needs a
        /// binding here and a matching case in CreateAstAdfDatasetBaseNodeItem.
        /// </summary>
        [AstXNameBinding("MagnetoDataset", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfMagnetoDatasetNode))]
        [AstXNameBinding("AmazonS3Dataset", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfAmazonS3DatasetNode))]
        [AstXNameBinding("AzureBlobDataset", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfAzureBlobDatasetNode))]
        [AstXNameBinding("AzureDataLakeGen1Dataset", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfAzureDataLakeGen1DatasetNode))]
        [AstXNameBinding("AzureDataLakeGen2Dataset", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfAzureDataLakeGen2DatasetNode))]
        [AstXNameBinding("FileShareDataset", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfFileShareDatasetNode))]
        [AstXNameBinding("FtpDataset", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfFtpDatasetNode))]
        [AstXNameBinding("HdfsDataset", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfHdfsDatasetNode))]
        [AstXNameBinding("HttpDataset", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfHttpDatasetNode))]
        [AstXNameBinding("SftpDataset", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfSftpDatasetNode))]
        public VulcanCollection<AstAdfDatasetBaseNode> Datasets
        {
            get { return _datasets; }
        }

        /// <summary>
        /// Only one element name is bound, so the collection holds a single concrete type and its
        /// parse factory needs no switch.
        /// </summary>
        [AstXNameBinding("MappingDataflow", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfMappingDataflowNode> Dataflows
        {
            get { return _dataflows; }
        }

        [AstXNameBinding("Pipeline", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfPipelineNode> Pipelines
        {
            get { return _pipelines; }
        }

        public VulcanCollection<AstAdfTriggerBaseNode> Triggers
        {
            get { return _triggers; }
        }

        /// <summary>
        /// The new modifier hides the base class's static of the same name; statics do not dispatch
        /// virtually, so access through the base type yields the base string.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfDataFactoryNode"; }
        }

        /// <summary>
        /// The local name of this node's own element, distinct from the wrapper names of its child
        /// collections.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "DataFactory";
        }

        /// <summary>
        /// Each test claims one wrapper element and returns at once, so a wrapper is handled by
        /// exactly one branch; anything unmatched goes to the base parser.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "LinkedServices", context))
            {
                // The method group is called with the name of each element inside the wrapper and
                // returns either a new node parented to this factory or null.
                ParseCollection<AstAdfLinkedServiceBaseNode>(child, LinkedServices, context, CreateAstAdfLinkedServiceBaseNodeItem);
                return;
            }

            if (IsElement(child, "Datasets", context))
            {
                ParseCollection<AstAdfDatasetBaseNode>(child, Datasets, context, CreateAstAdfDatasetBaseNodeItem);
                return;
            }

            if (IsElement(child, "Dataflows", context))
            {
                // The lambda accepts only MappingDataflow; any other element name gives null,
                // exactly as an unmatched case does in the named factory methods.
                ParseCollection<AstAdfMappingDataflowNode>(child, Dataflows, context, elementName => elementName == "MappingDataflow" ? new AstAdfMappingDataflowNode(this) : null);
                return;
            }

            if (IsElement(child, "Pipelines", context))
            {
                ParseCollection<AstAdfPipelineNode>(child, Pipelines, context, elementName => elementName == "Pipeline" ? new AstAdfPipelineNode(this) : null);
                return;
            }

            if (IsElement(child, "Triggers", context))
            {
                ParseCollection<AstAdfTriggerBaseNode>(child, Triggers, context, elementName => null);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps an element name to a fresh linked-service node parented to this factory; a switch
        /// on string compares ordinally, so a name differing only in letter case falls to default
        /// and yields null.
        /// </summary>
        private AstAdfLinkedServiceBaseNode CreateAstAdfLinkedServiceBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "SnowflakeLegacy":
                    return new AstAdfSnowflakeLegacyLinkedServiceNode(this);
                case "Magneto":
                    return new AstAdfMagnetoLinkedServiceNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same pattern for datasets: one case per binding on Datasets, exact ordinal match, null
        /// for anything else.
        /// </summary>
        private AstAdfDatasetBaseNode CreateAstAdfDatasetBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "MagnetoDataset":
                    return new AstAdfMagnetoDatasetNode(this);
                case "AmazonS3Dataset":
                    return new AstAdfAmazonS3DatasetNode(this);
                case "AzureBlobDataset":
                    return new AstAdfAzureBlobDatasetNode(this);
                case "AzureDataLakeGen1Dataset":
                    return new AstAdfAzureDataLakeGen1DatasetNode(this);
                case "AzureDataLakeGen2Dataset":
                    return new AstAdfAzureDataLakeGen2DatasetNode(this);
                case "FileShareDataset":
                    return new AstAdfFileShareDatasetNode(this);
                case "FtpDataset":
                    return new AstAdfFtpDatasetNode(this);
                case "HdfsDataset":
                    return new AstAdfHdfsDatasetNode(this);
                case "HttpDataset":
                    return new AstAdfHttpDatasetNode(this);
                case "SftpDataset":
                    return new AstAdfSftpDatasetNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Each EmitCollection call sits on the left of || so it always runs; written as
        /// hasChildren || EmitCollection(...), a true from the base or an earlier collection would
        /// short-circuit and skip writing the rest. The result is true when the base or any
        /// collection wrote something.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitCollection(builder, indentCount, "LinkedServices", LinkedServices) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Datasets", Datasets) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Dataflows", Dataflows) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Pipelines", Pipelines) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Triggers", Triggers) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// The counts are tested before the base call and || stops at the first non-empty one; for
        /// example, two pipelines and nothing else returns true without consulting the base.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return LinkedServices.Count > 0 || Datasets.Count > 0 || Dataflows.Count > 0 || Pipelines.Count > 0 || Triggers.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Starts from the base list and appends each collection's items in declaration order; with
        /// one linked service and two datasets the list ends with those three nodes in that order.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_linkedServices != null)
            {
                foreach (AstAdfLinkedServiceBaseNode item in _linkedServices)
                {
                    list.Add(item);
                }
            }
            if (_datasets != null)
            {
                foreach (AstAdfDatasetBaseNode item in _datasets)
                {
                    list.Add(item);
                }
            }
            if (_dataflows != null)
            {
                foreach (AstAdfMappingDataflowNode item in _dataflows)
                {
                    list.Add(item);
                }
            }
            if (_pipelines != null)
            {
                foreach (AstAdfPipelineNode item in _pipelines)
                {
                    list.Add(item);
                }
            }
            if (_triggers != null)
            {
                foreach (AstAdfTriggerBaseNode item in _triggers)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty node of this type with the source's XML mapping names copied;
            // copying the contents is the job of DuplicateInto on such a target.
            return new AstAdfDataFactoryNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs first so inherited members are in place; the type check then
            // throws ArgumentException instead of copying collections into a node of another type.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfDataFactoryNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Each collection is copied with the same duplicateMapping dictionary, which pairs
            // source items with their copies across the whole duplication.
            DuplicateCollection(LinkedServices, result.LinkedServices, duplicateMapping);
            DuplicateCollection(Datasets, result.Datasets, duplicateMapping);
            DuplicateCollection(Dataflows, result.Dataflows, duplicateMapping);
            DuplicateCollection(Pipelines, result.Pipelines, duplicateMapping);
            DuplicateCollection(Triggers, result.Triggers, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast, unlike the as-check in DuplicateInto: a node of another type throws
            // InvalidCastException here.
            var node = (AstAdfDataFactoryNode)frameworkItem;
            MergeCollection(LinkedServices, node.LinkedServices, unboundReferences, mergeBoundXObjects);
            MergeCollection(Datasets, node.Datasets, unboundReferences, mergeBoundXObjects);
            MergeCollection(Dataflows, node.Dataflows, unboundReferences, mergeBoundXObjects);
            MergeCollection(Pipelines, node.Pipelines, unboundReferences, mergeBoundXObjects);
            MergeCollection(Triggers, node.Triggers, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Returns the live collection objects held in the fields, not copies; any other name
            // is resolved by the base class.
            switch (propertyName)
            {
                case "LinkedServices":
                    return LinkedServices;
                case "Datasets":
                    return Datasets;
                case "Dataflows":
                    return Dataflows;
                case "Pipelines":
                    return Pipelines;
                case "Triggers":
                    return Triggers;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The single includeLeadingComma flag is passed by ref through the base call and each
            // append, so every call sees the value the previous one left behind.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "LinkedServices", LinkedServices);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Datasets", Datasets);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Dataflows", Dataflows);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Pipelines", Pipelines);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Triggers", Triggers);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAdfDataFactoryNode;
            // Returns false at once for null or a different type; collections are compared only
            // after the base members match, and && stops at the first collection that differs.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return CollectionStructureEquals(LinkedServices, node.LinkedServices)
                && CollectionStructureEquals(Datasets, node.Datasets)
                && CollectionStructureEquals(Dataflows, node.Dataflows)
                && CollectionStructureEquals(Pipelines, node.Pipelines)
                && CollectionStructureEquals(Triggers, node.Triggers);
        }
    }
}
