/*
 * Holds the settings of an AzureSqlDataWarehouseUploadTask element as a task node. These are
 * string, bool and enum attributes, two connection references held as node objects, a single Table
 * child of one of two resource types, and a collection of ColumnMapping nodes. Value attributes
 * are parsed straight into their properties. The two connection name attributes are queued with
 * AddUnboundReference and resolved later through BindReference against a symbol table, and child
 * elements are built in ParseChild. The same property set is then written back as Biml,
 * per-property XML and JSON, and is also read by name, duplicated, merged, cleared and compared
 * structurally.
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
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Task
{
    public partial class AstAzureSqlDataWarehouseUploadTaskNode : AstTaskNode
    {
        /// <summary>
        /// Every value, reference and child field is paired with a counter that its setter passes
        /// by ref to SetValue, SetReference or SetChild.
        /// </summary>
        private string _blobContainer;
        private int _blobContainerSetCount;
        private string _blobDirectory;
        private int _blobDirectorySetCount;
        private string _columnDelimiter;
        private int _columnDelimiterSetCount;
        /// <summary>
        /// Both compression fields start at the default of their enum type, which is also the value
        /// passed beside them at emit and JSON time.
        /// </summary>
        private AzureSqlDataWarehouseFileCompressionLevel _compressionLevel;
        private int _compressionLevelSetCount;
        private AzureSqlDataWarehouseFileCompressionType _compressionType;
        private int _compressionTypeSetCount;
        /// <summary>
        /// Holds the resolved connection node, not its name. The name arrives in the
        /// DataWarehouseConnectionName attribute and is turned into this object by BindReference.
        /// </summary>
        private AstConnectionBaseNode _dataWarehouseConnection;
        private int _dataWarehouseConnectionSetCount;
        private string _fileFilter;
        private int _fileFilterSetCount;
        /// <summary>
        /// Stored and parsed as a string, not a bool, so whatever text the attribute carries is
        /// kept as written.
        /// </summary>
        private string _firstRowAsHeader;
        private int _firstRowAsHeaderSetCount;
        private bool _hashColumn;
        private int _hashColumnSetCount;
        private bool _isNewTable;
        private int _isNewTableSetCount;
        private bool _isRecursive;
        private int _isRecursiveSetCount;
        private string _localDirectory;
        private int _localDirectorySetCount;
        private bool _retainFiles;
        private int _retainFilesSetCount;
        private string _rowDelimiter;
        private int _rowDelimiterSetCount;
        private string _sQL;
        private int _sQLSetCount;
        private AstConnectionBaseNode _storageConnection;
        private int _storageConnectionSetCount;
        /// <summary>
        /// Typed as the common base. Parsing places either an AstTableResourceNode or an
        /// AstUnmanagedTableResourceNode here, depending on the element name.
        /// </summary>
        private AstTaskResourceNode _table;
        private int _tableSetCount;
        private AzureSqlDataWarehouseUploadTableDistribution _tableDistribution;
        private int _tableDistributionSetCount;
        /// <summary>
        /// Created once in the constructor and exposed without a setter, so the same collection
        /// instance lives for the whole life of the node.
        /// </summary>
        private VulcanCollection<AstAzureSqlDataWarehouseColumnMappingNode> _columnMappings;

        public AstAzureSqlDataWarehouseUploadTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The collection has to exist before anything reads it, because HasAnyBimlChildNodes,
            // DuplicateInto, MergeFrom and StructureEquals all use ColumnMappings without a null
            // check.
            _columnMappings = CreateCollection<AstAzureSqlDataWarehouseColumnMappingNode>("ColumnMappings");
        }

        [AstXNameBinding("BlobContainer", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string BlobContainer
        {
            get { return _blobContainer; }
            set { SetValue(ref _blobContainer, value, "BlobContainer", ref _blobContainerSetCount); }
        }

        [AstXNameBinding("BlobDirectory", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string BlobDirectory
        {
            get { return _blobDirectory; }
            set { SetValue(ref _blobDirectory, value, "BlobDirectory", ref _blobDirectorySetCount); }
        }

        [AstXNameBinding("ColumnDelimiter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string ColumnDelimiter
        {
            get { return _columnDelimiter; }
            set { SetValue(ref _columnDelimiter, value, "ColumnDelimiter", ref _columnDelimiterSetCount); }
        }

        [AstXNameBinding("CompressionLevel", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AzureSqlDataWarehouseFileCompressionLevel CompressionLevel
        {
            get { return _compressionLevel; }
            set { SetValue(ref _compressionLevel, value, "CompressionLevel", ref _compressionLevelSetCount); }
        }

        [AstXNameBinding("CompressionType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AzureSqlDataWarehouseFileCompressionType CompressionType
        {
            get { return _compressionType; }
            set { SetValue(ref _compressionType, value, "CompressionType", ref _compressionTypeSetCount); }
        }

        /// <summary>
        /// The XML attribute carries a "Name" suffix while the property does not. The bare
        /// "DataWarehouseConnection" string is the key used by AddUnboundReference, BindReference,
        /// ForceNull and GetPropertyValue.
        /// </summary>
        [AstXNameBinding("DataWarehouseConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode DataWarehouseConnection
        {
            get { return _dataWarehouseConnection; }
            set
            {
                // The change hook runs after every assignment, including null from ForceNull and
                // the assignments made by BindReference, DuplicateInto and MergeFrom.
                SetReference(ref _dataWarehouseConnection, value, "DataWarehouseConnection", ref _dataWarehouseConnectionSetCount);
                OnDataWarehouseConnectionChanged();
            }
        }

        /// <summary>
        /// A partial method. If no part of this partial class implements it, calling it does
        /// nothing.
        /// </summary>
        partial void OnDataWarehouseConnectionChanged();

        [AstXNameBinding("FileFilter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FileFilter
        {
            get { return _fileFilter; }
            set { SetValue(ref _fileFilter, value, "FileFilter", ref _fileFilterSetCount); }
        }

        [AstXNameBinding("FirstRowAsHeader", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FirstRowAsHeader
        {
            get { return _firstRowAsHeader; }
            set { SetValue(ref _firstRowAsHeader, value, "FirstRowAsHeader", ref _firstRowAsHeaderSetCount); }
        }

        [AstXNameBinding("HashColumn", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool HashColumn
        {
            get { return _hashColumn; }
            set { SetValue(ref _hashColumn, value, "HashColumn", ref _hashColumnSetCount); }
        }

        [AstXNameBinding("IsNewTable", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsNewTable
        {
            get { return _isNewTable; }
            set { SetValue(ref _isNewTable, value, "IsNewTable", ref _isNewTableSetCount); }
        }

        [AstXNameBinding("IsRecursive", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IsRecursive
        {
            get { return _isRecursive; }
            set { SetValue(ref _isRecursive, value, "IsRecursive", ref _isRecursiveSetCount); }
        }

        [AstXNameBinding("LocalDirectory", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string LocalDirectory
        {
            get { return _localDirectory; }
            set { SetValue(ref _localDirectory, value, "LocalDirectory", ref _localDirectorySetCount); }
        }

        [AstXNameBinding("RetainFiles", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool RetainFiles
        {
            get { return _retainFiles; }
            set { SetValue(ref _retainFiles, value, "RetainFiles", ref _retainFilesSetCount); }
        }

        [AstXNameBinding("RowDelimiter", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string RowDelimiter
        {
            get { return _rowDelimiter; }
            set { SetValue(ref _rowDelimiter, value, "RowDelimiter", ref _rowDelimiterSetCount); }
        }

        [AstXNameBinding("SQL", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SQL
        {
            get { return _sQL; }
            set { SetValue(ref _sQL, value, "SQL", ref _sQLSetCount); }
        }

        [AstXNameBinding("StorageConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode StorageConnection
        {
            get { return _storageConnection; }
            set
            {
                SetReference(ref _storageConnection, value, "StorageConnection", ref _storageConnectionSetCount);
                OnStorageConnectionChanged();
            }
        }

        partial void OnStorageConnectionChanged();

        /// <summary>
        /// Two bindings on one property map each element name to its own subtype, matching the two
        /// cases in CreateTableItem.
        /// </summary>
        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        public AstTaskResourceNode Table
        {
            get { return _table; }
            // Uses SetChild rather than SetValue, so the node placed here is handled as an owned
            // child, unlike the reference properties.
            set { SetChild(ref _table, value, "Table", ref _tableSetCount); }
        }

        [AstXNameBinding("TableDistribution", PropertyRole.Definition, SchemaType.Attribute, false)]
        public AzureSqlDataWarehouseUploadTableDistribution TableDistribution
        {
            get { return _tableDistribution; }
            set { SetValue(ref _tableDistribution, value, "TableDistribution", ref _tableDistributionSetCount); }
        }

        /// <summary>
        /// Each item is a ColumnMapping element. ParseChild reads them from inside a ColumnMappings
        /// wrapper element.
        /// </summary>
        [AstXNameBinding("ColumnMapping", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAzureSqlDataWarehouseColumnMappingNode> ColumnMappings
        {
            get { return _columnMappings; }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAzureSqlDataWarehouseUploadTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "AzureSqlDataWarehouseUploadTask";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Value attributes are converted and assigned at once through their setters. Each
            // matched branch returns so that only one branch handles an attribute.
            if (attribute.Name == "BlobContainer")
            {
                ParseAttributeValue<string>(attribute, "BlobContainer", value => BlobContainer = value);
                return;
            }

            if (attribute.Name == "BlobDirectory")
            {
                ParseAttributeValue<string>(attribute, "BlobDirectory", value => BlobDirectory = value);
                return;
            }

            if (attribute.Name == "ColumnDelimiter")
            {
                ParseAttributeValue<string>(attribute, "ColumnDelimiter", value => ColumnDelimiter = value);
                return;
            }

            if (attribute.Name == "CompressionLevel")
            {
                ParseAttributeValue<AzureSqlDataWarehouseFileCompressionLevel>(attribute, "CompressionLevel", value => CompressionLevel = value);
                return;
            }

            if (attribute.Name == "CompressionType")
            {
                ParseAttributeValue<AzureSqlDataWarehouseFileCompressionType>(attribute, "CompressionType", value => CompressionType = value);
                return;
            }

            if (attribute.Name == "DataWarehouseConnectionName")
            {
                // Records the text for later binding instead of parsing it. The key passed is the
                // property name, not the attribute name, and BindReference matches on that same
                // key, so the two strings must stay identical.
                AddUnboundReference("DataWarehouseConnection", attribute, context);
                return;
            }

            if (attribute.Name == "FileFilter")
            {
                ParseAttributeValue<string>(attribute, "FileFilter", value => FileFilter = value);
                return;
            }

            if (attribute.Name == "FirstRowAsHeader")
            {
                ParseAttributeValue<string>(attribute, "FirstRowAsHeader", value => FirstRowAsHeader = value);
                return;
            }

            if (attribute.Name == "HashColumn")
            {
                ParseAttributeValue<bool>(attribute, "HashColumn", value => HashColumn = value);
                return;
            }

            if (attribute.Name == "IsNewTable")
            {
                ParseAttributeValue<bool>(attribute, "IsNewTable", value => IsNewTable = value);
                return;
            }

            if (attribute.Name == "IsRecursive")
            {
                ParseAttributeValue<bool>(attribute, "IsRecursive", value => IsRecursive = value);
                return;
            }

            if (attribute.Name == "LocalDirectory")
            {
                ParseAttributeValue<string>(attribute, "LocalDirectory", value => LocalDirectory = value);
                return;
            }

            if (attribute.Name == "RetainFiles")
            {
                ParseAttributeValue<bool>(attribute, "RetainFiles", value => RetainFiles = value);
                return;
            }

            if (attribute.Name == "RowDelimiter")
            {
                ParseAttributeValue<string>(attribute, "RowDelimiter", value => RowDelimiter = value);
                return;
            }

            if (attribute.Name == "SQL")
            {
                ParseAttributeValue<string>(attribute, "SQL", value => SQL = value);
                return;
            }

            if (attribute.Name == "StorageConnectionName")
            {
                // Same deferral as the data warehouse connection, keyed by "StorageConnection".
                AddUnboundReference("StorageConnection", attribute, context);
                return;
            }

            if (attribute.Name == "TableDistribution")
            {
                ParseAttributeValue<AzureSqlDataWarehouseUploadTableDistribution>(attribute, "TableDistribution", value => TableDistribution = value);
                return;
            }

            // Any attribute name not handled here, such as ones the base task declares, goes to
            // the base parser.
            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // The factory lambda builds a ColumnMapping node parented to this task only for
            // "ColumnMapping" elements and returns null for any other name.
            if (IsElement(child, "ColumnMappings", context))
            {
                ParseCollection<AstAzureSqlDataWarehouseColumnMappingNode>(child, ColumnMappings, context, elementName => elementName == "ColumnMapping" ? new AstAzureSqlDataWarehouseColumnMappingNode(this) : null);
                return;
            }

            // Either resource element name leads to the same singleton parse. CreateTableItem then
            // chooses the concrete type.
            if (IsElement(child, "TableResource", context) || IsElement(child, "UnmanagedTableResource", context))
            {
                // Each matching child assigns Table, so if both resource elements are present,
                // only the one parsed last remains.
                Table = ParseSingleton<AstTaskResourceNode>(child, "Table", context, CreateTableItem);
                return;
            }

            // Child elements not recognised here are passed to the base task's parser.
            base.ParseChild(child, context);
        }

        private AstTaskResourceNode CreateTableItem(string elementName)
        {
            // For example, "UnmanagedTableResource" yields a new AstUnmanagedTableResourceNode
            // whose parent is this task, and any name other than the two listed yields null.
            switch (elementName)
            {
                case "TableResource":
                    return new AstTableResourceNode(this);
                case "UnmanagedTableResource":
                    return new AstUnmanagedTableResourceNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resolves a queued reference by looking up value as an AstConnectionBaseNode. On success
        /// it assigns through the property setter, which also runs the change hook, and returns
        /// true. A failed lookup does not return false here; control falls through to
        /// base.BindReference.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "DataWarehouseConnection")
            {
                // For example, a name that resolves to no connection gives null. The
                // "StorageConnection" check then does not match this property name, so the call
                // ends in the base implementation.
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    DataWarehouseConnection = referenceValue;
                    return true;
                }
            }

            if (propertyName == "StorageConnection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    StorageConnection = referenceValue;
                    return true;
                }
            }

            // addToHeadOfCollectionByDefault, index and disableXObjectRebinding have no effect on
            // the two connection properties and are only forwarded here.
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // Clears through the setter, so the change hook runs for the cleared value too.
            if (propertyName == "DataWarehouseConnection")
            {
                DataWarehouseConnection = null;
            }

            if (propertyName == "StorageConnection")
            {
                StorageConnection = null;
            }

            // The base is called even after a connection has been cleared here, and
            // collectionIndex is used only by the base.
            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, and this node's attributes follow in a fixed
            // order with the initial value of each field as the comparison argument.
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "BlobContainer", BlobContainer, null);
            EmitAttribute(builder, "BlobDirectory", BlobDirectory, null);
            EmitAttribute(builder, "ColumnDelimiter", ColumnDelimiter, null);
            EmitAttribute(builder, "CompressionLevel", CompressionLevel, default(AzureSqlDataWarehouseFileCompressionLevel));
            EmitAttribute(builder, "CompressionType", CompressionType, default(AzureSqlDataWarehouseFileCompressionType));
            // A reference is written under its XML attribute name from the connection node, with
            // no default argument, unlike the value attributes.
            EmitReferenceAttribute(builder, "DataWarehouseConnectionName", DataWarehouseConnection);
            EmitAttribute(builder, "FileFilter", FileFilter, null);
            EmitAttribute(builder, "FirstRowAsHeader", FirstRowAsHeader, null);
            EmitAttribute(builder, "HashColumn", HashColumn, default(bool));
            EmitAttribute(builder, "IsNewTable", IsNewTable, default(bool));
            EmitAttribute(builder, "IsRecursive", IsRecursive, default(bool));
            EmitAttribute(builder, "LocalDirectory", LocalDirectory, null);
            EmitAttribute(builder, "RetainFiles", RetainFiles, default(bool));
            EmitAttribute(builder, "RowDelimiter", RowDelimiter, null);
            EmitAttribute(builder, "SQL", SQL, null);
            EmitReferenceAttribute(builder, "StorageConnectionName", StorageConnection);
            EmitAttribute(builder, "TableDistribution", TableDistribution, default(AzureSqlDataWarehouseUploadTableDistribution));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // The base children are emitted first. The collection and the Table child follow in
            // that order.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Each emitter is called before "|| hasChildren", so it always runs. With the operands
            // reversed, short-circuiting would skip emitting the mappings whenever the base had
            // already emitted something.
            hasChildren = EmitCollection(builder, indentCount, "ColumnMappings", ColumnMappings) || hasChildren;
            hasChildren = EmitChild(builder, indentCount, Table) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Returns true if the Table child is set or there is at least one mapping, which are
            // the same two sources GetBimlChildFragment emits, or if the base reports children.
            return Table != null || ColumnMappings.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Extends the base list with the nodes this task owns: each column mapping in order, then
        /// Table if set. The two connections are references, so they are not added.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_columnMappings != null)
            {
                foreach (AstAzureSqlDataWarehouseColumnMappingNode item in _columnMappings)
                {
                    list.Add(item);
                }
            }
            if (Table != null)
            {
                list.Add(Table);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Only the XmlMapping names are copied onto the new empty node. DuplicateInto fills in
            // the properties and children afterwards.
            return new AstAzureSqlDataWarehouseUploadTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a wrong target has already received the
            // base state when the exception is thrown.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAzureSqlDataWarehouseUploadTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.BlobContainer = BlobContainer;
            result.BlobDirectory = BlobDirectory;
            result.ColumnDelimiter = ColumnDelimiter;
            result.CompressionLevel = CompressionLevel;
            result.CompressionType = CompressionType;
            // Connections are passed through DuplicateReference with the mapping table, rather
            // than being assigned the original object directly as the value properties are.
            result.DataWarehouseConnection = DuplicateReference(DataWarehouseConnection, duplicateMapping);
            result.FileFilter = FileFilter;
            result.FirstRowAsHeader = FirstRowAsHeader;
            result.HashColumn = HashColumn;
            result.IsNewTable = IsNewTable;
            result.IsRecursive = IsRecursive;
            result.LocalDirectory = LocalDirectory;
            result.RetainFiles = RetainFiles;
            result.RowDelimiter = RowDelimiter;
            result.SQL = SQL;
            result.StorageConnection = DuplicateReference(StorageConnection, duplicateMapping);
            // Table is copied through DuplicateChild with the same mapping, and the mappings are
            // copied into the target's existing collection through DuplicateCollection.
            result.Table = DuplicateChild(Table, duplicateMapping);
            result.TableDistribution = TableDistribution;
            DuplicateCollection(ColumnMappings, result.ColumnMappings, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The direct cast throws InvalidCastException for any other node type, after
            // base.MergeFrom has already run.
            var node = (AstAzureSqlDataWarehouseUploadTaskNode)frameworkItem;
            BlobContainer = node.BlobContainer;
            BlobDirectory = node.BlobDirectory;
            ColumnDelimiter = node.ColumnDelimiter;
            CompressionLevel = node.CompressionLevel;
            CompressionType = node.CompressionType;
            // Assigns the source node's connection objects as they are, so after the merge both
            // nodes refer to the same connection instances.
            DataWarehouseConnection = node.DataWarehouseConnection;
            FileFilter = node.FileFilter;
            FirstRowAsHeader = node.FirstRowAsHeader;
            HashColumn = node.HashColumn;
            IsNewTable = node.IsNewTable;
            IsRecursive = node.IsRecursive;
            LocalDirectory = node.LocalDirectory;
            RetainFiles = node.RetainFiles;
            RowDelimiter = node.RowDelimiter;
            SQL = node.SQL;
            StorageConnection = node.StorageConnection;
            // Table and ColumnMappings are combined with MergeChild and MergeCollection rather
            // than overwritten. Both receive the unbound references and the flag for bound XML
            // objects.
            Table = MergeChild(Table, node.Table, unboundReferences, mergeBoundXObjects);
            TableDistribution = node.TableDistribution;
            MergeCollection(ColumnMappings, node.ColumnMappings, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "BlobContainer", BlobContainer);
            EmitAttributeXml(propertyName, "BlobDirectory", BlobDirectory);
            EmitAttributeXml(propertyName, "ColumnDelimiter", ColumnDelimiter);
            EmitAttributeXml(propertyName, "CompressionLevel", CompressionLevel);
            EmitAttributeXml(propertyName, "CompressionType", CompressionType);
            // A reference passes both the property name and the XML attribute name, and Table is
            // passed to EmitChildXml at the end.
            EmitReferenceXml(propertyName, "DataWarehouseConnection", "DataWarehouseConnectionName", DataWarehouseConnection);
            EmitAttributeXml(propertyName, "FileFilter", FileFilter);
            EmitAttributeXml(propertyName, "FirstRowAsHeader", FirstRowAsHeader);
            EmitAttributeXml(propertyName, "HashColumn", HashColumn);
            EmitAttributeXml(propertyName, "IsNewTable", IsNewTable);
            EmitAttributeXml(propertyName, "IsRecursive", IsRecursive);
            EmitAttributeXml(propertyName, "LocalDirectory", LocalDirectory);
            EmitAttributeXml(propertyName, "RetainFiles", RetainFiles);
            EmitAttributeXml(propertyName, "RowDelimiter", RowDelimiter);
            EmitAttributeXml(propertyName, "SQL", SQL);
            EmitReferenceXml(propertyName, "StorageConnection", "StorageConnectionName", StorageConnection);
            EmitAttributeXml(propertyName, "TableDistribution", TableDistribution);
            EmitChildXml(propertyName, "Table", Table);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // References return the connection node objects, not names. ColumnMappings returns the
            // live collection held in _columnMappings.
            switch (propertyName)
            {
                case "BlobContainer":
                    return BlobContainer;
                case "BlobDirectory":
                    return BlobDirectory;
                case "ColumnDelimiter":
                    return ColumnDelimiter;
                case "CompressionLevel":
                    return CompressionLevel;
                case "CompressionType":
                    return CompressionType;
                case "DataWarehouseConnection":
                    return DataWarehouseConnection;
                case "FileFilter":
                    return FileFilter;
                case "FirstRowAsHeader":
                    return FirstRowAsHeader;
                case "HashColumn":
                    return HashColumn;
                case "IsNewTable":
                    return IsNewTable;
                case "IsRecursive":
                    return IsRecursive;
                case "LocalDirectory":
                    return LocalDirectory;
                case "RetainFiles":
                    return RetainFiles;
                case "RowDelimiter":
                    return RowDelimiter;
                case "SQL":
                    return SQL;
                case "StorageConnection":
                    return StorageConnection;
                case "Table":
                    return Table;
                case "TableDistribution":
                    return TableDistribution;
                case "ColumnMappings":
                    return ColumnMappings;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is threaded by ref through the base and every append below, so
            // each call sees whether earlier output has already been written.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BlobContainer", BlobContainer, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BlobDirectory", BlobDirectory, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ColumnDelimiter", ColumnDelimiter, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CompressionLevel", CompressionLevel, default(AzureSqlDataWarehouseFileCompressionLevel));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CompressionType", CompressionType, default(AzureSqlDataWarehouseFileCompressionType));
            // AppendJsonReference does not receive includeDefaultValues, only includeNullValues,
            // unlike the value appends.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "DataWarehouseConnection", DataWarehouseConnection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FileFilter", FileFilter, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FirstRowAsHeader", FirstRowAsHeader, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "HashColumn", HashColumn, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsNewTable", IsNewTable, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IsRecursive", IsRecursive, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LocalDirectory", LocalDirectory, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RetainFiles", RetainFiles, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RowDelimiter", RowDelimiter, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SQL", SQL, null);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "StorageConnection", StorageConnection);
            // The child and collection appends receive every flag, so nested nodes are written
            // with the same options as this one. These are the only calls that use
            // includeEmptyCollections.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Table", Table);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TableDistribution", TableDistribution, default(AzureSqlDataWarehouseUploadTableDistribution));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ColumnMappings", ColumnMappings);
        }

        public override bool StructureEquals(object value)
        {
            // A null argument or a node of another type returns false before the base comparison
            // decides anything further.
            var node = value as AstAzureSqlDataWarehouseUploadTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The chain stops at the first mismatch. Connections use ReferenceStructureEquals,
            // Table uses ChildStructureEquals and the mappings use CollectionStructureEquals,
            // while the plain values use object.Equals.
            return Equals(BlobContainer, node.BlobContainer)
                && Equals(BlobDirectory, node.BlobDirectory)
                && Equals(ColumnDelimiter, node.ColumnDelimiter)
                && Equals(CompressionLevel, node.CompressionLevel)
                && Equals(CompressionType, node.CompressionType)
                && ReferenceStructureEquals(DataWarehouseConnection, node.DataWarehouseConnection)
                && Equals(FileFilter, node.FileFilter)
                && Equals(FirstRowAsHeader, node.FirstRowAsHeader)
                && Equals(HashColumn, node.HashColumn)
                && Equals(IsNewTable, node.IsNewTable)
                && Equals(IsRecursive, node.IsRecursive)
                && Equals(LocalDirectory, node.LocalDirectory)
                && Equals(RetainFiles, node.RetainFiles)
                && Equals(RowDelimiter, node.RowDelimiter)
                && Equals(SQL, node.SQL)
                && ReferenceStructureEquals(StorageConnection, node.StorageConnection)
                && ChildStructureEquals(Table, node.Table)
                && Equals(TableDistribution, node.TableDistribution)
                && CollectionStructureEquals(ColumnMappings, node.ColumnMappings);
        }
    }
}
