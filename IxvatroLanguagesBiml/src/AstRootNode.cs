/*
 * Holds the fifteen top-level collections of a Biml document and carries them through every tree
 * operation. These are parsing, Biml output, child listing, duplication, merging, property lookup
 * by name, JSON output and structural comparison. Each operation walks the collections in one
 * fixed order, from Connections to TabularModels, and combines them with the AstNode base
 * behaviour. Collections with more than one node type choose the subtype from the element name
 * through small factory switches. A flag set and cleared by the transformer merge notifications is
 * passed to every collection merge.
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
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml
{
    public partial class AstRootNode : AstNode
    {
        /// <summary>
        /// Created once in the constructor and not reassigned here. The public getters return these
        /// same instances, so code that edits a collection edits the document.
        /// </summary>
        private VulcanCollection<AstConnectionBaseNode> _connections;
        private VulcanCollection<AstDatabaseNode> _databases;
        private VulcanCollection<AstSchemaNode> _schemas;
        private VulcanCollection<AstTableNode> _tables;
        private VulcanCollection<AstFileFormatBaseNode> _fileFormats;
        private VulcanCollection<AstPackageNode> _packages;
        private VulcanCollection<AstProjectBaseNode> _projects;
        private VulcanCollection<AstScriptProjectNode> _scriptProjects;
        private VulcanCollection<AstCubeNode> _cubes;
        /// <summary>
        /// These four collections are parsed, emitted, duplicated, merged and compared like the
        /// rest. RootCollections does not list them, though, so AddRootNode, RemoveRootNode and
        /// GetRootCollectionName skip their items.
        /// </summary>
        private VulcanCollection<AstDimensionMetadataNode> _dimensions;
        private VulcanCollection<AstMeasureGroupMetadataNode> _facts;
        private VulcanCollection<AstMetadataModelNode> _metadataModels;
        private VulcanCollection<AstPrincipalNode> _principals;
        private VulcanCollection<AstAdfDataFactoryNode> _dataFactories;
        private VulcanCollection<AstTabularModelNode> _tabularModels;
        /// <summary>
        /// True only between TransformerNotifyLocalMerging and TransformerNotifyLocalMerged. It is
        /// a plain flag, not a counter: one Merged call clears it however many Merging calls came
        /// before.
        /// </summary>
        private bool _isRootMerging;

        /// <summary>
        /// InitializeRoot runs first, so SymbolTable is already set before any CreateCollection
        /// call. Each collection gets the same name its container element uses in ParseChild,
        /// GetBimlChildFragment, GetPropertyValue and GetJson.
        /// </summary>
        public AstRootNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            InitializeRoot();
            _connections = CreateCollection<AstConnectionBaseNode>("Connections");
            _databases = CreateCollection<AstDatabaseNode>("Databases");
            _schemas = CreateCollection<AstSchemaNode>("Schemas");
            _tables = CreateCollection<AstTableNode>("Tables");
            _fileFormats = CreateCollection<AstFileFormatBaseNode>("FileFormats");
            _packages = CreateCollection<AstPackageNode>("Packages");
            _projects = CreateCollection<AstProjectBaseNode>("Projects");
            _scriptProjects = CreateCollection<AstScriptProjectNode>("ScriptProjects");
            _cubes = CreateCollection<AstCubeNode>("Cubes");
            _dimensions = CreateCollection<AstDimensionMetadataNode>("Dimensions");
            _facts = CreateCollection<AstMeasureGroupMetadataNode>("Facts");
            _metadataModels = CreateCollection<AstMetadataModelNode>("MetadataModels");
            _principals = CreateCollection<AstPrincipalNode>("Principals");
            _dataFactories = CreateCollection<AstAdfDataFactoryNode>("DataFactories");
            _tabularModels = CreateCollection<AstTabularModelNode>("TabularModels");
        }

        /// <summary>
        /// Each binding pairs an element name inside &lt;Connections&gt; with the node subtype it
        /// produces. The 21 names here match the cases in CreateAstConnectionBaseNodeItem one for
        /// one, including ExcelConnection, which maps to AstExcelOleDbConnectionNode.
        /// </summary>
        [AstXNameBinding("OleDbConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstOleDbConnectionNode))]
        [AstXNameBinding("AdoNetConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAdoNetConnectionNode))]
        [AstXNameBinding("OdbcConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstOdbcConnectionNode))]
        [AstXNameBinding("OracleConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstOracleConnectionNode))]
        [AstXNameBinding("TeradataConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTeradataConnectionNode))]
        [AstXNameBinding("ExcelConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstExcelOleDbConnectionNode))]
        [AstXNameBinding("SqlServerPdwConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstSqlServerPdwConnectionNode))]
        [AstXNameBinding("TheobaldXtractSapConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTheobaldXtractSapConnectionNode))]
        [AstXNameBinding("AnalysisServicesConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAnalysisServicesConnectionNode))]
        [AstXNameBinding("FileConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFileConnectionNode))]
        [AstXNameBinding("FlatFileConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileConnectionNode))]
        [AstXNameBinding("AzureDataLakeStoreConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAzureDataLakeStoreConnectionNode))]
        [AstXNameBinding("AzureResourceManagerConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAzureResourceManagerConnectionNode))]
        [AstXNameBinding("AzureStorageConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAzureStorageConnectionNode))]
        [AstXNameBinding("CacheConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCacheConnectionNode))]
        [AstXNameBinding("CustomSsisConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstCustomSsisConnectionNode))]
        [AstXNameBinding("HDInsightConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHDInsightConnectionNode))]
        [AstXNameBinding("HadoopConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstHadoopConnectionNode))]
        [AstXNameBinding("ODataConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstODataConnectionNode))]
        [AstXNameBinding("SqlServerDqsConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstSqlServerDqsConnectionNode))]
        [AstXNameBinding("SqlServerManagementConnection", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstSqlServerManagementConnectionNode))]
        public VulcanCollection<AstConnectionBaseNode> Connections
        {
            get { return _connections; }
        }

        /// <summary>
        /// A collection with a single item type carries one binding and no subtype override. The
        /// element name is the singular of the container, so a &lt;Database&gt; sits inside
        /// &lt;Databases&gt;.
        /// </summary>
        [AstXNameBinding("Database", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDatabaseNode> Databases
        {
            get { return _databases; }
        }

        [AstXNameBinding("Schema", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstSchemaNode> Schemas
        {
            get { return _schemas; }
        }

        [AstXNameBinding("Table", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTableNode> Tables
        {
            get { return _tables; }
        }

        /// <summary>
        /// Two element names, two subtypes. They match the cases in
        /// CreateAstFileFormatBaseNodeItem.
        /// </summary>
        [AstXNameBinding("FlatFileFormat", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFlatFileFormatNode))]
        [AstXNameBinding("RawFileFormat", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstRawFileFormatNode))]
        public VulcanCollection<AstFileFormatBaseNode> FileFormats
        {
            get { return _fileFormats; }
        }

        [AstXNameBinding("Package", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstPackageNode> Packages
        {
            get { return _packages; }
        }

        /// <summary>
        /// The item type is AstProjectBaseNode, but ParseChild builds an AstPackageProjectNode for
        /// each PackageProject element.
        /// </summary>
        [AstXNameBinding("PackageProject", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstProjectBaseNode> Projects
        {
            get { return _projects; }
        }

        /// <summary>
        /// The two names match the cases in CreateAstScriptProjectNodeItem.
        /// </summary>
        [AstXNameBinding("ScriptTaskProject", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstTaskScriptProjectNode))]
        [AstXNameBinding("ScriptComponentProject", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstComponentScriptProjectNode))]
        public VulcanCollection<AstScriptProjectNode> ScriptProjects
        {
            get { return _scriptProjects; }
        }

        [AstXNameBinding("Cube", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstCubeNode> Cubes
        {
            get { return _cubes; }
        }

        [AstXNameBinding("Dimension", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstDimensionMetadataNode> Dimensions
        {
            get { return _dimensions; }
        }

        /// <summary>
        /// Container and element names differ here: a &lt;MeasureGroup&gt; inside &lt;Facts&gt;
        /// becomes an AstMeasureGroupMetadataNode.
        /// </summary>
        [AstXNameBinding("MeasureGroup", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstMeasureGroupMetadataNode> Facts
        {
            get { return _facts; }
        }

        [AstXNameBinding("MetadataModel", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstMetadataModelNode> MetadataModels
        {
            get { return _metadataModels; }
        }

        [AstXNameBinding("Principal", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstPrincipalNode> Principals
        {
            get { return _principals; }
        }

        [AstXNameBinding("DataFactory", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstAdfDataFactoryNode> DataFactories
        {
            get { return _dataFactories; }
        }

        [AstXNameBinding("TabularModel", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstTabularModelNode> TabularModels
        {
            get { return _tabularModels; }
        }

        /// <summary>
        /// Implemented in the other part of the class, where it creates the symbol table. The
        /// constructor calls it before building the collections.
        /// </summary>
        partial void InitializeRoot();

        /// <summary>
        /// Declared with new, so it hides the base member of the same name. Which value a caller
        /// gets depends on the static type used to reach it.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstRootNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Matches RootItemXsdName, so the root element is <Biml>.
            return "Biml";
        }

        /// <summary>
        /// Compares the child's name with each container name in turn. The first match parses the
        /// whole container into its collection and returns, so a child is handled by one branch
        /// only. A child matching none of the fifteen containers goes to the base parser. Every
        /// node created here gets this root as its parent.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "Connections", context))
            {
                // This container holds several node types, so the method-group factory picks the
                // connection subtype from each element name.
                ParseCollection<AstConnectionBaseNode>(child, Connections, context, CreateAstConnectionBaseNodeItem);
                return;
            }

            if (IsElement(child, "Databases", context))
            {
                // The factory gives a node only for the exact element name Database and null
                // otherwise. For example, a <Table> placed inside <Databases> gets null.
                ParseCollection<AstDatabaseNode>(child, Databases, context, elementName => elementName == "Database" ? new AstDatabaseNode(this) : null);
                return;
            }

            if (IsElement(child, "Schemas", context))
            {
                ParseCollection<AstSchemaNode>(child, Schemas, context, elementName => elementName == "Schema" ? new AstSchemaNode(this) : null);
                return;
            }

            if (IsElement(child, "Tables", context))
            {
                ParseCollection<AstTableNode>(child, Tables, context, elementName => elementName == "Table" ? new AstTableNode(this) : null);
                return;
            }

            if (IsElement(child, "FileFormats", context))
            {
                // Flat and raw file formats are told apart by element name in
                // CreateAstFileFormatBaseNodeItem.
                ParseCollection<AstFileFormatBaseNode>(child, FileFormats, context, CreateAstFileFormatBaseNodeItem);
                return;
            }

            if (IsElement(child, "Packages", context))
            {
                ParseCollection<AstPackageNode>(child, Packages, context, elementName => elementName == "Package" ? new AstPackageNode(this) : null);
                return;
            }

            if (IsElement(child, "Projects", context))
            {
                // Only PackageProject is recognised, and it gives the concrete
                // AstPackageProjectNode.
                ParseCollection<AstProjectBaseNode>(child, Projects, context, elementName => elementName == "PackageProject" ? new AstPackageProjectNode(this) : null);
                return;
            }

            if (IsElement(child, "ScriptProjects", context))
            {
                // Task and component script projects are told apart by element name in
                // CreateAstScriptProjectNodeItem.
                ParseCollection<AstScriptProjectNode>(child, ScriptProjects, context, CreateAstScriptProjectNodeItem);
                return;
            }

            if (IsElement(child, "Cubes", context))
            {
                ParseCollection<AstCubeNode>(child, Cubes, context, elementName => elementName == "Cube" ? new AstCubeNode(this) : null);
                return;
            }

            if (IsElement(child, "Dimensions", context))
            {
                ParseCollection<AstDimensionMetadataNode>(child, Dimensions, context, elementName => elementName == "Dimension" ? new AstDimensionMetadataNode(this) : null);
                return;
            }

            if (IsElement(child, "Facts", context))
            {
                // The element inside <Facts> is MeasureGroup, not Fact.
                ParseCollection<AstMeasureGroupMetadataNode>(child, Facts, context, elementName => elementName == "MeasureGroup" ? new AstMeasureGroupMetadataNode(this) : null);
                return;
            }

            if (IsElement(child, "MetadataModels", context))
            {
                ParseCollection<AstMetadataModelNode>(child, MetadataModels, context, elementName => elementName == "MetadataModel" ? new AstMetadataModelNode(this) : null);
                return;
            }

            if (IsElement(child, "Principals", context))
            {
                ParseCollection<AstPrincipalNode>(child, Principals, context, elementName => elementName == "Principal" ? new AstPrincipalNode(this) : null);
                return;
            }

            if (IsElement(child, "DataFactories", context))
            {
                ParseCollection<AstAdfDataFactoryNode>(child, DataFactories, context, elementName => elementName == "DataFactory" ? new AstAdfDataFactoryNode(this) : null);
                return;
            }

            if (IsElement(child, "TabularModels", context))
            {
                ParseCollection<AstTabularModelNode>(child, TabularModels, context, elementName => elementName == "TabularModel" ? new AstTabularModelNode(this) : null);
                return;
            }

            // Reached only when none of the fifteen container names matched.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Case-sensitive switch on the element name. "OleDbConnection" gives an
        /// AstOleDbConnectionNode, while "oledbconnection" or any unlisted name gives null. The
        /// cases match the bindings on Connections.
        /// </summary>
        private AstConnectionBaseNode CreateAstConnectionBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "OleDbConnection":
                    return new AstOleDbConnectionNode(this);
                case "AdoNetConnection":
                    return new AstAdoNetConnectionNode(this);
                case "OdbcConnection":
                    return new AstOdbcConnectionNode(this);
                case "OracleConnection":
                    return new AstOracleConnectionNode(this);
                case "TeradataConnection":
                    return new AstTeradataConnectionNode(this);
                case "ExcelConnection":
                    return new AstExcelOleDbConnectionNode(this);
                case "SqlServerPdwConnection":
                    return new AstSqlServerPdwConnectionNode(this);
                case "TheobaldXtractSapConnection":
                    return new AstTheobaldXtractSapConnectionNode(this);
                case "AnalysisServicesConnection":
                    return new AstAnalysisServicesConnectionNode(this);
                case "FileConnection":
                    return new AstFileConnectionNode(this);
                case "FlatFileConnection":
                    return new AstFlatFileConnectionNode(this);
                case "AzureDataLakeStoreConnection":
                    return new AstAzureDataLakeStoreConnectionNode(this);
                case "AzureResourceManagerConnection":
                    return new AstAzureResourceManagerConnectionNode(this);
                case "AzureStorageConnection":
                    return new AstAzureStorageConnectionNode(this);
                case "CacheConnection":
                    return new AstCacheConnectionNode(this);
                case "CustomSsisConnection":
                    return new AstCustomSsisConnectionNode(this);
                case "HDInsightConnection":
                    return new AstHDInsightConnectionNode(this);
                case "HadoopConnection":
                    return new AstHadoopConnectionNode(this);
                case "ODataConnection":
                    return new AstODataConnectionNode(this);
                case "SqlServerDqsConnection":
                    return new AstSqlServerDqsConnectionNode(this);
                case "SqlServerManagementConnection":
                    return new AstSqlServerManagementConnectionNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only FlatFileFormat and RawFileFormat give a node; any other name, in any casing, gives
        /// null.
        /// </summary>
        private AstFileFormatBaseNode CreateAstFileFormatBaseNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "FlatFileFormat":
                    return new AstFlatFileFormatNode(this);
                case "RawFileFormat":
                    return new AstRawFileFormatNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only ScriptTaskProject and ScriptComponentProject give a node; any other name gives
        /// null.
        /// </summary>
        private AstScriptProjectNode CreateAstScriptProjectNodeItem(string elementName)
        {
            switch (elementName)
            {
                case "ScriptTaskProject":
                    return new AstTaskScriptProjectNode(this);
                case "ScriptComponentProject":
                    return new AstComponentScriptProjectNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes the base children first, then each collection under its container element in a
        /// fixed order. The EmitCollection call comes before || on purpose. Written as hasChildren
        /// || EmitCollection(...), short-circuiting would skip every later collection once one had
        /// produced output.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Example: the base writes nothing (false), and Connections writes two connections
            // (true), so hasChildren becomes true. An empty Databases then gives false || true,
            // which stays true, yet EmitCollection still ran for it.
            hasChildren = EmitCollection(builder, indentCount, "Connections", Connections) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Databases", Databases) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Schemas", Schemas) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Tables", Tables) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "FileFormats", FileFormats) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Packages", Packages) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Projects", Projects) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "ScriptProjects", ScriptProjects) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Cubes", Cubes) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Dimensions", Dimensions) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Facts", Facts) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "MetadataModels", MetadataModels) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Principals", Principals) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "DataFactories", DataFactories) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "TabularModels", TabularModels) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Short-circuiting is harmless here because nothing is written. This method names the
            // same fifteen collections as GetBimlChildFragment, so the two agree on whether the
            // root has children.
            return Connections.Count > 0 || Databases.Count > 0 || Schemas.Count > 0 || Tables.Count > 0 || FileFormats.Count > 0 || Packages.Count > 0 || Projects.Count > 0 || ScriptProjects.Count > 0 || Cubes.Count > 0 || Dimensions.Count > 0 || Facts.Count > 0 || MetadataModels.Count > 0 || Principals.Count > 0 || DataFactories.Count > 0 || TabularModels.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// The fields are null until this constructor's body assigns them, which happens after the
        /// base constructor has run. The null checks let this virtual method return just the base
        /// items if it is called in that window.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (_connections != null)
            {
                foreach (AstConnectionBaseNode item in _connections)
                {
                    list.Add(item);
                }
            }
            if (_databases != null)
            {
                foreach (AstDatabaseNode item in _databases)
                {
                    list.Add(item);
                }
            }
            if (_schemas != null)
            {
                foreach (AstSchemaNode item in _schemas)
                {
                    list.Add(item);
                }
            }
            if (_tables != null)
            {
                foreach (AstTableNode item in _tables)
                {
                    list.Add(item);
                }
            }
            if (_fileFormats != null)
            {
                foreach (AstFileFormatBaseNode item in _fileFormats)
                {
                    list.Add(item);
                }
            }
            if (_packages != null)
            {
                foreach (AstPackageNode item in _packages)
                {
                    list.Add(item);
                }
            }
            if (_projects != null)
            {
                foreach (AstProjectBaseNode item in _projects)
                {
                    list.Add(item);
                }
            }
            if (_scriptProjects != null)
            {
                foreach (AstScriptProjectNode item in _scriptProjects)
                {
                    list.Add(item);
                }
            }
            if (_cubes != null)
            {
                foreach (AstCubeNode item in _cubes)
                {
                    list.Add(item);
                }
            }
            if (_dimensions != null)
            {
                foreach (AstDimensionMetadataNode item in _dimensions)
                {
                    list.Add(item);
                }
            }
            if (_facts != null)
            {
                foreach (AstMeasureGroupMetadataNode item in _facts)
                {
                    list.Add(item);
                }
            }
            if (_metadataModels != null)
            {
                foreach (AstMetadataModelNode item in _metadataModels)
                {
                    list.Add(item);
                }
            }
            if (_principals != null)
            {
                foreach (AstPrincipalNode item in _principals)
                {
                    list.Add(item);
                }
            }
            if (_dataFactories != null)
            {
                foreach (AstAdfDataFactoryNode item in _dataFactories)
                {
                    list.Add(item);
                }
            }
            if (_tabularModels != null)
            {
                foreach (AstTabularModelNode item in _tabularModels)
                {
                    list.Add(item);
                }
            }
            // Result order is the base items, then Connections through TabularModels. For example,
            // two connections and one table give the base items, then connection, connection,
            // table.
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Builds an empty root under the given parent; DuplicateInto fills it afterwards. The
            // nested initializer XmlMapping = { ... } sets properties on the XmlMapping object the
            // new node already has rather than replacing it. It copies only the property name and
            // XML element name.
            return new AstRootNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // Base state is copied first. Each collection is then duplicated into the matching
            // collection of the target, and the base call and all fifteen collections share one
            // duplicateMapping.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstRootNode;
            // The conversion uses as, so a null target or a target of another type ends in an
            // ArgumentException rather than an InvalidCastException.
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            DuplicateCollection(Connections, result.Connections, duplicateMapping);
            DuplicateCollection(Databases, result.Databases, duplicateMapping);
            DuplicateCollection(Schemas, result.Schemas, duplicateMapping);
            DuplicateCollection(Tables, result.Tables, duplicateMapping);
            DuplicateCollection(FileFormats, result.FileFormats, duplicateMapping);
            DuplicateCollection(Packages, result.Packages, duplicateMapping);
            DuplicateCollection(Projects, result.Projects, duplicateMapping);
            DuplicateCollection(ScriptProjects, result.ScriptProjects, duplicateMapping);
            DuplicateCollection(Cubes, result.Cubes, duplicateMapping);
            DuplicateCollection(Dimensions, result.Dimensions, duplicateMapping);
            DuplicateCollection(Facts, result.Facts, duplicateMapping);
            DuplicateCollection(MetadataModels, result.MetadataModels, duplicateMapping);
            DuplicateCollection(Principals, result.Principals, duplicateMapping);
            DuplicateCollection(DataFactories, result.DataFactories, duplicateMapping);
            DuplicateCollection(TabularModels, result.TabularModels, duplicateMapping);
        }

        /// <summary>
        /// A RootMerge template's output is merged between this call and TransformerNotifyLocalMerged:
        /// its root items then merge into items of their names from any file.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void TransformerNotifyLocalMerging(bool addToHeadOfCollections, bool automaticallyCreatePaths)
        {
            // Both parameters are ignored; only the flag changes.
            _isRootMerging = true;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void TransformerNotifyLocalMerged(string transformerPath, bool addToHeadOfCollections, bool automaticallyCreatePaths)
        {
            // Clears the flag whatever its state, so later MergeFrom calls pass false again.
            _isRootMerging = false;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // Base properties merge first. The cast then throws InvalidCastException for any item
            // that is not an AstRootNode.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstRootNode)frameworkItem;
            // Each collection merges from the same-named collection of the incoming root. The call
            // passes that root's BimlFile and the value _isRootMerging has at this moment, so one
            // flag state governs all fifteen merges.
            MergeCollection(Connections, node.Connections, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(Databases, node.Databases, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(Schemas, node.Schemas, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(Tables, node.Tables, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(FileFormats, node.FileFormats, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(Packages, node.Packages, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(Projects, node.Projects, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(ScriptProjects, node.ScriptProjects, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(Cubes, node.Cubes, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(Dimensions, node.Dimensions, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(Facts, node.Facts, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(MetadataModels, node.MetadataModels, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(Principals, node.Principals, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(DataFactories, node.DataFactories, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
            MergeCollection(TabularModels, node.TabularModels, node.BimlFile, _isRootMerging, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Names match case-sensitively. "Tables" returns the live collection, while "tables"
            // or any other unlisted name goes to the base class.
            switch (propertyName)
            {
                case "Connections":
                    return Connections;
                case "Databases":
                    return Databases;
                case "Schemas":
                    return Schemas;
                case "Tables":
                    return Tables;
                case "FileFormats":
                    return FileFormats;
                case "Packages":
                    return Packages;
                case "Projects":
                    return Projects;
                case "ScriptProjects":
                    return ScriptProjects;
                case "Cubes":
                    return Cubes;
                case "Dimensions":
                    return Dimensions;
                case "Facts":
                    return Facts;
                case "MetadataModels":
                    return MetadataModels;
                case "Principals":
                    return Principals;
                case "DataFactories":
                    return DataFactories;
                case "TabularModels":
                    return TabularModels;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // includeLeadingComma is passed by ref through the base call and every collection.
            // That way each writer learns whether an earlier one already wrote a property and a
            // separating comma is needed. Collections appear in the JSON in the same fixed order
            // as in the Biml output.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Connections", Connections);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Databases", Databases);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Schemas", Schemas);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Tables", Tables);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "FileFormats", FileFormats);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Packages", Packages);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Projects", Projects);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ScriptProjects", ScriptProjects);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Cubes", Cubes);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Dimensions", Dimensions);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Facts", Facts);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "MetadataModels", MetadataModels);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Principals", Principals);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "DataFactories", DataFactories);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "TabularModels", TabularModels);
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstRootNode;
            // A null value, a value that is not an AstRootNode, or a base mismatch each give false
            // before any collection is compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Compares collection by collection in the fixed order and stops at the first
            // difference; later collections are then not examined.
            return CollectionStructureEquals(Connections, node.Connections)
                && CollectionStructureEquals(Databases, node.Databases)
                && CollectionStructureEquals(Schemas, node.Schemas)
                && CollectionStructureEquals(Tables, node.Tables)
                && CollectionStructureEquals(FileFormats, node.FileFormats)
                && CollectionStructureEquals(Packages, node.Packages)
                && CollectionStructureEquals(Projects, node.Projects)
                && CollectionStructureEquals(ScriptProjects, node.ScriptProjects)
                && CollectionStructureEquals(Cubes, node.Cubes)
                && CollectionStructureEquals(Dimensions, node.Dimensions)
                && CollectionStructureEquals(Facts, node.Facts)
                && CollectionStructureEquals(MetadataModels, node.MetadataModels)
                && CollectionStructureEquals(Principals, node.Principals)
                && CollectionStructureEquals(DataFactories, node.DataFactories)
                && CollectionStructureEquals(TabularModels, node.TabularModels);
        }
    }
}
