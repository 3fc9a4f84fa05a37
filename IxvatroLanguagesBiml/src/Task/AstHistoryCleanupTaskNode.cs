/*
 * Holds the settings of one history-cleanup task in the Biml tree and moves them between XML, Biml
 * text, JSON and in-memory copies. Parsing reads each known attribute into its property, except
 * ConnectionName, which is stored as an unbound reference and resolved later by BindReference
 * against a symbol table. Every property setter passes its value and a per-property set counter to
 * the base SetValue or SetReference. Each override calls its base version before or after handling
 * this class's seven properties, so inherited task settings are kept. Duplication takes two steps:
 * DuplicateHusk makes an empty node, then DuplicateInto copies the values into it.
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
    public partial class AstHistoryCleanupTaskNode : AstTaskNode
    {
        /// <summary>
        /// Resolved connection node; it stays null until BindReference gets a node back from
        /// LookupReference, or until a caller assigns it.
        /// </summary>
        private AstConnectionBaseNode _connection;
        /// <summary>
        /// Each ...SetCount field travels by reference, with its property's value, into the base
        /// setter; this class never reads these counters itself.
        /// </summary>
        private int _connectionSetCount;
        /// <summary>
        /// Starts at Week, and the same Week is passed as the default to EmitAttribute and
        /// AppendJsonValue, so a change here must be made in all three places.
        /// </summary>
        private TimeUnit _olderThanTimeUnitType = TimeUnit.Week;
        private int _olderThanTimeUnitTypeSetCount;
        private int _olderThanTimeUnits;
        private int _olderThanTimeUnitsSetCount;
        private bool _removeBackupRestoreHistory;
        private int _removeBackupRestoreHistorySetCount;
        private bool _removeDBMaintenanceHistory;
        private int _removeDBMaintenanceHistorySetCount;
        private bool _removeSqlAgentHistory;
        private int _removeSqlAgentHistorySetCount;
        private int _serverVersion;
        private int _serverVersionSetCount;

        /// <summary>
        /// Only passes the parent on. The fields keep their initial values, so a new node has no
        /// connection, Week as the unit type, zero units, a zero server version and all three flags
        /// false.
        /// </summary>
        public AstHistoryCleanupTaskNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
        }

        /// <summary>
        /// The XML attribute is ConnectionName while the property is Connection; ParseAttribute,
        /// BindReference, ForceNull and the emitters depend on this exact pair of strings.
        /// </summary>
        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                // Runs after every assignment, including the null from ForceNull and the copies
                // made in DuplicateInto and MergeFrom; under C# partial-method rules the call does
                // nothing unless another part of the class implements it.
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("OlderThanTimeUnitType", PropertyRole.Definition, SchemaType.Attribute, false)]
        public TimeUnit OlderThanTimeUnitType
        {
            get { return _olderThanTimeUnitType; }
            set { SetValue(ref _olderThanTimeUnitType, value, "OlderThanTimeUnitType", ref _olderThanTimeUnitTypeSetCount); }
        }

        [AstXNameBinding("OlderThanTimeUnits", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int OlderThanTimeUnits
        {
            get { return _olderThanTimeUnits; }
            set { SetValue(ref _olderThanTimeUnits, value, "OlderThanTimeUnits", ref _olderThanTimeUnitsSetCount); }
        }

        [AstXNameBinding("RemoveBackupRestoreHistory", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool RemoveBackupRestoreHistory
        {
            get { return _removeBackupRestoreHistory; }
            set { SetValue(ref _removeBackupRestoreHistory, value, "RemoveBackupRestoreHistory", ref _removeBackupRestoreHistorySetCount); }
        }

        [AstXNameBinding("RemoveDBMaintenanceHistory", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool RemoveDBMaintenanceHistory
        {
            get { return _removeDBMaintenanceHistory; }
            set { SetValue(ref _removeDBMaintenanceHistory, value, "RemoveDBMaintenanceHistory", ref _removeDBMaintenanceHistorySetCount); }
        }

        [AstXNameBinding("RemoveSqlAgentHistory", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool RemoveSqlAgentHistory
        {
            get { return _removeSqlAgentHistory; }
            set { SetValue(ref _removeSqlAgentHistory, value, "RemoveSqlAgentHistory", ref _removeSqlAgentHistorySetCount); }
        }

        [AstXNameBinding("ServerVersion", PropertyRole.Definition, SchemaType.Attribute, false)]
        public int ServerVersion
        {
            get { return _serverVersion; }
            set { SetValue(ref _serverVersion, value, "ServerVersion", ref _serverVersionSetCount); }
        }

        /// <summary>
        /// Declared with new, so the text a caller gets depends on the static type the member is
        /// read through.
        /// </summary>
        public static new string FriendlyTypeNameStatic
        {
            get { return "AstHistoryCleanupTaskNode"; }
        }

        public override string GetSchemaLocalName()
        {
            // Schema element name used for this node, which differs from the friendly type name
            // above.
            return "HistoryCleanupTask";
        }

        /// <summary>
        /// Checks the attribute names in turn and handles only the first match; names not listed
        /// here fall through to the base implementation.
        /// </summary>
        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "ConnectionName")
            {
                // No lookup happens at parse time: the name is stored as an unbound reference
                // under the property name Connection, which is the key BindReference matches on.
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "OlderThanTimeUnitType")
            {
                // Converting the text to TimeUnit is left to ParseAttributeValue; the lambda goes
                // through the property setter, so the value reaches SetValue with its counter like
                // any other assignment.
                ParseAttributeValue<TimeUnit>(attribute, "OlderThanTimeUnitType", value => OlderThanTimeUnitType = value);
                return;
            }

            if (attribute.Name == "OlderThanTimeUnits")
            {
                ParseAttributeValue<int>(attribute, "OlderThanTimeUnits", value => OlderThanTimeUnits = value);
                return;
            }

            if (attribute.Name == "RemoveBackupRestoreHistory")
            {
                ParseAttributeValue<bool>(attribute, "RemoveBackupRestoreHistory", value => RemoveBackupRestoreHistory = value);
                return;
            }

            if (attribute.Name == "RemoveDBMaintenanceHistory")
            {
                ParseAttributeValue<bool>(attribute, "RemoveDBMaintenanceHistory", value => RemoveDBMaintenanceHistory = value);
                return;
            }

            if (attribute.Name == "RemoveSqlAgentHistory")
            {
                ParseAttributeValue<bool>(attribute, "RemoveSqlAgentHistory", value => RemoveSqlAgentHistory = value);
                return;
            }

            if (attribute.Name == "ServerVersion")
            {
                ParseAttributeValue<int>(attribute, "ServerVersion", value => ServerVersion = value);
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        /// <summary>
        /// Receives the stored name as value. Example: for ConnectionName="Src", if LookupReference
        /// returns an AstConnectionBaseNode for "Src", Connection is set and true is returned. If
        /// it returns null, control goes on to the base, as it does for every other property name.
        /// </summary>
        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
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
            // Clears Connection for that name, but the base is still called for every name, so it
            // can apply its own handling too.
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            // Base attributes are written first, then this class's in declaration order; each call
            // gets the default that matches the field's initial value (Week, 0 or false).
            base.GetBimlAttributeFragment(builder);
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "OlderThanTimeUnitType", OlderThanTimeUnitType, TimeUnit.Week);
            EmitAttribute(builder, "OlderThanTimeUnits", OlderThanTimeUnits, default(int));
            EmitAttribute(builder, "RemoveBackupRestoreHistory", RemoveBackupRestoreHistory, default(bool));
            EmitAttribute(builder, "RemoveDBMaintenanceHistory", RemoveDBMaintenanceHistory, default(bool));
            EmitAttribute(builder, "RemoveSqlAgentHistory", RemoveSqlAgentHistory, default(bool));
            EmitAttribute(builder, "ServerVersion", ServerVersion, default(int));
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override IFrameworkItem DuplicateHusk(IFrameworkItem parentItem)
        {
            // Copies only the XML mapping names; all property values stay at their initial
            // defaults until DuplicateInto fills them.
            return new AstHistoryCleanupTaskNode(parentItem) { XmlMapping = { PropertyName = XmlMapping.PropertyName, XmlElementName = XmlMapping.XmlElementName } };
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            // The base copy runs before the type check, so a target of the wrong type throws only
            // after the base values have already been written into it.
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstHistoryCleanupTaskNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The connection goes through DuplicateReference together with the map of originals to
            // copies, instead of being assigned directly; the other six are plain values.
            result.Connection = DuplicateReference(Connection, duplicateMapping);
            result.OlderThanTimeUnitType = OlderThanTimeUnitType;
            result.OlderThanTimeUnits = OlderThanTimeUnits;
            result.RemoveBackupRestoreHistory = RemoveBackupRestoreHistory;
            result.RemoveDBMaintenanceHistory = RemoveDBMaintenanceHistory;
            result.RemoveSqlAgentHistory = RemoveSqlAgentHistory;
            result.ServerVersion = ServerVersion;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            // The hard cast throws InvalidCastException for any other node type, after
            // base.MergeFrom has already run; only values are copied through the setters, and the
            // set counters are not copied.
            var node = (AstHistoryCleanupTaskNode)frameworkItem;
            Connection = node.Connection;
            OlderThanTimeUnitType = node.OlderThanTimeUnitType;
            OlderThanTimeUnits = node.OlderThanTimeUnits;
            RemoveBackupRestoreHistory = node.RemoveBackupRestoreHistory;
            RemoveDBMaintenanceHistory = node.RemoveDBMaintenanceHistory;
            RemoveSqlAgentHistory = node.RemoveSqlAgentHistory;
            ServerVersion = node.ServerVersion;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void EmitXmlForProperty(string propertyName, int index)
        {
            base.EmitXmlForProperty(propertyName, index);
            // All seven calls run whatever propertyName is; each one receives both the requested
            // name and its own property name.
            EmitReferenceXml(propertyName, "Connection", "ConnectionName", Connection);
            EmitAttributeXml(propertyName, "OlderThanTimeUnitType", OlderThanTimeUnitType);
            EmitAttributeXml(propertyName, "OlderThanTimeUnits", OlderThanTimeUnits);
            EmitAttributeXml(propertyName, "RemoveBackupRestoreHistory", RemoveBackupRestoreHistory);
            EmitAttributeXml(propertyName, "RemoveDBMaintenanceHistory", RemoveDBMaintenanceHistory);
            EmitAttributeXml(propertyName, "RemoveSqlAgentHistory", RemoveSqlAgentHistory);
            EmitAttributeXml(propertyName, "ServerVersion", ServerVersion);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override object GetPropertyValue(string propertyName)
        {
            // Keys are property names, not XML attribute names, so the connection is requested as
            // Connection, not ConnectionName; unknown names go to the base, and enum, int and bool
            // values come back boxed.
            switch (propertyName)
            {
                case "Connection":
                    return Connection;
                case "OlderThanTimeUnitType":
                    return OlderThanTimeUnitType;
                case "OlderThanTimeUnits":
                    return OlderThanTimeUnits;
                case "RemoveBackupRestoreHistory":
                    return RemoveBackupRestoreHistory;
                case "RemoveDBMaintenanceHistory":
                    return RemoveDBMaintenanceHistory;
                case "RemoveSqlAgentHistory":
                    return RemoveSqlAgentHistory;
                case "ServerVersion":
                    return ServerVersion;
                default:
                    return base.GetPropertyValue(propertyName);
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void GetJson(System.Text.StringBuilder builder, Dictionary<string, string> overrideProperties, ref bool includeLeadingComma, bool includeGuid, bool includeScopedName, bool camelCaseNames, bool includeObjectType, bool includeDefaultValues, bool includeNullValues, bool includeEmptyCollections)
        {
            // Base properties are written first; includeLeadingComma is passed by ref through
            // every append, so each call receives the comma state left by the one before.
            base.GetJson(builder, overrideProperties, ref includeLeadingComma, includeGuid, includeScopedName, camelCaseNames, includeObjectType, includeDefaultValues, includeNullValues, includeEmptyCollections);
            // The connection uses the reference writer and has no default argument; the value
            // appenders get the same defaults as the Biml emitter.
            AppendJsonReference(builder, ref includeLeadingComma, camelCaseNames, includeNullValues, "Connection", Connection);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "OlderThanTimeUnitType", OlderThanTimeUnitType, TimeUnit.Week);
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "OlderThanTimeUnits", OlderThanTimeUnits, default(int));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RemoveBackupRestoreHistory", RemoveBackupRestoreHistory, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RemoveDBMaintenanceHistory", RemoveDBMaintenanceHistory, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "RemoveSqlAgentHistory", RemoveSqlAgentHistory, default(bool));
            AppendJsonValue(builder, ref includeLeadingComma, camelCaseNames, includeDefaultValues, includeNullValues, "ServerVersion", ServerVersion, default(int));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstHistoryCleanupTaskNode;
            // Null, another type or a difference found by the base gives false before any of this
            // class's properties are compared.
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            // The connection is compared with ReferenceStructureEquals and the rest with
            // object.Equals on boxed values, so Week equals Week and 0 equals 0.
            return ReferenceStructureEquals(Connection, node.Connection)
                && Equals(OlderThanTimeUnitType, node.OlderThanTimeUnitType)
                && Equals(OlderThanTimeUnits, node.OlderThanTimeUnits)
                && Equals(RemoveBackupRestoreHistory, node.RemoveBackupRestoreHistory)
                && Equals(RemoveDBMaintenanceHistory, node.RemoveDBMaintenanceHistory)
                && Equals(RemoveSqlAgentHistory, node.RemoveSqlAgentHistory)
                && Equals(ServerVersion, node.ServerVersion);
        }
    }
}
