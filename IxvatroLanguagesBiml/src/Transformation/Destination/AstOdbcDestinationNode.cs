/*
 * An AST node for the Biml "OdbcDestination" element: a single-input dataflow transformation that
 * writes through an ODBC connection. It holds scalar settings (batch, binding, code page, chunk,
 * timeout and transaction values), a Connection reference, a Destination child chosen by element
 * name, an ErrorOutput child, and a Columns collection. Parsing sends attributes to the setters,
 * stores ConnectionName as an unbound reference for BindReference, and builds children through the
 * two factory methods. Every serialization, copy, merge and comparison override runs the base
 * class first and then handles this class's members in one fixed order. The constructor must run
 * first, because it creates Columns and a default ErrorOutput that later code relies on.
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
    public partial class AstOdbcDestinationNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// Each setting has a backing field paired with an int counter. In this class the counters
        /// appear only as by-ref arguments to SetValue, SetReference or SetChild, next to their
        /// field.
        /// </summary>
        private int _batchSize;
        private int _batchSizeSetCount;
        private OdbcCharColumnMapping _bindCharColumnAs;
        private int _bindCharColumnAsSetCount;
        private OdbcNumericMapping _bindNumericAs;
        private int _bindNumericAsSetCount;
        /// <summary>
        /// Typed AstConnectionNode, and BindReference looks names up with that same type.
        /// </summary>
        private AstConnectionNode _connection;
        private int _connectionSetCount;
        private int _defaultCodePage;
        private int _defaultCodePageSetCount;
        private AstTaskResourceNode _destination;
        private int _destinationSetCount;
        /// <summary>
        /// Non-null after construction, because the constructor assigns an output named "Error". It
        /// becomes null only if a caller assigns null.
        /// </summary>
        private AstDataflowOutputPathNode _errorOutput;
        private int _errorOutputSetCount;
        private int _lobChunkSize;
        private int _lobChunkSizeSetCount;
        private int _timeout;
        private int _timeoutSetCount;
        private int _transactionSize;
        private int _transactionSizeSetCount;
        private bool _useBatch;
        private int _useBatchSetCount;
        /// <summary>
        /// Created once in the constructor and exposed without a setter, so parsing,
        /// DuplicateCollection and MergeCollection all fill this same instance in place.
        /// </summary>
        private VulcanCollection<AstDataflowColumnMappingNode> _columns;

        public AstOdbcDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Columns is created before anything else so the collection exists before any parse or
            // copy touches it.
            _columns = CreateCollection<AstDataflowColumnMappingNode>("Columns");
            // Assigned through the property rather than the field, so SetChild and the change hook
            // run. The new output receives this node as its parent.
            ErrorOutput = new AstDataflowOutputPathNode(this) { Name = "Error" };
        }

        [AstXNameBinding("BatchSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int BatchSize
        {
            get { return _batchSize; }
            set { SetValue(ref _batchSize, value, "BatchSize", ref _batchSizeSetCount); }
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

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionNode Connection
        {
            get { return _connection; }
            set
            {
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
        public AstTaskResourceNode Destination
        {
            get { return _destination; }
            // SetChild is used here rather than SetReference: Destination is a child owned by this
            // node and parsed from nested elements, not a named reference.
            set { SetChild(ref _destination, value, "Destination", ref _destinationSetCount); }
        }

        [AstXNameBinding("ErrorOutput", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode ErrorOutput
        {
            get { return _errorOutput; }
            set
            {
                SetChild(ref _errorOutput, value, "ErrorOutput", ref _errorOutputSetCount);
                OnErrorOutputChanged();
            }
        }

        partial void OnErrorOutputChanged();

        [AstXNameBinding("LobChunkSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int LobChunkSize
        {
            get { return _lobChunkSize; }
            set { SetValue(ref _lobChunkSize, value, "LobChunkSize", ref _lobChunkSizeSetCount); }
        }

        [AstXNameBinding("Timeout", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Timeout
        {
            get { return _timeout; }
            set { SetValue(ref _timeout, value, "Timeout", ref _timeoutSetCount); }
        }

        [AstXNameBinding("TransactionSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int TransactionSize
        {
            get { return _transactionSize; }
            set { SetValue(ref _transactionSize, value, "TransactionSize", ref _transactionSizeSetCount); }
        }

        [AstXNameBinding("UseBatch", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseBatch
        {
            get { return _useBatch; }
            set { SetValue(ref _useBatch, value, "UseBatch", ref _useBatchSetCount); }
        }

        /// <summary>
        /// Each XML child name chooses the concrete element type. Parsing looks for these items
        /// inside a "Columns" wrapper element, as ParseChild shows.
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
            get { return "AstOdbcDestinationNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "OdbcDestination";
        }

        /// <summary>
        /// Each recognised attribute is converted to the property's type and assigned through a
        /// lambda that calls the setter. Parsed values therefore pass through SetValue like any
        /// other assignment. Every branch returns, so a matched attribute never reaches the base
        /// parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "BatchSize")
            {
                ParseAttributeValue<int>(attribute, "BatchSize", value => BatchSize = value);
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

            if (attribute.Name == "ConnectionName")
            {
                // Only the text is recorded here. BindReference resolves it later under the
                // property name "Connection".
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "DefaultCodePage")
            {
                ParseAttributeValue<int>(attribute, "DefaultCodePage", value => DefaultCodePage = value);
                return;
            }

            if (attribute.Name == "LobChunkSize")
            {
                ParseAttributeValue<int>(attribute, "LobChunkSize", value => LobChunkSize = value);
                return;
            }

            if (attribute.Name == "Timeout")
            {
                ParseAttributeValue<int>(attribute, "Timeout", value => Timeout = value);
                return;
            }

            if (attribute.Name == "TransactionSize")
            {
                ParseAttributeValue<int>(attribute, "TransactionSize", value => TransactionSize = value);
                return;
            }

            if (attribute.Name == "UseBatch")
            {
                ParseAttributeValue<bool>(attribute, "UseBatch", value => UseBatch = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Any of these resource element names fills Destination, and each matching child
            // assigns it again. IsElement receives the parser context alongside each name.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                // ParseSingleton is given the factory below so it can turn the element name into
                // the matching resource type.
                Destination = ParseSingleton<AstTaskResourceNode>(child, "Destination", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "Columns", context))
            {
                // The existing Columns instance is filled in place, and each item's type comes
                // from CreateAstDataflowColumnMappingNodeItem.
                ParseCollection<AstDataflowColumnMappingNode>(child, Columns, context, CreateAstDataflowColumnMappingNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps a child element name to a new resource node parented to this node. Several names
        /// differ from their type names, for example "DirectInput" to AstDirectResourceNode and
        /// "VariableInput" to AstVariableResourceNode. An unlisted name returns null.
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
        /// Same pattern for column items: "Column" gives the plain mapping node and the other three
        /// names give subtypes. Any other name returns null.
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

        /// <summary>
        /// Returns true only when a connection of type AstConnectionNode with that name is found.
        /// Otherwise, including for other property names, the base decides.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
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

        /// <summary>
        /// Only Connection is nulled here. The base is then called for every property name,
        /// including Connection.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Each call passes the type's default as the comparison value: 0 for the ints, false
            // for UseBatch, and the zero value for the two enums.
            EmitAttribute(builder, "BatchSize", BatchSize, default(int));
            EmitAttribute(builder, "BindCharColumnAs", BindCharColumnAs, default(OdbcCharColumnMapping));
            EmitAttribute(builder, "BindNumericAs", BindNumericAs, default(OdbcNumericMapping));
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "DefaultCodePage", DefaultCodePage, default(int));
            EmitAttribute(builder, "LobChunkSize", LobChunkSize, default(int));
            EmitAttribute(builder, "Timeout", Timeout, default(int));
            EmitAttribute(builder, "TransactionSize", TransactionSize, default(int));
            EmitAttribute(builder, "UseBatch", UseBatch, default(bool));
        }

        /// <summary>
        /// The base children are written first, then Destination, then the Columns wrapper.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The emit call sits on the left of || so it always runs. With `hasChildren ||
            // EmitChild(...)`, a true flag from the base would skip writing Destination.
            hasChildren = EmitChild(builder, indentCount, Destination) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // True as soon as Destination exists or Columns has an item, before the base is asked.
            return Destination != null || Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Collects the nodes this one defines, in order: the base list, then ErrorOutput, then
        /// Destination, then every column item. Null children are left out. The base's list object
        /// is extended and returned.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_errorOutput != null)
            {
                list.Add(_errorOutput);
            }
            if (Destination != null)
            {
                list.Add(Destination);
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
            // The husk comes from the constructor, so it starts with an empty Columns and its own
            // "Error" output. DuplicateInto replaces that output with a copy of this node's
            // ErrorOutput.
            return new AstOdbcDestinationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a wrong target has already taken the
            // base properties when the ArgumentException is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstOdbcDestinationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Scalars are copied by value through the target's setters. Connection goes through
            // DuplicateReference, and the child nodes through DuplicateChild with the same
            // mapping.
            result.BatchSize = BatchSize;
            result.BindCharColumnAs = BindCharColumnAs;
            result.BindNumericAs = BindNumericAs;
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.DefaultCodePage = DefaultCodePage;
            result.Destination = DuplicateChild(Destination, duplicateMapping);
            result.ErrorOutput = DuplicateChild(ErrorOutput, duplicateMapping);
            result.LobChunkSize = LobChunkSize;
            result.Timeout = Timeout;
            result.TransactionSize = TransactionSize;
            result.UseBatch = UseBatch;
            // Adds copies of the items into the target's existing collection rather than replacing
            // that collection.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A direct cast, so a different type throws InvalidCastException after the base merge.
            // Each scalar is overwritten by the source's value even when that value is the
            // default; for example, a source BatchSize of 0 replaces a local 5.
            var node = (AstOdbcDestinationNode)frameworkItem;
            BatchSize = node.BatchSize;
            BindCharColumnAs = node.BindCharColumnAs;
            BindNumericAs = node.BindNumericAs;
            // The connection object itself is taken from the source, not merged.
            Connection = node.Connection;
            DefaultCodePage = node.DefaultCodePage;
            // Children are combined through MergeChild, and the result is assigned back through
            // the setters.
            Destination = MergeChild(Destination, node.Destination, unboundReferences, mergeBoundXObjects);
            ErrorOutput = MergeChild(ErrorOutput, node.ErrorOutput, unboundReferences, mergeBoundXObjects);
            LobChunkSize = node.LobChunkSize;
            Timeout = node.Timeout;
            TransactionSize = node.TransactionSize;
            UseBatch = node.UseBatch;
            // Merges the source's items into this node's existing collection.
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Each helper receives the requested property name together with its own name, so one
            // call can address any of the listed properties.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "BatchSize", BatchSize);
            EmitAttributeXml(propertyName, "BindCharColumnAs", BindCharColumnAs);
            EmitAttributeXml(propertyName, "BindNumericAs", BindNumericAs);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "DefaultCodePage", DefaultCodePage);
            EmitAttributeXml(propertyName, "LobChunkSize", LobChunkSize);
            EmitAttributeXml(propertyName, "Timeout", Timeout);
            EmitAttributeXml(propertyName, "TransactionSize", TransactionSize);
            EmitAttributeXml(propertyName, "UseBatch", UseBatch);
            EmitChildXml(propertyName, "Destination", Destination);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Value-typed settings are returned boxed as object. A name not handled here goes to
            // the base.
            switch (propertyName)
            {
                case "BatchSize":
                    return BatchSize;
                case "BindCharColumnAs":
                    return BindCharColumnAs;
                case "BindNumericAs":
                    return BindNumericAs;
                case "Connection":
                    return Connection;
                case "DefaultCodePage":
                    return DefaultCodePage;
                case "Destination":
                    return Destination;
                case "ErrorOutput":
                    return ErrorOutput;
                case "LobChunkSize":
                    return LobChunkSize;
                case "Timeout":
                    return Timeout;
                case "TransactionSize":
                    return TransactionSize;
                case "UseBatch":
                    return UseBatch;
                case "Columns":
                    return Columns;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The comma flag is passed by ref through every append, so each entry knows whether a
            // separator is needed. Keys follow the base output in a fixed order.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BatchSize", BatchSize, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BindCharColumnAs", BindCharColumnAs, default(OdbcCharColumnMapping));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BindNumericAs", BindNumericAs, default(OdbcNumericMapping));
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DefaultCodePage", DefaultCodePage, default(int));
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Destination", Destination);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ErrorOutput", ErrorOutput);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LobChunkSize", LobChunkSize, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Timeout", Timeout, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TransactionSize", TransactionSize, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseBatch", UseBatch, default(bool));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstOdbcDestinationNode;
            // Null or another type gives false before any property is compared, and the base must
            // match first.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The && chain stops at the first difference, so later comparisons are skipped.
            // Scalars compare by value through object.Equals, Connection through
            // ReferenceStructureEquals, children through ChildStructureEquals, and the columns
            // through CollectionStructureEquals.
            return Equals(BatchSize, node.BatchSize)
                && Equals(BindCharColumnAs, node.BindCharColumnAs)
                && Equals(BindNumericAs, node.BindNumericAs)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(DefaultCodePage, node.DefaultCodePage)
                && ChildStructureEquals(Destination, node.Destination)
                && ChildStructureEquals(ErrorOutput, node.ErrorOutput)
                && Equals(LobChunkSize, node.LobChunkSize)
                && Equals(Timeout, node.Timeout)
                && Equals(TransactionSize, node.TransactionSize)
                && Equals(UseBatch, node.UseBatch)
                && CollectionStructureEquals(Columns, node.Columns);
        }
    }
}
