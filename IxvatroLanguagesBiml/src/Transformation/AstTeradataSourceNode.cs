/*
 * Models a TeradataSource dataflow element. It holds a connection reference, a query resource
 * child, a collection of column mappings, two output paths, and numeric, string and flag settings.
 * Parsing takes three routes: plain attributes are converted and assigned at once, ConnectionName
 * is queued as an unbound reference for BindReference, and child elements are built by factory
 * methods keyed on the element name. The constructor creates the Columns collection and the Error
 * and Output paths, which later parse, duplicate and merge steps fill, replace or merge into. The
 * emit, duplicate, merge and JSON overrides call their base version first and then visit the
 * properties in one fixed order.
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
    public partial class AstTeradataSourceNode : AstSourceTransformationNode
    {
        /// <summary>
        /// ErrorPath and OutputPath are child nodes built by the constructor, so they are non-null
        /// on a new node until something assigns over them.
        /// </summary>
        private AstDataflowOutputPathNode _errorPath;
        /// <summary>
        /// Each field's counter is only ever passed by ref into SetChild, SetValue or SetReference;
        /// nothing else in this class reads it.
        /// </summary>
        private int _errorPathSetCount;
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        /// <summary>
        /// The int fields start at 0, the flags at false, the enum at its zero value and the
        /// strings at null. These are the same default(...) and null values passed when emitting
        /// Biml and JSON.
        /// </summary>
        private int _blockSize;
        private int _blockSizeSetCount;
        private int _bufferMaxSize;
        private int _bufferMaxSizeSetCount;
        private TeradataBufferMode _bufferMode;
        private int _bufferModeSetCount;
        /// <summary>
        /// Assigned when BindReference resolves the ConnectionName text, cleared by ForceNull, and
        /// otherwise set by duplicating, merging or direct assignment.
        /// </summary>
        private AstConnectionNode _connection;
        private int _connectionSetCount;
        private int _defaultCodePage;
        private int _defaultCodePageSetCount;
        private string _detailedTracingFile;
        private int _detailedTracingFileSetCount;
        private int _detailedTracingLevel;
        private int _detailedTracingLevelSetCount;
        private int _maximumSessionCount;
        private int _maximumSessionCountSetCount;
        private int _minimumSessionCount;
        private int _minimumSessionCountSetCount;
        /// <summary>
        /// Typed as the base resource node; the concrete subclass it holds depends on which element
        /// name reached CreateAstTaskResourceNodeItem.
        /// </summary>
        private AstTaskResourceNode _query;
        private int _querySetCount;
        private string _queryBandSessionInfo;
        private int _queryBandSessionInfoSetCount;
        private bool _useDataEncryption;
        private int _useDataEncryptionSetCount;
        private bool _useExtendedStringColumnsAllocation;
        private int _useExtendedStringColumnsAllocationSetCount;
        /// <summary>
        /// Created once in the constructor and exposed without a setter. Parsing, duplicating and
        /// merging therefore all fill this one collection instead of replacing it.
        /// </summary>
        private VulcanCollection<AstDataflowColumnMappingNode> _columns;

        public AstTeradataSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The collection is created before the paths and is given the name Columns, the same
            // name ParseChild matches and GetPropertyValue answers to.
            _columns = CreateCollection<AstDataflowColumnMappingNode>("Columns");
            // Both default paths get this node as parent and the fixed names Error and Output.
            // DuplicateInto later replaces them, and MergeFrom passes them to MergeChild.
            ErrorPath = new AstDataflowOutputPathNode(this) { Name = "Error" };
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
        }

        [AstXNameBinding("ErrorPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode ErrorPath
        {
            get { return _errorPath; }
            // Children go through SetChild, references through SetReference and plain settings
            // through SetValue, each with its own counter.
            set { SetChild(ref _errorPath, value, "ErrorPath", ref _errorPathSetCount); }
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("BlockSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int BlockSize
        {
            get { return _blockSize; }
            set { SetValue(ref _blockSize, value, "BlockSize", ref _blockSizeSetCount); }
        }

        [AstXNameBinding("BufferMaxSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int BufferMaxSize
        {
            get { return _bufferMaxSize; }
            set { SetValue(ref _bufferMaxSize, value, "BufferMaxSize", ref _bufferMaxSizeSetCount); }
        }

        [AstXNameBinding("BufferMode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TeradataBufferMode BufferMode
        {
            get { return _bufferMode; }
            set { SetValue(ref _bufferMode, value, "BufferMode", ref _bufferModeSetCount); }
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionNode Connection
        {
            get { return _connection; }
            set
            {
                // The hook runs after SetReference, so it sees the new connection, including the
                // null that ForceNull assigns.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// A partial method declared without a body. By the language rules, the setter's call to it
        /// does nothing unless the class supplies an implementation.
        /// </summary>
        partial void OnConnectionChanged();

        [AstXNameBinding("DefaultCodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int DefaultCodePage
        {
            get { return _defaultCodePage; }
            set { SetValue(ref _defaultCodePage, value, "DefaultCodePage", ref _defaultCodePageSetCount); }
        }

        [AstXNameBinding("DetailedTracingFile", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string DetailedTracingFile
        {
            get { return _detailedTracingFile; }
            set { SetValue(ref _detailedTracingFile, value, "DetailedTracingFile", ref _detailedTracingFileSetCount); }
        }

        [AstXNameBinding("DetailedTracingLevel", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int DetailedTracingLevel
        {
            get { return _detailedTracingLevel; }
            set { SetValue(ref _detailedTracingLevel, value, "DetailedTracingLevel", ref _detailedTracingLevelSetCount); }
        }

        [AstXNameBinding("MaximumSessionCount", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int MaximumSessionCount
        {
            get { return _maximumSessionCount; }
            set { SetValue(ref _maximumSessionCount, value, "MaximumSessionCount", ref _maximumSessionCountSetCount); }
        }

        [AstXNameBinding("MinimumSessionCount", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int MinimumSessionCount
        {
            get { return _minimumSessionCount; }
            set { SetValue(ref _minimumSessionCount, value, "MinimumSessionCount", ref _minimumSessionCountSetCount); }
        }

        /// <summary>
        /// Eighteen element names map to resource subtypes. This list, the IsElement chain in
        /// ParseChild and the switch in CreateAstTaskResourceNodeItem name the same eighteen, so
        /// adding or removing one means changing all three. Three names do not echo their type:
        /// DirectInput gives AstDirectResourceNode, FileInput gives AstFileResourceNode and
        /// VariableInput gives AstVariableResourceNode.
        /// </summary>
        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode Query
        {
            get { return _query; }
            // Assigning a new resource here replaces the single Query child; there is no list of
            // queries.
            set { SetChild(ref _query, value, "Query", ref _querySetCount); }
        }

        [AstXNameBinding("QueryBandSessionInfo", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string QueryBandSessionInfo
        {
            get { return _queryBandSessionInfo; }
            set { SetValue(ref _queryBandSessionInfo, value, "QueryBandSessionInfo", ref _queryBandSessionInfoSetCount); }
        }

        [AstXNameBinding("UseDataEncryption", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseDataEncryption
        {
            get { return _useDataEncryption; }
            set { SetValue(ref _useDataEncryption, value, "UseDataEncryption", ref _useDataEncryptionSetCount); }
        }

        [AstXNameBinding("UseExtendedStringColumnsAllocation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseExtendedStringColumnsAllocation
        {
            get { return _useExtendedStringColumnsAllocation; }
            set { SetValue(ref _useExtendedStringColumnsAllocation, value, "UseExtendedStringColumnsAllocation", ref _useExtendedStringColumnsAllocationSetCount); }
        }

        /// <summary>
        /// Four element names for column entries, matching the four cases in
        /// CreateAstDataflowColumnMappingNodeItem one for one.
        /// </summary>
        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDataflowColumnMappingNode))]
        [AstXNameBinding("FuzzyGroupingColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyGroupingColumnMappingNode))]
        [AstXNameBinding("FuzzyLookupColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyLookupColumnMappingNode))]
        [AstXNameBinding("UnpivotColumn", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnpivotColumnNode))]
        public VulcanCollection<AstDataflowColumnMappingNode> Columns
        {
            // Returns the same instance created in the constructor, so items a caller adds through
            // it become part of this node.
            get { return _columns; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstTeradataSourceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "TeradataSource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each recognized name is converted to the property's type by ParseAttributeValue and
            // assigned through the setter, and then the method returns. The comparison is XName
            // against a bare string, so an attribute in an XML namespace matches none of these
            // names.
            if (attribute.Name == "BlockSize")
            {
                ParseAttributeValue<int>(attribute, "BlockSize", value => BlockSize = value);
                return;
            }

            if (attribute.Name == "BufferMaxSize")
            {
                ParseAttributeValue<int>(attribute, "BufferMaxSize", value => BufferMaxSize = value);
                return;
            }

            if (attribute.Name == "BufferMode")
            {
                ParseAttributeValue<TeradataBufferMode>(attribute, "BufferMode", value => BufferMode = value);
                return;
            }

            // The connection is not resolved here. The text is queued under Connection, a name
            // different from the attribute name ConnectionName, for BindReference to resolve.
            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "DefaultCodePage")
            {
                ParseAttributeValue<int>(attribute, "DefaultCodePage", value => DefaultCodePage = value);
                return;
            }

            if (attribute.Name == "DetailedTracingFile")
            {
                ParseAttributeValue<string>(attribute, "DetailedTracingFile", value => DetailedTracingFile = value);
                return;
            }

            if (attribute.Name == "DetailedTracingLevel")
            {
                ParseAttributeValue<int>(attribute, "DetailedTracingLevel", value => DetailedTracingLevel = value);
                return;
            }

            if (attribute.Name == "MaximumSessionCount")
            {
                ParseAttributeValue<int>(attribute, "MaximumSessionCount", value => MaximumSessionCount = value);
                return;
            }

            if (attribute.Name == "MinimumSessionCount")
            {
                ParseAttributeValue<int>(attribute, "MinimumSessionCount", value => MinimumSessionCount = value);
                return;
            }

            if (attribute.Name == "QueryBandSessionInfo")
            {
                ParseAttributeValue<string>(attribute, "QueryBandSessionInfo", value => QueryBandSessionInfo = value);
                return;
            }

            if (attribute.Name == "UseDataEncryption")
            {
                ParseAttributeValue<bool>(attribute, "UseDataEncryption", value => UseDataEncryption = value);
                return;
            }

            if (attribute.Name == "UseExtendedStringColumnsAllocation")
            {
                ParseAttributeValue<bool>(attribute, "UseExtendedStringColumnsAllocation", value => UseExtendedStringColumnsAllocation = value);
                return;
            }

            // Any attribute name not listed above goes to the base parser.
            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Any of the eighteen resource names fills the single Query slot. Each matching child
            // reassigns Query, so with two such children the later one is what remains. For
            // example, a DirectInput child passes this chain, and the factory, given DirectInput,
            // builds an AstDirectResourceNode with this node as parent.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                Query = ParseSingleton<AstTaskResourceNode>(child, "Query", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // Only the Columns wrapper element is matched here. Its items are built by
            // CreateAstDataflowColumnMappingNodeItem and parsed into the existing Columns
            // collection.
            if (IsElement(child, "Columns", context))
            {
                ParseCollection<AstDataflowColumnMappingNode>(child, Columns, context, CreateAstDataflowColumnMappingNodeItem);
                return;
            }

            // Any other child element goes to the base.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps an element name to a new resource node whose parent is this node. A name outside
        /// the eighteen cases returns null.
        /// </summary>
        private AstTaskResourceNode CreateAstTaskResourceNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "TableResource":
                    return new AstTableResourceNode(this);
                case "DirectInput":
                    return new AstDirectResourceNode(this);
                case "EnvironmentVariableResource":
                    return new AstEnvironmentVariableResourceNode(this);
                case "ExternalFileResource":
                    return new AstExternalFileResourceNode(this);
                case "FileNameFromVariableResource":
                    return new AstFileNameFromVariableResourceNode(this);
                case "FileInput":
                    return new AstFileResourceNode(this);
                case "FlatFileResource":
                    return new AstFlatFileResourceNode(this);
                case "HadoopScriptResource":
                    return new AstHadoopScriptResourceNode(this);
                case "IndirectFileResource":
                    return new AstIndirectFileResourceNode(this);
                case "IndirectSqlServerResource":
                    return new AstIndirectSqlServerResourceNode(this);
                case "MaintenanceCleanupFolderTaskResource":
                    return new AstMaintenanceCleanupFolderTaskResourceNode(this);
                case "PackageResource":
                    return new AstPackageResourceNode(this);
                case "PersistFileResource":
                    return new AstPersistFileResourceNode(this);
                case "StringVariableResource":
                    return new AstStringVariableResourceNode(this);
                case "TableFromVariableResource":
                    return new AstTableFromVariableResourceNode(this);
                case "UnmanagedTableResource":
                    return new AstUnmanagedTableResourceNode(this);
                case "VariableInput":
                    return new AstVariableResourceNode(this);
                case "VariablesResource":
                    return new AstVariablesResourceNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a column element name to one of four column mapping types, each parented to this
        /// node. Any other name returns null.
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
            // Handles only the Connection property, looking up an AstConnectionNode by the queued
            // text. If the lookup returns null, the call falls through to the base, whose result
            // becomes the answer.
            if (propertyName == "Connection")
            {
                AstConnectionNode referenceValue = LookupReference<AstConnectionNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Connection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // After clearing Connection, the call still goes on to the base, so the base sees
            // every property name, Connection included.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Each setting is passed with its default(...) or null value, which equals the field's
            // starting value. ConnectionName goes through EmitReferenceAttribute because it holds
            // a node rather than text.
            EmitAttribute(builder, "BlockSize", BlockSize, default(int));
            EmitAttribute(builder, "BufferMaxSize", BufferMaxSize, default(int));
            EmitAttribute(builder, "BufferMode", BufferMode, default(TeradataBufferMode));
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "DefaultCodePage", DefaultCodePage, default(int));
            EmitAttribute(builder, "DetailedTracingFile", DetailedTracingFile, null);
            EmitAttribute(builder, "DetailedTracingLevel", DetailedTracingLevel, default(int));
            EmitAttribute(builder, "MaximumSessionCount", MaximumSessionCount, default(int));
            EmitAttribute(builder, "MinimumSessionCount", MinimumSessionCount, default(int));
            EmitAttribute(builder, "QueryBandSessionInfo", QueryBandSessionInfo, null);
            EmitAttribute(builder, "UseDataEncryption", UseDataEncryption, default(bool));
            EmitAttribute(builder, "UseExtendedStringColumnsAllocation", UseExtendedStringColumnsAllocation, default(bool));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The base goes first so inherited children come first. EmitChild and EmitCollection
            // sit on the left of ||, so they always run; with hasChildren on the left,
            // short-circuiting would skip them once it was true. The result is true if the base or
            // either call reported output.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, Query) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Checks the same two children that GetBimlChildFragment writes, Query and Columns,
            // before asking the base. For example, a null Query and zero columns leave the answer
            // entirely to the base.
            return Query != null || Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Appends to the base's list in the order Query, each column, ErrorPath, OutputPath,
            // skipping nulls. With a Query, three columns and both paths, six entries follow the
            // base's entries.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (Query != null)
            {
                list.Add(Query);
            }
            if (_columns != null)
            {
                foreach (AstDataflowColumnMappingNode item in _columns)
                {
                    list.Add(item);
                }
            }
            if (_errorPath != null)
            {
                list.Add(_errorPath);
            }
            if (_outputPath != null)
            {
                list.Add(_outputPath);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The husk runs the full constructor, so it already has an empty Columns collection
            // and default Error and Output paths before DuplicateInto fills it.
            return new AstTeradataSourceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // Accepts only targets of this type, such as a husk from DuplicateHusk. Any other
            // target throws ArgumentException, but only after base.DuplicateInto has run.
            var result = targetItem as AstTeradataSourceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // These replace the husk's default paths with duplicates of this node's paths, made
            // through DuplicateChild with the shared mapping.
            result.ErrorPath = DuplicateChild(ErrorPath, duplicateMapping);
            result.OutputPath = DuplicateChild(OutputPath, duplicateMapping);
            result.BlockSize = BlockSize;
            result.BufferMaxSize = BufferMaxSize;
            result.BufferMode = BufferMode;
            // The connection goes through DuplicateReference with the mapping, while Query below
            // is duplicated with DuplicateChild like the paths.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.DefaultCodePage = DefaultCodePage;
            result.DetailedTracingFile = DetailedTracingFile;
            result.DetailedTracingLevel = DetailedTracingLevel;
            result.MaximumSessionCount = MaximumSessionCount;
            result.MinimumSessionCount = MinimumSessionCount;
            result.Query = DuplicateChild(Query, duplicateMapping);
            result.QueryBandSessionInfo = QueryBandSessionInfo;
            result.UseDataEncryption = UseDataEncryption;
            result.UseExtendedStringColumnsAllocation = UseExtendedStringColumnsAllocation;
            // Columns are duplicated into the target's existing collection, since Columns has no
            // setter.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a frameworkItem of another type throws InvalidCastException after
            // base.MergeFrom has already run.
            var node = (AstTeradataSourceNode)frameworkItem;
            // Children are passed to MergeChild with both the current and the incoming child, and
            // its return value is assigned back. Plain settings and Connection are simply
            // overwritten with the other node's values, nulls and zeros included.
            ErrorPath = MergeChild(ErrorPath, node.ErrorPath, unboundReferences, mergeBoundXObjects);
            OutputPath = MergeChild(OutputPath, node.OutputPath, unboundReferences, mergeBoundXObjects);
            BlockSize = node.BlockSize;
            BufferMaxSize = node.BufferMaxSize;
            BufferMode = node.BufferMode;
            Connection = node.Connection;
            DefaultCodePage = node.DefaultCodePage;
            DetailedTracingFile = node.DetailedTracingFile;
            DetailedTracingLevel = node.DetailedTracingLevel;
            MaximumSessionCount = node.MaximumSessionCount;
            MinimumSessionCount = node.MinimumSessionCount;
            Query = MergeChild(Query, node.Query, unboundReferences, mergeBoundXObjects);
            QueryBandSessionInfo = node.QueryBandSessionInfo;
            UseDataEncryption = node.UseDataEncryption;
            UseExtendedStringColumnsAllocation = node.UseExtendedStringColumnsAllocation;
            // Columns are merged into this node's existing collection through MergeCollection
            // rather than by assignment.
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // The requested propertyName is passed to every helper with each candidate's name.
            // Connection passes both its property name and its ConnectionName attribute name, and
            // Query goes to EmitChildXml.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "BlockSize", BlockSize);
            EmitAttributeXml(propertyName, "BufferMaxSize", BufferMaxSize);
            EmitAttributeXml(propertyName, "BufferMode", BufferMode);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "DefaultCodePage", DefaultCodePage);
            EmitAttributeXml(propertyName, "DetailedTracingFile", DetailedTracingFile);
            EmitAttributeXml(propertyName, "DetailedTracingLevel", DetailedTracingLevel);
            EmitAttributeXml(propertyName, "MaximumSessionCount", MaximumSessionCount);
            EmitAttributeXml(propertyName, "MinimumSessionCount", MinimumSessionCount);
            EmitAttributeXml(propertyName, "QueryBandSessionInfo", QueryBandSessionInfo);
            EmitAttributeXml(propertyName, "UseDataEncryption", UseDataEncryption);
            EmitAttributeXml(propertyName, "UseExtendedStringColumnsAllocation", UseExtendedStringColumnsAllocation);
            EmitChildXml(propertyName, "Query", Query);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Keyed by property name, so ConnectionName finds nothing here and goes to the base.
            // Int, bool and enum values come back boxed, and Columns returns the node's own
            // collection instance.
            switch (propertyName)
            {
                case "ErrorPath":
                    return ErrorPath;
                case "OutputPath":
                    return OutputPath;
                case "BlockSize":
                    return BlockSize;
                case "BufferMaxSize":
                    return BufferMaxSize;
                case "BufferMode":
                    return BufferMode;
                case "Connection":
                    return Connection;
                case "DefaultCodePage":
                    return DefaultCodePage;
                case "DetailedTracingFile":
                    return DetailedTracingFile;
                case "DetailedTracingLevel":
                    return DetailedTracingLevel;
                case "MaximumSessionCount":
                    return MaximumSessionCount;
                case "MinimumSessionCount":
                    return MinimumSessionCount;
                case "Query":
                    return Query;
                case "QueryBandSessionInfo":
                    return QueryBandSessionInfo;
                case "UseDataEncryption":
                    return UseDataEncryption;
                case "UseExtendedStringColumnsAllocation":
                    return UseExtendedStringColumnsAllocation;
                case "Columns":
                    return Columns;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The same includeLeadingComma flag is passed by ref through the base call and every
            // append, so its state carries from one to the next in the order listed. Connection
            // uses AppendJsonReference, which receives no includeDefaultValues.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BlockSize", BlockSize, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BufferMaxSize", BufferMaxSize, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BufferMode", BufferMode, default(TeradataBufferMode));
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DefaultCodePage", DefaultCodePage, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DetailedTracingFile", DetailedTracingFile, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DetailedTracingLevel", DetailedTracingLevel, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MaximumSessionCount", MaximumSessionCount, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MinimumSessionCount", MinimumSessionCount, default(int));
            // Query receives the full set of options, so its nested output is written under the
            // same flags as this node.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Query", Query);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "QueryBandSessionInfo", QueryBandSessionInfo, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseDataEncryption", UseDataEncryption, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseExtendedStringColumnsAllocation", UseExtendedStringColumnsAllocation, default(bool));
            // Columns is appended last and is the only call here that receives
            // includeEmptyCollections together with a collection.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstTeradataSourceNode;
            // as also accepts subclasses. The base comparison must succeed too before any property
            // here is compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Stops at the first mismatch, checking the two paths first. Children use
            // ChildStructureEquals, Connection uses ReferenceStructureEquals, Columns uses
            // CollectionStructureEquals and plain settings use Equals. For example, two nodes with
            // matching paths but BlockSize 0 and 64 return false at the BlockSize check.
            return ChildStructureEquals(ErrorPath, node.ErrorPath)
                && ChildStructureEquals(OutputPath, node.OutputPath)
                && Equals(BlockSize, node.BlockSize)
                && Equals(BufferMaxSize, node.BufferMaxSize)
                && Equals(BufferMode, node.BufferMode)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(DefaultCodePage, node.DefaultCodePage)
                && Equals(DetailedTracingFile, node.DetailedTracingFile)
                && Equals(DetailedTracingLevel, node.DetailedTracingLevel)
                && Equals(MaximumSessionCount, node.MaximumSessionCount)
                && Equals(MinimumSessionCount, node.MinimumSessionCount)
                && ChildStructureEquals(Query, node.Query)
                && Equals(QueryBandSessionInfo, node.QueryBandSessionInfo)
                && Equals(UseDataEncryption, node.UseDataEncryption)
                && Equals(UseExtendedStringColumnsAllocation, node.UseExtendedStringColumnsAllocation)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
