/*
 * Models a copy activity with one source child and one sink child, each chosen from a fixed set of
 * element names that map to concrete source and sink node types. ParseChild routes an element to
 * Source or Sink by its name, and ParseSingleton builds the node through
 * CreateAstAdfDatasetSourceBaseNodeItem or CreateAstAdfDatasetSinkBaseNodeItem. The same name sets
 * appear in three places: the property bindings, ParseChild's conditions and the factory switches.
 * A new source or sink type has to be added to all three. Validate reports each child that is
 * null.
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
    public partial class AstAdfCopyActivityNode : AstAdfActivityBaseNode
    {
        /// <summary>
        /// Holds whichever concrete source was parsed or assigned; only the subtypes listed on the
        /// Source property are bound to element names.
        /// </summary>
        private AstAdfDatasetSourceBaseNode _source;
        /// <summary>
        /// Counters handed to SetChild along with each child field.
        /// </summary>
        private int _sourceSetCount;
        private AstAdfDatasetSinkBaseNode _sink;
        private int _sinkSetCount;

        public AstAdfCopyActivityNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Each binding ties one element name to a concrete subtype through SubtypeOverride, so in
        /// markup the element name itself, not a wrapper, identifies the source type. The true
        /// marks Source as required.
        /// </summary>
        [AstXNameBinding("MagnetoSource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfMagnetoSourceNode))]
        [AstXNameBinding("AmazonS3Source", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfAmazonS3SourceNode))]
        [AstXNameBinding("AzureBlobSource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfAzureBlobSourceNode))]
        [AstXNameBinding("AzureDataLakeGen1Source", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfAzureDataLakeGen1SourceNode))]
        [AstXNameBinding("AzureDataLakeGen2Source", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfAzureDataLakeGen2SourceNode))]
        [AstXNameBinding("FileShareSource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfFileShareSourceNode))]
        [AstXNameBinding("FtpSource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfFtpSourceNode))]
        [AstXNameBinding("HdfsSource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfHdfsSourceNode))]
        [AstXNameBinding("SftpSource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfSftpSourceNode))]
        [AstXNameBinding("SalesforceSource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfSalesforceSourceNode))]
        [AstXNameBinding("SalesforceServiceCloudSource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfSalesforceServiceCloudSourceNode))]
        public AstAdfDatasetSourceBaseNode Source
        {
            get { return _source; }
            set { SetChild(ref _source, value, "Source", ref _sourceSetCount); }
        }

        /// <summary>
        /// Seven sink element names, each bound to its own sink subtype. These names must stay in
        /// step with ParseChild and CreateAstAdfDatasetSinkBaseNodeItem.
        /// </summary>
        [AstXNameBinding("AzureCosmosDbSink", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfAzureCosmosDbSinkNode))]
        [AstXNameBinding("AzureCosmosDbMongoDbSink", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfAzureCosmosDbMongoDbSinkNode))]
        [AstXNameBinding("AzureSearchIndexSink", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfAzureSearchIndexSinkNode))]
        [AstXNameBinding("AzureTableSink", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfAzureTableSinkNode))]
        [AstXNameBinding("DynamicsCrmSink", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfDynamicsCrmSinkNode))]
        [AstXNameBinding("SalesforceSink", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfSalesforceSinkNode))]
        [AstXNameBinding("SapCloudForCustomerSink", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstAdfSapCloudForCustomerSinkNode))]
        public AstAdfDatasetSinkBaseNode Sink
        {
            get { return _sink; }
            set { SetChild(ref _sink, value, "Sink", ref _sinkSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfCopyActivityNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "Copy";
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // An element named with one of the eleven source names becomes the Source, and the
            // factory passed to ParseSingleton picks the concrete type. For example, an FtpSource
            // element reaches the FtpSource case and yields an AstAdfFtpSourceNode parented to
            // this activity.
            if (IsElement(child, "MagnetoSource", context) || IsElement(child, "AmazonS3Source", context) || IsElement(child, "AzureBlobSource", context) || IsElement(child, "AzureDataLakeGen1Source", context) || IsElement(child, "AzureDataLakeGen2Source", context) || IsElement(child, "FileShareSource", context) || IsElement(child, "FtpSource", context) || IsElement(child, "HdfsSource", context) || IsElement(child, "SftpSource", context) || IsElement(child, "SalesforceSource", context) || IsElement(child, "SalesforceServiceCloudSource", context))
            {
                Source = ParseSingleton<AstAdfDatasetSourceBaseNode>(child, "Source", context, CreateAstAdfDatasetSourceBaseNodeItem);
                return;
            }

            // The seven sink names are routed the same way; an AzureTableSink element, for
            // example, produces an AstAdfAzureTableSinkNode. Elements that match neither list go
            // to the base parser.
            if (IsElement(child, "AzureCosmosDbSink", context) || IsElement(child, "AzureCosmosDbMongoDbSink", context) || IsElement(child, "AzureSearchIndexSink", context) || IsElement(child, "AzureTableSink", context) || IsElement(child, "DynamicsCrmSink", context) || IsElement(child, "SalesforceSink", context) || IsElement(child, "SapCloudForCustomerSink", context))
            {
                Sink = ParseSingleton<AstAdfDatasetSinkBaseNode>(child, "Sink", context, CreateAstAdfDatasetSinkBaseNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps an element name to a new source node whose parent is this activity, and returns
        /// null for names outside the switch. The cases list the same eleven names as ParseChild's
        /// condition and the Source bindings.
        /// </summary>
        private AstAdfDatasetSourceBaseNode CreateAstAdfDatasetSourceBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "MagnetoSource":
                    return new AstAdfMagnetoSourceNode(this);
                case "AmazonS3Source":
                    return new AstAdfAmazonS3SourceNode(this);
                case "AzureBlobSource":
                    return new AstAdfAzureBlobSourceNode(this);
                case "AzureDataLakeGen1Source":
                    return new AstAdfAzureDataLakeGen1SourceNode(this);
                case "AzureDataLakeGen2Source":
                    return new AstAdfAzureDataLakeGen2SourceNode(this);
                case "FileShareSource":
                    return new AstAdfFileShareSourceNode(this);
                case "FtpSource":
                    return new AstAdfFtpSourceNode(this);
                case "HdfsSource":
                    return new AstAdfHdfsSourceNode(this);
                case "SftpSource":
                    return new AstAdfSftpSourceNode(this);
                case "SalesforceSource":
                    return new AstAdfSalesforceSourceNode(this);
                case "SalesforceServiceCloudSource":
                    return new AstAdfSalesforceServiceCloudSourceNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sink counterpart of the source factory: seven cases matching the Sink bindings and
        /// ParseChild's sink condition, and null for any other name.
        /// </summary>
        private AstAdfDatasetSinkBaseNode CreateAstAdfDatasetSinkBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "AzureCosmosDbSink":
                    return new AstAdfAzureCosmosDbSinkNode(this);
                case "AzureCosmosDbMongoDbSink":
                    return new AstAdfAzureCosmosDbMongoDbSinkNode(this);
                case "AzureSearchIndexSink":
                    return new AstAdfAzureSearchIndexSinkNode(this);
                case "AzureTableSink":
                    return new AstAdfAzureTableSinkNode(this);
                case "DynamicsCrmSink":
                    return new AstAdfDynamicsCrmSinkNode(this);
                case "SalesforceSink":
                    return new AstAdfSalesforceSinkNode(this);
                case "SapCloudForCustomerSink":
                    return new AstAdfSapCloudForCustomerSinkNode(this);
                default:
                    return null;
            }
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Base children are written first, then Source, then Sink. Each EmitChild sits left of
            // || so it runs even when an earlier step already returned true; with the operands
            // swapped, a true hasChildren would skip writing the source or sink.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, Source) || hasChildren;
            hasChildren = EmitChild(builder, indentCount, Sink) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Either child alone is enough. There are no side effects here, so the short-circuit
            // only saves work.
            return Source != null || Sink != null || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Base nodes come first, then Source and Sink in that order, each only when it is not
            // null. A copy activity with neither adds nothing to the base list.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (Source != null)
            {
                list.Add(Source);
            }
            if (Sink != null)
            {
                list.Add(Sink);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Required-ness is tested on the current value, not on _sourceSetCount, so a Source
            // that was assigned and later set back to null is also reported. Each missing child is
            // reported separately, so an empty activity yields two reports.
            if (Source == null)
            {
                ReportRequired(validationReporter, "Source");
            }
            if (Sink == null)
            {
                ReportRequired(validationReporter, "Sink");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty copy activity under parentItem with only the XmlMapping property
            // and element names copied; Source and Sink start unset.
            return new AstAdfCopyActivityNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // A target of any other type throws ArgumentException. Each child goes through
            // DuplicateChild with the shared duplicateMapping rather than being assigned directly.
            var result = targetItem as AstAdfCopyActivityNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Source = DuplicateChild(Source, duplicateMapping);
            result.Sink = DuplicateChild(Sink, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so merging from a node of another type throws
            // InvalidCastException. Each child is combined by MergeChild from this node's current
            // child and the incoming one, and the result is assigned back through the setter.
            var node = (AstAdfCopyActivityNode)frameworkItem;
            Source = MergeChild(Source, node.Source, unboundReferences, mergeBoundXObjects);
            Sink = MergeChild(Sink, node.Sink, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // Source and Sink use EmitChildXml, not the wrapped helper, matching their
            // bare-element form in markup. index is forwarded only to the base call.
            EmitChildXml(propertyName, "Source", Source);
            EmitChildXml(propertyName, "Sink", Sink);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                // Returns the child nodes themselves; any other name, compared case-sensitively,
                // goes to the base lookup.
                case "Source":
                    return Source;
                case "Sink":
                    return Sink;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Source is appended before Sink, both after the base properties. includeLeadingComma
            // is threaded by reference through every call, so the comma state carries across them.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Source", Source);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Sink", Sink);
        }

        public override bool StructureEquals(object value)
        {
            // A null value, or one of another type, returns false before the base comparison runs.
            // Otherwise both children must match under ChildStructureEquals, with Source checked
            // first.
            var node = value as AstAdfCopyActivityNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ChildStructureEquals(Source, node.Source)
                && ChildStructureEquals(Sink, node.Sink);
        }
    }
}
