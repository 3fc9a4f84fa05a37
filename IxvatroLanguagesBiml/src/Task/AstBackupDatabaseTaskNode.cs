/*
 * Models a backup-database task node: it reads its settings from XML attributes and child
 * elements, keeps them in typed properties, and writes them back out as Biml, XML and JSON. During
 * parsing each known attribute goes to a typed setter. ConnectionName is kept as an unbound
 * reference and resolved later by BindReference against a symbol table. The backup destination is
 * one owned child node, built by a factory from the element name; the database and filegroup names
 * are plain string lists that the node keeps for its whole lifetime. Duplication takes two calls,
 * DuplicateHusk to create the empty node and then DuplicateInto to fill it, while MergeFrom,
 * validation, serialization and structural equality each walk the same set of properties.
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
    public partial class AstBackupDatabaseTaskNode : AstTaskNode
    {
        /// <summary>
        /// Each property pairs a backing field with an int counter. Within this class a counter is
        /// only ever passed by reference to SetValue, SetChild or SetReference in the property's
        /// setter and is never read directly.
        /// </summary>
        private BackupDatabaseTaskBackupAction _backupAction;
        private int _backupActionSetCount;
        /// <summary>
        /// Starts at Default rather than the enum's zero value; GetBimlAttributeFragment and
        /// GetJson pass the same Default as their comparison value, so change all three together.
        /// </summary>
        private BackupDatabaseTaskBackupCompressionOption _backupCompressionOption = BackupDatabaseTaskBackupCompressionOption.Default;
        private int _backupCompressionOptionSetCount;
        /// <summary>
        /// Typed as AstNode because it can hold either of the two destination node types that
        /// CreateBackupDestinationItem builds.
        /// </summary>
        private AstNode _backupDestination;
        private int _backupDestinationSetCount;
        private BackupDatabaseTaskDevice _backupDeviceType;
        private int _backupDeviceTypeSetCount;
        private bool _backupTailLog;
        private int _backupTailLogSetCount;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private bool _copyOnlyBackup;
        private int _copyOnlyBackupSetCount;
        private MaintenancePlanDatabaseSelectionMode _databaseSelectionMode;
        private int _databaseSelectionModeSetCount;
        /// <summary>
        /// Unset, this is default(DateTime), that is DateTime.MinValue, which is the value the
        /// emitters compare against.
        /// </summary>
        private DateTime _expireDate;
        private int _expireDateSetCount;
        private bool _ignoreDatabasesInNotOnlineState;
        private int _ignoreDatabasesInNotOnlineStateSetCount;
        private bool _ignoreReplicaType;
        private int _ignoreReplicaTypeSetCount;
        /// <summary>
        /// Starts at -1 instead of 0, and the emitters compare against -1, so an explicit
        /// RetainDays="0" counts as a real value that differs from the initial one.
        /// </summary>
        private int _retainDays = -1;
        private int _retainDaysSetCount;
        private int _serverVersion;
        private int _serverVersionSetCount;
        private bool _verifyIntegrity;
        private int _verifyIntegritySetCount;
        /// <summary>
        /// Both lists are created in the constructor and their properties have no setter, so each
        /// list instance stays the same for the node's life; DuplicateInto and MergeFrom replace
        /// only the contents.
        /// </summary>
        private List<string> _databases;
        private List<string> _filegroupsFiles;

        public AstBackupDatabaseTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            _databases = new List<string>();
            _filegroupsFiles = new List<string>();
        }

        /// <summary>
        /// The binding gives the XML name, whether the value is a definition or a reference, and
        /// whether it appears as an attribute or a child element; ParseAttribute matches the same
        /// names, so renaming one means renaming the other.
        /// </summary>
        [AstXNameBinding("BackupAction", PropertyRole.Definition, SchemaType.Attribute, false)]
        public BackupDatabaseTaskBackupAction BackupAction
        {
            get { return _backupAction; }
            set { SetValue(ref _backupAction, value, "BackupAction", ref _backupActionSetCount); }
        }

        [AstXNameBinding("BackupCompressionOption", PropertyRole.Definition, SchemaType.Attribute, false)]
        public BackupDatabaseTaskBackupCompressionOption BackupCompressionOption
        {
            get { return _backupCompressionOption; }
            set { SetValue(ref _backupCompressionOption, value, "BackupCompressionOption", ref _backupCompressionOptionSetCount); }
        }

        /// <summary>
        /// One property carries two bindings, one per element name, and each names its node type
        /// through SubtypeOverride; these must stay in step with the element names checked in
        /// ParseChild and with CreateBackupDestinationItem.
        /// </summary>
        [AstXNameBinding("AutomaticDatabaseBackupDestination", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstAutomaticDatabaseBackupDestinationNode))]
        [AstXNameBinding("ManualDatabaseBackupDestination", PropertyRole.Definition, SchemaType.Child, false, SubtypeOverride = typeof(AstManualDatabaseBackupDestinationNode))]
        public AstNode BackupDestination
        {
            get { return _backupDestination; }
            set { SetChild(ref _backupDestination, value, "BackupDestination", ref _backupDestinationSetCount); }
        }

        [AstXNameBinding("BackupDeviceType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public BackupDatabaseTaskDevice BackupDeviceType
        {
            get { return _backupDeviceType; }
            set { SetValue(ref _backupDeviceType, value, "BackupDeviceType", ref _backupDeviceTypeSetCount); }
        }

        [AstXNameBinding("BackupTailLog", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool BackupTailLog
        {
            get { return _backupTailLog; }
            set { SetValue(ref _backupTailLog, value, "BackupTailLog", ref _backupTailLogSetCount); }
        }

        /// <summary>
        /// A Reference role: the XML carries the connection's name, not a nested node, so parsing
        /// stores the name and BindReference later turns it into the node.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                // The hook is called after SetReference, so it sees the new connection. Any path
                // that assigns Connection through this setter triggers it, including
                // BindReference, ForceNull, DuplicateInto and MergeFrom.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("CopyOnlyBackup", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyOnlyBackup
        {
            get { return _copyOnlyBackup; }
            set { SetValue(ref _copyOnlyBackup, value, "CopyOnlyBackup", ref _copyOnlyBackupSetCount); }
        }

        [AstXNameBinding("DatabaseSelectionMode", PropertyRole.Definition, SchemaType.Attribute, false)]
        public MaintenancePlanDatabaseSelectionMode DatabaseSelectionMode
        {
            get { return _databaseSelectionMode; }
            set { SetValue(ref _databaseSelectionMode, value, "DatabaseSelectionMode", ref _databaseSelectionModeSetCount); }
        }

        [AstXNameBinding("ExpireDate", PropertyRole.Definition, SchemaType.Attribute, false)]
        public DateTime ExpireDate
        {
            get { return _expireDate; }
            set { SetValue(ref _expireDate, value, "ExpireDate", ref _expireDateSetCount); }
        }

        [AstXNameBinding("IgnoreDatabasesInNotOnlineState", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IgnoreDatabasesInNotOnlineState
        {
            get { return _ignoreDatabasesInNotOnlineState; }
            set { SetValue(ref _ignoreDatabasesInNotOnlineState, value, "IgnoreDatabasesInNotOnlineState", ref _ignoreDatabasesInNotOnlineStateSetCount); }
        }

        [AstXNameBinding("IgnoreReplicaType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool IgnoreReplicaType
        {
            get { return _ignoreReplicaType; }
            set { SetValue(ref _ignoreReplicaType, value, "IgnoreReplicaType", ref _ignoreReplicaTypeSetCount); }
        }

        [AstXNameBinding("RetainDays", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int RetainDays
        {
            get { return _retainDays; }
            set { SetValue(ref _retainDays, value, "RetainDays", ref _retainDaysSetCount); }
        }

        [AstXNameBinding("ServerVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int ServerVersion
        {
            get { return _serverVersion; }
            set { SetValue(ref _serverVersion, value, "ServerVersion", ref _serverVersionSetCount); }
        }

        [AstXNameBinding("VerifyIntegrity", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool VerifyIntegrity
        {
            get { return _verifyIntegrity; }
            set { SetValue(ref _verifyIntegrity, value, "VerifyIntegrity", ref _verifyIntegritySetCount); }
        }

        /// <summary>
        /// The item element is named "Databas", while ParseChild and the emitters use "Databases"
        /// for the wrapper element; EmitValueList receives both names.
        /// </summary>
        [AstXNameBinding("Databas", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> Databases
        {
            // Returns the node's own list, not a copy, so callers that add or remove entries
            // change the node directly.
            get { return _databases; }
        }

        [AstXNameBinding("FilegroupsFile", PropertyRole.Definition, SchemaType.Child, false)]
        public List<string> FilegroupsFiles
        {
            get { return _filegroupsFiles; }
        }

        /// <summary>
        /// Hides the base class's static member with `new`; it is not virtual, so what a caller
        /// gets depends on the static type it names.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstBackupDatabaseTaskNode"; }
        }

        /// <summary>
        /// The Biml element name "BackupDatabaseTask" is not the same as the friendly type name.
        /// </summary>
        public override string GetSchemaLocalName()
        {
            return "BackupDatabaseTask";
        }

        /// <summary>
        /// Checks the attribute names one after another and returns at the first match; a name that
        /// matches none of them, for example an attribute shared with other task kinds, falls
        /// through to the base parser.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "BackupAction")
            {
                // The lambda assigns through the property, not the field, so the setter's SetValue
                // call runs for parsed values as well.
                ParseAttributeValue<BackupDatabaseTaskBackupAction>(attribute, "BackupAction", value => BackupAction = value);
                return;
            }

            if (attribute.Name == "BackupCompressionOption")
            {
                ParseAttributeValue<BackupDatabaseTaskBackupCompressionOption>(attribute, "BackupCompressionOption", value => BackupCompressionOption = value);
                return;
            }

            if (attribute.Name == "BackupDeviceType")
            {
                ParseAttributeValue<BackupDatabaseTaskDevice>(attribute, "BackupDeviceType", value => BackupDeviceType = value);
                return;
            }

            if (attribute.Name == "BackupTailLog")
            {
                ParseAttributeValue<bool>(attribute, "BackupTailLog", value => BackupTailLog = value);
                return;
            }

            if (attribute.Name == "ConnectionName")
            {
                // No value is parsed here; the name is recorded under the property name
                // "Connection", which is the key BindReference later checks.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "CopyOnlyBackup")
            {
                ParseAttributeValue<bool>(attribute, "CopyOnlyBackup", value => CopyOnlyBackup = value);
                return;
            }

            if (attribute.Name == "DatabaseSelectionMode")
            {
                ParseAttributeValue<MaintenancePlanDatabaseSelectionMode>(attribute, "DatabaseSelectionMode", value => DatabaseSelectionMode = value);
                return;
            }

            if (attribute.Name == "ExpireDate")
            {
                ParseAttributeValue<DateTime>(attribute, "ExpireDate", value => ExpireDate = value);
                return;
            }

            if (attribute.Name == "IgnoreDatabasesInNotOnlineState")
            {
                ParseAttributeValue<bool>(attribute, "IgnoreDatabasesInNotOnlineState", value => IgnoreDatabasesInNotOnlineState = value);
                return;
            }

            if (attribute.Name == "IgnoreReplicaType")
            {
                ParseAttributeValue<bool>(attribute, "IgnoreReplicaType", value => IgnoreReplicaType = value);
                return;
            }

            if (attribute.Name == "RetainDays")
            {
                // Parsed as a plain int with no range check here, so a negative value other than
                // -1 is stored as given.
                ParseAttributeValue<int>(attribute, "RetainDays", value => RetainDays = value);
                return;
            }

            if (attribute.Name == "ServerVersion")
            {
                ParseAttributeValue<int>(attribute, "ServerVersion", value => ServerVersion = value);
                return;
            }

            if (attribute.Name == "VerifyIntegrity")
            {
                ParseAttributeValue<bool>(attribute, "VerifyIntegrity", value => VerifyIntegrity = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Databases and FilegroupsFiles are wrapper elements whose items ParseValueList
            // appends to the existing lists, so parsing adds to entries that are already there
            // rather than replacing them.
            if (IsElement(child, "Databases", context))
            {
                ParseValueList(child, Databases);
                return;
            }

            if (IsElement(child, "FilegroupsFiles", context))
            {
                ParseValueList(child, FilegroupsFiles);
                return;
            }

            // Either destination element name lands in the single BackupDestination property;
            // ParseSingleton gets the factory so that the element name selects the node type.
            if (IsElement(child, "AutomaticDatabaseBackupDestination", context) || IsElement(child, "ManualDatabaseBackupDestination", context))
            {
                BackupDestination = ParseSingleton<AstNode>(child, "BackupDestination", context, CreateBackupDestinationItem);
                return;
            }

            base.ParseChild(child, context);
        }

        /// <summary>
        /// Builds an empty destination node whose parent is this task. An element name outside the
        /// two cases returns null, which ParseChild cannot trigger because it only calls here for
        /// those two names.
        /// </summary>
        private AstNode CreateBackupDestinationItem(string elementName)
        {
            switch (elementName)
            {
                case "AutomaticDatabaseBackupDestination":
                    return new AstAutomaticDatabaseBackupDestinationNode(this);
                case "ManualDatabaseBackupDestination":
                    return new AstManualDatabaseBackupDestinationNode(this);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resolves the deferred ConnectionName recorded by ParseAttribute; any other property
        /// name, or a connection name that cannot be found, goes on to the base class.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                // A failed lookup leaves Connection unchanged and lets the base implementation
                // decide the result instead of returning false here.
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
            // For "Connection" the reference is cleared through the setter, so OnConnectionChanged
            // runs. The base call then runs for every property name, this one included.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // The base attributes are written first, then this node's attributes in a fixed order.
            // Each default value matches its field's initial value: -1 for RetainDays, Default for
            // compression, otherwise default(T).
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "BackupAction", BackupAction, default(BackupDatabaseTaskBackupAction));
            EmitAttribute(builder, "BackupCompressionOption", BackupCompressionOption, BackupDatabaseTaskBackupCompressionOption.Default);
            EmitAttribute(builder, "BackupDeviceType", BackupDeviceType, default(BackupDatabaseTaskDevice));
            EmitAttribute(builder, "BackupTailLog", BackupTailLog, default(bool));
            // Connection is written as the ConnectionName attribute, the same name that
            // ParseAttribute reads back.
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "CopyOnlyBackup", CopyOnlyBackup, default(bool));
            EmitAttribute(builder, "DatabaseSelectionMode", DatabaseSelectionMode, default(MaintenancePlanDatabaseSelectionMode));
            EmitAttribute(builder, "ExpireDate", ExpireDate, default(DateTime));
            EmitAttribute(builder, "IgnoreDatabasesInNotOnlineState", IgnoreDatabasesInNotOnlineState, default(bool));
            EmitAttribute(builder, "IgnoreReplicaType", IgnoreReplicaType, default(bool));
            EmitAttribute(builder, "RetainDays", RetainDays, -1);
            EmitAttribute(builder, "ServerVersion", ServerVersion, default(int));
            EmitAttribute(builder, "VerifyIntegrity", VerifyIntegrity, default(bool));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            // Each Emit call comes before `|| hasChildren`, so it always runs. Written the other
            // way round, short-circuiting would skip the later children once one had been written.
            // For example, a node with databases and a destination emits both and returns true.
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // Passes both the wrapper name "Databases" and the item name "Databas", matching the
            // property binding and ParseChild.
            hasChildren = EmitValueList(builder, indentCount, "Databases", "Databas", Databases) || hasChildren;
            hasChildren = EmitValueList(builder, indentCount, "FilegroupsFiles", "FilegroupsFile", FilegroupsFiles) || hasChildren;
            hasChildren = EmitChild(builder, indentCount, BackupDestination) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // True as soon as a destination exists or either list has at least one entry. With a
            // null destination and two empty lists, the answer comes from the base class alone.
            return BackupDestination != null || Databases.Count > 0 || FilegroupsFiles.Count > 0 || base.HasAnyBimlChildNodes();
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            // Adds only the owned destination child. Connection is a reference to a node owned
            // elsewhere, and the string lists hold no nodes, so neither is added.
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (BackupDestination != null)
            {
                list.Add(BackupDestination);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            base.Validate(validationReporter);
            // Connection is the only property this class checks. A ConnectionName that never bound
            // leaves it null, so the required-property error is reported here.
            if (Connection == null)
            {
                ReportRequired(validationReporter, "Connection");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates only the empty node and copies the two XmlMapping values. The nested
            // initializer sets properties on the XmlMapping object the new node already has; it
            // does not assign a new one. DuplicateInto must be called afterwards to copy the
            // properties.
            return new AstBackupDatabaseTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            // Uses a soft cast followed by an explicit throw, so a wrong target type produces an
            // ArgumentException, and only after base.DuplicateInto has already run.
            var result = targetItem as AstBackupDatabaseTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.BackupAction = BackupAction;
            result.BackupCompressionOption = BackupCompressionOption;
            // The owned child is deep-copied through the shared mapping. Connection goes through
            // DuplicateReference, so it can point to a copied node when the mapping holds one for
            // it.
            result.BackupDestination = DuplicateChild(BackupDestination, duplicateMapping);
            result.BackupDeviceType = BackupDeviceType;
            result.BackupTailLog = BackupTailLog;
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.CopyOnlyBackup = CopyOnlyBackup;
            result.DatabaseSelectionMode = DatabaseSelectionMode;
            result.ExpireDate = ExpireDate;
            result.IgnoreDatabasesInNotOnlineState = IgnoreDatabasesInNotOnlineState;
            result.IgnoreReplicaType = IgnoreReplicaType;
            result.RetainDays = RetainDays;
            result.ServerVersion = ServerVersion;
            result.VerifyIntegrity = VerifyIntegrity;
            // Clears and then adds instead of assigning, because the list properties have no
            // setter; entries already on the target do not survive.
            result.Databases.Clear();
            result.Databases.AddRange(Databases);
            result.FilegroupsFiles.Clear();
            result.FilegroupsFiles.AddRange(FilegroupsFiles);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // A hard cast, so an item of another type throws InvalidCastException, after the base
            // merge has already run.
            var node = (AstBackupDatabaseTaskNode)frameworkItem;
            BackupAction = node.BackupAction;
            BackupCompressionOption = node.BackupCompressionOption;
            // The destination is merged into the existing child instead of being replaced
            // outright. Connection, by contrast, takes the other node's reference object as it is.
            BackupDestination = MergeChild(BackupDestination, node.BackupDestination, unboundReferences, mergeBoundXObjects);
            BackupDeviceType = node.BackupDeviceType;
            BackupTailLog = node.BackupTailLog;
            Connection = node.Connection;
            CopyOnlyBackup = node.CopyOnlyBackup;
            DatabaseSelectionMode = node.DatabaseSelectionMode;
            ExpireDate = node.ExpireDate;
            IgnoreDatabasesInNotOnlineState = node.IgnoreDatabasesInNotOnlineState;
            IgnoreReplicaType = node.IgnoreReplicaType;
            RetainDays = node.RetainDays;
            ServerVersion = node.ServerVersion;
            VerifyIntegrity = node.VerifyIntegrity;
            // The lists take the incoming contents in full. For example, existing ["a"] merged
            // with incoming ["b","c"] becomes ["b","c"], not a union.
            Databases.Clear();
            Databases.AddRange(node.Databases);
            FilegroupsFiles.Clear();
            FilegroupsFiles.AddRange(node.FilegroupsFiles);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            // Every helper receives the requested property name along with its own names, and the
            // base runs first. Names here must match those in GetPropertyValue; Connection pairs
            // the property name "Connection" with the XML name "ConnectionName".
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "BackupAction", BackupAction);
            EmitAttributeXml(propertyName, "BackupCompressionOption", BackupCompressionOption);
            EmitAttributeXml(propertyName, "BackupDeviceType", BackupDeviceType);
            EmitAttributeXml(propertyName, "BackupTailLog", BackupTailLog);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "CopyOnlyBackup", CopyOnlyBackup);
            EmitAttributeXml(propertyName, "DatabaseSelectionMode", DatabaseSelectionMode);
            EmitAttributeXml(propertyName, "ExpireDate", ExpireDate);
            EmitAttributeXml(propertyName, "IgnoreDatabasesInNotOnlineState", IgnoreDatabasesInNotOnlineState);
            EmitAttributeXml(propertyName, "IgnoreReplicaType", IgnoreReplicaType);
            EmitAttributeXml(propertyName, "RetainDays", RetainDays);
            EmitAttributeXml(propertyName, "ServerVersion", ServerVersion);
            EmitAttributeXml(propertyName, "VerifyIntegrity", VerifyIntegrity);
            EmitValueListXml(propertyName, "Databases", "Databas", Databases);
            EmitValueListXml(propertyName, "FilegroupsFiles", "FilegroupsFile", FilegroupsFiles);
            // The destination is passed under the property name "BackupDestination", not under
            // either of its element names.
            EmitChildXml(propertyName, "BackupDestination", BackupDestination);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Looks up values by the CLR property name, not the XML name: it answers "Connection",
            // not "ConnectionName". Names not listed here go to the base class.
            switch (propertyName)
            {
                case "BackupAction":
                    return BackupAction;
                case "BackupCompressionOption":
                    return BackupCompressionOption;
                case "BackupDestination":
                    return BackupDestination;
                case "BackupDeviceType":
                    return BackupDeviceType;
                case "BackupTailLog":
                    return BackupTailLog;
                case "Connection":
                    return Connection;
                case "CopyOnlyBackup":
                    return CopyOnlyBackup;
                case "DatabaseSelectionMode":
                    return DatabaseSelectionMode;
                case "ExpireDate":
                    return ExpireDate;
                case "IgnoreDatabasesInNotOnlineState":
                    return IgnoreDatabasesInNotOnlineState;
                case "IgnoreReplicaType":
                    return IgnoreReplicaType;
                case "RetainDays":
                    return RetainDays;
                case "ServerVersion":
                    return ServerVersion;
                case "VerifyIntegrity":
                    return VerifyIntegrity;
                // Returns the live list instances, the same objects the properties expose.
                case "Databases":
                    return Databases;
                case "FilegroupsFiles":
                    return FilegroupsFiles;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // The base properties are written first and the shared comma flag is threaded through
            // by ref, so each append knows whether a separator is needed. The defaults mirror
            // those in GetBimlAttributeFragment.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BackupAction", BackupAction, default(BackupDatabaseTaskBackupAction));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BackupCompressionOption", BackupCompressionOption, BackupDatabaseTaskBackupCompressionOption.Default);
            // The destination is serialized as a nested child, using the full set of inclusion
            // flags.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "BackupDestination", BackupDestination);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BackupDeviceType", BackupDeviceType, default(BackupDatabaseTaskDevice));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "BackupTailLog", BackupTailLog, default(bool));
            // Unlike the value entries, the reference call takes no default value and no
            // includeDefaultValues flag; only includeNullValues is passed.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CopyOnlyBackup", CopyOnlyBackup, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "DatabaseSelectionMode", DatabaseSelectionMode, default(MaintenancePlanDatabaseSelectionMode));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ExpireDate", ExpireDate, default(DateTime));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IgnoreDatabasesInNotOnlineState", IgnoreDatabasesInNotOnlineState, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "IgnoreReplicaType", IgnoreReplicaType, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RetainDays", RetainDays, -1);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ServerVersion", ServerVersion, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "VerifyIntegrity", VerifyIntegrity, default(bool));
            // The string lists use the collection writer, which is the only call here given
            // includeEmptyCollections besides the child writer.
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "Databases", Databases);
            AppendJsonCollection(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "FilegroupsFiles", FilegroupsFiles);
        }

        public override bool StructureEquals(object value)
        {
            // A null value or a value of another type gives false before any property is compared;
            // the base comparison must also pass.
            var node = value as AstBackupDatabaseTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // Stops at the first difference. The destination and the connection use structural
            // helpers instead of Equals. SequenceEqual depends on order, so Databases ["a","b"]
            // against ["b","a"] gives false. ExpireDate uses DateTime equality, which compares
            // ticks only.
            return Equals(BackupAction, node.BackupAction)
                && Equals(BackupCompressionOption, node.BackupCompressionOption)
                && ChildStructureEquals(BackupDestination, node.BackupDestination)
                && Equals(BackupDeviceType, node.BackupDeviceType)
                && Equals(BackupTailLog, node.BackupTailLog)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(CopyOnlyBackup, node.CopyOnlyBackup)
                && Equals(DatabaseSelectionMode, node.DatabaseSelectionMode)
                && Equals(ExpireDate, node.ExpireDate)
                && Equals(IgnoreDatabasesInNotOnlineState, node.IgnoreDatabasesInNotOnlineState)
                && Equals(IgnoreReplicaType, node.IgnoreReplicaType)
                && Equals(RetainDays, node.RetainDays)
                && Equals(ServerVersion, node.ServerVersion)
                && Equals(VerifyIntegrity, node.VerifyIntegrity)
                && System.Linq.Enumerable.SequenceEqual(Databases, node.Databases)
                && System.Linq.Enumerable.SequenceEqual(FilegroupsFiles, node.FilegroupsFiles);
        }
    }
}
