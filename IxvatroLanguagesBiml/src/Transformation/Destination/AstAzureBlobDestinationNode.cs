/*
 * Describes a dataflow destination that writes to Azure Blob storage. Its data is a blob name and
 * container, a compression flag, an optional compression child, a connection reference, an
 * optional format child of one of three types, and a collection of column mappings. Plain values
 * and child nodes are owned definitions, while the connection is a reference. Parsing records the
 * connection name as an unbound reference, and BindReference later resolves it through a symbol
 * table. Each serialization and copy override runs the base step first and then handles the
 * properties in a fixed order, with separate helpers for values, children, the reference and the
 * collection. Two private factories map element names to concrete subtypes for the format and the
 * columns.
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
using Ixvatro.Languages.Biml.Transformation;

namespace Ixvatro.Languages.Biml.Transformation.Destination
{
    public partial class AstAzureBlobDestinationNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// Each value, child and reference field has a counter that its setter passes by reference
        /// to SetValue, SetChild or SetReference; the column collection has no counter.
        /// </summary>
        private string _blob;
        private int _blobSetCount;
        private string _blobContainer;
        private int _blobContainerSetCount;
        private bool _compressFile;
        private int _compressFileSetCount;
        private AstAzureBlobCompressionNode _compression;
        private int _compressionSetCount;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private AstAdfFormatBaseNode _format;
        private int _formatSetCount;
        private VulcanCollection<AstDataflowColumnMappingNode> _columns;

        public AstAzureBlobDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Created in the constructor, so Columns has an instance before any parsing or
            // emission.
            _columns = CreateCollection<AstDataflowColumnMappingNode>("Columns");
        }

        [AstXNameBinding("Blob", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Blob
        {
            get { return _blob; }
            set { SetValue(ref _blob, value, "Blob", ref _blobSetCount); }
        }

        [AstXNameBinding("BlobContainer", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string BlobContainer
        {
            get { return _blobContainer; }
            set { SetValue(ref _blobContainer, value, "BlobContainer", ref _blobContainerSetCount); }
        }

        [AstXNameBinding("CompressFile", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CompressFile
        {
            get { return _compressFile; }
            set { SetValue(ref _compressFile, value, "CompressFile", ref _compressFileSetCount); }
        }

        [AstXNameBinding("Compression", PropertyRole.Definition, SchemaType.Child, false)]
        public AstAzureBlobCompressionNode Compression
        {
            get { return _compression; }
            // Assigned through SetChild rather than SetValue, which marks Compression as an owned
            // subnode rather than a plain value.
            set { SetChild(ref _compression, value, "Compression", ref _compressionSetCount); }
        }

        /// <summary>
        /// In markup the connection appears as a ConnectionName attribute, while the property holds
        /// the resolved node.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                // Runs after every set, including the null from ForceNull and the values assigned
                // during binding, merging and duplication.
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// A partial method, so a body is optional; without one, the call in the Connection setter
        /// has no effect.
        /// </summary>
        partial void OnConnectionChanged();

        /// <summary>
        /// Three element names bind to the single Format property, each selecting a concrete
        /// subtype, so only one format child is held at a time.
        /// </summary>
        [AstXNameBinding("TextFormat", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfTextFormatNode))]
        [AstXNameBinding("DelimitedTextFormat", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfDelimitedTextFormatNode))]
        [AstXNameBinding("AvroFormat", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdfAvroFormatNode))]
        public AstAdfFormatBaseNode Format
        {
            get { return _format; }
            set { SetChild(ref _format, value, "Format", ref _formatSetCount); }
        }

        /// <summary>
        /// Four element names bind to Columns, each selecting a concrete mapping subtype; "Column"
        /// maps to the base mapping type itself.
        /// </summary>
        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDataflowColumnMappingNode))]
        [AstXNameBinding("FuzzyGroupingColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyGroupingColumnMappingNode))]
        [AstXNameBinding("FuzzyLookupColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyLookupColumnMappingNode))]
        [AstXNameBinding("UnpivotColumn", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnpivotColumnNode))]
        public VulcanCollection<AstDataflowColumnMappingNode> Columns
        {
            get { return _columns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAzureBlobDestinationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // The Biml element name for this node; it differs from FriendlyTypeNameStatic.
            return "AzureBlobDestination";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Blob, BlobContainer and CompressFile are converted and assigned immediately;
            // unrecognised attributes fall through to the base.
            if (attribute.Name == "Blob")
            {
                ParseAttributeValue<string>(attribute, "Blob", value => Blob = value);
                return;
            }

            if (attribute.Name == "BlobContainer")
            {
                ParseAttributeValue<string>(attribute, "BlobContainer", value => BlobContainer = value);
                return;
            }

            if (attribute.Name == "CompressFile")
            {
                ParseAttributeValue<bool>(attribute, "CompressFile", value => CompressFile = value);
                return;
            }

            if (attribute.Name == "ConnectionName")
            {
                // The connection name is not resolved here; it is stored as an unbound reference
                // under the property name "Connection" for BindReference to resolve later.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Compression", context))
            {
                // The factory ignores the element name because Compression has only one node type.
                Compression = ParseSingleton<AstAzureBlobCompressionNode>(child, "Compression", context, elementName => new AstAzureBlobCompressionNode(this));
                return;
            }

            // Any of the three format element names routes to the same Format property.
            if (IsElement(child, "TextFormat", context) || IsElement(child, "DelimitedTextFormat", context) || IsElement(child, "AvroFormat", context))
            {
                // The property name passed is "Format", while CreateAstAdfFormatBaseNodeItem picks
                // the subtype from the element name.
                Format = ParseSingleton<AstAdfFormatBaseNode>(child, "Format", context, CreateAstAdfFormatBaseNodeItem);
                return;
            }

            if (IsElement(child, "Columns", context))
            {
                // Each element inside Columns is created by CreateAstDataflowColumnMappingNodeItem
                // according to its name.
                ParseCollection<AstDataflowColumnMappingNode>(child, Columns, context, CreateAstDataflowColumnMappingNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps a format element name to its concrete node, parented to this destination; for
        /// example, "DelimitedTextFormat" yields an AstAdfDelimitedTextFormatNode, and any unknown
        /// name yields null.
        /// </summary>
        private AstAdfFormatBaseNode CreateAstAdfFormatBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "TextFormat":
                    return new AstAdfTextFormatNode(this);
                case "DelimitedTextFormat":
                    return new AstAdfDelimitedTextFormatNode(this);
                case "AvroFormat":
                    return new AstAdfAvroFormatNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a column element name to its mapping subtype, parented to this destination; unknown
        /// names yield null and are left to ParseCollection.
        /// </summary>
        private AstDataflowColumnMappingNode CreateAstDataflowColumnMappingNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "Column":
                    return new AstDataflowColumnMappingNode(this);
                case "FuzzyGroupingColumnMapping":
                    return new AstFuzzyGroupingColumnMappingNode(this);
                case "FuzzyLookupColumnMapping":
                    return new AstFuzzyLookupColumnMappingNode(this);
                case "UnpivotColumn":
                    return new AstUnpivotColumnNode(this);
                default:
                    return null;
            }
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            // Only Connection is resolved here. The value is looked up as a connection node in the
            // symbol table, and on success it is assigned through the setter and true is returned.
            if (propertyName == "Connection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Connection = referenceValue;
                    return true;
                }
            }

            // Reached for other properties and for a connection lookup that returned null; both
            // cases are handled by the base class.
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Unlike BindReference, the base call still runs after Connection has been cleared.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Null is the default for the strings and false for CompressFile; the connection is
            // written as a ConnectionName attribute taken from the referenced node.
            EmitAttribute(builder, "Blob", Blob, null);
            EmitAttribute(builder, "BlobContainer", BlobContainer, null);
            EmitAttribute(builder, "CompressFile", CompressFile, default(bool));
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Emits base children, then Compression, Format and Columns in that order. Each helper
            // call sits before "|| hasChildren" so that it always runs.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, Compression) || hasChildren;
            hasChildren = EmitChild(builder, indentCount, Format) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Should agree with GetBimlChildFragment: true if either optional child is set, any
            // column exists, or the base has children.
            return Compression != null || Format != null || Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Appends Compression, then Format, then each column after the base items; children
            // that are null are skipped.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (Compression != null)
            {
                list.Add(Compression);
            }
            if (Format != null)
            {
                list.Add(Format);
            }
            if (_columns != null)
            {
                foreach (AstDataflowColumnMappingNode item in _columns)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty node of the same type under the new parent, copying only the XML
            // mapping names.
            return new AstAzureBlobDestinationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy happens before the type check, so a wrong-type target already holds
            // the base data when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAzureBlobDestinationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.Blob = Blob;
            result.BlobContainer = BlobContainer;
            result.CompressFile = CompressFile;
            // Children go through DuplicateChild and the connection through DuplicateReference,
            // both sharing duplicateMapping; columns are copied into the target's existing
            // collection.
            result.Compression = DuplicateChild(Compression, duplicateMapping);
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.Format = DuplicateChild(Format, duplicateMapping);
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast: a source of another type throws InvalidCastException after the base
            // merge.
            var node = (AstAzureBlobDestinationNode)frameworkItem;
            // Scalars and the connection are overwritten from the source even when it holds null
            // or false; children are replaced by whatever MergeChild returns, and columns merge
            // into this node's collection.
            Blob = node.Blob;
            BlobContainer = node.BlobContainer;
            CompressFile = node.CompressFile;
            Compression = MergeChild(Compression, node.Compression, unboundReferences, mergeBoundXObjects);
            Connection = node.Connection;
            Format = MergeChild(Format, node.Format, unboundReferences, mergeBoundXObjects);
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "Blob", Blob);
            EmitAttributeXml(propertyName, "BlobContainer", BlobContainer);
            EmitAttributeXml(propertyName, "CompressFile", CompressFile);
            // The reference is identified both by its property name "Connection" and by its
            // attribute name "ConnectionName".
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitChildXml(propertyName, "Compression", Compression);
            EmitChildXml(propertyName, "Format", Format);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Exact-name lookup that returns the current values; unknown names go to the base.
            switch (propertyName)
            {
                case "Blob":
                    return Blob;
                case "BlobContainer":
                    return BlobContainer;
                case "CompressFile":
                    return CompressFile;
                case "Compression":
                    return Compression;
                case "Connection":
                    return Connection;
                case "Format":
                    return Format;
                case "Columns":
                    return Columns;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Blob", Blob, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BlobContainer", BlobContainer, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CompressFile", CompressFile, default(bool));
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Compression", Compression);
            // The connection is written as a reference rather than a nested object, and its null
            // case is controlled only by includeNullValues.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Format", Format);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstAzureBlobDestinationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Compares in the same order as the other overrides. The connection uses
            // ReferenceStructureEquals rather than ChildStructureEquals because this node does not
            // own it, and && stops at the first mismatch.
            return Equals(Blob, node.Blob)
                && Equals(BlobContainer, node.BlobContainer)
                && Equals(CompressFile, node.CompressFile)
                && ChildStructureEquals(Compression, node.Compression)
                && ReferenceStructureEquals(Connection, node.Connection)
                && ChildStructureEquals(Format, node.Format)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
