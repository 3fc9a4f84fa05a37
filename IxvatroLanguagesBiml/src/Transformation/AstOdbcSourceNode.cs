/*
 * Models an ODBC source step of a dataflow as a node holding scalar settings, a named connection
 * reference, one query resource child, a column mapping collection and output and error paths. It
 * maps these to and from Biml XML, JSON and name-based property access. The constructor creates
 * Columns and paths named Output and Error. ParseAttribute only records ConnectionName as an
 * unbound reference, and BindReference later looks the name up in a symbol table and assigns
 * Connection. Query and Columns children come from factories that pick a subclass by element name,
 * and duplication, merging and comparison then walk these properties.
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
    public partial class AstOdbcSourceNode : AstSourceTransformationNode
    {
        /// <summary>
        /// Each property has a backing field and a paired counter, passed by reference to SetValue,
        /// SetChild or SetReference on every assignment and not read elsewhere in this class.
        /// </summary>
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        private int _batchSize;
        private int _batchSizeSetCount;
        private int _commandTimeout;
        private int _commandTimeoutSetCount;
        private AstConnectionNode _connection;
        private int _connectionSetCount;
        private int _defaultCodePage;
        private int _defaultCodePageSetCount;
        private bool _exposeCharColumnsAsUnicode;
        private int _exposeCharColumnsAsUnicodeSetCount;
        private int _lobChunkSize;
        private int _lobChunkSizeSetCount;
        private AstTaskResourceNode _query;
        private int _querySetCount;
        private bool _useBatch;
        private int _useBatchSetCount;
        /// <summary>
        /// Has no counter and no setter: the collection is created once in the constructor, and its
        /// contents change in place through ParseCollection, DuplicateCollection and
        /// MergeCollection.
        /// </summary>
        private VulcanCollection<AstDataflowColumnMappingNode> _columns;
        private OdbcCharColumnMapping _bindCharColumnAs;
        private int _bindCharColumnAsSetCount;
        private OdbcNumericMapping _bindNumericAs;
        private int _bindNumericAsSetCount;
        private AstDataflowOutputPathNode _errorPath;
        private int _errorPathSetCount;

        public AstOdbcSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Created before anything else because ParseChild, DuplicateInto and MergeFrom add to
            // this collection rather than replace it.
            _columns = CreateCollection<AstDataflowColumnMappingNode>("Columns");
            // Both default paths go through their setters, and so through SetChild, like any later
            // assignment; DuplicateInto and MergeFrom overwrite them.
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
            ErrorPath = new AstDataflowOutputPathNode(this) { Name = "Error" };
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("BatchSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int BatchSize
        {
            get { return _batchSize; }
            set { SetValue(ref _batchSize, value, "BatchSize", ref _batchSizeSetCount); }
        }

        [AstXNameBinding("CommandTimeout", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set { SetValue(ref _commandTimeout, value, "CommandTimeout", ref _commandTimeoutSetCount); }
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionNode Connection
        {
            get { return _connection; }
            set
            {
                // SetReference runs first so the hook sees the new value; the hook runs on every
                // assignment, including null from ForceNull and the assignments made by
                // BindReference, DuplicateInto and MergeFrom.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("DefaultCodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int DefaultCodePage
        {
            get { return _defaultCodePage; }
            set { SetValue(ref _defaultCodePage, value, "DefaultCodePage", ref _defaultCodePageSetCount); }
        }

        [AstXNameBinding("ExposeCharColumnsAsUnicode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool ExposeCharColumnsAsUnicode
        {
            get { return _exposeCharColumnsAsUnicode; }
            set { SetValue(ref _exposeCharColumnsAsUnicode, value, "ExposeCharColumnsAsUnicode", ref _exposeCharColumnsAsUnicodeSetCount); }
        }

        [AstXNameBinding("LobChunkSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int LobChunkSize
        {
            get { return _lobChunkSize; }
            set { SetValue(ref _lobChunkSize, value, "LobChunkSize", ref _lobChunkSizeSetCount); }
        }

        /// <summary>
        /// Each binding ties one child element name to the resource subclass it yields; these
        /// eighteen names are repeated in the ParseChild test and in CreateAstTaskResourceNodeItem,
        /// so a name added in one place alone would be recognised but not built, or the reverse.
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
            set { SetChild(ref _query, value, "Query", ref _querySetCount); }
        }

        [AstXNameBinding("UseBatch", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseBatch
        {
            get { return _useBatch; }
            set { SetValue(ref _useBatch, value, "UseBatch", ref _useBatchSetCount); }
        }

        /// <summary>
        /// The same four element names appear as cases in CreateAstDataflowColumnMappingNodeItem.
        /// </summary>
        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDataflowColumnMappingNode))]
        [AstXNameBinding("FuzzyGroupingColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyGroupingColumnMappingNode))]
        [AstXNameBinding("FuzzyLookupColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyLookupColumnMappingNode))]
        [AstXNameBinding("UnpivotColumn", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnpivotColumnNode))]
        public VulcanCollection<AstDataflowColumnMappingNode> Columns
        {
            // Getter only; callers change the returned collection itself.
            get { return _columns; }
        }

        [AstXNameBinding("BindCharColumnAs", PropertyRole.Definition, SchemaType.Attribute, false)]
        public OdbcCharColumnMapping BindCharColumnAs
        {
            get { return _bindCharColumnAs; }
            set { SetValue(ref _bindCharColumnAs, value, "BindCharColumnAs", ref _bindCharColumnAsSetCount); }
        }

        [AstXNameBinding("BindNumericAs", PropertyRole.Definition, SchemaType.Attribute, false)]
        public OdbcNumericMapping BindNumericAs
        {
            get { return _bindNumericAs; }
            set { SetValue(ref _bindNumericAs, value, "BindNumericAs", ref _bindNumericAsSetCount); }
        }

        [AstXNameBinding("ErrorPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode ErrorPath
        {
            get { return _errorPath; }
            set { SetChild(ref _errorPath, value, "ErrorPath", ref _errorPathSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstOdbcSourceNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "OdbcSource";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Each recognised attribute is converted by ParseAttributeValue to the property's
            // type, stored through the setter, and then the method returns; names not listed here
            // go to the base parser.
            if (attribute.Name == "BatchSize")
            {
                ParseAttributeValue<int>(attribute, "BatchSize", value => BatchSize = value);
                return;
            }

            if (attribute.Name == "CommandTimeout")
            {
                ParseAttributeValue<int>(attribute, "CommandTimeout", value => CommandTimeout = value);
                return;
            }

            if (attribute.Name == "ConnectionName")
            {
                // No lookup happens while parsing: the attribute is recorded as an unbound
                // reference under the property name Connection, which is the key BindReference
                // checks when resolving it.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "DefaultCodePage")
            {
                ParseAttributeValue<int>(attribute, "DefaultCodePage", value => DefaultCodePage = value);
                return;
            }

            if (attribute.Name == "ExposeCharColumnsAsUnicode")
            {
                ParseAttributeValue<bool>(attribute, "ExposeCharColumnsAsUnicode", value => ExposeCharColumnsAsUnicode = value);
                return;
            }

            if (attribute.Name == "LobChunkSize")
            {
                ParseAttributeValue<int>(attribute, "LobChunkSize", value => LobChunkSize = value);
                return;
            }

            if (attribute.Name == "UseBatch")
            {
                ParseAttributeValue<bool>(attribute, "UseBatch", value => UseBatch = value);
                return;
            }

            if (attribute.Name == "BindCharColumnAs")
            {
                ParseAttributeValue<OdbcCharColumnMapping>(attribute, "BindCharColumnAs", value => BindCharColumnAs = value);
                return;
            }

            if (attribute.Name == "BindNumericAs")
            {
                ParseAttributeValue<OdbcNumericMapping>(attribute, "BindNumericAs", value => BindNumericAs = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Any of the eighteen resource element names becomes the single Query child.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                // Every matching element assigns Query again, so with several resource elements
                // present each one replaces the previous value.
                Query = ParseSingleton<AstTaskResourceNode>(child, "Query", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // Columns is a wrapper element whose children become the mapping items.
            if (IsElement(child, "Columns", context))
            {
                // Items are added to the existing collection, with the column factory choosing
                // each item's type by element name.
                ParseCollection<AstDataflowColumnMappingNode>(child, Columns, context, CreateAstDataflowColumnMappingNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        private AstTaskResourceNode CreateAstTaskResourceNodeItem(string elementName)
        {
            // Builds a new resource node parented to this source; three names differ from their
            // classes: DirectInput, FileInput and VariableInput build AstDirectResourceNode,
            // AstFileResourceNode and AstVariableResourceNode.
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
                    // Any name outside the eighteen yields null.
                    return null;
            }
        }

        private AstDataflowColumnMappingNode CreateAstDataflowColumnMappingNodeItem(string elementName)
        {
            // Column builds the base mapping type and the other three build subclasses; any other
            // name yields null.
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
            // Only Connection is resolved here: LookupReference searches the symbol table for the
            // recorded name, so a ConnectionName of Src binds to the connection found under Src
            // and the method reports true.
            if (propertyName == "Connection")
            {
                AstConnectionNode referenceValue = LookupReference<AstConnectionNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Connection = referenceValue;
                    return true;
                }
            }

            // Reached for other properties and also when the connection lookup returned null, in
            // which case the base result is returned instead of true.
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clearing goes through the setter, so OnConnectionChanged runs on the null value too.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            // Called for every property name, including Connection after it has been cleared here.
            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Written after the base attributes in a fixed order, each scalar with its type's
            // default passed alongside.
            EmitAttribute(builder, "BatchSize", BatchSize, default(int));
            EmitAttribute(builder, "CommandTimeout", CommandTimeout, default(int));
            // The connection is written as a reference attribute named ConnectionName, the same
            // name ParseAttribute reads back.
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "DefaultCodePage", DefaultCodePage, default(int));
            EmitAttribute(builder, "ExposeCharColumnsAsUnicode", ExposeCharColumnsAsUnicode, default(bool));
            EmitAttribute(builder, "LobChunkSize", LobChunkSize, default(int));
            EmitAttribute(builder, "UseBatch", UseBatch, default(bool));
            EmitAttribute(builder, "BindCharColumnAs", BindCharColumnAs, default(OdbcCharColumnMapping));
            EmitAttribute(builder, "BindNumericAs", BindNumericAs, default(OdbcNumericMapping));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Each emit call sits on the left of the ||, so it always runs; with hasChildren on
            // the left, short-circuiting would skip Query and Columns once anything earlier had
            // been written. The result is true when the base, Query or Columns wrote output.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, Query) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Columns is created in the constructor, so Count is read without a null check; the
            // local checks come before the base call.
            return Query != null || Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Appends to the base list in this order: Query if set, each column mapping, then the
            // output path and error path if set.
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
            if (_outputPath != null)
            {
                list.Add(_outputPath);
            }
            if (_errorPath != null)
            {
                list.Add(_errorPath);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // XmlMapping on the right-hand side refers to this node, so the empty copy keeps the
            // source's names; its constructor still makes fresh Output and Error paths, which
            // DuplicateInto then replaces.
            return new AstOdbcSourceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type already
            // holds the base state when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstOdbcSourceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Child nodes are copied through duplicateMapping before being assigned, while scalar
            // settings are copied as values.
            result.OutputPath = DuplicateChild(OutputPath, duplicateMapping);
            result.BatchSize = BatchSize;
            result.CommandTimeout = CommandTimeout;
            // Connection is passed through DuplicateReference with the same mapping rather than
            // assigned directly.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.DefaultCodePage = DefaultCodePage;
            result.ExposeCharColumnsAsUnicode = ExposeCharColumnsAsUnicode;
            result.LobChunkSize = LobChunkSize;
            result.Query = DuplicateChild(Query, duplicateMapping);
            result.UseBatch = UseBatch;
            // Items are added into the target's existing collection, which its constructor
            // created.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
            result.BindCharColumnAs = BindCharColumnAs;
            result.BindNumericAs = BindNumericAs;
            result.ErrorPath = DuplicateChild(ErrorPath, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so another node type throws InvalidCastException, but only after the
            // base merge has run.
            var node = (AstOdbcSourceNode)frameworkItem;
            // MergeChild's result is assigned back, so the child node may be replaced rather than
            // changed in place.
            OutputPath = MergeChild(OutputPath, node.OutputPath, unboundReferences, mergeBoundXObjects);
            BatchSize = node.BatchSize;
            CommandTimeout = node.CommandTimeout;
            // The other node's connection object is taken as is, with no remapping.
            Connection = node.Connection;
            DefaultCodePage = node.DefaultCodePage;
            ExposeCharColumnsAsUnicode = node.ExposeCharColumnsAsUnicode;
            LobChunkSize = node.LobChunkSize;
            Query = MergeChild(Query, node.Query, unboundReferences, mergeBoundXObjects);
            UseBatch = node.UseBatch;
            // Columns has no setter, so the merge works on the existing collection in place.
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
            BindCharColumnAs = node.BindCharColumnAs;
            BindNumericAs = node.BindNumericAs;
            ErrorPath = MergeChild(ErrorPath, node.ErrorPath, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Every helper is called with the requested propertyName alongside the property it
            // covers.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "BatchSize", BatchSize);
            EmitAttributeXml(propertyName, "CommandTimeout", CommandTimeout);
            // Connection goes through the reference helper, which is also given ConnectionName as
            // its attribute name.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "DefaultCodePage", DefaultCodePage);
            EmitAttributeXml(propertyName, "ExposeCharColumnsAsUnicode", ExposeCharColumnsAsUnicode);
            EmitAttributeXml(propertyName, "LobChunkSize", LobChunkSize);
            EmitAttributeXml(propertyName, "UseBatch", UseBatch);
            EmitAttributeXml(propertyName, "BindCharColumnAs", BindCharColumnAs);
            EmitAttributeXml(propertyName, "BindNumericAs", BindNumericAs);
            EmitChildXml(propertyName, "Query", Query);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Thirteen names are answered here, with value-type properties boxed into object; any
            // other name goes to the base lookup.
            switch (propertyName)
            {
                case "OutputPath":
                    return OutputPath;
                case "BatchSize":
                    return BatchSize;
                case "CommandTimeout":
                    return CommandTimeout;
                case "Connection":
                    return Connection;
                case "DefaultCodePage":
                    return DefaultCodePage;
                case "ExposeCharColumnsAsUnicode":
                    return ExposeCharColumnsAsUnicode;
                case "LobChunkSize":
                    return LobChunkSize;
                case "Query":
                    return Query;
                case "UseBatch":
                    return UseBatch;
                case "Columns":
                    return Columns;
                case "BindCharColumnAs":
                    return BindCharColumnAs;
                case "BindNumericAs":
                    return BindNumericAs;
                case "ErrorPath":
                    return ErrorPath;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Appended after the base output; includeLeadingComma is passed by reference through
            // each call in turn, so its updated value carries from one append to the next, and
            // scalars pass their defaults alongside their values.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BatchSize", BatchSize, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CommandTimeout", CommandTimeout, default(int));
            // Connection is written through the reference helper, which takes no default value or
            // includeDefaultValues flag.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DefaultCodePage", DefaultCodePage, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ExposeCharColumnsAsUnicode", ExposeCharColumnsAsUnicode, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LobChunkSize", LobChunkSize, default(int));
            // Query and Columns pass every inclusion flag on to their helpers.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Query", Query);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseBatch", UseBatch, default(bool));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BindCharColumnAs", BindCharColumnAs, default(OdbcCharColumnMapping));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BindNumericAs", BindNumericAs, default(OdbcNumericMapping));
        }

        public override bool StructureEquals(object value)
        {
            // The as-cast yields null both for null and for other types, so those return false
            // before the base comparison.
            var node = value as AstOdbcSourceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The && chain stops at the first difference; children, Connection and Columns use
            // structure-aware helpers, while scalars and enums use object.Equals on their boxed
            // values.
            return ChildStructureEquals(OutputPath, node.OutputPath)
                && Equals(BatchSize, node.BatchSize)
                && Equals(CommandTimeout, node.CommandTimeout)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(DefaultCodePage, node.DefaultCodePage)
                && Equals(ExposeCharColumnsAsUnicode, node.ExposeCharColumnsAsUnicode)
                && Equals(LobChunkSize, node.LobChunkSize)
                && ChildStructureEquals(Query, node.Query)
                && Equals(UseBatch, node.UseBatch)
                && CollectionStructureEquals(Columns, node.Columns)
                && Equals(BindCharColumnAs, node.BindCharColumnAs)
                && Equals(BindNumericAs, node.BindNumericAs)
                && ChildStructureEquals(ErrorPath, node.ErrorPath);
        }
    }
}
