/*
 * Models a dataflow destination node that holds a required connection reference, one required
 * target resource child, a collection of column mappings, an error output path and a set of load
 * options. XML attributes are parsed into properties, except ConnectionName, which is stored as an
 * unbound reference and resolved later by BindReference through a symbol table. Child elements
 * pick a resource subtype or column-mapping subtype by element name through two factory methods.
 * The node can write itself out as Biml text, as per-property XML, or as JSON, and it also
 * supports duplication, merging, structural equality and validation. Several option defaults
 * appear as literals in three places each, the field initializers, GetBimlAttributeFragment and
 * GetJson, and those copies must agree.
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
    public partial class AstOleDbDestinationNode : AstSingleInTransformationNode
    {
        /// <summary>
        /// Replaced by the constructor with a path named "Error", so it is non-null right after
        /// construction unless something later sets it to null.
        /// </summary>
        private AstDataflowOutputPathNode _errorPath;
        /// <summary>
        /// Each *SetCount field is passed by reference to the setter helper together with its
        /// backing field. This class reads none of them anywhere else.
        /// </summary>
        private int _errorPathSetCount;
        /// <summary>
        /// Holds a reference rather than an owned child: it is filled from the ConnectionName
        /// attribute once BindReference resolves that name, and duplication maps it with
        /// DuplicateReference instead of copying it.
        /// </summary>
        private AstConnectionNode _connection;
        private int _connectionSetCount;
        /// <summary>
        /// Declared as the base resource type. The concrete object is one of the eighteen subtypes
        /// listed on the ExternalTableOutput property.
        /// </summary>
        private AstTaskResourceNode _externalTableOutput;
        private int _externalTableOutputSetCount;
        /// <summary>
        /// Created once in the constructor, and the Columns property has no setter, so items are
        /// added to this instance rather than the collection being replaced.
        /// </summary>
        private VulcanCollection<AstDataflowColumnMappingNode> _columns;
        /// <summary>
        /// Defaults to true. GetBimlAttributeFragment and GetJson pass the same true as the default
        /// argument.
        /// </summary>
        private bool _useFastLoadIfAvailable = true;
        private int _useFastLoadIfAvailableSetCount;
        private int _batchSize;
        private int _batchSizeSetCount;
        /// <summary>
        /// 2147483647 is int.MaxValue. The same literal is repeated in GetBimlAttributeFragment and
        /// GetJson, so a change here must be made there as well.
        /// </summary>
        private int _maximumInsertCommitSize = 2147483647;
        private int _maximumInsertCommitSizeSetCount;
        /// <summary>
        /// CheckConstraints and TableLock start as true, unlike the other booleans, which start
        /// false. The emitters pass true for these two to match.
        /// </summary>
        private bool _checkConstraints = true;
        private int _checkConstraintsSetCount;
        private bool _keepIdentity;
        private int _keepIdentitySetCount;
        private bool _keepNulls;
        private int _keepNullsSetCount;
        private bool _tableLock = true;
        private int _tableLockSetCount;
        private int _commandTimeout;
        private int _commandTimeoutSetCount;
        /// <summary>
        /// Starts at 1252. The emitters pass the same number as the default argument for
        /// DefaultCodePage.
        /// </summary>
        private int _defaultCodePage = 1252;
        private int _defaultCodePageSetCount;
        private bool _alwaysUseDefaultCodePage;
        private int _alwaysUseDefaultCodePageSetCount;

        /// <summary>
        /// Creates the collection and the error path before any parsing runs, so Columns is never
        /// null on an instance built through this constructor.
        /// </summary>
        public AstOleDbDestinationNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // The name "Columns" matches the wrapper element that ParseChild looks for and the
            // label used by EmitCollection and AppendJsonCollection.
            _columns = CreateCollection<AstDataflowColumnMappingNode>("Columns");
            // Goes through the ErrorPath setter, and so through SetChild, rather than writing
            // _errorPath directly. The new path is created with this node as its parent.
            ErrorPath = new AstDataflowOutputPathNode(this) { Name = "Error" };
        }

        /// <summary>
        /// The fourth binding argument is false here. Validate does not check ErrorPath, although
        /// the constructor always supplies one.
        /// </summary>
        [AstXNameBinding("ErrorPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode ErrorPath
        {
            get { return _errorPath; }
            set { SetChild(ref _errorPath, value, "ErrorPath", ref _errorPathSetCount); }
        }

        /// <summary>
        /// Required flag is true. Validate reports a missing Connection when it is still null after
        /// binding.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstConnectionNode Connection
        {
            get { return _connection; }
            set
            {
                // SetReference runs before the hook, so any OnConnectionChanged implementation
                // sees the new value in Connection.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// Partial hook with no body in this file. If no other part of the class implements it, the
        /// call in the Connection setter has no effect.
        /// </summary>
        partial void OnConnectionChanged();

        /// <summary>
        /// Each XName binding pairs an element name with one concrete resource subtype. ParseChild
        /// and CreateAstTaskResourceNodeItem repeat the same eighteen names, so a new subtype has
        /// to be added in all three places.
        /// </summary>
        [AstXNameBinding("TableResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstTableResourceNode))]
        [AstXNameBinding("DirectInput", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstDirectResourceNode))]
        [AstXNameBinding("EnvironmentVariableResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstEnvironmentVariableResourceNode))]
        [AstXNameBinding("ExternalFileResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstExternalFileResourceNode))]
        [AstXNameBinding("FileNameFromVariableResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstFileNameFromVariableResourceNode))]
        [AstXNameBinding("FileInput", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstFileResourceNode))]
        [AstXNameBinding("FlatFileResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstFlatFileResourceNode))]
        [AstXNameBinding("HadoopScriptResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstHadoopScriptResourceNode))]
        [AstXNameBinding("IndirectFileResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstIndirectFileResourceNode))]
        [AstXNameBinding("IndirectSqlServerResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstIndirectSqlServerResourceNode))]
        [AstXNameBinding("MaintenanceCleanupFolderTaskResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstMaintenanceCleanupFolderTaskResourceNode))]
        [AstXNameBinding("PackageResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstPackageResourceNode))]
        [AstXNameBinding("PersistFileResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstPersistFileResourceNode))]
        [AstXNameBinding("StringVariableResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstStringVariableResourceNode))]
        [AstXNameBinding("TableFromVariableResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstTableFromVariableResourceNode))]
        [AstXNameBinding("UnmanagedTableResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstUnmanagedTableResourceNode))]
        [AstXNameBinding("VariableInput", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstVariableResourceNode))]
        [AstXNameBinding("VariablesResource", PropertyRole.Definition, SchemaType.Child, true, SubtypeOverride = typeof(AstVariablesResourceNode))]
        public AstTaskResourceNode ExternalTableOutput
        {
            get { return _externalTableOutput; }
            set { SetChild(ref _externalTableOutput, value, "ExternalTableOutput", ref _externalTableOutputSetCount); }
        }

        /// <summary>
        /// Four element names are accepted inside the Columns wrapper.
        /// CreateAstDataflowColumnMappingNodeItem maps them to the same four types.
        /// </summary>
        [AstXNameBinding("Column", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstDataflowColumnMappingNode))]
        [AstXNameBinding("FuzzyGroupingColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyGroupingColumnMappingNode))]
        [AstXNameBinding("FuzzyLookupColumnMapping", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstFuzzyLookupColumnMappingNode))]
        [AstXNameBinding("UnpivotColumn", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstUnpivotColumnNode))]
        public VulcanCollection<AstDataflowColumnMappingNode> Columns
        {
            get { return _columns; }
        }

        [AstXNameBinding("UseFastLoadIfAvailable", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool UseFastLoadIfAvailable
        {
            get { return _useFastLoadIfAvailable; }
            set { SetValue(ref _useFastLoadIfAvailable, value, "UseFastLoadIfAvailable", ref _useFastLoadIfAvailableSetCount); }
        }

        /// <summary>
        /// Starts at 0. The emitters pass default(int) as the matching default argument.
        /// </summary>
        [AstXNameBinding("BatchSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int BatchSize
        {
            get { return _batchSize; }
            set { SetValue(ref _batchSize, value, "BatchSize", ref _batchSizeSetCount); }
        }

        [AstXNameBinding("MaximumInsertCommitSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int MaximumInsertCommitSize
        {
            get { return _maximumInsertCommitSize; }
            set { SetValue(ref _maximumInsertCommitSize, value, "MaximumInsertCommitSize", ref _maximumInsertCommitSizeSetCount); }
        }

        [AstXNameBinding("CheckConstraints", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CheckConstraints
        {
            get { return _checkConstraints; }
            set { SetValue(ref _checkConstraints, value, "CheckConstraints", ref _checkConstraintsSetCount); }
        }

        [AstXNameBinding("KeepIdentity", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool KeepIdentity
        {
            get { return _keepIdentity; }
            set { SetValue(ref _keepIdentity, value, "KeepIdentity", ref _keepIdentitySetCount); }
        }

        [AstXNameBinding("KeepNulls", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool KeepNulls
        {
            get { return _keepNulls; }
            set { SetValue(ref _keepNulls, value, "KeepNulls", ref _keepNullsSetCount); }
        }

        [AstXNameBinding("TableLock", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool TableLock
        {
            get { return _tableLock; }
            set { SetValue(ref _tableLock, value, "TableLock", ref _tableLockSetCount); }
        }

        /// <summary>
        /// Starts at 0, which matches the default(int) passed to the emitters.
        /// </summary>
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

        /// <summary>
        /// Declared with new, so it hides the base type's static member of the same name instead of
        /// overriding it. The static type used in the call decides which value is returned.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstOleDbDestinationNode"; }
        }

        /// <summary>
        /// Returns the element name for this node, which differs from the class name returned by
        /// FriendlyTypeNameStatic.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "OleDbDestination";
        }

        /// <summary>
        /// Checks the attribute name against each known name in turn and returns after the first
        /// match. Only names not handled here reach the base implementation.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // The connection is not looked up here. Its name is recorded as an unbound reference
            // under the property name "Connection", which is the name BindReference later checks
            // for.
            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "UseFastLoadIfAvailable")
            {
                // The parsed value is assigned through the property setter, so it passes through
                // SetValue and updates the matching set counter just as a code assignment would.
                ParseAttributeValue<bool>(attribute, "UseFastLoadIfAvailable", value => UseFastLoadIfAvailable = value);
                return;
            }

            if (attribute.Name == "BatchSize")
            {
                ParseAttributeValue<int>(attribute, "BatchSize", value => BatchSize = value);
                return;
            }

            if (attribute.Name == "MaximumInsertCommitSize")
            {
                ParseAttributeValue<int>(attribute, "MaximumInsertCommitSize", value => MaximumInsertCommitSize = value);
                return;
            }

            if (attribute.Name == "CheckConstraints")
            {
                ParseAttributeValue<bool>(attribute, "CheckConstraints", value => CheckConstraints = value);
                return;
            }

            if (attribute.Name == "KeepIdentity")
            {
                ParseAttributeValue<bool>(attribute, "KeepIdentity", value => KeepIdentity = value);
                return;
            }

            if (attribute.Name == "KeepNulls")
            {
                ParseAttributeValue<bool>(attribute, "KeepNulls", value => KeepNulls = value);
                return;
            }

            if (attribute.Name == "TableLock")
            {
                ParseAttributeValue<bool>(attribute, "TableLock", value => TableLock = value);
                return;
            }

            if (attribute.Name == "CommandTimeout")
            {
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

            // Any attribute not listed above, including the ones the base class handles, is passed
            // on unchanged.
            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Any one of the eighteen resource element names fills ExternalTableOutput, a "Columns"
        /// element fills the collection, and every other element goes to the base class.
        /// </summary>
        protected override void ParseChild(XElement child, ParserContext context)
        {
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                // The factory is called with the element name to create the right subtype.
                // ExternalTableOutput is assigned again for each matching element, so when several
                // resource elements appear, the last assignment is what remains.
                ExternalTableOutput = ParseSingleton<AstTaskResourceNode>(child, "ExternalTableOutput", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "Columns", context))
            {
                // Items are added into the existing Columns instance, and
                // CreateAstDataflowColumnMappingNodeItem chooses each item's type from its element
                // name.
                ParseCollection<AstDataflowColumnMappingNode>(child, Columns, context, CreateAstDataflowColumnMappingNodeItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps a resource element name to a new subtype instance whose parent is this node. A name
        /// outside the eighteen returns null, and what happens next is left to ParseSingleton.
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
        /// Maps the four column element names to new instances parented to this node. For example,
        /// "UnpivotColumn" yields an AstUnpivotColumnNode, and any other name returns null.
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
        /// Resolves the name stored by ParseAttribute. It returns true only when the symbol table
        /// yields a non-null connection; otherwise the call falls through to the base
        /// implementation.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                // If the lookup returns null, Connection is left untouched and the base
                // implementation decides the result.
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
        /// Clears Connection when asked for that property. The base implementation is then called
        /// for every property name, including "Connection".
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
        /// The base attributes are written first, so the attributes inherited from the base class
        /// come before this node's own attributes.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // Writes the connection by name under the same attribute name that ParseAttribute
            // reads, so parsing the output binds the same reference again.
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            // The last argument of each EmitAttribute call repeats that field's initial value, for
            // example true here and 2147483647 for MaximumInsertCommitSize.
            EmitAttribute(builder, "UseFastLoadIfAvailable", UseFastLoadIfAvailable, true);
            EmitAttribute(builder, "BatchSize", BatchSize, default(int));
            EmitAttribute(builder, "MaximumInsertCommitSize", MaximumInsertCommitSize, 2147483647);
            EmitAttribute(builder, "CheckConstraints", CheckConstraints, true);
            EmitAttribute(builder, "KeepIdentity", KeepIdentity, default(bool));
            EmitAttribute(builder, "KeepNulls", KeepNulls, default(bool));
            EmitAttribute(builder, "TableLock", TableLock, true);
            EmitAttribute(builder, "CommandTimeout", CommandTimeout, default(int));
            EmitAttribute(builder, "DefaultCodePage", DefaultCodePage, 1252);
            EmitAttribute(builder, "AlwaysUseDefaultCodePage", AlwaysUseDefaultCodePage, default(bool));
        }

        /// <summary>
        /// Returns true when the base or either of this node's own emitters wrote something.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The emitter is placed on the left of || so that it always runs. If this were written
            // hasChildren || EmitChild(...), a true result from the base would skip writing the
            // resource.
            hasChildren = EmitChild(builder, indentCount, ExternalTableOutput) || hasChildren;
            hasChildren = EmitCollection(builder, indentCount, "Columns", Columns) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// Mirrors GetBimlChildFragment: a resource child or at least one column counts as child
        /// content. With an empty Columns and a null ExternalTableOutput, the answer depends only
        /// on the base.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return ExternalTableOutput != null || Columns.Count > 0 || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Starts from the base list and appends the resource child, then each column in order,
        /// then the error path. Null members are skipped.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (ExternalTableOutput != null)
            {
                list.Add(ExternalTableOutput);
            }
            // Guards _columns even though the constructor always sets it.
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
            return list;
        }

        /// <summary>
        /// Runs the base checks first, then reports each of the two required members that is null.
        /// A node with neither a connection nor a resource gets two reports.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            if (Connection == null)
            {
                ReportRequired(validationReporter, "Connection");
            }
            if (ExternalTableOutput == null)
            {
                ReportRequired(validationReporter, "ExternalTableOutput");
            }
        }

        /// <summary>
        /// Builds an empty node of the same type under a new parent and copies only the XML mapping
        /// names. DuplicateInto fills in everything else.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The nested initializer sets PropertyName and XmlElementName on the XmlMapping object
            // the new node already has, rather than assigning a new mapping object.
            return new AstOleDbDestinationNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        /// <summary>
        /// The base copy runs before the type check, so base members are already copied into the
        /// target when a mismatched target throws ArgumentException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstOleDbDestinationNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Replaces the "Error" path that the husk's constructor created with a copy of this
            // node's path.
            result.ErrorPath = DuplicateChild(ErrorPath, duplicateMapping);
            // The reference goes through the duplicate mapping rather than being assigned
            // directly.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.ExternalTableOutput = DuplicateChild(ExternalTableOutput, duplicateMapping);
            // Copies into result.Columns, the collection the target's constructor already created.
            DuplicateCollection(Columns, result.Columns, duplicateMapping);
            result.UseFastLoadIfAvailable = UseFastLoadIfAvailable;
            result.BatchSize = BatchSize;
            result.MaximumInsertCommitSize = MaximumInsertCommitSize;
            result.CheckConstraints = CheckConstraints;
            result.KeepIdentity = KeepIdentity;
            result.KeepNulls = KeepNulls;
            result.TableLock = TableLock;
            result.CommandTimeout = CommandTimeout;
            result.DefaultCodePage = DefaultCodePage;
            result.AlwaysUseDefaultCodePage = AlwaysUseDefaultCodePage;
        }

        /// <summary>
        /// Merges another node of the same type into this one after the base merge. A different
        /// type makes the cast throw InvalidCastException.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstOleDbDestinationNode)frameworkItem;
            // ErrorPath and ExternalTableOutput are combined with MergeChild, and the columns with
            // MergeCollection.
            ErrorPath = MergeChild(ErrorPath, node.ErrorPath, unboundReferences, mergeBoundXObjects);
            // The reference is taken directly from the other node, so a null Connection there
            // clears this node's Connection.
            Connection = node.Connection;
            ExternalTableOutput = MergeChild(ExternalTableOutput, node.ExternalTableOutput, unboundReferences, mergeBoundXObjects);
            MergeCollection(Columns, node.Columns, unboundReferences, mergeBoundXObjects);
            // The option values are overwritten outright, even when the other node still has its
            // initial defaults.
            UseFastLoadIfAvailable = node.UseFastLoadIfAvailable;
            BatchSize = node.BatchSize;
            MaximumInsertCommitSize = node.MaximumInsertCommitSize;
            CheckConstraints = node.CheckConstraints;
            KeepIdentity = node.KeepIdentity;
            KeepNulls = node.KeepNulls;
            TableLock = node.TableLock;
            CommandTimeout = node.CommandTimeout;
            DefaultCodePage = node.DefaultCodePage;
            AlwaysUseDefaultCodePage = node.AlwaysUseDefaultCodePage;
        }

        /// <summary>
        /// Every helper receives the requested property name together with its own property name.
        /// ErrorPath and Columns are not among the helpers called here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "UseFastLoadIfAvailable", UseFastLoadIfAvailable);
            EmitAttributeXml(propertyName, "BatchSize", BatchSize);
            EmitAttributeXml(propertyName, "MaximumInsertCommitSize", MaximumInsertCommitSize);
            EmitAttributeXml(propertyName, "CheckConstraints", CheckConstraints);
            EmitAttributeXml(propertyName, "KeepIdentity", KeepIdentity);
            EmitAttributeXml(propertyName, "KeepNulls", KeepNulls);
            EmitAttributeXml(propertyName, "TableLock", TableLock);
            EmitAttributeXml(propertyName, "CommandTimeout", CommandTimeout);
            EmitAttributeXml(propertyName, "DefaultCodePage", DefaultCodePage);
            EmitAttributeXml(propertyName, "AlwaysUseDefaultCodePage", AlwaysUseDefaultCodePage);
            EmitChildXml(propertyName, "ExternalTableOutput", ExternalTableOutput);
        }

        /// <summary>
        /// Maps each property name of this class to its value, returning ints and bools boxed as
        /// object. Any other name is passed to the base.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "ErrorPath":
                    return ErrorPath;
                case "Connection":
                    return Connection;
                case "ExternalTableOutput":
                    return ExternalTableOutput;
                case "Columns":
                    return Columns;
                case "UseFastLoadIfAvailable":
                    return UseFastLoadIfAvailable;
                case "BatchSize":
                    return BatchSize;
                case "MaximumInsertCommitSize":
                    return MaximumInsertCommitSize;
                case "CheckConstraints":
                    return CheckConstraints;
                case "KeepIdentity":
                    return KeepIdentity;
                case "KeepNulls":
                    return KeepNulls;
                case "TableLock":
                    return TableLock;
                case "CommandTimeout":
                    return CommandTimeout;
                case "DefaultCodePage":
                    return DefaultCodePage;
                case "AlwaysUseDefaultCodePage":
                    return AlwaysUseDefaultCodePage;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Appends this node's members after the base members. Every formatting flag is forwarded
        /// unchanged, and includeLeadingComma is passed by reference so that commas stay correct
        /// across calls.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The connection is written through the reference helper rather than as a nested child
            // object.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "ExternalTableOutput", ExternalTableOutput);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Columns", Columns);
            // The final argument repeats the same defaults used by the field initializers and by
            // GetBimlAttributeFragment.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "UseFastLoadIfAvailable", UseFastLoadIfAvailable, true);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BatchSize", BatchSize, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MaximumInsertCommitSize", MaximumInsertCommitSize, 2147483647);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CheckConstraints", CheckConstraints, true);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "KeepIdentity", KeepIdentity, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "KeepNulls", KeepNulls, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TableLock", TableLock, true);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CommandTimeout", CommandTimeout, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DefaultCodePage", DefaultCodePage, 1252);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AlwaysUseDefaultCodePage", AlwaysUseDefaultCodePage, default(bool));
        }

        /// <summary>
        /// Returns false for null or for any other type before comparing anything. After that, base
        /// equality must hold too.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstOleDbDestinationNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Compares the children and the column collection structurally and the connection by
            // reference, then the option values through boxed Equals. The && chain stops at the
            // first difference.
            return ChildStructureEquals(ErrorPath, node.ErrorPath)
                && ReferenceStructureEquals(Connection, node.Connection)
                && ChildStructureEquals(ExternalTableOutput, node.ExternalTableOutput)
                && CollectionStructureEquals(Columns, node.Columns)
                && Equals(UseFastLoadIfAvailable, node.UseFastLoadIfAvailable)
                && Equals(BatchSize, node.BatchSize)
                && Equals(MaximumInsertCommitSize, node.MaximumInsertCommitSize)
                && Equals(CheckConstraints, node.CheckConstraints)
                && Equals(KeepIdentity, node.KeepIdentity)
                && Equals(KeepNulls, node.KeepNulls)
                && Equals(TableLock, node.TableLock)
                && Equals(CommandTimeout, node.CommandTimeout)
                && Equals(DefaultCodePage, node.DefaultCodePage)
                && Equals(AlwaysUseDefaultCodePage, node.AlwaysUseDefaultCodePage);
        }
    }
}
