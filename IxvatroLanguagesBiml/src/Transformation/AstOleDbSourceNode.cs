/*
 * Models an OLE DB source in a dataflow as a node tree that reads from BIML XML and writes back to
 * BIML, XML and JSON. It holds a connection reference, a query resource child, three scalar
 * settings, two owned output paths and two mapping collections. ParseAttribute and ParseChild fill
 * the node from XML, but the connection name is only queued as an unbound reference and is
 * resolved later in BindReference against a symbol table. The remaining overrides (duplicate,
 * merge, emit, equality, property lookup) each walk the same set of properties, so adding a
 * property means extending every one of them.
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
    public partial class AstOleDbSourceNode : AstSourceTransformationNode
    {
        /// <summary>
        /// Each backing field has a matching set counter that is passed by reference to SetChild,
        /// SetReference or SetValue. The counter is kept apart from the value so that the base
        /// class can tell an assignment apart from a value that was merely left at its default.
        /// </summary>
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        private AstDataflowOutputPathNode _errorPath;
        private int _errorPathSetCount;
        private AstConnectionNode _connection;
        private int _connectionSetCount;
        private AstTaskResourceNode _query;
        private int _querySetCount;
        private int _commandTimeout;
        private int _commandTimeoutSetCount;
        /// <summary>
        /// Starts at 1252, and 1252 is also the default passed in GetBimlAttributeFragment and
        /// GetJson. All three must change together, or an unchanged node will start emitting the
        /// attribute.
        /// </summary>
        private int _defaultCodePage = 1252;
        private int _defaultCodePageSetCount;
        private bool _alwaysUseDefaultCodePage;
        private int _alwaysUseDefaultCodePageSetCount;
        private VulcanCollection<AstDataflowColumnMappingNode> _columns;
        private VulcanCollection<AstVariableParameterMappingNode> _parameters;

        /// <summary>
        /// The collections are created before the two path nodes. This puts Columns and Parameters
        /// in place, never null, by the time any setter or parse step runs.
        /// </summary>
        public AstOleDbSourceNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _columns = CreateCollection<AstDataflowColumnMappingNode>("Columns");
            _parameters = CreateCollection<AstVariableParameterMappingNode>("Parameters");
            // Every new node starts with its own Output and Error path children whose parent is
            // this node. DuplicateInto and MergeFrom then overwrite these children rather than
            // creating them.
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
            ErrorPath = new AstDataflowOutputPathNode(this) { Name = "Error" };
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("ErrorPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode ErrorPath
        {
            get { return _errorPath; }
            set { SetChild(ref _errorPath, value, "ErrorPath", ref _errorPathSetCount); }
        }

        /// <summary>
        /// The binding's last argument is true here, and Validate reports a null Connection as
        /// required. In XML this is a ConnectionName attribute that holds a name, not a nested
        /// element.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstConnectionNode Connection
        {
            get { return _connection; }
            set
            {
                // Stores a reference rather than a child, so the connection is not parented to
                // this node. The change hook then runs on every assignment, including those from
                // BindReference, ForceNull, DuplicateInto and MergeFrom.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// A partial hook that other parts of this partial class may implement. It takes no
        /// arguments, so an implementation must read Connection itself.
        /// </summary>
        partial void OnConnectionChanged();

        /// <summary>
        /// Each binding maps one XML element name to a concrete resource subtype. This list must
        /// stay in step with the IsElement chain in ParseChild and with the switch in
        /// CreateAstTaskResourceNodeItem.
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

        [AstXNameBinding("CommandTimeout", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set { SetValue(ref _commandTimeout, value, "CommandTimeout", ref _commandTimeoutSetCount); }
        }

        [AstXNameBinding("DefaultCodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int DefaultCodePage
        {
            get { return _defaultCodePage; }
            set { SetValue(ref _defaultCodePage, value, "DefaultCodePage", ref _defaultCodePageSetCount); }
        }

        [AstXNameBinding("AlwaysUseDefaultCodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AlwaysUseDefaultCodePage
        {
            get { return _alwaysUseDefaultCodePage; }
            set { SetValue(ref _alwaysUseDefaultCodePage, value, "AlwaysUseDefaultCodePage", ref _alwaysUseDefaultCodePageSetCount); }
        }

        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDataflowColumnMappingNode))]
        [AstXNameBinding("FuzzyGroupingColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyGroupingColumnMappingNode))]
        [AstXNameBinding("FuzzyLookupColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyLookupColumnMappingNode))]
        [AstXNameBinding("UnpivotColumn", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnpivotColumnNode))]
        public VulcanCollection<AstDataflowColumnMappingNode> Columns
        {
            get { return _columns; }
        }

        [AstXNameBinding("VariableParameterMapping", PropertyRole.Definition, SchemaType.Child, false)]
        public VulcanCollection<AstVariableParameterMappingNode> Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Hides the base class's static member with `new`, so the string returned depends on the
        /// static type that the caller names.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstOleDbSourceNode"; }
        }

        /// <summary>
        /// The element name this node is written under and recognised by, as in `&lt;OleDbSource
        /// ...&gt;`.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "OleDbSource";
        }

        /// <summary>
        /// Each known attribute name is handled and then returns early. Any other name falls
        /// through to the base class, so shared attributes are parsed there.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                // The connection is not looked up while parsing. The name is recorded against the
                // "Connection" property, and BindReference resolves it once the symbol table is
                // available, so a connection can be declared after this source.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "CommandTimeout")
            {
                // Parses the attribute text as an int and assigns it through the property setter,
                // so the set counter is updated the same way as for a direct assignment.
                ParseAttributeValue<int>(attribute, "CommandTimeout", value => CommandTimeout = value);
                return;
            }

            if (attribute.Name == "DefaultCodePage")
            {
                ParseAttributeValue<int>(attribute, "DefaultCodePage", value => DefaultCodePage = value);
                return;
            }

            if (attribute.Name == "AlwaysUseDefaultCodePage")
            {
                ParseAttributeValue<bool>(attribute, "AlwaysUseDefaultCodePage", value => AlwaysUseDefaultCodePage = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Any of the 18 resource element names fills the single Query slot. If two such
            // elements appear, each one is passed to ParseSingleton in turn.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                // The factory turns the element name into the concrete subtype. For example,
                // `<DirectInput>` becomes an AstDirectResourceNode and `<TableResource>` becomes
                // an AstTableResourceNode.
                Query = ParseSingleton<AstTaskResourceNode>(child, "Query", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "Columns", context))
            {
                // A `<Columns>` wrapper holds the mapping elements. Each one is built by
                // CreateAstDataflowColumnMappingNodeItem, which returns null for names it does not
                // know.
                ParseCollection<AstDataflowColumnMappingNode>(child, Columns, context, CreateAstDataflowColumnMappingNodeItem);
                return;
            }

            if (IsElement(child, "Parameters", context))
            {
                // The inline factory accepts only VariableParameterMapping. Every other element
                // name inside `<Parameters>` yields null.
                ParseCollection<AstVariableParameterMappingNode>(child, Parameters, context, elementName => elementName == "VariableParameterMapping" ? new AstVariableParameterMappingNode(this) : null);
                return;
            }

            // Elements not recognised here, including any the base class defines, are passed up
            // the hierarchy.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps an element name to a new resource node parented to this source. It returns null for
        /// any name outside the 18 listed, and matching is by exact string.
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
        /// Plain `&lt;Column&gt;` elements and the three specialised mapping kinds all share the
        /// Columns collection, because each subtype is an AstDataflowColumnMappingNode.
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
        /// Called during reference binding with the property name that was recorded by
        /// AddUnboundReference. A connection name that is not found in the symbol table does not
        /// stop processing; the call falls through to the base class, and its return value decides
        /// the result.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                AstConnectionNode referenceValue = LookupReference<AstConnectionNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    // Assigning through the property keeps the set counter and the change hook in
                    // step with a directly set connection.
                    Connection = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        /// <summary>
        /// Clears the connection through its setter, so OnConnectionChanged still fires. The base
        /// class is then called for every name, including "Connection".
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
        /// Attributes are appended after the base class's attributes. Each emit call receives the
        /// property's default value (0, 1252 or false), which is the value shown in the field
        /// initialisers.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "CommandTimeout", CommandTimeout, default(int));
            EmitAttribute(builder, "DefaultCodePage", DefaultCodePage, 1252);
            EmitAttribute(builder, "AlwaysUseDefaultCodePage", AlwaysUseDefaultCodePage, default(bool));
        }

        /// <summary>
        /// Each emitter comes before `||` so that it always runs. For example, when the base has
        /// already emitted children, hasChildren is true, and writing `hasChildren ||
        /// EmitChild(...)` would skip emitting Query.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            hasChildren = EmitChild(builder, indentCount, Query) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Parameters", Parameters) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// Must agree with GetBimlChildFragment about which properties produce child content.
        /// Otherwise the element could be written as empty while children exist, or the reverse.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return Query != null || Columns.Count > 0 || Parameters.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Extends the base list in a fixed order: Query, each column, each parameter, then the
        /// output path and the error path. The null checks on the collections guard against calls
        /// made before the constructor has filled them.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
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
            if (_parameters != null)
            {
                foreach (AstVariableParameterMappingNode item in _parameters)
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
        public override void Validate(ValidationReporter validationReporter)
        {
            // The connection is the only required property checked at this level. A missing Query
            // is not reported here.
            base.Validate(validationReporter);
            if (Connection == null)
            {
                ReportRequired(validationReporter, "Connection");
            }
        }

        /// <summary>
        /// Creates an empty node of the same type with the source's XML property and element names.
        /// The constructor still adds default Output and Error paths, which DuplicateInto later
        /// overwrites.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            return new AstOleDbSourceNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base class copies its own state before the type check. A wrongly typed target
            // therefore throws only after the base class has already written to it.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstOleDbSourceNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.OutputPath = DuplicateChild(OutputPath, duplicateMapping);
            result.ErrorPath = DuplicateChild(ErrorPath, duplicateMapping);
            // The connection goes through DuplicateReference rather than DuplicateChild, because
            // this node does not own it. The same mapping is used that the child copies go
            // through.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.Query = DuplicateChild(Query, duplicateMapping);
            // Scalars are copied through their setters, so the target's set counters are updated
            // as for any assignment.
            result.CommandTimeout = CommandTimeout;
            result.DefaultCodePage = DefaultCodePage;
            result.AlwaysUseDefaultCodePage = AlwaysUseDefaultCodePage;
            // Collection items are copied into the target's existing collections using the same
            // duplicate mapping.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
            DuplicateCollection(Parameters, result.Parameters, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast, so a node of another type throws InvalidCastException instead of being
            // ignored.
            var node = (AstOleDbSourceNode)frameworkItem;
            OutputPath = MergeChild(OutputPath, node.OutputPath, unboundReferences, mergeBoundXObjects);
            ErrorPath = MergeChild(ErrorPath, node.ErrorPath, unboundReferences, mergeBoundXObjects);
            // The reference and the scalar values are overwritten unconditionally with the other
            // node's values, even when those values are defaults such as 0 or 1252.
            Connection = node.Connection;
            Query = MergeChild(Query, node.Query, unboundReferences, mergeBoundXObjects);
            CommandTimeout = node.CommandTimeout;
            DefaultCodePage = node.DefaultCodePage;
            AlwaysUseDefaultCodePage = node.AlwaysUseDefaultCodePage;
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
            MergeCollection(Parameters, node.Parameters, unboundReferences, mergeBoundXObjects);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Passes the requested property name to every helper along with each property's own
            // name.
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "CommandTimeout", CommandTimeout);
            EmitAttributeXml(propertyName, "DefaultCodePage", DefaultCodePage);
            EmitAttributeXml(propertyName, "AlwaysUseDefaultCodePage", AlwaysUseDefaultCodePage);
            EmitChildXml(propertyName, "Query", Query);
        }

        /// <summary>
        /// String-keyed lookup of this node's properties. The int and bool values come back boxed,
        /// and unknown names are passed to the base class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "OutputPath":
                    return OutputPath;
                case "ErrorPath":
                    return ErrorPath;
                case "Connection":
                    return Connection;
                case "Query":
                    return Query;
                case "CommandTimeout":
                    return CommandTimeout;
                case "DefaultCodePage":
                    return DefaultCodePage;
                case "AlwaysUseDefaultCodePage":
                    return AlwaysUseDefaultCodePage;
                case "Columns":
                    return Columns;
                case "Parameters":
                    return Parameters;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Query", Query);
            // The defaults passed here (0, 1252, false) match those in GetBimlAttributeFragment,
            // and includeDefaultValues is forwarded along with them.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CommandTimeout", CommandTimeout, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DefaultCodePage", DefaultCodePage, 1252);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AlwaysUseDefaultCodePage", AlwaysUseDefaultCodePage, default(bool));
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Parameters", Parameters);
        }

        /// <summary>
        /// Returns false for null, for a value of another type, or when the base properties differ.
        /// The comparisons then short-circuit in declaration order, and the connection is compared
        /// with ReferenceStructureEquals rather than as a child.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstOleDbSourceNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ChildStructureEquals(OutputPath, node.OutputPath)
                && ChildStructureEquals(ErrorPath, node.ErrorPath)
                && ReferenceStructureEquals(Connection, node.Connection)
                && ChildStructureEquals(Query, node.Query)
                && Equals(CommandTimeout, node.CommandTimeout)
                && Equals(DefaultCodePage, node.DefaultCodePage)
                && Equals(AlwaysUseDefaultCodePage, node.AlwaysUseDefaultCodePage)
                && CollectionStructureEquals(Columns, node.Columns)
                && CollectionStructureEquals(Parameters, node.Parameters);
        }
    }
}
