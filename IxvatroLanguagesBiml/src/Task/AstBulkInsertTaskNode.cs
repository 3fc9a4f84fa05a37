/*
 * Models a bulk-insert task as a node in a markup tree. It holds the task's settings, reads them
 * from XML attributes and child elements, resolves its connection by name, and writes the node
 * back out as markup, XML and JSON. Parsing fills properties through ParseAttribute and
 * ParseChild. The connection is first stored as an unbound name and only becomes a node when
 * BindReference finds it in the symbol table. Three resource-typed children (Destination,
 * FormatFile, Source) are built by one factory that maps element names to node subclasses. Every
 * override calls the base class for shared task members, and the duplicate, merge,
 * property-lookup, XML, JSON and equality methods each list every property, so a new setting must
 * be added to all of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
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
    public partial class AstBulkInsertTaskNode : AstTaskNode
    {
        /// <summary>
        /// Each setting pairs a backing field with an int counter. The setter passes that counter
        /// by reference to SetValue, SetReference or SetChild, and nothing else here reads or
        /// writes it.
        /// </summary>
        private int _batchSize;
        private int _batchSizeSetCount;
        /// <summary>
        /// Starts true, unlike the other flags. GetBimlAttributeFragment and GetJson pass true as
        /// its default, so a change to this initializer must also be made in those calls.
        /// </summary>
        private bool _checkConstraints = true;
        private int _checkConstraintsSetCount;
        private int _codePage;
        private int _codePageSetCount;
        /// <summary>
        /// Holds the resolved connection node, not its name. It is filled through the Connection
        /// setter, either directly or when BindReference finds the name recorded during parsing.
        /// </summary>
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        /// <summary>
        /// Starts at the enum's zero value, and the emitters compare it against
        /// default(BulkInsertTaskDataFileType).
        /// </summary>
        private BulkInsertTaskDataFileType _dataFileType;
        private int _dataFileTypeSetCount;
        /// <summary>
        /// Owned child node stored through SetChild. Destination, FormatFile and Source are the
        /// three such children, and they are the only ones DefinedAstNodes and HasAnyBimlChildNodes
        /// check in this class.
        /// </summary>
        private AstTaskResourceNode _destination;
        private int _destinationSetCount;
        /// <summary>
        /// The initial text is repeated as the default argument in GetBimlAttributeFragment and
        /// GetJson. Keep all three places in step.
        /// </summary>
        private string _fieldTerminator = "Tab";
        private int _fieldTerminatorSetCount;
        private bool _fireTriggers;
        private int _fireTriggersSetCount;
        /// <summary>
        /// Starts at 1 while LastRow starts at 0. The 1 is repeated as FirstRow's default in the
        /// attribute and JSON emitters.
        /// </summary>
        private int _firstRow = 1;
        private int _firstRowSetCount;
        private AstTaskResourceNode _formatFile;
        private int _formatFileSetCount;
        private bool _keepIdentity;
        private int _keepIdentitySetCount;
        private bool _keepNulls;
        private int _keepNullsSetCount;
        /// <summary>
        /// Starts at 0, the int default, and is emitted against default(int).
        /// </summary>
        private int _lastRow;
        private int _lastRowSetCount;
        /// <summary>
        /// Same pattern as FieldTerminator: CrLf appears here and again as the default in both
        /// emitters.
        /// </summary>
        private string _rowTerminator = "CrLf";
        private int _rowTerminatorSetCount;
        /// <summary>
        /// Null until set. Both emitters compare it against null as its default.
        /// </summary>
        private string _sortedData;
        private int _sortedDataSetCount;
        private AstTaskResourceNode _source;
        private int _sourceSetCount;
        private bool _tableLock;
        private int _tableLockSetCount;
        private int _maximumErrors;
        private int _maximumErrorsSetCount;

        /// <summary>
        /// Only passes the parent to the base. Every setting therefore starts at its field
        /// initializer: CheckConstraints true, FirstRow 1, the two terminators at their text, and
        /// all else zero, false or null.
        /// </summary>
        public AstBulkInsertTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// Attribute-bound settings like this one read the field directly and write through
        /// SetValue with the property name as a string. That name must match the one used in
        /// ParseAttribute, GetPropertyValue and the emitters.
        /// </summary>
        [AstXNameBinding("BatchSize", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int BatchSize
        {
            get { return _batchSize; }
            set { SetValue(ref _batchSize, value, "BatchSize", ref _batchSizeSetCount); }
        }

        [AstXNameBinding("CheckConstraints", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CheckConstraints
        {
            get { return _checkConstraints; }
            set { SetValue(ref _checkConstraints, value, "CheckConstraints", ref _checkConstraintsSetCount); }
        }

        [AstXNameBinding("CodePage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int CodePage
        {
            get { return _codePage; }
            set { SetValue(ref _codePage, value, "CodePage", ref _codePageSetCount); }
        }

        /// <summary>
        /// Bound to the ConnectionName attribute as a reference: the markup holds a name, while the
        /// property holds the resolved connection node.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                // SetReference runs before the hook, so an implementation of OnConnectionChanged
                // sees the new value already in _connection.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// Partial method with no body in this part. If no other part of the class implements it,
        /// the compiler removes the call in the setter.
        /// </summary>
        partial void OnConnectionChanged();

        [AstXNameBinding("DataFileType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public BulkInsertTaskDataFileType DataFileType
        {
            get { return _dataFileType; }
            set { SetValue(ref _dataFileType, value, "DataFileType", ref _dataFileTypeSetCount); }
        }

        /// <summary>
        /// Each of these 18 bindings maps one element name to the resource subclass built for it.
        /// The same names appear as cases in CreateAstTaskResourceNodeItem and in the tests in
        /// ParseChild, so adding a resource kind means changing all of them.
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
        public AstTaskResourceNode Destination
        {
            get { return _destination; }
            // SetChild rather than SetValue, because the resource is an owned child node of this
            // task rather than a plain value.
            set { SetChild(ref _destination, value, "Destination", ref _destinationSetCount); }
        }

        [AstXNameBinding("FieldTerminator", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string FieldTerminator
        {
            get { return _fieldTerminator; }
            set { SetValue(ref _fieldTerminator, value, "FieldTerminator", ref _fieldTerminatorSetCount); }
        }

        [AstXNameBinding("FireTriggers", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool FireTriggers
        {
            get { return _fireTriggers; }
            set { SetValue(ref _fireTriggers, value, "FireTriggers", ref _fireTriggersSetCount); }
        }

        [AstXNameBinding("FirstRow", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int FirstRow
        {
            get { return _firstRow; }
            set { SetValue(ref _firstRow, value, "FirstRow", ref _firstRowSetCount); }
        }

        /// <summary>
        /// The same 18 element-name bindings as Destination, here for the format file resource.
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
        public AstTaskResourceNode FormatFile
        {
            get { return _formatFile; }
            set { SetChild(ref _formatFile, value, "FormatFile", ref _formatFileSetCount); }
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

        [AstXNameBinding("LastRow", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int LastRow
        {
            get { return _lastRow; }
            set { SetValue(ref _lastRow, value, "LastRow", ref _lastRowSetCount); }
        }

        [AstXNameBinding("RowTerminator", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string RowTerminator
        {
            get { return _rowTerminator; }
            set { SetValue(ref _rowTerminator, value, "RowTerminator", ref _rowTerminatorSetCount); }
        }

        [AstXNameBinding("SortedData", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string SortedData
        {
            get { return _sortedData; }
            set { SetValue(ref _sortedData, value, "SortedData", ref _sortedDataSetCount); }
        }

        /// <summary>
        /// The same 18 element-name bindings again, here for the source resource.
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
        public AstTaskResourceNode Source
        {
            get { return _source; }
            set { SetChild(ref _source, value, "Source", ref _sourceSetCount); }
        }

        [AstXNameBinding("TableLock", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool TableLock
        {
            get { return _tableLock; }
            set { SetValue(ref _tableLock, value, "TableLock", ref _tableLockSetCount); }
        }

        [AstXNameBinding("MaximumErrors", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int MaximumErrors
        {
            get { return _maximumErrors; }
            set { SetValue(ref _maximumErrors, value, "MaximumErrors", ref _maximumErrorsSetCount); }
        }

        /// <summary>
        /// The new modifier hides the base class's static member, so which text a caller gets
        /// depends on the static type it names.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstBulkInsertTaskNode"; }
        }

        /// <summary>
        /// The schema element is BulkInsertTask, which differs from the class name.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "BulkInsertTask";
        }

        /// <summary>
        /// Tests the attribute name against each known setting in turn and returns after the first
        /// match, so each attribute is handled once. Names that match none go to
        /// base.ParseAttribute for the members shared by all tasks.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            // Comparing an XName with a string converts the string to a name with no namespace, so
            // an attribute carrying a namespace does not match any of these tests.
            if (attribute.Name == "BatchSize")
            {
                // The lambda assigns through the property setter rather than the field, so
                // SetValue and its counter still run for parsed values.
                ParseAttributeValue<int>(attribute, "BatchSize", value => BatchSize = value);
                return;
            }

            if (attribute.Name == "CheckConstraints")
            {
                ParseAttributeValue<bool>(attribute, "CheckConstraints", value => CheckConstraints = value);
                return;
            }

            if (attribute.Name == "CodePage")
            {
                ParseAttributeValue<int>(attribute, "CodePage", value => CodePage = value);
                return;
            }

            // The connection is not looked up yet. The attribute is stored as an unbound reference
            // under the property name Connection, and BindReference resolves it later; that string
            // must match the check in BindReference.
            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "DataFileType")
            {
                // The type argument is the enum, so the attribute text is turned into a
                // BulkInsertTaskDataFileType value before it reaches the setter.
                ParseAttributeValue<BulkInsertTaskDataFileType>(attribute, "DataFileType", value => DataFileType = value);
                return;
            }

            if (attribute.Name == "FieldTerminator")
            {
                ParseAttributeValue<string>(attribute, "FieldTerminator", value => FieldTerminator = value);
                return;
            }

            if (attribute.Name == "FireTriggers")
            {
                ParseAttributeValue<bool>(attribute, "FireTriggers", value => FireTriggers = value);
                return;
            }

            if (attribute.Name == "FirstRow")
            {
                ParseAttributeValue<int>(attribute, "FirstRow", value => FirstRow = value);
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

            if (attribute.Name == "LastRow")
            {
                ParseAttributeValue<int>(attribute, "LastRow", value => LastRow = value);
                return;
            }

            if (attribute.Name == "RowTerminator")
            {
                ParseAttributeValue<string>(attribute, "RowTerminator", value => RowTerminator = value);
                return;
            }

            if (attribute.Name == "SortedData")
            {
                ParseAttributeValue<string>(attribute, "SortedData", value => SortedData = value);
                return;
            }

            if (attribute.Name == "TableLock")
            {
                ParseAttributeValue<bool>(attribute, "TableLock", value => TableLock = value);
                return;
            }

            // MaximumErrors is handled last, after TableLock, though the tests could run in any
            // order since the names are distinct.
            if (attribute.Name == "MaximumErrors")
            {
                ParseAttributeValue<int>(attribute, "MaximumErrors", value => MaximumErrors = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // These properties share their element names, so each is also read from a wrapper element
            // named after the property.
            if (IsElement(child, "Destination", context))
            {
                // Wrapper form: First takes the wrapper's first child element as the resource. Any
                // further child elements are not read, and an empty wrapper makes First throw
                // InvalidOperationException.
                Destination = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "Destination", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "FormatFile", context))
            {
                FormatFile = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "FormatFile", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "Source", context))
            {
                Source = ParseSingleton<AstTaskResourceNode>(child.Elements().First(), "Source", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // A bare resource element with no wrapper is assigned to Destination, because this
            // test runs before the FormatFile and Source tests.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                Destination = ParseSingleton<AstTaskResourceNode>(child, "Destination", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                FormatFile = ParseSingleton<AstTaskResourceNode>(child, "FormatFile", context, CreateAstTaskResourceNodeItem);
                return;
            }

            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                Source = ParseSingleton<AstTaskResourceNode>(child, "Source", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // Anything not matched here, including child elements of shared task members, goes to
            // the base parser.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Factory passed to ParseSingleton. It builds the resource subclass for an element name,
        /// with this task as the new node's parent. For example, FileInput yields an
        /// AstFileResourceNode and VariableInput an AstVariableResourceNode.
        /// </summary>
        private AstTaskResourceNode CreateAstTaskResourceNodeItem(string elementName)
        {
            // A string switch compares exactly and case-sensitively, so fileinput would not match
            // the FileInput case.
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
                // An element name outside the 18 cases gets null back instead of a node.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resolves references recorded during parsing. Only Connection is handled here: the stored
        /// name is looked up as an AstConnectionBaseNode and, when found, assigned through the
        /// setter so OnConnectionChanged runs, and true is returned.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                // A failed lookup does not return false directly. It falls through to the base,
                // which receives the same arguments.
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
            // Connection is cleared through its setter, so SetReference and the hook run.
            // base.ForceNull is then called for every property name, including Connection.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// Writes the base attributes first, then each setting in a fixed order. The last argument
        /// is the field's initial value: true for CheckConstraints, Tab, 1 for FirstRow, CrLf, null
        /// for SortedData, and the type default for the rest.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "BatchSize", BatchSize, default(int));
            EmitAttribute(builder, "CheckConstraints", CheckConstraints, true);
            EmitAttribute(builder, "CodePage", CodePage, default(int));
            // The connection is written by reference under the markup name ConnectionName, the
            // same name ParseAttribute reads back.
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "DataFileType", DataFileType, default(BulkInsertTaskDataFileType));
            EmitAttribute(builder, "FieldTerminator", FieldTerminator, "Tab");
            EmitAttribute(builder, "FireTriggers", FireTriggers, default(bool));
            EmitAttribute(builder, "FirstRow", FirstRow, 1);
            EmitAttribute(builder, "KeepIdentity", KeepIdentity, default(bool));
            EmitAttribute(builder, "KeepNulls", KeepNulls, default(bool));
            EmitAttribute(builder, "LastRow", LastRow, default(int));
            EmitAttribute(builder, "RowTerminator", RowTerminator, "CrLf");
            EmitAttribute(builder, "SortedData", SortedData, null);
            EmitAttribute(builder, "TableLock", TableLock, default(bool));
            EmitAttribute(builder, "MaximumErrors", MaximumErrors, default(int));
        }

        /// <summary>
        /// Reports whether this node or its base wrote any child markup. The three resources are
        /// written inside wrapper elements named after their properties, which is the wrapper form
        /// ParseChild reads first.
        /// </summary>
        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // The EmitWrappedChild call sits on the left of ||, so it always runs. With
            // hasChildren on the left, a true value from the base would short-circuit the
            // expression and this child would never be written.
            hasChildren = EmitWrappedChild(builder, indentCount, "Destination", Destination) || hasChildren;
            hasChildren = EmitWrappedChild(builder, indentCount, "FormatFile", FormatFile) || hasChildren;
            hasChildren = EmitWrappedChild(builder, indentCount, "Source", Source) || hasChildren;
            return hasChildren;
        }

        /// <summary>
        /// The three resource children are checked before the base, and || stops at the first one
        /// that is non-null.
        /// </summary>
        protected override bool HasAnyBimlChildNodes()
        {
            return Destination != null || FormatFile != null || Source != null || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Appends the non-null resource children to the base list, in the order Destination,
        /// FormatFile, Source. Connection is not added, because this node does not define it.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (Destination != null)
            {
                list.Add(Destination);
            }
            if (FormatFile != null)
            {
                list.Add(FormatFile);
            }
            if (Source != null)
            {
                list.Add(Source);
            }
            return list;
        }

        /// <summary>
        /// Creates a new node of the same type under the given parent and copies only the XML
        /// mapping's property and element names. Its settings stay at their initializers until
        /// DuplicateInto copies them.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // The nested initializer XmlMapping = { ... } sets members on the new node's existing
            // mapping object rather than assigning a new one. On the right-hand side, XmlMapping
            // refers to this node's mapping.
            return new AstBulkInsertTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs first, before this method checks the target's type.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstBulkInsertTaskNode;
            if (result == null)
            {
                // Thrown when targetItem is null or is not an AstBulkInsertTaskNode.
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // Scalars and strings are assigned directly. Connection goes through
            // DuplicateReference and the three resources through DuplicateChild, each given the
            // map from original items to their copies.
            result.BatchSize = BatchSize;
            result.CheckConstraints = CheckConstraints;
            result.CodePage = CodePage;
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.DataFileType = DataFileType;
            result.Destination = DuplicateChild(Destination, duplicateMapping);
            result.FieldTerminator = FieldTerminator;
            result.FireTriggers = FireTriggers;
            result.FirstRow = FirstRow;
            result.FormatFile = DuplicateChild(FormatFile, duplicateMapping);
            result.KeepIdentity = KeepIdentity;
            result.KeepNulls = KeepNulls;
            result.LastRow = LastRow;
            result.RowTerminator = RowTerminator;
            result.SortedData = SortedData;
            result.Source = DuplicateChild(Source, duplicateMapping);
            result.TableLock = TableLock;
            result.MaximumErrors = MaximumErrors;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            // After the base merge, every setting here is overwritten with the value from
            // frameworkItem.
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This is a direct cast, so an item of another type throws InvalidCastException here,
            // whereas DuplicateInto throws ArgumentException for the same case.
            var node = (AstBulkInsertTaskNode)frameworkItem;
            BatchSize = node.BatchSize;
            CheckConstraints = node.CheckConstraints;
            CodePage = node.CodePage;
            // The connection is taken as the same node object and is not merged. The resources are
            // combined through MergeChild, with the current child passed first and the incoming
            // child second.
            Connection = node.Connection;
            DataFileType = node.DataFileType;
            Destination = MergeChild(Destination, node.Destination, unboundReferences, mergeBoundXObjects);
            FieldTerminator = node.FieldTerminator;
            FireTriggers = node.FireTriggers;
            FirstRow = node.FirstRow;
            FormatFile = MergeChild(FormatFile, node.FormatFile, unboundReferences, mergeBoundXObjects);
            KeepIdentity = node.KeepIdentity;
            KeepNulls = node.KeepNulls;
            LastRow = node.LastRow;
            RowTerminator = node.RowTerminator;
            SortedData = node.SortedData;
            Source = MergeChild(Source, node.Source, unboundReferences, mergeBoundXObjects);
            TableLock = node.TableLock;
            MaximumErrors = node.MaximumErrors;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Calls one emitter per property, each given both the requested propertyName and that
            // property's own name, after the base has done the same for its members.
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "BatchSize", BatchSize);
            EmitAttributeXml(propertyName, "CheckConstraints", CheckConstraints);
            EmitAttributeXml(propertyName, "CodePage", CodePage);
            // Connection passes both its property name and its markup attribute name, since the
            // two differ.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "DataFileType", DataFileType);
            EmitAttributeXml(propertyName, "FieldTerminator", FieldTerminator);
            EmitAttributeXml(propertyName, "FireTriggers", FireTriggers);
            EmitAttributeXml(propertyName, "FirstRow", FirstRow);
            EmitAttributeXml(propertyName, "KeepIdentity", KeepIdentity);
            EmitAttributeXml(propertyName, "KeepNulls", KeepNulls);
            EmitAttributeXml(propertyName, "LastRow", LastRow);
            EmitAttributeXml(propertyName, "RowTerminator", RowTerminator);
            EmitAttributeXml(propertyName, "SortedData", SortedData);
            EmitAttributeXml(propertyName, "TableLock", TableLock);
            EmitAttributeXml(propertyName, "MaximumErrors", MaximumErrors);
            // The resources use the wrapped-child emitter, matching the wrapper elements written
            // by GetBimlChildFragment.
            EmitWrappedChildXml(propertyName, "Destination", Destination);
            EmitWrappedChildXml(propertyName, "FormatFile", FormatFile);
            EmitWrappedChildXml(propertyName, "Source", Source);
        }

        /// <summary>
        /// Maps a property name to its current value. Ints, bools and the enum are boxed into
        /// object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            switch (propertyName)
            {
                case "BatchSize":
                    return BatchSize;
                case "CheckConstraints":
                    return CheckConstraints;
                case "CodePage":
                    return CodePage;
                case "Connection":
                    return Connection;
                case "DataFileType":
                    return DataFileType;
                case "Destination":
                    return Destination;
                case "FieldTerminator":
                    return FieldTerminator;
                case "FireTriggers":
                    return FireTriggers;
                case "FirstRow":
                    return FirstRow;
                case "FormatFile":
                    return FormatFile;
                case "KeepIdentity":
                    return KeepIdentity;
                case "KeepNulls":
                    return KeepNulls;
                case "LastRow":
                    return LastRow;
                case "RowTerminator":
                    return RowTerminator;
                case "SortedData":
                    return SortedData;
                case "Source":
                    return Source;
                case "TableLock":
                    return TableLock;
                case "MaximumErrors":
                    return MaximumErrors;
                // Names not listed here, including members shared by all tasks, are looked up by
                // the base.
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Writes the base's members first. includeLeadingComma is passed by ref so each helper
            // can update it for the one after, keeping the separators between JSON members
            // correct.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Each value's last argument is the same default used in GetBimlAttributeFragment,
            // such as true for CheckConstraints and 1 for FirstRow.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BatchSize", BatchSize, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CheckConstraints", CheckConstraints, true);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CodePage", CodePage, default(int));
            // Connection uses the reference helper, which receives no includeDefaultValues flag.
            // The resources use AppendJsonChild, which receives every flag so the child can write
            // its own members.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DataFileType", DataFileType, default(BulkInsertTaskDataFileType));
            // Unlike the attribute emitter, this method writes the children in name order among
            // the plain values, so Destination comes between DataFileType and FieldTerminator.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Destination", Destination);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FieldTerminator", FieldTerminator, "Tab");
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FireTriggers", FireTriggers, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "FirstRow", FirstRow, 1);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "FormatFile", FormatFile);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "KeepIdentity", KeepIdentity, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "KeepNulls", KeepNulls, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "LastRow", LastRow, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RowTerminator", RowTerminator, "CrLf");
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "SortedData", SortedData, null);
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Source", Source);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "TableLock", TableLock, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "MaximumErrors", MaximumErrors, default(int));
        }

        /// <summary>
        /// Returns false when value is not this type or when the base comparison fails. Otherwise
        /// it compares every setting, and &amp;&amp; stops at the first one that differs.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstBulkInsertTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Static object.Equals boxes the ints, bools and enum and compares them by value.
            // Strings compare by content, and two nulls count as equal. Connection is compared
            // with ReferenceStructureEquals and the resources with ChildStructureEquals.
            return Equals(BatchSize, node.BatchSize)
                && Equals(CheckConstraints, node.CheckConstraints)
                && Equals(CodePage, node.CodePage)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(DataFileType, node.DataFileType)
                && ChildStructureEquals(Destination, node.Destination)
                && Equals(FieldTerminator, node.FieldTerminator)
                && Equals(FireTriggers, node.FireTriggers)
                && Equals(FirstRow, node.FirstRow)
                && ChildStructureEquals(FormatFile, node.FormatFile)
                && Equals(KeepIdentity, node.KeepIdentity)
                && Equals(KeepNulls, node.KeepNulls)
                && Equals(LastRow, node.LastRow)
                && Equals(RowTerminator, node.RowTerminator)
                && Equals(SortedData, node.SortedData)
                && ChildStructureEquals(Source, node.Source)
                && Equals(TableLock, node.TableLock)
                && Equals(MaximumErrors, node.MaximumErrors);
        }
    }
}
