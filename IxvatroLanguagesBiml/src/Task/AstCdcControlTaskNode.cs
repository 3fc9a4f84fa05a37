/*
 * Holds the settings of a CDC control task node in the Biml model and converts them between XML
 * markup, the object graph, Biml text, JSON and copies. Scalar attributes are parsed straight into
 * properties. The three reference attributes (two connections and one variable) are only recorded
 * as unbound names during parsing and get resolved through a symbol table in BindReference. Any of
 * eighteen resource element names becomes the single owned StateTable child, built by
 * CreateAstTaskResourceNodeItem. Every serializer, copier and comparer visits the same eleven
 * properties, and Validate requires only Connection and StateVariable.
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
    public partial class AstCdcControlTaskNode : AstTaskNode
    {
        /// <summary>
        /// Each property has a backing field paired with an int "SetCount" field; both go by ref
        /// into the SetValue, SetReference or SetChild helper, so the setters never write the
        /// fields directly.
        /// </summary>
        private bool _automaticStatePersistence;
        private int _automaticStatePersistenceSetCount;
        private string _cdcStartLsn;
        private int _cdcStartLsnSetCount;
        private int _changeDetectionRetryInterval;
        private int _changeDetectionRetryIntervalSetCount;
        private int _changeDetectionTimeout;
        private int _changeDetectionTimeoutSetCount;
        /// <summary>
        /// Validate reports this reference as required when it is null. Its binding attribute below
        /// is one of only two in the class whose last flag is true; StateVariable is the other.
        /// </summary>
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private CdcControlOperation _controlOperation;
        private int _controlOperationSetCount;
        /// <summary>
        /// Unlike Connection, Validate does not report this connection when it is missing.
        /// </summary>
        private AstConnectionBaseNode _stateConnection;
        private int _stateConnectionSetCount;
        private string _stateName;
        private int _stateNameSetCount;
        /// <summary>
        /// The only child node this class owns. DefinedAstNodes, DuplicateChild and MergeChild
        /// treat it as part of this node, while the three references are only pointed to.
        /// </summary>
        private AstTaskResourceNode _stateTable;
        private int _stateTableSetCount;
        private AstVariableNode _stateVariable;
        private int _stateVariableSetCount;
        private int _timeout;
        private int _timeoutSetCount;

        /// <summary>
        /// The constructor sets no fields, so a new node holds false, null, 0 and
        /// default(CdcControlOperation). These are the same values passed as defaults to
        /// EmitAttribute and AppendJsonValue further down.
        /// </summary>
        public AstCdcControlTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The binding maps the property to an XML attribute of the same name. The Reference
        /// bindings below use a different attribute name, such as ConnectionName, than the property
        /// name.
        /// </summary>
        [AstXNameBinding("AutomaticStatePersistence", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AutomaticStatePersistence
        {
            get { return _automaticStatePersistence; }
            set { SetValue(ref _automaticStatePersistence, value, "AutomaticStatePersistence", ref _automaticStatePersistenceSetCount); }
        }

        [AstXNameBinding("CdcStartLsn", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string CdcStartLsn
        {
            get { return _cdcStartLsn; }
            set { SetValue(ref _cdcStartLsn, value, "CdcStartLsn", ref _cdcStartLsnSetCount); }
        }

        [AstXNameBinding("ChangeDetectionRetryInterval", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int ChangeDetectionRetryInterval
        {
            get { return _changeDetectionRetryInterval; }
            set { SetValue(ref _changeDetectionRetryInterval, value, "ChangeDetectionRetryInterval", ref _changeDetectionRetryIntervalSetCount); }
        }

        [AstXNameBinding("ChangeDetectionTimeout", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int ChangeDetectionTimeout
        {
            get { return _changeDetectionTimeout; }
            set { SetValue(ref _changeDetectionTimeout, value, "ChangeDetectionTimeout", ref _changeDetectionTimeoutSetCount); }
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                // SetReference runs before the hook, so OnConnectionChanged sees the new value.
                // Under C# rules, if no part of this partial class gives the hook a body, the call
                // and its declaration are dropped and the setter only stores the value.
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        /// <summary>
        /// Hook for another part of the partial class; it is declared without a body here.
        /// </summary>
        partial void OnConnectionChanged();

        [AstXNameBinding("ControlOperation", PropertyRole.Definition, SchemaType.Attribute, false)]
        public CdcControlOperation ControlOperation
        {
            get { return _controlOperation; }
            set { SetValue(ref _controlOperation, value, "ControlOperation", ref _controlOperationSetCount); }
        }

        [AstXNameBinding("StateConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode StateConnection
        {
            get { return _stateConnection; }
            set
            {
                // The order matches the Connection setter: store the reference first, then notify
                // the partial hook.
                SetReference(ref _stateConnection, value, "StateConnection", ref _stateConnectionSetCount);
                OnStateConnectionChanged();
            }
        }

        partial void OnStateConnectionChanged();

        [AstXNameBinding("StateName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string StateName
        {
            get { return _stateName; }
            set { SetValue(ref _stateName, value, "StateName", ref _stateNameSetCount); }
        }

        /// <summary>
        /// The eighteen bindings pair each XML element name with the concrete resource subtype it
        /// produces. This list must stay in step with the IsElement chain in ParseChild and the
        /// switch in CreateAstTaskResourceNodeItem, or an element will either be rejected or parse
        /// to null.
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
        public AstTaskResourceNode StateTable
        {
            get { return _stateTable; }
            // SetChild is used instead of SetValue because the resource node is owned by this task
            // rather than referenced.
            set { SetChild(ref _stateTable, value, "StateTable", ref _stateTableSetCount); }
        }

        [AstXNameBinding("StateVariableName", PropertyRole.Reference, SchemaType.Attribute, true)]
        public AstVariableNode StateVariable
        {
            get { return _stateVariable; }
            set
            {
                SetReference(ref _stateVariable, value, "StateVariable", ref _stateVariableSetCount);
                OnStateVariableChanged();
            }
        }

        partial void OnStateVariableChanged();

        [AstXNameBinding("Timeout", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int Timeout
        {
            get { return _timeout; }
            set { SetValue(ref _timeout, value, "Timeout", ref _timeoutSetCount); }
        }

        /// <summary>
        /// Hides the base static with `new` and returns the class name. GetSchemaLocalName returns
        /// the XML element name, which differs.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstCdcControlTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // This is the element name used in markup. For example, <CdcControlTask ...> is the
            // element this node stands for, not <AstCdcControlTaskNode>.
            return "CdcControlTask";
        }

        /// <summary>
        /// Checks the attribute name against each known name in turn; the first match handles it
        /// and returns. Names handled by none of the checks fall to the base class, so inherited
        /// attributes still parse.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "AutomaticStatePersistence")
            {
                // The lambda assigns through the property setter rather than the field, so parsed
                // values take the same SetValue path as code-assigned ones.
                ParseAttributeValue<bool>(attribute, "AutomaticStatePersistence", value => AutomaticStatePersistence = value);
                return;
            }

            if (attribute.Name == "CdcStartLsn")
            {
                ParseAttributeValue<string>(attribute, "CdcStartLsn", value => CdcStartLsn = value);
                return;
            }

            if (attribute.Name == "ChangeDetectionRetryInterval")
            {
                ParseAttributeValue<int>(attribute, "ChangeDetectionRetryInterval", value => ChangeDetectionRetryInterval = value);
                return;
            }

            if (attribute.Name == "ChangeDetectionTimeout")
            {
                ParseAttributeValue<int>(attribute, "ChangeDetectionTimeout", value => ChangeDetectionTimeout = value);
                return;
            }

            if (attribute.Name == "ConnectionName")
            {
                // No lookup happens here. The name is recorded under the property name
                // "Connection" rather than the attribute name "ConnectionName", and BindReference
                // below matches on that property name. Connection stays null until binding
                // succeeds.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "ControlOperation")
            {
                ParseAttributeValue<CdcControlOperation>(attribute, "ControlOperation", value => ControlOperation = value);
                return;
            }

            if (attribute.Name == "StateConnectionName")
            {
                // Recorded under "StateConnection", the same name BindReference tests for.
                AddUnboundReference("StateConnection", attribute, context);
                return;
            }

            if (attribute.Name == "StateName")
            {
                ParseAttributeValue<string>(attribute, "StateName", value => StateName = value);
                return;
            }

            if (attribute.Name == "StateVariableName")
            {
                // Recorded under "StateVariable", matching the check in BindReference and the
                // required check in Validate.
                AddUnboundReference("StateVariable", attribute, context);
                return;
            }

            if (attribute.Name == "Timeout")
            {
                ParseAttributeValue<int>(attribute, "Timeout", value => Timeout = value);
                return;
            }

            // Reached only when none of the ten names above matched.
            base.ParseAttribute(attribute, context);
        }

        protected override void ParseChild(XElement child, ParserContext context)
        {
            // Any one of the eighteen resource element names is accepted as the StateTable. Each
            // matching element reassigns the property, so if two such children appear, StateTable
            // holds whichever was parsed last.
            if (IsElement(child, "TableResource", context) || IsElement(child, "DirectInput", context) || IsElement(child, "EnvironmentVariableResource", context) || IsElement(child, "ExternalFileResource", context) || IsElement(child, "FileNameFromVariableResource", context) || IsElement(child, "FileInput", context) || IsElement(child, "FlatFileResource", context) || IsElement(child, "HadoopScriptResource", context) || IsElement(child, "IndirectFileResource", context) || IsElement(child, "IndirectSqlServerResource", context) || IsElement(child, "MaintenanceCleanupFolderTaskResource", context) || IsElement(child, "PackageResource", context) || IsElement(child, "PersistFileResource", context) || IsElement(child, "StringVariableResource", context) || IsElement(child, "TableFromVariableResource", context) || IsElement(child, "UnmanagedTableResource", context) || IsElement(child, "VariableInput", context) || IsElement(child, "VariablesResource", context))
            {
                // ParseSingleton receives the factory below, which chooses the concrete subtype
                // from the element name.
                StateTable = ParseSingleton<AstTaskResourceNode>(child, "StateTable", context, CreateAstTaskResourceNodeItem);
                return;
            }

            // Elements that are not resource types go to the base class.
            base.ParseChild(child, context);
        }

        /// <summary>
        /// Maps an element name to a new resource node whose parent is this task. Some element
        /// names differ from their class names: "FileInput" yields AstFileResourceNode,
        /// "DirectInput" yields AstDirectResourceNode, and "VariableInput" yields
        /// AstVariableResourceNode.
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
                // ParseChild only calls this for the eighteen names listed, each of which has a
                // case. Any other name returns null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resolves a name recorded by ParseAttribute. A successful lookup is assigned through the
        /// setter, so the change hook runs, and the method returns true.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                // If the lookup returns null, control falls through the remaining checks, none of
                // which match "Connection", and reaches the base call. The base call then decides
                // the result for an unresolved name.
                if (referenceValue != null)
                {
                    Connection = referenceValue;
                    return true;
                }
            }

            if (propertyName == "StateConnection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    StateConnection = referenceValue;
                    return true;
                }
            }

            if (propertyName == "StateVariable")
            {
                // For example, with propertyName "StateVariable", a value that the table cannot
                // resolve leaves StateVariable null and goes to the base. Validate will later
                // report it as required.
                AstVariableNode referenceValue = LookupReference<AstVariableNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    StateVariable = referenceValue;
                    return true;
                }
            }

            // Also handles every property name this class does not own.
            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        /// <summary>
        /// Clears a reference by property name through its setter, so the matching change hook also
        /// runs.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            // The checks are separate ifs, not else-ifs. The names are distinct, so at most one
            // matches, and the base call still follows.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            if (propertyName == "StateConnection")
            {
                StateConnection = null;
            }

            if (propertyName == "StateVariable")
            {
                StateVariable = null;
            }

            // Runs even after a match here, so the base class also sees every request.
            base.ForceNull(propertyName, collectionIndex);
        }

        /// <summary>
        /// The base attributes are written first, so inherited attributes come before these in the
        /// element. The attribute order below is fixed.
        /// </summary>
        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            // The fourth argument gives the default for the value. For bool, int and the enum
            // these are false, 0 and default(CdcControlOperation), which is what the constructor
            // leaves.
            EmitAttribute(builder, "AutomaticStatePersistence", AutomaticStatePersistence, default(bool));
            EmitAttribute(builder, "CdcStartLsn", CdcStartLsn, null);
            EmitAttribute(builder, "ChangeDetectionRetryInterval", ChangeDetectionRetryInterval, default(int));
            EmitAttribute(builder, "ChangeDetectionTimeout", ChangeDetectionTimeout, default(int));
            // References are written under their attribute name, ConnectionName, the same name
            // ParseAttribute reads back.
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "ControlOperation", ControlOperation, default(CdcControlOperation));
            EmitReferenceAttribute(builder, "StateConnectionName", StateConnection);
            EmitAttribute(builder, "StateName", StateName, null);
            EmitReferenceAttribute(builder, "StateVariableName", StateVariable);
            EmitAttribute(builder, "Timeout", Timeout, default(int));
        }

        protected override bool GetBimlChildFragment(CulturedStringBuilder builder, int indentCount)
        {
            bool hasChildren = base.GetBimlChildFragment(builder, indentCount);
            // EmitChild is placed before || so it always runs. With hasChildren first, a true
            // result from the base would short-circuit and the StateTable would never be written.
            // For example, base true and StateTable set gives EmitChild run and a result of true.
            hasChildren = EmitChild(builder, indentCount, StateTable) || hasChildren;
            return hasChildren;
        }

        protected override bool HasAnyBimlChildNodes()
        {
            // Agrees with GetBimlChildFragment, which writes StateTable as this class's only
            // child.
            return StateTable != null || base.HasAnyBimlChildNodes();
        }

        /// <summary>
        /// Adds only the owned StateTable to the base list. The three references are bound by
        /// symbol lookup, so they are not added here as nodes defined by this task.
        /// </summary>
        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            if (StateTable != null)
            {
                list.Add(StateTable);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void Validate(ValidationReporter validationReporter)
        {
            // The base checks run first. Only the two references are checked here; a Timeout of 0
            // or a null StateName raises no report.
            base.Validate(validationReporter);
            if (Connection == null)
            {
                ReportRequired(validationReporter, "Connection");
            }
            if (StateVariable == null)
            {
                ReportRequired(validationReporter, "StateVariable");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Creates an empty node of the same type that keeps only the XML mapping's property
            // and element names. DuplicateInto is expected to fill the properties afterward.
            return new AstCdcControlTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so inherited state is copied even when the
            // target turns out to have the wrong type and the method then throws.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstCdcControlTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            result.AutomaticStatePersistence = AutomaticStatePersistence;
            result.CdcStartLsn = CdcStartLsn;
            result.ChangeDetectionRetryInterval = ChangeDetectionRetryInterval;
            result.ChangeDetectionTimeout = ChangeDetectionTimeout;
            // References go through DuplicateReference with the mapping. A reference whose target
            // was also duplicated can thereby point to the copy.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.ControlOperation = ControlOperation;
            result.StateConnection = DuplicateReference(StateConnection, duplicateMapping);
            result.StateName = StateName;
            // The owned child is duplicated, not shared, using the same mapping.
            result.StateTable = DuplicateChild(StateTable, duplicateMapping);
            result.StateVariable = DuplicateReference(StateVariable, duplicateMapping);
            result.Timeout = Timeout;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // This direct cast throws InvalidCastException if the item is not an
            // AstCdcControlTaskNode, unlike the `as` check in DuplicateInto.
            var node = (AstCdcControlTaskNode)frameworkItem;
            // Every scalar is overwritten unconditionally, so default values in the source also
            // replace values here.
            AutomaticStatePersistence = node.AutomaticStatePersistence;
            CdcStartLsn = node.CdcStartLsn;
            ChangeDetectionRetryInterval = node.ChangeDetectionRetryInterval;
            ChangeDetectionTimeout = node.ChangeDetectionTimeout;
            // References are taken as they are from the source, with no remapping. Only the
            // StateTable is merged through MergeChild.
            Connection = node.Connection;
            ControlOperation = node.ControlOperation;
            StateConnection = node.StateConnection;
            StateName = node.StateName;
            StateTable = MergeChild(StateTable, node.StateTable, unboundReferences, mergeBoundXObjects);
            StateVariable = node.StateVariable;
            Timeout = node.Timeout;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            EmitAttributeXml(propertyName, "AutomaticStatePersistence", AutomaticStatePersistence);
            EmitAttributeXml(propertyName, "CdcStartLsn", CdcStartLsn);
            EmitAttributeXml(propertyName, "ChangeDetectionRetryInterval", ChangeDetectionRetryInterval);
            EmitAttributeXml(propertyName, "ChangeDetectionTimeout", ChangeDetectionTimeout);
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "ControlOperation", ControlOperation);
            EmitReferenceXml(propertyName, "StateConnection", "StateConnectionName", StateConnection);
            EmitAttributeXml(propertyName, "StateName", StateName);
            EmitReferenceXml(propertyName, "StateVariable", "StateVariableName", StateVariable);
            EmitAttributeXml(propertyName, "Timeout", Timeout);
            // The owned child is handled last, after all attributes and references.
            EmitChildXml(propertyName, "StateTable", StateTable);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Returns the value by property name. The bool, int and enum values come back boxed,
            // and unknown names go to the base.
            switch (propertyName)
            {
                case "AutomaticStatePersistence":
                    return AutomaticStatePersistence;
                case "CdcStartLsn":
                    return CdcStartLsn;
                case "ChangeDetectionRetryInterval":
                    return ChangeDetectionRetryInterval;
                case "ChangeDetectionTimeout":
                    return ChangeDetectionTimeout;
                case "Connection":
                    return Connection;
                case "ControlOperation":
                    return ControlOperation;
                case "StateConnection":
                    return StateConnection;
                case "StateName":
                    return StateName;
                case "StateTable":
                    return StateTable;
                case "StateVariable":
                    return StateVariable;
                case "Timeout":
                    return Timeout;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // Plain values receive both includeDefaultValues and a default to compare with.
            // References and the child receive no default, only includeNullValues.
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "AutomaticStatePersistence", AutomaticStatePersistence, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "CdcStartLsn", CdcStartLsn, null);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ChangeDetectionRetryInterval", ChangeDetectionRetryInterval, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ChangeDetectionTimeout", ChangeDetectionTimeout, default(int));
            // JSON uses the property name "Connection", not the XML attribute name
            // "ConnectionName".
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ControlOperation", ControlOperation, default(CdcControlOperation));
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "StateConnection", StateConnection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "StateName", StateName, null);
            // The child receives all the formatting flags, since its own properties are written as
            // a nested object.
            AppendJsonChild(builder, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections, "StateTable", StateTable);
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "StateVariable", StateVariable);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "Timeout", Timeout, default(int));
        }

        /// <summary>
        /// Returns false for null, for another type, or when the base comparison fails. After that,
        /// the &amp;&amp; chain stops at the first property that differs, in declared order.
        /// </summary>
        public override bool StructureEquals(object value)
        {
            var node = value as AstCdcControlTaskNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The static object.Equals compares the boxed ints, bool and enum by value and the
            // strings by content. References are compared through ReferenceStructureEquals and the
            // child through ChildStructureEquals.
            return Equals(AutomaticStatePersistence, node.AutomaticStatePersistence)
                && Equals(CdcStartLsn, node.CdcStartLsn)
                && Equals(ChangeDetectionRetryInterval, node.ChangeDetectionRetryInterval)
                && Equals(ChangeDetectionTimeout, node.ChangeDetectionTimeout)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(ControlOperation, node.ControlOperation)
                && ReferenceStructureEquals(StateConnection, node.StateConnection)
                && Equals(StateName, node.StateName)
                && ChildStructureEquals(StateTable, node.StateTable)
                && ReferenceStructureEquals(StateVariable, node.StateVariable)
                && Equals(Timeout, node.Timeout);
        }
    }
}
