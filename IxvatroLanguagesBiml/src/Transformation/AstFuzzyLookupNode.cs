/*
 * Models one fuzzy-lookup transformation node in a tree of dataflow nodes. It holds a set of
 * scalar settings, a connection reference, one reference-table resource child, a default output
 * path and two column-mapping collections. ParseAttribute and ParseChild fill the node from XML.
 * The connection arrives only as a name and is resolved later in BindReference against a symbol
 * table. The node is written back out as markup, XML and JSON, and the default values given to
 * those writers must stay equal to the field initializers. Copying is two calls in order:
 * DuplicateHusk builds an empty node with the same XML mapping, then DuplicateInto fills it.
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
    public partial class AstFuzzyLookupNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// Each backing field below is paired with an int set counter. In this class the counters
        /// are only passed by ref to the base SetChild, SetValue or SetReference call of their
        /// property and are never read here.
        /// </summary>
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        private bool _autoPassThroughInputColumns;
        private int _autoPassThroughInputColumnsSetCount;
        private AstConnectionNode _connection;
        private int _connectionSetCount;
        private bool _copyReferenceTable;
        private int _copyReferenceTableSetCount;
        private bool _dropExistingIndex;
        private int _dropExistingIndexSetCount;
        /// <summary>
        /// Exhaustive and MinSimilarity are kept as raw strings. ParseAttribute reads them with
        /// ParseAttributeValue&lt;string&gt;, so no numeric conversion or range check happens in
        /// this class.
        /// </summary>
        private string _exhaustive;
        private int _exhaustiveSetCount;
        private string _matchIndexName;
        private int _matchIndexNameSetCount;
        private FuzzyLookupTransformMatchIndexOption _matchIndexOptions;
        private int _matchIndexOptionsSetCount;
        /// <summary>
        /// Nullable, so null is the starting value, and default(int?) passed to the emitters is
        /// also null.
        /// </summary>
        private int? _maxMemoryUsage;
        private int _maxMemoryUsageSetCount;
        private string _minSimilarity;
        private int _minSimilaritySetCount;
        private AstTaskResourceNode _referenceTable;
        private int _referenceTableSetCount;
        private bool _warmCaches;
        private int _warmCachesSetCount;
        /// <summary>
        /// The white-space and punctuation characters that separate tokens when none are given.
        /// </summary>
        public const string DefaultDelimiters = " \t\r\n,.;:-\"'&/\\@!?()<>[]{}|#*^%";

        /// <summary>
        /// Starts at DefaultDelimiters, and the same constant is the default handed to
        /// EmitAttribute and AppendJsonValue. The initializer and both emitter calls must be
        /// changed together.
        /// </summary>
        private string _delimiters = DefaultDelimiters;
        private int _delimitersSetCount;
        /// <summary>
        /// Starts at 1, matching the literal 1 passed as the default in GetBimlAttributeFragment
        /// and GetJson. Change all three together.
        /// </summary>
        private int _maxOutputMatches = 1;
        private int _maxOutputMatchesSetCount;
        private VulcanCollection<AstFuzzyLookupColumnMappingNode> _inputs;
        private VulcanCollection<AstDataflowColumnMappingNode> _outputs;

        /// <summary>
        /// Creates both collections, then assigns a fresh output path named "Output" through the
        /// OutputPath setter so it goes through SetChild. Every new node, including the husk made
        /// by DuplicateHusk, starts with this path; DuplicateInto and MergeFrom replace it
        /// afterwards.
        /// </summary>
        public AstFuzzyLookupNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _inputs = CreateCollection<AstFuzzyLookupColumnMappingNode>("Inputs");
            _outputs = CreateCollection<AstDataflowColumnMappingNode>("Outputs");
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
        }

        /// <summary>
        /// The binding attributes record, for each property, its XML name, whether it is a
        /// definition or a reference, and whether it is written as an attribute or a child element.
        /// </summary>
        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("AutoPassThroughInputColumns", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AutoPassThroughInputColumns
        {
            get { return _autoPassThroughInputColumns; }
            set { SetValue(ref _autoPassThroughInputColumns, value, "AutoPassThroughInputColumns", ref _autoPassThroughInputColumnsSetCount); }
        }

        /// <summary>
        /// The XML carries only the connection's name under "ConnectionName", while the property
        /// holds the resolved node. The setter calls OnConnectionChanged after every assignment,
        /// including null from ForceNull and values copied by MergeFrom.
        /// </summary>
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

        /// <summary>
        /// A partial method with no implementing declaration turns the call in the Connection
        /// setter into a no-op; adding an implementing part gives a hook that runs after each
        /// connection change.
        /// </summary>
        partial void OnConnectionChanged();

        [AstXNameBinding("CopyReferenceTable", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyReferenceTable
        {
            get { return _copyReferenceTable; }
            set { SetValue(ref _copyReferenceTable, value, "CopyReferenceTable", ref _copyReferenceTableSetCount); }
        }

        [AstXNameBinding("DropExistingIndex", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool DropExistingIndex
        {
            get { return _dropExistingIndex; }
            set { SetValue(ref _dropExistingIndex, value, "DropExistingIndex", ref _dropExistingIndexSetCount); }
        }

        [AstXNameBinding("Exhaustive", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Exhaustive
        {
            get { return _exhaustive; }
            set { SetValue(ref _exhaustive, value, "Exhaustive", ref _exhaustiveSetCount); }
        }

        [AstXNameBinding("MatchIndexName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MatchIndexName
        {
            get { return _matchIndexName; }
            set { SetValue(ref _matchIndexName, value, "MatchIndexName", ref _matchIndexNameSetCount); }
        }

        [AstXNameBinding("MatchIndexOptions", PropertyRole.Definition, SchemaType.Attribute, false)]
        public FuzzyLookupTransformMatchIndexOption MatchIndexOptions
        {
            get { return _matchIndexOptions; }
            set { SetValue(ref _matchIndexOptions, value, "MatchIndexOptions", ref _matchIndexOptionsSetCount); }
        }

        [AstXNameBinding("MaxMemoryUsage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int? MaxMemoryUsage
        {
            get { return _maxMemoryUsage; }
            set { SetValue(ref _maxMemoryUsage, value, "MaxMemoryUsage", ref _maxMemoryUsageSetCount); }
        }

        [AstXNameBinding("MinSimilarity", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MinSimilarity
        {
            get { return _minSimilarity; }
            set { SetValue(ref _minSimilarity, value, "MinSimilarity", ref _minSimilaritySetCount); }
        }

        /// <summary>
        /// Eighteen element names are accepted here, each tied to a resource subtype. Some element
        /// names differ from their type names, for example "DirectInput" maps to
        /// AstDirectResourceNode. The same eighteen names are repeated in ParseChild and
        /// CreateAstTaskResourceNodeItem, so adding a kind means editing all three places.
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
        public AstTaskResourceNode ReferenceTable
        {
            get { return _referenceTable; }
            set { SetChild(ref _referenceTable, value, "ReferenceTable", ref _referenceTableSetCount); }
        }

        [AstXNameBinding("WarmCaches", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool WarmCaches
        {
            get { return _warmCaches; }
            set { SetValue(ref _warmCaches, value, "WarmCaches", ref _warmCachesSetCount); }
        }

        [AstXNameBinding("Delimiters", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Delimiters
        {
            get { return _delimiters; }
            set { SetValue(ref _delimiters, value, "Delimiters", ref _delimitersSetCount); }
        }

        /// <summary>
        /// A plain int, parsed with ParseAttributeValue&lt;int&gt;, so unlike MaxMemoryUsage it
        /// can't be absent and carries 1 when the markup omits it.
        /// </summary>
        [AstXNameBinding("MaxOutputMatches", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int MaxOutputMatches
        {
            get { return _maxOutputMatches; }
            set { SetValue(ref _maxOutputMatches, value, "MaxOutputMatches", ref _maxOutputMatchesSetCount); }
        }

        /// <summary>
        /// Read-only property over the collection built in the constructor. Parsing only creates
        /// items for "FuzzyLookupColumnMapping" elements inside an "Inputs" element.
        /// </summary>
        [AstXNameBinding("FuzzyLookupColumnMapping", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstFuzzyLookupColumnMappingNode> Inputs
        {
            get { return _inputs; }
        }

        /// <summary>
        /// Outputs hold the base mapping type. Four element names each select a subtype, so an
        /// output list can mix plain columns with fuzzy grouping, fuzzy lookup and unpivot
        /// mappings.
        /// </summary>
        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDataflowColumnMappingNode))]
        [AstXNameBinding("FuzzyGroupingColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyGroupingColumnMappingNode))]
        [AstXNameBinding("FuzzyLookupColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyLookupColumnMappingNode))]
        [AstXNameBinding("UnpivotColumn", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnpivotColumnNode))]
        public VulcanCollection<AstDataflowColumnMappingNode> Outputs
        {
            get { return _outputs; }
        }

        /// <summary>
        /// Declared with new, so it hides the base static of the same name and does not override
        /// it. Which text a caller gets depends on the static type named in the call.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstFuzzyLookupNode"; }
        }

        /// <summary>
        /// The markup element name "FuzzyLookup" differs from the type name given by
        /// FriendlyTypeNameStatic.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "FuzzyLookup";
        }

        /// <summary>
        /// Each test compares an XName with a string. The string converts to an XName with no
        /// namespace, so only un-namespaced attributes match, and anything unmatched goes to the
        /// base parser at the end.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "AutoPassThroughInputColumns")
            {
                ParseAttributeValue<bool>(attribute, "AutoPassThroughInputColumns", value => AutoPassThroughInputColumns = value);
                return;
            }

            if (attribute.Name == "ConnectionName")
            {
                // The connection isn't looked up while parsing. The name is stored as an unbound
                // reference under the property name "Connection", not the XML name
                // "ConnectionName", and that key is what BindReference later receives as
                // propertyName.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "CopyReferenceTable")
            {
                ParseAttributeValue<bool>(attribute, "CopyReferenceTable", value => CopyReferenceTable = value);
                return;
            }

            if (attribute.Name == "DropExistingIndex")
            {
                ParseAttributeValue<bool>(attribute, "DropExistingIndex", value => DropExistingIndex = value);
                return;
            }

            if (attribute.Name == "Exhaustive")
            {
                ParseAttributeValue<string>(attribute, "Exhaustive", value => Exhaustive = value);
                return;
            }

            if (attribute.Name == "MatchIndexName")
            {
                ParseAttributeValue<string>(attribute, "MatchIndexName", value => MatchIndexName = value);
                return;
            }

            if (attribute.Name == "MatchIndexOptions")
            {
                ParseAttributeValue<FuzzyLookupTransformMatchIndexOption>(attribute, "MatchIndexOptions", value => MatchIndexOptions = value);
                return;
            }

            if (attribute.Name == "MaxMemoryUsage")
            {
                // Parsed as int?, so the attribute can produce a value for a field whose unset
                // state is null.
                ParseAttributeValue<int?>(attribute, "MaxMemoryUsage", value => MaxMemoryUsage = value);
                return;
            }

            if (attribute.Name == "MinSimilarity")
            {
                ParseAttributeValue<string>(attribute, "MinSimilarity", value => MinSimilarity = value);
                return;
            }

            if (attribute.Name == "WarmCaches")
            {
                ParseAttributeValue<bool>(attribute, "WarmCaches", value => WarmCaches = value);
                return;
            }

            if (attribute.Name == "Delimiters")
            {
                ParseAttributeValue<string>(attribute, "Delimiters", value => Delimiters = value);
                return;
            }

            if (attribute.Name == "MaxOutputMatches")
            {
                ParseAttributeValue<int>(attribute, "MaxOutputMatches", value => MaxOutputMatches = value);
                return;
            }

            // Attributes not named above, including the base node's own, are handled by the base
            // class.
            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Any of the eighteen resource element names fills the single ReferenceTable slot
            // through the shared factory. Each matching child reassigns the property, so when
            // several appear, the last one parsed is the one left assigned.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                ReferenceTable = ParseSingleton<AstTaskResourceNode>(child, "ReferenceTable", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // The inline factory yields a node only for "FuzzyLookupColumnMapping" and null for
            // any other element name inside "Inputs".
            if (IsElement(child, "Inputs", context))
            {
                ParseCollection<AstFuzzyLookupColumnMappingNode>(child, Inputs, context, elementName => elementName == "FuzzyLookupColumnMapping" ? new AstFuzzyLookupColumnMappingNode(this) : null);
                return;
            }

            if (IsElement(child, "Outputs", context))
            {
                // Output items are built by CreateAstDataflowColumnMappingNodeItem, which picks
                // the subtype from the element name.
                ParseCollection<AstDataflowColumnMappingNode>(child, Outputs, context, CreateAstDataflowColumnMappingNodeItem);
                return;
            }

            // Child elements other than the resource kinds, Inputs and Outputs fall through to the
            // base parser.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps an element name to a new resource node parented to this node, for example
        /// "FileInput" to AstFileResourceNode. Returns null for any name outside the eighteen
        /// cases.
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
        /// Same pattern for output mappings: four names give four subtypes parented to this node,
        /// and any other name gives null.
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
        /// Resolves the unbound "Connection" entry recorded in ParseAttribute. The stored name in
        /// value is looked up in the symbol table; a non-null result is assigned through the setter
        /// and true is returned. A failed lookup, and every other property name, falls through to
        /// the base class.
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
        /// Nulls Connection through its setter, so OnConnectionChanged runs. The base ForceNull is
        /// called afterwards for every property name, including "Connection".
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

        /// <summary>
        /// Base attributes are written first, then this node's in call order. The last argument of
        /// each call is the value the property starts with: false for bools, null for strings and
        /// MaxMemoryUsage, the enum's default, DefaultDelimiters, and 1.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "AutoPassThroughInputColumns", AutoPassThroughInputColumns, default(bool));
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "CopyReferenceTable", CopyReferenceTable, default(bool));
            EmitAttribute(builder, "DropExistingIndex", DropExistingIndex, default(bool));
            EmitAttribute(builder, "Exhaustive", Exhaustive, null);
            EmitAttribute(builder, "MatchIndexName", MatchIndexName, null);
            EmitAttribute(builder, "MatchIndexOptions", MatchIndexOptions, default(FuzzyLookupTransformMatchIndexOption));
            EmitAttribute(builder, "MaxMemoryUsage", MaxMemoryUsage, default(int?));
            EmitAttribute(builder, "MinSimilarity", MinSimilarity, null);
            EmitAttribute(builder, "WarmCaches", WarmCaches, default(bool));
            EmitAttribute(builder, "Delimiters", Delimiters, DefaultDelimiters);
            EmitAttribute(builder, "MaxOutputMatches", MaxOutputMatches, 1);
        }

        /// <summary>
        /// Each emit call sits on the left of || so it always runs. Written as hasChildren ||
        /// EmitChild, a true result from the base would skip writing the reference table and both
        /// collections. Example: base true, ReferenceTable emitted false, Inputs true, Outputs
        /// false gives true, with every part written. OutputPath is not written here.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, ReferenceTable) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Inputs", Inputs) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Outputs", Outputs) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// True when any of the three child parts this class writes is present or the base reports
        /// children. OutputPath is not part of this check.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return ReferenceTable != null || Inputs.Count > 0 || Outputs.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Adds this node's owned children to the base list in a fixed order: reference table, then
        /// each input, then each output, then the output path. Null members are skipped. Connection
        /// is absent because it is a reference and isn't owned.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (ReferenceTable != null)
            {
                list.Add(ReferenceTable);
            }
            if (_inputs != null)
            {
                foreach (AstFuzzyLookupColumnMappingNode item in _inputs)
                {
                    list.Add(item);
                }
            }
            if (_outputs != null)
            {
                foreach (AstDataflowColumnMappingNode item in _outputs)
                {
                    list.Add(item);
                }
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
            // The nested object initializer assigns into the new node's existing XmlMapping,
            // copying only PropertyName and XmlElementName. Everything else stays at constructor
            // defaults until DuplicateInto runs.
            return new AstFuzzyLookupNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs first. A target that is not an AstFuzzyLookupNode then causes an
            // ArgumentException.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstFuzzyLookupNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Owned children are copied through DuplicateChild with the shared mapping. Connection
            // goes through DuplicateReference, so the copy can point at a duplicated connection
            // found in the mapping. Scalar settings are copied by plain assignment.
            result.OutputPath = DuplicateChild(OutputPath, duplicateMapping);
            result.AutoPassThroughInputColumns = AutoPassThroughInputColumns;
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.CopyReferenceTable = CopyReferenceTable;
            result.DropExistingIndex = DropExistingIndex;
            result.Exhaustive = Exhaustive;
            result.MatchIndexName = MatchIndexName;
            result.MatchIndexOptions = MatchIndexOptions;
            result.MaxMemoryUsage = MaxMemoryUsage;
            result.MinSimilarity = MinSimilarity;
            result.ReferenceTable = DuplicateChild(ReferenceTable, duplicateMapping);
            result.WarmCaches = WarmCaches;
            result.Delimiters = Delimiters;
            result.MaxOutputMatches = MaxOutputMatches;
            // Items are copied into the target's own collections, which its constructor created,
            // rather than replacing those collection objects.
            DuplicateCollection(Inputs, result.Inputs, duplicateMapping);
            DuplicateCollection(Outputs, result.Outputs, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // The hard cast means a source of another type throws InvalidCastException, after the
            // base merge has already run.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstFuzzyLookupNode)frameworkItem;
            // The output path and reference table are merged child to child. Every scalar and the
            // connection are then overwritten with the source's values, nulls included, and the
            // connection object itself is taken over, not duplicated.
            OutputPath = MergeChild(OutputPath, node.OutputPath, unboundReferences, mergeBoundXObjects);
            AutoPassThroughInputColumns = node.AutoPassThroughInputColumns;
            Connection = node.Connection;
            CopyReferenceTable = node.CopyReferenceTable;
            DropExistingIndex = node.DropExistingIndex;
            Exhaustive = node.Exhaustive;
            MatchIndexName = node.MatchIndexName;
            MatchIndexOptions = node.MatchIndexOptions;
            MaxMemoryUsage = node.MaxMemoryUsage;
            MinSimilarity = node.MinSimilarity;
            ReferenceTable = MergeChild(ReferenceTable, node.ReferenceTable, unboundReferences, mergeBoundXObjects);
            WarmCaches = node.WarmCaches;
            Delimiters = node.Delimiters;
            MaxOutputMatches = node.MaxOutputMatches;
            // Collections are merged last, after all single-valued properties are set.
            MergeCollection(Inputs, node.Inputs, unboundReferences, mergeBoundXObjects);
            MergeCollection(Outputs, node.Outputs, unboundReferences, mergeBoundXObjects);
        }

        /// <summary>
        /// Each helper gets the requested propertyName, and the one whose name matches does the
        /// writing. Connection passes both its property name and the XML attribute name
        /// "ConnectionName". Only ReferenceTable is handled as a child here; OutputPath, Inputs and
        /// Outputs are not.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "AutoPassThroughInputColumns", AutoPassThroughInputColumns);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "CopyReferenceTable", CopyReferenceTable);
            EmitAttributeXml(propertyName, "DropExistingIndex", DropExistingIndex);
            EmitAttributeXml(propertyName, "Exhaustive", Exhaustive);
            EmitAttributeXml(propertyName, "MatchIndexName", MatchIndexName);
            EmitAttributeXml(propertyName, "MatchIndexOptions", MatchIndexOptions);
            EmitAttributeXml(propertyName, "MaxMemoryUsage", MaxMemoryUsage);
            EmitAttributeXml(propertyName, "MinSimilarity", MinSimilarity);
            EmitAttributeXml(propertyName, "WarmCaches", WarmCaches);
            EmitAttributeXml(propertyName, "Delimiters", Delimiters);
            EmitAttributeXml(propertyName, "MaxOutputMatches", MaxOutputMatches);
            EmitChildXml(propertyName, "ReferenceTable", ReferenceTable);
        }

        /// <summary>
        /// Returns a property's value by name. The bool, enum and int results come back boxed, and
        /// names not listed go to the base class. The switch covers the sixteen properties declared
        /// in this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "OutputPath":
                    return OutputPath;
                case "AutoPassThroughInputColumns":
                    return AutoPassThroughInputColumns;
                case "Connection":
                    return Connection;
                case "CopyReferenceTable":
                    return CopyReferenceTable;
                case "DropExistingIndex":
                    return DropExistingIndex;
                case "Exhaustive":
                    return Exhaustive;
                case "MatchIndexName":
                    return MatchIndexName;
                case "MatchIndexOptions":
                    return MatchIndexOptions;
                case "MaxMemoryUsage":
                    return MaxMemoryUsage;
                case "MinSimilarity":
                    return MinSimilarity;
                case "ReferenceTable":
                    return ReferenceTable;
                case "WarmCaches":
                    return WarmCaches;
                case "Delimiters":
                    return Delimiters;
                case "MaxOutputMatches":
                    return MaxOutputMatches;
                case "Inputs":
                    return Inputs;
                case "Outputs":
                    return Outputs;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Writes the JSON for this node. Keys use property names, so the connection appears as
        /// "Connection", not "ConnectionName". Values follow call order, which puts ReferenceTable
        /// between MinSimilarity and WarmCaches. The default arguments match those used for markup,
        /// and OutputPath is not written.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AutoPassThroughInputColumns", AutoPassThroughInputColumns, default(bool));
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyReferenceTable", CopyReferenceTable, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DropExistingIndex", DropExistingIndex, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Exhaustive", Exhaustive, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MatchIndexName", MatchIndexName, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MatchIndexOptions", MatchIndexOptions, default(FuzzyLookupTransformMatchIndexOption));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MaxMemoryUsage", MaxMemoryUsage, default(int?));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MinSimilarity", MinSimilarity, null);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ReferenceTable", ReferenceTable);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "WarmCaches", WarmCaches, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Delimiters", Delimiters, DefaultDelimiters);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MaxOutputMatches", MaxOutputMatches, 1);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Inputs", Inputs);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Outputs", Outputs);
        }

        /// <summary>
        /// Returns false at once when value is null, not this type, or fails the base comparison.
        /// The &amp;&amp; chain then stops at the first difference. Scalars use static
        /// object.Equals, which compares string contents and boxed values. Children, the connection
        /// and collections each use their own structural comparer.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstFuzzyLookupNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ChildStructureEquals(OutputPath, node.OutputPath)
                && Equals(AutoPassThroughInputColumns, node.AutoPassThroughInputColumns)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(CopyReferenceTable, node.CopyReferenceTable)
                && Equals(DropExistingIndex, node.DropExistingIndex)
                && Equals(Exhaustive, node.Exhaustive)
                && Equals(MatchIndexName, node.MatchIndexName)
                && Equals(MatchIndexOptions, node.MatchIndexOptions)
                && Equals(MaxMemoryUsage, node.MaxMemoryUsage)
                && Equals(MinSimilarity, node.MinSimilarity)
                && ChildStructureEquals(ReferenceTable, node.ReferenceTable)
                && Equals(WarmCaches, node.WarmCaches)
                && Equals(Delimiters, node.Delimiters)
                && Equals(MaxOutputMatches, node.MaxOutputMatches)
                && CollectionStructureEquals(Inputs, node.Inputs)
                && CollectionStructureEquals(Outputs, node.Outputs);
        }
    }
}
